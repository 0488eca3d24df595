/*
 * Checks the views that return the rows of database procedures. Each test stores answer rows keyed
 * on the parameters the view should pass, runs one provider, and compares the mapped columns with
 * expected text. The constructor clears the store and adds two sources before each test. Answers
 * for other parameter values show that the view passes exactly the expected ones. The
 * stored-procedure tests also read back the arguments the view saves for a procedure and check
 * that they are removed once the view returns.
 */
using System;
using IonDataApi;
using ValreNex.Reporting.View.Provider;
using ValreNex.Reporting.View.ViewArguments;
using Xunit;
using static Reporting.Tests.View;

namespace Reporting.Tests
{
    /// <summary>The views that give the rows of a product database procedure: alarms, device status, report messages, any named procedure.</summary>
    [Collection(ReportingCollection.Name)]
    public sealed class ProcedureViewTests
    {
        /// <summary>
        /// 14:30 UTC is 09:30 in New York, 23:30 in Tokyo and 15:30 in western Europe in January.
        /// </summary>
        private static readonly DateTime AlarmTime = new DateTime(2026, 1, 12, 14, 30, 0, DateTimeKind.Utc);

        public ProcedureViewTests()
        {
            DataStore.Clear();
            Source(1, "Main");
            Source(2, "Feeder");
        }

        [Fact]
        public void AlarmHistory_GivesTheAlarmsOfTheSourcesRangeAndPriorityRanges_InReportTime()
        {
            // The view passes the local day as UTC bounds, 05:00 to 05:00. It passes the priority
            // ranges as comma lists of lower and upper bounds, matched by position.
            void Alarm(string low, string high, string effect) => Row("spDAL_GetAlarms", "@SourceIDs", "1,2", "@StartDatesUtc", "2026-01-12 05:00:00",
                "@EndDatesUtc", "2026-01-13 05:00:00", "@LowPriorities", low, "@HighPriorities", high,
                "SourceId", 2, "TimestampUtc", AlarmTime, "Priority", 200, "Cause", "Vln a", "CauseValue", "250", "Effect", effect, "EffectValue", "ON");
            // The ranges 192-255 and 64-127, in argument order.
            Alarm("192,64", "255,127", "Over Voltage");
            Alarm("0", "255", "Any Priority"); // the answer to other priority ranges

            var result = Run(new AlarmHistoryViewProvider(), ("MultipleSources", Sources(1, 2)),
                ("DateRange", Range(new DateTime(2026, 1, 12), new DateTime(2026, 1, 13))),
                ("MultiplePriorityRanges", new[] { new PriorityRange { LowerBound = 192, UpperBound = 255 }, new PriorityRange { LowerBound = 64, UpperBound = 127 } }));

            // SourceId 2 names Feeder; only the matching answer comes back, shifted to New York
            // time.
            Assert.Equal("Feeder 2026-01-12 09:30 America/New_York 200 Vln a 250 Over Voltage ON",
                result.Rows("SourceName", "Timestamp", "TimeZoneKey", "Priority", "Cause", "CauseValue", "Effect", "EffectValue"));
        }

        [Fact]
        public void DeviceStatus_GivesEachDevice_WithItsPortStatusNamedAsASiteStatus()
        {
            // The view renames "Port Blocked" as "Site Blocked", and "Port Available" likewise.
            Row("spDAL_GetDeviceStatus", "DeviceId", 1, "DeviceName", "Site.Main", "DeviceType", "ION7650", "DeviceSite", "North", "DeviceSiteStatus", "Port Blocked", "DeviceEnabled", "True");
            Row("spDAL_GetDeviceStatus", "DeviceId", 2, "DeviceName", "Site.Feeder", "DeviceType", "PM800", "DeviceSite", "North", "DeviceSiteStatus", "Port Available", "DeviceEnabled", "False");

            var result = Run(new DeviceStatusViewProvider());

            Assert.Equal("1 Site.Main ION7650 North Site Blocked True|2 Site.Feeder PM800 North Site Available False",
                result.Rows("DeviceId", "DeviceName", "DeviceType", "DeviceSite", "DeviceSiteStatus", "DeviceEnabled"));
        }

