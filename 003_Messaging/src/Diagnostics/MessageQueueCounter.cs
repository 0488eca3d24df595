/*
 * Builds diagnostic snapshots of a queue identity's queues through extension methods that read
 * from MessageHelper. GetCounters gathers the data queue counter and then the control queue
 * counter. GetCounter fills one counter with the message count, the size in kilobytes and the
 * quota. GetQuota caches each quota by queue path in a static dictionary, so each path's quota is
 * read only once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ValreNex.Messaging.Diagnostics
{
    #region Message Queue Diagnostics

    public class MessageQueueCounter
    {
        public MessageQueueCounter()
        { }

        public String Identity
        {
            get;
            set;
        }

        public String QueueType
        {
            get;
            set;
        }

        public Int64 MessageCount
        {
            get;
            set;
        }

        public Double MessageKilobytes
        {
            get;
            set;
        }

        public Double MaximumKilobytes
        {
            get;
            set;
        }
    }

    public static class MessageQueueDiagnostics
    {
        /// <summary>
        /// Keyed by queue path. Entries are never removed, so the first quota read for a path is
        /// returned from then on.
        /// </summary>
        static readonly Dictionary<string, long> QueueQuotas = new Dictionary<string, long>();

        /// <summary>
        /// The null check lives in GetCounter; an extension call on a null identity still reaches
        /// it and throws there.
        /// </summary>
        public static IEnumerable<MessageQueueCounter> GetCounters(this QueueIdentity identity)
        {
            List<MessageQueueCounter> items = new List<MessageQueueCounter>
            { 
                identity.GetCounter(QueueType.Data),
                identity.GetCounter(QueueType.Control)
            };

            return items;
        }

        public static MessageQueueCounter GetCounter(this QueueIdentity identity, QueueType queueType)
        {
            if (identity == null)
                throw new ArgumentNullException(nameof(identity));

            // Bytes are rounded up to whole kilobytes: 1500 bytes gives 1500 / 1024.0 ≈ 1.46,
            // which becomes 2; 0 bytes stays 0.
            MessageQueueCounter counter = new MessageQueueCounter
            {
                Identity = identity.Identity,
                QueueType = queueType.ToString(),
                MessageCount = MessageHelper.GetMessageCount(identity, queueType),
                MessageKilobytes = Math.Ceiling(MessageHelper.GetBytesInQueue(identity, queueType) / 1024.0),
                MaximumKilobytes = identity.GetQuota(queueType)
            };
            return counter;
        }

        private static Int64 GetQuota(this QueueIdentity identity, QueueType queueType)
        {
            String queuePath = identity.GetPath(queueType);
            if (!QueueQuotas.TryGetValue(queuePath, out Int64 quota))
            {
                quota = MessageHelper.GetQuotaKilobytes(identity, queueType);
                QueueQuotas[queuePath] = quota;
            }
            return quota;
        }
    }

    #endregion

}
