/*
 * Defines the three-column table (start date, end date, time zone text) that the date-range
 * description view fills with one row.
 */
using System;
using System.Collections.Generic;

using ValreNex.Data;

namespace ValreNex.Reporting.View.Provider
{
    public class DateRangeDescriptionSchema : TableSchemaBase
    {
        public const String StartDateColumn = "StartDate";
        public const String EndDateColumn = "EndDate";
        public const String TimeZoneColumn = "TimeZone";
 
        public override string TableName
        {
            get { return "ReportView_DateRangeArgumentDescription"; }
        }

        /// <summary>
        /// Generators are added in the order start, end, time zone, and the provider adds row
        /// values by position in that same order.
        /// </summary>
        protected override ColumnGenerator[] GetColumnList()
        {
            List<ColumnGenerator> columns = new List<ColumnGenerator>();

            columns.Add(new DateTimeColumnGenerator(StartDateColumn));
            columns.Add(new DateTimeColumnGenerator(EndDateColumn));
            columns.Add(new StringColumnGenerator(TimeZoneColumn));

            return columns.ToArray();
        }
    }
}
