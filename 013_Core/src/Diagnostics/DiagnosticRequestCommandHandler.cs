/*
 * Answers a diagnostics request by gathering message statistics and any platform entries into one
 * JSON array, then uploading it through the sender as Diagnostics.json. Message statistics are
 * included when the command names the MessageStatistics target or lists no targets at all.
 * Subclasses add their own entries by overriding GetPlatformDiagnostics. No response object is
 * returned.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Transport;

namespace DraveDex.Cloud.Core.Diagnostics
{
    public class DiagnosticRequestCommandHandler : CommandHandlerBase<DiagnosticsRequestCommand>
    {
        public const String MessageStatistics = "MessageStatistics";

        protected override CloudCommandResponse Process(DiagnosticsRequestCommand command, ICloudDataSender sender)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            // add cloud processing diagnostics if requested ...
            var diagnosticsArray = new JArray();
            // With specificMatch false, a null or empty target list counts as selecting
            // everything. Otherwise a listed target must equal the name, ignoring case.
            if (command.IsTargetActive(MessageStatistics, false))
            {
                // This replaces the empty array, so platform items are appended after the
                // statistics entries.
                diagnosticsArray = CloudMessageDiagnostic.Instance.GetDiagnosticsJson();
            }

            // allow the agent or platform to add to the diagnostics collection ...
            var platformArray = GetPlatformDiagnostics(command, sender);
            if (platformArray != null)
            {
                foreach (var item in platformArray)
                {
                    diagnosticsArray.Add(item);
                }
            }

            // only upload if work to be done ...
            if (diagnosticsArray.Count > 0 && sender != null)
            {
                // The array is written as compact JSON with no indentation. Nothing is uploaded
                // when the array is empty or the sender is null.
                sender.Upload("Diagnostics.json", diagnosticsArray.ToString(Formatting.None));
            }

            // this command doesn't send a response ... 
            return null;
        }

        /// <summary>
        /// Hook for derived handlers. The base returns null, which Process treats as nothing to
        /// add.
        /// </summary>
        protected virtual JArray GetPlatformDiagnostics(DiagnosticsRequestCommand command, ICloudDataSender sender)
        {
            return null;
        }
    }
}
