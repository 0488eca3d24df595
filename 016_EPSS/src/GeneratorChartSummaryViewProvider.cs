/*
 * Builds the chart table for one generator over a time window. DeserializeViewArgument fills the
 * generator id, start, stop and run information, and for run information also loads the group and
 * shifts the run to the group's time zone. GetData with a measurement list fetches logged data
 * through GeneratorDataViewProvider and merges it into the schema-shaped table. It then adds
 * threshold rows taken from GeneratorTestSummaryViewProvider, placed at the earliest and latest
 * valid timestamps. Local timestamps are re-based to the group's time zone only when a group was
 * loaded, and the RunInformation argument must arrive before fetching data because its
 * SelectedTimeZone is read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using ValreNex.Reporting.View;
using System.ComponentModel.Composition;
using JaldeMex.Power.Solutions.EPSS.View.Definition;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Exporting as IViewProvider lets a MEF composition container discover this provider without a
    /// direct reference.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class GeneratorChartSummaryViewProvider : ViewProviderBase
    {
        #region --- Fields ---

        private const int c_ThresholdLogicalMeasurementID = -1; // add ThresholdData with hardcoded LogicalMeasurementID -1
        /// <summary>
        /// Stays -1 until a GeneratorID argument is deserialized, and that value is what
        /// GetGenerator and the test summary query receive.
        /// </summary>
        protected int m_GeneratorID = -1;
        protected DateTime m_GeneratorStart;
        protected DateTime m_GeneratorStop;
        /// <summary>
        /// Holds the run information after it has been adjusted to the group's time zone; its
        /// SelectedTimeZone is passed to both the data provider and the test summary provider.
        /// </summary>
        protected RunInformationArgument _RunInformation;
        /// <summary>
        /// Null unless a RunInformation argument was deserialized and its group was found; while
        /// null, neither GetData overload re-bases local timestamps.
        /// </summary>
        protected Group m_selectedGroup;

        #endregion

        #region --- Constructors ---

        public GeneratorChartSummaryViewProvider()
        {
        }

        #endregion
        
        public override string Name { get { return "ReportView_EPSS_GeneratorChartSummary"; } }
        
        protected override ValreNex.Data.ITableSchema TableSchema
        {
            get { return new GeneratorChartSummaryViewSchema(); }
        }

        /// <summary>
        /// Called per argument envelope; unrecognized argument names fall through to the default
        /// case and are ignored.
        /// </summary>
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
                   
                    // Each RunInformation argument builds its own business logic over a new
                    // configuration data access to look up the group.
                    ReportBusinessLogic reportBusinessLogic = new ReportBusinessLogic(new EPSSConfigurationDataAccess());
                    //this needs to be set so the view providers can convert times.
                    m_selectedGroup = reportBusinessLogic.GetGroup(_RunInformation.GroupArgument.LogicalGroupId);
                    // When the group lookup returns null, the run information is kept exactly as
                    // deserialized, with no time zone adjustment.
                    if (m_selectedGroup != null)
                        JaldeMex.Power.Solutions.EPSS.View.Provider.Common.Utilities.AdjustRunInformationForGroupTimeZone(m_selectedGroup.TimeZone, _RunInformation);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the table from GetSampleDataTable without fetching any logged data, only
        /// re-basing its local timestamps when a group is known.
        /// </summary>
        protected override System.Data.DataTable GetData()
        {
            DataTable sampleDataTable = GetSampleDataTable();
            if (m_selectedGroup != null)
            {
                JaldeMex.Power.Solutions.EPSS.View.Provider.Common.Utilities.UpdateLocalTimestampForTimeZone(m_selectedGroup.TimeZone, sampleDataTable);
            }
            return sampleDataTable;
        }

        public override string[] GetArgumentNames()
        {
            return GeneratorChartSummaryViewDefinition.GetArgumentNames();
        }

        protected override ValreNex.Reporting.View.Platform.PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return ValreNex.Reporting.View.Platform.PlatformDataAccessFactory.GetInstance();
        }

        /// <summary>
        /// Entry point that takes an explicit measurement list; testTypeId chooses which threshold
        /// rows are added, and addUnitToThresholdData copies the unit of the first data row onto
        /// them.
        /// </summary>
        protected DataTable GetData(List<LogicalMeasurement> Measurements, int testTypeId, bool addUnitToThresholdData)
        {
            DataTable sampleDataTable = GetGeneratorChartSummary(Measurements, testTypeId, addUnitToThresholdData);
            if (m_selectedGroup != null)
            {
                JaldeMex.Power.Solutions.EPSS.View.Provider.Common.Utilities.UpdateLocalTimestampForTimeZone(m_selectedGroup.TimeZone, sampleDataTable);
            }
            return sampleDataTable;
        }
        
        #region --- Private methods ---
        /// <summary>
        /// get the data for measurements to plot in the chart
        /// </summary>
        private DataTable GetGeneratorChartSummary(List<LogicalMeasurement> Measurements, int testTypeId, bool addUnitToThresholdData)
        {
            // The result always starts from the sample table shape, so callers get the schema's
            // columns even when nothing is merged.
            DataTable Table = GetSampleDataTable();

            ReportBusinessLogic reportBusinessLogic = new ReportBusinessLogic(new EPSSConfigurationDataAccess());

            Generator selectedGenerator = reportBusinessLogic.GetGenerator(m_GeneratorID);
            string errMessage = string.Empty;
            // If the generator is not found or the list is empty, no message is posted and the
            // table is returned without merged data or thresholds.
            if ((selectedGenerator != null) && (Measurements.Count > 0))
            {
                // Get the data for the given range
                GeneratorDataViewProvider provider = new GeneratorDataViewProvider();
                DataTable dataTable;
                // Data is limited to the window set by the GeneratorStart and GeneratorStop
                // arguments.
                dataTable = provider.GetData(Measurements, m_GeneratorStart, m_GeneratorStop, this._RunInformation.SelectedTimeZone);

                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    // Add data to chart table
                    MergeData(Table, dataTable);

                    // if there is a threshold to add to the chart ... prepend some of this data to Table
                    string logicalMeasurementUnit = addUnitToThresholdData ? dataTable.Rows[0]["LogicalMeasurementUnit"] as string : null;
                    // The `as string` cast yields null for a DBNull or non-string unit, and that
                    // is coalesced to an empty string. The unit also stays empty when the flag is
                    // false.
                    InsertThresholdData(Table, testTypeId, logicalMeasurementUnit ?? string.Empty);
                }
                else
                {
                    // The window bounds are formatted with DateTime's default ToString and
                    // labelled as UTC.
                    errMessage = string.Format("No chartable data found for generator {0} between {1} and {2} UTC Time", selectedGenerator.LogicalSourceName, m_GeneratorStart, m_GeneratorStop);
                    if (Measurements.Count > 0)
                    {
                        var strings = new List<String>();
                        foreach (LogicalMeasurement measurement in Measurements)
                        {
                            strings.Add(String.Format("{0} ({1})", measurement.LogicalMeasurementName, measurement.MeasurementID));
                        }
                        // Each measurement contributes a "Name (MeasurementID)" entry, joined by
                        // CreateListOfItems and appended after "for measurements (IDs):".
                        errMessage = String.Format("{0} for measurements (IDs): {1}", errMessage, JaldeMex.Power.Solutions.EPSS.View.Provider.Common.Utilities.CreateListOfItems(strings));
                    }
                    PostMessage(new ValreNex.Reporting.View.ViewMessageHandlerArgs("NODATAFORSOURCEORMEASUREMENT", errMessage, "Warning"));

                }
            }
            // AcceptChanges marks every merged and inserted row as unchanged, so the returned
            // table carries no pending row states.
            Table.AcceptChanges();
            return Table;
        }

        /// <summary>
        /// add data for thresholdValue to the DataTable as DataRows
        /// </summary>
        /// <param name="Table"></param>
        /// <param name="testTypeId"></param>
        /// <param name="unit"></param>
        private void InsertThresholdData(DataTable Table, int testTypeId, string unit)
        {
            // Null comes back when the test summary has no rows, and an empty array when none
            // match the test type; either way no threshold rows are added.
            DataRow[] dataRowsArray = GetGeneratorTestSummaryDataRows(testTypeId);
            if (dataRowsArray != null && dataRowsArray.Length != 0)
            {
                // Get an array of the threshold data we need

                DateTime MinTimestampUTC;
                DateTime MinTimestampLocal;
                DateTime MaxTimestampUTC;
                DateTime MaxTimestampLocal;
                // Thresholds are added only when at least one row has a valid UTC timestamp to
                // anchor the line ends.
                if (GetMinMaxTimestampsFromTable(Table, out MinTimestampUTC, out MinTimestampLocal, out MaxTimestampUTC, out MaxTimestampLocal))
                {
                    // Stage starts at -1 and drops by one per threshold row, so three summary rows
                    // get LogicalMeasurementIDs -1, -2 and -3. For test type 3, stage * -1 turns
                    // these into stage numbers 1, 2 and 3.
                    int stage = -1;
                    string logicalMeasurementName = string.Empty;
                    string loggedValueStr = "0";
                    for (int i = 0; i < dataRowsArray.Length; i++)
                    {
                        // Test type ids outside 1 to 4 keep the previous name, which is empty on
                        // the first row.
                        switch (testTypeId)
                        {
                            case 3:
                                logicalMeasurementName = string.Format("{0} {1}", Resources.EPSSViewProviderResources.Stage, stage * -1);
                                break;
                            case 1:
                                logicalMeasurementName = Resources.EPSSViewProviderResources.MinNameplateLoad;
                                break;
                            case 4:
                                logicalMeasurementName = Resources.EPSSViewProviderResources.MinET;
                                break;
                            case 2:
                                logicalMeasurementName = Resources.EPSSViewProviderResources.MinEGT;
                                break;
                        }
                        
                        // The required threshold rating is carried as text into the Value column
                        // of both inserted rows.
                        loggedValueStr = dataRowsArray[i]["LCLTestRequiredThresholdRating"].ToString();

                        // add to front of data set ... this is the "MinimumValue" data set for the chart
                        InsertThresholdDataRow(Table, MinTimestampLocal, MinTimestampUTC, stage, logicalMeasurementName, logicalMeasurementName, unit, loggedValueStr);

                        // add to end of data set ... this is the "MaximumValue" data set for the chart
                        InsertThresholdDataRow(Table, MaxTimestampLocal, MaxTimestampUTC, stage, logicalMeasurementName, logicalMeasurementName, unit, loggedValueStr);
                        // Each summary row adds two rows with the same value, one at the minimum
                        // and one at the maximum timestamp, so the chart draws a level line across
                        // the data span.
                        stage--;
                    }
                }
            }
        }

        /// <summary>
        /// Return min and max all data  from Table as out args
        /// </summary>
        private bool GetMinMaxTimestampsFromTable(DataTable Table, out DateTime MinTimestampUTC, out DateTime MinTimestampLocal, out DateTime MaxTimestampUTC, out DateTime MaxTimestampLocal)
        {
            bool result = false;
            // The out values default to the SqlDateTime bounds, so they are always assigned even
            // when false is returned.
            MinTimestampUTC = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            MinTimestampLocal = MinTimestampUTC;
            MaxTimestampUTC = System.Data.SqlTypes.SqlDateTime.MaxValue.Value;
            MaxTimestampLocal = MaxTimestampUTC;
            DateTime dateTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            // The minimum SQL date is rendered in the invariant culture so the Select filter
            // expression can compare against it.
            string zeroDate = dateTime.ToString(CultureInfo.InvariantCulture);

            if (Table.Rows.Count > 0)
            {
                // skip any rows with dates refering to old ExpandTime artifacts
                string filter = string.Format("{0} > '{1}'", "TimestampUtc", zeroDate);
                // Only rows strictly after the minimum SQL date are kept, sorted ascending by UTC.
                // For rows at 10:00, 10:05 and a 1753 placeholder, the minimum is 10:00 and the
                // maximum 10:05.
                DataRow[] dataRows = Table.Select(filter, string.Format("{0} ASC", "TimestampUtc"));
                if (dataRows != null && dataRows.Length != 0)
                {
                    // Values are read back by converting the cell to text and parsing it with the
                    // current culture.
                    MinTimestampUTC = DateTime.Parse(dataRows[0]["TimestampUtc"].ToString());
                    MinTimestampLocal = DateTime.Parse(dataRows[0]["Timestamp"].ToString());
                    MaxTimestampUTC = DateTime.Parse(dataRows[dataRows.Length - 1]["TimestampUtc"].ToString());
                    MaxTimestampLocal = DateTime.Parse(dataRows[dataRows.Length - 1]["Timestamp"].ToString());
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// initialized GeneratorTestSummary and find DataRow[] that fits the testTypeId
        /// </summary>
        private DataRow[] GetGeneratorTestSummaryDataRows(int testTypeId)
        {
            // emulate GeneratorTestSummary report
            GeneratorTestSummaryViewProvider generatorTestSummaryViewProvider = new GeneratorTestSummaryViewProvider();
            // The summary is produced for the same generator, window and selected time zone as the
            // chart data.
            DataTable dataTable = generatorTestSummaryViewProvider.GetData(m_GeneratorID, m_GeneratorStart, m_GeneratorStop, this._RunInformation.SelectedTimeZone);
            string filter = string.Empty;
            // Test types 1 and 3 both take minimum and transient test rows; any other type matches
            // LCLTestTypeID directly.
            if (testTypeId == 1 || testTypeId == 3)
                filter = string.Format("{0}={1} OR {0}={2}", "LCLTestTypeID", (int)TestTypes.Test_Minimum, (int)TestTypes.Test_Transient);
            else
                filter = string.Format("{0}={1}", "LCLTestTypeID", testTypeId);
            // Sorting by evaluation stage makes the stage numbering in InsertThresholdData follow
            // the evaluation order.
            string sort = string.Format("{0} ASC", "LCLEvaluationStage");

            // Returning null here, instead of an empty array, is what the caller's null check
            // handles.
            if (dataTable == null || dataTable.Rows.Count <= 0)
            {
                return null;
            }
            else
            {
                return dataTable.Select(filter, sort);
            }

        }

        /// <summary>
        /// add individual DataRow into DataTable
        /// </summary>
        private void InsertThresholdDataRow(DataTable Table, DateTime TimestampLocal, DateTime TimestampUTC, int LogicalMeasurementID, string LogicalMeasurementName, string LogicalMeasurementShortName, string LogicalMeasurementUnit, string LoggedValue)
        {
            DataRow NewDataRow;
            // NewRow gives the row the table's column layout; it only joins the table at the
            // Rows.Add below.
            NewDataRow = Table.NewRow();
            NewDataRow["Timestamp"] = TimestampLocal;
            NewDataRow["TimestampUtc"] = TimestampUTC;
            NewDataRow["LogicalMeasurementID"] = LogicalMeasurementID;
            NewDataRow["LogicalMeasurementName"] = LogicalMeasurementName;
            NewDataRow["LogicalMeasurementShortName"] = LogicalMeasurementShortName;
            NewDataRow["LogicalMeasurementUnit"] = LogicalMeasurementUnit;
            NewDataRow["Value"] = LoggedValue;
            Table.Rows.Add(NewDataRow);
        }

        /// <summary>
        /// initialize arguments for test purpose
        /// </summary>
        protected void InitializeSampleArguments()
        {
            // These are fixed sample values, generator 1 over a one-day window, and they leave the
            // run information and group unset.
            m_GeneratorID = 1;
            m_GeneratorStart = new DateTime(2009, 11, 19, 0, 0, 0);
            m_GeneratorStop = new DateTime(2009, 11, 20, 0, 0, 0);
        }
        #endregion
    }
}
