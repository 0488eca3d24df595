using System;
using System.Diagnostics;
using Newtonsoft.Json;
using DraveDex.Cloud.Core.ExtractionProfile;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    /// Sends parsed data readings to the debug trace log.
    /// </summary>
    public class DiagnosticTraceValueSender : ValueSender
    {
        /// <summary>
        /// Creates an instance of the DiagnosticTraceValueSender.
        /// </summary>
        /// <param name="extractionProfile">The extraction profile that determines what values to send. Cannot be null.</param>
        public DiagnosticTraceValueSender(IExtractionProfile extractionProfile)
            : base(extractionProfile)
        {
        }

        /// <summary>
        /// dataKey and timestampUtc are ignored here. Each message is traced as one JSON line under
        /// the "Cloud Agent" category.
        /// </summary>
        protected override void SendMessage(string dataKey, DateTime timestampUtc, CloudAgentMessage dataMessage)
        {
            // A null message is traced as the text "null" rather than being passed to the
            // serializer.
            string serializedMessage = dataMessage is null ? "null" : JsonConvert.SerializeObject(dataMessage);
            Trace.WriteLine(serializedMessage, "Cloud Agent");
        }
    }
}
