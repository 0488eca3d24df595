/*
 * Keeps messaging settings in an in-memory dictionary for development use. Keys are stored without
 * their section. The Enable methods write fixed entries that later Read calls return.
 */
using System.Collections.Generic;

namespace ValreNex.Messaging
{
    public class DevelopmentConfiguration : IMessagingConfiguration
    {
        public IDictionary<string, string> Configuration { get; } = new Dictionary<string, string>();

        public void Save(string section, string key, string value)
        {
            // The section argument is ignored, so the same key saved under two sections shares one
            // entry and the last write wins.
            Configuration[key] = value;
        }

        public string Read(string section, string key)
        {
            // A missing key yields null rather than throwing.
            if (!Configuration.TryGetValue(key, out var value))
                return null;

            return value;
        }

        public void EnableMessageSend()
        {
            // Both messengers are set to "false" as strings, matching how every value is stored.
            Configuration["ControlMessenger.InhibitMessages"] = "false";
            Configuration["DataMessenger.InhibitMessages"] = "false";
        }

        public void EnableMessagingStatus()
        {
            Configuration["MessagingStatusServerName"] = "localhost";
            Configuration["MessagingStatusServerPort"] = "7086";
        }
    }
}
