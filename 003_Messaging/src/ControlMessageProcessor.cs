using System;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Processes the control messages meant for one queue identity: a message with a recipient is processed only by
    /// that recipient; one without a recipient by everyone.
    /// </summary>
    public abstract class ControlMessageProcessor : IControlMessageProcessor
    {
        protected ControlMessageProcessor(QueueIdentity identity)
        {
            if (identity == null)
                throw new ArgumentNullException(nameof(identity));

            Identity = identity;
        }

        public QueueIdentity Identity { get; }

        public IDataMessageFilter ClientFilter { get; set; }

        public void Process(ControlMessage controlMessage)
        {
            if (controlMessage == null)
                throw new ArgumentNullException(nameof(controlMessage));

            // A null or invalid recipient counts as a broadcast. Otherwise only the processor
            // whose Identity equals the recipient handles the message, and every other processor
            // ignores it.
            if (controlMessage.Recipient == null || !controlMessage.Recipient.IsValid || controlMessage.Recipient.Equals(Identity))
                ProcessControlMessage(controlMessage);
        }

        protected abstract void ProcessControlMessage(ControlMessage controlMessage);
    }
}
