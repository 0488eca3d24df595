using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Framework.Common.Factory.Test
{
    /// <summary>
    /// Represents a registration error in the test object factory.
    /// </summary>
    [Serializable]
    public class TestObjectRegistrationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestObjectRegistrationException"/> class.
        /// </summary>
        public TestObjectRegistrationException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestObjectRegistrationException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public TestObjectRegistrationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestObjectRegistrationException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public TestObjectRegistrationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestObjectRegistrationException"/> class.
        /// </summary>
        /// <param name="info">The serialization info for this exception.</param>
        /// <param name="context">The streaming context.</param>
        protected TestObjectRegistrationException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
