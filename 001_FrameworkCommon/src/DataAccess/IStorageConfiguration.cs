using System.Data.SqlClient;

namespace Framework.Common.DataAccess
{
    /// <summary>
    /// Interface describing an entity that contains the storage destinations
    /// for data used by the Framework to process requests and store results.
    /// </summary>
    public interface IStorageConfiguration
    {
        /// <summary>
        /// Gets the Sql Connection for the specified identifier.
        /// </summary>
        /// <param name="storageIdentifier">The name of the storage destination.</param>
        /// <returns>The SqlConnection associated with the specified identifier.</returns>
        SqlConnection GetConnection(string storageIdentifier);

        /// <summary>
        /// Gets the connection string for the specified identifier.
        /// </summary>
        /// <param name="storageIdentifier">The name of the storage destination.</param>
        /// <returns> The name of the storage location.</returns>
        string GetConnectionString(string storageIdentifier);

        /// <summary>
        /// Gets the command timeout for the specified identifier in seconds.
        /// </summary>
        /// <param name="storageIdentifier">The name of the storage location.</param>
        /// <returns>The timeout value specified for the storage in seconds.</returns>
        /// <remarks>Returns StorageIdentifier.DefaultCommandTimeoutSeconds if none is specified in the configuration.</remarks>
        /// <exception cref="EntryPointNotFoundException">
        /// When the requested connection string is not specified in the configuration file.
        /// </exception>
        int GetCommandTimeout(string storageIdentifier);

        /// <summary>
        /// Determines whether a connection string is defined for a specified identifier.
        /// </summary>
        /// <param name="storageIdentifier">The name of the storage location.</param>
        /// <returns>True if a connection string for the storage is configured.</returns>
        /// <remarks>If no connection string exists for a storage identifier the QueryExecutor will call the DataStorageService.</remarks>
        bool IsConnectionStringDefined(string storageIdentifier);
    }
}
