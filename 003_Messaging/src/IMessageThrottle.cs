using System;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Monitors queue size, and provides a mechanism to pause calling threads
    /// when the queue contains more data in it than is desired. This basically
    /// acts as a queue sampling rate limiter.
    /// </summary>
    public interface IMessageThrottle
    {
        /// <summary>
        /// Gets the fully-qualified queue path being monitored.
        /// </summary>
        QueueIdentity Identity { get; }

        /// <summary>
        /// Gets the type of queue being monitored.
        /// </summary>
        QueueType QueueType { get; }

        /// <summary>
        /// Gets or sets the high water mark, after which the queue will be
        /// idle-checked. This value is in kilobytes.
        /// </summary>
        int ThrottlePickupKilobytes { get; set; }

        /// <summary>
        /// Gets or sets the amount of KB that the queue must be reduced down to,
        /// before the idle-check loop will be notified that it can exit.
        /// </summary>
        int ThrottleDropoutKilobytes { get; set; }

        /// <summary>
        /// Gets or sets the duration of time between queue check attempts when the queue
        /// is operating under the high-water mark and thus is considered inactive.
        /// </summary>
        TimeSpan InactiveCheckInterval { get; set; }

        /// <summary>
        /// Gets or sets the duration of time between queue check attempts when the queue
        /// is operating above the high-water mark and thus is considered active.
        /// </summary>
        TimeSpan ActiveCheckInterval { get; set; }

        /// <summary>
        /// Gets the amount of data in kilobytes that is in the monitored queue, as
        /// determined by the last sample of the monitored queue. This is updated at the
        /// <see cref="ActiveCheckInterval"/> and <see cref="InactiveCheckInterval"/> intervals.
        /// </summary>
        double KilobytesInQueue { get; }

        /// <summary>
        /// Gets a value indicating whether throttling is currently active. Throttling
        /// does not guarantee that the thread is actually being blocked if it calls
        /// <see cref="Wait()"/> or <see cref="Wait(TimeSpan)" />; only that the size
        /// of the queue is larger than <see cref="ThrottlePickupKilobytes"/>.
        /// </summary>
        bool ThrottleActive { get; }

        /// <summary>
        /// Gets or sets the maximum amount of time that the thread will be blocked.
        /// </summary>
        TimeSpan WaitTimeout { get; set; }

        /// <summary>
        /// If throttling is active, attempts to prevent the calling thread from continuing while the
        /// queue size is larger than <see cref="ThrottlePickupKilobytes" />, up to the
        /// time specified by <see cref="WaitTimeout" />.
        /// </summary>
        /// <remarks>This method will always return after <see cref="WaitTimeout" />
        /// elapses, even if <see cref="ThrottlePickupKilobytes" /> remains unchanged.</remarks>
        void Wait();

        /// <summary>
        /// If throttling is active, attempts to prevent the calling thread from continuing while the
        /// queue size is larger than <see cref="ThrottlePickupKilobytes" />, up to the
        /// specified <paramref name="timeout" />.
        /// </summary>
        void Wait(TimeSpan timeout);

        /// <summary>
        /// Occurs when the throttle state changes.
        /// </summary>
        event EventHandler ThrottleStateChanged;
    }
}
