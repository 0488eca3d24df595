using System.Collections.Generic;
using System.Data;
using System.ComponentModel.Composition;

using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Processor;

using System;
using ValreNex.Reporting.Aggregation;
using ValreNex.Data;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Common;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Definition;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Defines methods for the GeneratorDataDetailsViewProvider class.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class GeneratorDataDetailsViewProvider : ViewProviderBase
    {
		/// <summary>
		/// Stays -1 when no GeneratorID argument is supplied, so GetData then looks up generator
		/// -1. The fields are protected so derived providers read the same arguments.
		/// </summary>
		protected int m_GeneratorID = -1;
		protected DateTime m_GeneratorStart;
		protected DateTime m_GeneratorStop;
        /// <summary>
        /// Must be deserialized before GetData runs, because GetGeneratorDataDetails reads its
        /// SelectedTimeZone and only the RunInformation argument sets it.
        /// </summary>
        protected RunInformationArgument _RunInformation;
        protected Group m_selectedGroup;

		/// <summary>
		/// Gets the name of the view provider.
		/// </summary>
		/// <returns>The name.</returns>
		public override string Name
		{
			get
			{
				return "ReportView_EPSS_GeneratorDataDetails";
			}
		}

		/// <summary>
		/// Gets the table schema.
		/// </summary>
		/// <returns>The schema.</returns>
		protected override ITableSchema TableSchema
		{
			get
			{
				return new GeneratorDataDetailsViewSchema();
			}
		}

        /// <summary>
        /// Deserializes the argument.
        /// </summary>
        /// <param name="argument">The argument.</param>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
	        switch (argument.ArgumentName)
	        {
		        case "GeneratorID":
			        m_GeneratorID = Serializer.Deserialize<int>(argument.ArgumentData);
			        break;

		        case "GeneratorStart":
			        m_GeneratorStart = Serializer.Deserialize<DateTime>(argument.ArgumentData);
			        break;

		        case "GeneratorStop":
			        m_GeneratorStop = Serializer.Deserialize<DateTime>(argument.ArgumentData);
			        break;

                case "RunInformation":
                    _RunInformation = Serializer.Deserialize<RunInformationArgument>(argument.ArgumentData);

                    // Resolves the run's group and, when it exists, shifts the run information to
                    // the group's time zone. With no matching group the run information is kept as
                    // deserialized and m_selectedGroup stays null.
                    ReportBusinessLogic epssDataAccessManager = new ReportBusinessLogic(new JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess.EPSSConfigurationDataAccess());
                    m_selectedGroup = epssDataAccessManager.GetGroup(_RunInformation.GroupArgument.LogicalGroupId);
                    if (m_selectedGroup != null)
                        Utilities.AdjustRunInformationForGroupTimeZone(m_selectedGroup.TimeZone, _RunInformation);
                    break;
            }
        }

        /// <summary>
        /// Gets the data for the view provider feed.
        /// </summary>
        /// <returns>Data.</returns>
        protected override DataTable GetData()
        {
            DataTable resultsTable = base.GetSampleDataTable();
            List<LogicalMeasurement> generatorIntervalLogicalMeasurements = new List<LogicalMeasurement>();
            ReportBusinessLogic epssDataAccessManager = new ReportBusinessLogic(new JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess.EPSSConfigurationDataAccess());
            Generator generator = epssDataAccessManager.GetGenerator(m_GeneratorID);
            if (generator != null)
            {
                // Interval measurements from all four maps go into one request, in this order:
                // electrical, engine data, engine temperature, exhaust gas temperature.
                generatorIntervalLogicalMeasurements.AddRange(generator.ElectricalMeasurementMap.IntervalMeasurements);
                generatorIntervalLogicalMeasurements.AddRange(generator.EngineDataMeasurementMap.IntervalMeasurements);
                generatorIntervalLogicalMeasurements.AddRange(generator.EngineTemperatureMeasurementMap.IntervalMeasurements);
                generatorIntervalLogicalMeasurements.AddRange(generator.ExhaustGasTemperatureMeasurementMap.IntervalMeasurements);

                // With no interval measurements no data is queried. A warning is posted and the
                // empty sample table is returned.
                if (generatorIntervalLogicalMeasurements.Count > 0)
                {
                    GetGeneratorDataDetails(generator, resultsTable, generatorIntervalLogicalMeasurements);
                }
                else
                {
                    string messageText = string.Format("The generator {0} has no interval logical measurements associated with it.", generator.LogicalSourceName);
                    PostMessage(new ViewMessageHandlerArgs("GenLogicalMeasIntervalConfig", messageText, "Warning"));
                }
            }
            else
            {
                string messageText = string.Format("The generator with ID {0} could not be found.", m_GeneratorID);
                PostMessage(new ViewMessageHandlerArgs("GeneratorConfiguration", messageText, "Warning"));
            }
            return resultsTable;
        }

		/// <summary>
		/// Gets the argument names.
		/// </summary>
		/// <returns>The names.</returns>
		public override string[] GetArgumentNames()
		{
			return GeneratorDataDetailsViewDefinition.GetArgumentNames();
		}

		/// <summary>
		/// Gets the platform data access instance.
		/// </summary>
		/// <returns>The data access instance.</returns>
		protected override PlatformDataAccess GetPlatformDataAccessInstance()
		{
			return PlatformDataAccessFactory.GetInstance();
		}

		/// <summary>
		/// Gets the generator data details.
		/// </summary>
		/// <param name="generator">The generator.</param>
		/// <param name="resultsTable">The results table to output to.</param>
		/// <param name="intervalLogicalMeasurements">The measurements to get data for.</param>
		/// <returns>The results table.</returns>
		protected DataTable GetGeneratorDataDetails(Generator generator, DataTable resultsTable,
			List<LogicalMeasurement> intervalLogicalMeasurements)
		{
			// A fresh GeneratorDataViewProvider fetches the rows. Its own arguments are never
			// deserialized, so only the window and time zone passed here apply.
			GeneratorDataViewProvider genDataViewProvider = new GeneratorDataViewProvider();
            DataTable generatorData = genDataViewProvider.GetData(intervalLogicalMeasurements, 
                m_GeneratorStart, m_GeneratorStop, _RunInformation.SelectedTimeZone);

			// Null and empty results are handled the same way: nothing is merged and one warning
			// is posted.
			if (generatorData != null && generatorData.Rows.Count > 0)
			{
				MergeData(resultsTable, generatorData);
			}
			else
			{
				string messageText = string.Format(
					"No interval data found for generator {0} between {1} and {2} UTC Time",
					generator.LogicalSourceName,
					m_GeneratorStart,
					m_GeneratorStop);

				if (intervalLogicalMeasurements.Count > 0)
				{
					List<string> measurementDetails = new List<string>();
					foreach (LogicalMeasurement measurement in intervalLogicalMeasurements)
					{
						// Each entry reads as "Name (MeasurementID)", e.g. "Frequency (7)".
						measurementDetails.Add(string.Format("{0} ({1})",
							measurement.LogicalMeasurementName, measurement.MeasurementID));
					}
					messageText = string.Format("{0} for measurements (IDs): {1}", messageText,
						Common.Utilities.CreateListOfItems(measurementDetails));
				}
                PostMessage(new ViewMessageHandlerArgs("NODATAFORSOURCEORMEASUREMENT", messageText, "Warning"));
			}
			// Returns the same table that was passed in.
			return resultsTable;
		}

		/// <summary>
		/// A function that will set default values for the important view arguments.
		/// </summary>
		/// <remarks>This function should ONLY be used for testing. No returned values need be read and this function does
		/// not affect the DataSet's values. This function only affects the default values for the arguments.
		/// These default values will be used when attempting to refresh the data of this report view.</remarks>
		protected void InitializeSampleArguments()
		{
			// initialize default values. these values will be used when attempting to fill the dataset.
            m_GeneratorID = 1;
            // The sample window spans exactly one day.
            m_GeneratorStart = new DateTime(2009, 11, 19, 0, 0, 0);
            m_GeneratorStop = new DateTime(2009, 11, 20, 0, 0, 0);
		}
	}
}
