/*
 * Produces a single-row table describing a period-over-period argument. DeserializeViewArgument
 * stores the argument. GetData copies its settings into named columns and adds a semicolon-joined
 * list of start dates. Those dates come from each date range PeriodOverPeriodArgumentReader
 * derives from the argument.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using ValreNex.Data;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.ViewArguments;

namespace ValreNex.Reporting.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class PeriodOverPeriodDescriptionViewProvider : ViewProviderBase
    {
        #region variables

        /// <summary>
        /// Set by DeserializeViewArgument; both GetData and GetSelectedDateString read it, so it
        /// must be set first.
        /// </summary>
        private PeriodOverPeriodArgument m_PeriodOverPeriod;

        private readonly PeriodOverPeriodDescriptionSchema m_TableSchema = new PeriodOverPeriodDescriptionSchema();

        #endregion

        #region properties

        public override string Name
        {
            get
            {
                return "ReportView_PeriodOverPeriodArgumentDescription";
            }
        }

        protected override ITableSchema TableSchema
        {
            get
            {
                return m_TableSchema;
            }
        }

        #endregion

        #region functions


        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            if (argument != null)
                DeserializePeriodOverPeriodArgument(argument);
        }

        protected override System.Data.DataTable GetData()
        {
            System.Data.DataTable result = GetSampleDataTable();
            // Values are assigned by column name, so the schema's column order doesn't affect
            // them.
            var row = result.NewRow();
            row[PeriodOverPeriodDescriptionSchema.ComparisonPeriodColumn] = m_PeriodOverPeriod.ComparisonPeriod;
            row[PeriodOverPeriodDescriptionSchema.RollupPeriodColumn] = m_PeriodOverPeriod.RollupPeriod;
            row[PeriodOverPeriodDescriptionSchema.ComparisonIntervalColumn] = m_PeriodOverPeriod.ComparisonInterval;
            row[PeriodOverPeriodDescriptionSchema.NumberOfComparisonsColumn] = m_PeriodOverPeriod.NumberOfComparisons;
            row[PeriodOverPeriodDescriptionSchema.TimeZoneColumn] = m_PeriodOverPeriod.SelectedTimeZone;
            row[PeriodOverPeriodDescriptionSchema.SelectedDatesColumn] = GetSelectedDateString();
            // The same text as the separator String.Join uses in GetSelectedDateString; the two
            // have to change together.
            row[PeriodOverPeriodDescriptionSchema.DateSeparatorColumn] = ";";
            result.Rows.Add(row);
            // AcceptChanges marks the new row Unchanged before the table is returned.
            result.AcceptChanges();
            return result;
        }

        public override string[] GetArgumentNames()
        {
            var result = new[]
            {
                "PeriodOverPeriod"
            };
            return result;
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }


        #region data handling

        private void DeserializePeriodOverPeriodArgument(ArgumentEnvelope argument)
        {
            if (!Serializer.TryDeserialize(argument.ArgumentData, out m_PeriodOverPeriod))
                throw new ArgumentDeserializationException("PeriodOverPeriod", typeof(PeriodOverPeriodArgument));
        }

        private string GetSelectedDateString()
        {
            List<string> result = new List<string>();
            PeriodOverPeriodArgumentReader helper = new PeriodOverPeriodArgumentReader(m_PeriodOverPeriod);
            // The date ranges come from the reader, not straight from the argument, and only each
            // range's start date is kept.
            List<DateRangeArgument> ranges = helper.GetDateRanges();

            foreach (DateRangeArgument range in ranges)
            {
                // A new DateTimeFormatInfo is culture-invariant, so the '/' prints as a slash
                // whatever the thread culture is. For example, a start on the fifth day of the
                // third month prints as year/03/05.
                string date = range.StartDate.ToString("yyyy/MM/dd", new System.Globalization.DateTimeFormatInfo()  );
                result.Add(date);
            }

            // Joins the dates with no trailing separator. Three ranges give three dates with two
            // semicolons between them, and no ranges give an empty string.
            string resultString = String.Join(";", result.ToArray()); 
            return resultString;
        }


        
        #endregion

        #endregion
    }
}
