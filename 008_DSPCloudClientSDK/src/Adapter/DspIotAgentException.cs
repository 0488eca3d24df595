using System;
using System.Text;
using AgentWrapper;

namespace DraveDex.Cloud.Agent.Dsp.Adapter
{
    /// <summary>
    /// Indicates that a communication-related exception has occurred in the DSP cloud agent.
    /// </summary>
    [System.Serializable()]
    public class DspIotAgentException : Exception
    {
        /// <summary>
        /// Gets or sets the error code as reported by the native implementation.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        public Int32 ErrorCode { get; private set; }

        /// <summary>
        /// Gets the error text as reported by the native implementation.
        /// </summary>
        /// <value>
        /// The error text.
        /// </value>
        public String ErrorText { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DspIotAgentException"/> class.
        /// </summary>
        public DspIotAgentException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DspIotAgentException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public DspIotAgentException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DspIotAgentException" /> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the 
        /// <paramref name="innerException" /> parameter is not <null />, the current exception is raised 
        /// in a catch block that handles the inner exception.</param>
        public DspIotAgentException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DspIotAgentException" /> class with serialized data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected DspIotAgentException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // These two keys must match the names GetObjectData writes. SerializationInfo throws
            // if a name is missing, so payloads written without them cannot be read back into this
            // type.
            ErrorCode = info.GetInt32("ErrorCode");
            ErrorText = info.GetString("ErrorText");
        }

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// The <paramref name="info" /> parameter is a null reference (Nothing in Visual Basic).</exception>
        /// <PermissionSet>
        /// <IPermission class="System.Security.Permissions.FileIOPermission, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Read="*AllFiles*" PathDiscovery="*AllFiles*" />
        /// <IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="SerializationFormatter" />
        /// </PermissionSet>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // The base values (message, inner exception, stack trace) are stored first. The two
            // extra values use the same names the serialization constructor reads, so ErrorCode
            // and ErrorText survive a round trip.
            base.GetObjectData(info, context);
            info.AddValue("ErrorCode", ErrorCode);
            info.AddValue("ErrorText", ErrorText);
        }

        /// <summary>
        /// Gets a message that describes the current exception.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public override string Message
        {
            get
            {
                // ErrorText is appended only when it has visible characters, and whitespace-only
                // text is dropped. For example, "Send failed" with ErrorText "timeout" gives "Send
                // failed (timeout)". base.Message is used so the getter never calls itself.
                if (!String.IsNullOrWhiteSpace(ErrorText))
                {
                    return String.Format("{0} ({1})", base.Message, ErrorText);
                }
                return base.Message;
            }
        }

        /// <summary>
        /// Creates the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="errorCode">The error code.</param>
        /// <returns></returns>
        internal static DspIotAgentException Create(string message, IotHubAgentError errorCode)
        {
            // ErrorCode keeps the enum's numeric value, and ErrorText comes from GetMessage on
            // that enum. Message therefore carries both the caller's text and the native text. The
            // object initializer can set them because the private setters are inside this class.
            return new DspIotAgentException(message)
            {
                ErrorCode = (int)errorCode,
                ErrorText = errorCode.GetMessage()
            };
        }

        /// <summary>
        /// Creates the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="inner">The inner.</param>
        /// <returns></returns>
        internal static DspIotAgentException Create(string message, IotHubAgentError errorCode, Exception inner)
        {
            // This is the same as the overload above, except the cause is kept as InnerException.
            return new DspIotAgentException(message, inner)
            {
                ErrorCode = (int)errorCode,
                ErrorText = errorCode.GetMessage()
            };
        }
    }
}
