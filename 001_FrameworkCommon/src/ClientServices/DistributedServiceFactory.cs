using System.Collections.Generic;
using System.Linq;
using Framework.Common.Factory;
using Framework.Interfaces.Inventory;

namespace Framework.Common.ClientServices
{
    /// <summary>
    /// Factory for creating distributed proxy services based on distributed service metadata.
    /// </summary>
    public class DistributedServiceFactory : ServiceFactoryBase
    {
        #region ctor

        /// <summary>
        /// Constructs a new instance of the DistributedServiceFactory class.
        /// </summary>
        public DistributedServiceFactory() { }

        /// <summary>
        /// Constructs a new instance of the DistributedServiceFactory class.
        /// </summary>
        /// <param name="location">
        /// The implementation type's Salt Location.
        /// </param>
        public DistributedServiceFactory(string location) : base(location) { }

        #endregion ctor

        /// <summary>
        /// Resolves all hosted service instances for the specified type.
        /// </summary>
        /// <typeparam name="TService">
        /// The type of services to resolve.
        /// </typeparam>
        /// <returns>
        /// All the service instances for the specified type.
        /// </returns>
        public IEnumerable<TService> ResolveServices<TService>()
            where TService : class
        {
            // AsEnumerable on a List returns the same list reference, so
            // AddInterfaceImplementation receives the list built here. Hosted proxies come first
            // in the result.
            var result = FindHostedServices<TService>();
            AddInterfaceImplementation(result); // just in case the DI container also contains implementations of the interface
            return result;
        }

        private IEnumerable<TService> FindHostedServices<TService>()
            where TService : class
        {
            List<TService> list = new List<TService>();
            var services = ObjectFactory.Resolve<IServiceLocator>().FindAll(typeof(TService));
            // A null result from FindAll leaves the list empty, so callers get an empty sequence
            // and never null.
            if (services != null)
            {
                list = new List<TService>();
                foreach (var service in services)
                {
                    // One proxy is created per located service. An exception from
                    // CreateServiceProxy ends the whole resolution, and no partial list is
                    // returned.
                    var proxy = CreateServiceProxy<TService>(service);
                    list.Add(proxy);
                }
            }

            return list.AsEnumerable();
        }    
    }
}
