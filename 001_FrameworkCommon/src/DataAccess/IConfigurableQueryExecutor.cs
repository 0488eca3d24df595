namespace Framework.Common.DataAccess
{
    /// <summary>
    /// An IQueryExecutor whose storage routing can be replaced through SetStorageConfiguration.
    /// </summary>
    public interface IConfigurableQueryExecutor : IQueryExecutor
    {
        /// <summary>
        /// Sets the configuration the Query Executor should use to determine where to
        /// send queries based on the storage identifier in the CommandBuilder.
        /// </summary>
        /// <param name="storageConfiguration">storage configuration.</param>
        void SetStorageConfiguration(IStorageConfiguration storageConfiguration);
    }
}
