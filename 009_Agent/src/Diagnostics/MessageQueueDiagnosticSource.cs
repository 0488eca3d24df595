/*
 * Fills the "Message Queues" diagnostic table with the MessageQueueCounter entries that
 * MessageQueueDiagnostics returns for CloudDataForwarder.QueueIdentity. It also gives the base
 * class a column priority list: Identity, QueueType, then MaximumKilobytes with a leading minus
 * sign.
 */
using System.Collections.Generic;
using ValreNex.Messaging.Diagnostics;
using SE.Communications.Diagnostics;

namespace DraveDex.Cloud.Agent.Pme.Diagnostics
{
    public class MessageQueueDiagnosticSource : DiagnosticSource<MessageQueueCounter>
    {
        private static readonly string[] MessageQueueColumnPriorities =
        {
            // Order column headers by a priority of importance
            nameof(MessageQueueCounter.Identity),
            nameof(MessageQueueCounter.QueueType),
            $"-{nameof(MessageQueueCounter.MaximumKilobytes)}"
        };
        private const string QUEUE_DIAGNOSTIC_TABLE_NAME = "Message Queues";

        public MessageQueueDiagnosticSource()
            : base(QUEUE_DIAGNOSTIC_TABLE_NAME)
        {
        }

        protected override IEnumerable<MessageQueueCounter> GetDiagnosticSourceData()
        {
            // Counters are requested for the forwarder's queue identity alone, so the table lists
            // only that identity's queues.
            return MessageQueueDiagnostics.GetCounters(CloudDataForwarder.QueueIdentity);
        }

        protected override string[] GetPrioritizedPropertyNames()
        {
            return MessageQueueColumnPriorities;
        }
    }
}
