/*
 * Base exception for dimension engine errors; Compile rethrows exceptions of this type,
 * SyntaxException included, unchanged while wrapping any other failure.
 */
using System;
using System.Runtime.Serialization;

namespace Framework.Common.Time
{
    [Serializable]
    public class DimensionEngineException : Exception
    {
        public DimensionEngineException() { }

        public DimensionEngineException(string message) : base(message) { }

        public DimensionEngineException(string message, Exception inner) : base(message, inner) { }

        protected DimensionEngineException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    }
}
