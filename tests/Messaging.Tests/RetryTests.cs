using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Messaging;
using System.Reflection;
using ValreNex.Messaging;
using Xunit;

namespace Messaging.Tests
{
    /// <summary>
    /// Retry: a data message whose processing asks for a retry is handled as
    /// MessageHandlerBase.RetryDataMessage says (with MESSAGE_RETRY_LIMIT = 1 it is put on the Retry queue once, then
    /// abandoned and logged),
    /// consecutive retries throttle the handler, and MessageHandlerBase.ProcessRetryMessages hands what stands on the
    /// Retry queue, through a MessageRetryReader, to the data processor again.
    /// </summary>
    /// <remarks>
    /// ProcessRetryMessages runs only from a timer that nothing starts (StartRetryTimer is never called, and would
    /// wait 5 minutes); the tests call it as that timer would, by reflection.
    /// </remarks>
    public class RetryTests
    {
        /// <summary>
        /// Wait bounds how long a test waits for something it expects; Quiet is how long a Take
        /// must come back empty before the queue counts as empty.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(500);

        public RetryTests()
        {
            MessagingFixture.EnsureInitialized();
        }

        [Fact]
        public void AMessageWhoseProcessingAsksForARetry_IsRequeuedOnce_ThenAbandonedAndLogged()
        {
            QueueIdentity id = MessagingFixture.NewIdentity("Retry");
            // The log is shared by every test, so the component in the text lets Abandoned find
            // only this test's entry.
            string marker = "transient failure " + id.Component;
            // All three queues exist before Start. They stay open here and are disposed, then
            // deleted, in finally even when an assertion fails.
            var queues = new[] { QueueType.Data, QueueType.Control, QueueType.Retry }.Select(t => MessagingFixture.CreateQueue(id, t)).ToArray();
            try
            {
                using (var handler = new TestHandler(id, context => throw new MessageBodyProcessingException(marker) { Retry = true }))
                {
                    handler.Start();
                    MessagingFixture.Put(id, QueueType.Data, new DataMessage(id, OperationType.Update));

                    // The first failure puts the message on the Retry queue with RetryCount 1;
                    // Take removes it, so it is not read a second time.
                    var requeued = (DataMessage)MessagingFixture.Take(id, QueueType.Retry, Wait);
                    Assert.Equal(1, requeued.RetryCount);
                    Assert.Equal(1, handler.RetryMessageCount);
                    // After one retry nothing has been abandoned yet.
                    Assert.Null(Abandoned(marker));

                    // Handed back as the data reader would hand it. The log shows Retry [2]: the
                    // count goes from 1 to 2, past the limit of 1, so the message is abandoned,
                    // not requeued.
                    handler.Handle(requeued);
                    Assert.True(MessagingFixture.WaitUntil(() => Abandoned(marker) != null, Wait));
                    LogEntry abandoned = Abandoned(marker);
                    Assert.Equal(nameof(TestHandler), abandoned.Target);
                    Assert.Contains("Operation [Update]; Filtered [False] Retry [2]", abandoned.Message);
                    // Abandoning counts neither as a retry nor as a failure.
                    Assert.Equal(1, handler.RetryMessageCount);
                    Assert.Equal(0, handler.FailedMessageCount);
                    handler.Stop();
                }

                // Neither queue holds anything after Stop, so the abandoned message was not put
                // back anywhere.
                Assert.Null(MessagingFixture.Take(id, QueueType.Data, Quiet));
                Assert.Null(MessagingFixture.Take(id, QueueType.Retry, Quiet));
            }
            finally
            {
                foreach (MessageQueue queue in queues)
                    queue.Dispose();
                MessagingFixture.DeleteQueues(id);
            }
        }

