using System;
using Framework.Interfaces.CommonDataStructures;

namespace Framework.Common.Calculation
{
    /// <summary>
    /// Used to add a calculated value to a data request and return column data thru the <see cref="DataRequestResult"/>.
    /// </summary>
    [Serializable]
    public class CalculatedRequestColumn : RequestColumn
    {
        /// <summary>
        /// Stays null unless set. DataRequest hands it to DataTable as a DataColumn expression, so
        /// it follows DataColumn.Expression syntax. It is evaluated while columns still carry their
        /// aliases.
        /// </summary>
        private string _expression;

        /// <summary>
        /// Constructor for calculated value.
        /// </summary>
        /// <param name="displayName">Display name of the series</param>
        public CalculatedRequestColumn(string displayName)
        {
            DisplayName = displayName;
        }

        /// <summary>
        /// Constructor for calculated value.
        /// </summary>
        /// <param name="displayName">Display name of the series</param>
        /// <param name="expression">Mathematical expression that will be evaluated to produce the results of this column</param>
        public CalculatedRequestColumn(string displayName, string expression)
        {
            DisplayName = displayName;
            _expression = expression;
        }

        /// <summary>
        /// Mathematical expression that will be evaluated to produce the results of this column
        /// </summary>
        public string Expression
        {
            get { return _expression; }
            set { _expression = value; }
        }

        /// <summary>
        /// This property is protected from modification by the caller since it is used internally witin the DataRequest class
        /// </summary>
        public override ColumnType RequestColumnType
        {
            // Fixed to Calculated so DataRequest appends this column as an expression column
            // rather than treating it as a data column.
            get { return ColumnType.Calculated; }
        }

        /// <summary>
        /// Nothing to retrieve: the values come from the expression over the result table.
        /// </summary>
        protected override void RetrieveColumnData()
        {
        }
    }
}
