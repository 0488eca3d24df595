/*
 * Describes the run result table: its name, one string constant per column, and the typed column
 * list. Each constant's value is its own name, and that value is used as the column name. The
 * table's column order follows the array in GetColumnList, not the declaration order, and starts
 * with Active and IsLeadAts. The columns cover run and source identity, performed-test and
 * criteria flags, transfer and availability timings stored as TimeSpan, and the generator
 * requirements and measurements for each test.
 */
using System;
using ValreNex.Data;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    public class RunResultViewSchema : TableSchemaBase
    {       
        public override string TableName
        {
            get { return "ReportView_EPSS_RunResult"; }
        }

        /// <summary>
        /// RunId and SourceId are int columns, while SourceType and SourceName are strings naming
        /// the source that a row describes.
        /// </summary>
        public const string RunId = "RunId";
        public const string IsLeadAts = "IsLeadAts";
        /// <summary>
        /// Active and IsLeadAts are bool columns and are the first two columns of the table.
        /// </summary>
        public const string Active = "Active";
        public const string SourceType = "SourceType";
        public const string SourceId = "SourceId";
        public const string SourceName = "SourceName";
        /// <summary>
        /// Priority and TestType are stored as strings, not numbers, so sorting on them compares
        /// text.
        /// </summary>
        public const string Priority = "Priority";
        public const string TestType = "TestType";
        /// <summary>
        /// EpsAvailableUsed, the four performed flags and the two criteria-met flags are bool
        /// columns, while TestCriteria itself is a plain string column.
        /// </summary>
        public const string EpsAvailableUsed = "EpsAvailableUsed";
        public const string LoadTestPerformed = "LoadTestPerformed";
        public const string EngineTemperatureTestPerformed = "EngineTemperatureTestPerformed";
        public const string ExhaustGasTestPerformed = "ExhaustGasTestPerformed";
        public const string LoadBankTestPerformed = "LoadBankTestPerformed";
        /// <summary>
        /// TestCriteriaMet and TimeToEpsAvailableCriteriaMet are separate flags, so a row can meet
        /// one and not the other.
        /// </summary>
        public const string TestCriteriaMet = "TestCriteriaMet";
        public const string TestCriteria = "TestCriteria";
        public const string TimeToEpsAvailableCriteriaMet = "TimeToEpsAvailableCriteriaMet";
        /// <summary>
        /// The four Ats timings are TimeSpan columns in required/actual pairs, so the two can be
        /// compared directly, for example 00:00:10 required against 00:00:08 actual.
        /// </summary>
        public const string AtsRequiredTransferTime = "AtsRequiredTransferTime";
        public const string AtsActualTransferTime = "AtsActualTransferTime";
        public const string AtsRequiredTimeToEpsAvailable = "AtsRequiredTimeToEpsAvailable";
        public const string AtsActualTimeToEpsAvailable = "AtsActualTimeToEpsAvailable";
        /// <summary>
        /// Both unit columns are strings kept beside the numeric columns they describe.
        /// </summary>
        public const string GeneratorNamePlateUnit = "GeneratorNamePlateUnit";
        public const string GeneratorTemperatureUnit = "GeneratorTemperatureUnit";        
        /// <summary>
        /// Required load is a double, and the required and actual durations are TimeSpan, matching
        /// the timing pairs above.
        /// </summary>
        public const string GeneratorLoadTestRequiredLoad = "GeneratorLoadTestRequiredLoad";
        public const string GeneratorLoadTestRequiredDuration = "GeneratorLoadTestRequiredDuration";
        public const string GeneratorLoadTestActualDuration = "GeneratorLoadTestActualDuration";
        /// <summary>
        /// Each temperature test has a double required temperature, its own string unit column, and
        /// a TimeSpan pair for required and actual duration.
        /// </summary>
        public const string GeneratorEngineTemperatureTestRequiredTemperature = "GeneratorEngineTemperatureTestRequiredTemperature";
        public const string GeneratorEngineTemperatureTestTemperatureUnit = "GeneratorEngineTemperatureTestTemperatureUnit";
        public const string GeneratorEngineTemperatureTestRequiredDuration = "GeneratorEngineTemperatureTestRequiredDuration";
        public const string GeneratorEngineTemperatureTestActualDuration = "GeneratorEngineTemperatureTestActualDuration";
        public const string GeneratorExhaustGasTestRequiredTemperature = "GeneratorExhaustGasTestRequiredTemperature";
        public const string GeneratorExhaustGasTestTemperatureUnit = "GeneratorExhaustGasTestTemperatureUnit";
        public const string GeneratorExhaustGasTestRequiredDuration = "GeneratorExhaustGasTestRequiredDuration";
        public const string GeneratorExhaustGasTestActualDuration = "GeneratorExhaustGasTestActualDuration";
        /// <summary>
        /// The load bank test is split into three numbered stages with the same three columns each:
        /// a double required load plus TimeSpan required and actual durations. Adding a stage takes
        /// a new trio of constants and three matching entries in the column list.
        /// </summary>
        public const string GeneratorLoadBankTest1RequiredLoad = "GeneratorLoadBankTest1RequiredLoad";
        public const string GeneratorLoadBankTest1RequiredDuration = "GeneratorLoadBankTest1RequiredDuration";
        public const string GeneratorLoadBankTest1ActualDuration = "GeneratorLoadBankTest1ActualDuration";
        public const string GeneratorLoadBankTest2RequiredLoad = "GeneratorLoadBankTest2RequiredLoad";
        public const string GeneratorLoadBankTest2RequiredDuration = "GeneratorLoadBankTest2RequiredDuration";
        public const string GeneratorLoadBankTest2ActualDuration = "GeneratorLoadBankTest2ActualDuration";
        public const string GeneratorLoadBankTest3RequiredLoad = "GeneratorLoadBankTest3RequiredLoad";
        public const string GeneratorLoadBankTest3RequiredDuration = "GeneratorLoadBankTest3RequiredDuration";
        public const string GeneratorLoadBankTest3ActualDuration = "GeneratorLoadBankTest3ActualDuration";

        /// <summary>
        /// Returns a new array of 42 column generators on each call, with every constant above
        /// appearing exactly once.
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            // This array sets the table's column order, which differs from the declaration order.
            // Code that reads columns by position depends on this order, while code that reads by
            // constant name does not.
            return new[]
                       {
                           new ColumnGenerator(RunResultViewSchema.Active, typeof(bool)),
                           new ColumnGenerator(RunResultViewSchema.IsLeadAts, typeof(bool)),
                           new ColumnGenerator(RunResultViewSchema.RunId, typeof(int)),
                           new ColumnGenerator(RunResultViewSchema.SourceId, typeof(int)),
                           new StringColumnGenerator(RunResultViewSchema.SourceType),
                           new StringColumnGenerator(RunResultViewSchema.SourceName),
                           new StringColumnGenerator(RunResultViewSchema.TestType),
                           new ColumnGenerator(RunResultViewSchema.LoadTestPerformed, typeof(bool)),
                           new ColumnGenerator(RunResultViewSchema.EngineTemperatureTestPerformed, typeof(bool)),
                           new ColumnGenerator(RunResultViewSchema.ExhaustGasTestPerformed, typeof(bool)),
                           new ColumnGenerator(RunResultViewSchema.LoadBankTestPerformed, typeof(bool)),
                           new StringColumnGenerator(RunResultViewSchema.Priority),
                           new ColumnGenerator(RunResultViewSchema.AtsRequiredTransferTime, typeof(TimeSpan)),
                           new ColumnGenerator(RunResultViewSchema.AtsActualTransferTime, typeof(TimeSpan)),
                           new ColumnGenerator(RunResultViewSchema.AtsRequiredTimeToEpsAvailable, typeof(TimeSpan)),
                           new ColumnGenerator(RunResultViewSchema.AtsActualTimeToEpsAvailable, typeof(TimeSpan)),
                           new ColumnGenerator(RunResultViewSchema.TestCriteriaMet, typeof(bool)),
                           new ColumnGenerator(RunResultViewSchema.TestCriteria, typeof(string)),
                           new ColumnGenerator(RunResultViewSchema.TimeToEpsAvailableCriteriaMet, typeof(bool)),
                           new ColumnGenerator(RunResultViewSchema.EpsAvailableUsed, typeof(bool)),
                           new StringColumnGenerator(RunResultViewSchema.GeneratorNamePlateUnit),
                           new StringColumnGenerator(RunResultViewSchema.GeneratorTemperatureUnit),
                           new DoubleColumnGenerator(RunResultViewSchema.GeneratorLoadTestRequiredLoad),
                           new ColumnGenerator(RunResultViewSchema.GeneratorLoadTestRequiredDuration, typeof(TimeSpan)),
                           new ColumnGenerator(RunResultViewSchema.GeneratorLoadTestActualDuration, typeof(TimeSpan)),
                           new DoubleColumnGenerator(RunResultViewSchema.GeneratorEngineTemperatureTestRequiredTemperature),
                           new StringColumnGenerator(RunResultViewSchema.GeneratorEngineTemperatureTestTemperatureUnit),
                           new ColumnGenerator(RunResultViewSchema.GeneratorEngineTemperatureTestRequiredDuration, typeof(TimeSpan)),
                           new ColumnGenerator(RunResultViewSchema.GeneratorEngineTemperatureTestActualDuration, typeof(TimeSpan)),
                           new DoubleColumnGenerator(RunResultViewSchema.GeneratorExhaustGasTestRequiredTemperature),
                           new StringColumnGenerator(RunResultViewSchema.GeneratorExhaustGasTestTemperatureUnit),
                           new ColumnGenerator(RunResultViewSchema.GeneratorExhaustGasTestRequiredDuration, typeof(TimeSpan)),
                           new ColumnGenerator(RunResultViewSchema.GeneratorExhaustGasTestActualDuration, typeof(TimeSpan)),
                           new DoubleColumnGenerator(RunResultViewSchema.GeneratorLoadBankTest1RequiredLoad),
                           new ColumnGenerator(RunResultViewSchema.GeneratorLoadBankTest1RequiredDuration, typeof(TimeSpan)),
                           new ColumnGenerator(RunResultViewSchema.GeneratorLoadBankTest1ActualDuration, typeof(TimeSpan)),
                           new DoubleColumnGenerator(RunResultViewSchema.GeneratorLoadBankTest2RequiredLoad),
                           new ColumnGenerator(RunResultViewSchema.GeneratorLoadBankTest2RequiredDuration, typeof(TimeSpan)),
                           new ColumnGenerator(RunResultViewSchema.GeneratorLoadBankTest2ActualDuration, typeof(TimeSpan)),
                           new DoubleColumnGenerator(RunResultViewSchema.GeneratorLoadBankTest3RequiredLoad),
                           new ColumnGenerator(RunResultViewSchema.GeneratorLoadBankTest3RequiredDuration, typeof(TimeSpan)),
                           new ColumnGenerator(RunResultViewSchema.GeneratorLoadBankTest3ActualDuration, typeof(TimeSpan)),
                       };
        }

    }
}
