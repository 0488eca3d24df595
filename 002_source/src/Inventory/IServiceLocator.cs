using System;

namespace Framework.Interfaces.Inventory
{
    /// <summary>
    /// Interface to retrieve the service information of services that are registered. 
    /// </summary>
    /// <remarks>
    /// This does not make a call to the service inventory server, but queries the service registry
    /// that has been loaded from the message inspectors 
    /// <see>ServiceRegistry</see>
    /// </remarks>
    public interface IServiceLocator
    {
        /// <summary>
        /// Find a service of a specified type
        /// </summary>
        /// <param name="serviceType">The type of service to find</param>
        /// <returns>The service information for the service type, if the service type is registered</returns>
        HostedService Find(Type serviceType);

        /// <summary>
        /// Find all services of a specified type
        /// </summary>
        /// <param name="serviceType">The type of service to find</param>
        /// <returns>All service information for the service type</returns>
        HostedService[] FindAll(Type serviceType);

        /// <summary>
        /// Find all services for an application
        /// </summary>
        /// <param name="applicationModule">The application to find all services for</param>
        /// <returns>All service information for an application</returns>
        HostedService[] FindAll(ApplicationModule applicationModule);
    }
}
