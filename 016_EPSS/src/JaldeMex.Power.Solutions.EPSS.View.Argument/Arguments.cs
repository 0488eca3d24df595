// The arguments of the EPSS views: plain classes that the view serializer writes and reads (XML or JSON).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using ValreNex.Reporting.View.ViewArguments;

namespace JaldeMex.Power.Solutions.EPSS.View.Argument
{
    /// <summary>A key and value that the XML serializer can write (KeyValuePair it cannot).</summary>
    public struct SerializableKeyValuePair<TKey, TValue>
    {
        public TKey Key { get; set; }

        public TValue Value { get; set; }
    }

    /// <summary>An EPSS group and the generators, transfer switches and equipment left out of the report.</summary>
    public class LogicalGroupArgument
    {
        public int LogicalGroupId { get; set; }

        public List<int> ExcludedGeneratorIds { get; set; } = new List<int>();

        public List<int> ExcludedTransferSwitchIds { get; set; } = new List<int>();

        public List<int> ExcludedEquipmentIds { get; set; } = new List<int>();

        /// <summary>
        /// A null list counts as empty. null?.Count &gt; 0 is false, so both Has properties are
        /// false.
        /// </summary>
        public bool HasExcludedGenerators => ExcludedGeneratorIds?.Count > 0;

        public bool HasExcludedTransferSwitches => ExcludedTransferSwitchIds?.Count > 0;

        /// <summary>
        /// The == true turns a null list into false, so a null list excludes nothing. The same
        /// holds for the two methods below.
        /// </summary>
        public bool IsGeneratorExcluded(int logicalSourceId) => ExcludedGeneratorIds?.Contains(logicalSourceId) == true;

        public bool IsTransferSwitchExcluded(int logicalSourceId) => ExcludedTransferSwitchIds?.Contains(logicalSourceId) == true;

        public bool IsEquipmentExcluded(int logicalSourceId) => ExcludedEquipmentIds?.Contains(logicalSourceId) == true;
    }

    /// <summary>
    /// The run a report is about: a detected run of the store (RunId; 0 for the group's latest) or the time from Start to End,
    /// whether the run is judged as a utility power outage (else as a test), and the time zone its times are shown in.
    /// </summary>
    public class RunInformationArgument
    {
        /// <summary>
        /// This must equal the literal "RunInformation" that the view definitions list; changing
        /// only this constant breaks the match. The same holds for the ArgumentName constants
        /// below.
        /// </summary>
        public const string ArgumentName = "RunInformation";

        public LogicalGroupArgument GroupArgument { get; set; } = new LogicalGroupArgument();

        public bool UseDetectedRun { get; set; }

        public int RunId { get; set; }

        /// <summary>
        /// XmlSerializer cannot write DateTimeOffset, so Start and End travel as StartText and
        /// EndText.
        /// </summary>
        [XmlIgnore]
        public DateTimeOffset Start { get; set; }

        [XmlIgnore]
        public DateTimeOffset End { get; set; }

        /// <summary>Start as the XML serializer writes it (ISO 8601 with offset).</summary>
        [XmlElement("Start")]
        public string StartText { get => Start.ToString("o"); set => Start = DateTimeOffset.Parse(value, CultureInfo.InvariantCulture); }

        /// <summary>
        /// Parsing the round-trip "o" text keeps the offset, so End reads back the same instant and
        /// offset it was written with.
        /// </summary>
        [XmlElement("End")]
        public string EndText { get => End.ToString("o"); set => End = DateTimeOffset.Parse(value, CultureInfo.InvariantCulture); }

        public RunReason RunReason { get; set; }

        public bool IsPowerOutageMode { get; set; }

        public DateRangeArgument.TimeZoneType SelectedTimeZone { get; set; }

