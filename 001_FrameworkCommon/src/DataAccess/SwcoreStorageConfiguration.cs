using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using Framework.Common.Factory;
using ValreNex.Configuration;
using ValreNex.Configuration.IONEnterprise;

namespace Framework.Common.DataAccess
{
	/// <summary>
	/// Represents an object capable of retrieving database storage configuration information
	/// from SWCORE database configuration management.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Swcore",
		Justification = "Makes sense in our code base.")]
	[FactoryProductionTarget(typeof(IStorageConfiguration))]
	public class SwcoreStorageConfiguration : IStorageConfiguration
	{
		/// <summary>
		/// Gets the an open <see cref="SqlConnection" />.
		/// </summary>
		/// <param name="storageIdentifier">The storage identifier.</param>
		/// <returns>An opened instance of the <see cref="SqlConnection" />.</returns>
		public SqlConnection GetConnection(string storageIdentifier)
		{
			// A new provider is created per call, so no state is kept between calls.
			try
			{
				// Need an instance of the connection provider
				ConnectionStringProvider provider = new ConnectionStringProvider();

				// Request the connection from the storage identifier provided
				return provider.GetConnection(storageIdentifier);
			}
			catch (ConfigurationProviderException)
			{
				// Only ConfigurationProviderException is translated into the storage exception.
				// Any other exception, including one raised while opening, propagates unchanged.
				throw StorageConfigurationException.GetNoConnectionStringException(storageIdentifier);
			}
		}

		/// <summary>
		/// Gets the database connection string.
		/// </summary>
		/// <param name="storageIdentifier">The storage identifier.</param>
		/// <returns>An instance of the connection.</returns>
		public string GetConnectionString(string storageIdentifier)
		{
			try
			{
				// Need an instance of the connection provider
				ConnectionStringProvider provider = new ConnectionStringProvider();

				// Request the connection from the storage identifier provided
				return provider.GetConnectionString(storageIdentifier);
			}
			catch (ConfigurationProviderException)
			{
				// A missing connection string is reported here exactly as in GetConnection, so
				// callers can handle both the same way.
				throw StorageConfigurationException.GetNoConnectionStringException(storageIdentifier);
			}
		}

		/// <summary>
		/// Gets the command execution timeout in seconds.
		/// </summary>
		/// <param name="storageIdentifier">The storage identifier.</param>
		/// <returns>The command timeout in seconds, or 300 if it could not be obtained.</returns>
		public int GetCommandTimeout(string storageIdentifier)
		{
			// Unlike the connection lookups, a failed timeout lookup does not throw. It falls back
			// to 300, the same default as ServiceStorageConfigurationData.
			try
			{
				// Need an instance of the connection provider
				ConnectionStringProvider provider = new ConnectionStringProvider();

				// Request the timeout from the storage identifier provided
				return provider.GetTimeoutSeconds(storageIdentifier);
			}
			catch (ConfigurationProviderException)
			{
				// Fall back to the default timeout
				return 300;
			}
		}

		/// <summary>
		/// Determines whether a database connection string is defined for a specified storage identifier.
		/// </summary>
		/// <param name="storageIdentifier">The storage identifier.</param>
		/// <returns><c>true</c> if a connection string exists; otherwise, <c>false</c></returns>
		public bool IsConnectionStringDefined(string storageIdentifier)
		{
			// This method has no try/catch, so anything the provider throws here propagates
			// untranslated.
			ConnectionStringProvider provider = new ConnectionStringProvider();

			return provider.ConnectionStringExists(storageIdentifier);
		}
	}
}
