/*
 * Defines the table layout for a generator test summary view: twenty named columns, their .NET
 * types and a fixed table name. The public constants hold the column names, so code that fills or
 * reads rows can use them instead of repeating strings. GetColumnList turns the same constants
 * into typed column generators in a fixed order, and TableName supplies the table this schema is
 * tied to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValreNex.Data;
using ValreNex.Reporting.View;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{  
    /// <summary>
    /// Provides the view schema associated with the EPSS Generator Test Summary Report
    /// </summary>
    public class GeneratorTestSummaryViewSchema : TableSchemaBase
    {
        /// <summary>
        /// Four time columns hold start and stop, each twice: once as a local value and once as a
        /// UTC value. All four are built with DateTimeColumnGenerator.
        /// </summary>
        public const string LCLTestStartDateLocalColumn = "LCLTestStartDateLocal";
        public const string LCLTestStopDateLocalColumn = "LCLTestStopDateLocal";
        public const string LCLTestStartDateUTCColumn = "LCLTestStartDateUTC";
        public const string LCLTestStopDateUTCColumn = "LCLTestStopDateUTC";
        /// <summary>
        /// These four columns are typed as double, so thresholds and durations can hold fractional
        /// values rather than whole numbers.
        /// </summary>
        public const string LCLTestRequiredThresholdPercentageColumn = "LCLTestRequiredThresholdPercentage";
        public const string LCLTestRequiredThresholdRatingColumn = "LCLTestRequiredThresholdRating";
        public const string LCLTestRequiredRunDurationColumn = "LCLTestRequiredRunDuration";
        public const string LCLTestActualRunDurationColumn = "LCLTestActualRunDuration";
        /// <summary>
        /// Status and description come in pairs: the status is a Boolean column and its description
        /// is a string column. The evaluation status pair below follows the same pattern.
        /// </summary>
        public const string LCLTestStatusColumn = "LCLTestStatus";
        public const string LCLTestStatusDescriptionColumn = "LCLTestStatusDescription";
        public const string LCLUsedInEvaluationColumn = "LCLUsedInEvaluation";
        /// <summary>
        /// The test type and evaluation method IDs are Int32 columns, and each is followed by a
        /// string name column.
        /// </summary>
        public const string LCLTestTypeIDColumn = "LCLTestTypeID";
        public const string LCLTestTypeNameColumn = "LCLTestTypeName";
        public const string LCLEvaluationMethodIDColumn = "LCLEvaluationMethodID";
        public const string LCLEvaluationMethodNameColumn = "LCLEvaluationMethodName";
        public const string LCLEvaluationStageColumn = "LCLEvaluationStage";
        public const string LCLEvaluationStatusColumn = "LCLEvaluationStatus";
        public const string LCLEvaluationStatusDescriptionColumn = "LCLEvaluationStatusDescription";
        /// <summary>
        /// The last two flags are Boolean columns.
        /// </summary>
        public const string LCLFoundColumn = "LCLFound";
        public const string LCLTestMeasurementsConfiguredColumn = "LCLTestMeasurementsConfigured";

        /// <summary>
        /// Gets the name of the table.
        /// </summary>
        /// <value>The name of the table.</value>
        override public string TableName
        {
            get
            {
                // The table name is a fixed string, so it must be changed together with anything
                // that looks the table up by this name.
                return "ReportView_EPSS_GeneratorTestSummary";
            }
        }

        /// <summary>
        /// Generates the column list.
        /// </summary>
        /// <returns></returns>
        protected override ColumnGenerator[] GetColumnList()
        {
            // Columns are listed in the same order as the constants above, and the list is
            // converted to an array because the override must return ColumnGenerator[]. Boolean
            // and Int32 columns use the general ColumnGenerator with an explicit type. Text,
            // double and date columns use the typed generator classes.
            return new List<ColumnGenerator>
            {
                new DateTimeColumnGenerator(LCLTestStartDateLocalColumn),
                new DateTimeColumnGenerator(LCLTestStopDateLocalColumn),
                new DateTimeColumnGenerator(LCLTestStartDateUTCColumn),
                new DateTimeColumnGenerator(LCLTestStopDateUTCColumn),
                new DoubleColumnGenerator(LCLTestRequiredThresholdPercentageColumn),
                new DoubleColumnGenerator(LCLTestRequiredThresholdRatingColumn),
                new DoubleColumnGenerator(LCLTestRequiredRunDurationColumn),
                new DoubleColumnGenerator(LCLTestActualRunDurationColumn),
                new ColumnGenerator(LCLTestStatusColumn, typeof(System.Boolean)),
                new StringColumnGenerator(LCLTestStatusDescriptionColumn),
                new ColumnGenerator(LCLUsedInEvaluationColumn, typeof(System.Boolean)),
                new ColumnGenerator (LCLTestTypeIDColumn, typeof(Int32)),
                new StringColumnGenerator(LCLTestTypeNameColumn),
                new ColumnGenerator (LCLEvaluationMethodIDColumn, typeof(Int32)),
                new StringColumnGenerator(LCLEvaluationMethodNameColumn),
                new ColumnGenerator (LCLEvaluationStageColumn, typeof(Int32)),
                new ColumnGenerator(LCLEvaluationStatusColumn, typeof(System.Boolean)),                
                new StringColumnGenerator(LCLEvaluationStatusDescriptionColumn),
                new ColumnGenerator(LCLFoundColumn, typeof(System.Boolean)),
                new ColumnGenerator(LCLTestMeasurementsConfiguredColumn, typeof(System.Boolean))
            }.ToArray();
         }
    }
}
