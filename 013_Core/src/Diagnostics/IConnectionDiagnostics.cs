namespace DraveDex.Cloud.Core.Diagnostics
{
    using System;

    /// <summary>
    /// Provides diagnostics information for the connection to the cloud.
    /// </summary>
    public interface IConnectionDiagnostics
    {
        /// <summary>
        /// Gets a value indicating whether the cloud transport is connected.
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Gets the current number of reconnect attempts.
        /// </summary>
        int ReconnectCurrentCount { get; }

        /// <summary>
        /// Gets the total count of reconnect attempts since the service was last started.
        /// </summary>
        int ReconnectTotalCount { get; }

        /// <summary>
        /// Gets the reconnect request count.
        /// </summary>
        long ReconnectRequestCount { get; }

        /// <summary>
        /// Gets the time of the last reconnect attempt.
        /// </summary>
        DateTime ReconnectTimeUtc { get; }

        /// <summary>
        /// Gets a value indicating whether the transport is cooling down between reconnect attempts.
        /// </summary>
        bool ReconnectCoolingDown { get; }

        /// <summary>
        /// Gets a value indicating whether there is a reconnect in progress.
        /// </summary>
        bool ReconnectInProgress { get; }

        /// <summary>
        /// Gets a value indicating whether reconnect is enabled.  
        /// If reconnect is disabled, then reconnect cannot not be in progress, not started, or cooling off.
        /// </summary>
        bool ReconnectEnabled { get; }
    }
}
