/*
 * Builds the exhaust-gas-temperature detail table for one generator. It passes that map's interval
 * measurements to the inherited GetGeneratorDataDetails. It posts a warning when there are none,
 * or when the generator cannot be found. No calculated series is added here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;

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
    public class GeneratorExhaustGasDataDetailsViewProvider : GeneratorDataDetailsViewProvider
    {
        #region ViewProviderBase Overrides

        public override String Name
        {
            get { return "ReportView_EPSS_GeneratorExhaustGasDataDetails"; }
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
                intervalLogicalMeasurements.AddRange(generator.ExhaustGasTemperatureMeasurementMap.IntervalMeasurements);

                if (intervalLogicalMeasurements.Count > 0)
                {
                    // Insert generator data
                    GetGeneratorDataDetails(generator, table, intervalLogicalMeasurements);
				}
				else
				{
                    string message = string.Format("The generator {0} has no interval exhaust gas logical measurements associated with it.",
                                                         generator.LogicalSourceName);
                    PostMessage(new ViewMessageHandlerArgs("GenExhaustGasLogicalMeasIntervalConfig",
                                                           message,
                                                           "Warning"));
				}

                // The time-zone shift sits inside the found-generator branch, so a missing
                // generator returns the sample table without it. When a group is selected, it
                // still runs after the empty-list warning.
                if (this.m_selectedGroup != null)
                {
                    Common.Utilities.UpdateLocalTimestampForTimeZone(this.m_selectedGroup.TimeZone, table);
                }
            }
			else
			{
			    string message = string.Format("The generator with ID {0} could not be found.",
			                                   m_GeneratorID);
			    // "GeneratorConfiguration" is the same message key the electrical detail provider
			    // uses for a missing generator.
			    PostMessage(new ViewMessageHandlerArgs("GeneratorConfiguration",
			                                           message,
			                                           "Warning"));
			}

            return table;
        }
        #endregion
    }
}
