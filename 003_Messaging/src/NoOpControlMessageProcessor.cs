/*
 * Control message processor whose handler does nothing, constructed for a local queue identity
 * from a fixed path.
 */
namespace ValreNex.Messaging
{
    public sealed class NoOpControlMessageProcessor : ControlMessageProcessor
    {
        public NoOpControlMessageProcessor()
            : base(QueueIdentity.GetLocalQueueIdentity(@"\No\Op\"))
        {
        }

        protected override void ProcessControlMessage(ControlMessage controlMessage)
        {
        }
    }
}
