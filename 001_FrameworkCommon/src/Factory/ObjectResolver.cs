using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Unity;

namespace Framework.Common.Factory
{
	/// <summary>
	/// Default implementation of the object resolver.
	/// </summary>
	[ObjectFactoryClass]
	public class ObjectResolver : IDisposable
	{
		/// <summary>
		/// Tracks whether the <see cref="ObjectResolver"/> has been disposed.
		/// </summary>
		private bool _disposed;

		/// <summary>
		/// The container used to store object requests.
		/// </summary>
		private IUnityContainer _container;

		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectResolver"/> class.
		/// </summary>
		public ObjectResolver()
		{
			// Create and configure the unity container
			_container = new UnityContainer();
		}

		/// <summary>
		/// Gets the container.
		/// </summary>
		/// <value>The Unity container.</value>
		internal virtual IUnityContainer Container
		{
			// This property is virtual, and every member except Dispose uses it rather than the
			// field. That lets TestObjectResolver supply a different container for each caller.
			get
			{
				// After Dispose this is null, so any later call through this property fails.
				return _container;
			}
		}

		/// <summary>
		/// Resolves a registered object instance that supports the given generic interface type.
		/// </summary>
		/// <typeparam name="TRequested">The requested type.</typeparam>
		/// <returns>The appropriate object instance.</returns>
		/// <exception cref="ResolutionFailedException">A resolution error occurred.</exception>
		public TRequested Resolve<TRequested>()
		{
			try
			{
				// Resolve the request
				return Container.Resolve<TRequested>();
			}
			catch (Unity.ResolutionFailedException error)
			{
				// Unity's exception is wrapped in this assembly's ResolutionFailedException, which
				// carries the requested type and keeps the original as the inner exception.
				throw CreateResolutionFailedException(typeof(TRequested), error);
			}
		}

		/// <summary>
		/// Resolves a registered object instance that supports the given type.
		/// </summary>
		/// <param name="desiredType">The requested type.</param>
		/// <returns>The appropriate object instance.</returns>
		/// <exception cref="ArgumentNullException">The <paramref name="desiredType"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentException">The <paramref name="desiredType"/> is not a valid type name.</exception>
		/// <exception cref="ResolutionFailedException">A resolution error occurred.</exception>
		public object Resolve(Type desiredType)
		{
			try
			{
				// Resolve the request
				return Container.Resolve(desiredType);
			}
			catch (Unity.ResolutionFailedException error)
			{
				// desiredType is passed on as given; only Unity's resolution failures are
				// converted.
				throw CreateResolutionFailedException(desiredType, error);
			}
		}

		/// <summary>
		/// Creates an instance of the factory resolution exception.
		/// </summary>
		/// <param name="target">The targeted type not resolved.</param>
		/// <param name="inner">The inner exception.</param>
		/// <returns>The created exception.</returns>
		[SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "FactoryTargetAssembly")]
		private static ResolutionFailedException CreateResolutionFailedException(Type target, Unity.ResolutionFailedException inner)
		{
			// Create a message for the exception
			const string Template = "{0} Has the FactoryTargetAssembly attribute been set on the target assembly?";
			// Unity's own message comes first, followed by the hint.
			string message = string.Format(Template, inner.Message);

			// Create an instance of the new exception
			return new ResolutionFailedException(target, message, inner);
		}

        /// <summary>
        /// Gets the mapped type for the given registered type.
        /// </summary>
        /// <param name="registeredType">The type that has been registered.</param>
        /// <returns>The mapped type.</returns>
        public Type GetResolvedType(Type registeredType)
        {
            // Return the matching type.
            return Container.Registrations
                .Where(registration => registration.RegisteredType.Equals(registeredType))
                .Select(registration => registration.MappedToType)
                .FirstOrDefault();
        }

