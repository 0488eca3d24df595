/*
 * Runs queries inside one database transaction on one connection. The constructor opens the
 * connection, begins the transaction and creates a QueryExecutor bound to it, and each query
 * method forwards to that executor after checking that this object is neither disposed nor
 * completed. Commit or Rollback completes the transaction, after which queries are refused.
 * Dispose rolls back a transaction that was never completed and closes the connection.
 */
using System;
using System.Data;

namespace Framework.Common.DataAccess
{
    public sealed class TransactionExecutor : ITransactionExecutor
    {
        IDbConnection Connection { get; set; }
        IQueryExecutor Executor { get; set; }
        IDbTransaction Transaction { get; set; }
        public bool IsDisposed { get; private set; }
        public bool IsCompleted { get; private set; }

        public TransactionExecutor(DatabaseQueryClientFactory queryFactory)
        {
            if (queryFactory == null) throw new ArgumentNullException("queryFactory");
            Connection = queryFactory.CreateConnection();
            BeginTransaction();
            Executor = new QueryExecutor(queryFactory, Transaction);
        }

        public void Dispose()
        {
            // The rollback must run before IsDisposed is set, because Rollback calls
            // ThrowIfDisposed and would throw afterwards.
            if (IsDisposed == false)
            {
                RollbackTransactionIfNotCompleted();
                IsDisposed = true;
            }
            // This runs on every Dispose call, not only the first.
            CleanupConnection();
            GC.SuppressFinalize(this);
        }

        public void Commit()
        {
            ThrowIfDisposed();
            // The flag is set before Commit is called, so even if the commit throws, Dispose will
            // not attempt a rollback and further queries are refused.
            IsCompleted = true;
            Transaction.Commit();
        }

        public void Rollback()
        {
            ThrowIfDisposed();
            IsCompleted = true;
            Transaction.Rollback();
        }

        #region IQueryCommand methods

        public int Execute(Query query)
        {
            ThrowIfNotQueryable();
            return Executor.Execute(query);
        }

        public int Fill(DataTable table, Query query)
        {
            ThrowIfNotQueryable();
            // Fill is reached through IQueryCommand rather than directly on the IQueryExecutor
            // property.
            return ((IQueryCommand)Executor).Fill(table, query);
        }

        public int Fill(DataSet dataSet, Query query)
        {
            ThrowIfNotQueryable();
            return ((IQueryCommand)Executor).Fill(dataSet, query);
        }

        public DataTable GetDataTable(Query query)
        {
            ThrowIfNotQueryable();
            return Executor.GetDataTable(query);
        }

        public IDataReader GetDataReader(Query query)
        {
            ThrowIfNotQueryable();
            return Executor.GetDataReader(query);
        }

        public object GetScalar(Query query)
        {
            ThrowIfNotQueryable();
            return Executor.GetScalar(query);
        }

        public object GetValue(Query query)
        {
            ThrowIfNotQueryable();
            return Executor.GetValue(query);
        }

        #endregion IQueryCommand methods

        void BeginTransaction()
        {
            // The connection must be open before BeginTransaction, and the transaction then stays
            // tied to it until Dispose closes it.
            Connection.Open();
            Transaction = Connection.BeginTransaction();
        }

        void RollbackTransactionIfNotCompleted()
        {
            if (IsCompleted == false) Rollback();
        }

        void CleanupConnection()
        {
            Connection.Close();
        }

        void ThrowIfDisposed()
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name, "This operation cannot be performed once the object has been disposed.");
        }

        void ThrowIfNotQueryable()
        {
            ThrowIfDisposed();
            ThrowIfCompleted();
        }

        void ThrowIfCompleted()
        {
            if (IsCompleted) throw new InvalidOperationException("This operation may only be performed while a transaction is in progress.");
        }
    }
}
