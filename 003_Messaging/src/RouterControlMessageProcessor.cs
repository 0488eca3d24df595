/*
 * Hands each control message that the ControlMessageProcessor base passes to ProcessControlMessage
 * straight to a caller-supplied action.
 */
using System;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Processor for control messages which apply at the Router level.
    /// </summary>
    public class RouterControlMessageProcessor : ControlMessageProcessor
    {
        private readonly Action<ControlMessage> _controlMessageAction;
        
        public RouterControlMessageProcessor(QueueIdentity clientIdentity, Action<ControlMessage> controlMessageAction) 
            : base(clientIdentity)
        {
            // A null action is rejected here, so ProcessControlMessage needs no null check.
            if (controlMessageAction == null)
            {
                throw new ArgumentNullException("controlMessageAction");
            }
            _controlMessageAction = controlMessageAction;
        }

        protected override void ProcessControlMessage(ControlMessage controlMessage)
        {
            _controlMessageAction(controlMessage);
        }
    }
}
