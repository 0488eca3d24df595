using System;
using System.Diagnostics.CodeAnalysis;

namespace Framework.Common.Factory.Test
{
    /// <summary>
    /// Represents an object registrar that automatically activates against the default <see cref="ObjectRegistrar"/>.
    /// </summary>
    [ObjectFactoryClass]
    public static class TestObjectRegistrar
    {
        /// <summary>
        /// The current registrar instance.
        /// </summary>
        private static ObjectRegistrar _registrar;

        /// <summary>
        /// Gets the registrar for the current instance.
        /// </summary>
        /// <value>The <see cref="ObjectRegistrar"/> instance.</value>
        /// <remarks>
        /// If the instance has not yet been created, this method will create
        /// one and set it as the current instance.
        /// </remarks>
        private static ObjectRegistrar Registrar
        {
            // The registrar is created on first use by any member below, and at most once across
            // threads.
            get
            {
                // Check if we need to create the registrar
                if (_registrar == null)
                {
                    // Make sure we create only once since we are using static
                    lock (RegistrarLock)
                    {
                        // Check again in case another thread already created it
                        if (_registrar == null)
                        {
                            // Creating the registrar does not replace ObjectFactory.Resolver. That
                            // happens only when a Register method activates it.
                            _registrar = new ObjectRegistrar();
                        }
                    }
                }

                // Return the instance (created or existing)
                return _registrar;
            }
        }

        /// <summary>
        /// Registers an object type against BaseType.
        /// </summary>
        /// <typeparam name="TFrom">Base type.</typeparam>
        /// <typeparam name="TTo">Type to map to.</typeparam>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public static void RegisterType<TFrom, TTo>()
            where TTo : TFrom
        {
            // This class also carries ObjectFactoryClassAttribute, so its frames are skipped too
            // and registrations are scoped to the test code that called in.
            Registrar.RegisterType<TFrom, TTo>();
        }

        /// <summary>
        /// Registers an instance within the <see cref="TestObjectResolver"/> against the calling type.
        /// </summary>
        /// <typeparam name="T">The type to register the instance against.</typeparam>
        /// <param name="instance">The instance to register.</param>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public static void RegisterInstance<T>(object instance)
        {
            Registrar.RegisterInstance<T>(instance);
        }

        /// <summary>
        /// Registers an object resolver against call types deemed as clients.
        /// </summary>
        /// <param name="clientResolver">The resolver to map as client scope.</param>
        public static void RegisterResolver(ObjectResolver clientResolver)
        {
            // ObjectRegistrar checks the resolver for null before activating, so a null argument
            // leaves the object factory untouched.
            Registrar.RegisterResolver(clientResolver);
        }

        /// <summary>
        /// Cleans up the registration for the object resolver.
        /// </summary>
        public static void Cleanup()
        {
            // On a fresh process this creates a registrar but, with nothing activated, removes
            // nothing.
            Registrar.Cleanup();
        }

        /// <summary>
        /// Used to define the singleton pattern when a new registrar is instantiated.
        /// </summary>
        private static readonly object RegistrarLock = new object();
    }
}
