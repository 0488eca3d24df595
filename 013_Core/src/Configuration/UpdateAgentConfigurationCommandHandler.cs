namespace DraveDex.Cloud.Core.Configuration
{
    using Commands;

    using Transport;

    /// <summary>
    /// Handles the processing of update agent configuration commands.
    /// </summary>
    public class UpdateAgentConfigurationCommandHandler : CommandHandlerBase<UpdateAgentConfigurationCommand>
    {
        /// <summary>
        /// Validates the and process the command.
        /// The special form of the process function is a command to update the configuration of the agent.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="sender">The message sender.</param>
        protected override CloudCommandResponse Process(UpdateAgentConfigurationCommand command, ICloudDataSender sender)
        {
            // Applies the settings, addresses and tokens carried by the command.
            CloudAgentSettings.ApplyUpdateCommand(command);

            // Returns null because no response object is created for an update.
            return null;
        }
    }
}
