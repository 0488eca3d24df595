using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Framework.Common.Configuration;
using Unity;
using Microsoft.Practices.Unity.Configuration;

namespace Framework.Common.Factory
{
	/// <summary>
	/// Represents an object that can load unity configuration files.
	/// </summary>
	public class UnityConfigurationFileLoader
	{
		/// <summary>
		/// Gets the path of the unity configuration file.
		/// </summary>
		/// <value>The configuration file.</value>
		public string ConfigurationFile
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UnityConfigurationFileLoader"/> class.
		/// </summary>
		/// <param name="configurationFile">The configuration file.</param>
		/// <exception cref="ArgumentException">The <paramref name="configurationFile"/> is <c>null</c>.</exception>
		public UnityConfigurationFileLoader(string configurationFile)
		{
			// Empty strings are rejected along with null, and both raise ArgumentException rather
			// than ArgumentNullException.
			if (string.IsNullOrEmpty(configurationFile))
			{
				throw new ArgumentException("Configuration file must be provided.", "configurationFile");
			}

			ConfigurationFile = configurationFile;
		}

		/// <summary>
		/// Constant representing the name of the configuration section to load.
		/// </summary>
		internal const string ConfigurationSectionName = "unity";

		/// <summary>
		/// Registers unity configuration to the specified unity container.
		/// </summary>
		/// <param name="container">The container.</param>
		/// <exception cref="ArgumentNullException">The <paramref name="container"/> is <c>null</c>.</exception>
		/// <exception cref="ConfigurationFailedException">An error occurred during configuration.</exception>
		public void Configure(IUnityContainer container)
		{
			if (container == null)
			{
				throw new ArgumentNullException("container");
			}

			// Apart from a null container, which is checked above, callers only ever get
			// ConfigurationFailedException from this method. That exception passes through
			// unchanged, and anything else is wrapped in it.
			try
			{
				// Get the unity section from the desired configuration file
				UnityConfigurationSection section = GetConfigurationSection();

				// An exception will be thrown if the section is not found
				if (section == null)
				{
					// GetConfigurationSection is virtual, so an override may return null. This
					// exception is caught below and wrapped like any other failure.
					throw new InvalidOperationException("Configuration section should not be null.");
				}

				// Configure the container
				ConfigureContainer(container, section);
			}
			catch (ConfigurationFailedException)
			{
				// Allow re-throw
				throw;
			}
			catch (Exception error)
			{
				// Indicate configuration failure
				throw new ConfigurationFailedException("Failed to configure the object factory.", error);
			}
		}

		/// <summary>
		/// Gets the configuration section.
		/// </summary>
		/// <returns>The loaded configuration section.</returns>
		/// <exception cref="ConfigurationFailedException">Configuration could not be loaded.</exception>
		protected virtual UnityConfigurationSection GetConfigurationSection()
		{
			// Only these two loader exceptions are translated here. The
			// ConfigurationFailedException thrown inside the try is not caught by either handler
			// and leaves as it is.
			try
			{
				// Get the section with the desired name, using the provided configuration file path
				UnityConfigurationSection section = AssemblyConfiguration.LoadNamedSection<UnityConfigurationSection>(
					ConfigurationFile,
					ConfigurationSectionName);

				// Make sure the section was obtained
				if ((section == null) || (!section.ElementInformation.IsPresent))
				{
					// The section counts as missing in two cases: when none is returned, and when
					// ElementInformation.IsPresent is false because the element does not appear in
					// the file. The message uses the path as GetAssemblyLocatedPath resolves it,
					// not the raw setting.
					string identifier = AssemblyConfiguration.GetAssemblyLocatedPath(ConfigurationFile);
					throw new ConfigurationFailedException("Could not obtain a suitable configuration section from " + identifier + ".");
				}

				// Return the loaded instance
				return section;
			}
			catch (ConfigurationErrorsException error)
			{
				// Issue with document format
				throw new ConfigurationFailedException("The format of the configuration file is invalid: " + error.Message, error);
			}
			catch (InvalidCastException error)
			{
				// Issue with incorrect configuration section name
				throw new ConfigurationFailedException("The configuration file has a missing or incorrect config section. ", error);
			}
		}

		/// <summary>
		/// Configures the factory.
		/// </summary>
		/// <param name="container">The container.</param>
		/// <param name="section">The configuration section.</param>
		/// <exception cref="ArgumentNullException">Either the <paramref name="container"/> or <paramref name="section"/> is <c>null</c>.</exception>
		/// <exception cref="ConfigurationFailedException">Configuration of the container did not succeed.</exception>
		protected static void ConfigureContainer(IUnityContainer container, UnityConfigurationSection section)
		{
			// Only the exception types handled below are translated. Any other type escapes to
			// Configure, which wraps it.
			try
			{
				// Make sure the container is not null
				if (container == null)
				{
					throw new ArgumentNullException("container");
				}

				// Make sure the configuration section is not null
				if (section == null)
				{
					throw new ArgumentNullException("section");
				}
				
				// Apply the configuration to the container
				section.Configure(container);
			}
			catch (InvalidOperationException error)
			{
				// Issue with configuring a type
				// this can happen due to lack of a default
				// constructor on a newly added interception
				// member object
				throw new ConfigurationFailedException(error.Message, error);
			}
			catch (TargetInvocationException error)
			{
				// This can happen if a static constructor in the type
				// being configured causes an exception during the call
				// to the default constructor deefined for it
				throw new ConfigurationFailedException("A class initializer for a type defined in the configuration file threw an exception.", error);
			}
			catch (System.IO.FileLoadException error)
			{
				// This can happen if an extension dependency cannot be loaded or
				// an extension type cannot be found within the loaded assembly
				throw new ConfigurationFailedException("An assembly defined in the configuration file (or one of its dependencies) may be missing or a type cannot be found in the assembly.", error);
			}
			catch (BadImageFormatException error)
			{
				// This can happen if the target extension is not an assembly
				// (could be a COM or otherwise non-.NET target)
				throw new ConfigurationFailedException("An assembly defined in the configuration file is not a .NET assembly.", error);
			}
			catch (ArgumentException error)
			{
				// This can happen if the configuration contains a type that
				// has an illegal generic specification (the right number of
				// parameters, et cetera)
				throw new ConfigurationFailedException("A type defined in the configuration file has an invalid or illegal generic specification.", error);
			}
		}
	}
}