        [Fact]
        public void ProcessRetryMessages_HandsEachMessageOfTheRetryQueueToTheDataProcessor()
        {
            QueueIdentity id = MessagingFixture.NewIdentity("RetryRead");
            var processed = new ConcurrentQueue<DataMessage>();
            // Only the Retry queue is needed and the handler is never started;
            // ProcessRetryMessages reads the queue itself.
            using (MessagingFixture.CreateQueue(id, QueueType.Retry))
            using (var handler = new TestHandler(id, context => { processed.Enqueue(context.Data); context.Completed(); }))
            {
                try
                {
                    // RetryCount 1 makes these look like messages that have already been retried
                    // once.
                    MessagingFixture.Put(id, QueueType.Retry, new DataMessage(id, OperationType.Insert) { RetryCount = 1 });
                    MessagingFixture.Put(id, QueueType.Retry, new DataMessage(id, OperationType.Delete) { RetryCount = 1 });

                    handler.ProcessRetryMessages();

                    // The processor runs before ProcessRetryMessages returns, and in the order the
                    // messages were put.
                    Assert.Equal("Insert Delete", string.Join(" ", processed.Select(m => m.Operation)));
                    Assert.False(handler.IsRetryInProgress);
                    // The read empties the Retry queue.
                    Assert.Null(MessagingFixture.Take(id, QueueType.Retry, Quiet));
                }
                finally
                {
                    MessagingFixture.DeleteQueues(id);
                }
            }
        }

        [Fact]
        public void ConsecutiveRetries_ThrottleTheHandler_WhichThenLeavesTheRetryQueue_UntilAMessageCompletes()
        {
            QueueIdentity id = MessagingFixture.NewIdentity("RetryThrottle");
            // The process action reads outcome on every call, so changing it between Handle calls
            // switches what the next message does.
            string outcome = "retry";
            var processed = new ConcurrentQueue<DataMessage>();
            Action<IProcessingContext> process = context =>
            {
                processed.Enqueue(context.Data);
                switch (outcome)
                {
                    case "retry": throw new MessageBodyProcessingException("retry " + id.Component) { Retry = true };
                    case "fail": throw new InvalidOperationException("fail " + id.Component);
                    default: context.Completed(); break;
                }
            };

            using (MessagingFixture.CreateQueue(id, QueueType.Retry))
            using (var handler = new TestHandler(id, process))
            {
                try
                {
                    // Failures that ask for no retry are counted, and do not throttle.
                    outcome = "fail";
                    // Handle runs synchronously, so the counters can be checked straight after it.
                    handler.Handle(new DataMessage(id, OperationType.Insert));
                    Assert.Equal(1, handler.FailedMessageCount);
                    Assert.Single(MessagingFixture.Log.Find(MessageLogPriority.Error, "fail " + id.Component));

                    // Three retries in a row are tolerated; the fourth turns the throttle on.
                    outcome = "retry";
                    // Each of these retries also puts its message on the Retry queue, ahead of the
                    // Delete put below.
                    for (int i = 0; i < 3; i++)
                        handler.Handle(new DataMessage(id, OperationType.Insert));
                    Assert.False(handler.IsThrottleActive);
                    handler.Handle(new DataMessage(id, OperationType.Insert));
                    Assert.True(handler.IsThrottleActive);
                    // Logged counts only entries made since this handler was created, so the
                    // shared log from other tests does not affect the count.
                    Assert.Equal(1, handler.Logged("Message throttling is now active due to problems processing messages."));

                    // While throttled, the retry queue is left alone.
                    MessagingFixture.Put(id, QueueType.Retry, new DataMessage(id, OperationType.Delete));
                    handler.ProcessRetryMessages();
                    // The Delete is still on the queue; a throttled handler does not read it.
                    Assert.DoesNotContain(processed, m => m.Operation == OperationType.Delete);

                    // One message that completes lifts the throttle, and the retry queue is read again.
                    outcome = "complete";
                    handler.Handle(new DataMessage(id, OperationType.Update));
                    Assert.False(handler.IsThrottleActive);
                    Assert.Equal(1, handler.Logged("Message throttling is now inactive."));
                    handler.ProcessRetryMessages();
                    // The four requeued Inserts come off the queue first, so only the last message
                    // processed is the Delete.
                    Assert.Equal(OperationType.Delete, processed.Last().Operation);
                    // Retries, throttling and completions leave the failure count at its one real
                    // failure.
                    Assert.Equal(1, handler.FailedMessageCount);
                }
                finally
                {
                    MessagingFixture.DeleteQueues(id);
                }
            }
        }

