using System;
using System.Diagnostics.CodeAnalysis;
using Framework.Interfaces.Configuration;

namespace Framework.Common.DataAccess
{
	/// <summary>
	/// Represents the entire configuration information from a database storage item.
	/// </summary>
	public class ServiceStorageConfigurationData
	{
		/// <summary>
		/// Gets the storage identifier.
		/// </summary>
		/// <value>The storage identifier.</value>
		public string StorageIdentifier
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the type of the configuration item.
		/// </summary>
		/// <value>The type of the configuration item.</value>
		public string ConfigurationItemType
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the unique name of the configuration item to load.
		/// </summary>
		/// <value>The name of the configuration item.</value>
		public string ConfigurationItemIdentifier
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the connection string.
		/// </summary>
		/// <value>The connection string.</value>
		public string ConnectionString
		{
			get;
			set;
		}

		/// <summary>
		/// The _command timeout seconds
		/// </summary>
		private int? _commandTimeoutSeconds;

		/// <summary>
		/// Gets or sets the command timeout in seconds.
		/// </summary>
		/// <value>The command timeout in seconds; 300 if no value was supplied.</value>
		public int CommandTimeoutSeconds
		{
			// A null backing field means the value was never set, and the getter then reports 300.
			// Explicitly setting 300 returns the same number, but IsDefaultCommandTimeout becomes
			// false.
			get
			{
				// Check whether there is no value
				if (!_commandTimeoutSeconds.HasValue)
				{
					// Make use of the default command timeout
					return 300;
				}

				// Otherwise, return the value
				return _commandTimeoutSeconds.Value;
			}

			// Any int is stored as given, including zero and negative values. No range check is
			// made.
			set
			{
				// Set the using command timeout seconds time
				_commandTimeoutSeconds = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether is default command timeout.
		/// </summary>
		/// <value><c>true</c> if [is default command timeout]; otherwise, <c>false</c>.</value>
		public bool IsDefaultCommandTimeout
		{
			// This is true only until the setter is first used. The int setter cannot put the
			// field back to null.
			get
			{
				// The logic here is if there is not value supplied (null)
				return !(_commandTimeoutSeconds.HasValue);
			}
		}

		/// <summary>
		/// Gets or sets the key-value items defined in the configuration.
		/// </summary>
		/// <value>The key-value items defined in the configuration.</value>
		[SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
		public ConfigurationItem[] Items
		{
			// This is not initialised by the constructor, so it stays null until assigned.
			get;
			set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceStorageConfigurationData"/> class.
		/// </summary>
		/// <param name="storageIdentifier">The storage identifier.</param>
		/// <exception cref="ArgumentException">The <paramref name="storageIdentifier" /> is <c>null</c> or empty.</exception>
		public ServiceStorageConfigurationData(string storageIdentifier)
		{
			// This uses the same non-empty rule as QueryBuilder, so the identifier is always
			// usable for matching.
			if (string.IsNullOrEmpty(storageIdentifier))
			{
				throw new ArgumentException(FrameworkCommonResources.ArgumentMustHaveValue, "storageIdentifier");
			}

			this.StorageIdentifier = storageIdentifier;
		}
	}
}
