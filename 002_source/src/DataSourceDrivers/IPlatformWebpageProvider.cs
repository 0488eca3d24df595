using System.ServiceModel;
using Framework.Interfaces.Faults;

namespace Framework.Interfaces.DataSourceDrivers
{
    /// <summary>
    /// Defines a service that retrieves web pages for either device containers or platform pages.
    /// </summary>
    [ServiceContract(Namespace = NamespaceInfo.NamespaceV1, Name = "PlatformWebpageProvider")]
    public interface IPlatformWebpageProvider : IDataSource
    {
        /// <summary>
        /// Returns a list of web page addresses for all the requested devices.
        /// </summary>
        /// <param name="deviceId">The device id</param>
        /// <returns>Resulting url.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        string[] GetDevicePageAddress(long[] deviceId);

        /// <summary>
        /// Returns the web address for a requested container web page.
        /// </summary>
        /// <param name="contextKey">Unique identifier specifying what web page the presentation station is requesting from the platform.</param>
        /// <returns>A web address pointing to the upstream device container page.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        string GetPlatformPageAddress(string contextKey);
    }
}
