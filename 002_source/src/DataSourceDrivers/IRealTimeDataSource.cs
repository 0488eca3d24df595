using System.ServiceModel;
using Framework.Interfaces.CommonDataStructures;
using Framework.Interfaces.Faults;

namespace Framework.Interfaces.DataSourceDrivers
{
    /// <summary>
    /// Models the functionality of a real time data source.
    /// </summary>
    [ServiceContract(Namespace = NamespaceInfo.NamespaceV1, Name = "RealTimeDataSource")]
    public interface IRealTimeDataSource : IDataSource
    {
        /// <summary>
        /// Returns the most recent data for a given topic, including quality flags for a set devices
        /// and set of topics (stream of device and topic).
        /// </summary>
        /// <param name="dataRequest">The stream of devices with each device having an associated list of topics. Device and topic are generally represented by UTS Ids.</param>
        /// <returns>Most recent data for a given topic for a given device.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        RealTimeData GetRealTimeData(RealTimeDataRequest dataRequest);

        /// <summary>
        /// Gets an array of real-time devices supported by the driver.
        /// </summary>
        /// <returns>An array of real-time devices supported by this source.</returns>
        /// <remarks>Used to return a true indicating that a logical device is capable of requesting
        /// real-time values from this data source.</remarks>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        DsdDevice[] GetRealTimeDevices();

        /// <summary>
        /// Gets the real-time topics for logical device.
        /// </summary>
        /// <param name="logicalDeviceId">The logical device id.</param>
        /// <returns>Array of <see cref="DsdTopic"/></returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        DsdTopic[] GetRealTimeTopicsForLogicalDevice(int logicalDeviceId);
    }
}
