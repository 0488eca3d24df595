/*
 * Describes the table that lays out an energy cost argument for a report. The constants name its
 * columns, and GetColumnList fixes their order. EnergyCostDescriptionViewProvider relies on that
 * order because it fills each row from a positional value array. The columns form groups: shared
 * settings, an energy rate, a demand rate, a wages rate, an additional fee and two counts.
 */
using System.Collections.Generic;
using ValreNex.Data;

namespace ValreNex.Reporting.View.Provider
{
    public class EnergyCostDescriptionSchema : TableSchemaBase
    {
        #region Columns
        /// <summary>
        /// These shared settings are copied onto every energy, demand and wages row by the
        /// provider.
        /// </summary>
        public const string IsCoincidentDemandColumn = "IsCoincidentDemand";
        public const string MainMeterIdColumn = "MainMeterId";
        public const string MainMeterHierarchyIdColumn = "MainMeterHierarchyId";
        public const string UseTouRatesColumn = "UseTouRates";

        /// <summary>
        /// The provider fills this column with the argument's TouScheduleId value.
        /// </summary>
        public const string TouScheduledColumn = "TouScheduled";

        /// <summary>
        /// An energy row fills only the first three of these six columns and a demand row only the
        /// last three. The three columns a row doesn't use get empty strings or zero.
        /// </summary>
        public const string EnergyTouPeriodNameColumn = "EnergyTouPeriodName";
        public const string EnergyRateValueColumn = "EnergyRateValue";
        public const string EnergyMeasurementNameColumn = "EnergyMeasurementName";
        public const string DemandTouPeriodNameColumn = "DemandTouPeriodName";
        public const string DemandRateValueColumn = "DemandRateValue";
        public const string DemandMeasurementNameColumn = "DemandMeasurementName";
        
        /// <summary>
        /// Filled only on wages rows; every other row carries zeros and empty strings here.
        /// </summary>
        public const string WagesSourceIdColumn = "WagesSourceId";
        public const string WagesMeasurementIdColumn = "WagesMeasurementId";
        public const string WagesSourceHierarchyIdColumn = "WagesSourceHierarchyId";
        public const string WagesMeasurementHierarchyIdColumn = "WagesMeasurementHierarchyId";
        public const string WagesUserDefinedMeasurementNameColumn = "WagesUserDefinedMeasurementName";
        public const string WagesRateValueColumn = "WagesRateValue";

        /// <summary>
        /// Filled only on the fee row, and that row exists only when a fee name is set.
        /// </summary>
        public const string AdditionalFeeNameColumn = "AdditionalFeeName";
        public const string AdditionalFeeColumn = "AdditionalFee";

        /// <summary>
        /// Energy and demand rate totals, written on every row, the fee row included.
        /// </summary>
        public const string EnergyMeasurementCount = "EnergyMeasurementCount";
        public const string DemandMeasurementCount = "DemandMeasurementCount";

        #endregion

        public override string TableName
        {
            get
            {
                return "ReportView_EnergyCostArgumentDescription";
            }
        }

        protected override ColumnGenerator[] GetColumnList()
        {
            // The order of these Add calls must match the value order in the provider's object
            // arrays. A new column added anywhere but the end shifts every later value into the
            // wrong column. An array longer than the column list makes DataTable.Rows.Add throw.
            List<ColumnGenerator> columns = new List<ColumnGenerator>();
            columns.Add(new StringColumnGenerator(IsCoincidentDemandColumn));
            columns.Add(new StringColumnGenerator(MainMeterIdColumn));
            columns.Add(new StringColumnGenerator(MainMeterHierarchyIdColumn));
            columns.Add(new StringColumnGenerator(UseTouRatesColumn));
            columns.Add(new StringColumnGenerator(TouScheduledColumn));

            columns.Add(new StringColumnGenerator(EnergyTouPeriodNameColumn));
            columns.Add(new StringColumnGenerator(EnergyRateValueColumn));
            columns.Add(new StringColumnGenerator(EnergyMeasurementNameColumn));

            columns.Add(new StringColumnGenerator(DemandTouPeriodNameColumn));
            columns.Add(new StringColumnGenerator(DemandRateValueColumn));
            columns.Add(new StringColumnGenerator(DemandMeasurementNameColumn));

            columns.Add(new StringColumnGenerator(WagesSourceIdColumn));
            columns.Add(new StringColumnGenerator(WagesMeasurementIdColumn));
            columns.Add(new StringColumnGenerator(WagesSourceHierarchyIdColumn));
            columns.Add(new StringColumnGenerator(WagesMeasurementHierarchyIdColumn));
            columns.Add(new StringColumnGenerator(WagesUserDefinedMeasurementNameColumn));
            columns.Add(new StringColumnGenerator(WagesRateValueColumn));

            columns.Add(new StringColumnGenerator(AdditionalFeeNameColumn));
            columns.Add(new StringColumnGenerator(AdditionalFeeColumn));

            columns.Add(new StringColumnGenerator(EnergyMeasurementCount));
            columns.Add(new StringColumnGenerator(DemandMeasurementCount));

            return columns.ToArray();
        }
    }
}
