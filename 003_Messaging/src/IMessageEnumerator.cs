using System;
using System.Messaging;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Provides read-only enumeration of items in a message queue. Use <see cref="IMessageWriter"/> for
    /// enqueueing items instead.
    /// </summary>
    public interface IMessageEnumerator : IDisposable
    {
        /// <summary>
        /// Gets the <see cref="Message"/> that the enumerator is currently pointing to.
        /// </summary>
        Message Current { get; }

        /// <summary>
        /// Advances the <see cref="IMessageEnumerator"/> to the next message in the queue.
        /// </summary>
        /// <param name="timeout">The length of time to wait for the next message.</param>
        /// <returns>A value indicating whether an item is available for inspection via <see cref="Current"/>.</returns>
        bool MoveNext(TimeSpan timeout);

        /// <summary>
        /// Gets the current message in the queue and posts a request to remove it. The message
        /// will be removed when the transaction is committed.
        /// </summary>
        /// <param name="timeout">The length of time to attempt the receive operation before timing out.</param>
        /// <returns>The message that was removed from the queue.</returns>
        Message RemoveCurrent(TimeSpan timeout);

        /// <summary>
        /// Sets the cursor to logical start of the sequence.
        /// </summary>
        void Reset();
    }
}
