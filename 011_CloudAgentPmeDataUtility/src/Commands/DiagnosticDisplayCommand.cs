/*
 * Prints the diagnostic data from a diagnostic client to the console as indented JSON and returns
 * success, using none of the parsed arguments or options.
 */
using System;
using Newtonsoft.Json;
using DraveDex.Cloud.Agent.Pme.Diagnostics;

namespace DraveDex.Cloud.Agent.Pme.DataUtility.Commands
{
    /// <summary>
    /// Displays diagnostic list
    /// </summary>
    public class DiagnosticDisplayCommand : DataUtilityCommand
    {
        /// <summary>
        /// Execute the command
        /// </summary>
        /// <returns></returns>
        protected override DataUtilityResult ExecuteCommand()
        {
            // The using block disposes the client after the write, including when fetching or
            // serializing the data throws.
            using (var diag = new CloudAgentDiagnosticClient("Cloud Agent Data Utility"))
            {
                Console.WriteLine(JsonConvert.SerializeObject(diag.GetDiagnosticData(), Formatting.Indented));
                return DataUtilityResult.Success;
            }
        }
    }
}
