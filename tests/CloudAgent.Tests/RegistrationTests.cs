/*
 * Tests the registration flow of RegistrationManagerBase through an in-memory subclass that a
 * local RegistrationServer answers; the server records each posted body and replies with the
 * status a test chooses. Each test points the RegistrationEndpoint setting at that server before
 * registration runs, because the address is read from settings on every access. The tests check
 * the posted JSON, the stored connection string, LastResult and the log. They also check that a
 * completed or failed registration does not post again on the next call.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;

using DraveDex.Cloud.Core.Configuration;
using DraveDex.Cloud.Core.Registration;

using Newtonsoft.Json.Linq;

using RegistrationEndpoint;

using Xunit;

namespace CloudAgent.Tests
{
    /// <summary>
    /// RegistrationManagerBase + RegistrationHelper against the registration endpoint stand-in.
    /// </summary>
    [Collection(CloudStaticCollection.Name)]
    public class RegistrationTests
    {
        /// <summary>
        /// The agent's part a platform supplies (009's PmeRegistrationManager keeps these in the registry):
        /// the endpoint comes from the "RegistrationEndpoint" setting, the connection string is kept in memory.
        /// </summary>
        private sealed class TestRegistrationManager : RegistrationManagerBase
        {
            /// <summary>
            /// A fresh GUID for each manager instance, so SiteUrn and the SiteId the server
            /// receives match only within one test.
            /// </summary>
            private readonly SiteIdentifier _site = new SiteIdentifier(Guid.NewGuid(), "PME", SiteIdentifier.DefaultOrgUnit);

            public bool Licensed { get; set; } = true;

            public string SavedConnectionString { get; private set; }

            public string SiteUrn => _site.Value;

            public override bool AllowConnection => true;

            /// <summary>
            /// Being registered means only that a connection string was saved, so the second
            /// CanAgentExecute call in the first test skips registering.
            /// </summary>
            public override bool IsSiteRegistered => SavedConnectionString != null;

            public override bool IsLicensed => Licensed;

            /// <summary>
            /// Read on each access; the empty default is what leads to the "not configured" log
            /// line when the setting is absent.
            /// </summary>
            protected override string RegistrationAddress => CloudAgentSettings.GetValue("RegistrationEndpoint", string.Empty, false);

            protected override RegistrationPayload GetRegistrationPayload(SiteIdentifier identifier)
            {
                var payload = new RegistrationPayload { SiteId = identifier.Value, DeviceType = "PME" };
                // The posted JSON nests this entry under Payload, where the first test reads it
                // back as Payload.Feature.
                payload.Payload["Feature"] = "PSW_Cloud_Agent";
                return payload;
            }

            protected override SiteIdentifier InitializeSiteIdentifier() => _site;

            protected override void SaveConnectionString(SecureString connectionString)
            {
                // The connection string is copied into unmanaged memory so it can be read as an
                // ordinary string; ZeroFreeGlobalAllocUnicode in finally wipes and frees that copy
                // even if the conversion throws.
                var ptr = Marshal.SecureStringToGlobalAllocUnicode(connectionString);
                try
                {
                    SavedConnectionString = Marshal.PtrToStringUni(ptr);
                }
                finally
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(ptr);
                }
            }
        }

        [Fact]
        public void Created_answer_stores_the_connection_string_and_lets_the_agent_run()
        {
            using (var endpoint = new RegistrationServer())
            {
                CloudTestHost.UseSettings("RegistrationEndpoint", endpoint.Address);
                var manager = new TestRegistrationManager();

                // With no saved connection string this first call registers, so the single call
                // both posts the request and stores the answer.
                Assert.True(manager.CanAgentExecute());

                Assert.Equal(RegistrationResult.Success, manager.LastResult);
                Assert.Equal(RegistrationServer.ConnectionStringFor(manager.SiteUrn), manager.SavedConnectionString);
                var posted = JObject.Parse(endpoint.Requests.Single());
                Assert.Equal(manager.SiteUrn, (string)posted["SiteId"]);
                Assert.Equal("PME", (string)posted["DeviceType"]);
                Assert.Equal("PSW_Cloud_Agent", (string)posted["Payload"]["Feature"]);

                // Registered: the next cycle runs without registering again.
                Assert.True(manager.CanAgentExecute());
                Assert.Single(endpoint.Requests);
            }
        }

        [Theory]
        [InlineData(HttpStatusCode.Conflict, RegistrationResult.BadRequest, "Site already registered.", 1440)]
        [InlineData(HttpStatusCode.ServiceUnavailable, RegistrationResult.ServiceUnavailable, "Unexpected response from server.", 60)]
        public async Task Other_status_fails_stores_nothing_and_delays_the_next_attempt(HttpStatusCode status, RegistrationResult expected, string detail, int delayMinutes)
        {
            // Conflict maps to BadRequest with a 1440-minute delay, and ServiceUnavailable to
            // ServiceUnavailable with a 60-minute delay.
            using (var endpoint = new RegistrationServer { Status = status })
            {
                var log = CloudTestHost.EnsureLog();
                CloudTestHost.UseSettings("RegistrationEndpoint", endpoint.Address);
                // Cleared after UseSettings, so only entries written during registration are
                // matched.
                log.Clear();
                var manager = new TestRegistrationManager();

                await manager.RegisterAgentAsync();

                Assert.Equal(expected, manager.LastResult);
                Assert.Null(manager.SavedConnectionString);
                Assert.Contains(log.Entries, e => e.Message.Contains(manager.SiteUrn) && e.Message.Contains(detail));

                // Runs inside the delay window, so it logs the delay instead of posting a second
                // request.
                await manager.RegisterAgentAsync();

                Assert.Single(endpoint.Requests);
                Assert.True(log.Contains($"Registration has been delayed for {delayMinutes} minutes."));
            }
        }

        [Fact]
        public async Task No_request_is_sent_without_an_endpoint_setting_or_a_licence()
        {
            using (var endpoint = new RegistrationServer())
            {
                var log = CloudTestHost.EnsureLog();
                // With no arguments there is no RegistrationEndpoint setting, so the address reads
                // as empty.
                CloudTestHost.UseSettings();
                log.Clear();

                await new TestRegistrationManager().RegisterAgentAsync();
                Assert.True(log.Contains("Registration address is not configured."));

                CloudTestHost.UseSettings("RegistrationEndpoint", endpoint.Address);
                // The address is valid but IsLicensed is false, so nothing is posted and
                // LastResult stays Unknown.
                var unlicensed = new TestRegistrationManager { Licensed = false };
                await unlicensed.RegisterAgentAsync();

                Assert.Empty(endpoint.Requests);
                Assert.Equal(RegistrationResult.Unknown, unlicensed.LastResult);
            }
        }
    }
}
