using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace Framework.Common.Factory
{
    /// <summary>
    /// Resolves the implementation of a type: the class marked for it with a <see cref="FactoryTargetAttribute"/>
    /// of the category that the setting FactoryTargetCategory names (Production unless it says otherwise),
    /// or the one that the "unity" section of the program's configuration file registers.
    /// </summary>
    [ObjectFactoryClass]
    public static class ObjectFactory
    {
        private static readonly object ResolverLock = new object();

        private static ObjectResolver _resolver;

        /// <summary>
        /// Gets or sets the resolver; set to <c>null</c>, the marked classes are registered again on the next use.
        /// </summary>
        public static ObjectResolver Resolver
        {
            get
            {
                lock (ResolverLock)
                {
                    // The lock ensures concurrent first calls build only one resolver. Building
                    // one loads and scans every assembly in the program folder, so the first use
                    // is slow.
                    return _resolver ?? (_resolver = CreateResolver());
                }
            }

            set
            {
                lock (ResolverLock)
                {
                    // Setting a new value does not dispose the previous resolver; the caller keeps
                    // ownership of it.
                    _resolver = value;
                }
            }
        }

        /// <summary>
        /// Resolves the implementation of <typeparamref name="T"/>.
        /// </summary>
        /// <exception cref="ResolutionFailedException">No implementation could be resolved.</exception>
        public static T Resolve<T>()
        {
            return Resolver.Resolve<T>();
        }

        /// <summary>
        /// Gets the class registered for the given type, or <c>null</c>.
        /// </summary>
        public static Type GetResolvedType(Type registeredType)
        {
            return Resolver.GetResolvedType(registeredType);
        }

        private static ObjectResolver CreateResolver()
        {
            var resolver = new ObjectResolver();
            // A missing setting means Production.
            string category = ConfigurationManager.AppSettings["FactoryTargetCategory"] ?? FactoryTargetCategory.Production;
            // Abstract classes and interfaces are skipped because the container cannot build them.
            foreach (Type type in LoadAssemblies().SelectMany(GetTypes).Where(t => t.IsClass && !t.IsAbstract))
            {
                foreach (FactoryTargetAttribute target in type.GetCustomAttributes(typeof(FactoryTargetAttribute), false))
                {
                    if (string.Equals(target.Category, category, StringComparison.OrdinalIgnoreCase))
                    {
                        // An empty InjectionConstructor makes Unity use the parameterless
                        // constructor. Without it, Unity chooses the constructor by its own rules.
                        var members = target.UseDefaultConstructor ? new InjectionMember[] { new InjectionConstructor() } : new InjectionMember[0];
                        // If two classes claim the same target type, the later registration
                        // replaces the earlier one, so the result depends on the scan order.
                        resolver.Container.RegisterType(target.TargetType, type, CreateLifetime(target.Lifetime), members);
                    }
                }
            }

            // This runs after the attribute scan, so the configuration file's registrations
            // override those of the attributes.
            if (ConfigurationManager.GetSection(UnityConfigurationFileLoader.ConfigurationSectionName) != null)
            {
                new UnityConfigurationFileLoader(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Configure(resolver.Container);
            }

            return resolver;
        }

        /// <summary>
        /// Any value other than Singleton or Thread gives a new instance on every resolve.
        /// </summary>
        private static ITypeLifetimeManager CreateLifetime(FactoryTargetLifetime lifetime)
        {
            switch (lifetime)
            {
                case FactoryTargetLifetime.Singleton:
                    return new ContainerControlledLifetimeManager();
                case FactoryTargetLifetime.Thread:
                    return new PerThreadLifetimeManager();
                default:
                    return new TransientLifetimeManager();
            }
        }

        /// <summary>
        /// The assemblies that can hold factory targets: those of the program's folder and those loaded, that use this one.
        /// </summary>
        private static IEnumerable<Assembly> LoadAssemblies()
        {
            // The private probing path is used when the domain has one.
            string folder = AppDomain.CurrentDomain.RelativeSearchPath ?? AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(folder, "*.dll").Concat(Directory.GetFiles(folder, "*.exe")))
            {
                try
                {
                    // Loading makes the folder's assemblies visible to GetAssemblies below; files
                    // that cannot be loaded are skipped.
                    Assembly.Load(AssemblyName.GetAssemblyName(file));
                }
                catch (Exception error) when (error is BadImageFormatException || error is FileLoadException || error is FileNotFoundException)
                {
                    // Not a .NET assembly, or one that cannot be loaded here
                }
            }

            Assembly self = typeof(ObjectFactory).Assembly;
            // Only this assembly and those that reference it by simple name can carry the
            // attribute, which limits the scan. Because the match is by name, a version difference
            // does not exclude an assembly.
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => a == self ||
                a.GetReferencedAssemblies().Any(r => r.Name == self.GetName().Name));
        }

        private static IEnumerable<Type> GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException error)
            {
                // When an assembly loads only partly, the types that loaded are still scanned; the
                // entries for the rest are null and are dropped.
                return error.Types.Where(t => t != null);
            }
        }
    }
}
