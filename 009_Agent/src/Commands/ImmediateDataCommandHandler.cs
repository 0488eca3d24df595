/*
 * Rejects every immediate data command: Process answers with a response built from the command,
 * with status ERROR and details "Not supported", and sends nothing.
 */
using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Transport;

namespace DraveDex.Cloud.Agent.Pme.Commands
{
    public class ImmediateDataCommandHandler : CommandHandlerBase<ImmediateDataCommand>
    {
        protected override CloudCommandResponse Process(ImmediateDataCommand command, ICloudDataSender sender)
        {
            return new CloudCommandResponse(command)
            {
                Status = "ERROR",
                Details = "Not supported"
            };
        }
    }
}
