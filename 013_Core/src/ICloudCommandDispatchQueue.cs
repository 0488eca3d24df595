namespace DraveDex.Cloud.Core
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    using Commands;

    /// <summary>
    /// Handles receipt of cloud commands in a separate thread safe manner.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix")]
    public interface ICloudCommandDispatchQueue : IDisposable
    {
        /// <summary>
        /// The action to invoke for the command on another thread.
        /// </summary>
        Action<CloudCommand> CommandAction { get; set; }

        /// <summary>
        /// Enqueues the specified command for processing.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="source">The source description of the command.</param>
        /// <returns><c>true</c> if the message could be enqueued, <c>false</c> if the queue has stopped.</returns>
        bool Enqueue(CloudCommand command, string source);

        /// <summary>
        /// Gets the enqueue failed reason.
        /// </summary>
        /// <value>The enqueue failed reason.</value>
        string EnqueueFailedReason { get; }
    }
}
