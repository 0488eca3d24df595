/*
 * Defines the Shift Energy report table as ten named columns plus a fixed table name. The name
 * constants let other code refer to columns without retyping strings, and GetColumnList turns them
 * into column generators in a set order.
 */
using System.Collections.Generic;
using System.Linq;

using ValreNex.Data;

namespace ValreNex.Reporting.View.Provider
{
    /// <summary>
    /// Defines the schema for Shift Energy data.
    /// </summary>
    public class ShiftEnergySchema : TableSchemaBase
    {
        public const string SourceIdNameColumn = "SourceId";
        public const string SourceNameColumn = "SourceName";
        public const string MeasurementIdNameColumn = "MeasurementId";
        public const string MeasurementNameColumn = "MeasurementName";
        public const string MeasurementUnitNameColumn = "MeasurementUnitName";
        /// <summary>
        /// Code that looks up this column by name must use this exact string,
        /// "MeasurementUnitShortName", whose word order differs from the constant's name.
        /// </summary>
        public const string MeasurementShortUnitNameColumn = "MeasurementUnitShortName";
        public const string ValueColumn = "Value";
        public const string ShiftNameColumn = "ShiftName";
        public const string ShiftStartTimeColumn = "ShiftStartTime";
        public const string RollupValueColumn = "RollupValue";

        /// <summary>
        /// Implementations of this method should return a ColumnGenerator[] in the correct order for
        /// populating <see cref="ValreNex.Data.TableSchemaBase.Columns"/>
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            // The order of entries fixes each column's position, so code that reaches columns by
            // index depends on this order staying the same.
            List<ColumnGenerator> columns = new List<ColumnGenerator>( new ColumnGenerator[]{
                new SourceIdColumnGenerator(),
                new SourceNameColumnGenerator(),
                new MeasurementIdColumnGenerator(),
                new MeasurementNameColumnGenerator(),
                new StringColumnGenerator(MeasurementUnitNameColumn),
                new StringColumnGenerator(MeasurementShortUnitNameColumn),
                new ColumnGenerator(ValueColumn),
                new StringColumnGenerator(ShiftNameColumn),
                new TimestampColumnGenerator(ShiftStartTimeColumn),
                new ColumnGenerator(RollupValueColumn)});

            // A new array is built on every call.
            return columns.ToArray();
        }

        public override string TableName
        {
            get { return "ReportView_ShiftEnergy"; }
        }
    }
}
