/*
 * Answers a system discovery command by generating the current site information and stamping it
 * with the command's correlation id. It also sets this handler's type name as the trigger action,
 * then sends the result through the sender. Process itself returns null.
 */
using System;
using ValreNex.SystemLog;
using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Transport;

namespace DraveDex.Cloud.Agent.Pme.Commands
{
    public class SystemDiscoveryCommandHandler : CommandHandlerBase<SystemDiscoveryCommand>
    {
        protected override CloudCommandResponse Process(SystemDiscoveryCommand command, ICloudDataSender sender)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }

            var generator = new SiteInformationGenerator();
            var siteInformation = generator.GetSiteInformation();
            siteInformation.CorrelationId = command.CorrelationId;
            siteInformation.TriggerAction = nameof(SystemDiscoveryCommandHandler);

            sender.Send(siteInformation);

            // Logged only after Send returns, so a send that throws leaves no diagnostic entry.
            Logger.WriteDiagnostic("Cloud Agent", $"Sending site information with {siteInformation.Tags.Count} tags.");

            // No dedicated response for the system discovery command
            return null;
        }
    }
}
