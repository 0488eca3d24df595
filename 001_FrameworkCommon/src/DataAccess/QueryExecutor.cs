/*
 * Runs Query objects against a data store through a QueryClientFactory, which supplies
 * connections, commands and data adapters. Each public method builds a command or adapter through
 * GetConnection, which uses the transaction's connection when a transaction was supplied and
 * otherwise asks the factory for a new connection for the query's storage identifier.
 * Command-based calls run inside the AutomaticConnection returned by AutomateConnection, while the
 * Fill methods hand the adapter to ADO.NET. An executor built with a transaction runs every call
 * inside it; GetTransactionExecutor builds such an executor inside a TransactionExecutor.
 */
using System;
using System.Data;
using System.Globalization;
using Framework.Common.Factory;

namespace Framework.Common.DataAccess
{
	public class QueryExecutor : IConfigurableQueryExecutor
	{
		private readonly QueryClientFactory _factory;
		protected QueryClientFactory Factory
		{
			get { return _factory; }
		}
		/// <summary>
		/// Null for ordinary executors; when set, every command and adapter is created inside this
		/// transaction and uses its connection.
		/// </summary>
		private IDbTransaction Transaction { get; set; }

		public QueryExecutor(QueryClientFactory factory)
        {
			if (factory == null) throw new ArgumentNullException("factory");
			_factory = factory;
		}
		
		/// <summary>
		/// Used by TransactionExecutor so its queries run inside the transaction it opened; the
		/// transaction must not be null.
		/// </summary>
		internal QueryExecutor(QueryClientFactory factory, IDbTransaction transaction)
			: this(factory)
		{
			if (transaction == null) throw new ArgumentNullException("transaction");
			Transaction = transaction;
		}

		public bool IsTransactionQuery { get { return (Transaction != null); } }
		
		protected IDbConnection GetConnection(Query query)
        {
            if (query == null) throw new ArgumentNullException("query");
            // Outside a transaction, each call gets a fresh connection from the factory, keyed by
            // query.StorageIdentifier.
            IDbConnection connection = (IsTransactionQuery ? Transaction.Connection : Factory.CreateConnection(query.StorageIdentifier));
			if (connection == null) throw new QueryExecutionException("Obtained null transaction in " + GetType().Name + ".") { TargetQuery = query };
			return connection;
		}
		
		public virtual int Execute(Query query)
        {
            IDbCommand command = CreateCommand(query);
			using (command.AutomateConnection())
			{
				return command.ExecuteNonQuery();
			}
		}
		
		protected IDbCommand CreateCommand(Query query)
        {
            IDbConnection connection = GetConnection(query);
			return Factory.CreateCommand(query, connection, Transaction);
		}
		
		public virtual int Fill(DataTable table, Query query)
        {
            if (table == null) throw new ArgumentNullException("table");
			
			using (var dataSet = new DataSet())
			{
				dataSet.Locale = CultureInfo.CurrentCulture;
                // The query fills a temporary DataSet first, and only that set's first table is
                // merged into the caller's table.
                int count = Fill(dataSet, query);
				
				// When the table is being refilled, just accept the result
				if (dataSet.Tables.Count < 1) throw new QueryExecutionException("No table data available.") { TargetQuery = query };
                // With preserveChanges false, incoming row values overwrite the table's current
                // values, and MissingSchemaAction.Add adds any columns the table lacks.
                table.Merge(dataSet.Tables[0], preserveChanges: false, missingSchemaAction: MissingSchemaAction.Add);
				return count;
			}
		}
		
		public virtual int Fill(DataSet dataSet, Query query)
        {
            IDbDataAdapter adapter = CreateAdapter(query);
            return adapter.Fill(dataSet);
		}
		
		protected IDbDataAdapter CreateAdapter(Query query)
        {
            IDbConnection connection = GetConnection(query);
			return Factory.CreateAdapter(query, connection, Transaction);
		}
		
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "The table is the return value - it is the caller's responsibility to call Dispose.")]
		public virtual DataTable GetDataTable(Query query)
        {
			var table = new DataTable { Locale = CultureInfo.CurrentCulture };
            Fill(table, query);
			return table;
		}

        public virtual IDataReader GetDataReader(Query query)
        {
            IDbCommand command = CreateCommand(query);
            command.Connection.OpenIfClosed();
            // Outside a transaction, CloseConnection makes closing the reader also close the
            // connection this call opened; inside one, Default leaves the shared transaction
            // connection open.
            return command.ExecuteReader(IsTransactionQuery ? CommandBehavior.Default : CommandBehavior.CloseConnection);
        }
		
		public virtual object GetScalar(Query query)
        {
            IDbCommand command = CreateCommand(query);
			using (command.AutomateConnection())
			{
				return command.ExecuteScalar().ConvertDBNullToNull();
			}
		}
		
		public virtual object GetValue(Query query)
		{
			if (query == null) throw new ArgumentNullException("query");
			// The output parameter is checked on the query before any database work, and its value
			// is read back from the command after execution.
			if (query.Parameters.GetOutputParameter() == null) throw new QueryExecutionException("Query did not include an output parameter.") { TargetQuery = query };

            IDbCommand command = CreateCommand(query);
			using (command.AutomateConnection())
			{
				command.ExecuteNonQuery();
				return command.GetOutputValue();
			}
		}
		
		public virtual ITransactionExecutor GetTransactionExecutor(string storageIdentifier)
        {
            return new TransactionExecutor(new DatabaseQueryClientFactory(storageIdentifier, Factory));
		}

        public virtual void SetStorageConfiguration(IStorageConfiguration storageConfiguration)
        {
            // Do nothing.
        }
    }
}
