/*
 * Extension methods store any value on a ConfigurationItem as a JSON string in its Value property
 * and read it back as a requested type, so writer and reader should agree on T. Each call builds
 * its own serializer, so no state is shared between calls.
 */
using System;
using Framework.Common.Serialization;
using Framework.Interfaces.Configuration;

namespace Framework.Common.Configuration
{
    public static class ConfigurationExtensions
    {
        public static void SetSerializedValue<T>(this ConfigurationItem configurationItem, T value)
        {
            if (configurationItem == null)
            {
                throw new ArgumentNullException("configurationItem");
            }
            var serializer = new JsonSerializer();
            configurationItem.Value = serializer.Serialize(value);
        }

        public static T GetDeserializeValue<T>(this ConfigurationItem configurationItem)
        {
            if (configurationItem == null)
            {
                throw new ArgumentNullException("configurationItem");
            }
            var serializer = new JsonSerializer();
            return serializer.Deserialize<T>(configurationItem.Value);
        }
    }
}
