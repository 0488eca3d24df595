/*
 * Defines the column layout shared by the waveform view tables and leaves each subclass to supply
 * only the table name. Each row holds a report group, a logical source name and ID, a waveform ID,
 * a frequency, an offset, a timestamp, a value and a reference flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValreNex.Data;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
	public abstract class WaveformViewSchemaBase : TableSchemaBase
	{
		public const string ReportGroupColumn = "ReportGroup";
		public const string LogicalSourceNameColumn = "LogicalSourceName";
		public const string LogicalSourceIdColumn = "LogicalSourceId";
		public const string WaveformIdColumn = "WaveformId";
		public const string FrequencyColumn = "Frequency";
		public const string OffsetColumn = "Offset";
		public const string TimeStampColumn = "TimeStamp";
		public const string ValueColumn = "Value";
		public const string IsReferenceColumn = "IsReference";


		protected override ColumnGenerator[] GetColumnList()
		{
			// Columns are created in the listed order; Offset is typed long, and IsReference is a
			// bool.
			return new List<ColumnGenerator>
			       	{
			       		new StringColumnGenerator(ReportGroupColumn),
			       		new StringColumnGenerator(LogicalSourceNameColumn),
			       		new ColumnGenerator(LogicalSourceIdColumn, typeof (int)),
			       		new ColumnGenerator(WaveformIdColumn, typeof (int)),
			       		new DoubleColumnGenerator(FrequencyColumn),
			       		new ColumnGenerator(OffsetColumn, typeof (long)),
			       		new ColumnGenerator(TimeStampColumn, typeof (DateTime)),
			       		new DoubleColumnGenerator(ValueColumn),
			       		new ColumnGenerator(IsReferenceColumn, typeof (bool))
			       	}.ToArray();
		}
	}
}
