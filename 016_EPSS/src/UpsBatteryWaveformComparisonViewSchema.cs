namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    using System;
    using System.Collections.Generic;
    using ValreNex.Data;
    using ValreNex.Reporting.Processor;
    using JaldeMex.Power.Solutions.EPSS.View.Definition;
    using System.Linq;

    /// <summary>
    /// Table schema for the UPS battery waveform comparison view.
    /// </summary>
    public class UpsBatteryWaveformComparisonViewSchema : WaveformComparisonViewSchemaBase
    {
        #region Constants

        /// <summary>
        /// Column containing whether the reference waveform had a drop.
        /// </summary>
        public const string ReferenceWaveformDropFoundColumn = "ReferenceWaveformDropFound";

        /// <summary>
        /// Column containing whether the reference waveform had a recovery.
        /// </summary>
        public const string ReferenceWaveformDropRecoveryFoundColumn = "ReferenceWaveformDropRecoveryFound";

        /// <summary>
        /// Column containing the minimum voltage for the reference waveform.
        /// </summary>
        public const string ReferenceWaveformDropMinVoltageColumn = "ReferenceWaveformDropMinVoltage";

        /// <summary>
        /// Column containing the maximum voltage for the reference waveform.
        /// </summary>
        public const string ReferenceWaveformDropMaxVoltageColumn = "ReferenceWaveformDropMaxVoltage";

        /// <summary>
        /// Column containing the target voltage to reach during recovery for the reference waveform.
        /// </summary>
        public const string ReferenceWaveformDropRecoveryTargetColumn = "ReferenceWaveformDropRecoveryTarget";

        /// <summary>
        /// Column containing the amount of time that elapsed for a recovery for the reference waveform.
        /// </summary>
        public const string ReferenceWaveformDropRecoveryTimeColumn = "ReferenceWaveformDropRecoveryTime";

        /// <summary>
        /// These hold the reference recovery value and the recovery, first-sample and last-sample
        /// offsets, with offsets in milliseconds. Each is null when RecoveryPair or SamplePairs is
        /// null.
        /// </summary>
        public const string ReferenceWaveformDropRecoveryValueColumn = "ReferenceWaveformDropRecoveryValue";
        public const string ReferenceWaveformDropRecoveryOffsetColumn = "ReferenceWaveformDropRecoveryOffset";
        public const string ReferenceWaveformDropStartOffsetColumn = "ReferenceWaveformDropStartOffset";
        public const string ReferenceWaveformDropEndOffsetColumn = "ReferenceWaveformDropEndOffset";
        /// <summary>
        /// The same set of values for the comparison waveform, in the same units and with the same
        /// null rules.
        /// </summary>
        public const string WaveformDropFoundColumn = "WaveformDropFound";
        public const string WaveformDropRecoveryFoundColumn = "WaveformDropRecoveryFound";
        public const string WaveformDropMinVoltageColumn = "WaveformDropMinVoltage";
        public const string WaveformDropMaxVoltageColumn = "WaveformDropMaxVoltage";
        public const string WaveformDropRecoveryTargetColumn = "WaveformDropRecoveryTarget";
        public const string WaveformDropRecoveryTimeColumn = "WaveformDropRecoveryTime";
        public const string WaveformDropRecoveryValueColumn = "WaveformDropRecoveryValue";
        public const string WaveformDropRecoveryOffsetColumn = "WaveformDropRecoveryOffset";
        public const string WaveformDropStartOffsetColumn = "WaveformDropStartOffset";
        public const string WaveformDropEndOffsetColumn = "WaveformDropEndOffset";
        /// <summary>
        /// Filled only on the first row of each comparison waveform and null on the rest.
        /// </summary>
        public const string DataAnalysisMessageColumn = "DataAnalysisMessage";
        public const string BatteryAnalysisMessageColumn = "BatteryAnalysisMessage";
       #endregion

        #region Protected/Built-in Methods
        /// <summary>
        /// Gets the list of columns that belong to this schema
        /// </summary>
        /// <returns />
        protected override ColumnGenerator[] GetColumnList()
        {
            // Copying into a new list lets the Offset column be swapped without altering the array
            // the base class returned.
            List<ColumnGenerator> baseColList = new List<ColumnGenerator>(base.GetColumnList());

            // Only the first Offset column is removed, and the break is required: removing from
            // baseColList while its enumerator is still live would make the next MoveNext throw
            // InvalidOperationException.
            foreach (var col in baseColList.Where(col => col.Name == OffsetColumn))
            {
                baseColList.Remove(col);
                break;
            }

            // Offset is added back as a double because the provider writes fractional milliseconds
            // into it. It now sits after the base columns.
            baseColList.AddRange(new ColumnGenerator[] {
                
                  // Override the datatype for the Offset column from Int to double.
                new DoubleColumnGenerator(OffsetColumn),

                // Constants from the Reference Waveform
                new ColumnGenerator(ReferenceWaveformDropFoundColumn, typeof(bool)),
                new ColumnGenerator(ReferenceWaveformDropRecoveryFoundColumn, typeof(bool)),

                // Constants from the Reference Waveform
                new DoubleColumnGenerator(ReferenceWaveformDropMinVoltageColumn),
                new DoubleColumnGenerator(ReferenceWaveformDropMaxVoltageColumn),

                // Constants from the Reference Waveform
                new DoubleColumnGenerator(ReferenceWaveformDropRecoveryTargetColumn),
                new DoubleColumnGenerator(ReferenceWaveformDropRecoveryTimeColumn),

                // Constants from the Reference Waveform
                new DoubleColumnGenerator(ReferenceWaveformDropRecoveryValueColumn),
                new DoubleColumnGenerator(ReferenceWaveformDropRecoveryOffsetColumn),
                new DoubleColumnGenerator(ReferenceWaveformDropStartOffsetColumn),
                new DoubleColumnGenerator(ReferenceWaveformDropEndOffsetColumn),

                // Constants from the Waveform
                new ColumnGenerator(WaveformDropFoundColumn, typeof(bool)),
                new ColumnGenerator(WaveformDropRecoveryFoundColumn, typeof(bool)),

                // Constants from the Waveform
                new DoubleColumnGenerator(WaveformDropMinVoltageColumn),
                new DoubleColumnGenerator(WaveformDropMaxVoltageColumn),

                // Constants from the Waveform
                new DoubleColumnGenerator(WaveformDropRecoveryTargetColumn),
                new DoubleColumnGenerator(WaveformDropRecoveryTimeColumn),

                // Constants from the Waveform
                new DoubleColumnGenerator(WaveformDropRecoveryValueColumn),
                new DoubleColumnGenerator(WaveformDropRecoveryOffsetColumn),
                new DoubleColumnGenerator(WaveformDropStartOffsetColumn),
                new DoubleColumnGenerator(WaveformDropEndOffsetColumn),

                // Messages for the Ups Health report
                new StringColumnGenerator(DataAnalysisMessageColumn),
                new StringColumnGenerator(BatteryAnalysisMessageColumn),

            });
            // Every name written by the provider must exist here, because DataRow throws
            // ArgumentException for a column the table lacks.
            return baseColList.ToArray();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The property is supposed to return the schema name.   According to the comment from reporting team, there is no required schema name
        /// so always just return the provider name.   
        /// </summary> 
        public override String TableName
        {
            get
            {
                // Same string as the provider's Name.
                return "ReportView_EPSS_UpsBatteryWaveformComparison";
            }
        }
        #endregion
    }
}
