/*
 * Drives the alarm viewer through ViewerRequest, which takes a method, a path and an optional body
 * or posted file. It exposes the status code, redirect location, action result and body. The
 * constructor, run for each test, empties the data store and loads IonData.json from the output
 * folder. It then registers the engine, locator, logger, configuration service and team service in
 * a registrar kept as a field, so a test can register another team service.
 * PmeAuthorizeAttribute.SettingsPrefix picks the configured user that requests run as; when unset,
 * requests act as "supervisor", as the acknowledgements show. Dispose resets it together with the
 * resolver.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using Applications.Web.AlarmViewer;
using Applications.Web.Models;
using Applications.Web.Mvc.Filters;
using Framework.Common.ClientServices;
using Framework.Common.Factory;
using Framework.Common.Factory.Test;
using Framework.Interfaces.Configuration;
using Framework.Interfaces.Diagnostic;
using Framework.Interfaces.Inventory;
using Framework.Interfaces.ProviderEngine;
using Framework.Interfaces.Teams;
using Framework.Services;
using IonDataApi;
using ValreNex.SystemLog;
using Xunit;

namespace Alarms.Tests
{
    /// <summary>
    /// The alarm viewer (007): its pages and data actions as MVC serves them, over the site's data file in the data
    /// API's store, the provider engine (the licence refuses), the configuration store and the team service stand-ins.
    /// The users and privileges are the test's settings (App.config): "AlarmViewer" a supervisor, "Operator" a user
    /// without the viewer's privileges, "TeamUser" a supervisor of one team.
    /// </summary>
    [Collection(SoftwareAlarmsCollection.Name)]
    public sealed class AlarmViewerTests : IDisposable
    {
        /// <summary>
        /// JavaScriptSerializer reads JSON numbers as int and arrays as ArrayList, which is why
        /// results are compared with object arrays of ints and cast to ArrayList.
        /// </summary>
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        /// <summary>
        /// Kept after construction so a test can register a different ITeamService.
        /// </summary>
        private readonly ObjectRegistrar _registrar = new ObjectRegistrar();

        public AlarmViewerTests()
        {
            DataStore.Clear();
            // The data file is taken from the test's output folder.
            DataStore.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IonData.json"));
            _registrar.RegisterInstance<IRequest>(new ProviderEngineService());
            _registrar.RegisterType<IServiceLocator, Framework.Common.ClientServices.ServiceLocator>();
            _registrar.RegisterInstance<ILogger>(new SystemLogWriter());
            _registrar.RegisterInstance<IConfigurationService>(new ConfigurationService());
            _registrar.RegisterInstance<ITeamService>(new TeamService());
        }

        public void Dispose()
        {
            // SettingsPrefix is static, so a user chosen by one test would otherwise carry into
            // the next.
            PmeAuthorizeAttribute.SettingsPrefix = null;
            ObjectFactory.Resolver = null;
        }

        private static List<Dictionary<string, object>> List(ViewerRequest request) => Json.Deserialize<List<Dictionary<string, object>>>(request.Body);

        private static Dictionary<string, object> Object(ViewerRequest request) => Json.Deserialize<Dictionary<string, object>>(request.Body);

        /// <summary>
        /// Takes the "Id" of each item in the order the action returned them.
        /// </summary>
        private static IEnumerable<object> Ids(ViewerRequest request) => List(request).Select(item => item["Id"]);

        /// <summary>
        /// Covers priorities 0 to 255. A filter without any priority range returns no alarms.
        /// </summary>
        private const string AllPriorities = "\"PriorityFilter\":[{\"Start\":0,\"End\":255}]";

        [Fact]
        public void Home_ChecksThePrivilegeThenTheLicence_AndTheErrorPageShowsWhy()
        {
            // The empty path reaches the home page, which redirects because the licence check
            // fails.
            var home = new ViewerRequest("GET", "");
            Assert.Equal(302, home.StatusCode);
            Assert.StartsWith("/Error?title=Not%20licensed", home.RedirectLocation);

            PmeAuthorizeAttribute.SettingsPrefix = "Operator";
            // The Operator is refused as not authorized even though the licence would fail too, so
            // the privilege check comes first.
            Assert.StartsWith("/Error?title=Not%20authorized", new ViewerRequest("GET", "Home/Index").RedirectLocation);

            // The error page builds its model from the query string, decoded.
            var error = new ViewerRequest("GET", "Error?title=Not%20licensed&message=Ask&tryAgainUri=http%3A%2F%2F127.0.0.1%2F");
            var view = Assert.IsType<ViewResult>(error.Result);
            Assert.Equal("~/Views/Error/_Error.cshtml", view.MasterName);
            var model = Assert.IsType<ErrorMessageModel>(view.Model);
            Assert.Equal("Not licensed Ask http://127.0.0.1/", $"{model.Title} {model.Message} {model.TryAgainUri}");
        }

        [Fact]
        public void Alarms_FilteredByIncidentDefinitionIdAndEvent_AndTheirCategories()
        {
            // Results come in descending id order; narrowing the types to ALM_SETPOINT drops alarm
            // 3.
            Assert.Equal(new object[] { 3, 2, 1 }, Ids(new ViewerRequest("POST", "data/alarms", "{" + AllPriorities + ",\"AlarmTypes\":[\"ALM_SETPOINT\",\"ALM_SAG\"]}")));
            Assert.Equal(new object[] { 2, 1 }, Ids(new ViewerRequest("POST", "data/alarms", "{" + AllPriorities + ",\"AlarmTypes\":[\"ALM_SETPOINT\"]}")));
            Assert.Empty(List(new ViewerRequest("POST", "data/alarms", "{\"AlarmTypes\":[\"ALM_SETPOINT\"]}"))); // no priorities chosen
            // Incident 1 gives alarms 2 and 1, and definition 3 gives alarm 3.
            Assert.Equal(new object[] { 2, 1 }, Ids(new ViewerRequest("POST", "data/alarms/incidentid", "{\"incidentIds\":[1],\"includeEvents\":false,\"includePQEvents\":false,\"pageSize\":10,\"pageNumber\":1}")));
            Assert.Equal(new object[] { 3 }, Ids(new ViewerRequest("POST", "data/alarms/alarmdefinitionid", "{\"alarmDefinitionId\":3,\"pageSize\":10,\"pageNumber\":1,\"includeEvents\":false,\"includePQEvents\":true}")));
            // With includeEvents true, alarm 1 comes back with its two events.
            var byId = Object(new ViewerRequest("POST", "data/alarm/alarmId", "{\"alarmId\":1,\"includeEvents\":true,\"includePQEvents\":false}"));
            Assert.Equal(2, ((System.Collections.ArrayList)byId["Events"]).Count);
            // Event 3 leads to alarm 2.
            Assert.Equal(2, Object(new ViewerRequest("POST", "data/alarm/eventId", "{\"eventId\":3,\"includeEvents\":false,\"includePQEvents\":false}"))["Id"]);
            Assert.Contains("ALM_SAG", List(new ViewerRequest("GET", "data/alarmCategories")).Select(c => c["Type"]));
        }

        [Fact]
        public void Alarms_OfATeamUser_AreThoseOfTheTeamsDevices_WhenTeamsAreOn()
        {
            var team = new Guid("6c0e1f7a-2b1d-4c8e-9a55-0d1e2f3a4b5c");
            // The team gets access to device 2 only.
            var teams = new TeamService(new Dictionary<string, Team[]>());
            teams.SetTeamAccessToResource(team, CommonRelationshipType.AccessTo, new TeamResource(CommonResourceType.Device, 2), false);
            // Registered after the constructor's team service; the test relies on this one being
            // resolved.
            _registrar.RegisterInstance<ITeamService>(teams);
            PmeAuthorizeAttribute.SettingsPrefix = "TeamUser";

            // The team user sees only alarm 3 out of the three.
            Assert.Equal(new object[] { 3 }, Ids(new ViewerRequest("POST", "data/alarms", "{" + AllPriorities + ",\"AlarmTypes\":[\"ALM_SETPOINT\",\"ALM_SAG\"]}")));
        }

        [Fact]
        public void AlarmDefinitions_AndTheStatusBannersCounts()
        {
            Assert.Equal(new object[] { 3, 2, 1 }, Ids(new ViewerRequest("POST", "data/alarmdefinitions", "{" + AllPriorities + ",\"AlarmTypes\":[\"ALM_SETPOINT\",\"ALM_SAG\"]}")));
            // A single definition is read by the id in its path.
            Assert.Equal("Over Current", Object(new ViewerRequest("GET", "data/alarmDefinition/alarmDefinitionId/2"))["Effect"]);

            var counts = Object(new ViewerRequest("GET", "data/alarmStatus"));
            // The counts come from the loaded data file: one active alarm and three
            // unacknowledged.
            Assert.Equal("1 active, 3 unacknowledged", $"{counts["ActiveCount"]} active, {counts["UnacknowledgedCount"]} unacknowledged");
        }

        [Fact]
        public void Incidents_NeedThePrivilege_AndComeFilteredByIdWithTheirDefinitionsAndCategories()
        {
            Assert.Equal(new object[] { 2, 1 }, Ids(new ViewerRequest("POST", "data/incidents", "{" + AllPriorities + ",\"IncidentTypes\":[\"INC_GENERIC\",\"INC_POWER_QUALITY\"]}")));
            Assert.Equal("INC_POWER_QUALITY", Object(new ViewerRequest("GET", "data/incident/incidentId/2"))["Type"]);
            // The body is the raw JSON list of incident 1's definition ids.
            Assert.Equal("[1,2]", new ViewerRequest("GET", "data/incidentalarmdefinitions/1").Body);
            Assert.Equal(2, List(new ViewerRequest("GET", "data/incidentCategories")).Count);

            PmeAuthorizeAttribute.SettingsPrefix = "Operator";
            // Without the privilege, the incident list is empty rather than refused, while a
            // single incident answers 404.
            Assert.Empty(List(new ViewerRequest("POST", "data/incidents", "{" + AllPriorities + ",\"IncidentTypes\":[\"INC_GENERIC\"]}")));
            Assert.Equal(404, new ViewerRequest("GET", "data/incident/incidentId/2").StatusCode);
        }

        [Fact]
        public void EventsBurstsWaveformsPQEventsAndQuantitySets()
        {
            Assert.Equal(new object[] { 5, 4, 2, 3, 1 }, Ids(new ViewerRequest("POST", "data/events", "{" + AllPriorities + "}")));
            // The first burst's first series has three data points.
            Assert.Equal(3, ((System.Collections.ArrayList)((Dictionary<string, object>)((System.Collections.ArrayList)List(new ViewerRequest("POST", "data/bursts", "{\"IncludeBurstData\":true}"))[0]["Series"])[0])["DataPoints"]).Count);
            Assert.Equal("Site.Feeder", List(new ViewerRequest("POST", "data/waveforms", "{}")).Single()["SourceName"]);
            Assert.Equal(3, Object(new ViewerRequest("GET", "data/pqEvent/pqEventId/1"))["AlarmId"]);
            Assert.Equal(1, Object(new ViewerRequest("GET", "data/pqEvent/incidentId/2"))["Id"]);
            Assert.Equal(new object[] { "Current", "Voltage" }, List(new ViewerRequest("GET", "data/quantitySets")).Select(s => s["Name"]));
        }

        [Fact]
        public void Acknowledge_ByIncidentsAndByDefinitions_ShowsInTheAcknowledgements()
        {
            // Acknowledging incident 1 answers 3 and acknowledging definition 3 answers 2, each in
            // the body.
            Assert.Equal("3", new ViewerRequest("POST", "data/acknowledge/incidentids", "{\"ids\":[1],\"comment\":\"seen\"}").Body);
            Assert.Equal("2", new ViewerRequest("POST", "data/acknowledge/alarmdefinitions", "{\"ids\":[3],\"comment\":\"sag checked\"}").Body);

            var acknowledgements = List(new ViewerRequest("GET", "data/acknowledgments?AlarmDefinitionIds=1&AlarmDefinitionIds=3"));
            // Definition 3's later acknowledgement comes first, and both are recorded under the
            // "supervisor" user.
            Assert.Equal(new[] { "3 supervisor sag checked", "1 supervisor seen" }, acknowledgements.Select(a => $"{a["AlarmDefinitionId"]} {a["UserName"]} {a["Comment"]}"));
            // Once both acknowledgements are in, no active alarm is left unacknowledged.
            Assert.Equal(0, Object(new ViewerRequest("GET", "data/alarmStatus"))["ActiveUnacknowledgedCount"]);

            PmeAuthorizeAttribute.SettingsPrefix = "Operator";
            // The Operator may not acknowledge, so the request is refused with 403.
            Assert.Equal(403, new ViewerRequest("POST", "data/acknowledge/incidentids", "{\"ids\":[2],\"comment\":\"\"}").StatusCode);
        }

        [Fact]
        public void SavedAlarmViews_AreSavedListedReadAndDeleted()
        {
            // The view's Value is a JSON text nested inside the request's JSON, so its quotes are
            // escaped twice. The saved view comes back with the identifier "User Alarm View".
            var saved = new ViewerRequest("POST", "view/save", "{\"config\":{\"Key\":\"my-view\",\"UserId\":\"supervisor\",\"Value\":\"{\\\"columns\\\":[\\\"Source\\\"]}\"}}");
            Assert.Equal("User Alarm View", Object(saved)["Identifier"]);
            Assert.Equal(new object[] { "my-view" }, List(new ViewerRequest("GET", "view/all")).Select(v => v["Key"]));
            Assert.Equal("{\"columns\":[\"Source\"]}", Object(new ViewerRequest("GET", "view/my-view"))["Value"]);

            // another user's view is not saved over by a user without the privilege to edit any
            var other = new ViewerRequest("POST", "view/save", "{\"config\":{\"Key\":\"their-view\",\"UserId\":\"someone\",\"Value\":\"{}\"}}");
            // The view belongs to "someone", not the calling user, so saving it is refused with
            // 403.
            Assert.Equal(403, other.StatusCode);

            // Deleting by the ids query removes the view, after which the list is empty and
            // reading it answers 404.
            new ViewerRequest("DELETE", "view/delete?ids=my-view");
            Assert.Empty(List(new ViewerRequest("GET", "view/all")));
            Assert.Equal(404, new ViewerRequest("GET", "view/my-view").StatusCode);
        }

        [Fact]
        public void SavedAlarmViews_StillAnswer_WhenTheServiceInventoryIsReloadedAfterItsMinute()
        {
            // Registers the service inventory from the output folder. Reflection then moves the
            // private static update time two minutes back, so the next request finds the inventory
            // too old and reloads it. Renaming that field breaks this test.
            MvcApplication.RegisterServiceInventory(AppDomain.CurrentDomain.BaseDirectory);
            // what each new service factory finds once the inventory is a minute old: it reloads it
            typeof(ServiceInventoryLoader).GetField("_lastInventoryUpdateTicks", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, DateTime.UtcNow.AddMinutes(-2).Ticks);

            // The request still answers 200 with an empty list, and the inventory's age is back
            // under a minute.
            var all = new ViewerRequest("GET", "view/all");
            Assert.Equal(200, all.StatusCode);
            Assert.Empty(List(all));
            Assert.True(ServiceInventoryLoader.InventoryAge < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void AudioMedia_IsStoredWithinTheLimit_AndAnOversizedOrWrongFileIsRefused()
        {
            // 8000 samples make a 16,044-byte file: a 44-byte header plus 16,000 data bytes. The
            // upload is accepted, and reading it back gives the same bytes.
            var wave = Wave(8000);
            var upload = new ViewerRequest("POST", "Media/audio", file: new PostedFile("beep.wav", "audio/wav", wave));
            Assert.Equal("[\"beep.wav\"]", upload.Body);
            Assert.Equal(wave, new ViewerRequest("GET", "Media/audio/beep.wav").BodyBytes);

            // 1,100,000 samples make 2,200,044 bytes, which is refused with 413. A text file is
            // refused with 400.
            Assert.Equal(413, new ViewerRequest("POST", "Media/audio", file: new PostedFile("big.wav", "audio/wav", Wave(1100000))).StatusCode);
            Assert.Equal(400, new ViewerRequest("POST", "Media/audio", file: new PostedFile("notes.txt", "text/plain", new byte[20000])).StatusCode);
            // The uploaded file is deleted again.
            new ViewerRequest("DELETE", "Media/audio/beep.wav");
        }

        // A mono 16-bit PCM wave file of the given count of samples at 8 kHz
        private static byte[] Wave(int samples)
        {
            // Writes a standard RIFF WAVE header followed by the sample data.
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size counts everything after its first 8 bytes: "WAVE", the 24-byte
                // format chunk and the 8-byte data chunk header make 36, plus 2 bytes per sample.
                writer.Write(36 + samples * 2);
                writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
                // Format chunk size 16, format 1 (PCM), 1 channel and 8000 samples per second.
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(8000);
                // Byte rate 8000 × 2 bytes = 16000, block align 2 and 16 bits per sample.
                writer.Write(16000);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
                // The data size is 2 bytes per sample.
                writer.Write(samples * 2);
                // Every sample byte is the same value, so only the sample count sets the file's
                // size.
                writer.Write(Enumerable.Repeat((byte)0x10, samples * 2).ToArray());
                return stream.ToArray();
            }
        }
    }
}
