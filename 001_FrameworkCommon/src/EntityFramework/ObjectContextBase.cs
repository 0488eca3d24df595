using System.Data.Objects;

namespace Framework.Common.EntityFramework
{
    /// <summary>
    /// Base class that enforces common behavior for Entity Framework ObjectContext implementations
    /// </summary>
    /// <remarks>
    /// This class does not include properties explicitly defining the context type, which allows
    /// an implementation to be developed obtaining specific configuration (database connection 
    /// string, metadata) based on implementation type
    /// </remarks>
    public abstract class ObjectContextBase : ObjectContext
    {
        /// <summary>
        /// Constructor, builds a connection string for the specified model and database connection.
        /// </summary>
        protected ObjectContextBase(string dbConnectionString, string entityModelName, string defaultContainerName)
            : base(BuildEntityConnectionString(dbConnectionString, entityModelName), defaultContainerName)
        {
            // Navigation properties load on first access, which issues a query each time.
            ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// Builds the Entity connection string used to connect to Entity Data Model.
        /// </summary>
        private static string BuildEntityConnectionString(string dbConnectionString, string entityModelName)
        {
            // The provider is fixed to SqlClient, so dbConnectionString must be a SQL Server
            // connection string.
            var entityBuilder = new System.Data.EntityClient.EntityConnectionStringBuilder
            {
                ProviderConnectionString = dbConnectionString,
                Provider = "System.Data.SqlClient",
                Metadata = string.Format("res://*/{0}.csdl|res://*/{0}.ssdl|res://*/{0}.msl", entityModelName)
            };
            return entityBuilder.ToString();
        }
    }
}
