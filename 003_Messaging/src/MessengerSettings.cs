using System;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Where and how a messenger sends: the recipient's queue of a type, whether messages survive a restart, how
    /// long they live, and the configuration key that inhibits sending.
    /// </summary>
    public class MessengerSettings
    {
        public MessengerSettings(QueueIdentity recipient, QueueType queueType)
        {
            if (recipient == null)
                throw new ArgumentNullException(nameof(recipient));

            // Only the identity text is kept; GetQueuePath builds a new QueueIdentity from it on
            // each call.
            Recipient = recipient.Identity;
            QueueType = queueType;
            // E.g. QueueType.Retry gives "RetryMessenger.InhibitMessages".
            InhibitKey = $"{queueType}Messenger.InhibitMessages";
        }

        /// <summary>
        /// Gets the identity text of the recipient (component@host).
        /// </summary>
        public string Recipient { get; }

        public QueueType QueueType { get; }

        public bool Recoverable { get; set; } = true;

        /// <summary>
        /// Messages live seven days unless set otherwise; Recoverable defaults to true.
        /// </summary>
        public TimeSpan TimeToLive { get; set; } = TimeSpan.FromDays(7);

        public string InhibitKey { get; set; }

        public string GetQueuePath()
        {
            return new QueueIdentity(Recipient).GetPath(QueueType);
        }
    }
}
