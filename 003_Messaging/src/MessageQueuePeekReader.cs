using System;
using System.Diagnostics.CodeAnalysis;
using System.Messaging;
using System.Threading;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Reads the messages of one local queue on a thread of its own: it peeks at the next message, hands it to its
    /// action, then removes it from the queue.
    /// </summary>
    public sealed class MessageQueuePeekReader : IDisposable
    {
        private static readonly TimeSpan ReadTimeout = TimeSpan.FromMilliseconds(500);
        private readonly string _path;
        private readonly Action<Message> _messageAction;
        private readonly object _stateLock = new object();
        private MessageQueue _queue;
        private Thread _thread;
        private volatile bool _running;

        public MessageQueuePeekReader(QueueIdentity identity, QueueType queueType, Action<Message> messageAction)
        {
            if (identity == null)
                throw new ArgumentNullException(nameof(identity));
            if (messageAction == null)
                throw new ArgumentNullException(nameof(messageAction));

            _path = identity.GetPath(queueType);
            _messageAction = messageAction;
        }

        /// <summary>
        /// Gets or sets whether acknowledgement messages (keep alive answers) are read with their acknowledgement.
        /// </summary>
        public bool EnableAcknowledgement { get; set; }

        /// <summary>
        /// Gets or sets an action that runs before each read, such as a throttle.
        /// </summary>
        public Action ReadingNextMessage { get; set; }

        private string LogTarget => GetType().Name;

        public void Start()
        {
            lock (_stateLock)
            {
                if (_running)
                    return;

                _queue = new MessageQueue(_path) { Formatter = new BinaryMessageFormatter() };
                if (EnableAcknowledgement)
                    _queue.MessageReadPropertyFilter.Acknowledgment = true;

                _running = true;
                _thread = new Thread(ReadMessages) { IsBackground = true, Name = $"{LogTarget} {_path}" };
                _thread.Start();
            }
        }

        public void Stop()
        {
            Thread thread;
            lock (_stateLock)
            {
                _running = false;
                thread = _thread;
                _thread = null;
            }

            if (thread != null && thread != Thread.CurrentThread)
                thread.Join(TimeSpan.FromSeconds(5));

            lock (_stateLock)
            {
                _queue?.Dispose();
                _queue = null;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void ReadMessages()
        {
            while (_running)
            {
                ReadingNextMessage?.Invoke();
                Message message;
                try
                {
                    message = _queue.Peek(ReadTimeout);
                }
                catch (MessageQueueException)
                {
                    // Nothing arrived within the timeout (or the queue is not there yet): look again.
                    Thread.Sleep(50);
                    continue;
                }
                catch (Exception ex)
                {
                    // The queue server cannot be reached: report it and try again later.
                    Logger.WriteError(LogTarget, $"Could not read queue {_path}: {ex.Message}", ex);
                    Thread.Sleep(5000);
                    continue;
                }

                try
                {
                    _messageAction(message);
                }
                catch (Exception ex)
                {
                    Logger.WriteError(LogTarget, $"Could not process a message of queue {_path}: {ex.Message}", ex);
                }

                try
                {
                    _queue.ReceiveById(message.Id, ReadTimeout)?.Dispose();
                }
                catch (Exception ex) when (ex is MessageQueueException || ex is InvalidOperationException)
                {
                    // The message is gone already (another reader took it): the next one waits for its own turn.
                }
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
