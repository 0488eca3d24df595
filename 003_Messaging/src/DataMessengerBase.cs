/*
 * Specializes the messenger base for data queues. When the throttle state changes, it tells the
 * router's control queue whether throttling is active. The first constructor fixes the queue type
 * to Data, while the settings constructor leaves that to the base. A failed send is logged and
 * turns further throttle notifications off.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Messaging;

namespace ValreNex.Messaging
{
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public abstract class DataMessengerBase : MessengerBase
    {
        private const string c_InhibitAppConfigKey = "DataMessenger.InhibitMessages";

        public bool SendThrottleControlMessage { get; set; } = true;

        protected DataMessengerBase(QueueIdentity routerIdentity)
            : base(routerIdentity, QueueType.Data)
        {
        }

        protected DataMessengerBase(MessengerSettings settings)
            : base(settings)
        {
        }

        protected override string GetInhibitAppConfigKey()
        {
            return c_InhibitAppConfigKey;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        protected override void OnThrottleStateChanged(IMessageThrottle throttle)
        {
            if (!SendThrottleControlMessage)
                return;

            // A null throttle is reported as not throttling.
            bool isThrottling = throttle?.ThrottleActive ?? false;
            try
            {
                using (var writer = new QueueWriter(RouterIdentity.GetPath(QueueType.Control)))
                {
                    writer.SendMessage(new ThrottleControlMessage(RouterIdentity, isThrottling));
                }
            }
            catch (Exception ex)
            {
                //// If it is already in the state, don't throw another exception because it might result in an infinite loop.
                Logger.Write(MessageLogPriority.Information, LogTarget, $"Could not send throttle control message: {ex.Message}", ex);
                // Once this is cleared, later state changes return at the top without sending,
                // until a caller sets the property back to true.
                SendThrottleControlMessage = false;
            }
        }
    }
}
