using System;
using System.Diagnostics.CodeAnalysis;
using System.Messaging;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Manages state, checks and sending of keep alive messages.
    /// </summary>
    public sealed class KeepAliveState : IDisposable
    {
        private readonly IMessageWriter _writer;
        private int _ackRetry;

        private string LogTarget => GetType().Name;

        public DateTime LastKeepAliveTime { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// Keep alive state object destined for the specified <paramref name="queuePath"/>.
        /// </summary>
        /// <param name="queuePath">MSMQ path to the control queue of the queue reader.</param>
        public KeepAliveState(string queuePath)
        {
            Path = queuePath;
            _writer = new QueueWriter(Path);
            Identity = _writer.QueuePath;
        }

        /// <summary>
        /// Keep alive state object destined for the control queue of the specified <paramref name="queueId"/>.
        /// </summary>
        /// <param name="queueId">MSMQ identity of the queue reader.</param>
        public KeepAliveState(QueueIdentity queueId)
        {
            if (queueId == null)
                throw new ArgumentNullException(nameof(queueId));

            Path = queueId.GetPath(QueueType.Control);
            _writer = new QueueWriter(Path);
            Identity = queueId.Identity;
        }

        public string Identity { get; }

        public string Path { get; }

        /// <summary>
        /// Tells if the last keep alive message has failed (not acknowledged).
        /// </summary>
        public bool KeepAliveFailed { get; private set; }

        /// <summary>
        /// Sets the retry count for un-acknowledged keep alive messages.
        /// </summary>
        /// <param name="retryCount">The retry count value.</param>
        public void SetRetry(int retryCount)
        {
            _ackRetry = retryCount;
        }

        /// <summary>
        /// Sends the specified keep alive message.
        /// </summary>
        /// <param name="keepAlive">The keep alive message to send.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public string SendKeepAlive(System.Messaging.Message keepAlive)
        {
            if (keepAlive == null)
                throw new ArgumentNullException(nameof(keepAlive));

            KeepAliveFailed = true;
            string messageId = String.Empty;

            if (_ackRetry > 0)
            {
                --_ackRetry;
                MessageHelper.QueueDebug("r");
                KeepAliveFailed = false;
            }
            else
            {
                try
                {
                    // Send the keep alive message
                    _writer.SendMessage(keepAlive);
                    messageId = keepAlive.Id;
                    MessageHelper.QueueDebug("k");

                    KeepAliveFailed = false;
                    LastKeepAliveTime = DateTime.Now;
                }
                catch (MessageQueueException ex)
                {
                    string message = string.Format("Message Queue Exception ({0}): {1}", ex.MessageQueueErrorCode, ex.Message);
                    Logger.WriteWarning(LogTarget, message);
                }
                catch (Exception ex)
                {
                    Logger.WriteError(LogTarget, "Could not send keep alive message.", ex);
                }
            }
            return messageId;
        }

        public void Dispose()
        {
            _writer.Dispose();
        }
    }
}
