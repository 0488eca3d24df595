/*
 * Names a diagnostic client and, unless a configuration is passed in, gives it a
 * CloudAgentDiagnosticConfiguration, the same type the Cloud Agent diagnostic server returns.
 */
using SE.Communications.Diagnostics;

namespace DraveDex.Cloud.Agent.Pme.Diagnostics
{
    public class CloudAgentDiagnosticClient : DiagnosticClient
    {
        public CloudAgentDiagnosticClient(string clientName)
            : base(clientName, new CloudAgentDiagnosticConfiguration())
        {
        }

        public CloudAgentDiagnosticClient(string clientName, DiagnosticConfiguration configuration) 
            : base(clientName, configuration)
        {
        }
    }
}
