/*
 * Builds an aligned text report of the settings read from a new agent configuration object, writes
 * it to the console and returns success, using none of the parsed arguments or options.
 */
using System;
using System.Text;

namespace DraveDex.Cloud.Agent.Pme.DataUtility.Commands
{
    /// <summary>
    /// Dumps the settings stored in config
    /// </summary>
    public class DumpAgentConfigurationCommand : DataUtilityCommand
    {
        /// <summary>
        /// Display the config information
        /// </summary>
        /// <returns></returns>
        protected override DataUtilityResult ExecuteCommand()
        {
            var config = new AgentConfiguration();

            StringBuilder result = new StringBuilder();
            result.AppendLine("CLOUD AGENT SETTINGS");

            // Each label is padded with spaces so that every value starts in the same column.
            result.AppendLine($"Agent:                {config.AgentName} {config.AgentVersion}");
            result.AppendLine($"Opted In:             {config.IsCloudServicesEnabled}");
            result.AppendLine($"Registered:           {config.IsSiteRegistered}");
            result.AppendLine($"Extract path:         \"{config.ExtractItemFilePath}\"");
            result.AppendLine($"Registration Address: {config.RegistrationAddress}");
            result.AppendLine($"Site Identifier:      {config.SiteIdentifier}");
            // Only whether a connection is set is printed, as True or False, never the connection
            // itself.
            result.AppendLine($"Connection String:    {(config.Connection == null ? false : true )}");

            Console.WriteLine(result.ToString());

            return DataUtilityResult.Success;
        }
    }
}
