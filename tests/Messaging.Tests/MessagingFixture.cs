using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Messaging;
using System.Reflection;
using System.Threading;
using ValreNex.Messaging;
using Xunit;

namespace Messaging.Tests
{
    /// <summary>
    /// What every messaging test shares: the host's one-time set-up of the static <see cref="Logger"/> and
    /// <see cref="Configurator"/>, and helpers for the test queues (always on host "localhost").
    /// </summary>
    public static class MessagingFixture
    {
        /// <summary>
        /// Gate guards _initialized, so test classes constructed on parallel threads do not both
        /// initialize.
        /// </summary>
        private static readonly object Gate = new object();
        private static bool _initialized;

        /// <summary>Records everything the messaging code logs (not echoed to the console).</summary>
        public static RecordingLogger Log { get; } = new RecordingLogger();

        /// <summary>The settings store handed to <see cref="Configurator"/>; change it through <see cref="SetSetting"/>.</summary>
        public static DevelopmentConfiguration Configuration { get; } = new DevelopmentConfiguration();

        /// <summary>Initializes <see cref="Logger"/> and <see cref="Configurator"/> once per process (as a host must).</summary>
        public static void EnsureInitialized()
        {
            lock (Gate)
            {
                if (_initialized)
                    return;

                Logger.Initialize(Log);
                // The wrapper makes the library's Save and Read take the same lock as SetSetting's
                // writes.
                Configurator.Initialize(new LockedConfiguration(Configuration));
                // The flag is set last, inside the lock, so a caller that returns early finds both
                // initialized.
                _initialized = true;
            }
        }

        /// <summary>Sets (value not null) or removes (null) a setting; tests that change a setting other tests read
        /// belong to the <see cref="SharedSettingsCollection"/>.</summary>
        public static void SetSetting(string key, string value)
        {
            EnsureInitialized();
            lock (Configuration)
            {
                // Null removes the key rather than storing null, so a removed key reads as not
                // held.
                if (value == null)
                    Configuration.Configuration.Remove(key);
                else
                    Configuration.Configuration[key] = value;
            }
        }

        /// <summary>An identity on host "localhost" with a component name unique to the caller.</summary>
        public static QueueIdentity NewIdentity(string prefix)
        {
            // Ten hex digits of a Guid keep names short yet distinct, as in "KaAdmin" followed by
            // 10 characters.
            return new QueueIdentity(prefix + Guid.NewGuid().ToString("N").Substring(0, 10), "localhost");
        }

        /// <summary>Creates a queue through the library's provisioning (<see cref="MessageHelper.CreateLocalQueue(string)"/>).
        /// Use a new identity per test: under Mono MessageQueue.Exists knows only the queues of its own process.</summary>
        public static MessageQueue CreateQueue(QueueIdentity identity, QueueType type)
        {
            return MessageHelper.CreateLocalQueue(identity.GetPath(type));
        }

        /// <summary>Opens a queue by its plain path for the test's own reads and writes.</summary>
        public static MessageQueue OpenQueue(QueueIdentity identity, QueueType type)
        {
            return new MessageQueue(identity.GetPath(type)) { Formatter = new BinaryMessageFormatter() };
        }

        /// <summary>Puts a message body on a queue, as a <see cref="QueueWriter"/> would.</summary>
        public static void Put(QueueIdentity identity, QueueType type, MessageBody body)
        {
            using (var writer = new QueueWriter(identity.GetPath(type)))
                writer.SendMessage(body);
        }

        /// <summary>Takes the next message body of a queue, or null when none comes within the timeout.</summary>
        public static MessageBody Take(QueueIdentity identity, QueueType type, TimeSpan timeout)
        {
            using (MessageQueue queue = OpenQueue(identity, type))
            {
                try
                {
                    // A timeout throws, so null means nothing arrived, and the message is disposed
                    // after its Body is read.
                    using (Message message = queue.Receive(timeout))
                        return (MessageBody)message.Body;
                }
                catch (MessageQueueException)
                {
                    return null;
                }
            }
        }

        /// <summary>Deletes the Data, Control and Retry queues of the identities (those that exist).</summary>
        public static void DeleteQueues(params QueueIdentity[] identities)
        {
            foreach (QueueIdentity identity in identities)
            {
                foreach (QueueType type in new[] { QueueType.Data, QueueType.Control, QueueType.Retry })
                {
                    try
                    {
                        // Each type is tried on its own, so a queue that was never created does
                        // not stop the others from being deleted.
                        MessageQueue.Delete(identity.GetPath(type));
                    }
                    catch (Exception)
                    {
                        // not there
                    }
                }
            }
        }

