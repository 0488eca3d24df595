namespace Framework.Interfaces.Faults
{
	/// <summary>
	/// Contains the enumeration of fault types used in the exception class constructors
	/// in an attempt to inform the callers of the platform services what type of fault
	/// actually occurred.
	/// </summary>
	public static class GeneralFaultCode
	{
		#region Field Declarations

		/// <summary>
		/// Business level exception.
		/// </summary>
		public const string Business = "BusinessFault";

		/// <summary>
		/// Communication exceptions, typically unrecoverable.
		/// </summary>
		public const string Communication = "CommunicationFault";

		/// <summary>
		/// There is a problem connecting to the target data source, likely due invalid credentials,
		/// invalid host settings, or a downed source system.
		/// </summary>
		public const string DataConnection = "DataConnectionFault";

		/// <summary>
		/// Data storage exception, typically unrecoverable and related to disk I/O issues.
		/// </summary>
		public const string DataStorage = "DataStorageFault";

		/// <summary>
		/// There is a problem executing a call to the factory, typically seen when calling
		/// the method 'GetDriver' but the implementing driver is missing.
		/// </summary>
		public const string FactoryTargetMissing = "FactoryTargetMissingFault";

		/// <summary>
		/// Service initialization exception.
		/// </summary>
		public const string Initialization = "InitializationFault";

		/// <summary>
		/// Implies the supplied inbound arguments are not valid.
		/// </summary>
		/// <remarks>
		/// This fault may be thrown by the platform or by a driver.  If thrown by the platform,
		/// the requester (client) has supplied invalid arguments, typically by not providing
		/// arguments for a method that requires them.
		/// <para>
		/// If thrown by a driver, there may be something wrong internally with a configuration
		/// component such as the UTS Caching namespace but a result is produced on the data bus as an
		/// <c>isError</c> result instead.
		/// </para>
		/// </remarks>
		public const string InvalidArguments = "InvalidArgumentsFault";
		
		/// <summary>
		/// Attempt to call a method that is not implemented by a driver.
		/// </summary>
		public const string OperationNotSupported = "OperationNotSupportedFault";

		/// <summary>
		/// Thrown to the client when the platform is unavailable to receive requests.
		/// </summary>
		public const string ServiceNotAvailable = "ServiceNotAvailableFault";

		/// <summary>
		/// Requesting user does not have the necessary privileges to accomplish a request.
		/// </summary>
		public const string RequestNotAuthorized = "RequestNotAuthorizedFault";

		/// <summary>
		/// There was a system level exception encountered by the platform, typically an unrecoverable exception
		/// encountered either by the software or by the operating system.
		/// </summary>
		public const string System = "SystemFault";

		/// <summary>
		/// Timeout exceptions associated with but not limited to communication handshakes.
		/// </summary>
		public const string Timeout = "TimeoutFault";

		/// <summary>
		/// Driver developers are encouraged to use <see cref="GeneralFaultCode.Unspecified" />
		/// only as a resort and ensure there is plenty of text for the client to read as well.
		/// Unspecified may only be used internally by drivers and may not be used by the federal data bus.
		/// </summary>
		/// <remarks>
		/// Internal use only.
		/// </remarks>
		internal const string Unspecified = "UnspecifiedFault";

		#endregion
	}
}
