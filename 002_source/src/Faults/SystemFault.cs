namespace Framework.Interfaces.Faults
{
	using System;
	using System.Runtime.Serialization;
	using System.ServiceModel;
	using Framework.Interfaces.Properties;

	/// <summary>
	/// General purpose system fault.  This fault can be used for any type of exception whose details can be expressed as simple text.
	/// </summary>
	[DataContract(Namespace = "http://schemas.example/power/services/2012/01/Faults", Name = "SystemFault")]
	public class SystemFault : Fault
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SystemFault" /> class.
		/// </summary>
		/// <param name="faultCode">The fault code.</param>
		/// <param name="reason">The reason.</param>
		public SystemFault(string faultCode, string reason)
			: base(faultCode, reason)
        {
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="SystemFault" /> class.
		/// </summary>
		/// <param name="reason">The reason.</param>
		public SystemFault(string reason)
			: base("SystemFault", reason)
        {
        }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="SystemFault" /> class.
		/// </summary>
		public SystemFault()
                : base("SystemFault", FrameworkInterfaceResources.SystemFaultReason)
		{
		}

		/// <summary>
		/// Create a fault exception for a subclass of the <see cref="SystemFault" /> type.
		/// </summary>
		/// <param name="faultCode">FaultCode for the new <see cref="SystemFault" /> exception.</param>
		/// <param name="reason">Reason for the new <see cref="SystemFault" /> exception.</param>
		/// <param name="messageFormat">Format specification for the message to include in the fault (can be null or empty).</param>
		/// <param name="messageArgs">Format arguments for the message to include in the fault.</param>
		/// <returns>
		/// A new <see cref="FaultException{SystemFault}" />.
		/// </returns>
		public static FaultException<SystemFault> CreateException(string faultCode, string reason, string messageFormat, params object[] messageArgs)
		{
			// Every factory below ends here, pairing a fault code and a resource reason with an
			// optional formatted message.
			return Fault.CreateException<SystemFault>(new SystemFault(faultCode, reason), messageFormat, messageArgs);
		}

		/// <summary>
		/// Creates a fault exception for a timeout fault.
		/// </summary>
		/// <param name="messageFormat">The message format.</param>
		/// <param name="messageArgs">The message args.</param>
		/// <returns>A new instance of <see cref="FaultException{SystemFault}"/>.</returns>
		public static FaultException<SystemFault> CreateTimeoutException(string messageFormat, params object[] messageArgs)
		{
			// Each factory uses its own literal fault code. This lets faults be told apart by code
			// while all sharing the SystemFault detail type.
			return CreateException(
				"TimeoutFault",
				FrameworkInterfaceResources.TimeoutFaultReason,
				messageFormat,
				messageArgs);
		}

		/// <summary>
		/// Creates a fault exception for a communication fault.
		/// </summary>
		/// <param name="messageFormat">The message format.</param>
		/// <param name="messageArgs">The message args.</param>
		/// <returns>A new instance of <see cref="FaultException{SystemFault}"/>.</returns>
		public static FaultException<SystemFault> CreateCommunicationException(string messageFormat, params object[] messageArgs)
		{
			// Same pattern as the timeout factory, with a communication code and reason.
			return CreateException(
				"CommunicationFault",
				FrameworkInterfaceResources.CommunicationFaultReason,
				messageFormat,
				messageArgs);
		}

		/// <summary>
		/// The an exception indicating a data connection error to a client using a message format and arguments.
		/// </summary>
		/// <param name="messageFormat">The message format.</param>
		/// <param name="messageArgs">The message args.</param>
		/// <returns>
		/// A new instance of <see cref="FaultException{SystemFault}" />.
		/// </returns>
		public static FaultException<SystemFault> CreateDataConnectionException(string messageFormat, params object[] messageArgs)
		{
			// Same pattern, with a data connection code and reason.
			return CreateException(
				"DataConnectionFault",
				FrameworkInterfaceResources.DataConnectionFaultReason,
				messageFormat,
				messageArgs);
		}

		/// <summary>
		/// The an exception indicating that a factory target was not found for the specified requested interface.
		/// </summary>
		/// <param name="requestedInterface">The requested interface.</param>
		/// <returns>A new instance of <see cref="FaultException{SystemFault}"/>.</returns>
		public static FaultException<SystemFault> CreateFactoryTargetMissingException(Type requestedInterface)
		{
			// A null type does not throw. It is replaced with resource text so the message still
			// reads sensibly.
			var interfaceName = requestedInterface != null
									? requestedInterface.FullName
									: FrameworkInterfaceResources.FactoryTargetNull;

			// The resource string is used as the format, and the interface name is its single
			// argument.
			return CreateException("FactoryTargetMissingFault",
								   FrameworkInterfaceResources.FactoryTargetMissingFaultReason,
								   FrameworkInterfaceResources.FactoryTargetMissingMessage_1,
								   interfaceName);
		}

		/// <summary>
		/// The an exception indicating that a factory target was not found for the specified requested interface.
		/// </summary>
		/// <param name="messageFormat">The message format.</param>
		/// <param name="messageArgs">The message args.</param>
		/// <returns>
		///   A new instance of <see cref="FaultException{SystemFault}" />.
		/// </returns>
		public static FaultException<SystemFault> CreateFactoryTargetMissingException(string messageFormat, params object[] messageArgs)
		{
			// This uses the same code and reason as the Type overload. Only the message text is
			// supplied by the caller.
			return CreateException(
				"FactoryTargetMissingFault",
				FrameworkInterfaceResources.FactoryTargetMissingFaultReason,
				messageFormat,
				messageArgs);
		}

		/// <summary>
		/// Creates a fault exception for an initialization fault.
		/// </summary>
		/// <param name="messageFormat">The message format.</param>
		/// <param name="messageArgs">The message args.</param>
		/// <returns>A new instance of <see cref="FaultException{SystemFault}"/>.</returns>
		public static FaultException<SystemFault> CreateInitializationException(string messageFormat, params object[] messageArgs)
		{
			// Same pattern, with an initialization code and reason.
			return CreateException(
				"InitializationFault",
				FrameworkInterfaceResources.InitializationFaultReason,
				messageFormat,
				messageArgs);
		}

		/// <summary>
		/// The an exception indicating that an underlying supporting service is not available.
		/// </summary>
		/// <param name="messageFormat">The message format.</param>
		/// <param name="messageArgs">The message args.</param>
		/// <returns>A new instance of <see cref="FaultException{SystemFault}"/>.</returns>
		public static FaultException<SystemFault> CreateServiceNotAvailableException(string messageFormat, params object[] messageArgs)
		{
			// Same pattern, with a service-not-available code and reason.
			return CreateException(
				"ServiceNotAvailableFault",
				FrameworkInterfaceResources.ServiceNotAvailableFaultReason,
				messageFormat,
				messageArgs);
		}
	}
}
