/*
 * Specializes the shared messenger base for control queues: the constructor fixes the queue type
 * to Control, and the inhibit setting is read under its own configuration key.
 */
using System.Diagnostics.CodeAnalysis;
using System.Messaging;

namespace ValreNex.Messaging
{
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public abstract class ControlMessengerBase : MessengerBase
    {
        private const string c_InhibitAppConfigKey = "ControlMessenger.InhibitMessages";

        protected ControlMessengerBase(QueueIdentity routerIdentity)
            : base(routerIdentity, QueueType.Control)
        {
        }

        protected override string GetInhibitAppConfigKey()
        {
            return c_InhibitAppConfigKey;
        }
    }
}
