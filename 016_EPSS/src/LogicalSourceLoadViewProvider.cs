/*
 * Shared logic for load views of logical sources. For each source it fetches the logged load data
 * over the date range and adds local timestamps in the range's time zone. It then writes one of
 * three results: a single summary row with the peak over the whole range, one detail row per day
 * from daily maximums, or a no-data row when fewer than two samples come back. Subclasses fill the
 * protected fields from their arguments. _reportGroup must be set before any row builder is
 * called, because every row copies its group name. Percentage columns hold fractions of the rating
 * and are left unset when the rating is zero or negative.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ValreNex.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Reporting.Common;
using ValreNex.Serialization;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Resources;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Base class for the load view providers of logical sources.
    /// </summary>
    public abstract class LogicalSourceLoadViewProvider : EPSSViewProviderBase
    {
        #region Fields

        /// <summary>
        /// False selects one summary row per source. True selects one row per day.
        /// </summary>
        protected bool _dailyRollupMode;
        /// <summary>
        /// The column that peak timestamps are read from. It starts on UTC, and subclasses may
        /// switch it to the local column.
        /// </summary>
        protected string _timestampColumn = "TimestampUtc";
        /// <summary>
        /// Assigned by the subclass before the row builders run; this class only reads it.
        /// </summary>
        protected ReportBusinessLogic _rbl;
        protected LogicalGroupArgument _logicalGroup;
        /// <summary>
        /// Supplies both the query window and the time zone used for local timestamps and daily
        /// grouping.
        /// </summary>
        protected ValreNex.Reporting.View.ViewArguments.DateRangeArgument _dateRange;
        /// <summary>
        /// Its GroupName is written into every row, so it must be non-null before any row is built.
        /// </summary>
        protected Group _reportGroup;
        #endregion
        #region Local Methods
        /// <summary>
        /// Must contain a {0} placeholder. It is formatted with the logical source name.
        /// </summary>
        protected abstract string GetNoDataForSourceFormatString();

        #endregion

        #region Overrides

        /// <summary>
        /// Gets the table schema.
        /// </summary>
        /// <value>The table schema.</value>
        protected override ITableSchema TableSchema
        {
            get { return new LogicalSourceLoadViewSchema(); }
        }

        /// <summary>
        /// Returns the shared platform data-access object from PlatformDataAccessFactory.
        /// </summary>
        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        /// <summary>
        /// Scans every logged row for the largest Value and writes that peak, its timestamp and the
        /// derived capacity figures into one row. The row is added only if some Value exceeds
        /// double.MinValue. If every value is NaN, for example, nothing is added.
        /// </summary>
        protected void CreateSummaryDataRow(DataTable loadDataTable, DataTable loggedData, LoadLogicalSource lls)
        {
            // Get the LogicalSource info
            double rating = lls.Rating.Value;
            DataRow row = loadDataTable.NewRow();
            row[LogicalSourceLoadViewSchema.ReportGroupColumn] = _reportGroup.GroupName;
            row[LogicalSourceLoadViewSchema.LogicalSourceNameColumn] = lls.LogicalSourceName;
            row[LogicalSourceLoadViewSchema.LogicalSourceIdColumn] = lls.LogicalSourceID;
            row[LogicalSourceLoadViewSchema.RatingColumn] = rating;
            row[LogicalSourceLoadViewSchema.UnitColumn] = lls.LoadMeasurement.LogicalMeasurementUnit;
            // False marks this row as having data, as opposed to the row built by CreateNoDataRow.
            row[LogicalSourceLoadViewSchema.NoDataForAtsColumn] = false;

            int timestampOrdinal = loggedData.Columns.IndexOf("SourceId");
            int valueOrdinal = loggedData.Columns.IndexOf("MeasurementId");

            // Find the maximum value based on the logged data
            double maxLoad = double.MinValue;
            DataRow maxRow = null;
            // The test uses strict greater-than, so when several rows share the maximum, the first
            // one in table order wins.
            foreach (DataRow dataRow in loggedData.Rows)
            {
                if ((double)dataRow["Value"] > maxLoad)
                {
                    maxLoad = (double)dataRow["Value"];
                    maxRow = dataRow;
                }
            }

            DateTime maxDateTime = DateTime.MinValue;
            if (maxRow != null)
            {
                double peakLoad = (double)maxRow["Value"];

                row[LogicalSourceLoadViewSchema.PeakLoadColumn] = peakLoad;

                // Read from the column that _timestampColumn names, so the stored time is UTC or
                // local depending on the date-range argument.
                maxDateTime = (DateTime)maxRow[_timestampColumn];

                row[LogicalSourceLoadViewSchema.TimestampColumn] = maxDateTime;

                // For example, a rating of 100 and a peak of 80 give 0.8, 20 and 0.2. With a
                // rating of 0 or below, these three columns stay unset, which avoids dividing by
                // zero.
                if (rating > 0)
                {
                    // calculate the remaining columns
                    row[LogicalSourceLoadViewSchema.PeakLoadPercentageColumn] = peakLoad / rating;
                    row[LogicalSourceLoadViewSchema.AvailableCapacityColumn] = rating - peakLoad;
                    row[LogicalSourceLoadViewSchema.AvailableCapacityPercentageColumn] = (rating - peakLoad) / rating;
                }

                loadDataTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// Produces one detail row for each entry GetMaximums returns when grouping the logged data
        /// by day, within the date range and on the chosen timestamp column.
        /// </summary>
        protected void GetDailyMaximumData(DataTable loadDataTable, DataTable loggedData, LoadLogicalSource lls)
	    {
	         List<DateTimeValue > dailyMaximums = GetMaximums(loggedData, _dateRange, _timestampColumn, GroupingType.Daily);
	         
	        foreach (var dailyMax in dailyMaximums)
	        {
	            // Each entry's IsFiller flag is copied into the row, so the consumer can tell
	            // those entries apart.
	            CreateDetailRow(loadDataTable, dailyMax.Timestamp, dailyMax.Value, dailyMax.IsFiller, lls);
	        }
	    }

        /// <summary>
        /// Builds one row for a given date and peak. Unlike the summary row, it is always added,
        /// and it also records the filler flag.
        /// </summary>
        protected void CreateDetailRow(DataTable loadDataTable, DateTime date, double dailyPeak, bool fillerRow, LoadLogicalSource lls)
        {
            DataRow row = loadDataTable.NewRow();
            double rating = lls.Rating.Value;
            row[LogicalSourceLoadViewSchema.ReportGroupColumn] = _reportGroup.GroupName;
            row[LogicalSourceLoadViewSchema.LogicalSourceNameColumn] = lls.LogicalSourceName;
            row[LogicalSourceLoadViewSchema.LogicalSourceIdColumn] = lls.LogicalSourceID;
            row[LogicalSourceLoadViewSchema.TimestampColumn] = date;
            row[LogicalSourceLoadViewSchema.PeakLoadColumn] = dailyPeak;
            row[LogicalSourceLoadViewSchema.RatingColumn] = rating;
            row[LogicalSourceLoadViewSchema.UnitColumn] = lls.LoadMeasurement.LogicalMeasurementUnit;
            row[LogicalSourceLoadViewSchema.NoDataForAtsColumn] = false;
            row[LogicalSourceLoadViewSchema.FillerRowColumn] = fillerRow;

            // Uses the same rules as the summary row. For example, a rating of 50 and a peak of 60
            // give 1.2, −10 and −0.2. A rating of 0 or below leaves these columns unset.
            if (rating > 0)
            {
                // calculate the remaining columns
                row[LogicalSourceLoadViewSchema.PeakLoadPercentageColumn] = dailyPeak / rating;
                row[LogicalSourceLoadViewSchema.AvailableCapacityColumn] = rating - dailyPeak;
                row[LogicalSourceLoadViewSchema.AvailableCapacityPercentageColumn] = (rating - dailyPeak) / rating;
            }

            loadDataTable.Rows.Add(row);
        }

        /// <summary>
        /// Entry point for one source, which routes to daily rows, a summary row or a no-data row.
        /// </summary>
        protected void GetLoadDataForLogicalSource(DataTable loadDataTable, LoadLogicalSource lls)
        {
            // A source without a load measurement gets no row at all, not even a no-data row.
            if (lls.LoadMeasurement != null)
            {
                DataTable loggedData = GetHistoricalData(lls.LoadMeasurement, _dateRange);
                // At least two samples are required, so a single logged value is treated the same
                // as no data.
                if (loggedData != null && loggedData.Rows.Count > 1)
                {
                    // converts the UTC timestamps into to the selected timezone...
                    AddLocalTimestamp(loggedData, _dateRange.GetTimeZoneInfo());

                    // The rollup flag alone picks between per-day rows and a single summary row.
                    if (_dailyRollupMode)
                    {
                            GetDailyMaximumData(loadDataTable, loggedData, lls);
                    }
                    else
                    {
                        CreateSummaryDataRow(loadDataTable, loggedData, lls);
                    }
                }
                else
                {
                    // Posts an info message that uses the same formatted text for both of its
                    // parts, then adds a visible no-data row so the source still appears in the
                    // table.
                    PostInfoMessage(string.Format(GetNoDataForSourceFormatString(), lls.LogicalSourceName),
                                    string.Format(GetNoDataForSourceFormatString(), lls.LogicalSourceName));
                    //Create a ''No Data'' Row
                    CreateNoDataRow(loadDataTable, lls);

                }
            }
            // Commits the rows after each source, so the table never holds pending additions
            // between sources.
            loadDataTable.AcceptChanges();
        }
        /// <summary>
        /// Creates a No Data Row
        /// </summary>
        /// <param name="loadDataTable"></param>
        /// <param name="lls"></param>
        protected void CreateNoDataRow(DataTable loadDataTable, LoadLogicalSource lls)
        {
            // A no-data row leaves timestamp, peak and capacity columns unset and sets
            // NoDataForAts to true.
            var noDataRow = loadDataTable.NewRow();

            double rating = lls.Rating.Value;
            noDataRow[LogicalSourceLoadViewSchema.ReportGroupColumn] = _reportGroup.GroupName;
            noDataRow[LogicalSourceLoadViewSchema.LogicalSourceNameColumn] = lls.LogicalSourceName;
            noDataRow[LogicalSourceLoadViewSchema.LogicalSourceIdColumn] = lls.LogicalSourceID;
            noDataRow[LogicalSourceLoadViewSchema.RatingColumn] = rating;
            noDataRow[LogicalSourceLoadViewSchema.UnitColumn] = lls.LoadMeasurement.LogicalMeasurementUnit;
            noDataRow[LogicalSourceLoadViewSchema.NoDataForAtsColumn] = true;

            loadDataTable.Rows.Add(noDataRow);
        }
        #endregion
    }
}
