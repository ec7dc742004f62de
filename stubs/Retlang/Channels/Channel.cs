// Stand-in for the Retlang messaging library (not served by NuGet here): a publish/subscribe channel.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Retlang.Fibers;

namespace Retlang.Channels
{
	public class Channel<T> : IChannel<T>
	{
		private readonly List<Action<T>> m_Subscribers = new List<Action<T>>();

		public IDisposable Subscribe(IFiber fiber, Action<T> receive)
		{
			return Add(msg => fiber.Enqueue(() => receive(msg)));
		}

		public IDisposable SubscribeToLast(IFiber fiber, Action<T> receive, int intervalInMs)
		{
			var gate = new object();
			var pending = false;
			T last = default(T);
			return Add(msg =>
			{
				lock (gate)
				{
					last = msg;
					if (pending)
						return;
					pending = true;
				}
				Task.Delay(intervalInMs).ContinueWith(_ => fiber.Enqueue(() =>
				{
					T value;
					lock (gate)
					{
						value = last;
						pending = false;
					}
					receive(value);
				}));
			});
		}

		public bool Publish(T msg)
		{
			Action<T>[] subscribers;
			lock (m_Subscribers)
				subscribers = m_Subscribers.ToArray();
			foreach (var subscriber in subscribers)
				subscriber(msg);
			return subscribers.Length > 0;
		}

		private IDisposable Add(Action<T> subscriber)
		{
			lock (m_Subscribers)
				m_Subscribers.Add(subscriber);
			return new Unsubscriber(() => { lock (m_Subscribers) m_Subscribers.Remove(subscriber); });
		}

		private sealed class Unsubscriber : IDisposable
		{
			private readonly Action m_Remove;

			public Unsubscriber(Action remove)
			{
				m_Remove = remove;
			}

			public void Dispose()
			{
				m_Remove();
			}
		}
	}
}
