using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Framework.Common.Factory
{
	/// <summary>
	/// Exception thrown when a resolution attempt fails.
	/// </summary>
	[Serializable]
	public class ResolutionFailedException : Exception
	{
		/// <summary>
		/// Gets or sets the target that could not be resolved.
		/// </summary>
		/// <value>The target.</value>
		public Type Target
		{
			// This stays null unless the (Type, message, innerException) constructor was used or
			// it was set afterwards.
			get;
			set;
		}

		/// <summary>
		/// The target key.
		/// </summary>
		private const string TARGET_KEY = "Target";

		/// <summary>
		/// Initializes a new instance of the <see cref="ResolutionFailedException"/> class.
		/// </summary>
		public ResolutionFailedException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ResolutionFailedException"/> class.
		/// </summary>
		/// <param name="message">The exception message.</param>
		public ResolutionFailedException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ResolutionFailedException"/> class.
		/// </summary>
		/// <param name="message">The exception message.</param>
		/// <param name="innerException">The inner exception.</param>
		public ResolutionFailedException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ResolutionFailedException"/> class.
		/// </summary>
		/// <param name="target">The type that was not resolved.</param>
		/// <param name="message">The exception message.</param>
		/// <param name="innerException">The inner exception.</param>
		public ResolutionFailedException(Type target, string message, Exception innerException)
			: base(message, innerException)
		{
			// The target is kept so handlers can see which type failed without parsing the
			// message.
			Target = target;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ResolutionFailedException"/> class.
		/// </summary>
		/// <param name="info">The serialization info for this exception.</param>
		/// <param name="context">The streaming context.</param>
		protected ResolutionFailedException(
			SerializationInfo info,
			StreamingContext context)
			: base(info, context)
		{
			// This must read the same key that GetObjectData writes. Changing TARGET_KEY stops
			// existing serialized data from restoring Target.
			Target = (Type)info.GetValue(TARGET_KEY, typeof(Type));
		}

		/// <summary>
		/// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with information about the exception.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
		/// <exception cref="ArgumentNullException">The <paramref name="info"/> parameter is <c>null</c>.</exception>
		[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The check comes first because AddValue on a null info would throw
			// NullReferenceException rather than ArgumentNullException.
			if (info == null)
			{
				throw new ArgumentNullException("info");
			}

			// Target may be null here, and it is stored as null.
			info.AddValue(TARGET_KEY, Target);

			// The base call adds the message and inner exception. The protected constructor relies
			// on both this call and the key written above.
			base.GetObjectData(info, context);
		}
	}
}
