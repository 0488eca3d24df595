/*
 * Drives the client side of the messaging layer against real queues made through a shared fixture.
 * QueueListener registers its client queue with a router, hands data and control messages to
 * callbacks, applies a data filter and keeps going after a failing callback. ClientQueueRegister
 * retries failed registrations, and also sends them again after unregistering. Each test makes
 * fresh identities and queues and runs the listener in a using block. It waits on concurrent
 * collections filled by the callbacks, then pauses briefly to show nothing more arrives, and
 * deletes its queues in finally.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using ValreNex.Messaging;
using Xunit;

namespace Messaging.Tests
{
    public class ClientListenerTests
    {
        /// <summary>
        /// Wait bounds what is expected to happen; Nothing is the short window used to show that no
        /// further message turns up.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan Nothing = TimeSpan.FromMilliseconds(300);

        public ClientListenerTests()
        {
            // xUnit builds a new instance per test, so the fixture check runs before every test's
            // queues are created.
            MessagingFixture.EnsureInitialized();
        }

        private static void CreateQueues(QueueIdentity client, QueueIdentity router)
        {
            // The returned queue handles are disposed at once, since only the queues themselves
            // need to exist.
            MessagingFixture.CreateQueue(client, QueueType.Data).Dispose();
            MessagingFixture.CreateQueue(client, QueueType.Control).Dispose();
            // A null router skips the router's control queue, for tests without a router.
            if (router != null)
                MessagingFixture.CreateQueue(router, QueueType.Control).Dispose();
        }

        /// <summary>
        /// Callers also use ?. on the result, so a null from Take on timeout is allowed for.
        /// </summary>
        private static ControlMessage TakeControl(QueueIdentity router, TimeSpan timeout) =>
            (ControlMessage)MessagingFixture.Take(router, QueueType.Control, timeout);

        [Fact]
        public void ListenerRegistersWithTheRouterOnceItIsBackAndRunsEachCallbackOncePerMessage()
        {
            QueueIdentity client = MessagingFixture.NewIdentity("Cli");
            QueueIdentity router = MessagingFixture.NewIdentity("Rtr");
            CreateQueues(client, router);
            var data = new ConcurrentQueue<string>();
            var control = new ConcurrentQueue<ControlMessage>();
            // the listener sends its registration through the writer it is given; the first send fails as when the
            // router's queue is away
            var writer = new FailingQueueWriter();
            // Only the first send fails, so the test expects a retry: two attempts in all.
            writer.FailNext(1);
            try
            {
                // UnregisterOnShutdown makes Shutdown send the Unregister message checked further
                // down.
                using (var listener = new QueueListener(client, router, null, writer) { UnregisterOnShutdown = true })
                {
                    listener.InitializeClient(m => data.Enqueue((string)m.Payload), control.Enqueue).Listen();
                    // The log is shared across tests, so entries are narrowed to this router's
                    // component; the failed attempt must log exactly once.
                    Assert.Single(MessagingFixture.Log.Find(MessageLogPriority.Error, "Could not register client queue with Router")
                        .Where(e => e.Message.Contains(router.Component)));
                    ControlMessage registration = TakeControl(router, Wait);
                    Assert.Equal(ControlAction.Register, registration.Action);
                    Assert.Equal(client, registration.Sender);
                    Assert.Equal(2, writer.Attempts);

                    for (int i = 1; i <= 3; i++)
                        MessagingFixture.Put(client, QueueType.Data, new DataMessage(router, OperationType.Insert) { Payload = "data" + i });
                    // Recipient is set to the client so the listener accepts this control message
                    // as its own.
                    MessagingFixture.Put(client, QueueType.Control, new ThrottleControlMessage(router, true) { Recipient = client });

                    Assert.True(MessagingFixture.WaitUntil(() => data.Count == 3 && control.Count == 1, Wait));
                    // The pause after the wait shows that no callback runs a second time for a
                    // message already handled.
                    Thread.Sleep(Nothing);
                    Assert.Equal(new[] { "data1", "data2", "data3" }, data);
                    Assert.True(Assert.IsType<ThrottleControlMessage>(Assert.Single(control)).ThrottleActive);
                    // An empty data queue shows that every handled message was removed.
                    Assert.Null(MessagingFixture.Take(client, QueueType.Data, Nothing));

                    listener.Shutdown();
                    ControlMessage unregistration = TakeControl(router, Wait);
                    Assert.Equal(ControlAction.Unregister, unregistration.Action);
                    Assert.Equal(client, unregistration.Sender);
                }
            }
            finally
            {
                MessagingFixture.DeleteQueues(client, router);
            }
        }

        [Fact]
        public void ClientTakesTheControlMessagesMeantForItAndFiltersTheDataTheRouterDidNot()
        {
            QueueIdentity client = MessagingFixture.NewIdentity("Cli");
            QueueIdentity sender = MessagingFixture.NewIdentity("Snd");
            CreateQueues(client, null);
            var data = new ConcurrentQueue<string>();
            var control = new ConcurrentQueue<string>();
            try
            {
                using (var listener = new QueueListener(client))
                {
                    listener.InitializeClient(m => data.Enqueue((string)m.Payload), m => control.Enqueue((string)m.Payload))
                        .SetFilter(new DataMessageFilter { UpdateType = OperationType.Insert })
                        .Listen();

                    MessagingFixture.Put(client, QueueType.Data, new DataMessage(sender, OperationType.Insert) { Payload = "insert" });
                    MessagingFixture.Put(client, QueueType.Data, new DataMessage(sender, OperationType.Delete) { Payload = "delete" });
                    // Filtered marks a message the router already checked, so the listener
                    // delivers this Delete even though its own filter only wants Insert.
                    MessagingFixture.Put(client, QueueType.Data, new DataMessage(sender, OperationType.Delete) { Payload = "routed delete", Filtered = true });
                    // Control messages addressed to the client or to no one are delivered, while
                    // the one addressed to the sender is dropped. None is left behind on the
                    // control queue, as checked below.
                    MessagingFixture.Put(client, QueueType.Control, new ControlMessage(sender, client, ControlAction.None) { Payload = "mine" });
                    MessagingFixture.Put(client, QueueType.Control, new ControlMessage(sender, sender, ControlAction.None) { Payload = "other's" });
                    MessagingFixture.Put(client, QueueType.Control, new ControlMessage(sender, null, ControlAction.Filter) { Payload = "broadcast" });

                    Assert.True(MessagingFixture.WaitUntil(() => data.Count == 2 && control.Count == 2, Wait));
                    Thread.Sleep(Nothing);
                    Assert.Equal(new[] { "insert", "routed delete" }, data);
                    Assert.Equal(new[] { "mine", "broadcast" }, control);
                    Assert.Null(MessagingFixture.Take(client, QueueType.Data, Nothing));
                    Assert.Null(MessagingFixture.Take(client, QueueType.Control, Nothing));
                }
            }
            finally
            {
                MessagingFixture.DeleteQueues(client);
            }
        }

        [Fact]
        public void AMessageAnotherReaderTookWhileItWasProcessed_LeavesTheNextMessageToBeProcessed()
        {
            QueueIdentity client = MessagingFixture.NewIdentity("Cli");
            QueueIdentity sender = MessagingFixture.NewIdentity("Snd");
            CreateQueues(client, null);
            MessagingFixture.Put(client, QueueType.Data, new DataMessage(sender, OperationType.Insert) { Payload = "first" });
            MessagingFixture.Put(client, QueueType.Data, new DataMessage(sender, OperationType.Insert) { Payload = "second" });
            var data = new ConcurrentQueue<string>();
            try
            {
                using (var listener = new QueueListener(client))
                {
                    listener.InitializeClient(m =>
                    {
                        // The callback takes "first" off the queue itself while it is being
                        // processed, so the listener finds it already gone. The asserts require
                        // "second" to be delivered anyway, not removed in its place.
                        if ((string)m.Payload == "first")
                            Assert.Equal("first", MessagingFixture.Take(client, QueueType.Data, Wait).Payload);
                        data.Enqueue((string)m.Payload);
                    }).Listen();

                    Assert.True(MessagingFixture.WaitUntil(() => data.Count == 2, Wait));
                    Assert.Equal(new[] { "first", "second" }, data);
                }
            }
            finally
            {
                MessagingFixture.DeleteQueues(client);
            }
        }

        [Fact]
        public void ClientsOwnFilterReachesTheRouter_WhichThenSendsItOnlyMatchingMessages()
        {
            QueueIdentity client = MessagingFixture.NewIdentity("Cli");
            QueueIdentity routerId = MessagingFixture.NewIdentity("Rtr");
            CreateQueues(client, routerId);
            // The router reads its data queue, so that queue must exist before the router starts.
            MessagingFixture.CreateQueue(routerId, QueueType.Data).Dispose();
            var data = new ConcurrentQueue<string>();
            try
            {
                using (var router = new Router(routerId))
                using (var listener = new QueueListener(client, routerId))
                {
                    router.Start();
                    listener.InitializeClient(m => data.Enqueue(m.Payload + (m.Filtered ? "/filtered" : "")))
                        .SetFilter(new DataMessageFilter { UpdateType = OperationType.Update })
                        .Listen();
                    // Data is sent only after the router logs that it stored the client's filter;
                    // sent earlier, the insert could be forwarded before filtering applies.
                    Assert.True(MessagingFixture.WaitUntil(() =>
                        MessagingFixture.Log.Find(MessageLogPriority.Diagnostic, "Updated filter for client " + client.Identity + ".").Count > 0, Wait));

                    // Data goes to the router, which forwards only the update and marks it as
                    // filtered; hence the single "update/filtered".
                    MessagingFixture.Put(routerId, QueueType.Data, new DataMessage(routerId, OperationType.Insert) { Payload = "insert" });
                    MessagingFixture.Put(routerId, QueueType.Data, new DataMessage(routerId, OperationType.Update) { Payload = "update" });

                    Assert.True(MessagingFixture.WaitUntil(() => data.Count == 1, Wait));
                    Thread.Sleep(Nothing);
                    Assert.Equal(new[] { "update/filtered" }, data);
                }
            }
            finally
            {
                MessagingFixture.DeleteQueues(client, routerId);
            }
        }

        [Fact]
        public void FailingDataCallbackRunsOnceIsLoggedAndListeningGoesOn()
        {
            QueueIdentity client = MessagingFixture.NewIdentity("Cli");
            CreateQueues(client, null);
            // The client's unique component in the text lets the log search find only this test's
            // entry.
            string failure = "callback failed " + client.Component;
            var calls = new ConcurrentQueue<string>();
            try
            {
                using (var listener = new QueueListener(client))
                {
                    listener.InitializeClient(m =>
                    {
                        calls.Enqueue((string)m.Payload);
                        if ((string)m.Payload == "bad")
                            throw new InvalidOperationException(failure);
                    }).Listen();

                    MessagingFixture.Put(client, QueueType.Data, new DataMessage(client, OperationType.Update) { Payload = "bad" });
                    MessagingFixture.Put(client, QueueType.Data, new DataMessage(client, OperationType.Update) { Payload = "good" });

                    Assert.True(MessagingFixture.WaitUntil(() => calls.Count == 2, Wait));
                    Thread.Sleep(Nothing);
                    Assert.Equal(new[] { "bad", "good" }, calls);
                    // Exactly one error entry is logged, and the empty queue below shows "bad" was
                    // not delivered again.
                    LogEntry logged = Assert.Single(MessagingFixture.Log.Find(MessageLogPriority.Error, failure));
                    Assert.StartsWith("Processing of message ", logged.Message);
                    Assert.Null(MessagingFixture.Take(client, QueueType.Data, Nothing));
                }
            }
            finally
            {
                MessagingFixture.DeleteQueues(client);
            }
        }

        [Fact]
        public void DeferredRegistrationRepeatsEachIntervalUntilItSucceedsOrIsStopped()
        {
            QueueIdentity router = MessagingFixture.NewIdentity("Rtr");
            MessagingFixture.CreateQueue(router, QueueType.Control).Dispose();
            FailingQueueWriter Failing(int count)
            {
                var writer = new FailingQueueWriter();
                writer.FailNext(count);
                return writer;
            }
            // "retried" fails twice and then succeeds; the other two fail more often than the test
            // ever retries.
            FailingQueueWriter retried = Failing(2), unregistered = Failing(100), disabled = Failing(100);
            try
            {
                // A zero interval lets retries follow each other without waiting.
                using (var retrying = new ClientQueueRegister(router, MessagingFixture.NewIdentity("Cli"), retried) { RetryIntervalMinutes = 0 })
                using (var stopped = new ClientQueueRegister(router, MessagingFixture.NewIdentity("Cli"), unregistered) { RetryIntervalMinutes = 0 })
                using (var off = new ClientQueueRegister(router, MessagingFixture.NewIdentity("Cli"), disabled) { RetryIntervalMinutes = 0, RetryFailedRegistration = false })
                {
                    retrying.Register();
                    stopped.Register();
                    // Unregistering straight after a failed Register stops the retries, so this
                    // writer sees only one attempt.
                    stopped.Unregister();
                    off.Register();
                    // Register returns before a failed send is retried, so the first register is
                    // not yet registered here.
                    Assert.False(retrying.Registered);

                    Assert.True(MessagingFixture.WaitUntil(() => retrying.Registered, Wait));
                    // Three attempts: the two failures plus the one that went through.
                    Assert.Equal(3, retried.Attempts);
                    Assert.Equal(ControlAction.Register, TakeControl(router, Wait).Action);
                    Assert.Equal(1, unregistered.Attempts);
                    // With RetryFailedRegistration off, the single failed attempt is never
                    // repeated.
                    Assert.Equal(1, disabled.Attempts);
                    Assert.False(stopped.Registered || off.Registered);
                }
            }
            finally
            {
                MessagingFixture.DeleteQueues(router);
            }
        }

        [Fact]
        public void RegisterAfterUnregisterSendsTheRegistrationAgain()
        {
            QueueIdentity router = MessagingFixture.NewIdentity("Rtr");
            MessagingFixture.CreateQueue(router, QueueType.Control).Dispose();
            try
            {
                using (var register = new ClientQueueRegister(router, MessagingFixture.NewIdentity("Cli")))
                {
                    register.Register();
                    Assert.Equal(ControlAction.Register, TakeControl(router, Wait).Action);
                    register.Unregister();
                    Assert.Equal(ControlAction.Unregister, TakeControl(router, Wait).Action);

                    register.Register();
                    // The ?. turns a timeout into a failed comparison instead of a
                    // NullReferenceException; a new Register after Unregister must send again.
                    Assert.Equal(ControlAction.Register, TakeControl(router, Wait)?.Action);
                    Assert.True(register.Registered);
                }
            }
            finally
            {
                MessagingFixture.DeleteQueues(router);
            }
        }
    }
}
