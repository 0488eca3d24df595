using System.ServiceModel;
using Framework.Interfaces.CommonDataStructures;
using Framework.Interfaces.Faults;

namespace Framework.Interfaces.DataSourceDrivers
{
    /// <summary>
    /// Defines the contract for historical data access retrieval from a data source.
    /// </summary>
    [ServiceContract(Namespace = NamespaceInfo.NamespaceV1, Name = "HistoricalDataSource")]
    public interface IHistoricalDataSource : IDataSource
    {
        /// <summary>
        /// Returns all raw data, including quality flags, for a set of devices and set of topics (stream of device and topic).
        /// </summary>
        /// <param name="standardDeviceIds">Device unique identifiers 
        /// from the UTS to identify device being queried.</param>
        /// <param name="standardTopicIds">Topic unique identifiers 
        /// from the UTS to identify topic being queried.</param>
        /// <param name="startDate">Start date and time for the requested period. 
        /// This date and time is inclusive.</param>
        /// <param name="endDate">End date and time for the requested period. This date
        /// and time is exclusive.</param>
        /// <param name="includePreviousContextPoint">Contextual point preceeding but not including the supplied start timestamp.</param>
        /// <param name="includeNextContextPoint">Contextual point succeeding but not including the supplied end timestamp.</param>
        /// <returns>All raw data for requested devices and topics.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        TransportDataObject GetRawDataByDeviceAndTopic(
            long[] standardDeviceIds,
            long[] standardTopicIds,
            Timestamp startDate,
            Timestamp endDate,
            bool includePreviousContextPoint,
            bool includeNextContextPoint);

        /// <summary>
        /// Returns all raw data, including quality flags, for a set of logical device streams.
        /// </summary>
        /// <param name="dataRequest">Logical streams.</param>
        /// <returns>Raw data for supplied logical streams.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        TransportDataObject GetRawData(DsdDataRequest dataRequest);

        /// <summary>
        /// Gets the sample availability for the data source snapshot cache.
        /// </summary>
        /// <returns>Sample availability.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        DsdSampleAvailability GetSampleAvailability();

        /// <summary>
        /// Returns a list of topics and earliest and latest timestamps for each
        /// of the devices supplied as a device reference list.
        /// </summary>
        /// <param name="standardDeviceIds">Number array of device ids.</param>
        /// <returns>Sample Availability for the devices provided.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        DsdSampleAvailability GetSampleAvailabilityByDevice(long[] standardDeviceIds);

        /// <summary>
        /// Returns topic earliest and latest timestamps for a given device container included in the supplied
        /// sample availability bag.
        /// </summary>
        /// <param name="standardDeviceId">The device id.</param>
        /// <param name="standardTopicId">The topic id.</param>
        /// <returns>Single container object containing earliest and latest timestamps for the device and topic specified.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        DsdSampleAvailability GetSampleAvailabilityByDeviceAndTopic(long standardDeviceId, long standardTopicId);

        /// <summary>
        /// Gets the devices for a data source.
        /// </summary>
        /// <returns>Array of <see cref="DsdDevice"/>.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        DsdDevice[] GetDevices();

        /// <summary>
        /// Gets the topics for a data source.
        /// </summary>
        /// <returns>Array of <see cref="DsdTopic"/>.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        DsdTopic[] GetTopics();

        /// <summary>
        /// Causes the <see cref="IHistoricalDataSource"/> to re-initialize its DSD cache.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        void ReinitializeDsd();
    }
}
