using System.Collections.Generic;
using System.ServiceModel;
using Framework.Interfaces.CommonDataStructures;
using Framework.Interfaces.DataSourceDrivers;
using Framework.Interfaces.Faults;
using Framework.Interfaces.UnitConversion;

namespace Framework.Interfaces.DataSourceBus
{
    /// <summary>
    /// Defines the contract with which buses must adhere in order to be recognized by the
    /// collection service.
    /// </summary>
    [ServiceContract(Namespace = NamespaceInfo.NamespaceV2, Name = "DataSourceBus")]
    public interface IDataSourceBus
    {
        /// <summary>
        /// Returns all raw data, including quality flags, for a set of logical device streams.
        /// </summary>
        /// <param name="logicalStreamIds">Logical stream identifiers for which data is to be retrieved.</param>
        /// <param name="startDate">Start date and time for the requested period. This date and time is inclusive.</param>
        /// <param name="endDate">End date and time for the requested period. This date and time is exclusive.</param>
        /// <returns>Returns all raw data found for the specified logical streams.</returns>
        [OperationContract]
        [FaultContract(typeof (SystemFault))]
        [FaultContract(typeof (BusinessFault))]
        TransportDataObject GetRawDataByStream(
            long[] logicalStreamIds,
            Timestamp startDate,
            Timestamp endDate);

        /// <summary>
        /// Returns all raw data, including quality flags, for a set of logical devices and a set of topics.
        /// </summary>
        /// <param name="logicalDeviceIds">Logical device identifiers for which data is to be retrieved.</param>
        /// <param name="standardTopicIds">Topic identifiers for which data is to be retrieved.</param>
        /// <param name="startDate">Start date and time for the requested period. This date and time is inclusive.</param>
        /// <param name="endDate">End date and time for the requested period. This date and time is exclusive.</param>
        /// <returns>Returns all raw data found for the specified devices and topics.</returns>
        [OperationContract]
        [FaultContract(typeof (SystemFault))]
        [FaultContract(typeof (BusinessFault))]
        TransportDataObject GetRawData(
            long[] logicalDeviceIds,
            long[] standardTopicIds,
            Timestamp startDate,
            Timestamp endDate);

        /// <summary>
        /// Returns all raw data, including quality flags, for a set of streams, each with its own time range.
        /// </summary>
        /// <param name="streams">The streams and their time ranges.</param>
        /// <returns>Returns all raw data found for the specified stream ranges.</returns>
        [OperationContract]
        [FaultContract(typeof (SystemFault))]
        [FaultContract(typeof (BusinessFault))]
        [ServiceKnownType(typeof(StreamRange))]
        [ServiceKnownType(typeof(TransportDataObject))]
        TransportDataObject GetRawDataByStreamRange(StreamRange[] streams);

        /// <summary>
        /// Gets real-time data based on the data request passed.
        /// </summary>
        /// <param name="dataRequest">The paramters required to get the real-time data.</param>
        /// <returns>RealTimeData object.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        Framework.Interfaces.CommonDataStructures.RealTimeData GetRealTimeData(RealTimeDataRequest dataRequest);

        /// <summary>
        /// Returns all logical devices that are real-time capable.
        /// </summary>
        /// <returns>Real-time devices.</returns>
        [OperationContract]
        [FaultContract(typeof (SystemFault))]
        [FaultContract(typeof (BusinessFault))]
        DsbLogicalDevice[] GetRealTimeDevices();

        /// <summary>
        /// Returns all logical devices currently stored in the application data store.
        /// </summary>
        /// <returns>All logical devices for all data sources.</returns>
        [OperationContract]
        [FaultContract(typeof (SystemFault))]
        [FaultContract(typeof (BusinessFault))]
        DsbLogicalDevice[] GetLogicalDevices();

        /// <summary>
        /// Returns all devices currently stored in the application data store.
        /// </summary>
        /// <returns>All devices for all data sources.</returns>
        [OperationContract]
        [FaultContract(typeof (SystemFault))]
        [FaultContract(typeof (BusinessFault))]
        DsbDevice[] GetDevices();

        /// <summary>
        /// Gets the time zone id for the supplied device global unique identifier.
        /// </summary>
        /// <param name="deviceReference">Device global unique identifier.</param>
        /// <returns>String containing the time zone id of the supplied device.</returns>
        [OperationContract]
        [FaultContract(typeof (SystemFault))]
        [FaultContract(typeof (BusinessFault))]
        string GetTimeZoneIdForDevice(string deviceReference);

        /// <summary>
        /// Returns all topics specified by the list of topic ids passed to this method.
        /// </summary>
        /// <param name="topicIds">The topic ids for which topics are to be returned.</param>
        /// <returns>All matching topics from all data sources.</returns>
        [OperationContract]
        [FaultContract(typeof (SystemFault))]
        [FaultContract(typeof (BusinessFault))]
        DsbTopic[] GetTopicsForTopicIds(long[] topicIds);

