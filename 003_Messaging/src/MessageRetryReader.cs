/*
 * Drains the retry queue of one identity on the caller's thread. Process receives message after
 * message and hands each to the action until a receive fails. The queue is opened in the
 * constructor and closed by Dispose.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Messaging;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Takes each message that stands on a retry queue and hands it to an action.
    /// </summary>
    public sealed class MessageRetryReader : IDisposable
    {
        private static readonly TimeSpan ReadTimeout = TimeSpan.FromMilliseconds(500);
        private readonly MessageQueue _queue;
        private readonly Action<Message> _messageAction;

        public MessageRetryReader(QueueIdentity identity, Action<Message> messageAction)
        {
            if (identity == null)
                throw new ArgumentNullException(nameof(identity));
            if (messageAction == null)
                throw new ArgumentNullException(nameof(messageAction));

            _queue = new MessageQueue(identity.GetPath(QueueType.Retry)) { Formatter = new BinaryMessageFormatter() };
            _messageAction = messageAction;
        }

        /// <summary>
        /// Processes the messages on the retry queue until it is empty; returns how many there were.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public int Process()
        {
            int count = 0;
            while (true)
            {
                Message message;
                try
                {
                    // Receive takes the message off the queue, so a message whose action throws is
                    // logged below and is not put back.
                    message = _queue.Receive(ReadTimeout);
                }
                catch (MessageQueueException)
                {
                    // Any MessageQueueException ends the run, including the 500 ms timeout on an
                    // empty queue; other exceptions propagate out of Process.
                    return count;
                }

                // Counted before the action runs, so failed messages are counted too: three
                // received with one failing gives 3.
                count++;
                try
                {
                    _messageAction(message);
                }
                catch (Exception ex)
                {
                    Logger.WriteError(GetType().Name, $"Could not process a retried message: {ex.Message}", ex);
                }
            }
        }

        public void Dispose()
        {
            _queue.Dispose();
        }
    }
}
