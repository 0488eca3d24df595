/*
 * Builds the electrical detail table for one generator. The inherited GetGeneratorDataDetails adds
 * rows for the interval measurements, then a derived load-percentage series is added from the
 * nameplate-rating measurement's rows. A missing generator or an empty interval list posts a
 * warning instead. Last, if a group is selected, local timestamps are shifted to that group's time
 * zone. This runs after all inserts, so the calculated rows are shifted too.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;

using ValreNex.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Provider;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.ViewArguments;

using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using LogicalMeasurement = JaldeMex.Power.Solutions.EPSS.Configuration.Business.LogicalMeasurement;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.View.Definition;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class GeneratorElectricalDataDetailsViewProvider : GeneratorDataDetailsViewProvider
    {
        #region ViewProviderBase Overrides

        public override String Name
        {
            get { return "ReportView_EPSS_GeneratorElectricalDataDetails"; }
        }

        protected override DataTable GetData()
        {
            DataTable table = this.GetSampleDataTable();
            List<LogicalMeasurement> intervalLogicalMeasurements = new List<LogicalMeasurement>();
            ReportBusinessLogic businessLogic = new ReportBusinessLogic(new EPSSConfigurationDataAccess());
            Generator generator = businessLogic.GetGenerator(this.m_GeneratorID);
            if (generator != null)
            {
                // Retrieve all interval logical measurements
                intervalLogicalMeasurements.AddRange(generator.ElectricalMeasurementMap.IntervalMeasurements);

                if (intervalLogicalMeasurements.Count > 0)
                {
                    // Insert generator data
                    GetGeneratorDataDetails(generator, table, intervalLogicalMeasurements);

                    // Calculate and insert rows for the Load % measurement
                    LogicalMeasurement lgmRow = businessLogic.GetLoadLogicalMeasurement();
                    if (lgmRow != null)
                    {
                        // This must come after GetGeneratorDataDetails, because it reads the rows
                        // that call added for the nameplate-rating measurement. No load rows are
                        // added if GetLoadLogicalMeasurement returns null.
                        AddCalculatedLoadPercentageData(table, lgmRow, generator.NamePlateRatingMeasurement.LogicalMeasurementID, generator.NamePlateRating);
                    }
					
				}
				else
				{
                    string message = string.Format("The generator {0} has no interval electrical logical measurements associated with it.",
                                                         generator.LogicalSourceName);
                    PostMessage(new ViewMessageHandlerArgs("GenElecLogicalMeasIntervalConfig",
                                                           message,
                                                           "Warning"));
				}
            }
			else
			{
			    string message = string.Format("The generator with ID {0} could not be found.",
			                                   m_GeneratorID);
			    PostMessage(new ViewMessageHandlerArgs("GeneratorConfiguration",
			                                           message,
			                                           "Warning"));
			}

            // This runs on every path, including the not-found path, so a returned table with no
            // rows still goes through the update.
            if (this.m_selectedGroup != null)
            {
                Common.Utilities.UpdateLocalTimestampForTimeZone(this.m_selectedGroup.TimeZone, table);
            }

            return table;
        }
        #endregion

        /// <summary>
        /// Appends one load-percentage row per existing row of the nameplate-rating measurement. It
        /// copies both timestamps and tags the row with the load measurement's ID and names. The
        /// unit column is not set on these rows.
        /// </summary>
        private void AddCalculatedLoadPercentageData(DataTable table, LogicalMeasurement load, int nameplateRatingMeasurementID, int nameplateRating)
        {
            // Select returns a fixed array, so rows added inside the loop are not seen by this
            // same loop.
            DataRow[] loadRows = table.Select(string.Format("{0}={1}", GeneratorDataDetailsViewSchema.LogicalMeasurementIdColumn, nameplateRatingMeasurementID));
            foreach (DataRow r in loadRows)
            {
                DataRow row = table.NewRow();
                row[GeneratorDataDetailsViewSchema.TimestampLocalColumn] = r[GeneratorDataDetailsViewSchema.TimestampLocalColumn];
                row[GeneratorDataDetailsViewSchema.TimestampUTCColumn] = r[GeneratorDataDetailsViewSchema.TimestampUTCColumn];
                // The cast needs the cell to hold a boxed double, or it throws
                // InvalidCastException. Dividing a double by the int rating keeps the fraction:
                // 450.0 logged against a rating of 500 gives 100.0 × 0.9 = 90.0.
                row[GeneratorDataDetailsViewSchema.LoggedDataValueColumn] = 100.0 * ((double)r[GeneratorDataDetailsViewSchema.LoggedDataValueColumn] / nameplateRating);
                row[GeneratorDataDetailsViewSchema.LogicalMeasurementIdColumn] = load.LogicalMeasurementID;
                row[GeneratorDataDetailsViewSchema.LogicalMeasurementNameColumn] = load.LogicalMeasurementName;
                row[GeneratorDataDetailsViewSchema.LogicalMeasurementShortNameColumn] = load.LogicalMeasurementShortName;
                table.Rows.Add(row);
            }
        }
    }
}
