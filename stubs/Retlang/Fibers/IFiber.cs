// Stand-in for the Retlang messaging library (not served by NuGet here): the fiber members the program calls.
using System;

namespace Retlang.Fibers
{
	/// <summary>Runs the actions given to it one after another, in the order they came.</summary>
	public interface IFiber : IDisposable
	{
		void Start();

		void Enqueue(Action action);
	}
}
