/*
 * Turns provider-neutral Query and QueryParameter objects into SqlClient commands, parameters and
 * data adapters, and supplies connections and command timeouts from an IStorageConfiguration. The
 * configuration is either pushed in through SqlQueryExecutor.SetStorageConfiguration or, when
 * absent, resolved from ObjectFactory under a lock the first time a connection or timeout is
 * needed. CreateCommand sets text or stored-procedure type and a per-store timeout, then converts
 * each parameter, giving table-valued ones the Structured type and the type name stored on their
 * DataTable. SqlQueryExecutor is the QueryExecutor bound to this factory and is marked as the
 * production target for both executor interfaces.
 */
using System;
using System.Data;
using Framework.Common.Factory;

namespace Framework.Common.DataAccess.SqlClient
{
    public class SqlQueryClientFactory : QueryClientFactory
    {
		/// <summary>
		/// Lock object guarding the one-time resolution of StorageConfiguration.
		/// </summary>
		private readonly object _providerSync = new object();

        /// <summary>
        /// The <see cref="IStorageConfiguration"/> object used to retrieve connections.  When it has not
        /// been set, it is resolved from the object factory on first use.
        /// </summary>
        public IStorageConfiguration StorageConfiguration { get; set; }

        public override IDataParameter CreateParameter(QueryParameter parameter)
        {
            if (parameter == null) throw new ArgumentNullException("parameter");

            var param = new System.Data.SqlClient.SqlParameter
            {
                ParameterName = parameter.Name,
                Direction = parameter.Direction,
                DbType = parameter.DbType,
                SourceColumn = parameter.SourceColumn,
                Value = parameter.Value
            };
            // Must run after Value is set, because it inspects the value to detect a DataTable.
            AdjustSqlParameter(param);
            return param;
        }

        private static void AdjustSqlParameter(System.Data.SqlClient.SqlParameter sqlParameter)
        {
            if(sqlParameter.Value is DataTable inputDataTable)
            {
                string typeName;
                // A DataTable with no recorded type name cannot be sent as a table-valued
                // parameter, so this fails with StorageConfigurationException.
                if (!inputDataTable.TryGetParameterTypeName(out typeName))
                {
                    throw new StorageConfigurationException("Data Table query parameter has no type name defined.");
                }

                sqlParameter.TypeName = typeName;
                // Structured marks the parameter as table-valued, and TypeName names the
                // server-side table type.
                sqlParameter.SqlDbType = SqlDbType.Structured;
            }
        }

        public override IDbConnection CreateConnection(string storageIdentifier)
        {
            // Null or empty identifiers are rejected before the configuration is resolved.
            if (String.IsNullOrEmpty(storageIdentifier)) throw new ArgumentException(FrameworkCommonResources.ArgumentMustHaveValue, nameof(storageIdentifier));

			InitializeConnectionProvider();
			var connection = StorageConfiguration.GetConnection(storageIdentifier);
            return connection;
        }

		protected virtual string GetConnectionString(string storageIdentifier)
		{
			throw new NotSupportedException("Creating connections using a connection string is no longer supported.");
		}

        protected void InitializeConnectionProvider()
		{
            // The outer check skips the lock once a configuration exists; the inner check, under
            // the lock, keeps two racing threads from both calling Resolve.
            if (StorageConfiguration == null)
            {
                lock (_providerSync)
                {
                    //Try calling into the factory again to see if the instance has been provided by then
                    //This is to give the chance for another thread to have initialized this as a singleton
                    if (StorageConfiguration == null)
                    {
                        StorageConfiguration = ObjectFactory.Resolve<IStorageConfiguration>();
                    }
                }
            }
		}

		protected virtual int GetCommandTimeout(string storageIdentifier)
		{
			// The configuration is resolved first, because CreateCommand may be the first caller
			// that needs it.
			InitializeConnectionProvider();
			return StorageConfiguration.GetCommandTimeout(storageIdentifier);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "This is a factory method - it is the caller's responsibility to call Dispose.")]
        public override IDbDataAdapter CreateAdapter(Query selectQuery, IDbConnection connection, IDbTransaction transaction)
        {
            // The command is built by CreateCommand and becomes the adapter's select command; the
            // cast holds because that CreateCommand builds a SqlCommand.
            return new System.Data.SqlClient.SqlDataAdapter((System.Data.SqlClient.SqlCommand)CreateCommand(selectQuery, connection, transaction));
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "This is a factory method - it is the caller's responsibility to call Dispose.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "The command text comes from other libraries and should already be validated or use a stored procedure.")]
        public override IDbCommand CreateCommand(Query query, IDbConnection connection, IDbTransaction transaction)
        {
            if (query == null) throw new ArgumentNullException("query");
            var sqlConnection = GetSqlConnection(connection);
            // Both checks run before the command is built: the connection must be a SqlConnection,
            // and the transaction must be either null or a SqlTransaction.
            var sqlTransaction = GetSqlTransaction(transaction);

            IDbCommand command = new System.Data.SqlClient.SqlCommand(query.CommandText, sqlConnection, sqlTransaction);

            command.CommandTimeout = GetCommandTimeout(query.StorageIdentifier);
            // When IsTextQuery is true, CommandText is sent as SQL text; otherwise it is taken as
            // a stored procedure name.
            command.CommandType = (query.IsTextQuery ? CommandType.Text : CommandType.StoredProcedure);

            // Parameters are added in collection order, each converted through CreateParameter.
            foreach (var parameter in query.Parameters)
            {
                command.Parameters.Add(CreateParameter(parameter));
            }

            return command;
        }

        private static System.Data.SqlClient.SqlConnection GetSqlConnection(IDbConnection connection)
        {
            if (connection == null) throw new ArgumentNullException(nameof(connection));
            return connection is System.Data.SqlClient.SqlConnection value ? value : throw GetBadTypeException(typeof(System.Data.SqlClient.SqlConnection), nameof(connection));
        }

        private static System.Data.SqlClient.SqlTransaction GetSqlTransaction(IDbTransaction transaction)
        {
            System.Data.SqlClient.SqlTransaction sqlTransaction = null;
            // A null transaction is allowed and yields a command outside any transaction.
            if (transaction != null)
            {
                sqlTransaction = transaction as System.Data.SqlClient.SqlTransaction;
                if (sqlTransaction == null) throw GetBadTypeException(typeof(System.Data.SqlClient.SqlTransaction), nameof(transaction));
            }
            return sqlTransaction;
        }

        private static ArgumentException GetBadTypeException(Type desiredType, string argumentName)
        {
            return new ArgumentException($"This argument must of type {desiredType.FullName}.", argumentName);
        }
	}

	[FactoryProductionTarget(typeof(IQueryExecutor))]
	[FactoryProductionTarget(typeof(IConfigurableQueryExecutor))]
	public class SqlQueryExecutor : QueryExecutor
	{
		public SqlQueryExecutor() : base(new SqlQueryClientFactory())
        {
		}

        public override void SetStorageConfiguration(IStorageConfiguration storageConfiguration)
        {
            if (storageConfiguration == null) throw new ArgumentNullException(nameof(storageConfiguration));

            // Once a configuration is set here, InitializeConnectionProvider does not resolve one
            // from ObjectFactory.
            if (Factory is SqlQueryClientFactory factory)
            {
                factory.StorageConfiguration = storageConfiguration;
            }
        }
	}
}
