// Stand-in for the Retlang messaging library (not served by NuGet here): a fiber on the thread pool.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Retlang.Fibers
{
	/// <summary>Runs queued actions one at a time on the thread pool; actions queued before Start wait for it.</summary>
	public class PoolFiber : IFiber
	{
		private readonly Queue<Action> m_Queue = new Queue<Action>();
		private bool m_Started;
		private bool m_Running;
		private bool m_Disposed;

		public void Start()
		{
			lock (m_Queue)
			{
				m_Started = true;
				RunIfNeeded();
			}
		}

		public void Enqueue(Action action)
		{
			lock (m_Queue)
			{
				if (m_Disposed)
					return;
				m_Queue.Enqueue(action);
				RunIfNeeded();
			}
		}

		private void RunIfNeeded()
		{
			if (!m_Started || m_Running || m_Queue.Count == 0)
				return;
			m_Running = true;
			ThreadPool.QueueUserWorkItem(_ => Run());
		}

		private void Run()
		{
			while (true)
			{
				Action action;
				lock (m_Queue)
				{
					if (m_Disposed || m_Queue.Count == 0)
					{
						m_Running = false;
						return;
					}
					action = m_Queue.Dequeue();
				}
				action();
			}
		}

		public void Dispose()
		{
			lock (m_Queue)
			{
				m_Disposed = true;
				m_Queue.Clear();
			}
		}
	}
}
