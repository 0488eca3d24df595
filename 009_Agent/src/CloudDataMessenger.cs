using System;
using ValreNex.Messaging;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    ///     Simplifies CloudAgentMessage transmission.
    /// </summary>
    public sealed class CloudDataMessenger : IDisposable
    {
        /// <summary>
        ///     The messenger
        /// </summary>
        private readonly DataMessenger _messenger = new DataMessenger();

        /// <summary>
        ///     Sends the specified payload.
        /// </summary>
        /// <param name="payload">The payload.</param>
        /// <returns>True, when operation succeeds.</returns>
        /// <exception cref="ArgumentNullException">payload</exception>
        public bool Send(CloudAgentMessage payload)
        {
            if (payload == null)
            {
                throw new ArgumentNullException("payload");
            }

            // Every payload is queued as an insert. Its ContentType is carried in Extension.
            DataMessage message =
                new DataMessage
                {
                    Payload = payload,
                    Operation = OperationType.Insert,
                    Extension = payload.ContentType
                };

            // Returns the result of SendMessage in the base class.
            return _messenger.Send(message);
        }

        /// <summary>
        ///     Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            _messenger.Dispose();
        }

        /// <summary>
        ///     Data messenger implementation for sending Cloud Agent messages.
        /// </summary>
        /// <seealso cref="ValreNex.Messaging.DataMessengerBase" />
        private class DataMessenger : DataMessengerBase
        {
            /// <summary>
            ///     Initializes a new instance of the <see cref="DataMessenger" /> class.
            /// </summary>
            public DataMessenger()
                : base(new MessengerSettings(CloudDataForwarder.QueueIdentity, QueueType.Data) { Recoverable = false })
            {
                // The throttle is built once from app settings, so a changed setting needs a new
                // messenger. Throttle state changes are announced as control messages, which
                // CloudDataForwarder.HandleCommands turns into data-quality reports.
                Throttle = GetThrottle();
                SendThrottleControlMessage = true;
            }

            /// <summary>
            ///     Sends the specified message.
            /// </summary>
            /// <param name="message">The message.</param>
            /// <returns> True, when operation succeeds.</returns>
            public bool Send(MessageBody message)
            {
                return SendMessage(message);
            }

            /// <summary>
            ///     Checks the message queue for a clear-to-send condition.
            /// </summary>
            protected override bool CheckMessageThrottle()
            {
                // Clear to send only while the throttle is not active.
                return !Throttle.ThrottleActive;
            }

            /// <summary>
            ///     Gets the message queue throttle.
            /// </summary>
            private static DataMessageThrottle GetThrottle()
            {
                // Missing or non-integer settings fall back to these defaults: pickup 409600 KB
                // (400 MiB) and dropout 256000 KB (250 MiB). The queue is scanned every 2 s while
                // inactive and every 30 s while active.
                int throttlePickupKilobytes = ExtensionMethods.ReadSetting("CloudMessageThrottlePickupKilobytes", 409600);
                int throttleDropoutKilobytes = ExtensionMethods.ReadSetting("CloudMessageThrottleDropoutKilobytes", 256000);
                int inactiveScanSeconds = ExtensionMethods.ReadSetting("CloudMessageThrottleInactiveScanSeconds", 2);
                int activeScanSeconds = ExtensionMethods.ReadSetting("CloudMessageThrottleActiveScanSeconds", 30);
                return new DataMessageThrottle(CloudDataForwarder.QueueIdentity, throttlePickupKilobytes, throttleDropoutKilobytes, TimeSpan.FromSeconds(inactiveScanSeconds), TimeSpan.FromSeconds(activeScanSeconds));
            }

            /// <summary>
            ///     Called when throttle state changes (triggered by throttle status updates).
            /// </summary>
            /// <param name="throttle">The throttle to record/log.</param>
            protected override void OnThrottleStateChanged(IMessageThrottle throttle)
            {
                // A null throttle is ignored instead of logged.
                if (throttle == null)
                {
                    return;
                }

                // Activation logs a warning and release logs information. Both show the queue size
                // against the pickup threshold, e.g. "Queue size: 420000 KB / 409600 KB."
                if (throttle.ThrottleActive)
                {
                    string message = string.Format(
                        "Message queue throttling active for {0}. ",
                        throttle.Identity.Component);

                    message += string.Format("Queue size: {0} KB / {1} KB.", throttle.KilobytesInQueue, throttle.ThrottlePickupKilobytes);
                    Logger.WriteWarning(LogTarget, message);
                }
                else
                {
                    string message = string.Format(
                        "Message queue throttling inactive for {0}. ",
                        throttle.Identity.Component);

                    message += string.Format("Queue size: {0} KB / {1} KB.", throttle.KilobytesInQueue, throttle.ThrottlePickupKilobytes);
                    Logger.WriteInformation(LogTarget, message);
                }
            }
        }
    }
}
