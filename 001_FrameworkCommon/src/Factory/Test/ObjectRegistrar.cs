using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Framework.Common.Factory.Test
{
    /// <summary>
    /// Represents an object that facilitates registration and management of test objects.
    /// </summary>
    [ObjectFactoryClass]
    public class ObjectRegistrar
    {
        /// <summary>
        /// Gets an <see cref="Action{T}"/> that will be used to update the object factory
        /// with an instance of the <see cref="TestObjectResolver"/>.
        /// </summary>
        /// <value>The object factory update action.</value>
        private Action<ObjectResolver> ObjectFactoryUpdateAction
        {
            // The update action is injectable so a registrar can be tested without replacing the
            // global ObjectFactory.Resolver. The default constructor uses
            // UpdateObjectFactoryResolver.
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectRegistrar"/> class.
        /// </summary>
        public ObjectRegistrar()
            : this(UpdateObjectFactoryResolver)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectRegistrar"/> class.
        /// </summary>
        /// <param name="objectFactoryUpdateAction">An action that will be invoked to update the object factory with a test resolver instance.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="objectFactoryUpdateAction"/> is <c>null</c>.</exception>
        public ObjectRegistrar(Action<ObjectResolver> objectFactoryUpdateAction)
        {
            // Activate invokes this action without checking it, so null is rejected here.
            if (objectFactoryUpdateAction == null)
            {
                throw new ArgumentNullException("objectFactoryUpdateAction");
            }

            ObjectFactoryUpdateAction = objectFactoryUpdateAction;
        }

        /// <summary>
        /// Gets the test object resolver instance.
        /// </summary>
        /// <value>The test object resolver.</value>
        private TestObjectResolver Resolver
        {
            // This stays null until Activate runs. GetResolver dereferences it without activating,
            // so GetResolver needs a prior activation.
            get;
            set;
        }

        /// <summary>
        /// Activates the test object registrar.
        /// </summary>
        /// <remarks>
        /// This will create a test object resolver instance which will be used by the
        /// registrar, and update the object factory to use the test object resolver.
        /// If the test object registrar has already been activated, this method will do
        /// nothing.
        /// </remarks>
        public void Activate()
        {
            // Check if we have a resolver instance
            if (Resolver == null)
            {
                // Use a locking strategy to make this thread safe
                lock (ResolverLock)
                {
                    // Need to check again, since another thread may have already created it
                    if (Resolver == null)
                    {
                        // Create the test object resolver
                        Resolver = new TestObjectResolver();

                        // Replace the object factory's resolver with our resolver
                        ObjectFactoryUpdateAction.Invoke(Resolver);
                    }
                }
            }
        }

        /// <summary>
        /// Registers an object resolver against call types deemed as clients.
        /// </summary>
        /// <param name="clientResolver">The resolver to map as client scope.</param>
        /// <remarks>
        /// If the registrar has not already been activated, this method will call <see cref="Activate"/>.
        /// </remarks>
        public void RegisterResolver(
            ObjectResolver clientResolver)
        {
            // The argument is checked before Activate, so a null argument never causes the
            // factory's resolver to be replaced.
            if (clientResolver == null)
            {
                throw new ArgumentNullException("clientResolver");
            }

            // Activation must come before registration because Resolver is null until then.
            Activate();

            // This class is marked with ObjectFactoryClassAttribute, which IsClientType rejects.
            // Its own frames are therefore skipped, and the registration is keyed to the code that
            // called in.
            Type callingType = GetCallingType();
            Resolver.RegisterCallingType(callingType, clientResolver);
        }

        /// <summary>
        /// Gets the resolver for the current calling type scope.
        /// </summary>
        /// <returns>The <see cref="ObjectResolver"/> instance.</returns>
        public ObjectResolver GetResolver()
        {
            Type callingType = GetCallingType();
            // The calling type must be resolved here, and not by the caller, so the scope matches
            // the code that called the public member.
            return Resolver.RegisterCallingType(callingType);
        }

        /// <summary>
        /// Registers an object type against BaseType within the calling type's scope.
        /// </summary>
        /// <typeparam name="TFrom">Base type.</typeparam>
        /// <typeparam name="TTo">Type to map to.</typeparam>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public void RegisterType<TFrom, TTo>()
            where TTo : TFrom
        {
            // This registers in the calling type's scoped resolver rather than directly in the
            // shared test resolver.
            ActivateAndGetResolver().RegisterType<TFrom, TTo>();
        }

        /// <summary>
        /// Registers an instance with the Container using the type parameter for the registration key within the <see cref="TestObjectResolver" />
        /// against the calling type.
        /// </summary>
        /// <typeparam name="T">The type that will be used as the registration key.</typeparam>
        /// <param name="instance">The instance.</param>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public void RegisterInstance<T>(object instance)
        {
            ActivateAndGetResolver().RegisterInstance<T>(instance);
        }

        /// <summary>
        /// Cleans up the registration for the object resolver.
        /// </summary>
        public void Cleanup()
        {
            // Cleanup before any activation does nothing, so it can be called unconditionally in
            // teardown.
            if (Resolver != null)
            {
                Type callingType = GetCallingType();
                // This removes only the calling type's scope. Other client types keep their
                // registrations.
                Resolver.UnregisterCallingType(callingType);
            }
        }

        /// <summary>
        /// Activates the test object registrar, if needed, and
        /// returns a reference to the current resolver.
        /// </summary>
        /// <returns>The current resolver instance.</returns>
        /// <remarks>
        /// If the registrar has not already been activated, this method will call
        /// <see cref="Activate"/>. In all cases, it will return the current resolver
        /// instance.
        /// </remarks>
        private ObjectResolver ActivateAndGetResolver()
        {
            // Make sure we are active and use our resolver
            Activate();
            // This runs after Activate, so Resolver is set when GetResolver reads it.
            return GetResolver();
        }

        /// <summary>
        /// Updates the object factory to use the desired resolver.
        /// </summary>
        /// <param name="resolver">The resolver instance to use.</param>
        /// <remarks>
        /// This is the default test object registrar update action.
        /// </remarks>
        private static void UpdateObjectFactoryResolver(ObjectResolver resolver)
        {
            // Replace the underlying resolver used by the object factory with the test resolver
            ObjectFactory.Resolver = resolver;
        }

        /// <summary>
        /// Finds the type of the calling code.
        /// </summary>
        /// <returns>The calling type.</returns>
        /// <exception cref="TestObjectRegistrationException">The calling type could not be determined.</exception>
        private Type GetCallingType()
        {
            // Find the actual calling type
            Type type = TestObjectResolver.FindCallingType(IsClientType);

            // Null here means no frame belonged to a type without ObjectFactoryClassAttribute.
            if (type == null)
            {
                throw new TestObjectRegistrationException("Could not determine calling type.");
            }

            return type;
        }

        /// <summary>
        /// Determines if the given type is considered a client type.
        /// </summary>
        /// <param name="type">The type to test.</param>
        /// <returns>
        /// <c>true</c> if the type is considered a client type; otherwise, <c>false</c>.
        /// </returns>
        private bool IsClientType(Type type)
        {
            // Default behavior
            return (!type.IsDefined(typeof(ObjectFactoryClassAttribute), true));
        }

        /// <summary>
        /// Used to lock the active registrar instance.
        /// </summary>
        private static readonly object ResolverLock = new object();
    }
}
