using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel.Composition;

using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.Aggregation;
using ValreNex.Data;
using System.Linq;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Common;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Definition;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Defines methods for View Provider.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public abstract class GeneratorDataSummaryRollupViewProvider : ViewProviderBase
    {
        /// <summary>
        /// -1 means no GeneratorID argument has been deserialized yet.
        /// </summary>
        protected int m_GeneratorID = -1;
        protected DateTime m_GeneratorStart;
        protected DateTime m_GeneratorStop;
        protected RunInformationArgument _RunInformation;

        /// <summary>
        /// Gets the name of the view provider.
        /// </summary>
        /// <returns>The name.</returns>
        public override string Name
        {
            get
            {
                return "ReportView_EPSS_GeneratorDataSummaryRollup";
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
                return new GeneratorDataSummaryRollupViewSchema();
            }
        }

        /// <summary>
        /// Deserializes the argument.
        /// </summary>
        /// <param name="argument">The argument.</param>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            // Argument names not listed here are ignored. The fields then keep their defaults:
            // GeneratorID -1, start and stop DateTime.MinValue, and RunInformation null.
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
                    DeserializeArgument<RunInformationArgument>(argument, ref _RunInformation);
                    break;
            }
        }

        /// <summary>
        /// Gets the argument names.
        /// </summary>
        /// <returns>The names.</returns>
        public override string[] GetArgumentNames()
        {
            return GeneratorDataSummaryRollupViewDefinition.GetArgumentNames();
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
        /// This is a placeholder row for stage 1 with empty text and zero values.
        /// LCLTestMeasurementsConfigured is false here, while rows written by InsertData set it to
        /// true, so readers can tell the two apart.
        /// </summary>
        protected void InsertNotConfiguredRow(DataTable table)
        {
            DataRow row = table.NewRow();
            row[GeneratorDataSummaryRollupViewSchema.StageColumn] = 1;
            row[GeneratorDataSummaryRollupViewSchema.QuantityColumn] = string.Empty;
            row[GeneratorDataSummaryRollupViewSchema.UnitsColumn] = string.Empty;
            row[GeneratorDataSummaryRollupViewSchema.LCLFoundColumn] = false;

            row[GeneratorDataSummaryRollupViewSchema.MinColumn] = 0d;
            row[GeneratorDataSummaryRollupViewSchema.AvgColumn] = 0d;
            row[GeneratorDataSummaryRollupViewSchema.MaxColumn] = 0d;
            row[GeneratorDataSummaryRollupViewSchema.LCLTestMeasurementsConfiguredColumn] = false;
            table.Rows.Add(row);
        }

        /// <summary>
        /// Inserts the aggregated data of a logical measurement for a stage.
        /// </summary>
        /// <param name="table">The table to insert into.</param>
        /// <param name="lm">The logical measurement.</param>
        /// <param name="gen">The generator.</param>
        /// <param name="RollupStartDateUTC">The start of the rollup in UTC.</param>
        /// <param name="RollupEndDateUTC">The end of the rollup in UTC.</param>
        /// <param name="stage">The stage.</param>
        /// <param name="lclFound">Whether the LCL was found.</param>
        /// <param name="exclusionMethod">The data point exclusion method.</param>
        protected void InsertData(DataTable table, LogicalMeasurement lm, Generator gen, DateTime RollupStartDateUTC, DateTime RollupEndDateUTC, int stage, bool lclFound, DataPointExclusionMethod exclusionMethod)
        {
            // A new historical data provider is created for every call. Its messages are forwarded
            // through genHistDataViewProvider_Message so they reach this provider's listeners.
            GeneratorHistoricalDataViewProvider genHistDataViewProvider = new GeneratorHistoricalDataViewProvider();
            //this is the way to provide messages back if the object is not owned by the Main view provider.
            genHistDataViewProvider.Message += new ViewMessageHandler(genHistDataViewProvider_Message);

            genHistDataViewProvider.DataPointExclusionMethod = exclusionMethod;

            // RunInformation must have been deserialized before this point. If it is null, reading
            // SelectedTimeZone throws.
            DataTable historicalData = genHistDataViewProvider.GetData(lm.SourceID, (int)lm.MeasurementID, RollupStartDateUTC, RollupEndDateUTC, _RunInformation.SelectedTimeZone);
            // A null or empty result adds no row for this stage and measurement. Only a warning is
            // posted.
            if (historicalData != null && historicalData.Rows.Count > 0)
            {
                // The columns are found by name. IndexOf returns -1 when a column is absent, and
                // that -1 is passed on to the aggregators unchecked.
                int sourceColumnIndex = historicalData.Columns.IndexOf(GeneratorHistoricalDataViewSchema.SourceIDColumn);
                int measurementColumnIndex = historicalData.Columns.IndexOf(GeneratorHistoricalDataViewSchema.MeasurementIDColumn);

                // Insert the stage's aggregation data for the quantity.
                DataRow row = table.NewRow();
                row[GeneratorDataSummaryRollupViewSchema.StageColumn] = stage;
                row[GeneratorDataSummaryRollupViewSchema.QuantityColumn] = lm.LogicalMeasurementName;
                row[GeneratorDataSummaryRollupViewSchema.UnitsColumn] = lm.LogicalMeasurementUnit;
                row[GeneratorDataSummaryRollupViewSchema.LCLFoundColumn] = lclFound;

                AggregatorBase aggregator = null;

                // Min and Max are given the timestamp column as well as the value column, while
                // Average is given only the value column.
                aggregator = new MinimumAggregator(GeneratorHistoricalDataViewSchema.LoggedDataValueColumn, GeneratorHistoricalDataViewSchema.TimestampUTCColumn);
                row[GeneratorDataSummaryRollupViewSchema.MinColumn] = GetAggregateData(historicalData, sourceColumnIndex, measurementColumnIndex, aggregator);

                aggregator = new AverageAggregator(GeneratorHistoricalDataViewSchema.LoggedDataValueColumn);
                row[GeneratorDataSummaryRollupViewSchema.AvgColumn] = GetAggregateData(historicalData, sourceColumnIndex, measurementColumnIndex, aggregator);

                aggregator = new MaximumAggregator(GeneratorHistoricalDataViewSchema.LoggedDataValueColumn, GeneratorHistoricalDataViewSchema.TimestampUTCColumn);
                row[GeneratorDataSummaryRollupViewSchema.MaxColumn] = GetAggregateData(historicalData, sourceColumnIndex, measurementColumnIndex, aggregator);
                // Only rows built from real aggregated data get true.
                row[GeneratorDataSummaryRollupViewSchema.LCLTestMeasurementsConfiguredColumn] = true;
                table.Rows.Add(row);
            }
            else
            {
                // The rollup dates are formatted with the current culture's default DateTime
                // format.
                string messageText = string.Format(
                    "No data found for generator {0} and logical measurement {1} (SourceID {2} and MeasurementID {3}) between {4} and {5} UTC Time",
                    gen.LogicalSourceName, lm.LogicalMeasurementName, lm.SourceID, lm.MeasurementID,
                    RollupStartDateUTC, RollupEndDateUTC);

                // This is a warning rather than an error, so one measurement without data does not
                // stop the other measurements from being reported.
                PostMessage(new ViewMessageHandlerArgs("NODATAFORSOURCEORMEASUREMENT", messageText, "Warning"));
            }
        }

        /// <summary>
        /// Handles the Message event of the genHistDataViewProvider control.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="args">The <see cref="ValreNex.Reporting.View.ViewMessageHandlerArgs"/> instance containing the event data.</param>
        private void genHistDataViewProvider_Message(object sender, ViewMessageHandlerArgs args)
        {
            PostMessage(args);
        }

        /// <summary>
        /// Gets the aggregate data.
        /// </summary>
        /// <param name="loggedData">The logged data.</param>
        /// <param name="sourceColumnIndex">Index of the source column.</param>
        /// <param name="measurementColumnIndex">Index of the measurement column.</param>
        /// <param name="aggregator">The aggregator.</param>
        /// <returns>The aggregate value as DBNull, or the aggregated value.</returns>
        private object GetAggregateData(DataTable loggedData, int sourceColumnIndex, int measurementColumnIndex, AggregatorBase aggregator)
        {
            DataTable aggregatedTable = aggregator.Aggregate(loggedData, sourceColumnIndex, measurementColumnIndex);

            // Any result other than exactly one row is stored as DBNull. For example, an empty or
            // a two-row aggregate table both leave the cell null instead of picking a value.
            if (aggregatedTable == null || aggregatedTable.Rows.Count != 1)
                return DBNull.Value;

            // Get the aggregated data.
            return aggregatedTable.Rows[0]["Value"];
        }

        /// <summary>
        /// Returns true at the first aggregatable measurement. A null or empty list returns false.
        /// </summary>
        private bool HasAggregatableMeasurement(List<LogicalMeasurement> MeasurementMap)
        {
            bool _bIsList = false;
            if (MeasurementMap != null && MeasurementMap.Count > 0)
            {
                foreach (LogicalMeasurement lg in MeasurementMap)
                {
                    if (lg.IsAggregatable)
                    {
                        _bIsList = true;
                        break;
                    }
                }
            }
            return _bIsList;
        }

        /// <summary>
        /// A function that will set default values for the important view arguments.
        /// </summary>
        /// <remarks>This function should ONLY be used for testing. No returned values need be read and this function does
        /// not affect the DataSet's values. This function only affects the default values for the arguments.
        /// These default values will be used when attempting to refresh the data of this report view.</remarks>
        private void InitializeSampleArguments()
        {
            // initialize default values. these values will be used when attempting to fill the dataset.
            m_GeneratorID = 1;
            // The sample window is exactly two days long. Because stop is later than start, the
            // rollup range is never empty.
            m_GeneratorStart = new DateTime(2009, 11, 18, 0, 0, 0);
            m_GeneratorStop = new DateTime(2009, 11, 20, 0, 0, 0);
        }
    }
}
