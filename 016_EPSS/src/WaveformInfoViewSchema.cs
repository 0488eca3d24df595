using System.Collections.Generic;
using ValreNex.Data;
using ValreNex.Reporting.View.Processor;
using JaldeMex.Power.Solutions.EPSS.View.Definition;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// The WaveformInfoProviderSchema class, used by the WaveformInfoProvider class.
    /// </summary>
    public class WaveformInfoViewSchema : TableSchemaBase
    {
        /// <summary>
        /// Column to hold the waveform ID.
        /// </summary>
        public const string WaveformIdColumn = "WaveformID";

        /// <summary>
        /// Column to hold the source ID.
        /// </summary>
        public const string SourceIdColumn = "SourceID";

        /// <summary>
        /// Column to hold the QuantityID ID.
        /// </summary>
        public const string QuantityIdColumn = "QuantityID";

        /// <summary>
        /// Column to hold the time of the first sample expressed in GMT format.
        /// </summary>
        public const string TimestampUtcColumn = "TimestampUTC";

        /// <summary>
        /// Column to hold the fraction of a second of the first sample in the waveform.
        /// </summary>
        public const string FractionOfASecondColumn = "FractionOfASecond";

        /// <summary>
        /// Column to hold the samples column.
        /// </summary>
        public const string SamplesColumn = "Samples";

        /// <summary>
        /// Column to hold the sampling frequency.
        /// </summary>
        public const string SamplingFrequencyColumn = "SamplingFrequency";

        /// <summary>
        /// Column to hold the scale.
        /// </summary>
        public const string ScaleColumn = "Scale";

        /// <summary>
        /// Column to hold the offset.
        /// </summary>
        public const string OffsetColumn = "Offset";

        /// <summary>
        /// Column to hold the time of trigger expressed in GMT format.
        /// </summary>
        public const string TimeOfTriggerUtcColumn = "TimeOfTriggerUTC";

        /// <summary>
        /// Column to hold the trigger fraction of a second.
        /// </summary>
        public const string TriggerFracOfASecondColumn = "TriggerFracOfASec";

        /// <summary>
        /// Column to hold the time of the first sample.
        /// </summary>
        public const string TimeOfFirstPointUtcColumn = "TimeOfFirstPointUTC";

        /// <summary>
        /// Column to hold the fraction of a second of the first sample.
        /// </summary>
        public const string FirstFracOfASecondColumn = "FirstFracOfASec";

        /// <summary>
        /// Column to hold the data point type (Sag, Interruption, Etc)
        /// </summary>
        public const string DataPointTypeColumn = "DataPointType";

        /// <summary>
        /// Column to hold the source name.
        /// </summary>
        public const string SourceNameColumn = "SourceName";

        /// <summary>
        /// Column to hold the MeasurementName.
        /// </summary>
        public const string MeasurementNameColumn = "MeasurementName";

        /// <summary>
        /// Column to hold the Timestamp.
        /// </summary>
        public const string TimestampNameColumn = "Timestamp";

        /// <summary>
        /// Provides a list of column generator definitions. This method is called once to initialize the
        /// columnDefinitions and the OrderedColumns properties.
        /// </summary>
        /// <returns>Array of objects that implement IColumnGenerator interface which defines the columns to include in this schema.</returns>
        protected override ValreNex.Data.ColumnGenerator[] GetColumnList()
        {
            // define the columns to include in the result set definition.
            return new List<ColumnGenerator>
                {
                    new ColumnGenerator(WaveformInfoViewSchema.WaveformIdColumn, typeof(int)),
                    new ColumnGenerator(WaveformInfoViewSchema.SourceIdColumn, typeof(int)),
                    new ColumnGenerator(WaveformInfoViewSchema.QuantityIdColumn, typeof(int)),
                    new DateTimeColumnGenerator(WaveformInfoViewSchema.TimestampUtcColumn),
                    new ColumnGenerator(WaveformInfoViewSchema.FractionOfASecondColumn, typeof(double)),
                    new ColumnGenerator(WaveformInfoViewSchema.SamplesColumn, typeof(byte[])),
                    new ColumnGenerator(WaveformInfoViewSchema.SamplingFrequencyColumn, typeof(double)),
                    new ColumnGenerator(WaveformInfoViewSchema.ScaleColumn, typeof(double)),
                    new ColumnGenerator(WaveformInfoViewSchema.OffsetColumn, typeof(int)),
                    new DateTimeColumnGenerator(WaveformInfoViewSchema.TimeOfTriggerUtcColumn),
                    new ColumnGenerator(WaveformInfoViewSchema.TriggerFracOfASecondColumn, typeof(double)),
                    new DateTimeColumnGenerator(WaveformInfoViewSchema.TimeOfFirstPointUtcColumn),
                    new ColumnGenerator(WaveformInfoViewSchema.FirstFracOfASecondColumn, typeof(double)),
                    new StringColumnGenerator(WaveformInfoViewSchema.DataPointTypeColumn),
                    SourceMetaDataProcessor.GetSourceNameOutputColumnGenerator(WaveformInfoViewSchema.SourceNameColumn),
                    MeasurementMetaDataProcessor.GetMeasurementNameOutputColumnGenerator(WaveformInfoViewSchema.MeasurementNameColumn),
                    new DateTimeColumnGenerator(WaveformInfoViewSchema.TimestampNameColumn)
                }.ToArray();
        }

        /// <summary>
        /// When implemented in a derived class, gets the name of the table that this schema describes. This name will
        /// serve as the column source name by default. An accurate table name specified by a derived member for this method
        /// allows join operations to distinguish columns present in multiple selected tables.
        /// May return null if columns do not have source names.
        /// </summary>
        public override string TableName
        {
            // Column source names default to this name. That lets joins tell these columns apart
            // from same-named columns, such as SourceID or Timestamp, in other selected tables.
            get { return WaveformInfoDefinition.Name; }
        }
    }
}
