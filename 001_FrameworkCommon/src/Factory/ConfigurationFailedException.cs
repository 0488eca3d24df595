/*
 * An exception type that carries a message and, optionally, the exception that caused it.
 */
using System;
using System.Runtime.Serialization;

namespace Framework.Common.Factory
{
    /// <summary>
    /// The object factory could not be configured.
    /// </summary>
    [Serializable]
    public class ConfigurationFailedException : Exception
    {
        public ConfigurationFailedException(string message)
            : base(message)
        {
        }

        public ConfigurationFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data when a serialized instance is read back.
        /// </summary>
        protected ConfigurationFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
