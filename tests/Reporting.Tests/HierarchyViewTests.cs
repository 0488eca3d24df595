/*
 * Checks the source and measurement hierarchy views, and the lists that offer them, against rows
 * seeded in the shared DataStore. Results are compared through Tree, which writes each node's
 * text, item value and parent's text into one line. Source trees depend on the grouping asked for,
 * on multi-circuit meters and, when a team service is registered, on the user's teams. Measurement
 * trees depend on the hierarchy id, whose sign picks all or only logged measurements, on duplicate
 * nodes and on name preferences.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Framework.Common.Factory;
using Framework.Common.Factory.Test;
using Framework.Interfaces.DataSourceDrivers;
using Framework.Interfaces.Teams;
using Framework.Services;
using System.Linq;
using IonDataApi;
using ValreNex.Reporting.View.Provider;
using Xunit;
using static Reporting.Tests.View;

namespace Reporting.Tests
{
    /// <summary>The trees of sources and measurements that the report controls offer, and the lists of those trees.</summary>
    [Collection(ReportingCollection.Name)]
    public sealed class HierarchyViewTests
    {
        /// <summary>
        /// Clears the shared store before each test.
        /// </summary>
        public HierarchyViewTests()
        {
            DataStore.Clear();
        }

        /// <summary>Each node as its text, "=value" for an item and "&lt;parent text" under a parent; nodes separated by '|'.</summary>
        private static string Tree(DataTable table)
        {
            // Deleted rows are skipped, since reading a field of a deleted DataRow throws.
            var rows = table.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).ToList();
            // Finds the parent by BeadId; Single throws if the parent is missing or its id
            // repeats, so a broken link fails the test.
            string TextOf(object id) => rows.Single(r => Equals(r["BeadId"], id))["ItemDisplayText"].ToString();
            // Folder rows have no ItemValue and top-level rows no ParentBeadId, so either part is
            // left off: 'Main=1' is a top-level item, while 'BCPM.Panel=2<BCPM.Panel' is an item
            // under a folder.
            return string.Join("|", rows.Select(r => r["ItemDisplayText"] + (r.IsNull("ItemValue") ? "" : "=" + r["ItemValue"]) +
                (r.IsNull("ParentBeadId") ? "" : "<" + TextOf(r["ParentBeadId"]))));
        }

        [Theory]
        [InlineData("NoGrouping", "BCPM.Panel|Main=1|BCPM.Panel=2<BCPM.Panel|BCPM.Panel Ckt 1=3<BCPM.Panel|Feeder=4")]
        [InlineData("AllDevices", "BCPM.Panel|Main=1|BCPM.Panel=2<BCPM.Panel|BCPM.Panel Ckt 1=3<BCPM.Panel|Feeder=4")]
        [InlineData("Site", "Other|North|BCPM.Panel<North|Main=1<North|BCPM.Panel=2<BCPM.Panel|BCPM.Panel Ckt 1=3<BCPM.Panel|Feeder=4<Other")]
        public void SourceHierarchy_GroupsTheSourcesByTheChosenColumn_AndAMultiCircuitMetersCircuitsUnderIt(string hierarchy, string tree)
        {
            // BCPM is a multi-circuit type in MultiCircuitTypes.xml beside the view assembly
            foreach (var (id, name, site, type) in new[] { (1, "Main", "North", "ION7650"), (2, "BCPM.Panel", "North", "BCPM"), (3, "BCPM.Panel Ckt 1", "North", "Circuit"), (4, "Feeder", "", "PM800") })
            {
                Row("spDAL_GetSourceInfo", "SourceID", id, "SourceName", name, "SourceGroupName", "Plant", "Site", site, "SourceType", type, "DataSourceDeviceRepresentation", name);
            }

            var result = Run(new SourceHierarchyViewProvider(), ("HierarchyId", hierarchy));

            // No grouping and all devices give the same tree: the multi-circuit meter gets a
            // folder of its own name holding the meter and its circuit. By site, Feeder's empty
            // site falls into an 'Other' folder, and the meter's folder sits under North.
            Assert.Equal(tree, Tree(result.Table));
        }

        [Fact]
        public void SourceHierarchy_PutsACircuitUnderTheMeterOfTheLongestMatchingName_AndGivesTheSameTreeWhenAskedAgain()
        {
            // 'Panel10 Ckt 1' starts with both 'Panel1' and 'Panel10'.
            foreach (var (id, name, type) in new[] { (1, "Panel1", "BCPM"), (2, "Panel10", "BCPM"), (3, "Panel10 Ckt 1", "Circuit") })
            {
                Row("spDAL_GetSourceInfo", "SourceID", id, "SourceName", name, "SourceGroupName", "Plant", "Site", "North", "SourceType", type, "DataSourceDeviceRepresentation", name);
            }
            var provider = new SourceHierarchyViewProvider();
            // The circuit lands under Panel10, the longer match.
            const string tree = "Panel1|Panel10|Panel1=1<Panel1|Panel10=2<Panel10|Panel10 Ckt 1=3<Panel10";

            Assert.Equal(tree, Tree(Run(provider, ("HierarchyId", "NoGrouping")).Table));
            // A second run on the same provider instance must give the same tree.
            Assert.Equal(tree, Tree(Run(provider, ("HierarchyId", "NoGrouping")).Table));
        }

        [Fact]
        public void SourceHierarchy_ForATeamUser_KeepsOnlyTheDevicesTheUsersTeamsAreResponsibleFor_WhenTeamsAreOn()
        {
            foreach (var (id, name) in new[] { (1, "Main"), (4, "Feeder") })
            {
                Row("spDAL_GetSourceInfo", "SourceID", id, "SourceName", name, "SourceGroupName", "Plant", "Site", "North", "SourceType", "PM800", "DataSourceDeviceRepresentation", "DSR." + name);
            }

            var team = new Team(Guid.NewGuid(), "Feeders");
            var teams = new TeamService(new Dictionary<string, Team[]> { { "internal:database:7:operator", new[] { team } } });
            // The team is responsible for device 40 only.
            teams.SetTeamAccessToResource(team.Id, CommonRelationshipType.ResponsibleFor, new TeamResource(CommonResourceType.Device, 40L), false);
            var map = new DataSourceMapService();
            // Device 40 is named 'DSR.Feeder', the representation given to source 4, which ties
            // the team's device to that source.
            map.Devices.Add(new DsdDevice(40, "DSR.Feeder", "Feeder", true, "UTC"));
            // Registers both services through the ObjectRegistrar; the finally block resets
            // ObjectFactory.Resolver so later tests do not see them.
            var registrar = new ObjectRegistrar();
            registrar.RegisterInstance<ITeamService>(teams);
            registrar.RegisterInstance<IDataSourceMapService>(map);
            try
            {
                // The team's user keeps only Feeder, and a user with no team in the service keeps
                // nothing.
                Assert.Equal("Feeder=4", Tree(Run(new SourceHierarchyViewProvider(), ("HierarchyId", "NoGrouping"), ("UserId", "internal:database:7:operator")).Table));
                Assert.Equal(string.Empty, Tree(Run(new SourceHierarchyViewProvider(), ("HierarchyId", "NoGrouping"), ("UserId", "internal:database:8:somebody")).Table));

                // with teams off every device stays
                registrar.RegisterInstance<ITeamService>(new TeamService());
                Assert.Equal("Main=1|Feeder=4", Tree(Run(new SourceHierarchyViewProvider(), ("HierarchyId", "NoGrouping"), ("UserId", "internal:database:7:operator")).Table));
            }
            finally
            {
                ObjectFactory.Resolver = null;
            }
        }

        [Theory]
        [InlineData(49, "NoGrouping")]
        [InlineData(50, "Group")]
        public void SourceHierarchyList_OffersFourGroupings_TheDefaultByGroupFromTheConfiguredSourceCount(int sources, string defaultGrouping)
        {
            // The configured source count sets the default: 49 keeps NoGrouping, while 50 switches
            // to Group.
            Row("spDAL_GetSourceCount", "Count", sources);

            var result = Run(new SourceHierarchyListViewProvider());

            Assert.Equal("NoGrouping No Grouping|Group Group|Site Site|Type Type", result.Rows("HierarchyListId", "HierarchyListDisplay"));
            // Table.Select must return exactly one default row.
            Assert.Equal(defaultGrouping, Assert.Single(result.Table.Select("HierarchyIsDefault = true"))["HierarchyListId"]);
        }

        /// <summary>Hierarchy nodes of the hierarchy (database id): a power folder of a common and a custom measurement, a voltage folder of one.</summary>
        private static void MeasurementNodes(int hierarchy)
        {
            // Measurements 80 and 84 get product names and units; 84 also gets an engineering
            // name, used when preferences ask for it.
            Measurement(80, "Active Power", "kW");
            Measurement(84, "Voltage A-N", "V", engineeringName: "Vln a");
            void Node(int id, object parent, string name, object measurement, string prefix, string unit, string engineering = null, string descriptive = null) =>
                Row("spDAL_GetMeasurementHierarchyNodes", "@HierarchyId", hierarchy, "NodeID", id, "ParentID", parent, "NodeDisplayName", name, "MeasurementID", measurement,
                    "MeasurementPrefix", prefix, "MeasurementUnit", unit, "MeasurementEngineeringName", engineering, "MeasurementDescriptiveName", descriptive);
            Node(1, null, "Power", null, null, null);
            Node(2, 1, "kW a", 80, "k", "W");
            // Measurement 10001 is not among the seeded measurements, so its node supplies its own
            // descriptive name and unit.
            Node(3, 1, "kW custom", 10001, null, "W", "kW_tot", "Total kW");
            Node(4, null, "Voltage", null, null, null);
            Node(5, 4, "Vln a", 84, null, "V");
            // Node 2 again, this time under Voltage: this repeat is what the duplicate diagnostic
            // reports, and it stays out of the tree.
            Node(2, 4, "kW a again", 80, "k", "W");
        }

        [Fact]
        public void MeasurementHierarchy_GivesTheHierarchysNodes_NamedAsTheProductNamesTheMeasurementsWithUnits()
        {
            MeasurementNodes(5);

            var result = Run(new MeasurementHierarchyViewProvider(), ("HierarchyId", "5"));

            // Nodes are renamed as product name with unit, so 'kW a' becomes 'Active Power (kW)';
            // the custom node becomes 'Total kW (W)' from its descriptive name and unit.
            Assert.Equal("Power|Active Power (kW)=80<Power|Total kW (W)=10001<Power|Voltage|Voltage A-N (V)=84<Voltage", Tree(result.Table));
            var duplicate = Assert.Single(result.Messages);
            Assert.Equal("Diagnostic", duplicate.MessageType);
            Assert.StartsWith("A measurement node with ID=2 already exists.", duplicate.Description);
        }

        [Fact]
        public void MeasurementHierarchy_ForSources_KeepsTheirLoggedMeasurementsInEngineeringNames_AndDropsEmptyFolders()
        {
            MeasurementNodes(6);
            Logged(1, 84, new System.DateTime(2026, 1, 12), 230);
            Logged(2, 80, new System.DateTime(2026, 1, 12), 100);

            // -6 asks for hierarchy 6 with logged measurements only, filtered to source 1, with
            // preferences on.
            var result = Run(new MeasurementHierarchyViewProvider(), ("HierarchyId", "-6"), ("ItemFilter", new[] { "1" }), ("Preferences", true));

            // Source 1 logged only measurement 84, shown by its engineering name. The Power folder
            // is dropped as empty, since its measurement 80 is logged only by source 2.
            Assert.Equal("Voltage|Vln a (V)=84<Voltage", Tree(result.Table));
        }

        [Fact]
        public void MeasurementHierarchy_Simple_IsTheSimpleHierarchyOfThePlatform()
        {
            Measurement(80, "Active Power", "kW");
            // The simple hierarchy comes from SimpleMeasurementHierarchy rows, not from the
            // hierarchy-node procedure.
            Row("SimpleMeasurementHierarchy", "NodeID", 1, "ParentID", null, "NodeDisplayName", "Power", "MeasurementID", null, "MeasurementPrefix", null, "MeasurementUnit", null,
                "MeasurementEngineeringName", null, "MeasurementDescriptiveName", null);
            Row("SimpleMeasurementHierarchy", "NodeID", 2, "ParentID", 1, "NodeDisplayName", "kW", "MeasurementID", 80, "MeasurementPrefix", "k", "MeasurementUnit", "W",
                "MeasurementEngineeringName", null, "MeasurementDescriptiveName", null);

            // Id 99 selects the simple hierarchy.
            var result = Run(new MeasurementHierarchyViewProvider(), ("HierarchyId", "99"));

            Assert.Equal("Power|Active Power (kW)=80<Power", Tree(result.Table));
        }

        [Fact]
        public void MeasurementHierarchyList_OffersEachHierarchyWithAllAndWithLoggedMeasurements_ThenTheSimpleOne()
        {
            Row("spDAL_GetMeasurementHierarchies", "HierarchyID", 5, "HierarchyName", "Default");
            Row("spDAL_GetMeasurementHierarchies", "HierarchyID", 6, "HierarchyName", "Panels");

            var result = Run(new MeasurementHierarchyListViewProvider());

            // Each hierarchy appears with its positive id for all measurements and its negated id
            // for logged ones, followed by id 99 for the simple one; here -5 is the default.
            Assert.Equal(string.Join("|", "5 Default (All Measurements) False", "-5 Default (Logged Measurements) True", "6 Panels (All Measurements) False",
                    "-6 Panels (Logged Measurements) False", "99 Simple Measurements False"),
                result.Rows("HierarchyListId", "HierarchyListDisplay", "HierarchyIsDefault"));
        }
    }
}
