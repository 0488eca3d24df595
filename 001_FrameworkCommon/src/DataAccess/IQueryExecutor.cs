namespace Framework.Common.DataAccess
{
    /// <summary>
    /// Interface describing an entity used to execute queries.
    /// </summary>
    public interface IQueryExecutor : IQueryCommand
    {
        /// <summary>
        /// Create a transaction executor for the purposes of executing a batch of commands
        /// during a single transaction.
        /// </summary>
        /// <param name="storageIdentifier">The storage to use for all of the commands in the transaction executor.</param>
        /// <returns>The transaction executor.</returns>
        ITransactionExecutor GetTransactionExecutor(string storageIdentifier);
    }
}
