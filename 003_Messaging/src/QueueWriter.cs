/*
 * Sends MessageBody objects, or ready-made Message objects, to a single queue path using the
 * binary formatter. The queue opens lazily on the first send and reopens after QueuePath changes.
 * Each message built from a body takes Recoverable and TimeToLive from this writer. Every send
 * failure is rethrown as MessageWriteException carrying the message body, and the Message is
 * disposed afterwards in every case.
 */
#define CODE_ANALYSIS

using System;
using System.Messaging;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Once-stop shopping for sending messages on a queue.
    /// </summary>
    public class QueueWriter : IMessageWriter, IDisposable
    {
        /// <summary>
        /// The default for TimeToLive, which SetMessageProperties applies both to reaching the
        /// queue and to being received.
        /// </summary>
        private const int DAYS_TO_LIVE = 7;

        private MessageQueue _queue;
        private string _path = string.Empty;
        private readonly object _queueWriteLock = new object();


        public bool Recoverable { get; set; } = true;

        public TimeSpan TimeToLive { get; set; } = TimeSpan.FromDays(DAYS_TO_LIVE);

        public String QueuePath
        {
            get { return _path; }
            set
            {
                // Setting the same path keeps the open queue. A different path drops it, so
                // SetupQueue reopens it on the next send.
                if (!_path.Equals(value))
                {
                    _path = value;
                    if (_queue != null)
                    {
                        _queue.Dispose();
                        _queue = null;
                    }
                }
            }
        }

        protected QueueWriter() { }

        public QueueWriter(String queuePath)
        {
            this._path = queuePath;
        }

        ~QueueWriter()
        {
            // Dispose(false) releases nothing; the queue is released only through Dispose().
            this.Dispose(false);
        }


        /// <summary>
        /// Send a message with the body specified.
        /// </summary>
        /// <param name="messageBody">Any object except null.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Messages are disposed as soon as they are sent")]
        public void SendMessage(MessageBody messageBody)
        {
            if(messageBody == null)
            {
                throw new ArgumentException("Cannot send null event message object.", "messageBody");
            }

            // A High-priority body maps to MessagePriority.High. Any value outside Low, Normal and
            // High throws before anything is sent.
            var message = new Message(messageBody, new BinaryMessageFormatter())
            {
                Label = messageBody.MessageLabel,
                AppSpecific = messageBody.AppSpecificId,
                Priority = ConvertPriority(messageBody)
            };
            this.SetMessageProperties(message);
            SendMessage(message);
        }


        private static MessagePriority ConvertPriority(MessageBody messageBody)
        {
            MessagePriority priority;
            switch (messageBody.Priority)
            {
                case Priority.Low:
                    priority = MessagePriority.Low;
                    break;
                case Priority.Normal:
                    priority = MessagePriority.Normal;
                    break;
                case Priority.High:
                    priority = MessagePriority.High;
                    break;
                default:
                    throw new InvalidOperationException(string.Format("Unknown priority value: {0}.", messageBody.Priority));
            }
            return priority;
        }


        /// <summary>
        /// Send the message passed in.  Allows specialization of messages.
        /// </summary>
        /// <param name="message">Mesage to send.  Must have a body.</param>
        public void SendMessage(Message message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message", "Cannot send null message object.");
            }
            // Any other formatter is replaced, so the body is always written in binary form.
            if (!(message.Formatter is BinaryMessageFormatter))
            {
                message.Formatter = new BinaryMessageFormatter();
            }
            try
            {
                SendMessageInternal(message);
            }
            catch (MessageQueueException ex)
            {
                var mwx = new MessageWriteException(string.Format("Error sending message on queue '{0}'.", QueuePath), ex)
                {
                    Source = "QueueWriter.SendMessage"
                };
                // The body is read before the finally block disposes the message, so the exception
                // still carries it.
                mwx.SetMessageBody(message.Body);
                throw mwx;
            }
            catch (Exception ex)
            {
                // Also catches the InvalidOperationException that SetupQueue throws when no path
                // is set, so callers see only MessageWriteException.
                MessageWriteException mwx = new MessageWriteException(string.Format("Error sending message on queue '{0}'.", QueuePath), ex)
                {
                    Source = "QueueWriter.SendMessage"
                };
                mwx.SetMessageBody(message.Body);
                throw mwx;
            }
            finally
            {
                // Runs after both success and failure, so a caller must not reuse the message it
                // passed in.
                message.Dispose();
            }
        }

        public static QueueWriter Clone(QueueWriter original)
        {
            QueueWriter writer = null;
            if (original != null)
            {
                // Only the path is copied, so Recoverable and TimeToLive return to their defaults
                // of true and seven days. A null original gives null.
                writer = new QueueWriter(original.QueuePath);
            }
            return writer;
        }

        private void SetMessageProperties(Message message)
        {
            // Sender id, authentication, encryption and tracing are switched off on every message
            // sent from a MessageBody.
            message.Recoverable = this.Recoverable;
            message.AttachSenderId = false;
            message.TimeToBeReceived = TimeToLive;
            // With the default of seven days, a message that is not delivered, or not received,
            // within seven days of sending expires.
            message.TimeToReachQueue = TimeToLive;
            message.UseAuthentication = false;
            message.UseEncryption = false;
            message.UseTracing = false;
        }


        private void SetupQueue()
        {
            if (_queue == null)
            {
                if (!String.IsNullOrEmpty(_path))
                {
                    _queue = MessageHelper.OpenQueue(_path);
                }
                else
                {
                    // An empty path fails here, inside the send, and SendMessage wraps the error.
                    throw new InvalidOperationException("Cannot setup message queue when queue path is not set.");
                }
            }
        }

        protected virtual void SendMessageInternal(Message message)
        {
            this.SetupQueue();
            // The lock serialises Send calls on the shared MessageQueue. The method is virtual so
            // that a subclass can replace the actual send.
            lock (this._queueWriteLock)
            {
                this._queue.Send(message);
            }
        }

        protected virtual void Dispose(bool disposing)
        {

            if (disposing)
            {
                _queue?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
