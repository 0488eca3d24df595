using System;
using System.Runtime.Serialization;
namespace Framework.Interfaces.DataSourceBus
{
	/// <summary>
	/// A class containing information about a specific combination of
	/// channel/measurement type and historical data availability.
	/// This DataContract structure is returned as part of the output
	/// of the IDataSourceBus.GetHistoricalAvailability method.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "http://timeseries-vendor.example/power/services/2012/01/DataSourceBus", Name = "DsbSampleAvailability")]
	public class DsbSampleAvailability
	{
		/// <summary>
		/// Gets the identifier of the physical or logical channel.
		/// </summary>
		[DataMember(Name = "DeviceId", Order = 0)]
		public long DeviceId { get;private set; }

		/// <summary>
		/// Gets a flag indicating whether the device channel identifier is a
		/// key leading to physical device information or logical device information.
		/// </summary>
		[DataMember(Name = "IsLogicalDevice", Order = 0)]
		public bool IsLogicalDevice { get; private set; }

		/// <summary>
		/// Gets the measurement type identifier. This will map to the IDsbTopicsRepository
		/// for interrogation and display, and the sample TopicId can be used to interact
		/// with methods elsewhere in the system.
		/// </summary>
		[DataMember(Name = "TopicId", Order = 0)]
		public long TopicId { get; private set; }

		/// <summary>
		/// Gets the identifier of the adapter hosting the data source.
		/// </summary>
		[DataMember(Name = "DataSourceId", Order = 0)]
		public int DataSourceId { get; private set; }

		/// <summary>
		/// Gets or sets the priority of retrieval for the source with respect to the given measurement type
		/// for historical data, should ties exist between equal sample samples across redundant data sources.
		/// </summary>
		[DataMember(Name = "HistoricalPriority", Order = 0)]
		public int HistoricalPriority { get;set; }

		/// <summary>
		/// Gets or sets the priority of retrieval for the source with respect to the given measurement type
		/// for real-time data, should ties exist between equal sample samples across redundant data sources.
		/// </summary>
		[DataMember(Name = "RealTimePriority", Order = 0)]
		public int RealTimePriority { get;set; }

		/// <summary>
		/// Gets or sets the priority of retrieval for the source with respect to the given measurement type
		/// for waveform data, should ties exist between equal sample samples across redundant data sources.
		/// </summary>
		[DataMember(Name = "WaveformPriority", Order = 0)]
		public int WaveformPriority { get;set; }

		/// <summary>
		/// Gets or sets the earliest actual time of recorded historical data that exists for an as-yet-unclarified
		/// combination of device channel, measurement type, and source, should it exist.
		/// </summary>
		[DataMember(Name = "StartDate", Order = 0)]
		public long StartDate { get; set; }

		/// <summary>
		/// Gets or sets the latest actual time of recorded historical data that exists for an as-yet-unclarified
		/// combination of device channel, measurement type, and source, should it exist.
		/// </summary>
		[DataMember(Name = "EndDate", Order = 0)]
		public long EndDate { get; set; }

		/// <summary>
		/// Gets or sets the earliest time of comitted availability contract that exists for an as-yet-unclarified
		/// combination of device channel, measurement type, and source, should it exist.
		/// </summary>
		[DataMember(Name = "StartDateOverride", Order = 0)]
		public bool StartDateOverride { get;set; }

		/// <summary>
		/// Gets or sets the latest time of comitted availability contract that exists for an as-yet-unclarified
		/// combination of device channel, measurement type, and source, should it exist.
		/// </summary>
		[DataMember(Name = "EndDateOverride", Order = 0)]
		public bool EndDateOverride { get;set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DsbSampleAvailability"/> class.
		/// </summary>
		/// <param name="deviceId">
		/// The identifier of the physical or logical channel.
		/// </param>
		/// <param name="topicId">
		/// The measurement type identifier.
		/// </param>
		/// <param name="dataSourceId">
		/// The identifier of the adapter hosting the data source.
		/// </param>
		/// <param name="historicalPriority">
		/// The priority of retrieval for the source with respect to the given measurement type
		/// for historical data, should ties exist between equal sample samples across redundant data sources.
		/// </param>
		/// <param name="realTimePriority">
		/// The priority of retrieval for the source with respect to the given measurement type
		/// for real-time data, should ties exist between equal sample samples across redundant data sources.
		/// </param>
		/// <param name="waveformPriority">
		/// The priority of retrieval for the source with respect to the given measurement type
		/// for waveform data, should ties exist between equal sample samples across redundant data sources.
		/// </param>
		/// <param name="startDate">
		/// The date and time of the earliest available sample of historical data.
		/// </param>
		/// <param name="endDate">
		/// The date and time of the latest available sample of historical data.
		/// </param>
		/// <param name="startDateOverride">
		/// Flag indicating whether recorded samples are available for the startDate of historical data, or if the time is reported due to some contract.
		/// </param>
		/// <param name="endDateOverride">
		/// Flag indicating whether recorded samples are available for the endDate of historical data, or if the time is reported due to some contract.
		/// </param>
		public DsbSampleAvailability(long deviceId, long topicId, int dataSourceId, int historicalPriority, int realTimePriority, int waveformPriority, long startDate, long endDate, bool startDateOverride, bool endDateOverride)
		{
			// This is the physical-channel form, bound to one data source with explicit
			// priorities. DeviceId, IsLogicalDevice, TopicId and DataSourceId have private
			// setters, so only these constructors and deserialization write them.
			DeviceId = deviceId;
			// Fixed to false here and to true in the four-argument constructor. The flag records
			// which constructor produced the instance.
			IsLogicalDevice = false;
			TopicId = topicId;
			DataSourceId = dataSourceId;
			// One priority per data kind breaks ties between redundant sources offering the same
			// samples. Values are stored as given, with no range check.
			HistoricalPriority = historicalPriority;
			RealTimePriority = realTimePriority;
			WaveformPriority = waveformPriority;
			// StartDate and EndDate are copied as raw longs. Nothing checks that StartDate is not
			// after EndDate.
			StartDate = startDate;
			EndDate = endDate;
			// Each flag tells whether that end is backed by recorded samples or reported only
			// because of a contract.
			StartDateOverride = startDateOverride;
			EndDateOverride = endDateOverride;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DsbSampleAvailability"/> class.
		/// </summary>
		/// <param name="deviceId">The identifier of the physical or logical channel.</param>
		/// <param name="topicId">The measurement type identifier.</param>
		/// <param name="startDate">The date and time of the earliest available sample of historical data.</param>
		/// <param name="endDate">The date and time of the latest available sample of historical data.</param>
		public DsbSampleAvailability(long deviceId, long topicId, long startDate, long endDate)
		{
			// This is the logical-channel form. DataSourceId and all three priorities stay 0, and
			// both override flags stay false. Any priority comparison therefore sees every logical
			// entry as tied.
			DeviceId = deviceId;
			// Logical entries are told apart from physical ones only by this flag, since DeviceId
			// alone does not say which key space it belongs to.
			IsLogicalDevice = true;
			TopicId = topicId;
			StartDate = startDate;
			EndDate = endDate;
		}
	}
}
