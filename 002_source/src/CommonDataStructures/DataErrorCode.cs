using System.Runtime.Serialization;

namespace Framework.Interfaces.CommonDataStructures
{
	/// <summary>
	/// Utilized to provide more accurate errors messages in the presentation clients.
	/// </summary>
	/// <remarks>
	/// Contains the most generic data errors set.
	/// </remarks>
	[DataContract(Namespace = "http://power-platform.example/power/services/2012/01/CommonDataStructures", Name = "DataErrorCode")]
	public enum DataErrorCode
	{
		/// <summary>
		/// Unknown error. If possible use other values but always code and act to eliminate this one.
		/// </summary>
		[EnumMember]
		Unknown = -1,
		
		/// <summary>
		/// No error was encountered.
		/// </summary>
		[EnumMember]
		NoError,

		/// <summary>
		/// There were problems communicating with the data source.
		/// </summary>
		[EnumMember]
		CommunicationError,

		/// <summary>
		/// The drivers do not have permission to access the underlying data due to settings
		/// on the host environment.
		/// </summary>
		[EnumMember]
		SystemError,
		
		/// <summary>
		/// The drivers do not have permission to access the underlying data.
		/// </summary>
		[EnumMember]
		AccessDenied,

		/// <summary>
		/// Either the device or topic (point) specified is unknown to the data source.
		/// </summary>
		[EnumMember]
		SourceUnknown,
		
		/// <summary>
		/// The operation has not yet completed, but will complete at a later time.
		/// </summary>
		[EnumMember]
		Pending,

		/// <summary>
		/// The data source was unable to return the data for the request.
		/// </summary>
		[EnumMember]
		NotAvailable,
		
		/// <summary>
		/// The data request was invalid. The exact reason should be present in the common return structure.
		/// </summary>
		[EnumMember]
		Invalid,
		
		/// <summary>
		/// A configuration file for a third-party driver or some other configurable component caused an error.
		/// For example, UTS hierarchy definition in the data source compliance layer may have resulted in
		/// an error because it is not formatted correctly in a hierarchical manner, or PI tags specified in a
		/// third party driver configuration or attribute file may be missing. Usually a configuration error
		/// that prevents the operation from completing correctly will bubble up as a <see cref="DataErrorCode"/>.
		/// </summary>
		[EnumMember]
		ConfigurationError,

		/// <summary>
		/// One or more edges in the hierarchy are nonnumeric.
		/// </summary>
		[EnumMember]
		HierarchyNonnumeric
	}
}
