using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace ValreNex.Messaging
{
    /// <summary>
    /// The messaging settings, read from and saved to the configuration that the host hands in.
    /// </summary>
    public static class Configurator
    {
        private static IMessagingConfiguration _configuration;

        public static void Initialize(IMessagingConfiguration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));

            _configuration = configuration;
        }

        private static IMessagingConfiguration Instance
        {
            get
            {
                if (_configuration == null)
                    throw new InvalidOperationException("Messaging Configurator is not initialized.");

                return _configuration;
            }
        }

        /// <summary>
        /// Gets the value of a key, or an empty string when there is none.
        /// </summary>
        public static string GetValue(string section, string key)
        {
            return Instance.Read(section, key) ?? string.Empty;
        }

        public static bool TryGetValue(string section, string key, out long value)
        {
            return long.TryParse(Instance.Read(section, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        public static bool GetBoolean(string section, string key, bool defaultValue)
        {
            return bool.TryParse(Instance.Read(section, key), out bool value) ? value : defaultValue;
        }

        /// <summary>
        /// Saves a serializable object under a key.
        /// </summary>
        public static void SaveObject(string section, string key, object value)
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, value);
                Instance.Save(section, key, Convert.ToBase64String(stream.ToArray()));
            }
        }

        /// <summary>
        /// Reads an object that <see cref="SaveObject"/> saved; false when the key has none.
        /// </summary>
        public static bool TryReadObject<T>(string section, string key, out T value)
        {
            value = default(T);
            string text = Instance.Read(section, key);
            if (string.IsNullOrEmpty(text))
                return false;

            using (var stream = new MemoryStream(Convert.FromBase64String(text)))
            {
                value = (T)new BinaryFormatter { Binder = new ReadTypeBinder<T>() }.Deserialize(stream);
            }

            return true;
        }

        /// <summary>
        /// Lets a saved value make only the type read and the types it is made of, whoever wrote the value.
        /// </summary>
        private sealed class ReadTypeBinder<T> : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, true);
                if (!IsPartOf(type, typeof(T)))
                    throw new SerializationException($"The saved value holds a {type}, which is not part of a {typeof(T)}.");

                return type;
            }

            private static bool IsPartOf(Type type, Type read)
            {
                if (type.IsArray)
                    type = type.GetElementType();

                return read.IsAssignableFrom(type) || read.GetGenericArguments().Any(argument => IsPartOf(type, argument));
            }
        }
    }
}
