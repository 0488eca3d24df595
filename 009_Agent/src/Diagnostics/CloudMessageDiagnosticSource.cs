/*
 * Fills the "Cloud Messages" diagnostic table from the shared CloudMessageDiagnostic.Instance, one
 * row per entry its GetDiagnostics returns. It also gives the base class a column priority list:
 * Name, Direction, then LastTimestampUTC with a leading minus sign.
 */
using System.Collections.Generic;
using SE.Communications.Diagnostics;
using DraveDex.Cloud.Core.Diagnostics;

namespace DraveDex.Cloud.Agent.Pme.Diagnostics
{
    public class CloudMessageDiagnosticSource : DiagnosticSource<MessageDiagnostic>
    {
        /// <summary>
        /// The same static array is returned on every GetPrioritizedPropertyNames call.
        /// </summary>
        private static readonly string[] MessageColumnPriorities =
        {
            // Order column headers by a priority of importance
            nameof(MessageDiagnostic.Name),
            nameof(MessageDiagnostic.Direction),
            $"-{nameof(MessageDiagnostic.LastTimestampUTC)}"
        };
        private const string AGENT_MESSAGE_DIAGNOSTIC_TABLE_NAME = "Cloud Messages";

        public CloudMessageDiagnosticSource()
            : base(AGENT_MESSAGE_DIAGNOSTIC_TABLE_NAME)
        {
        }

        protected override IEnumerable<MessageDiagnostic> GetDiagnosticSourceData()
        {
            return CloudMessageDiagnostic.Instance.GetDiagnostics();
        }

        protected override string[] GetPrioritizedPropertyNames()
        {
            return MessageColumnPriorities;
        }
    }
}
