/*
 * Defines the name and columns of the table the regression view returns. The public constants name
 * each column, and RegressionViewProvider uses the X and Y measurement id, topic name and unit
 * constants to locate those columns before filling them. GetColumnList holds one generator per
 * constant, in the order the constants are declared.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ValreNex.Data;

namespace JaldeMex.Power.Solutions.Regression.View.Provider
{
    /// <summary>
    /// Inherits table handling from TableSchemaBase and supplies only the column list and table
    /// name; the attribute silences the CA1710 naming rule for this class.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public class RegressionViewSchema : TableSchemaBase
    {
        /// <summary>
        /// The two measurement id columns use float generators, like the value and statistic
        /// columns further down.
        /// </summary>
        public const string XMeasurementIdColumn = "XMeasurementID";
        public const string YMeasurementIdColumn = "YMeasurementID";
        public const string XDeviceNameColumn = "XDeviceName";
        public const string XTopicNameColumn = "XTopicName";
        public const string XTopicUnitColumn = "XTopicUnit";
        public const string YDeviceNameColumn = "YDeviceName";
        public const string YTopicNameColumn = "YTopicName";
        public const string YTopicUnitColumn = "YTopicUnit";
        /// <summary>
        /// Side, IONYear and IONPeriod use the plain ColumnGenerator instead of a float or string
        /// one.
        /// </summary>
        public const string SideColumn = "Side";
        public const string IonYearColumn = "IONYear";
        public const string IonPeriodColumn = "IONPeriod";
        public const string XValueColumn = "XValue";
        public const string YValueColumn = "YValue";
        public const string YRegressionColumn = "YREG";
        public const string DeltaVColumn = "DeltaV";
        public const string SeparationColumn = "Separation";
        public const string DeltaPColumn = "DeltaP";
        public const string QsumColumn = "Qsum";
        public const string YIntersectColumn = "YIntersect";
        public const string SlopeColumn = "Slope";
        public const string R2Column = "R2";
        public const string RmsColumn = "RMS";

        /// <summary>
        /// A new array is built on each call; reordering this list reorders the columns, and
        /// renaming a constant renames the column for ProcessData as well, since both read these
        /// constants.
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            return new List<ColumnGenerator>
            {
                new FloatColumnGenerator(XMeasurementIdColumn),
                new FloatColumnGenerator(YMeasurementIdColumn),
                new StringColumnGenerator(XDeviceNameColumn),
                new StringColumnGenerator(XTopicNameColumn),
                new StringColumnGenerator(XTopicUnitColumn),
                new StringColumnGenerator(YDeviceNameColumn),
                new StringColumnGenerator(YTopicNameColumn),
                new StringColumnGenerator(YTopicUnitColumn),
                new ColumnGenerator(SideColumn),
                new ColumnGenerator(IonYearColumn),
                new ColumnGenerator(IonPeriodColumn),
                new FloatColumnGenerator(XValueColumn),
                new FloatColumnGenerator(YValueColumn),
                new FloatColumnGenerator(YRegressionColumn),
                new FloatColumnGenerator(DeltaVColumn),
                new FloatColumnGenerator(SeparationColumn),
                new FloatColumnGenerator(DeltaPColumn),
                new FloatColumnGenerator(QsumColumn),
                new FloatColumnGenerator(YIntersectColumn),
                new FloatColumnGenerator(SlopeColumn),
                new FloatColumnGenerator(R2Column),
                new FloatColumnGenerator(RmsColumn),
            }.ToArray();
        }

        /// <summary>
        /// Matches RegressionViewProvider.Name.
        /// </summary>
        public override string TableName
        {
            get
            {
                return "ReportView_Regression";
            }
        }
    }
}
