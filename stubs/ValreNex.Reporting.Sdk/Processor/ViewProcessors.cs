// Stand-in for the reporting platform's view row processors (ValreNex.Reporting.View.Processor): local time and time zone
// columns from UTC times, source and measurement meta data from identity mappings, logical measurement names, kVA from
// kW and kVAR, text replacement, localized event texts and time-of-use periods.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using ValreNex.Culture.MeasurementTranslation;
using ValreNex.Data;
using ValreNex.Reporting.Processor;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.ViewArguments;

namespace ValreNex.Reporting.View.Processor
{
    /// <summary>
    /// Writes a row's UTC time as local time of the report's time zone, with the zone's id (key) and its standard or daylight
    /// name. The source column would serve per-device time zones, which none of the time zone types here selects.
    /// </summary>
    public class TimeProcessor : IRowProcessor
    {
        private readonly int m_TimestampUtcColumn, m_TimeZoneKeyColumn, m_TimeZoneNameColumn, m_TimestampColumn;
        private readonly TimeZoneInfo m_TimeZone;

        public TimeProcessor(DateRangeArgument.TimeZoneType selectedTimeZone, int sourceIdColumn, int timestampUtcColumn,
            int timeZoneKeyColumn, int timeZoneNameColumn, int timestampColumn, TimeZoneInfo timeZone)
        {
            m_TimestampUtcColumn = timestampUtcColumn;
            m_TimeZoneKeyColumn = timeZoneKeyColumn;
            m_TimeZoneNameColumn = timeZoneNameColumn;
            m_TimestampColumn = timestampColumn;
            m_TimeZone = timeZone ?? DateRangeArgument.GetTimeZoneInfo(selectedTimeZone, null);
        }

        public static ColumnGenerator GetTimestampOutputColumnGenerator(string name) => new TimestampColumnGenerator(name);

        public static ColumnGenerator GetTimeZoneKeyOutputColumnGenerator(string name) => new StringColumnGenerator(name);

        public static ColumnGenerator GetTimeZoneNameOutputColumnGenerator(string name) => new StringColumnGenerator(name);

