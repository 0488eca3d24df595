/*
 * Assembles the Cloud Agent's diagnostic report as four tables in a fixed order. First comes an
 * Agent Status table built here from a new AgentConfiguration. The cloud message, message queue
 * and connection state tables follow, each read from its own source created in the constructor.
 * GetServerDiagnostics exposes the same list publicly. The tag count row creates one
 * PmeExtractionProfile on first use and reuses it on later reads; Dispose releases it only if it
 * was created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using SE.Communications.Diagnostics;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Agent.Pme.Diagnostics
{
    public class CloudAgentDiagnosticServer : DiagnosticServerBase
    {
        private readonly CloudMessageDiagnosticSource _messageDiagnostics;
        /// <summary>
        /// Not readonly because GetTagCount assigns it on its first call; it stays null until then.
        /// </summary>
        private PmeExtractionProfile _extractionProfile;
        private readonly MessageQueueDiagnosticSource _queueDiagnostics;
        private readonly CloudAgentConnectionDiagnosticSource _connectionDiagnostics;

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudAgentDiagnosticServer"/> class.
        /// </summary>
        public CloudAgentDiagnosticServer()
        {
            _messageDiagnostics = new CloudMessageDiagnosticSource();
            _queueDiagnostics = new MessageQueueDiagnosticSource();
            _connectionDiagnostics = new CloudAgentConnectionDiagnosticSource();
        }

        /// <summary>
        /// Gets the diagnostic data for this service.
        /// </summary>
        public IList<DiagnosticData> GetServerDiagnostics()
        {
            return GetDiagnosticData();
        }

        protected override IList<DiagnosticData> GetDiagnosticData()
        {
            // Create diagnostic tables
            var statusDiagnostics = GetAgentStatusData();
            var agentMessageDiagnostics = _messageDiagnostics.Read();
            var queueDiagnostics = _queueDiagnostics.Read();
            var connectionDiagnostics = _connectionDiagnostics.Read();

            return new List<DiagnosticData> { statusDiagnostics, agentMessageDiagnostics, queueDiagnostics, connectionDiagnostics };
        }

        protected override DiagnosticConfiguration GetConfiguration()
        {
            return new CloudAgentDiagnosticConfiguration();
        }

        protected override string DiagnosticName => "Cloud Agent";

        private DiagnosticData GetAgentStatusData()
        {
            var diagnosticData = new DiagnosticData
            {
                GroupName = "Agent Status",
                Header = { "Name", "Value" }
            };

            var agentConfiguration = new AgentConfiguration();

            // Each value is wrapped in a lambda so it is read inside GetStatusRowSafe's try block.
            // A property that throws then yields error text in its own row instead of failing the
            // whole table.
            diagnosticData.Data.Add(GetStatusRowSafe("Site ID", () => agentConfiguration.SiteIdentifier.UniqueKey));
            diagnosticData.Data.Add(GetStatusRowSafe("Agent", () => $"{agentConfiguration.AgentName} {agentConfiguration.AgentVersion}"));
            diagnosticData.Data.Add(GetStatusRowSafe("Allow Connection", () => agentConfiguration.IsCloudServicesEnabled));
            diagnosticData.Data.Add(GetStatusRowSafe("Registration Complete", () => agentConfiguration.IsSiteRegistered));
            diagnosticData.Data.Add(GetStatusRowSafe("Tag Count", () => GetTagCount()));

            return diagnosticData;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static IList<string> GetStatusRowSafe(string name, Func<object> getData)
        {
            string dataValue;

            try
            {
                // A null result also lands in the catch, because calling ToString on it throws
                // NullReferenceException. For example, a null SiteIdentifier gives the row ["Site
                // ID", "Could not read value: " followed by the exception message].
                dataValue = getData().ToString();
            }
            catch (Exception ex)
            {
                dataValue = $"Could not read value: {ex.Message}";
            }

            return new[] { name, dataValue };
        }

        private int GetTagCount()
        {
            // The first call creates the profile and initialises it with the same arguments
            // BulkDataCommandHandler uses; later calls reuse that instance.
            if (_extractionProfile == null)
            {
                _extractionProfile = new PmeExtractionProfile();
                _extractionProfile.Initialize(true, false);
            }

            return _extractionProfile.TagCount;
        }

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "_extractionProfile")]
        protected override void Dispose(bool disposing)
        {
            // Only managed disposal releases the profile, and the null check skips it when no tag
            // count was ever read.
            if (disposing)
            {
                _extractionProfile?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
