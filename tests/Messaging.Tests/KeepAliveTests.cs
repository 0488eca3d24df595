using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Messaging;
using System.Reflection;
using ValreNex.Messaging;
using Xunit;

namespace Messaging.Tests
{
    /// <summary>
    /// Keep-alive: QueueKeepAlive pings the control queue of each partner and reports the partner whose ping
    /// comes back negatively acknowledged (KeepAliveState holds each partner's ping and retry state).
    /// </summary>
    /// <remarks>
    /// RabbitMQ never returns MSMQ acknowledgements, so <see cref="Acknowledgement"/> builds the message MSMQ would put
    /// on the administration queue. The ping rounds run on QueueKeepAlive's own timer: an interval of 0 minutes makes
    /// Start() fire one round now.
    /// </remarks>
    public class KeepAliveTests
    {
        /// <summary>
        /// Wait bounds the wait for a message that should come, and Quiet is how long a queue must
        /// stay empty to count as getting nothing.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(700);

        public KeepAliveTests()
        {
            MessagingFixture.EnsureInitialized();
        }

        [Fact]
        public void PingsEachPartner_ReportsTheOneWhosePingIsNotReceived_AndRestsItForRetryCountRounds()
        {
            QueueIdentity admin = MessagingFixture.NewIdentity("KaAdmin");
            QueueIdentity a = MessagingFixture.NewIdentity("KaPartA");
            QueueIdentity b = MessagingFixture.NewIdentity("KaPartB");
            // queues[0] is the administration queue, queues[1] is a's and queues[2] is b's, in the
            // order of the array.
            var queues = new[] { admin, a, b }.Select(id => MessagingFixture.CreateQueue(id, QueueType.Control)).ToArray();
            try
            {
                // An interval of 0 makes Start fire one round now, and RetryCount = 1 makes a
                // reported partner rest for one round.
                using (var keepAlive = new QueueKeepAlive(queues[0]) { KeepAliveIntervalMinutes = 0, RetryCount = 1 })
                {
                    keepAlive.AddQueue(a);
                    keepAlive.AddQueue(b);
                    keepAlive.AddQueue(b); // a partner is pinged once however often it is added

                    // Round 1: both partners get a ping that asks for a negative acknowledgement.
                    keepAlive.Start();
                    // Both pings are received before Stop, so the round has sent both before any
                    // acknowledgement is fed in.
                    Message pingA = Receive(queues[1], Wait);
                    Message pingB = Receive(queues[2], Wait);
                    keepAlive.Stop();
                    Assert.StartsWith("Keepalive from ", pingA.Label);
                    // b gets one ping in the round even though it was added twice.
                    Assert.Null(Receive(queues[2], Quiet));
                    // An interval of 0 minutes draws a warning about the timeout, which the test
                    // looks for by its unique text.
                    Assert.NotEmpty(MessagingFixture.Log.Find(MessageLogPriority.Warning, "may be too large for the keep alive interval (0 minutes)"));

                    // A positive acknowledgement is no news; a ping that timed out unread reports its partner.
                    keepAlive.Process(Acknowledgement(Acknowledgment.Receive, pingA.Id));
                    // QueueKeepAlive matches an acknowledgement to its ping through the
                    // correlation id, which Acknowledgement sets to the ping's id.
                    keepAlive.Process(Acknowledgement(Acknowledgment.ReceiveTimeout, pingB.Id));
                    Assert.DoesNotContain(MessagingFixture.Log.Entries, e => e.Target == a.Identity);
                    // Single checks that b was reported exactly once, as an Error.
                    LogEntry report = Assert.Single(MessagingFixture.Log.Entries, e => e.Target == b.Identity);
                    Assert.Equal(MessageLogPriority.Error, report.Priority);
                    Assert.StartsWith("Keep alive ReceiveTimeout, sent at [", report.Message);

                    // Round 2: the reported partner rests (RetryCount = 1 round); only the ids of this round count.
                    keepAlive.Start();
                    Assert.NotNull(Receive(queues[1], Wait));
                    keepAlive.Stop();
                    Assert.Null(Receive(queues[2], Quiet));
                    // The round 1 id is stale in round 2, so it must not add a second report for
                    // b.
                    keepAlive.Process(Acknowledgement(Acknowledgment.ReceiveTimeout, pingB.Id));
                    Assert.Single(MessagingFixture.Log.Entries, e => e.Target == b.Identity);

                    // Round 3: it is pinged again.
                    keepAlive.Start();
                    Assert.NotNull(Receive(queues[1], Wait));
                    Message pingB3 = Receive(queues[2], Wait);
                    keepAlive.Stop();
                    Assert.NotNull(pingB3);

                    // A NACK for a partner removed since its ping cannot be matched: logged, not thrown.
                    keepAlive.RemoveQueue(b);
                    keepAlive.Process(Acknowledgement(Acknowledgment.ReceiveTimeout, pingB3.Id));
                    Assert.Single(MessagingFixture.Log.Entries, e => e.Target == b.Identity);
                    // The lookup fails with a KeyNotFoundException that is logged under the class
                    // name.
                    Assert.Contains(MessagingFixture.Log.Entries, e => e.Target == nameof(QueueKeepAlive)
                        && e.Message == "Could not process keep alive response." && e.Exception is KeyNotFoundException);
                }
            }
            finally
            {
                foreach (MessageQueue queue in queues)
                    queue.Dispose();
                // Queues that were never created are skipped.
                MessagingFixture.DeleteQueues(admin, a, b);
            }
        }

