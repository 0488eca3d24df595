using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Framework.Common.Collections;
using Framework.Common.Diagnostic;
using Unity;

namespace Framework.Common.Factory.Test
{
	/// <summary>
	/// Represents an object resolver indended for testing purposes.
	/// </summary>
	[ObjectFactoryClass]
	public sealed class TestObjectResolver : ObjectResolver
	{
		/// <summary>
		/// Tracks whether the <see cref="ObjectResolver"/> has been disposed.
		/// </summary>
		private bool _disposed;

		/// <summary>
		/// Gets or sets the type resolvers.
		/// </summary>
		/// <value>The type resolvers.</value>
		private ThreadSafeDictionary<Type, ObjectResolver> CallingTypeResolvers
		{
			// Set only in the constructor.
			get;
			set;
		}

		/// <summary>
		/// Gets the container from the calling type resolver.
		/// </summary>
		internal override IUnityContainer Container
		{
			// Every resolve or registration goes to the resolver of the nearest registered caller
			// on the stack. If no registered type is on the stack, TestObjectRegistrationException
			// is thrown, so this lookup runs on each use.
			get
			{
				// Override to supply the resolver from the calling type.
				return FindCallingTypeResolver().Container;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TestObjectResolver"/> class.
		/// </summary>
		public TestObjectResolver()
		{
			// dictionary of callers and object resolvers
			CallingTypeResolvers = new ThreadSafeDictionary<Type, ObjectResolver>();
		}

		/// <summary>
		/// Registers a calling type against the current stack.
		/// </summary>
		/// <param name="callingType">The calling type.</param>
		/// <returns>The <see cref="ObjectResolver"/> that corresponds to it.</returns>
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
		public ObjectResolver RegisterCallingType(
			Type callingType)
		{
			// Check if we have a valid calling type
			if (callingType == null)
			{
				throw new ArgumentNullException("callingType");
			}

			// Get the resolver per the calling type
			ObjectResolver testResolver;
			// Registering a type again returns the resolver it already has, so repeated setup
			// calls do not replace it.
			if (!CallingTypeResolvers.TryGetValue(callingType, out testResolver))
			{
				WriteMessage("Registering new resolver for {0}", callingType.FullName);

				// The caller has not been registered, so register it now
				testResolver = new ObjectResolver();
				// This resolver is owned here and disposed by UnregisterCallingType.
				CallingTypeResolvers.Add(callingType, testResolver);
			}

			// Return the resulting container
			return testResolver;
		}

		/// <summary>
		/// Registers a calling type against the current stack.
		/// </summary>
		/// <param name="callingType">Type of the calling.</param>
		/// <param name="resolver">The resolver.</param>
		/// <exception cref="ArgumentNullException">
		/// callingType
		/// or
		/// resolver
		/// </exception>
		public void RegisterCallingType(Type callingType, ObjectResolver resolver)
		{
			if (callingType == null)
			{
				throw new ArgumentNullException("callingType");
			}

			// The resolver passed in becomes owned here: unregistering the type disposes it.
			if (resolver == null)
			{
				throw new ArgumentNullException("resolver");
			}

			// Check if the calling type has already been registered
			if (CallingTypeResolvers.ContainsKey(callingType))
			{
				// A duplicate is rejected, not replaced, unlike the single-argument overload,
				// which returns the existing resolver.
				var existingResolver = CallingTypeResolvers[callingType];
				throw new TestObjectRegistrationException(string.Format(
					"A resolver of type {0} is already registered for caller {1}; could not register resolver {2}.",
					existingResolver.GetType().FullName,
					callingType.FullName,
					resolver.GetType().FullName));
			}

			// Register the caller
			CallingTypeResolvers.Add(callingType, resolver);
		}

		/// <summary>
		/// Unregisters a calling type from the current stack.
		/// </summary>
		/// <param name="callingType">The calling type.</param>
		public void UnregisterCallingType(Type callingType)
		{
			// Check if we have a valid calling type
			if (callingType == null)
			{
				throw new ArgumentNullException("callingType");
			}

			// Check if we are tracking the specific caller type
			ObjectResolver result;
			if (CallingTypeResolvers.TryGetValue(callingType, out result))
			{
				// Need to first remove it from the dictionary
				CallingTypeResolvers.Remove(callingType);
                // It is removed from the dictionary before being disposed, so no lookup can return
                // a disposed resolver.
                result.Dispose();

                WriteMessage("Removed resolver registration for {0}", callingType.FullName);
			}
			else
			{
				// An unknown caller is only traced, so unregistering is safe to repeat.
				WriteMessage("Attempt to remove registration for unknown caller {0}", callingType.FullName);
			}
		}

		/// <summary>
		/// Gets the count of resolvers being tracked.
		/// </summary>
		/// <value>The count.</value>
		public int Count
		{
			get
			{
				return CallingTypeResolvers.Count;
			}
		}

		/// <summary>
		/// Writes a format message to the trace system.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <param name="arg">The argument.</param>
		private static void WriteMessage(string format, params object[] arg)
		{
			// The trace category lets these messages be filtered as a group.
			Trace.WriteLine(string.Format(format, arg), "TestObjectResolver");
		}

		/// <summary>
		/// Finds the calling type resolver.
		/// </summary>
		/// <returns>The calling type.</returns>
		private ObjectResolver FindCallingTypeResolver()
		{
			// Get the calling type from the stack
			Type type = FindCallingType(CallingTypeFilter);

			// Check type to make sure it is scoped
			if (type == null)
			{
				// The exception lists the registered callers, since a missing one is the usual
				// cause.
				string availableTypeNames = GetAvailableCallingTypeList();
				throw new TestObjectRegistrationException("Could not locate a suitable calling type in the call chain. Available Types: " + availableTypeNames + ".");
			}

			// If we cannot find it, throw an exception
			if (!CallingTypeResolvers.ContainsKey(type))
			{
				// The filter already requires registration, so this fires only if the type is
				// unregistered between the stack walk and this check.
				throw new TestObjectRegistrationException("No resolvers registered for calling type " + type.FullName + ".");
			}

			// Get the tracked container
			ObjectResolver foundResolver = CallingTypeResolvers[type];
			// Traced on every container access, which means on every resolve.
			WriteMessage("Found resolver {0} for caller {1}.", foundResolver.GetType().Name, type.Name);

			// Return the container
			return foundResolver;
		}

		/// <summary>
		/// Gets the available calling type list as a comma delimited string value.
		/// </summary>
		/// <returns>The descriptor.</returns>
		private string GetAvailableCallingTypeList()
		{
			// Get the list of type names
			IEnumerable<string> availableTypeNames = GetAvailableCallingTypeNames();

			// Commit as a comma delimited list
			return string.Join(",", availableTypeNames.ToArray());
		}

		/// <summary>
		/// Gets the available calling type names.
		/// </summary>
		/// <returns>The names of the calling types.</returns>
		private IEnumerable<string> GetAvailableCallingTypeNames()
		{
			// Get the collection of names
			return CallingTypeResolvers.Keys.Select(typeKey => typeKey.Name);
		}

		/// <summary>
		/// Calling type filter which determines whether or not a type can be used
		/// as the calling type.
		/// </summary>
		/// <param name="candidateType">The candidate type.</param>
		/// <returns><c>true</c> if type qualifies as calling type; otherwise <c>false</c>.</returns>
		private bool CallingTypeFilter(Type candidateType)
		{
			// Check to make sure the type is not null and already registered
			return (candidateType != null) && (CallingTypeResolvers.ContainsKey(candidateType));
		}

		/// <summary>
		/// Finds the calling type using the provided selector.
		/// </summary>
		/// <param name="typeFilter">The type filter.</param>
		/// <returns>The found type.</returns>
		public static Type FindCallingType(Func<Type, bool> typeFilter)
		{
			// The stack is walked from the innermost frame outward, so the nearest accepted type
			// wins. A method of a nested type reports that nested type, not its outer class, and
			// is only accepted if the nested type is registered.
			if (typeFilter == null)
			{
				throw new ArgumentNullException("typeFilter");
			}

			// Using current stack
			using (StackTraceEnumerator callingMethodEnumerator = new StackTraceEnumerator(new StackTrace()))
			{
				// Check to see if we have the correct caller
				while (callingMethodEnumerator.MoveNext())
				{
					// Get the caller as a type
					Type callerType = callingMethodEnumerator.Current.GetMethod().ReflectedType;

					// Check with caller
					if (typeFilter(callerType))
					{
						// Provide container
						return callerType;
					}
				}
			}

			// No suitable caller found
			return null;
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> if managed resources should be disposed; <c>false</c> if unmanaged resources should be freed.</param>
		protected override void Dispose(bool disposing)
		{
			// The base class tracks its own disposal privately, so this class needs its own flag.
			if (!_disposed)
			{
				if (disposing)
				{
					// Cleanup
					UnregisterAll();
                    // UnregisterAll has already disposed every resolver, so only the dictionary is
                    // left.
                    CallingTypeResolvers.Dispose();
				}

				// Base Dispose then disposes this instance's own container, which is never used
				// because Container is overridden.
				_disposed = true;
			}

			// Must call the base class implementation
			base.Dispose(disposing);
		}

        /// <summary>
        /// Unregisters all the calling types.
        /// </summary>
        public void UnregisterAll()
	    {
            // Local copy prevents modification to list during iteration
	        List<Type> callingTypes = new List<Type>(CallingTypeResolvers.Keys);

            // Loop through all calling types and remove them
	        foreach (Type callingType in callingTypes)
	        {
                // Iterates a copy of the keys, because UnregisterCallingType removes entries from
                // the dictionary.
                UnregisterCallingType(callingType);
	        }
	    }
	}
}
