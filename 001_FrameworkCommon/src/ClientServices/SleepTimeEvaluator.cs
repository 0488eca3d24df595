using System;

namespace Framework.Common.ClientServices
{
    /// <summary>
    /// Callback function to evaluate the sleep time and calls to make in the ServiceFactory.
    /// </summary>
    /// <param name="retry">The current error being evaluated.</param>
    public delegate TimeSpan SleepTimeEvaluator(Retry retry);
}
