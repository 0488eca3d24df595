/*
 * Defines the column layout shared by the dual event states views. The first columns cover source,
 * measurement, timestamps, the value, and the names filled in by the metadata processors; they are
 * followed by logical columns that the providers fill from configuration. The constants here serve
 * both to generate the schema and, in the providers, to address row values and find column
 * positions, so renaming one changes the table every user sees. Subclasses add only the table
 * name.
 */
using System.Collections.Generic;
using ValreNex.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Processor;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
	public abstract class DualEventStatesViewSchema : TableSchemaBase
	{
		/// <summary>
		/// Spelled "TimeStampUtc"; AddMetaData looks up this column with the same literal.
		/// </summary>
		public const string TimestampUtcColumn = "TimeStampUtc";

		public const string TimestampColumn = "TimeStamp";
		public const string FractionOfASecondColumn = "FractionOfASecond";
		public const string TimeZoneKeyNameColumn = "TimeZoneKey";
		public const string TimeZoneNameColumn = "TimeZoneName";
		public const string SourceIdColumn = "SourceId";
		public const string MeasurementIdColumn = "MeasurementId";
		public const string SourceNameColumn = "SourceName";
		public const string MeasurementNameColumn = "MeasurementName";
		public const string MeasurementUnitNameColumn = "MeasurementUnitName";

		/// <summary>
		/// Holds the logged sample value as a double column.
		/// </summary>
		public const string LoggedDataValueColumn = "Value";

		/// <summary>
		/// The logical columns hold configuration-side identities for the generator or transfer
		/// switch and for its status measurement.
		/// </summary>
		public const string LogicalSourceID = "LogicalSourceId";
		public const string LogicalSourceName = "LogicalSourceName";
		public const string LogicalMeasurementID = "LogicalMeasurementId";
		public const string LogicalMeasurementName = "LogicalMeasurementName";
		public const string LogicalMeasurementTypeID = "LogicalMeasurementTypeId";
		public const string LogicalMeasurementTypeName = "LogicalMeasurementTypeName";
        public const string LogicalMeasurementUnit = "LogicalMeasurementUnit";
		/// <summary>
		/// Kept as a text column, holding the status value copied from the logical measurement.
		/// </summary>
		public const string ActiveValue = "ActiveValue";

		/// <summary>
		/// The timestamp, time zone, name and unit columns are created through the processors' own
		/// helper generators, while the logical columns use plain int and string generators.
		/// </summary>
		protected override ColumnGenerator[] GetColumnList()
		{
			return new List<ColumnGenerator>
			{
				new SourceIdColumnGenerator( SourceIdColumn ),
				new MeasurementIdColumnGenerator( MeasurementIdColumn ),
				new TimestampUtcColumnGenerator( TimestampUtcColumn ),
				TimeProcessor.GetTimestampOutputColumnGenerator( TimestampColumn ),
				TimeProcessor.GetTimeZoneKeyOutputColumnGenerator( TimeZoneKeyNameColumn ),
				TimeProcessor.GetTimeZoneNameOutputColumnGenerator( TimeZoneNameColumn ),
				new DoubleColumnGenerator( FractionOfASecondColumn ),
				new DoubleColumnGenerator( LoggedDataValueColumn ),
				SourceMetaDataProcessor.GetSourceNameOutputColumnGenerator( SourceNameColumn ),
				MeasurementMetaDataProcessor.GetMeasurementNameOutputColumnGenerator( MeasurementNameColumn ),
				MeasurementMetaDataProcessor.GetMeasurementUnitShortNameOutputColumnGenerator( MeasurementUnitNameColumn ),
				
				
				
				new ColumnGenerator(LogicalSourceID, typeof(int)),
				new StringColumnGenerator(LogicalSourceName),
				new ColumnGenerator(LogicalMeasurementID, typeof(int)),
				new StringColumnGenerator(LogicalMeasurementName),
				new ColumnGenerator(LogicalMeasurementTypeID, typeof(int)),
				new StringColumnGenerator(LogicalMeasurementTypeName),
				new StringColumnGenerator(LogicalMeasurementUnit),
				new StringColumnGenerator(ActiveValue)
				
			}.ToArray();
		}
	}
}
