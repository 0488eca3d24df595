/*
 * Supplies the registry key name and default port number for Cloud Agent diagnostics.
 */
using SE.Communications.Diagnostics;

namespace DraveDex.Cloud.Agent.Pme.Diagnostics
{
    public class CloudAgentDiagnosticConfiguration : DiagnosticConfiguration
    {
        protected override string PortRegistryKey => "CloudAgentDiagnosticPort";

        protected override ushort DefaultPort => 57781;
    }
}
