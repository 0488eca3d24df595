using System.ServiceModel;
using Framework.Interfaces.Faults;

namespace Framework.Interfaces.Inventory
{
    /// <summary>
    /// WCF service contract for interacting with the service inventory service
    /// </summary>
    [ServiceContract(Namespace = NamespaceInfo.NamespaceV1, Name = "ServiceInventory")]
    public interface IServiceInventory
    {
        /// <summary>
        /// Register a host with the service inventory
        /// </summary>
        /// <param name="hostName">Name for the host</param>
        /// <param name="serverName">Host machine name</param>
        /// <param name="roles">The list of roles this host will perform</param>
        /// <returns>The integer identifier of the registered host</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        int RegisterHost(string hostName, string serverName, string[] roles);

        /// <summary>
        /// Get the list of all services in the system
        /// </summary>
        /// <returns>The list of all services in the system</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        HostedService[] GetServicesInSystem();
    }
}
