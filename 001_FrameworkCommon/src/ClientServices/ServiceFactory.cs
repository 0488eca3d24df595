/*
 * Resolves an implementation for a requested service interface. It first asks the IServiceLocator
 * for a hosted endpoint and builds a communication proxy for it, and otherwise falls back to an
 * in-process implementation from ObjectFactory. Each resolved instance is registered with the base
 * class, so disposing the factory closes or disposes it.
 */
using Framework.Common.Factory;
using Framework.Interfaces.Inventory;

namespace Framework.Common.ClientServices
{
    public class ServiceFactory : ServiceFactoryBase
    {
        public ServiceFactory()
        {
        }

        public ServiceFactory(string location)
            : base(location)
        {
        }

        public TService ResolveService<TService>() where TService : class
        {
            // A null from FindHostedService means no inventory entry matches TService, and that
            // null is what triggers the in-process fallback.
            var serviceImplementation = FindHostedService<TService>() ?? LoadInProcess<TService>();
            AddInterfaceImplementation(serviceImplementation);
            return serviceImplementation;
        }

        private TService FindHostedService<TService>() where TService : class
        {
            try
            {
                TService result = null;
                var serviceLocator = ObjectFactory.Resolve<IServiceLocator>();
                var serviceReference = serviceLocator.Find(typeof (TService));
                if (serviceReference != null) result = CreateServiceProxy<TService>(serviceReference);
                return result;
            }
            catch (ConfigurationFailedException e)
            {
                throw new ConfigurationFailedException("Could not load the specified type. Make sure the endpoint is specified in the app.config/web.config file, and that you have loaded the service inventory.", e);
            }
        }

        private static TService LoadInProcess<TService>() where TService : class
        {
            try
            {
                return ObjectFactory.Resolve<TService>();
            }
            catch (ResolutionFailedException ex)
            {
                // Rethrows with the same target and with the original exception as inner, adding
                // only a hint to the message.
                var message = string.Format("{0} Has the service inventory been loaded?", ex.Message);
                throw new ResolutionFailedException(ex.Target, message, ex);
            }
        }
    }
}
