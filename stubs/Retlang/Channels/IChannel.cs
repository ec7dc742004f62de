// Stand-in for the Retlang messaging library (not served by NuGet here): the channel members the program calls.
using System;
using Retlang.Fibers;

namespace Retlang.Channels
{
	public interface IChannel<T>
	{
		/// <summary>Delivers each published message to receive on the given fiber.</summary>
		IDisposable Subscribe(IFiber fiber, Action<T> receive);

		/// <summary>Delivers, at most once per interval, the last message published in it.</summary>
		IDisposable SubscribeToLast(IFiber fiber, Action<T> receive, int intervalInMs);

		/// <summary>Returns false when nobody is subscribed.</summary>
		bool Publish(T msg);
	}
}
