using System.Data;

namespace Framework.Common.DataAccess
{
	/// <summary>
	/// Defines an abstraction for creating clients used to perform queries.
	/// </summary>
	public abstract class QueryClientFactory
	{
		/// <summary>
		/// Creates a query parameter from an existing <see cref="QueryParameter" />.
		/// </summary>
		/// <param name="parameter">The existing parameter.</param>
		/// <returns>An instance of <see cref="IDataParameter"/>.</returns>
		public abstract IDataParameter CreateParameter(QueryParameter parameter);

		/// <summary>
		/// Creates a client connection.
		/// </summary>
		/// <param name="storageIdentifier">The storage identifier used to prepare the connection.</param>
		/// <returns>An instance of a valid <see cref="IDbConnection"/>.</returns>
		public abstract IDbConnection CreateConnection(string storageIdentifier);

		/// <summary>
		/// Creates an adapter to use when retrieving records supporting a selected query.
		/// </summary>
		/// <param name="selectQuery">The select query.</param>
		/// <param name="connection">The connection to use when executing the <see cref="IDbDataAdapter.SelectCommand" />.</param>
		/// <param name="transaction">The transaction to use.</param>
		/// <returns>An instance of <see cref="IDbDataAdapter"/>.</returns>
		public abstract IDbDataAdapter CreateAdapter(Query selectQuery, IDbConnection connection, IDbTransaction transaction);

		/// <summary>
		/// Creates a query command using the provided connection and defining the provided database query and
		/// query parameters.
		/// </summary>
		/// <param name="query">The query to setup.</param>
		/// <param name="connection">The connection for the query.</param>
		/// <param name="transaction">The transaction for the query.</param>
		/// <returns>The command.</returns>
		public abstract IDbCommand CreateCommand(Query query, IDbConnection connection, IDbTransaction transaction);
	}
}
