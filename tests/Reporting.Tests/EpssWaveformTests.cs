/*
 * Checks the EPSS battery waveform views over waveforms seeded as spEPSS_GetWaveformByID rows and
 * start lists seeded as spEPSS_GetStartWaveformInfo rows. Generator cases build their data through
 * GeneratorStarts, whose latest start spans two waveform records that the views join into one. UPS
 * cases use UpsStarts, which also passes the drop and recovery settings. Each test runs a view
 * provider, or the controller proxy by view name, then checks offsets, values, alignment,
 * differences and messages. Before each test the constructor clears the shared store and seeds the
 * time-zone names the views read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Framework.Common.Time;
using Framework.Interfaces.Time;
using IonDataApi;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Provider;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using ValreNex.Serialization;
using Xunit;
using static Reporting.Tests.EpssData;
using static Reporting.Tests.View;

namespace Reporting.Tests
{
    /// <summary>
    /// The EPSS battery waveform views: the generator's and the UPS's starts as waveforms (read by WaveformDataHelper from
    /// spEPSS_GetWaveformByID), aligned at their lowest points and compared with a reference waveform, and the start histories.
    /// </summary>
    [Collection(ReportingCollection.Name)]
    public sealed class EpssWaveformTests
    {
        /// <summary>
        /// Source id of the UPS cases; the waveform rows still carry GenMeter as SourceID, since
        /// Wave always writes that.
        /// </summary>
        private const int Ups = 5;
        /// <summary>
        /// Reference waveforms are stamped 30 days before Start, which the expectations show as
        /// 2026-01-31 09:00.
        /// </summary>
        private static readonly DateTime Reference = Start.AddDays(-30);

        /// <summary>
        /// Runs before every test, since xUnit creates a new instance for each.
        /// </summary>
        public EpssWaveformTests()
        {
            DataStore.Clear();
            SeedTimeZoneNames();
        }

        /// <summary>
        /// The views name the group's time zone by Framework.Common's WindowsTimeZones, which reads the names from the ION_Network
        /// database (SQL Server, absent here): its cache of the names of the UI language is given the Eastern zone's names.
        /// </summary>
        private static void SeedTimeZoneNames()
        {
            // The field is private and static, so reflection needs NonPublic | Static, and
            // GetValue takes null for the instance.
            var cache = (IDictionary<string, IDictionary<string, TimeZoneNameTriple>>)typeof(WindowsTimeZones)
                .GetField("TimeZoneNames", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The dictionary is shared by the whole process, so the write is made under a lock on
            // it.
            lock (cache)
            {
                // Keyed by the two-letter language of the current UI culture, so lookups under the
                // culture the tests run in find these names. The standard name is the one the
                // start history shows in DisplayName.
                cache[CultureInfo.CurrentUICulture.TwoLetterISOLanguageName] = new Dictionary<string, TimeZoneNameTriple>
                {
                    [Eastern] = new TimeZoneNameTriple { GenericName = "Eastern Time", StandardName = "Eastern Standard Time", DaylightName = "Eastern Daylight Time" }
                };
            }
        }

        /// <summary>A waveform record sampled at 10 Hz from <paramref name="first"/>: Int16 samples stored as (volts - 10) / 0.5 with Scale 0.5 and Offset 10.</summary>
        private static void Wave(int id, DateTime first, params double[] volts) => Row("spEPSS_GetWaveformByID", "@WaveformId", id, "ID", id, "SourceID", GenMeter,
            "TimeStampUTC", first, "QuantityID", Battery, "TimeOfTriggerUTC", first, "TimeOfFirstPointUTC", first, "SamplingFrequency", 10.0, "Scale", 0.5, "Offset", 10,
            "DataPointType", "Int16", "Samples", volts.SelectMany(v => BitConverter.GetBytes((short)Math.Round((v - 10) / 0.5))).ToArray());

        /// <summary>
        /// Lists the waveform ids of one start, comma-separated, for the generator meter's battery
        /// measurement at a UTC time; the start-history views read these rows.
        /// </summary>
        private static void StartInfo(string ids, DateTime utc) =>
            Row("spEPSS_GetStartWaveformInfo", "@SourceID", GenMeter, "@MeasurementID", Battery, "StartIDs", ids, "TimeStampUtc", utc);

        /// <summary>
        /// Maps one source to its waveform ids as strings, the shape taken by the selected-start
        /// and reference arguments.
        /// </summary>
        private static List<SerializableKeyValuePair<int, List<string>>> Ids(int source, params string[] ids) =>
            new List<SerializableKeyValuePair<int, List<string>>> { new SerializableKeyValuePair<int, List<string>> { Key = source, Value = ids.ToList() } };

        /// <summary>Generator 10's latest start (waveforms 12 and 13, one start in two parts), an older start (14) and reference waveform 30.</summary>
        private static GeneratorStartArgument GeneratorStarts(int lastStarts = 1, string reference = "30")
        {
            Fill();
            // Three starts plus the reference: 12 and 13 together at Start, 14 a day earlier, and
            // 30 at the reference time.
            StartInfo("12,13", Start); StartInfo("14", Start.AddDays(-1)); StartInfo("30", Reference);
            // At 10 Hz the samples are 100 ms apart, so waveform 13, starting 300 ms after 12,
            // continues it. Joined, the start reads 24, 20, 22, 23, 24, 24, with its lowest point
            // at 100 ms.
            Wave(12, Start, 24, 20, 22); Wave(13, Start.AddMilliseconds(300), 23, 24, 24); Wave(14, Start.AddDays(-1), 24, 10, 24);
            // Reference 30's lowest point, 21, is its third sample, at 200 ms.
            Wave(30, Reference, 24, 24, 21, 23, 24, 24);
            // NumberOfStarts sets how many of the latest starts are taken; the reference ids are
            // selected for the generator.
            return new GeneratorStartArgument { GroupArgument = new LogicalGroupArgument { LogicalGroupId = Group }, NumberOfStarts = lastStarts, SelectedReferenceWaveforms = Ids(Generator, reference) };
        }

        [Fact]
        public void BatteryWaveform_JoinsTheLatestStartsParts_DecodesTheSamples_AndAlignsItWithTheReferenceAtTheLowestPoint()
        {
            var result = Run(new BatteryWaveformViewProvider(), ("GeneratorStartArgument", GeneratorStarts()));

            // Aligning the lowest points shifts the joined start by 100 ms, so its 20 lands at 200
            // ms beside the reference's 21. Its offsets then run 100 to 600 and the reference's
            // run 0 to 500. Group and source names are printed only on the first row of each
            // six-row waveform.
            Assert.Equal("North Campus Gen A 12 100 24 False|12 200 20 False|12 300 22 False|12 400 23 False|12 500 24 False|12 600 24 False|" +
                "North Campus Gen A 30 0 24 True|30 100 24 True|30 200 21 True|30 300 23 True|30 400 24 True|30 500 24 True",
                string.Join("|", result.Table.Rows.Cast<System.Data.DataRow>().Select((r, i) => (i % 6 == 0 ? $"{r["ReportGroup"]} {r["LogicalSourceName"]} " : "") +
                    $"{r["WaveformId"]} {r["Offset"]} {Text(r["Value"])} {r["IsReference"]}")));
            Assert.Empty(result.Messages);
        }

        /// <summary>
        /// The header holds both first timestamps in group time, followed by offset, waveform,
        /// reference, difference and running sum. Differences start at the aligned lowest point,
        /// 200 ms, as reference less waveform: 21 − 20 = 1, then 1 and 1, so the sum reaches 3 by
        /// 400 ms and stays 3. Before 200 ms the difference is empty; at 600 ms, with no reference
        /// sample, it is 0.
        /// </summary>
        private const string Comparison = "2026-03-02 09:00 2026-01-31 09:00 0 _ 24 _ 0|100 24 24 _ 0|200 20 21 1 1|300 22 23 1 2|400 23 24 1 3|500 24 24 0 3|600 24 _ 0 3";

        /// <summary>
        /// Takes the two first timestamps from row 0 only, then appends the per-offset columns of
        /// every row.
        /// </summary>
        private static string ComparisonRows(ViewResult result) => Text(result.Table.Rows[0]["WaveformFirstTimestamp"]) + " " + Text(result.Table.Rows[0]["ReferenceWaveformFirstTimestamp"]) +
            " " + result.Rows("Offset", "WaveformValue", "ReferenceWaveformValue", "ValueDifference", "CumulativeDifference");

        [Fact]
        public void BatteryWaveformComparison_GivesTheReferenceLessTheWaveform_FromTheirAlignedLowestPointOn_InGroupTime()
        {
            var result = Run(new BatteryWaveformComparisonViewProvider(), ("GeneratorStartArgument", GeneratorStarts()));

            Assert.Equal(Comparison, ComparisonRows(result));
            // Every row must name the same source, waveform and reference; Distinct().Single()
            // fails if any row differs.
            Assert.Equal("Gen A 12 30", result.Rows("LogicalSourceName", "WaveformId", "ReferenceWaveformId").Split('|').Distinct().Single());
        }

        [Fact]
        public void BatteryWaveformComparison_LeavesOutAStartThatIsTheReference_AndSaysItHasNoData()
        {
            // the latest start is the reference waveform itself
            var result = Run(new BatteryWaveformComparisonViewProvider(), ("GeneratorStartArgument", GeneratorStarts(reference: "12,13")));

            // The start that equals its reference is dropped, leaving no rows; two message ids
            // follow, in this order.
            Assert.Equal(0, result.Table.Rows.Count);
            Assert.Equal(new[] { "Only one waveform was selected, the waveform that was specified in the selection was excluded. No waveforms matched the exclusion.", "No data for battery health" },
                result.MessageIds);
        }

        [Fact]
        public void BatteryWaveformExportComparison_TheGeneratorBatteryHealthView_FoundByNameThroughTheControllerProxy_GivesTheComparison()
        {
            var envelopes = new ArgumentEnvelopeCollection();
            // The argument travels as text from the view string serializer, inside an envelope
            // named after it, the way the proxy receives it.
            envelopes.Add(new ArgumentEnvelope("GeneratorStartArgument", ViewSerializerFactory.GetStringSerializer().Serialize(GeneratorStarts())));

            // The proxy finds the view by its name for the 'export' consumer.
            var table = new ControllerProxy().GetViewData("export", "ReportView_EPSS_BatteryWaveformExportComparison", envelopes);

            // The export comparison answers with the comparison view's table, named after that
            // view, holding the same rows.
            Assert.Equal("ReportView_EPSS_BatteryWaveformComparison", table.TableName);
            Assert.Equal(Comparison, ComparisonRows(new ViewResult { Table = table }));
        }

        /// <summary>UPS source 5's selected start (waveform 12) and reference (waveform 30), shown in Eastern time; a drop is 20 % within 3 samples, its recovery 95 % of the level before it.</summary>
        private static (string, object)[] UpsStarts(string reference = "12 12 9 10 12 12 12 12", string compared = "12 12 12 8 9 10 12 12")
        {
            // Turns space-separated text into volts with double.Parse.
            double[] Volts(string text) => text.Split(' ').Select(double.Parse).ToArray();
            Wave(12, Start, Volts(compared)); Wave(30, Reference, Volts(reference));
            // Uses the selected starts rather than the latest ones, comparing source 5's waveform
            // 12 against 30, with times in Eastern.
            var starts = new SourceWaveformInfoArgument { SourceId = Ups, TimeZoneId = Eastern, UseSelectedStarts = true, SelectedStartWaveforms = Ids(Ups, "12"), SelectedReferenceWaveforms = Ids(Ups, "30") };
            return new (string, object)[] { ("SourceWaveformInfoArgument", starts), ("WaveformDropPercentageArgument", 20.0), ("WaveformDropSampleSizeArgument", 3),
                ("WaveformDropRecoveryValueMultiplierArgument", 0.95) };
        }

        [Fact]
        public void UpsBatteryWaveform_GivesTheSelectedAndReferenceWaveforms_InTheSourcesTime_AlignedAtTheirDrops()
        {
            var result = Run(new UpsBatteryWaveformViewProvider(), UpsStarts());

            // The selected waveform drops from 12 to 8 (33 %) at its fourth sample, 300 ms. The
            // reference drops from 12 to 9 (25 %) at its third, 200 ms. So the reference is
            // shifted by 100 ms to run from 100 to 800, and the two drops meet at 300 ms.
            // Timestamp and source id are printed only on each waveform's first row.
            Assert.Equal("12 2026-03-02 09:00 5 0 12 False|12 100 12 False|12 200 12 False|12 300 8 False|12 400 9 False|12 500 10 False|12 600 12 False|12 700 12 False|" +
                "30 2026-01-31 09:00 5 100 12 True|30 200 12 True|30 300 9 True|30 400 10 True|30 500 12 True|30 600 12 True|30 700 12 True|30 800 12 True",
                string.Join("|", result.Table.Rows.Cast<System.Data.DataRow>().Select((r, i) => $"{r["WaveformId"]} " +
                    (i % 8 == 0 ? $"{Text(r["TimeStamp"])} {r["LogicalSourceId"]} " : "") + $"{r["Offset"]} {Text(r["Value"])} {r["IsReference"]}")));
        }

        [Fact]
        public void UpsBatteryWaveform_KeepsTheWholeOffsetOfSamplesBeyondASecond()
        {
            var result = Run(new UpsBatteryWaveformViewProvider(), UpsStarts("12 12 9 10 12 12 12 12 12 12 12 12", "12 12 12 8 9 10 12 12 12 12 12 12"));

            // With 12 samples, the tenth to twelfth rows sit past one second: 900, 1000 and 1100
            // ms for the selected waveform, and 1000 to 1200 for the shifted reference, counted in
            // whole milliseconds without wrapping at 1000.
            Assert.Equal("12 900 1000 1100|30 1000 1100 1200", string.Join("|", result.Table.Rows.Cast<System.Data.DataRow>().GroupBy(r => r["WaveformId"])
                .Select(g => $"{g.Key} " + string.Join(" ", g.Skip(9).Select(r => r["Offset"])))));
        }

        [Fact]
        public void UpsBatteryWaveformComparison_FindsEachDropAndRecovery_AndSaysTheBatteryDropsDeeperAndRecoversSlowerThanTheReference()
        {
            var result = Run(new UpsBatteryWaveformComparisonViewProvider(), UpsStarts());

            // Rows cover the union of both aligned ranges, 0 to 800, with an empty value where one
            // waveform has no sample.
            Assert.Equal("0 12 _|100 12 12|200 12 12|300 8 9|400 9 10|500 10 12|600 12 12|700 12 12|800 _ 12", result.Rows("Offset", "WaveformValue", "ReferenceWaveformValue"));
            var first = new ViewResult { Table = result.Table.Clone() };
            // A clone with the schema only and just row 0 imported, so Rows reads the drop columns
            // from the first row alone.
            first.Table.ImportRow(result.Table.Rows[0]);
            // The recovery target of 11.4 is 0.95 × the 12 V before the drop. Recovery time is the
            // recovery offset less the drop end offset: 500 − 300 = 200 for the reference and 600
            // − 300 = 300 for the selected waveform. In both, the drop spans 100 to 300 ms.
            Assert.Equal("True True 9 12 11.4 200 500 100 300|True True 8 12 11.4 300 600 100 300 _", first.Rows("ReferenceWaveformDropFound", "ReferenceWaveformDropRecoveryFound",
                    "ReferenceWaveformDropMinVoltage", "ReferenceWaveformDropMaxVoltage", "ReferenceWaveformDropRecoveryTarget", "ReferenceWaveformDropRecoveryTime",
                    "ReferenceWaveformDropRecoveryOffset", "ReferenceWaveformDropStartOffset", "ReferenceWaveformDropEndOffset") + "|" +
                first.Rows("WaveformDropFound", "WaveformDropRecoveryFound", "WaveformDropMinVoltage", "WaveformDropMaxVoltage", "WaveformDropRecoveryTarget",
                    "WaveformDropRecoveryTime", "WaveformDropRecoveryOffset", "WaveformDropStartOffset", "WaveformDropEndOffset", "DataAnalysisMessage"));
            // 11.11 % is (9 − 8) / 9, the deeper minimum measured against the reference's; 100 ms
            // is 300 − 200 of the two recovery times.
            Assert.Equal(string.Join(Environment.NewLine, "The voltage drop is 11.11% deeper than in the reference waveform.",
                    "The voltage recovery takes 100.00 ms longer than in the reference waveform.",
                    "Both the drop and the recovery are worse than in the reference waveform: the battery may need service."),
                result.Table.Rows[0]["BatteryAnalysisMessage"]);
            // Only the first row carries the analysis texts.
            Assert.True(result.Table.Rows.Cast<System.Data.DataRow>().Skip(1).All(r => r.IsNull("DataAnalysisMessage") && r.IsNull("BatteryAnalysisMessage")));
            Assert.Empty(result.Messages);
        }

        [Theory]
        [InlineData("12 12 11 11.5 12 12 12 12", "12 12 12 8 9 10 12 12", "No voltage drop was found in the reference waveform, so the battery cannot be compared with it.",
            "No Battery drop detected|No Battery recovery detected|No Battery recovery detected")]
        [InlineData("12 12 9 10 12 12 12 12", "12 12 12 11 11.5 12 12 12", "No voltage drop was found in this waveform.", "No Battery drop detected")]
        [InlineData("12 12 9 10 12 12 12 12", "12 12 12 8 9 10 11 11", "The voltage did not recover to 11.40 in this waveform.", "No Battery recovery detected")]
        public void UpsBatteryWaveformComparison_SaysWhichDropOrRecoveryIsNotFound(string reference, string compared, string analysis, string messages)
        {
            // In the first case the reference falls only from 12 to 11, about 8 % and under 20 %,
            // so it has no drop. In the second, the selected waveform's dip to 11 is no drop. In
            // the third, it drops but ends at 11, below the 11.4 target.
            var result = Run(new UpsBatteryWaveformComparisonViewProvider(), UpsStarts(reference, compared));

            Assert.Equal(analysis, result.Table.Rows[0]["DataAnalysisMessage"]);
            Assert.Equal(messages, string.Join("|", result.MessageIds));
        }

        [Fact]
        public void GeneratorStartHistory_ListsTheStartsOfTheGroupsGeneratorsWithBatteryHealth_LatestFirst_InGroupTime()
        {
            // Only the seeded start rows are needed here; the returned argument is not used.
            GeneratorStarts();

            var result = Run(new GeneratorStartHistoryViewProvider(), ("LogicalGroupIdArgument", new LogicalGroupArgument { LogicalGroupId = Group }));

            // Starts come latest first, and the two-part start keeps its ids together as '12,13'.
            Assert.Equal("12,13 10 Gen A 2026-03-02 14:00|14 10 Gen A 2026-03-01 14:00|30 10 Gen A 2026-01-31 14:00", result.Rows("GeneratorStartIds", "LogicalSourceId", "LogicalSourceName", "Timestamp"));
            // The expected text is built from 09:00 local with the running culture's long-date and
            // short-time formats, so it matches whatever culture runs the test. The zone name
            // comes from the cache seeded in the constructor.
            var local = new DateTime(2026, 3, 2, 9, 0, 0);
            Assert.Equal($"{local.ToLongDateString()} {local.ToShortTimeString()} (Eastern Standard Time)", result.Table.Rows[0]["DisplayName"]);
        }

        [Fact]
        public void GeneratorStartHistory_LeavesOutAnExcludedGenerator()
        {
            GeneratorStarts();

            // Excluding the group's only generator leaves no starts.
            var result = Run(new GeneratorStartHistoryViewProvider(), ("LogicalGroupIdArgument", new LogicalGroupArgument { LogicalGroupId = Group, ExcludedGeneratorIds = { Generator } }));

            Assert.Equal(0, result.Table.Rows.Count);
        }

        [Fact]
        public void GenericStartHistory_ListsTheStartsOfTheSourcesMeasurement_LatestFirst()
        {
            GeneratorStarts();
            // A start of another measurement, kW, on the same meter; id 99 must not appear in the
            // battery history.
            Row("spEPSS_GetStartWaveformInfo", "@SourceID", GenMeter, "@MeasurementID", Kw, "StartIDs", "99", "TimeStampUtc", Start);

            var result = Run(new GenericStartHistoryViewProvider(), ("SourceID", GenMeter), ("MeasurementID", Battery));

            // This view's rows carry no source name.
            Assert.Equal("12,13 1 _ 2026-03-02 14:00|14 1 _ 2026-03-01 14:00|30 1 _ 2026-01-31 14:00", result.Rows("GeneratorStartIds", "LogicalSourceId", "LogicalSourceName", "Timestamp"));
        }
    }
}
