using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Agent.Pme.DataUtility.Commands
{
    /// <summary>
    /// Sends a telemetry message to the cloud server
    /// </summary>
    public class TelemetryClientMessageCommand : DataUtilityCommand
    {
        /// <summary>
        /// Execute the command
        /// </summary>
        /// <returns></returns>
        protected override DataUtilityResult ExecuteCommand()
        {
            // Get the payload
            var payload = GetArgument(0);
            // Only a missing argument is rejected here. An empty string is sent as the payload.
            if (payload == null)
            {
                SendUsageHelp("Please enter a value for <payload>.");
                return DataUtilityResult.Usage;
            }

            // Send the message
            var message = new TelemetryClientMessage { Payload = payload };
            // The messenger is disposed after Send, even when Send throws. The exception still
            // reaches the caller.
            using (CloudDataMessenger messenger = new CloudDataMessenger())
            {
                messenger.Send(message);
            }

            return DataUtilityResult.Success;
        }
    }
}