		/// <summary>
		/// Resolves all registered object instances that support the given generic interface type.
		/// </summary>
		/// <typeparam name="TRequested">The requested type.</typeparam>
		/// <returns>
		/// A collection of object instances.
		/// </returns>
		/// <exception cref="ResolutionFailedException">A resolution error occurred.</exception>
		public IEnumerable<TRequested> ResolveMultiple<TRequested>()
		{
			try
			{
				// Unity's ResolveAll returns only named registrations. That is why
				// RegisterMultiType requires a name, and why a RegisterType registration is left
				// out here.
				return Container.ResolveAll<TRequested>();
			}
			catch (Unity.ResolutionFailedException error)
			{
				throw CreateResolutionFailedException(typeof(TRequested), error);
			}
		}

		/// <summary>
		/// Registers an object type against BaseType.
		/// </summary>
		/// <typeparam name="TFrom">Base type.</typeparam>
		/// <typeparam name="TTo">Type to map to.</typeparam>
		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
		public void RegisterType<TFrom, TTo>()
			where TTo : TFrom
		{
			// This is the unnamed registration; a second call for the same TFrom replaces the
			// first.
			Container.RegisterType<TFrom, TTo>();
		}

		/// <summary>
		/// Registers an object type against BaseType with a label.
		/// </summary>
		/// <typeparam name="TFrom">Base type.</typeparam>
		/// <typeparam name="TTo">Type to map to.</typeparam>
		/// <param name="name">Label used to access this type.</param>
		[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Multi",
			Justification = "Multi makes sense, and Multi cannot be added to the custom dictionary.")]
		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
		public void RegisterMultiType<TFrom, TTo>(string name)
			where TTo : TFrom
		{
			// An empty or whitespace name is rejected as null too. The unnamed registration
			// belongs to RegisterType, and it would not appear in ResolveMultiple.
			if (string.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentNullException("name");
			}

			Container.RegisterType<TFrom, TTo>(name);
		}

		/// <summary>
		/// Registers an instance with the Container using the type parameter for the registration key.
		/// </summary>
		/// <typeparam name="T">The type that will be used as the registration key.</typeparam>
		/// <param name="instance">The instance.</param>
		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
		public void RegisterInstance<T>(object instance)
		{
			if (instance == null)
			{
				throw new ArgumentNullException("instance");
			}

			// The parameter is typed object, so the type is checked here. A mismatch would
			// otherwise surface only when the instance is resolved.
			if (!(instance is T))
			{
				// Create a message for the resulting exception
				const string Template = "Instance must be assignable to type {0}.";
				string message = string.Format(Template, typeof(T).FullName);

				throw new ArgumentException(message, "instance");
			}

			// Unity keeps this one instance for every resolve of T, and disposes it with the
			// container if it is disposable.
			Container.RegisterInstance(typeof(T), instance);
		}

		/// <summary>
		/// Registers an instance with the Container using the named identifier.
		/// </summary>
		/// <typeparam name="T">The type that will be used as the registration key.</typeparam>
		/// <param name="instance">The instance.</param>
		/// <param name="name">The registration name.</param>
		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
		public void RegisterInstance<T>(object instance, string name)
		{
			if (instance == null)
			{
				throw new ArgumentNullException("instance");
			}

			// The instance is checked before the name, so a call with both invalid reports the
			// instance.
			if (string.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentNullException("name");
			}

			if (!(instance is T))
			{
				// Create a message for the resulting exception
				const string Template = "Instance must be assignable to type {0}.";
				string message = string.Format(Template, typeof(T).FullName);

				throw new ArgumentException(message, "instance");
			}

			Container.RegisterInstance(typeof(T), name, instance);
		}

        /// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// Clean-up
			Dispose(true);

			// Do not call finalizer
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> if managed resources should be disposed; <c>false</c> if unmanaged resources should be freed.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Guards against running the cleanup twice; repeated calls do nothing.
			if (!_disposed)
			{
				if (disposing)
				{
					if (_container != null)
					{
						// Disposing the container also disposes the singletons and instances it
						// holds.
						_container.Dispose();
					}
				}

				// Reset the container
				_container = null;

				// Do not call Dispose more than once
				_disposed = true;
			}
		}
	}
}
