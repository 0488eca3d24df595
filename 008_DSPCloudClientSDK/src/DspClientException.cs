/*
 * Declares the SDK's own exception type with the usual message and inner-exception constructors.
 * It also has the protected serialization constructor that [Serializable] needs to rebuild the
 * exception from SerializationInfo.
 */
namespace DraveDex.Cloud.Agent.Dsp
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class DspClientException : Exception
    {
        public DspClientException()
        {
        }

        public DspClientException(string message) : base(message)
        {
        }

        public DspClientException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DspClientException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