        [Fact]
        public void APingThatCannotBeSent_IsLogged_AndThePartnerRestsLikeAReportedOne()
        {
            QueueIdentity admin = MessagingFixture.NewIdentity("KaAdmin");
            QueueIdentity down = MessagingFixture.NewIdentity("KaDown");
            QueueIdentity up = MessagingFixture.NewIdentity("KaUp");
            var queues = new[] { admin, down, up }.Select(id => MessagingFixture.CreateQueue(id, QueueType.Control)).ToArray();
            try
            {
                using (var keepAlive = new QueueKeepAlive(queues[0]) { KeepAliveIntervalMinutes = 0, RetryCount = 1 })
                {
                    keepAlive.AddQueue(down);
                    keepAlive.AddQueue(up); // "up" is pinged after "down" in each round: its ping marks the round done
                    // The writer is swapped before the first Start, so round 1's ping to "down"
                    // goes through the failing writer.
                    FailingQueueWriter downWriter = UseFailingWriter(keepAlive, down);
                    downWriter.FailNext(1);

                    for (int round = 1; round <= 3; round++)
                    {
                        keepAlive.Start();
                        Assert.NotNull(Receive(queues[2], Wait));
                        keepAlive.Stop();
                    }

                    // Round 1 failed and was logged, round 2 rested, round 3 went out.
                    Assert.Equal(2, downWriter.Attempts);
                    // Only round 3's ping reached "down", because round 1 failed and round 2 made
                    // no attempt.
                    Assert.NotNull(Receive(queues[1], Quiet));
                    Assert.Null(Receive(queues[1], Quiet));
                    // The writer's queue error reaches the log as a MessageWriteException whose
                    // message names the partner's component.
                    LogEntry failure = Assert.Single(MessagingFixture.Log.Entries, e => e.Target == nameof(KeepAliveState)
                        && e.Exception is MessageWriteException && e.Exception.Message.Contains(down.Component));
                    Assert.Equal("Could not send keep alive message.", failure.Message);
                }
            }
            finally
            {
                foreach (MessageQueue queue in queues)
                    queue.Dispose();
                MessagingFixture.DeleteQueues(admin, down, up);
            }
        }

        /// <summary>
        /// Receive throws a MessageQueueException on timeout, which this turns into null.
        /// </summary>
        private static Message Receive(MessageQueue queue, TimeSpan timeout)
        {
            try
            {
                return queue.Receive(timeout);
            }
            catch (MessageQueueException)
            {
                return null;
            }
        }

        /// <summary>
        /// Gives a partner of the keep-alive a <see cref="FailingQueueWriter"/> on its control queue path in place of the
        /// QueueWriter that KeepAliveState made (it has no seam for another writer).
        /// </summary>
        private static FailingQueueWriter UseFailingWriter(QueueKeepAlive keepAlive, QueueIdentity partner)
        {
            const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
            // The field names must match the private fields; a rename makes GetField return null
            // and the test throw. States are keyed by the partner's control queue path.
            var states = (IDictionary)typeof(QueueKeepAlive).GetField("_keepaliveQueues", Private).GetValue(keepAlive);
            var state = (KeepAliveState)states[partner.GetPath(QueueType.Control)];
            FieldInfo writerField = typeof(KeepAliveState).GetField("_writer", Private);
            ((IDisposable)writerField.GetValue(state)).Dispose();
            var writer = new FailingQueueWriter(state.Path);
            writerField.SetValue(state, writer);
            return writer;
        }

        /// <summary>
        /// The acknowledgement message MSMQ puts on the administration queue for a message (its correlation id is
        /// the message's id). System.Messaging gives no way to make one; under Mono the Message wraps a
        /// Mono.Messaging message whose delivery information can be set.
        /// </summary>
        private static Message Acknowledgement(Acknowledgment acknowledgment, string messageId)
        {
            var message = new Message();
            // "delegateMessage" is the field of the Mono Message, so this works only under Mono.
            object inner = typeof(Message).GetField("delegateMessage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(message);
            MethodInfo setDeliveryInfo = inner.GetType().GetMethod("SetDeliveryInfo");
            ParameterInfo[] parameters = setDeliveryInfo.GetParameters();
            // Every value type gets its default and every reference null, so each parameter has a
            // value before two are set.
            object[] values = parameters.Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
            // Parameters 0 and 4 are the acknowledgement and the message type, converted by name
            // between the two enum types; the positions must match SetDeliveryInfo's signature.
            values[0] = Enum.Parse(parameters[0].ParameterType, acknowledgment.ToString());
            values[4] = Enum.Parse(parameters[4].ParameterType, nameof(MessageType.Acknowledgment));
            setDeliveryInfo.Invoke(inner, values);
            message.CorrelationId = messageId;
            return message;
        }
    }
}