        /// <summary>Polls the condition until it holds or the timeout passes; returns its last value.</summary>
        public static bool WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (!condition())
            {
                // After the deadline the condition is checked once more, so one that became true
                // during the last sleep still counts.
                if (DateTime.UtcNow > end)
                    return condition();
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>A <see cref="MessageQueueException"/> with an error code (its constructors are not public).</summary>
        public static MessageQueueException QueueException(MessageQueueErrorCode code)
        {
            // The public and non-public flags reach the constructor that takes only the error
            // code.
            return (MessageQueueException)Activator.CreateInstance(typeof(MessageQueueException),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { code }, null);
        }

        private sealed class LockedConfiguration : IMessagingConfiguration
        {
            private readonly DevelopmentConfiguration _inner;

            public LockedConfiguration(DevelopmentConfiguration inner)
            {
                _inner = inner;
            }

            public void Save(string section, string key, string value)
            {
                lock (_inner)
                    _inner.Save(section, key, value);
            }

            public string Read(string section, string key)
            {
                lock (_inner)
                    return _inner.Read(section, key);
            }
        }
    }

    /// <summary>One message the messaging code logged.</summary>
    public sealed class LogEntry
    {
        public LogEntry(MessageLogPriority priority, string target, string message, Exception exception)
        {
            Priority = priority;
            Target = target;
            // A null message is kept as an empty string so that Find's IndexOf never gets null.
            Message = message ?? string.Empty;
            Exception = exception;
        }

        public MessageLogPriority Priority { get; }
        public string Target { get; }
        public string Message { get; }
        public Exception Exception { get; }

        public override string ToString() => $"{Target} ({Priority}): {Message}";
    }

    /// <summary>An <see cref="IMessagingLogger"/> that keeps every entry, for tests to look for theirs.</summary>
    public sealed class RecordingLogger : IMessagingLogger
    {
        /// <summary>
        /// The library logs from its own threads, such as the keep-alive timer, while tests read,
        /// hence a concurrent queue.
        /// </summary>
        private readonly ConcurrentQueue<LogEntry> _entries = new ConcurrentQueue<LogEntry>();

        public void Write(MessageLogPriority priority, string target, string message, Exception exception)
        {
            _entries.Enqueue(new LogEntry(priority, target, message, exception));
        }

        /// <summary>
        /// Each read returns a snapshot, so later entries do not change a list already taken.
        /// </summary>
        public IReadOnlyList<LogEntry> Entries => _entries.ToArray();

        /// <summary>The entries of a priority whose message contains the text (pass something unique to the test).</summary>
        public IReadOnlyList<LogEntry> Find(MessageLogPriority priority, string text)
        {
            return _entries.Where(e => e.Priority == priority && e.Message.IndexOf(text, StringComparison.Ordinal) >= 0).ToArray();
        }
    }

    /// <summary>A <see cref="QueueWriter"/> that can fail its next sends, as when the queue is away, and counts them.</summary>
    public class FailingQueueWriter : QueueWriter
    {
        private int _failuresLeft;

        public FailingQueueWriter()
        {
        }

        public FailingQueueWriter(string queuePath) : base(queuePath)
        {
        }

        /// <summary>How many send attempts were made, failed ones included.</summary>
        public int Attempts { get; private set; }

        /// <summary>The error code the failing sends raise.</summary>
        public MessageQueueErrorCode FailureCode { get; set; } = MessageQueueErrorCode.QueueNotFound;

        /// <summary>Makes the next <paramref name="count"/> sends fail with <see cref="FailureCode"/>.</summary>
        public void FailNext(int count)
        {
            // Exchange sets the count even while a send on another thread is decrementing it.
            Interlocked.Exchange(ref _failuresLeft, count);
        }

        protected override void SendMessageInternal(Message message)
        {
            // Attempts is counted before any failure, so failed sends are included.
            Attempts++;
            // With FailNext(1), the first send takes the counter to 0 and fails, and the next
            // takes it to -1 and goes through.
            if (Interlocked.Decrement(ref _failuresLeft) >= 0)
                throw MessagingFixture.QueueException(FailureCode);
            // After a decrement below zero the counter is reset to 0, so it never drifts further
            // down over many sends.
            Interlocked.Exchange(ref _failuresLeft, 0);
            base.SendMessageInternal(message);
        }
    }

    /// <summary>
    /// Tests that change a setting which other tests read (for example "DataMessenger.InhibitMessages") go in this
    /// collection: xunit runs it on its own, after the parallel ones.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class SharedSettingsCollection
    {
        /// <summary>
        /// The same constant names the definition and each [Collection] that joins it.
        /// </summary>
        public const string Name = "Shared messaging settings";
    }
}
