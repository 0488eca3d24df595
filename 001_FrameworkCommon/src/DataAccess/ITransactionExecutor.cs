using System;

namespace Framework.Common.DataAccess
{
    /// <summary>
    /// Interface describing an entity that executes a batch of commands in a single transaction.
    /// </summary>
    public interface ITransactionExecutor : IQueryCommand, IDisposable
    {
        /// <summary>
        /// Commits the transaction.
        /// </summary>
        void Commit();

        /// <summary>
        /// Rolls back the transaction.
        /// </summary>
        void Rollback();
    }
}