        public void Process(DataRow row)
        {
            if (m_TimestampUtcColumn < 0 || row.IsNull(m_TimestampUtcColumn)) return;
            var utc = DateTime.SpecifyKind((DateTime)row[m_TimestampUtcColumn], DateTimeKind.Utc);
            if (m_TimestampColumn >= 0) row[m_TimestampColumn] = DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(utc, m_TimeZone), DateTimeKind.Unspecified);
            if (m_TimeZoneKeyColumn >= 0) row[m_TimeZoneKeyColumn] = m_TimeZone.Id;
            if (m_TimeZoneNameColumn >= 0) row[m_TimeZoneNameColumn] = m_TimeZone.IsDaylightSavingTime(utc) ? m_TimeZone.DaylightName : m_TimeZone.StandardName;
        }
    }

    /// <summary>Writes the name of a row's source (found by data store id in the mappings). Description, type, site and time zone columns are not written.</summary>
    public class SourceMetaDataProcessor : IRowProcessor
    {
        public SourceMetaDataProcessor()
        {
        }

        public SourceMetaDataProcessor(IdentityMappingCollection sourceIdentityMappings, int sourceIdColumn, int sourceNameColumn,
            int sourceDescriptionColumn, int sourceTypeColumn, int sourceSiteColumn, int sourceTimeZoneColumn)
        {
            SourceIdentityMappings = sourceIdentityMappings;
            SourceIdColumnIndex = sourceIdColumn;
            SourceNameOutputColumnIndex = sourceNameColumn;
        }

        public IdentityMappingCollection SourceIdentityMappings { get; set; }

        public int SourceIdColumnIndex { get; set; } = -1;

        public int SourceNameOutputColumnIndex { get; set; } = -1;

        public static ColumnGenerator GetSourceNameOutputColumnGenerator(string name) => new SourceNameColumnGenerator(name);

        public void Process(DataRow row)
        {
            if (SourceIdColumnIndex < 0 || SourceNameOutputColumnIndex < 0 || row.IsNull(SourceIdColumnIndex) || SourceIdentityMappings == null) return;
            var source = SourceIdentityMappings.Find(m => m?.DataStoreId == row[SourceIdColumnIndex].ToString());
            if (source != null) row[SourceNameOutputColumnIndex] = source.Name;
        }
    }

    /// <summary>
    /// Writes the name (engineering name when asked for and known), unit names and cumulative tag of a row's measurement (found
    /// by data store id in the mappings, its meta data by control id). The legacy id, description, URN, physical quantity and
    /// type columns are not written.
    /// </summary>
    public class MeasurementMetaDataProcessor : IRowProcessor
    {
        private readonly Dictionary<string, MeasurementMetaData> m_MetaData = new Dictionary<string, MeasurementMetaData>();
        private PlatformDataAccess m_DataAccess;

        public MeasurementMetaDataProcessor()
        {
        }

        public MeasurementMetaDataProcessor(IdentityMappingCollection measurementIdentityMappings, int oldSystemIdColumn, int newSystemIdColumn,
            int oppIdColumn, int idColumn, int nameColumn, int descriptionColumn, int urnColumn, int physicalQuantityColumn,
            int measurementTypeColumn, int unitNameColumn, int unitShortNameColumn, bool useEngineeringNames = false)
        {
            MeasurementIdentityMappings = measurementIdentityMappings;
            IdColumnIndex = idColumn;
            NameOutputColumnIndex = nameColumn;
            UnitNameOutputColumnIndex = unitNameColumn;
            UnitShortNameOutputColumnIndex = unitShortNameColumn;
            UseEngineeringNames = useEngineeringNames;
        }

        public IdentityMappingCollection MeasurementIdentityMappings { get; set; }

        public int IdColumnIndex { get; set; } = -1;

        public int NameOutputColumnIndex { get; set; } = -1;

        public int UnitNameOutputColumnIndex { get; set; } = -1;

        public int UnitShortNameOutputColumnIndex { get; set; } = -1;

        public int CumulativeOutputColumnIndex { get; set; } = -1;

        public bool UseEngineeringNames { get; set; }

        public static ColumnGenerator GetMeasurementNameOutputColumnGenerator(string name) => new MeasurementNameColumnGenerator(name);

        public static ColumnGenerator GetMeasurementUnitShortNameOutputColumnGenerator(string name) => new StringColumnGenerator(name);

        public static ColumnGenerator GetMeasurementCumulativeOutputColumnGenerator(string name) => new StringColumnGenerator(name);

        public void Process(DataRow row)
        {
            if (IdColumnIndex < 0 || row.IsNull(IdColumnIndex) || MeasurementIdentityMappings == null) return;
            var measurement = MeasurementIdentityMappings.Find(m => m?.DataStoreId == row[IdColumnIndex].ToString());
            if (measurement == null) return;
            if (!m_MetaData.TryGetValue(measurement.ControlId ?? string.Empty, out var metaData))
            {
                m_DataAccess = m_DataAccess ?? PlatformDataAccessFactory.GetInstance();
                m_MetaData[measurement.ControlId ?? string.Empty] = metaData = m_DataAccess.GetMeasurementMetaData(measurement.ControlId);
            }
            Write(row, NameOutputColumnIndex, UseEngineeringNames && metaData?.EngineeringName != null ? metaData.EngineeringName : measurement.Name);
            Write(row, UnitNameOutputColumnIndex, metaData?.UnitName);
            Write(row, UnitShortNameOutputColumnIndex, metaData?.UnitShortName);
            Write(row, CumulativeOutputColumnIndex, metaData?.MeasurementCumulative);
        }

        private static void Write(DataRow row, int column, string value)
        {
            if (column >= 0) row[column] = (object)value ?? DBNull.Value;
        }
    }

    /// <summary>Writes the logical name (e.g. "Active", "kW") of a row's measurement id, where the mappings give one.</summary>
    public class LogicalMeasurementMetaDataProcessor : IRowProcessor
    {
        private readonly Dictionary<int, string> m_LogicalNames;
        private readonly int m_IdColumn, m_NameColumn;

        public LogicalMeasurementMetaDataProcessor(Dictionary<int, string> measurementIdToLogicalName, int measurementIdColumn, int nameColumn)
        {
            m_LogicalNames = measurementIdToLogicalName;
            m_IdColumn = measurementIdColumn;
            m_NameColumn = nameColumn;
        }

        public void Process(DataRow row)
        {
            if (m_IdColumn < 0 || m_NameColumn < 0 || row.IsNull(m_IdColumn)) return;
            if (m_LogicalNames.TryGetValue(Convert.ToInt32(row[m_IdColumn]), out var name)) row[m_NameColumn] = name;
        }
    }

    /// <summary>Apparent power from active and reactive power: kVA = sqrt(kW² + kVAR²), where kVA is missing (or always).</summary>
    public class KvaReadingCalculator : IRowProcessor
    {
        private readonly int m_KwColumn, m_KvarColumn, m_KvaColumn;
        private readonly bool m_AlwaysCalculate;

        public KvaReadingCalculator(int kwColumn, int kvarColumn, int kvaColumn, bool alwaysCalculate = false)
        {
            m_KwColumn = kwColumn;
            m_KvarColumn = kvarColumn;
            m_KvaColumn = kvaColumn;
            m_AlwaysCalculate = alwaysCalculate;
        }

        public void Process(DataRow row)
        {
            if (m_KwColumn < 0 || m_KvarColumn < 0 || m_KvaColumn < 0 || row.IsNull(m_KwColumn) || row.IsNull(m_KvarColumn)) return;
            if (!m_AlwaysCalculate && !row.IsNull(m_KvaColumn)) return;
            double kw = Convert.ToDouble(row[m_KwColumn]), kvar = Convert.ToDouble(row[m_KvarColumn]);
            row[m_KvaColumn] = Math.Sqrt(kw * kw + kvar * kvar);
        }
    }

    /// <summary>Replaces texts in one column.</summary>
    public class SearchReplaceProcessor : IRowProcessor
    {
        private readonly List<KeyValuePair<string, string>> m_Pairs = new List<KeyValuePair<string, string>>();

        public int SearchReplaceColumnIndex { get; set; } = -1;

        public void AddSearchReplacePair(string search, string replace) => m_Pairs.Add(new KeyValuePair<string, string>(search, replace));

        public void Process(DataRow row)
        {
            if (SearchReplaceColumnIndex < 0 || row.IsNull(SearchReplaceColumnIndex)) return;
            row[SearchReplaceColumnIndex] = m_Pairs.Aggregate(row[SearchReplaceColumnIndex].ToString(), (text, pair) => text.Replace(pair.Key, pair.Value));
        }
    }

    /// <summary>Writes the cause, cause value, effect and effect value texts of an event in the user interface's language.</summary>
    public class EventLocalizationProcessor : IRowProcessor
    {
        private readonly int[] m_Columns;

        public EventLocalizationProcessor(int causeColumn, int causeValueColumn, int effectColumn, int effectValueColumn)
        {
            m_Columns = new[] { causeColumn, causeValueColumn, effectColumn, effectValueColumn };
        }

        public void Process(DataRow row)
        {
            foreach (int column in m_Columns.Where(c => c >= 0 && !row.IsNull(c)))
            {
                row[column] = IonNames.GetDisplayString(row[column].ToString(), CultureInfo.CurrentUICulture);
            }
        }
    }

    /// <summary>
    /// Writes the time-of-use period of a row's time (local time of the report's time zone) from the schedule's periods: the
    /// store's "TouSchedulePeriods" rows (TouScheduleID, TouPeriod, StartMinute, EndMinute: minutes after local midnight, an
    /// end not after the start on the next day). A time in no period gets none.
    /// </summary>
    public class TimeOfUseValueCalculator : IRowProcessor
    {
        private readonly int m_TimestampUtcColumn, m_TouPeriodColumn;
        private readonly TimeZoneInfo m_TimeZone;
        private readonly List<Shift> m_Periods;

        public TimeOfUseValueCalculator(int touScheduleId, int timestampUtcColumn, int touPeriodColumn, TimeZoneInfo timeZone)
        {
            m_TimestampUtcColumn = timestampUtcColumn;
            m_TouPeriodColumn = touPeriodColumn;
            m_TimeZone = timeZone;
            m_Periods = Store.Rows("TouSchedulePeriods").Where(r => Store.Text(Store.Get(r, "TouScheduleID")) == touScheduleId.ToString())
                .Select(r => new Shift { Name = Store.Text(Store.Get(r, "TouPeriod")), StartMinute = Convert.ToInt32(Store.Get(r, "StartMinute")), EndMinute = Convert.ToInt32(Store.Get(r, "EndMinute")) })
                .ToList();
        }

        public void Process(DataRow row)
        {
            if (m_TimestampUtcColumn < 0 || m_TouPeriodColumn < 0 || row.IsNull(m_TimestampUtcColumn)) return;
            var local = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind((DateTime)row[m_TimestampUtcColumn], DateTimeKind.Utc), m_TimeZone);
            var period = m_Periods.Find(p => p.IsTimeInShift(local));
            if (period != null) row[m_TouPeriodColumn] = period.Name;
        }
    }

    /// <summary>Writes a row's UTC time as the local time of the target time zone.</summary>
    public class TimestampUtcConverter : IRowProcessor
    {
        public TimeZoneInfo TargetTimeZone { get; set; } = TimeZoneInfo.Local;

        public int TimestampUtcColumnIndex { get; set; } = -1;

        public int TimestampOutputColumnIndex { get; set; } = -1;

        public void Process(DataRow row)
        {
            if (TimestampUtcColumnIndex < 0 || TimestampOutputColumnIndex < 0 || row.IsNull(TimestampUtcColumnIndex)) return;
            var utc = DateTime.SpecifyKind((DateTime)row[TimestampUtcColumnIndex], DateTimeKind.Utc);
            row[TimestampOutputColumnIndex] = DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(utc, TargetTimeZone), DateTimeKind.Unspecified);
        }
    }
}
