/*
 * Measures the data queue of one identity on a one-shot timer and blocks callers of Wait while the
 * throttle is active. CheckQueue sets or resets a manual reset event that Wait blocks on. It
 * raises ThrottleStateChanged on each change and re-arms the timer with the interval for the new
 * state. The event starts set, so Wait returns at once until a check turns the throttle on.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using ValreNex.Messaging.Diagnostics;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Holds senders back while the data queue of an identity is too full: the throttle turns on when the queue
    /// reaches the pickup size and off when it falls to the dropout size, checking at one interval while off and
    /// at another while on.
    /// </summary>
    public class DataMessageThrottle : IMessageThrottle, IDisposable
    {
        /// <summary>
        /// Fires once per arming, and CheckQueue re-arms it when done, so the timer itself never
        /// starts a check while its previous one is still running.
        /// </summary>
        private readonly Timer _timer;
        /// <summary>
        /// Set means released: Wait passes while it is set and blocks while the throttle is active.
        /// </summary>
        private readonly ManualResetEvent _released = new ManualResetEvent(true);
        /// <summary>
        /// Makes a measuring failure be logged only the first time; it is not cleared again, so
        /// later failures pass without a log entry.
        /// </summary>
        private bool _measureFailureLogged;

        public DataMessageThrottle(QueueIdentity identity, int throttlePickupKilobytes, int throttleDropoutKilobytes,
            TimeSpan inactiveCheckInterval, TimeSpan activeCheckInterval)
        {
            if (identity == null)
                throw new ArgumentNullException(nameof(identity));

            Identity = identity;
            ThrottlePickupKilobytes = throttlePickupKilobytes;
            ThrottleDropoutKilobytes = throttleDropoutKilobytes;
            InactiveCheckInterval = inactiveCheckInterval;
            ActiveCheckInterval = activeCheckInterval;
            _timer = new Timer(state => CheckQueue(), null, inactiveCheckInterval, Timeout.InfiniteTimeSpan);
        }

        public QueueIdentity Identity { get; }

        public QueueType QueueType => QueueType.Data;

        public int ThrottlePickupKilobytes { get; set; }

        public int ThrottleDropoutKilobytes { get; set; }

        public TimeSpan InactiveCheckInterval { get; set; }

        public TimeSpan ActiveCheckInterval { get; set; }

        public double KilobytesInQueue { get; private set; }

        public bool ThrottleActive { get; private set; }

        public TimeSpan WaitTimeout { get; set; } = Timeout.InfiniteTimeSpan;

        public event EventHandler ThrottleStateChanged;

        public void Wait()
        {
            Wait(WaitTimeout);
        }

        public void Wait(TimeSpan timeout)
        {
            _released.WaitOne(timeout);
        }

        /// <summary>
        /// Measures the queue and turns the throttle on or off.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void CheckQueue()
        {
            try
            {
                KilobytesInQueue = MeasureKilobytesInQueue();
                // Hysteresis: while off, the throttle turns on at the pickup size or more; while
                // on, it stays on until the queue is at or below the dropout size. With pickup
                // 1000 and dropout 500, 999 KB stays off and 1000 turns it on. After that, 600
                // keeps it on and 500 turns it off.
                bool active = ThrottleActive ? KilobytesInQueue > ThrottleDropoutKilobytes : KilobytesInQueue >= ThrottlePickupKilobytes;
                if (active != ThrottleActive)
                {
                    ThrottleActive = active;
                    if (active)
                        _released.Reset();
                    else
                        _released.Set();

                    Logger.WriteInformation(GetType().Name, $"Throttle of {Identity.Identity} is now {(active ? "active" : "inactive")} ({KilobytesInQueue} KB queued).");
                    ThrottleStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                if (!_measureFailureLogged)
                {
                    Logger.WriteWarning(GetType().Name, $"Could not measure queue {Identity.Identity}: {ex.Message}", ex);
                    _measureFailureLogged = true;
                }
            }
            finally
            {
                try
                {
                    // Runs after success or failure, so the timer keeps checking even when
                    // measuring throws, at the interval that matches the state just decided.
                    _timer.Change(ThrottleActive ? ActiveCheckInterval : InactiveCheckInterval, Timeout.InfiniteTimeSpan);
                }
                catch (ObjectDisposedException)
                {
                    // disposed while checking
                }
            }
        }

        /// <summary>
        /// Gets the kilobytes that stand in the queue.
        /// </summary>
        protected virtual double MeasureKilobytesInQueue()
        {
            return Identity.GetCounter(QueueType).MessageKilobytes;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _timer.Dispose();
                // Setting the event before disposing it lets waiting senders go on rather than
                // stay blocked.
                _released.Set();
                _released.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
