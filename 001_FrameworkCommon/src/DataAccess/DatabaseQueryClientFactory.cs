using System;
using System.Data;

namespace Framework.Common.DataAccess
{
	/// <summary>
	/// Represents a query client factory that can be used against a single database.
	/// </summary>
	public class DatabaseQueryClientFactory : QueryClientFactory
	{
		/// <summary>
		/// Gets or sets the storage identifier.
		/// </summary>
		/// <value>The storage identifier.</value>
		public string StorageIdentifier
		{
			get;
			private set;
		}

        /// <summary>
        /// Gets or sets the inner factory.
        /// </summary>
        /// <value>The inner factory.</value>
        private QueryClientFactory InnerFactory
        {
            get;
            set;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseQueryClientFactory"/> class.
		/// </summary>
		/// <param name="storageIdentifier">The storage identifier.</param>
		/// <param name="innerFactory">The inner factory.</param>
		public DatabaseQueryClientFactory(string storageIdentifier, QueryClientFactory innerFactory)
		{
			// The identifier is not checked for null or empty. Because the comparison below uses
			// string equality, a null identifier here matches only requests whose identifier is
			// also null.
			StorageIdentifier = storageIdentifier;
            InnerFactory = innerFactory;
		}

		/// <summary>
		/// Creates a database connection.
		/// </summary>
		/// <returns>The <see cref="IDbConnection"/>.</returns>
		public IDbConnection CreateConnection()
		{
			// Create a connection for the storage identifier
			return CreateConnection(this.StorageIdentifier);
		}

		/// <summary>
		/// Creates a query parameter from an existing <see cref="QueryParameter" />.
		/// </summary>
		/// <param name="parameter">The existing parameter.</param>
		/// <returns>An instance of <see cref="IDataParameter"/>.</returns>
		/// <exception cref="ArgumentNullException">The <paramref name="parameter"/> is <c>null</c>.</exception>
		public override IDataParameter CreateParameter(QueryParameter parameter)
		{
            // A parameter has no storage identifier, so this is the one member passed to the inner
            // factory without the identifier check.
            return InnerFactory.CreateParameter(parameter);
		}

		/// <summary>
		/// Creates a client connection.
		/// </summary>
		/// <param name="storageIdentifier">The storage identifier used to prepare the connection.</param>
		/// <returns>
		/// An instance of a valid <see cref="IDbConnection"/>.
		/// </returns>
		/// <exception cref="QueryExecutionException">
		/// The requested storage identifier does not match the storage identifier
		/// of client factory.
		/// </exception>
		/// <exception cref="System.ArgumentException">The connection could not be initialized with the supplied storage identifier.</exception>
		public override IDbConnection CreateConnection(string storageIdentifier)
		{
			// Check first that the storage identifier matches
			this.ThrowIfDifferentStorageIdentifier(storageIdentifier, null);

			// Request the connection
            return InnerFactory.CreateConnection(storageIdentifier);
		}

		/// <summary>
		/// Creates an adapter to use when retrieving records supporting a selected query.
		/// </summary>
		/// <param name="selectQuery">The select query.</param>
		/// <param name="connection">The connection to use when executing the <see cref="IDbDataAdapter.SelectCommand" />.</param>
		/// <param name="transaction">The transaction to use.</param>
		/// <returns>An instance of <see cref="IDbDataAdapter"/>.</returns>
		/// <exception cref="ArgumentNullException">The <paramref name="selectQuery"/> is <c>null</c>.</exception>
		/// <exception cref="QueryExecutionException">The query storage identifier does not meet with the current client's storage.</exception>
		public override IDbDataAdapter CreateAdapter(Query selectQuery, IDbConnection connection, IDbTransaction transaction)
		{
			// This check must come before reading selectQuery.StorageIdentifier, which would
			// otherwise throw NullReferenceException instead of ArgumentNullException.
			if (selectQuery == null)
			{
				throw new ArgumentNullException("selectQuery");
			}

			// Check first that the storage identifier matches
			this.ThrowIfDifferentStorageIdentifier(selectQuery.StorageIdentifier, selectQuery);

            // The connection and transaction are passed through unchecked, so the inner factory
            // decides what null means for them.
            return InnerFactory.CreateAdapter(selectQuery, connection, transaction);
		}

		/// <summary>
		/// Creates a query command using the default parameter collection.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <param name="connection">The connection.</param>
		/// <param name="transaction">The transaction.</param>
		/// <returns>The command.</returns>
		/// <exception cref="System.ArgumentNullException">The <paramref name="query"/> is <c>null</c>.</exception>
		/// <exception cref="QueryExecutionException">The query storage identifier does not meet with the current client's storage.</exception>
		public override IDbCommand CreateCommand(Query query, IDbConnection connection, IDbTransaction transaction)
		{
			// This check must come before reading query.StorageIdentifier, for the same reason as
			// in CreateAdapter.
			if (query == null)
			{
				throw new ArgumentNullException("query");
			}

			// Check first that the storage identifier matches
			this.ThrowIfDifferentStorageIdentifier(query.StorageIdentifier, query);

            return InnerFactory.CreateCommand(query, connection, transaction);
		}

		/// <summary>
		/// Throws an exception if a different storage identifier was requested.
		/// </summary>
		/// <param name="storageIdentifier">The storage identifier.</param>
		/// <param name="query">The target query originating the identifier.</param>
		/// <exception cref="QueryExecutionException">
		/// The storage identifier provided does not meet the storage identifier for this client.
		/// </exception>
		private void ThrowIfDifferentStorageIdentifier(string storageIdentifier, Query query)
		{
			// Check if the storage identifier matches
			if (storageIdentifier != this.StorageIdentifier)
			{
                // The != comparison is ordinal and case-sensitive. For example, a factory for
                // "Sales" rejects a query for "sales" with "Expected query against database
                // 'Sales' but got 'sales'."
                string message = string.Format("Expected query against database '{0}' but got '{1}'.", this.StorageIdentifier, storageIdentifier);
                // TargetQuery is null when the mismatch comes from CreateConnection(string), which
                // has no query to attach.
                throw new QueryExecutionException(message) { TargetQuery = query };
			}
		}
	}
}
