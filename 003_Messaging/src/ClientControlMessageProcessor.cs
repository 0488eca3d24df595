/*
 * Answers the control messages that reach a client. A filter request sent by the client's own
 * router gets a response carrying ClientFilter on the router's control queue. Every other message,
 * including filter requests from anyone else, goes to the action handed in. Recipient checks
 * happen in the base Process before ProcessControlMessage runs.
 */
using System;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Processes the control messages of a router's client: it answers the router's filter requests with the
    /// client's filter, and hands every other control message to the client's action.
    /// </summary>
    public class ClientControlMessageProcessor : ControlMessageProcessor
    {
        private readonly QueueIdentity _router;
        private readonly Action<ControlMessage> _controlMessageAction;

        public ClientControlMessageProcessor(QueueIdentity client, QueueIdentity router, Action<ControlMessage> controlMessageAction)
            : base(client)
        {
            if (controlMessageAction == null)
                throw new ArgumentNullException(nameof(controlMessageAction));

            _router = router;
            _controlMessageAction = controlMessageAction;
        }

        private string LogTarget => GetType().Name;

        protected override void ProcessControlMessage(ControlMessage controlMessage)
        {
            // When no router is given, no filter request is answered here, and it falls through to
            // the action like any other message.
            if (controlMessage.Action == ControlAction.Filter && _router != null && controlMessage.Sender != null && controlMessage.Sender.Equals(_router))
            {
                SendFilter(controlMessage);
                return;
            }

            _controlMessageAction(controlMessage);
        }

        private void SendFilter(ControlMessage request)
        {
            // Without a filter the request goes unanswered and nothing is logged.
            if (ClientFilter == null)
                return;

            ControlMessage response = request.GetResponse();
            response.Payload = ClientFilter;
            // A writer is opened for each response and disposed once it is sent.
            using (var writer = new QueueWriter(_router.GetPath(QueueType.Control)))
            {
                writer.SendMessage(response);
            }

            Logger.WriteDiagnostic(LogTarget, $"Sent filter to router {_router.Identity}.");
        }
    }
}
