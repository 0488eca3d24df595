using System.Collections.Generic;
using System.Linq;
using ValreNex.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Processor;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Base schema of the event states views
    /// </summary>
    public abstract class EventStatesViewSchema : TableSchemaBase
    {
        #region Constants

        /// <summary>
        /// The UTC timestamp of the event
        /// </summary>
        public const string TimestampUtcColumn = "TimeStampUtc";

        /// <summary>
        /// Time when the transition occurred
        /// </summary>
        public const string TimestampColumn = "TimeStamp";

        /// <summary>
        /// Fraction of a second when the transition occurred
        /// </summary>
        public const string FractionOfASecondColumn = "FractionOfASecond";

        /// <summary>
        /// The key name of the timezone that the TimeStampPreferred field is in
        /// </summary>
        public const string TimeZoneKeyNameColumn = "TimeZoneKey";

        /// <summary>
        /// The display name of the timezone that the TimeStampPreferred field is in
        /// </summary>
        public const string TimeZoneNameColumn = "TimeZoneName";


        /// <summary>
        /// Event's test source ID
        /// </summary>
        public const string SourceIdColumn = "SourceId";

        /// <summary>
        /// Event's test source name
        /// </summary>
        public const string SourceNameColumn = "SourceName";


        /// <summary>
        /// Event's logical logical measurement type ID
        /// </summary>
        public const string LogicalMeasurementTypeID = "LogicalMeasurementTypeId";

        /// <summary>
        /// Event's logical logical measurement type name
        /// </summary>
        public const string LogicalMeasurementTypeName = "LogicalMeasurementTypeName";

        /// <summary>
        /// Event's logical source ID
        /// </summary>
        public const string LogicalSourceID = "LogicalSourceId";

        /// <summary>
        /// Event's logical source name
        /// </summary>
        public const string LogicalSourceName = "LogicalSourceName";


        /// <summary>
        /// Event's logical measurement ID
        /// </summary>
        public const string EventStateIDColumn = "EventStateId";

        /// <summary>
        /// Event's logical measurement name
        /// </summary>
        public const string EventStateColumn = "EventState";

        #endregion
        #region Overrides

        /// <summary>
        /// Get the list of column generators to create the Table
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            // Create a static list of named columns and types
            return new List<ColumnGenerator>()
            {
                new TimestampUtcColumnGenerator(TimestampUtcColumn),

                TimeProcessor.GetTimestampOutputColumnGenerator(TimestampColumn),
                TimeProcessor.GetTimeZoneKeyOutputColumnGenerator(TimeZoneKeyNameColumn),
                TimeProcessor.GetTimeZoneNameOutputColumnGenerator(TimeZoneNameColumn),
                new DoubleColumnGenerator(FractionOfASecondColumn),
                
                new SourceIdColumnGenerator(SourceIdColumn),
                SourceMetaDataProcessor.GetSourceNameOutputColumnGenerator(SourceNameColumn),
                
                new ColumnGenerator(LogicalMeasurementTypeID, typeof(int)),
                new StringColumnGenerator(LogicalMeasurementTypeName),
                
                new ColumnGenerator(LogicalSourceID, typeof(int)),
                new StringColumnGenerator(LogicalSourceName),

                new ColumnGenerator(EventStateIDColumn, typeof(int)),
                new StringColumnGenerator(EventStateColumn)
            }.ToArray();
        }
        #endregion
    }
}
