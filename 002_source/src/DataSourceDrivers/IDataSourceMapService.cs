using System.Collections.Generic;
using System.ServiceModel;
using Framework.Interfaces.Faults;

namespace Framework.Interfaces.DataSourceDrivers
{
	/// <summary>
	/// Defines a service that maps information between UTS and a 3rd-party data source.
	/// </summary>
    [ServiceContract(Namespace = NamespaceInfo.NamespaceV1, Name = "DataSourceMapService")]
    public interface IDataSourceMapService : IDataSource
    {
		/// <summary>
		/// Gets the collection of mapped topics for the specified data source topic keys.
		/// </summary>
		/// <param name="dataSourceTopicRepresentationList">The collection of data source topic keys.</param>
		/// <returns>Array of mapped topics.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        IEnumerable<DsdTopic> GetMappedTopics(IEnumerable<string> dataSourceTopicRepresentationList);

		/// <summary>
		/// Gets the collection of mapped devices for the specified data source device keys.
		/// </summary>
		/// <param name="dataSourceDeviceRepresentationList">The collection of data source device keys.</param>
		/// <returns>Array of mapped <see cref="DsdDevice"/> objects.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        IEnumerable<DsdDevice> GetMappedDevices(IEnumerable<string> dataSourceDeviceRepresentationList);

		/// <summary>
		/// Gets the collection of mapped topics for the specified data source topic ids.
		/// </summary>
		/// <param name="topicIdList">The collection of data source topic ids.</param>
		/// <returns>Array of mapped topics.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        IEnumerable<DsdTopic> GetMappedTopicsFromStandardIds(IEnumerable<long> topicIdList);

        /// <summary>
        /// Gets the collection of mapped devices for the specified data source device ids.
        /// </summary>
        /// <param name="deviceIdList">The collection of data source device id's.</param>
        /// <returns>Array of <see cref="DsdDevice"/>.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        IEnumerable<DsdDevice> GetMappedDevicesFromStandardIds(IEnumerable<long> deviceIdList);
    }
}