        [Fact]
        public void MessageRetryReader_LogsAMessageItsActionCannotTake_AndGoesOnToTheNext()
        {
            QueueIdentity id = MessagingFixture.NewIdentity("RetryReader");
            var taken = new ConcurrentQueue<OperationType>();
            using (MessagingFixture.CreateQueue(id, QueueType.Retry))
            using (var reader = new MessageRetryReader(id, message =>
            {
                var data = (DataMessage)message.Body;
                if (data.Operation == OperationType.Insert)
                    throw new InvalidOperationException("cannot take " + id.Component);
                taken.Enqueue(data.Operation);
            }))
            {
                try
                {
                    MessagingFixture.Put(id, QueueType.Retry, new DataMessage(id, OperationType.Insert));
                    MessagingFixture.Put(id, QueueType.Retry, new DataMessage(id, OperationType.Update));

                    // Process counts the message whose action threw along with the one that was
                    // taken.
                    Assert.Equal(2, reader.Process());
                    Assert.Equal(OperationType.Update, Assert.Single(taken));
                    LogEntry logged = Assert.Single(MessagingFixture.Log.Find(MessageLogPriority.Error, "cannot take " + id.Component));
                    Assert.Equal(nameof(MessageRetryReader), logged.Target);
                    // Zero on the second read: the message that could not be taken was logged and
                    // removed, not left on the queue.
                    Assert.Equal(0, reader.Process());
                }
                finally
                {
                    MessagingFixture.DeleteQueues(id);
                }
            }
        }

        /// <summary>
        /// Matches on the exception message, so a test only sees the abandonment of its own marker.
        /// </summary>
        private static LogEntry Abandoned(string marker)
        {
            return MessagingFixture.Log.Entries.FirstOrDefault(e => e.Priority == MessageLogPriority.Error
                && e.Message.StartsWith("Message processing failed and the message was abandoned.", StringComparison.Ordinal)
                && e.Exception?.Message == marker);
        }

        /// <summary>
        /// The library's MessageHandler with a data processor that runs the test's action (through
        /// DataMessageProcessor, so an exception fails the context or marks it for a retry), and doors onto what its
        /// queue readers and retry timer would call.
        /// </summary>
        private sealed class TestHandler : MessageHandler
        {
            /// <summary>
            /// Field initializers run before the base constructor, so anything the base constructor
            /// logs falls within the count.
            /// </summary>
            private readonly int _firstEntry = MessagingFixture.Log.Entries.Count;

            public TestHandler(QueueIdentity identity, Action<IProcessingContext> process) : base(identity)
            {
                DataProcessor = new DataMessageProcessor(process);
                ControlProcessor = new ClientControlMessageProcessor(identity, null, message => { });
                KeepAliveProcessor = new NoOpKeepAliveProcessor();
            }

            /// <summary>What the data queue reader does with a message it took.</summary>
            public void Handle(DataMessage data)
            {
                // The Message is built as the data reader would receive it and is disposed once
                // handling returns.
                using (var message = new Message(data, new BinaryMessageFormatter()))
                    HandleDataQueueMessage(message);
            }

            /// <summary>What the retry timer does when it fires.</summary>
            public void ProcessRetryMessages()
            {
                // Looked up on MessageHandlerBase, which declares it. The null argument stands for
                // the timer's state. A renamed method makes GetMethod return null, and Invoke then
                // throws.
                typeof(MessageHandlerBase).GetMethod("ProcessRetryMessages", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(this, new object[] { null });
            }

            /// <summary>How often this handler type logged the text since this handler was made.</summary>
            public int Logged(string text)
            {
                // The handler logs under its runtime type name.
                return MessagingFixture.Log.Entries.Skip(_firstEntry).Count(e => e.Target == nameof(TestHandler) && e.Message == text);
            }
        }
    }
}
