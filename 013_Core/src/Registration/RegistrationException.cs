/*
 * Exception for registration failures, with an optional message and inner exception, that can be
 * rebuilt from serialized data.
 */
namespace DraveDex.Cloud.Core.Registration
{
	using System;
	using System.Runtime.Serialization;

	[Serializable]
	public class RegistrationException : Exception
	{
		public RegistrationException()
		{
		}

		public RegistrationException(string message) : base(message)
		{
		}

		public RegistrationException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Used during runtime serialization to restore the exception's state.
		/// </summary>
		protected RegistrationException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
