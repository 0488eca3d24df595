/*
 * Defines the view's output table: a single timestamp column made by the time processor's
 * generator, in a table named ReportView_DataAccessName, which matches the provider's Name.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Processor;
using ValreNex.Data;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Serialization;

namespace JaldeMex.Reporting.DataAccessNameProviderExtension.Provider
{
    public class DataAccessNameViewSchema : TableSchemaBase
    {
        /// <summary>
        /// Public so other code can refer to the timestamp column by the same name the generator
        /// receives.
        /// </summary>
        public const string TimestampColumn = "Timestamp";

        protected override ColumnGenerator[] GetColumnList()
        {
            List<ColumnGenerator> columns = new List<ColumnGenerator>();

            columns.Add(TimeProcessor.GetTimestampOutputColumnGenerator(TimestampColumn));

            return columns.ToArray();
        }

        public override string TableName
        {
            get
            {
                return "ReportView_DataAccessName";
            }
        }
    }
}
