namespace DraveDex.Cloud.Core.Configuration
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using Commands;

    using Transport;

    /// <summary>
    /// Handles the processing of read agent configuration commands.
    /// </summary>
    public class ReadAgentConfigurationCommandHandler : CommandHandlerBase<ReadAgentConfigurationCommand>
    {
        /// <summary>
        /// Validates the and process the command.
        /// The special form of the process function is a command to read the configuration of the agent.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="sender">The message sender.</param>
        protected override CloudCommandResponse Process(ReadAgentConfigurationCommand command, ICloudDataSender sender)
        {
            // The collection receives empty containers, which are filled in place and put into the
            // response.
            var tokenNames = new List<string>();
            var settings = new Dictionary<string, string>();
            var addresses = new Dictionary<string, string>();

            CloudAgentSettings.CollectConfiguration(tokenNames, settings, addresses);

            // Token names are listed without their values. Settings and addresses are returned
            // with their values.
            return new ReadAgentConfigurationResponse(command)
            {
                Tokens = new Collection<string>(tokenNames),
                Addresses = addresses,
                Settings = settings
            };
        }
    }
}
