/*
 * Describes the alarm history report table: its fixed table name and the ordered set of column
 * generators its columns come from. The public column name constants are also used by
 * AlarmHistoryViewProvider to find column positions while it post-processes rows, so renaming a
 * constant changes both the table layout and those lookups.
 */
using System.Collections.Generic;
using ValreNex.Data;
using ValreNex.Utilities;

namespace ValreNex.Reporting.View.Provider
{
    public class AlarmHistorySchema : TableSchemaBase
    {
        public const string SourceIdColumn = "SourceId";
        public const string SourceNameColumn = "SourceName";
        public const string TimestampUtcColumn = "TimestampUtc";
        public const string TimestampColumn = "Timestamp";
        public const string TimeZoneKeyNameColumn = "TimeZoneKey";
        public const string TimeZoneNameColumn = "TimeZoneName";
        public const string PriorityColumn = "Priority";
        
        public const string CauseColumn = "Cause";
        public const string CauseValueColumn = "CauseValue";
        public const string EffectColumn = "Effect";
        public const string EffectValueColumn = "EffectValue";
        
        public const string FractionOfASecond = "FractionOfASecond";

        #region ITableSchema Members

        /// <summary>
        /// Source name, local timestamp and time zone columns use generators obtained from the same
        /// processor classes that the provider later uses to fill those columns. The rest are plain
        /// string columns, except the fraction-of-a-second column, which is a float.
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            List<ColumnGenerator> result = new List<ColumnGenerator>();
            result.Add(new SourceIdColumnGenerator());
            result.Add(Processor.SourceMetaDataProcessor.GetSourceNameOutputColumnGenerator(SourceNameColumn));
            result.Add(new TimestampUtcColumnGenerator());
            result.Add(Processor.TimeProcessor.GetTimestampOutputColumnGenerator(TimestampColumn));
            result.Add(Processor.TimeProcessor.GetTimeZoneKeyOutputColumnGenerator(TimeZoneKeyNameColumn));
            result.Add(Processor.TimeProcessor.GetTimeZoneNameOutputColumnGenerator(TimeZoneNameColumn));
            result.Add(new StringColumnGenerator(PriorityColumn));
            result.Add(new StringColumnGenerator(CauseColumn));
            result.Add(new StringColumnGenerator(CauseValueColumn));
            result.Add(new StringColumnGenerator(EffectColumn));
            result.Add(new StringColumnGenerator(EffectValueColumn));
            result.Add(new FloatColumnGenerator(FractionOfASecond));
            return result.ToArray();
        }

        public override string TableName
        {
            get { return "ReportView_AlarmHistory"; }
        }

        #endregion
    }
}
