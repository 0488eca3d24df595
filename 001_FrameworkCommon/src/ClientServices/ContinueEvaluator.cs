namespace Framework.Common.ClientServices
{
    /// <summary>
    /// Callback function to evaluate if the error being retried should continue or halt.
    /// </summary>
    /// <param name="retry">The current error being evaluated.</param>
    public delegate bool ContinueEvaluator(Retry retry);
}
