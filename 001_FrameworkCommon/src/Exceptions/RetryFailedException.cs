/*
 * Mirrors every ModuleException constructor without adding state, so it differs from its base only
 * by type. A ModuleException inner still passes on its error identifier.
 */
using System;
using System.Runtime.Serialization;

namespace Framework.Common.Exceptions
{
    [Serializable]
    public class RetryFailedException : ModuleException
    {
        public RetryFailedException()
        { }

        public RetryFailedException(string message)
            : base(message)
        {}
        
        public RetryFailedException(string message, Exception inner)
            : base(message, inner)
        { }

        public RetryFailedException(string message, Exceptions.ModuleException inner)
            : base(message, inner)
        { }

        protected RetryFailedException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        { }
    }
}
