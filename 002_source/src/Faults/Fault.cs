namespace Framework.Interfaces.Faults
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.ServiceModel;
	using System.Globalization;
	using System.Runtime.Serialization;
	using Properties;


	/// <summary>
	/// Common class for representing faults in the system.
	/// </summary>
	[DataContract(Namespace = "http://schemas.example/power/services/2012/01/Faults", Name = "Fault")]
    public abstract class Fault
    {
		/// <summary>
		/// Creates a <see cref="FaultException{T}" /> from a subclass of <see cref="Fault" />.
		/// </summary>
		/// <typeparam name="T">The type of fault to create.  The type must have a default constructor.</typeparam>
		/// <param name="faultCode">The fault code.</param>
		/// <param name="reason">The reason.</param>
		/// <returns>A new <see cref="FaultException{T}"/>.</returns>
		[SuppressMessage(
			"Microsoft.Design",
			"CA1004:GenericMethodsShouldProvideTypeParameter",
			Justification = "This usage is cleaner and requires fewer lines of code than providing a type parameter.")]
		public static FaultException<T> CreateException<T>(string faultCode, string reason)
			where T : Fault, new()
		{
			return CreateException<T>(faultCode, reason, null);
		}

		/// <summary>
		/// Creates a <see cref="FaultException{T}" /> from a subclass of <see cref="Fault" />.
		/// </summary>
		/// <typeparam name="T">The type of fault to create.  The type must have a default constructor.</typeparam>
		/// <param name="faultCode">The fault code.</param>
		/// <param name="reason">The reason.</param>
		/// <param name="message">The message.</param>
		/// <returns>A new <see cref="FaultException{T}" />.</returns>
		[SuppressMessage(
			"Microsoft.Design",
			"CA1004:GenericMethodsShouldProvideTypeParameter",
			Justification = "This usage is cleaner and requires fewer lines of code than providing a type parameter.")]
		public static FaultException<T> CreateException<T>(string faultCode, string reason, string message)
			where T : Fault, new()
		{
			T fault = new T();
			fault.FaultCodeText = faultCode;
			fault.FaultReasonText = reason;
			fault.Message = message;
			return CreateException(fault);
		}

		/// <summary>
		/// Creates an exception for the specified <see cref="Fault"/>.
		/// </summary>
		/// <typeparam name="TFault">The type of the fault.</typeparam>
		/// <param name="fault">The fault for which to create a <see cref="FaultException{TDetails}"/>.</param>
		/// <param name="messageFormat">Format specification for the message to include in the fault (can be null or empty).</param>
		/// <param name="messageArgs">Format arguments for the message to include in the fault.</param>
		/// <returns>Returns a new <see cref="FaultException{TDetails}"/>.</returns>
		public static FaultException<TFault> CreateException<TFault>(TFault fault, string messageFormat, params object[] messageArgs)
			where TFault : Fault
		{
			// Unlike the logger helpers, a malformed messageFormat here throws FormatException
			// instead of falling back to the raw text.
			if (fault == null)
			{
				throw new ArgumentNullException("fault");
			}

			// A null format sets Message to null, replacing any message already on the fault.
			fault.Message = messageFormat == null ? null : string.Format(messageFormat, messageArgs);
			return CreateException(fault);
		}

		/// <summary>
		/// Create a new FaultException for the given fault.
		/// </summary>
		/// <typeparam name="TFault">The type of the fault.</typeparam>
		/// <param name="fault">The fault for which to create a <see cref="FaultException{TDetails}"/>.</param>
		/// <returns>Returns a new <see cref="FaultException{TDetails}"/>.</returns>
		public static FaultException<TFault> CreateException<TFault>(TFault fault) where TFault : Fault
		{
			if (fault == null)
			{
				throw new ArgumentNullException("fault");
			}

			// Reason and code come from the virtual getters, so subclasses can change how they are
			// built; the fault object itself travels as the detail.
			return new FaultException<TFault>(fault, fault.GetFaultReason(), fault.GetFaultCode());
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Fault"/> class.
		/// </summary>
		/// <param name="faultCode">The fault code.</param>
		/// <param name="reason">The reason.</param>
		protected Fault(string faultCode, string reason)
		{
			// Null code or reason fall back to defaults only in this constructor; the static
			// factories assign the properties directly and skip these defaults.
			FaultCodeText = faultCode ?? "UnspecifiedFault";
			// The + operators bind tighter than ??, so a null reason becomes the resource text and
			// a non-null reason is kept as given.
			FaultReasonText = reason ?? string.Empty + FrameworkInterfaceResources.UnspecifiedReason + string.Empty;
		}

		/// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        [DataMember(Name = "Message", Order = 0)]
        public string Message
        {
            // All members share Order 0, so the data contract serializer writes them
            // alphabetically by Name: Data, FaultCodeText, FaultReasonText, Message. Renaming a
            // member changes that order on the wire.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        [DataMember(Name = "Data", Order = 0)]
        public string Data
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the FaultCode.
        /// </summary>
        [DataMember(Name = "FaultCodeText", Order = 0)]
        public string FaultCodeText
        {
            get;
            // The protected setter still lets the data contract serializer fill this when
            // deserializing.
            protected set;
        }

        /// <summary>
        /// Gets the FaultReason.
        /// </summary>
        [DataMember(Name = "FaultReasonText", Order = 0)]
        public string FaultReasonText
        {
            get;
            protected set;
        }

		/// <summary>
		/// Creates a new fault code for this fault.
		/// </summary>
		/// <returns>A <see cref="FaultCode"/>.</returns>
		protected virtual FaultCode GetFaultCode()
		{
			return new FaultCode(FaultCodeText);
		}

		/// <summary>
		/// Create a new fault reason for this fault.
		/// </summary>
		/// <returns>A <see cref="FaultReason"/>.</returns>
		protected virtual FaultReason GetFaultReason()
		{
			// The reason text is tagged with the current culture's name, e.g. "en-US", read at the
			// moment the exception is created.
			return new FaultReason(new FaultReasonText(FaultReasonText, CultureInfo.CurrentCulture.ToString()));
		}
    }
}
