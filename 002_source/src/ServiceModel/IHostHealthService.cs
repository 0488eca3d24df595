namespace Framework.Interfaces.ServiceModel
{
    using System.ServiceModel;

    using Framework.Interfaces.Faults;
    using Framework.Interfaces.Inventory;

    /// <summary>
    /// This is the WCF service interface for the Host Health Monitor Worker.
    /// </summary>
    [ServiceContract(Namespace = NamespaceInfo.NamespaceV1, Name = "HostHealthService")]
    public interface IHostHealthService
    {
        /// <summary>
        /// This is the WCF service method for getting the service health information, by managed windows service, back from the host health monitor.
        /// </summary>
        /// <returns>The service health data from the monitored windows services.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        ServiceHealth[] GetServiceHealth();

        /// <summary>
        /// This is the WCF service method for starting a manually started service.
        /// </summary>
        /// <param name="serviceId">The id of the service to start.</param>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void StartHostedService(int serviceId);

        /// <summary>
        /// This is the WCF service method for stopping a windows service.
        /// </summary>
        /// <param name="serviceId">The id of the service to halt when done processing its current tasks.</param>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void HaltHostedService(int serviceId);

        /// <summary>
        /// This is the WCF service method for getting a list of services and their data collection method from the database.
        /// </summary>
        /// <returns>The list of hosted services.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        HostedService[] GetServicesInSystem();

        /// <summary>
        /// This is the WCF service method for setting a list of hosted services in the database.
        /// </summary>
        /// <returns>Hosted Service entity set as it exists in the database.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        HostedService[] SetServicesInSystem();
    }
}
