/*
 * Tests for the sending side of the messaging library. Data and control messengers write a message
 * body to their router's queue of the matching kind. A failed write or a null body makes Send
 * return false and log an error. A data throttle holds sends back between its pickup and dropout
 * levels and tells the router's clients when it changes state. A shared setting inhibits only data
 * sends. The test subclasses expose the protected SendMessage and swap the queue measurement for a
 * level the test sets, so each throttle state change comes from an explicit Check call. Each test
 * makes fresh router queues under a new identity and deletes them in finally.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Messaging;
using System.Threading.Tasks;
using ValreNex.Messaging;
using ValreNex.Messaging.Data;
using Xunit;

namespace Messaging.Tests
{
    /// <summary>
    /// Makes the protected SendMessage public so a test can send a body straight to the router's
    /// data queue and see its true or false result.
    /// </summary>
    public sealed class TestDataMessenger : DataMessengerBase
    {
        public TestDataMessenger(QueueIdentity router) : base(router)
        {
        }

        public bool Send(MessageBody body) => SendMessage(body);
    }

    /// <summary>
    /// The control-side counterpart of TestDataMessenger; its sends land on the router's Control
    /// queue.
    /// </summary>
    public sealed class TestControlMessenger : ControlMessengerBase
    {
        public TestControlMessenger(QueueIdentity router) : base(router)
        {
        }

        public bool Send(MessageBody body) => SendMessage(body);
    }

    /// <summary>A throttle whose queue level the test sets (seam: MeasureKilobytesInQueue; Mono has no MSMQ counters).
    /// It turns on at 100 KB and off at 50 KB; its timer waits an hour, the test checks the queue itself.</summary>
    public sealed class LevelThrottle : DataMessageThrottle
    {
        public LevelThrottle(QueueIdentity identity)
            : base(identity, 100, 50, TimeSpan.FromHours(1), TimeSpan.FromHours(1))
        {
        }

        public double Level { get; set; }

        /// <summary>
        /// Level must be set before CheckQueue, because CheckQueue reads the queue size through
        /// MeasureKilobytesInQueue, which returns Level; each call is one state check at exactly
        /// that level.
        /// </summary>
        public void Check(double level)
        {
            Level = level;
            CheckQueue();
        }

        protected override double MeasureKilobytesInQueue() => Level;
    }

    public class SenderTests
    {
        /// <summary>
        /// Wait bounds every receive and every wait that is expected to succeed.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Nothing is how long a held send should still be blocked: a false result from
        /// Wait(Nothing) shows the send has not returned yet.
        /// </summary>
        private static readonly TimeSpan Nothing = TimeSpan.FromMilliseconds(300);

        public SenderTests()
        {
            MessagingFixture.EnsureInitialized();
        }

        /// <summary>
        /// Makes both queue kinds under a new "Rtr" identity and disposes the handles at once,
        /// since tests reopen queues by identity; callers must delete them in finally.
        /// </summary>
        private static QueueIdentity CreateRouterQueues()
        {
            QueueIdentity router = MessagingFixture.NewIdentity("Rtr");
            MessagingFixture.CreateQueue(router, QueueType.Data).Dispose();
            MessagingFixture.CreateQueue(router, QueueType.Control).Dispose();
            return router;
        }

        /// <summary>
        /// Blocks for up to Wait for a message; the queue is disposed but the received message is
        /// handed back to the caller.
        /// </summary>
        private static Message Receive(QueueIdentity identity, QueueType type)
        {
            using (MessageQueue queue = MessagingFixture.OpenQueue(identity, type))
                return queue.Receive(Wait);
        }

        [Fact]
        public void MessengersSendTheBodyToTheRouterQueueOfTheirKind()
        {
            QueueIdentity router = CreateRouterQueues();
            try
            {
                using (var data = new TestDataMessenger(router))
                using (var control = new TestControlMessenger(router))
                {
                    // Delete, AppSpecificId and Priority are set here so the assertions below can
                    // see how each one maps onto the written message's label, AppSpecific and
                    // priority.
                    Assert.True(data.Send(new DataMessage(router, OperationType.Delete) { Payload = "gone", AppSpecificId = 7, Priority = Priority.High }));
                    Assert.True(control.Send(new ControlMessage(router, router, ControlAction.None) { Payload = "hello" }));
                }

                using (Message message = Receive(router, QueueType.Data))
                {
                    Assert.Equal("DEL", message.Label);
                    Assert.Equal(7, message.AppSpecific);
                    Assert.Equal(MessagePriority.High, message.Priority);
                    Assert.Equal("gone", ((DataMessage)message.Body).Payload);
                }
                using (Message message = Receive(router, QueueType.Control))
                {
                    // A control message's label is its action followed by " from " and the
                    // sender's identity, which here is the router itself.
                    Assert.Equal("None from " + router.Identity, message.Label);
                    Assert.Equal("hello", ((ControlMessage)message.Body).Payload);
                }
            }
            finally
            {
                MessagingFixture.DeleteQueues(router);
            }
        }

        [Fact]
        public void SendReturnsFalseAndLogsWhenTheMessageCannotBeWritten()
        {
            QueueIdentity router = CreateRouterQueues();
            try
            {
                using (var messenger = new TestDataMessenger(router))
                {
                    // The writer fails exactly one write with InsufficientResources, so the first
                    // send fails, the null body fails for its own reason, and the third send goes
                    // through.
                    var writer = new FailingQueueWriter(messenger.Settings.GetQueuePath()) { FailureCode = MessageQueueErrorCode.InsufficientResources };
                    writer.FailNext(1);
                    messenger.SetMessageWriter(writer);
                    Assert.False(messenger.Send(new DataMessage(router, OperationType.Insert)));
                    Assert.False(messenger.Send(null));
                    Assert.True(messenger.Send(new DataMessage(router, OperationType.Insert)));
                }

                string path = router.GetPath(QueueType.Data);
                // The log is shared by every test, so entries are filtered by this queue's path;
                // Single also proves the failure was logged once.
                LogEntry writeFailure = MessagingFixture.Log.Find(MessageLogPriority.Error, "Message Write Failure").Single(e => e.Message.Contains(path));
                Assert.True(Assert.IsType<MessageWriteException>(writeFailure.Exception).InsufficientResources);
                // The null body is logged under the "Could not send message []:" entry with an
                // ArgumentException, unlike the write failure above.
                Assert.IsType<ArgumentException>(MessagingFixture.Log.Find(MessageLogPriority.Error, "Could not send message []:").Last().Exception);
            }
            finally
            {
                MessagingFixture.DeleteQueues(router);
            }
        }

        [Fact]
        public void ThrottleHoldsSendsBackFromItsPickupLevelUntilItsDropoutLevel()
        {
            QueueIdentity router = CreateRouterQueues();
            // Counts ThrottleStateChanged events; three are expected: on at 100, off at 50, on
            // again at 150.
            int changes = 0;
            try
            {
                using (var messenger = new TestDataMessenger(router))
                {
                    var throttle = new LevelThrottle(router);
                    throttle.ThrottleStateChanged += (s, e) => changes++;
                    messenger.Throttle = throttle;

                    // 99 KB is below the 100 KB pickup, so the throttle stays off and the send is
                    // written at once.
                    throttle.Check(99);
                    Assert.True(messenger.Send(new DataMessage(router, OperationType.Insert) { Payload = "free" }));

                    throttle.Check(100);
                    Assert.True(throttle.ThrottleActive);
                    // The send runs on another task because it blocks while the throttle is
                    // active.
                    Task<bool> held = Task.Run(() => messenger.Send(new DataMessage(router, OperationType.Insert) { Payload = "held" }));
                    Assert.False(held.Wait(Nothing));
                    // 51 KB is still above the 50 KB dropout, so the throttle stays active and the
                    // send stays held.
                    throttle.Check(51);
                    Assert.False(held.Wait(Nothing));
                    // Reaching the 50 KB dropout turns the throttle off, which releases the held
                    // send with a true result.
                    throttle.Check(50);
                    Assert.False(throttle.ThrottleActive);
                    Assert.True(held.Wait(Wait) && held.Result);

                    // the wait of a send is bounded by WaitTimeout
                    throttle.WaitTimeout = TimeSpan.FromMilliseconds(100);
                    // 150 KB turns the throttle on again, and nothing turns it off; the send
                    // finishes within Wait only because WaitTimeout caps its hold at 100 ms.
                    throttle.Check(150);
                    Assert.True(Task.Run(() => messenger.Send(new DataMessage(router, OperationType.Insert) { Payload = "late" })).Wait(Wait));
                    Assert.Equal(3, changes);
                }

                // All three payloads, including the one that waited out the timeout, arrive in the
                // order they were sent.
                Assert.Equal(new[] { "free", "held", "late" },
                    new[] { 1, 2, 3 }.Select(i => (string)MessagingFixture.Take(router, QueueType.Data, Wait).Payload));
                // The inactive message reports the level that turned the throttle off, and it is
                // logged once.
                Assert.Single(MessagingFixture.Log.Find(MessageLogPriority.Information, $"Throttle of {router.Identity} is now inactive (50 KB queued)"));
            }
            finally
            {
                MessagingFixture.DeleteQueues(router);
            }
        }

        [Fact]
        public void ThrottleThatCannotMeasureItsQueueStaysOffAndWarnsOnce()
        {
            // the MSMQ counters (mqrt.dll) that DataMessageThrottle measures with are not there under Mono
            QueueIdentity router = CreateRouterQueues();
            try
            {
                // Pickup 1 and dropout 0 would turn the throttle on at almost any measured level,
                // so it staying off shows that the measurement failed.
                using (var throttle = new DataMessageThrottle(router, 1, 0, TimeSpan.FromHours(1), TimeSpan.FromHours(1)))
                {
                    // Two checks are made so the test can show the warning is logged once and not
                    // once per check.
                    throttle.CheckQueue();
                    throttle.CheckQueue();
                    Assert.False(throttle.ThrottleActive);
                    // While the throttle is inactive, a zero-timeout Wait has to return without
                    // throwing.
                    throttle.Wait(TimeSpan.Zero);
                }
                Assert.Single(MessagingFixture.Log.Find(MessageLogPriority.Warning, $"Could not measure queue {router.Identity}"));
            }
            finally
            {
                MessagingFixture.DeleteQueues(router);
            }
        }

        [Fact]
        public void ThrottleControlMessageReachesTheRoutersClients()
        {
            QueueIdentity routerId = CreateRouterQueues();
            QueueIdentity client = MessagingFixture.NewIdentity("Cli");
            MessagingFixture.CreateQueue(client, QueueType.Data).Dispose();
            MessagingFixture.CreateQueue(client, QueueType.Control).Dispose();
            // A concurrent queue, because the control handler runs on the listener's thread while
            // the test reads the states.
            var throttleStates = new ConcurrentQueue<bool>();
            try
            {
                using (var router = new Router(routerId))
                using (var listener = new QueueListener(client, routerId))
                using (var messenger = new TestDataMessenger(routerId))
                {
                    router.Start();
                    // The first handler ignores data messages; the second records the
                    // ThrottleActive flag of each control message the client gets.
                    listener.InitializeClient(m => { }, m => throttleStates.Enqueue(((ThrottleControlMessage)m).ThrottleActive)).Listen();
                    // Registration reaches the router asynchronously, so the test polls the
                    // Registrar until the client is listed before the throttle changes state.
                    Assert.True(MessagingFixture.WaitUntil(() => new Registrar(routerId).GetRegisteredClientIdentities().Contains(client), Wait));

                    // the messenger tells the router when its throttle turns on, then off
                    var throttle = new LevelThrottle(routerId);
                    messenger.Throttle = throttle;
                    throttle.Check(100);
                    throttle.Check(50);

                    Assert.True(MessagingFixture.WaitUntil(() => throttleStates.Count == 2, Wait));
                    // The client sees the on state, then the off state, in the order the throttle
                    // changed.
                    Assert.Equal(new[] { true, false }, throttleStates);
                }
            }
            finally
            {
                MessagingFixture.DeleteQueues(routerId, client);
            }
        }
    }

    /// <summary>
    /// Classes in the same xUnit collection do not run in parallel, which keeps this global setting
    /// from leaking into other tests that run at the same time.
    /// </summary>
    [Collection(SharedSettingsCollection.Name)]
    public class SenderSettingsTests
    {
        public SenderSettingsTests()
        {
            MessagingFixture.EnsureInitialized();
        }

        [Fact]
        public void InhibitSettingStopsTheDataMessengerOnly()
        {
            QueueIdentity router = MessagingFixture.NewIdentity("Rtr");
            MessagingFixture.CreateQueue(router, QueueType.Data).Dispose();
            MessagingFixture.CreateQueue(router, QueueType.Control).Dispose();
            // Set before the messengers are built and cleared in finally, so the other tests in
            // the collection see the default.
            MessagingFixture.SetSetting("DataMessenger.InhibitMessages", "true");
            try
            {
                using (var data = new TestDataMessenger(router))
                using (var control = new TestControlMessenger(router))
                {
                    Assert.True(data.Inhibit);
                    Assert.False(data.Send(new DataMessage(router, OperationType.Insert)));
                    Assert.True(control.Send(new ControlMessage(router, router, ControlAction.None)));
                }
                // A short wait is enough to show no data message was written; the control message
                // is then expected within 5 s.
                Assert.Null(MessagingFixture.Take(router, QueueType.Data, TimeSpan.FromMilliseconds(300)));
                Assert.NotNull(MessagingFixture.Take(router, QueueType.Control, TimeSpan.FromSeconds(5)));
            }
            finally
            {
                MessagingFixture.SetSetting("DataMessenger.InhibitMessages", null);
                MessagingFixture.DeleteQueues(router);
            }
        }
    }
}
