/*
 * Base exception that carries a Guid error identifier. The identifier is kept across a chain of
 * wrapped ModuleExceptions and is saved through serialization, so one failure keeps a single id
 * wherever it is reported.
 */
using System;
using System.Runtime.Serialization;

namespace Framework.Common.Exceptions
{
    [Serializable]
    public class ModuleException : Exception
    {
        private const string EXCEPTION_IDENTIFIER_KEY = "ExceptionIdentifier";

        private readonly Guid _errorIdentifier = Guid.NewGuid();
        public string ErrorIdentifier
        {
            get { return _errorIdentifier.ToString(); }
        }

        #region Constructor Overloads
        public ModuleException()
        {}

        public ModuleException(string message) : base(message)
        {}

        public ModuleException(string message, Exception inner) : base(message, inner)
        {}

        /// <summary>
        /// A ModuleException inner replaces the fresh identifier with its own, so wrapping keeps
        /// the first id; a null inner keeps the new one.
        /// </summary>
        public ModuleException(string message, ModuleException inner) : base(message, inner)
        {
            if (inner != null)
                _errorIdentifier = inner._errorIdentifier;
        }

        protected ModuleException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
            // Reads the entry written by GetObjectData.
            _errorIdentifier = (Guid)serializationInfo.GetValue(EXCEPTION_IDENTIFIER_KEY, typeof(Guid));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(EXCEPTION_IDENTIFIER_KEY, _errorIdentifier);
        }
        #endregion
    }
}
