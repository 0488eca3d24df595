namespace DraveDex.Cloud.Core
{
    using Commands;

    using Transport;

    /// <summary>
    /// Interface for command handlers.
    /// </summary>
    public interface ICommandHandler
    {
        /// <summary>
        /// Gets the name of the command handler.
        /// </summary>
        string CommandName { get; }

        /// <summary>
        /// Validates and processes the provided command
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="sender">The message sender.</param>
        CloudCommandResponse Process(CloudCommand command, ICloudDataSender sender);
    }
}
