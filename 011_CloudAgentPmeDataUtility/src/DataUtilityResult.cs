namespace DraveDex.Cloud.Agent.Pme.DataUtility
{
    /// <summary>
    /// Represents the result of a data utility action
    /// </summary>
    public enum DataUtilityResult
    {
        /// <summary>
        /// Success
        /// </summary>
        Success,

        /// <summary>
        /// Help was displayed due to a usage error
        /// </summary>
        Usage,

        /// <summary>
        /// Fail
        /// </summary>
        Fail,
    }
}
