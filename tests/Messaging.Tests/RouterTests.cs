/*
 * Tests the router side of the messaging library, against real local queues and, for RouterCore,
 * against in-memory writers. The queue tests start a Router on a fresh identity and register
 * clients with ClientQueueRegister. They answer the router's filter requests by posting Filter
 * control messages to its Control queue, then read what reaches each client's Data and Control
 * queues. Registrar keeps each router's client list through the static Configurator that
 * MessagingFixture initializes, so a new Router for the same identity can reload it. The
 * RouterCore test swaps each client's writers for MemoryWriter to check how each send-failure code
 * is treated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Messaging;
using ValreNex.Messaging;
using ValreNex.Messaging.Data;
using Xunit;

namespace Messaging.Tests
{
    public class RouterTests
    {
        /// <summary>
        /// Wait bounds the first read of a queue, when a message is expected; Nothing bounds each
        /// later read, so a drain ends 300 ms after the last message arrives.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan Nothing = TimeSpan.FromMilliseconds(300);

        /// <summary>
        /// xunit makes a new instance for each test, so this runs per test; EnsureInitialized
        /// returns at once after its first call.
        /// </summary>
        public RouterTests()
        {
            MessagingFixture.EnsureInitialized();
        }

        /// <summary>
        /// Only Data and Control queues are made. The handles are disposed at once; the queues stay
        /// until DeleteQueues removes them.
        /// </summary>
        private static void CreateQueues(params QueueIdentity[] identities)
        {
            foreach (QueueIdentity identity in identities)
            {
                MessagingFixture.CreateQueue(identity, QueueType.Data).Dispose();
                MessagingFixture.CreateQueue(identity, QueueType.Control).Dispose();
            }
        }

        private static ClientQueueRegister Register(QueueIdentity router, QueueIdentity client)
        {
            var register = new ClientQueueRegister(router, client);
            register.Register();
            // Failing here points at the registration step rather than at a later missing message.
            Assert.True(register.Registered);
            return register;
        }

        private static void SendFilter(QueueIdentity router, QueueIdentity client, OperationType accepted)
        {
            // what a client's ClientControlMessageProcessor answers to the router's filter request
            MessagingFixture.Put(router, QueueType.Control,
                new ControlMessage(client, router, ControlAction.Filter) { Payload = new DataMessageFilter { UpdateType = accepted } });
        }

        /// <summary>
        /// Polled through WaitUntil, because the router takes the filter reply from its Control
        /// queue on its own time, after SendFilter has returned.
        /// </summary>
        private static bool FilterUpdated(QueueIdentity client) =>
            MessagingFixture.Log.Find(MessageLogPriority.Diagnostic, "Updated filter for client " + client.Identity + ".").Count > 0;

        /// <summary>The payloads that reach a client's Data queue ("/filtered" when the router applied a filter).</summary>
        private static List<string> Drain(QueueIdentity client)
        {
            var payloads = new List<string>();
            // Example: with two messages queued, the first two Takes return them and the third
            // waits 300 ms, gets null and ends the loop with two payloads; with none queued, the
            // loop ends after 5 s with an empty list.
            for (MessageBody body = MessagingFixture.Take(client, QueueType.Data, Wait); body != null;
                 body = MessagingFixture.Take(client, QueueType.Data, Nothing))
                payloads.Add((string)body.Payload + (((DataMessage)body).Filtered ? "/filtered" : ""));
            return payloads;
        }

        /// <summary>The filter requests the router sent to a client's Control queue.</summary>
        private static int FilterRequests(QueueIdentity router, QueueIdentity client)
        {
            int count = 0;
            // Counting also empties the client's Control queue, so a later call counts only
            // requests sent after this one.
            for (var body = (ControlMessage)MessagingFixture.Take(client, QueueType.Control, Wait); body != null;
                 body = (ControlMessage)MessagingFixture.Take(client, QueueType.Control, Nothing))
            {
                Assert.Equal(ControlAction.Filter, body.Action);
                Assert.Equal(router, body.Sender);
                Assert.Equal(client, body.Recipient);
                count++;
            }
            return count;
        }

        /// <summary>
        /// Builds a new Registrar on each call, so WaitUntil sees whatever the router has saved by
        /// then.
        /// </summary>
        private static int RegisteredCount(QueueIdentity router) => new Registrar(router).GetRegisteredClientIdentities().Count;

        [Fact]
        public void DataMessageReachesEachRegisteredClientWhoseFilterAcceptsIt()
        {
            QueueIdentity routerId = MessagingFixture.NewIdentity("Rtr");
            QueueIdentity inserts = MessagingFixture.NewIdentity("Ins");
            QueueIdentity deletes = MessagingFixture.NewIdentity("Del");
            QueueIdentity all = MessagingFixture.NewIdentity("All");
            CreateQueues(routerId, inserts, deletes, all);
            try
            {
                using (var router = new Router(routerId))
                {
                    router.Start();
                    Register(routerId, inserts).Dispose();
                    Register(routerId, deletes).Dispose();
                    Register(routerId, all).Dispose();
                    // Only inserts and deletes get filters; all has none, so it receives every
                    // data message unfiltered.
                    SendFilter(routerId, inserts, OperationType.Insert);
                    SendFilter(routerId, deletes, OperationType.Delete);
                    Assert.True(MessagingFixture.WaitUntil(() => FilterUpdated(inserts) && FilterUpdated(deletes), Wait));
                    // The stored list keeps the order of registration.
                    Assert.Equal(new[] { inserts, deletes, all }, new Registrar(routerId).GetRegisteredClientIdentities());

                    // Both messages name inserts as their identity, yet delivery follows each
                    // client's filter: Insert passes only the inserts filter, Delete only the
                    // deletes filter.
                    MessagingFixture.Put(routerId, QueueType.Data, new DataMessage(inserts, OperationType.Insert) { Payload = "insert" });
                    MessagingFixture.Put(routerId, QueueType.Data, new DataMessage(inserts, OperationType.Delete) { Payload = "delete" });

                    Assert.Equal(new[] { "insert/filtered" }, Drain(inserts));
                    Assert.Equal(new[] { "delete/filtered" }, Drain(deletes));
                    Assert.Equal(new[] { "insert", "delete" }, Drain(all));

                    // each registration made the router ask every client it then had for its filter
                    Assert.Equal(3, FilterRequests(routerId, inserts));
                    // all registered last, so only its own registration asked it; inserts was
                    // present for all three registrations, hence its count of 3.
                    Assert.Equal(1, FilterRequests(routerId, all));
                }
            }
            finally
            {
                MessagingFixture.DeleteQueues(routerId, inserts, deletes, all);
            }
        }

        [Fact]
        public void UnregisterLeavesTheTableWhichTheRegistrarSavesAndANewRouterReloads()
        {
            QueueIdentity routerId = MessagingFixture.NewIdentity("Rtr");
            QueueIdentity stays = MessagingFixture.NewIdentity("Stay");
            QueueIdentity leaves = MessagingFixture.NewIdentity("Leave");
            CreateQueues(routerId, stays, leaves);
            try
            {
                using (var router = new Router(routerId))
                {
                    router.Start();
                    // leaves registers first and stays open, so it can unregister after stays has
                    // joined.
                    using (ClientQueueRegister leaving = Register(routerId, leaves))
                    {
                        Register(routerId, stays).Dispose();
                        Assert.True(MessagingFixture.WaitUntil(() => RegisteredCount(routerId) == 2, Wait));
                        leaving.Unregister();
                    }
                    Assert.True(MessagingFixture.WaitUntil(() => RegisteredCount(routerId) == 1, Wait));

                    MessagingFixture.Put(routerId, QueueType.Data, new DataMessage(stays, OperationType.Update) { Payload = "update" });
                    Assert.Equal(new[] { "update" }, Drain(stays));
                    // A read bounded by Nothing shows the unregistered client got no copy.
                    Assert.Null(MessagingFixture.Take(leaves, QueueType.Data, Nothing));
                }

                // the table is saved through the Configurator under the router's key
                Assert.True(Configurator.TryReadObject("Router Registry", "Router:" + routerId.Identity, out IList<QueueIdentity> saved));
                // The saved table holds only the client that stayed.
                Assert.Equal(new[] { stays }, saved);
                // These reads also empty both Control queues, so the counts after the second
                // router starts cover only its own requests.
                Assert.Equal(2, FilterRequests(routerId, stays));
                Assert.Equal(2, FilterRequests(routerId, leaves));

                // a new router for the same queues reloads it: it asks the client that stayed for its filter, and routes to it
                using (var router = new Router(new QueueIdentity(routerId)))
                {
                    router.Start();
                    // On start the reloaded router asks stays once and sends nothing to leaves.
                    Assert.Equal(1, FilterRequests(routerId, stays));
                    Assert.Null(MessagingFixture.Take(leaves, QueueType.Control, Nothing));
                    MessagingFixture.Put(routerId, QueueType.Data, new DataMessage(stays, OperationType.Delete) { Payload = "delete" });
                    Assert.Equal(new[] { "delete" }, Drain(stays));
                    Assert.Null(MessagingFixture.Take(leaves, QueueType.Data, Nothing));
                }
            }
            finally
            {
                MessagingFixture.DeleteQueues(routerId, stays, leaves);
            }
        }

        [Fact]
        public void RegistrarKeepsEachClientOncePerRouterAndReportsAnUnreadableStore()
        {
            QueueIdentity routerId = MessagingFixture.NewIdentity("Rtr");
            QueueIdentity otherRouter = MessagingFixture.NewIdentity("Rtr");
            QueueIdentity client = MessagingFixture.NewIdentity("Cli");
            var registrar = new Registrar(routerId);

            Assert.Empty(registrar.GetRegisteredClientIdentities());
            registrar.RegisterClient(client);
            // A QueueIdentity rebuilt from the client's Identity string equals the client, so this
            // second registration adds no entry.
            registrar.RegisterClient(new QueueIdentity(client.Identity));
            // Unregistering an identity never registered leaves the list as it was and does not
            // throw.
            registrar.UnregisterClient(MessagingFixture.NewIdentity("Unknown"));
            // Another router's list sits under its own key and does not mix with this one.
            new Registrar(otherRouter).RegisterClient(MessagingFixture.NewIdentity("Cli"));
            Assert.Equal(new[] { client }, new Registrar(routerId).GetRegisteredClientIdentities());

            // Replaces this router's stored list with text that is not a saved list; the key holds
            // a fresh identity no other test reads.
            MessagingFixture.SetSetting("Router:" + routerId.Identity, "not a saved list");
            Assert.StartsWith("Problem reading registered clients", Assert.Throws<MessagingInitializationException>(() => registrar.GetRegisteredClientIdentities()).Message);
            Assert.StartsWith("Problem during registration", Assert.Throws<MessagingInitializationException>(() => registrar.RegisterClient(client)).Message);
            // The unreadable entry affects only its own router.
            Assert.Single(new Registrar(otherRouter).GetRegisteredClientIdentities());
        }

        /// <summary>An in-memory writer: records what it sends (a control message's recipient, a data message's
        /// filtered flag, at the time of sending) or throws its failure.</summary>
        private sealed class MemoryWriter : IMessageWriter
        {
            /// <summary>
            /// For a control message, the recipient's component, which the router fills per client
            /// since the test sends it with a null recipient; for a data message, its Filtered flag
            /// as text.
            /// </summary>
            public List<string> Sent { get; } = new List<string>();
            public Exception Failure { get; set; }
            public string QueuePath { get; set; }

            public void SendMessage(MessageBody messageBody)
            {
                // While Failure is set, every send throws it and records nothing.
                if (Failure != null)
                    throw Failure;
                Sent.Add(messageBody is ControlMessage control ? control.Recipient.Component : ((DataMessage)messageBody).Filtered.ToString());
            }

            /// <summary>
            /// Throws NotSupportedException, so a test fails if RouterCore sends through this
            /// overload.
            /// </summary>
            public void SendMessage(Message message) => throw new NotSupportedException();

            public void Dispose()
            {
            }
        }

        private sealed class MemoryClient : RouterClient
        {
            public MemoryClient(string component) : base(new QueueIdentity(component, "localhost"))
            {
            }

            public MemoryWriter Data => (MemoryWriter)DataQueue;
            public MemoryWriter Control => (MemoryWriter)ControlQueue;

            /// <summary>
            /// Keeps MemoryClient off real queues; Data and Control cast back to MemoryWriter so
            /// the test can set failures and read Sent.
            /// </summary>
            protected override void ConfigureMessageWriters()
            {
                DataQueue = new MemoryWriter();
                ControlQueue = new MemoryWriter();
            }
        }

        /// <summary>
        /// The error code inside decides, as the RouterCore test shows, whether a client is
        /// skipped, the walk stops, or the exception reaches the caller.
        /// </summary>
        private static MessageWriteException WriteFailure(MessageQueueErrorCode code) =>
            new MessageWriteException("send failed", MessagingFixture.QueueException(code));

        [Fact]
        public void RouterCoreAddressesEachClientSkipsAbsentQueuesAndStopsWhenResourcesRunOut()
        {
            var core = new RouterCore(new QueueIdentity("CoreRtr", "localhost"));
            MemoryClient[] clients = { new MemoryClient("One"), new MemoryClient("Gone"), new MemoryClient("Full"), new MemoryClient("Last") };
            // The extra "One" has the same identity as clients[0], so ClientCount is 4 and
            // messages go to clients[0]'s writers.
            core.SetClients(clients.Concat(new[] { new MemoryClient("One") }));
            Assert.Equal(4, core.ClientCount);

            // QueueNotFound on Gone's control writer: the walk skips Gone and goes on to Full and
            // Last.
            clients[1].Control.Failure = WriteFailure(MessageQueueErrorCode.QueueNotFound);
            core.RouteControlMessage(new ControlMessage(core.Identity, null, ControlAction.None));
            Assert.Equal(new[] { "One" }, clients[0].Control.Sent);
            Assert.Equal(new[] { "Full" }, clients[2].Control.Sent);
            Assert.Equal(new[] { "Last" }, clients[3].Control.Sent);

            // no resources: the walk stops at that client
            clients[2].Control.Failure = WriteFailure(MessageQueueErrorCode.InsufficientResources);
            // Gone still fails and Full now reports no resources; RouteControlMessage returns
            // without throwing, and Last gets nothing more, so it keeps one entry.
            core.RouteControlMessage(new ControlMessage(core.Identity, null, ControlAction.None));
            Assert.Single(clients[3].Control.Sent);

            // data: an absent queue is skipped, no resources is raised to the caller
            clients[1].Data.Failure = WriteFailure(MessageQueueErrorCode.QueueDeleted);
            core.RouteDataMessage(new DataMessage(core.Identity, OperationType.Insert));
            // No client has a filter, so Last gets the message with Filtered false.
            Assert.Equal(new[] { "False" }, clients[3].Data.Sent);
            clients[2].Data.Failure = WriteFailure(MessageQueueErrorCode.InsufficientResources);
            // With Full out of resources, the MessageWriteException reaches the caller with
            // InsufficientResources set, and Last is not reached.
            Assert.True(Assert.Throws<MessageWriteException>(() => core.RouteDataMessage(new DataMessage(core.Identity, OperationType.Insert))).InsufficientResources);
            Assert.Single(clients[3].Data.Sent);
        }
    }
}
