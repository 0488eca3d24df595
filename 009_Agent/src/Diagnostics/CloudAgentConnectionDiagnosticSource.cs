/*
 * Feeds the "Connection State" diagnostic table with exactly one row, the value
 * CloudConnectionDiagnostics.GetDiagnostic() returns at each read. It also hands the base class
 * its column priority list: Connected first, then LastUpdateUTC written with a leading minus sign.
 */
using System.Collections.Generic;
using SE.Communications.Diagnostics;
using DraveDex.Cloud.Core.Diagnostics;

namespace DraveDex.Cloud.Agent.Pme.Diagnostics
{
    public class CloudAgentConnectionDiagnosticSource : DiagnosticSource<ConnectionDiagnostic>
    {
        private const string AGENT_MESSAGE_DIAGNOSTIC_TABLE_NAME = "Connection State";

        /// <summary>
        /// The same static array is returned on every call.
        /// </summary>
        private static readonly string[] MessageColumnPriorities =
        {
            // Order column headers by a priority of importance
            nameof(ConnectionDiagnostic.Connected),
            $"-{nameof(ConnectionDiagnostic.LastUpdateUTC)}"
        };

        public CloudAgentConnectionDiagnosticSource()
            : base(AGENT_MESSAGE_DIAGNOSTIC_TABLE_NAME)
        {
        }

        protected override IEnumerable<ConnectionDiagnostic> GetDiagnosticSourceData()
        {
            return new[] { CloudConnectionDiagnostics.GetDiagnostic() };
        }

        protected override string[] GetPrioritizedPropertyNames()
        {
            return MessageColumnPriorities;
        }
    }
}
