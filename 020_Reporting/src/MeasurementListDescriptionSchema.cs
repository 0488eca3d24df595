/*
 * Lays out the measurement list description table as an identifier column followed by a name
 * column, built by the source id and source name generators.
 */
using System.Collections.Generic;
using ValreNex.Data;

namespace ValreNex.Reporting.View.Provider
{
    public class MeasurementListDescriptionSchema : TableSchemaBase
    {
        #region Columns
        public const string IdColumn = "ID";
        public const string NameColumn = "Name";
        #endregion

        public override string TableName
        {
            get
            {
                return "ReportView_MeasurementListArgumentDescription";
            }
        }

        protected override ColumnGenerator[] GetColumnList()
        {
            // The order matters because the provider adds each row as an array holding the id and
            // then the name.
            var columns = new List<ColumnGenerator>();
            columns.Add(new SourceIdColumnGenerator(IdColumn));
            columns.Add(new SourceNameColumnGenerator(NameColumn));

            return columns.ToArray();
        }
    }
}