        /// <summary>
        /// Returns all topics from all data sources stored in the platform.
        /// </summary>
        /// <returns>All topics from all data sources in cache.</returns>
        [OperationContract]
        [FaultContract(typeof (SystemFault))]
        [FaultContract(typeof (BusinessFault))]
        DsbTopic[] GetTopics();

        /// <summary>
        /// Returns all topics that the supplied logical device has available.
        /// </summary>
        /// <param name="logicalDeviceId">Logical device id for which to return associated topics.</param>
        /// <returns>All topics for a given logical device.</returns>
        [OperationContract]
        [FaultContract(typeof (SystemFault))]
        [FaultContract(typeof (BusinessFault))]
        DsbTopic[] GetTopicsForLogicalDevice(long logicalDeviceId);

        /// <summary>
        /// Returns an object containing all the device, topics, and streams for a given data source.
        /// </summary>
        /// <param name="targetIds">The target ids associated with the data source for which to return data.</param>
        /// <returns>All device, topic, and stream data for a given data source.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        DsbLogicalDeviceData[] GetDataSourceDeviceData(IEnumerable<long> targetIds);

        /// <summary>
        /// Returns a 'DSD' object which contains data required to build device and topic caches used by
        /// a given data source driver.
        /// </summary>
        /// <param name="dataSourceId">The data source id.</param>
        /// <returns>An object containing device and topic information for a given data source.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        DsdInitializationData GetDsdCache(int dataSourceId);

        /// <summary>
        /// Sets the sample availability supplied by a data source driver.
        /// </summary>
        /// <param name="sampleAvailability">The sample availability to set.</param>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void SetSampleAvailability(DsdSampleAvailability sampleAvailability);

        /// <summary>
        /// Returns topic earliest and latest timestamps for a given device container include in the supplied
        /// sample availability object.
        /// </summary>
        /// <param name="logicalDeviceId">Supplied device reference in the sample availability object.</param>
        /// <param name="topicId">Topsi Id associated with an end-to-end topic.</param>
        /// <returns>Sample availability for the supplied device and UTS topic id.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        DsbSampleAvailability GetSampleAvailabilityForLogicalDeviceAndTopic(long logicalDeviceId, long topicId);

        /// <summary>
        /// Adds the supplied <see cref="DsdDevice"/> objects to an underlying provider for
        /// persistence.
        /// </summary>
        /// <param name="devices">All devices for a given <see cref="DsdDevice"/>.</param>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void AddDeviceMappings(DsdDevice[] devices);

        /// <summary>
        /// Adds the supplied <see cref="DsdTopic"/> objects to an underlying provider for
        /// persistence.
        /// </summary>
        /// <param name="topics">All topics for a given <see cref="DsdTopic"/>.</param>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void AddTopicMappings(DsdTopic[] topics);

        /// <summary>
        /// Gets the real-time topics for logical device.
        /// </summary>
        /// <param name="logicalDeviceId">The logical device id.</param>
        /// <returns>Array of <see cref="DsbTopic"/></returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        DsbTopic[] GetRealTimeTopicsForLogicalDevice(int logicalDeviceId);

        /// <summary>
        /// Adds a <see cref="DsdMappingOverride"/> to the system either for persistence or simply to have it added
        /// as part of the mapping initialization procedure.
        /// </summary>
        /// <param name="dsdMappingOverride">The <see cref="DsdMappingOverride"/> object to add.</param>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void AddMappingOverride(DsdMappingOverride dsdMappingOverride);

        /// <summary>
        /// Creates a new record in the system for the supplied data source. This method is generally
        /// utilized when special instance information must be inserted into the database or cache
        /// prior to driver startup. Data Sources would normally implement a special data initialization
        /// step in order to insert vital information prior to system startup. In this instance, the
        /// data source config service would be utilized to begin the initialization process which could
        /// call this method.
        /// </summary>
        /// <param name="dataSourceFamilyName">The data source family name to add.</param>
        /// <param name="dataSourceTypeVersion">The version of the data source driver.</param>
        /// <param name="dataSourceSignature">The unique identifer for the data source instance.</param>
        /// <param name="dataSourceInstanceName">Any useful name to attribute to the instance.</param>
        /// <param name="updateInterval">The time, in Timpespan format, between data cache updates.</param>
        /// <returns>The instantiated instance of a data source including its unique identifier.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        DataSourceInformation CreateDataSource(
            string dataSourceFamilyName,
            string dataSourceTypeVersion,
            string dataSourceSignature,
            string dataSourceInstanceName,
            System.TimeSpan updateInterval);

        /// <summary>
        /// Returns the data source with the associated signature, if it exists.
        /// </summary>
        /// <param name="dataSourceSignature">The data source signature to be matched.</param>
        /// <returns>A data source corresponding to the supplied signature.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        DataSourceInformation GetDataSourceBySignature(string dataSourceSignature);

        /// <summary>
        /// Returns the <see cref="UnitConversionReadOnlyDataStore"/> in all its entirety. The caller
        /// is expected to call this only to retrieve a local conversion cache.
        /// </summary>
        /// <returns>The unit conversion read-only object.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        UnitConversionReadOnlyDataStore GetUnitConversionDataStore();
    }
}
