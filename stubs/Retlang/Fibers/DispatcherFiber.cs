// Stand-in for the Retlang messaging library (not served by NuGet here): a fiber on a WPF Dispatcher.
using System;
using System.Windows.Threading;

namespace Retlang.Fibers
{
	/// <summary>Runs queued actions on the thread of the given WPF dispatcher.</summary>
	public class DispatcherFiber : IFiber
	{
		private readonly Dispatcher m_Dispatcher;
		private bool m_Disposed;

		public DispatcherFiber(Dispatcher dispatcher)
		{
			m_Dispatcher = dispatcher;
		}

		public void Start()
		{
		}

		public void Enqueue(Action action)
		{
			if (!m_Disposed)
				m_Dispatcher.BeginInvoke(action);
		}

		public void Dispose()
		{
			m_Disposed = true;
		}
	}
}