        /// <summary>
        /// The zone comes from whichever argument is given: New York from the date range, Tokyo
        /// from the period, or the named time zone id. With none, the expected time is computed in
        /// the machine's local zone.
        /// </summary>
        [Theory]
        [InlineData("DateRange", "2026-01-12 09:30")]
        [InlineData("PeriodOverPeriod", "2026-01-12 23:30")]
        [InlineData("TimeZoneId", "2026-01-12 15:30")]
        [InlineData(null, null)]
        public void Messages_GivesTheReportsMessages_InTheTimeZoneOfItsDateRangePeriodsOrTimeZone(string zoneArgument, string serverTime)
        {
            // Messages of two reports are stored; only R1's, with ID 7, should come back.
            foreach (string report in new[] { "R1", "R2" })
            {
                Row("spDAL_GetReportMessages", "@ReportId", report, "ID", report == "R1" ? 7 : 8, "TimestampUTC", AlarmTime, "Priority", 3, "Source", "ReportEngine",
                    "SourceType", "Report", "Target", report, "Category", "Rendering", "Description", "Rendered " + report, "Computer", "pme",
                    "Details", "E1", "ExceptionDetails", "none");
            }
            // When the argument name is null, the zone is built but never passed.
            object zone = zoneArgument == "DateRange" ? Range(new DateTime(2026, 1, 12), new DateTime(2026, 1, 13))
                : zoneArgument == "PeriodOverPeriod" ? new PeriodOverPeriodArgument { SelectedTimeZone = DateRangeArgument.TimeZoneType.Custom, TimeZoneId = "Tokyo Standard Time" }
                : (object)"W. Europe Standard Time";
            var arguments = zoneArgument == null ? new[] { ("ReportId", (object)"R1") } : new[] { ("ReportId", (object)"R1"), (zoneArgument, zone) };

            var result = Run(new MessagesViewProvider(), arguments);

            // Details and ExceptionDetails come back as ExceptionId and Exception.
            Assert.Equal("7 R1 Report Rendering Rendered R1 E1 none " + (serverTime ?? Text(TimeZoneInfo.ConvertTimeFromUtc(AlarmTime, TimeZoneInfo.Local))),
                result.Rows("MessageId", "ReportId", "Type", "Category", "Description", "ExceptionId", "Exception", "TimestampServer"));
        }

        [Fact]
        public void StoredProcedure_RunsTheNamedProcedureForTheReport_AndThenCleansUpItsArguments()
        {
            Row("Custom_EnergyByBuilding", "@aReportID", "R1", "Building", "North", "kWh", 250.0);
            Row("Custom_EnergyByBuilding", "@aReportID", "R2", "Building", "South", "kWh", 75.0);

            var result = Run(new StoredProcedureViewProvider(), ("ProcedureName", "Custom_EnergyByBuilding"), ("ReportId", "R1"), ("MultipleSources", Sources(1, 2)));

            Assert.Equal("Custom_EnergyByBuilding", result.Table.TableName);
            Assert.Equal("North 250", result.Rows("Building", "kWh"));
            // The argument rows saved for the call are gone once the view returns.
            Assert.Empty(DataStore.Rows("spRVW_SprocViewProvider_Argument"));
        }

        [Fact]
        public void StoredProcedure_SavesEachExtraArgument_AsTheProcedureReadsIt()
        {
            // a procedure that reads back the arguments saved for it
            var result = Run(new StoredProcedureViewProvider(), ("ProcedureName", "spRVW_SprocViewProvider_Argument"), ("ReportId", "R1"),
                ("MultipleSources", Sources(1, 2)), ("MultipleMeasurements", Measurements(10)),
                ("DateRange", Range(new DateTime(2026, 1, 12), new DateTime(2026, 1, 13, 6, 30, 0))), ("Title", "North building"));

            // One row per source id and measurement id, three for the date range (local start,
            // local end and the Windows id of its zone), and one for Title with no property, shown
            // as _.
            Assert.Equal(string.Join("|", "R1 MultipleSources SourceID 1", "R1 MultipleSources SourceID 2", "R1 MultipleMeasurements MeasurementID 10",
                    "R1 DateRange StartDate 2026-01-12 00:00:00", "R1 DateRange EndDate 2026-01-13 06:30:00", "R1 DateRange TimeZone Eastern Standard Time",
                    "R1 Title _ North building"),
                result.Rows("aReportID", "aName", "aProperty", "aValue"));
        }

        [Fact]
        public void StoredProcedure_SavesADateRangeGivenInJson_AsOneGivenInXml()
        {
            // The same range as the XML test, given as ticks with a custom zone; the doubled
            // braces give literal ones.
            string json = $"{{\"StartDateTicks\":{new DateTime(2026, 1, 12).Ticks},\"EndDateTicks\":{new DateTime(2026, 1, 13, 6, 30, 0).Ticks},\"SelectedTimeZone\":\"Custom\",\"CustomTimeZoneName\":\"Eastern Standard Time\"}}";

            var result = Run(new StoredProcedureViewProvider(), ("ProcedureName", "spRVW_SprocViewProvider_Argument"), ("ReportId", "R1"), ("DateRange", json));

            // The same three rows that a range given in XML saves.
            Assert.Equal("R1 DateRange StartDate 2026-01-12 00:00:00|R1 DateRange EndDate 2026-01-13 06:30:00|R1 DateRange TimeZone Eastern Standard Time",
                result.Rows("aReportID", "aName", "aProperty", "aValue"));
        }
    }
}
