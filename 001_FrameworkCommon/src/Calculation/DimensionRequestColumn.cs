using System;
using System.Data;
using Framework.Common.Time;

namespace Framework.Common.Calculation
{
    /// <summary>
    /// A time dimension column of a dynamic data request: the instance of a dimension of the
    /// <see cref="DimensionEngine"/> (such as "Hour of Day") that each row's timestamp falls in.
    /// </summary>
    [Serializable]
    public class DimensionRequestColumn : TimeDimensionRequestColumn
    {
        /// <param name="displayName">The name of the column.</param>
        /// <param name="dimensionName">The name of the dimension.</param>
        /// <param name="isRollupColumn">Whether the data is rolled up by the dimension's instances.</param>
        /// <param name="isVisibleInResultSet">Whether the column is shown in the result.</param>
        public DimensionRequestColumn(string displayName, string dimensionName, bool isRollupColumn, bool isVisibleInResultSet)
        {
            DisplayName = displayName;
            DimensionName = dimensionName;
            IsRollupColumn = isRollupColumn;
            IsVisibleInResultSet = isVisibleInResultSet;
        }

        public string DimensionName { get; private set; }

        public override bool IsTimestampValidForFilter(DateTime currentTime)
        {
            // With no filter every timestamp passes. Otherwise the dimension is evaluated for each
            // timestamp, so an unknown dimension name throws here too.
            return Filter == null || Filter.IsMatch(Evaluate(currentTime).Name);
        }

        public override void ProcessTimestamp(DateTime rowTimestamp, DataRow resultRow)
        {
            var instance = Evaluate(rowTimestamp);
            // The instance's label and its id go to two separate result columns of the same row.
            resultRow[ColumnAlias] = instance.Name;
            resultRow[ColumnInstanceAlias] = instance.InstanceId;
        }

        /// <summary>
        /// The dimension is looked up by name on each call. An unknown name throws rather than
        /// leaving the row's dimension columns empty.
        /// </summary>
        private DimensionInstance Evaluate(DateTime timestamp)
        {
            var dimension = DimensionEngine.Default.GetDimension(DimensionName);
            if (dimension == null)
            {
                throw new CalculationException("Unknown time dimension '" + DimensionName + "'.");
            }

            return dimension.Evaluate(timestamp, IntervalType, IntervalTimeSpan);
        }
    }
}
