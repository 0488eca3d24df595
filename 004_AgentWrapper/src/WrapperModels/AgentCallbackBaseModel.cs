/*
 * Holds a user callback with a call counter and two auto-reset signals, letting one thread wait
 * until another marks entry into or exit from that callback; AgentCallbackModel adds an Enable
 * flag.
 */
using System.Threading;

namespace AgentWrapper.WrapperModels
{
	public class AgentCallbackBaseModel<T>
	{
		AutoResetEvent enterWaiter = new AutoResetEvent(false);
		AutoResetEvent exitWaiter = new AutoResetEvent(false);

		public int NumberOfCalls { get; internal set; }
		public T CallBack { get; set; }

		/// <summary>
		/// Returns false on timeout; a successful wait consumes the signal, so each SetEnter
		/// releases at most one waiter.
		/// </summary>
		public bool WaitEnter(System.TimeSpan timeout)
		{
			return enterWaiter.WaitOne(timeout);
		}

		public bool WaitExit(System.TimeSpan timeout)
		{
			return exitWaiter.WaitOne(timeout);
		}

		public void SetEnter()
		{
			enterWaiter.Set();
		}

		public void SetExit()
		{
			exitWaiter.Set();
		}

		/// <summary>
		/// Clears the counter and any pending signals, so a later wait blocks until a new Set.
		/// </summary>
		public void Reset()
		{
			NumberOfCalls = 0;
			enterWaiter.Reset();
			exitWaiter.Reset();
		}
	}

	public class AgentCallbackModel<T> : AgentCallbackBaseModel<T>
	{
		public bool Enable { get; set; }
	}
}
