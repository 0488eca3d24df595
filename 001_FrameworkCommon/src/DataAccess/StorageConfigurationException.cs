using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Framework.Common.DataAccess
{
    /// <summary>
    /// Serializable together with the protected serialization constructor. That pair lets the base
    /// Exception state, such as the message and inner exception, be restored when an instance is
    /// deserialized.
    /// </summary>
    [Serializable]
    public class StorageConfigurationException : Exception
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StorageConfigurationException"/> class.
        /// </summary>
        public StorageConfigurationException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StorageConfigurationException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">A <see cref="string"/> that describes the error.</param>
        public StorageConfigurationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StorageConfigurationException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">A <see cref="string"/> that describes the error.</param>
        /// <param name="innerException">
        /// The exception that is the cause of the current exception. If the innerException parameter is not a null reference
        /// (Nothing in Visual Basic), the current exception is raised in a catch block that handles the inner exception.
        /// </param>
        public StorageConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StorageConfigurationException"/> class with serialized data.
        /// </summary>
        /// <param name="info">
        /// The <see cref="System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// The <see cref="System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.
        /// </param>
        protected StorageConfigurationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion Constructors

        #region Static Methods
        public static StorageConfigurationException GetNoConnectionStringException(string storageIdentifier)
        {
            // storageIdentifier fills the resource format string. A null identifier is formatted
            // as empty text.
            return new StorageConfigurationException(string.Format(FrameworkCommonResources.NoConnectionStringFound_1, storageIdentifier));
        }

        public static StorageConfigurationException Create(Exception inner, string format, params object[] arg)
        {
            // Formatting follows string.Format rules. A placeholder index beyond the number of
            // args throws FormatException instead of creating this exception. inner becomes
            // InnerException.
            return new StorageConfigurationException(string.Format(format, arg), inner);
        }

        #endregion Static Methods
    }
}
