/*
 * Answers lookups against the service inventory stored in the AppDomain "ServiceRegistry" slot.
 * When no inventory has been loaded, it returns null or an empty array instead of failing.
 */
using System;
using System.Linq;
using Framework.Common.Factory;
using Framework.Interfaces.Inventory;

namespace Framework.Common.ClientServices
{
    [FactoryProductionTarget(typeof(IServiceLocator))]
    public class ServiceLocator : IServiceLocator
    {
        public HostedService Find(Type serviceType)
        {
            return GetServicesInSystem().FirstOrDefault(s => MatchTypeWithAssemblyQualifiedName(serviceType, s.ServiceContractAssemblyQualifiedName));
        }

        public HostedService[] FindAll(Type serviceType)
        {
            return GetServicesInSystem().Where(s => MatchTypeWithAssemblyQualifiedName(serviceType, s.ServiceContractAssemblyQualifiedName)).ToArray();
        }

        public HostedService[] FindAll(ApplicationModule applicationModule)
        {
            return GetServicesInSystem().Where(s => s.ApplicationModule == applicationModule).ToArray();
        }

        public static HostedService[] GetServicesInSystem()
        {
            var data = AppDomain.CurrentDomain.GetData("ServiceRegistry") as HostedService[];
            return (data ?? new HostedService[0]);
        }

        private static bool MatchTypeWithAssemblyQualifiedName(Type type, string assemblyQualifiedName)
        {
            // Case-insensitive prefix match: the type's full assembly-qualified name must start
            // with the stored contract name. An entry holding only "Namespace.IFoo, Assembly"
            // therefore still matches whatever version or public key token follows, and an empty
            // stored name matches every type.
            return (type.AssemblyQualifiedName ?? string.Empty).StartsWith(assemblyQualifiedName, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
