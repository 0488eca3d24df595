namespace Framework.Interfaces.DataSourceDrivers
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// The details about a data source.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "http://schemas.example/power/services/2012/01/DataSourceDrivers", Name = "DataSourceInformation")]
	public class DataSourceInformation
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DataSourceInformation"/> class.
		/// </summary>
		/// <param name="dataSourceId">The data source identifier.</param>
		/// <param name="logicalDataSourceId">The logical data source identifier.</param>
		/// <param name="dataSourceTypeId">The data source type identifier.</param>
		/// <param name="updateInterval">The update interval (in seconds).</param>
		/// <param name="historicalPriority">The historical priority.</param>
		/// <param name="waveformPriority">The waveform priority.</param>
		/// <param name="realTimePriority">The real time priority.</param>
		/// <param name="familyName">The family name.</param>
		/// <param name="instanceName">The instance name.</param>
		/// <param name="description">The description.</param>
		/// <param name="signature">The signature.</param>
		public DataSourceInformation(
										int dataSourceId, 
										int logicalDataSourceId, 
										int dataSourceTypeId, 
										int updateInterval, 
										int historicalPriority, 
										int waveformPriority,
										int realTimePriority, 
										string familyName, 
										string instanceName, 
										string description, 
										string signature)
		{
			// Values are stored exactly as passed, with no range or null checks, so zero or
			// negative numbers and null strings reach the object unchanged. DataContractSerializer
			// builds instances without running this constructor, so deserialized objects never
			// pass through it either.
			DataSourceId = dataSourceId;
			LogicalDataSourceId = logicalDataSourceId;
			DataSourceTypeId = dataSourceTypeId;
			// UpdateInterval is a whole number of seconds, so an interval of a minute and a half
			// is stored as 90. Fractions of a second cannot be represented.
			UpdateInterval = updateInterval;
			// The three priorities are independent of one another. Setting one never changes the
			// others, and zero is accepted like any other value.
			HistoricalPriority = historicalPriority;
			WaveformPriority = waveformPriority;
			RealTimePriority = realTimePriority;
			// FamilyName, InstanceName, Description and Signature may all be null. Anything
			// reading them has to allow for that.
			FamilyName = familyName;
			InstanceName = instanceName;
			Description = description;
			Signature = signature;
		}

		/// <summary>
		/// Gets or sets the unique identifier assigned to the data source.
		/// </summary>
		/// <value>The data source identifier.</value>
		[DataMember(Name="DataSourceId", Order = 0)]
		public int DataSourceId { get; set; }

		/// <summary>
		/// Gets or sets the unique identifier assigned to a specific instance of a logical data source type.
		/// </summary>
		/// <value>The logical data source identifier.</value>
		[DataMember(Name="LogicalDataSourceId", Order = 0)]
		public int LogicalDataSourceId { get; set; }

		/// <summary>
		/// Gets or sets the unique identifier assigned to the data source type.
		/// </summary>
		/// <value>The data source type identifier.</value>
		[DataMember(Name="DataSourceTypeId", Order = 0)]
		public int DataSourceTypeId { get; set; }

		/// <summary>
		/// Gets or sets the data source update rate (in seconds).  Data from the source will be replaced
		/// with new results after this time period elapses in seconds.  The source must return data for
		/// all active devices after this time period has elapsed, regardless of te last device update time.
		/// </summary>
		/// <value>The update interval (in seconds).</value>
		[DataMember(Name="UpdateInterval", Order = 0)]
		public int UpdateInterval { get; set; }

		/// <summary>
		/// Gets or sets the historical priority of the data source implementation relative
		/// to other data sources implementations - 0 is lowest priority.  See remarks.
		/// </summary>
		/// <value>The historical priority of the data source implementation relative to other
		/// data source implementations.</value>
		/// <remarks>If this value is non-zero, the SDAL will route all historical device data requests
		/// to this specific data source implementation.  If not value is specified, data is collected
		/// from all available data source implementations including this one.</remarks>
		[DataMember(Name="HistoricalPriority", Order = 0)]
		public int HistoricalPriority { get; set; }

		/// <summary>
		/// Gets or sets the waveform priority of the data source implementation relative
		/// to other data sources implementations - 0 is lowest priority.  See remarks.
		/// </summary>
		/// <value>The waveform priority of the data source implementation relative to other
		/// data source implementations.</value>
		/// <remarks>If this value is non-zero, the SDAL will route all waveform device data requests
		/// to this specific data source implementation.  If not value is specified, data is collected
		/// from all available data source implementations including this one.</remarks>
		[DataMember(Name="WaveformPriority", Order = 0)]
		public int WaveformPriority { get; set; }

		/// <summary>
		/// Gets or sets the real time priority of the data source implementation relative
		/// to other data sources implementations - 0 is lowest priority.  See remarks.
		/// </summary>
		/// <value>The realtime priority of the data source implementation relative to other
		/// data source implementations.</value>
		/// <remarks>If this value is non-zero, the SDAL will route all real time device data requests
		/// to this specific data source implementation.  If not value is specified, data is collected
		/// from all available data source implementations including this one.</remarks>
		[DataMember(Name="RealTimePriority", Order = 0)]
		public int RealTimePriority { get; set; }

		/// <summary>
		/// Gets or sets the family name of the data source.
		/// </summary>
		/// <value>The family name.</value>
		[DataMember(Name="FamilyName", Order = 0)]
		public string FamilyName { get; set; }

		/// <summary>
		/// Gets or sets the name of the data source instance.
		/// </summary>
		/// <value>The instance name.</value>
		[DataMember(Name="InstanceName", Order = 0)]
		public string InstanceName { get; set; }

		/// <summary>
		/// Gets or sets the description of this data source.
		/// </summary>
		/// <value>The description.</value>
		[DataMember(Name="Description", Order = 0)]
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets the signature of the data source.
		/// </summary>
		/// <value>The signature.</value>
		[DataMember(Name="Signature", Order = 0)]
		public string Signature { get; set; }
	}
}