        /// <summary>Start to End as a date range: in the server's local time when that is the selected zone, else in UTC.</summary>
        public DateRangeArgument CreateDateRangeArgument()
        {
            // Local and ServerLocalTime both become ServerLocalTime, and every other zone, Device
            // included, becomes UTC. LocalDateTime converts to the server's zone whatever the
            // offset of Start and End. For example, 10:00 at +02:00 gives the ticks of 08:00 in
            // UTC.
            bool local = SelectedTimeZone == DateRangeArgument.TimeZoneType.ServerLocalTime || SelectedTimeZone == DateRangeArgument.TimeZoneType.Local;
            return new DateRangeArgument
            {
                SelectedTimeZone = local ? DateRangeArgument.TimeZoneType.ServerLocalTime : DateRangeArgument.TimeZoneType.UTC,
                StartDateTicks = (local ? Start.LocalDateTime : Start.UtcDateTime).Ticks,
                EndDateTicks = (local ? End.LocalDateTime : End.UtcDateTime).Ticks
            };
        }
    }

    public class ATSSummaryArgument
    {
        public const string ArgumentName = "ATSSummaryArgument";

        public bool ShowATSSummary { get; set; }

        public bool ShowPassFail { get; set; }

        /// <summary>Whether the first transfer switch tested leads the run (else LeadATSID does).</summary>
        public bool AutoSelectLeadAtsMode { get; set; }

        public int LeadATSID { get; set; }
    }

    public class EventSummaryArgument
    {
        public const string ArgumentName = "EventSummary";

        public bool ShowEvents { get; set; }

        public bool ShowATSEvents { get; set; }

        public bool ShowGeneratorEvents { get; set; }
    }

    /// <summary>The parts of the generator summary a report shows.</summary>
    public class GeneratorSummaryArgument
    {
        public const string ArgumentName = "GeneratorSummary";

        public bool ShowGeneratorSummary { get; set; }

        public bool ShowPassFail { get; set; }

        public bool ShowLoadGraph { get; set; }

        public bool ShowElectricalDetails { get; set; }

        public bool ShowElectricalRollup { get; set; }

        public bool ShowEngineDetails { get; set; }

        public bool ShowEngineTempGraph { get; set; }

        public bool ShowEngineTempDetails { get; set; }

        public bool ShowEngineTempRollup { get; set; }

        public bool ShowExhaustGasTempGraph { get; set; }

        public bool ShowExhaustGasTempDetails { get; set; }

        public bool ShowExhaustGasTempRollup { get; set; }
    }

    /// <summary>
    /// The generator starts whose battery waveforms are shown: the latest NumberOfStarts, or the selected ones (per generator
    /// id, its starts' waveform ids "12,13"), with the reference waveforms of each generator.
    /// </summary>
    public class GeneratorStartArgument
    {
        public LogicalGroupArgument GroupArgument { get; set; } = new LogicalGroupArgument();

        public bool UseSelectedStarts { get; set; }

        public int NumberOfStarts { get; set; }

        /// <summary>
        /// A list of pairs stands in for a dictionary, which XmlSerializer cannot write. Nothing
        /// stops one generator id from appearing twice.
        /// </summary>
        public List<SerializableKeyValuePair<int, List<string>>> SelectedStartWaveforms { get; set; } = new List<SerializableKeyValuePair<int, List<string>>>();

        public List<SerializableKeyValuePair<int, List<string>>> SelectedReferenceWaveforms { get; set; } = new List<SerializableKeyValuePair<int, List<string>>>();
    }

    /// <summary>The starts of one source (a UPS) whose battery waveforms are shown, and the time zone they are shown in.</summary>
    public class SourceWaveformInfoArgument : GeneratorStartArgument
    {
        /// <summary>
        /// GroupArgument, UseSelectedStarts, NumberOfStarts and both waveform lists come from
        /// GeneratorStartArgument.
        /// </summary>
        public int SourceId { get; set; }

        public string TimeZoneId { get; set; }
    }

    public class UpsGroupListArgument
    {
        /// <summary>The id that stands for no group.</summary>
        public const int InvalidGroupId = -1;

        public List<int> UpsGroupIds { get; set; } = new List<int>();
    }
}
