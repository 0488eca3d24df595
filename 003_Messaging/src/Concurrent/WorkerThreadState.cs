using System;
using System.Threading;
using System.Diagnostics.CodeAnalysis;

namespace ValreNex.Messaging.Concurrent
{
    /// <summary>
    /// Maintains state information for a worker thread.
    /// </summary>
    public class WorkerThreadState<T>
        where T : class
    {
        /// <summary>
        /// Gets the <see cref="Thread"/> that this state is for.
        /// </summary>
        public Thread Worker { get; }

        /// <summary>
        /// Gets the name of the <see cref="Thread"/> that this state is for.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the number of items that processing has begun for.
        /// </summary>
        public long ItemsProcessed { get; private set; }

        /// <summary>
        /// Gets the UTC time that processing began for the current item.
        /// </summary>
        public DateTime LastStartTimeUtc { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the state is currently processing an item.
        /// </summary>
        public bool ItemInProgress { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the <see cref="Worker"/> has been retired.
        /// </summary>
        public bool Retired { get; private set; }

        /// <summary>
        /// Gets the first captured error, if any.
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// Gets the reason that a halt was requested.
        /// </summary>
        public string HaltReason { get; private set; }

        /// <summary>
        /// Gets a value indicating whether a halt was requested.
        /// </summary>
        public bool HaltRequested { get; private set; }

        /// <summary>
        /// Gets the amount of time that item processing has been going on for this thread.
        /// </summary>
        public TimeSpan ProcessDuration
        {
            // This is zero once the thread is retired or between items. Before the first item,
            // LastStartTimeUtc is DateTime.MinValue, so without the ItemInProgress check the
            // result would be a very large duration.
            get { return (Retired == false && ItemInProgress) ? DateTime.UtcNow - LastStartTimeUtc : TimeSpan.Zero; }
        }

        /// <summary>
        /// Creates a new worker thread state instance and starts a thread that will accept work to do, if a <paramref name="start"/>
        /// routine is provided.
        /// </summary>
        /// <param name="name">The name of the thread.</param>
        /// <param name="start">The routine to execute for the new thread, if any.</param>
        public WorkerThreadState(string name, ParameterizedThreadStart start) : this(name)
        {
            if (start == null)
                throw new ArgumentNullException("start");

            // As a background thread, the worker does not keep the process alive. Start is the
            // last step, after the chained constructor has set Name and the counters, because the
            // new thread receives this instance as its parameter and may read it at once.
            Worker = new Thread(start) { IsBackground = true, Name = Name };
            Worker.Start(this);
        }

        private WorkerThreadState(string name)
        {
            // Empty and whitespace names also raise ArgumentNullException.
            if (String.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException("name");

            Name = name;
            ItemsProcessed = 0;
            LastStartTimeUtc = DateTime.MinValue;
            ItemInProgress = false;
            Retired = false;
        }

        /// <summary>
        /// Indicates that item processing has begun.
        /// </summary>
        public void ItemStart()
        {
            // The count goes up when an item starts, so an item whose action throws is still
            // counted.
            ItemsProcessed++;
            LastStartTimeUtc = DateTime.UtcNow;
            ItemInProgress = true;
        }

        /// <summary>
        /// Indicates that item processing has completed.
        /// </summary>
        public void ItemComplete()
        {
            ItemInProgress = false;
        }

        /// <summary>
        /// Signals that the worker thread has exited.
        /// </summary>
        /// <param name="error">The exception that may have occurred.</param>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        public void ThreadStopped(Exception error = null)
        {
            Retired = true;
            // Retired is set even when no error is passed. The first error is kept, so a stop
            // error never replaces one already recorded by Halt(Exception).
            Error = (Error ?? error); // Retain the first error that was captured.
        }

        /// <summary>
        /// Sets this thread as having received a halt request, including the <paramref name="reason"/>
        /// why the halt was requested.
        /// </summary>
        /// <param name="reason">The reason for the halt request.</param>
        /// <returns>A value indicating whether the halt request was accepted; <c>false</c> if one had already been received.</returns>
        public bool Halt(string reason)
        {
            // Only the first halt is recorded. Later calls return false and keep the original
            // reason.
            if (HaltRequested)
                return false;

            reason = String.IsNullOrWhiteSpace(reason) ? "no reason given" : reason;

            HaltReason = $"{Name} halted: {reason}";
            HaltRequested = true;
            return true;
        }

        /// <summary>
        /// Sets this thread as having received a halt request, including the <paramref name="exception"/>
        /// why the halt was requested.
        /// </summary>
        /// <param name="exception">The exception that occurred that caused the halt.</param>
        /// <returns>A value indicating whether the halt request was accepted; <c>false</c> if one had already been received.</returns>
        public bool Halt(Exception exception)
        {
            // The error is recorded even when the halt itself is refused. For example,
            // Halt("shutdown") followed by Halt(ex) returns false, but Error becomes ex if it was
            // unset.
            Error = (Error ?? exception); // Retain the first error captured.

            string detail = (exception == null) ? "no details provided" : exception.Message;
            // For example, a thread named "W1" and an exception message "Timeout" give the reason
            // "W1 halted: Error: Timeout".
            return Halt($"Error: {detail}");
        }

        /// <summary>
        /// Wrap the specified <paramref name="action"/> with cleanup and pre-processing calls.
        /// </summary>
        public void WrapItemProcessing(Action action)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            // If the action throws, ItemComplete is not reached. ItemInProgress then stays true,
            // and ProcessDuration keeps growing until ThreadStopped sets Retired.
            ItemStart();
            action.Invoke();
            ItemComplete();
        }

        /// <summary>
        /// Returns a string that describes the <see cref="WorkerThreadState{T}"/>.
        /// </summary>
        /// <returns>A string that describes the <see cref="WorkerThreadState{T}"/>.</returns>
        public override string ToString()
        {
            string err = (Error == null) ? String.Empty : $"; Error={Error.Message}";
            
            // The Finished field shows HaltRequested, not Retired.
            return $"{Name}: InProgress={ItemInProgress}; Retired={Retired}; Finished={HaltRequested}{err}";
        }
    }
}
