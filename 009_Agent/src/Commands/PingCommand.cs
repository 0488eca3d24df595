/*
 * Handles a ping by writing its message to the information log under the "Cloud Agent" target and
 * returning null, so no reply is sent. A null command throws ArgumentNullException before anything
 * is logged.
 */
using System;
using ValreNex.SystemLog;
using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Transport;

namespace DraveDex.Cloud.Agent.Pme.Commands
{
    public class PingCommandHandler : CommandHandlerBase<PingCommand>
    {
        protected override CloudCommandResponse Process(PingCommand command, ICloudDataSender sender)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            Logger.WriteInformation("Cloud Agent", $"Received ping command. Message: {command.Message}");

            // No response expected
            return null;
        }
    }
}
