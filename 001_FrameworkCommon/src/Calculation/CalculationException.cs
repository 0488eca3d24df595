/*
 * Defines the exception type for calculation failures. It is a ModuleException subtype whose
 * constructors hand their arguments straight to the base class, including an overload that wraps
 * another ModuleException.
 */
using System;
using System.Runtime.Serialization;
using Framework.Common.Exceptions;

namespace Framework.Common.Calculation
{
    [Serializable]
    public class CalculationException : ModuleException
    {
        public CalculationException()
        {
        }

        public CalculationException(string message)
            : base(message)
        {
        }

        public CalculationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public CalculationException(string message, ModuleException inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Deserialization constructor, which lets the Serializable exception be rebuilt after it
        /// has been serialized.
        /// </summary>
        protected CalculationException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
