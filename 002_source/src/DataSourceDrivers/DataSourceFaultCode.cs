namespace Framework.Interfaces.DataSourceDrivers
{
	/// <summary>
	/// Defines well-known faults types returned from third-party drivers.
	/// </summary>
	public static class DataSourceFaultCode
	{
		/// <summary>
		/// Indicates that the driver has encountered an initialization fault.
		/// </summary>
		public const string NotInitialized = "DataSourecNotInitializedFault";
	}
}
