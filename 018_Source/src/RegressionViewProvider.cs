/*
 * Supplies the regression report view: it gathers the view arguments into private fields, builds a
 * stored procedure call from them, and post-processes the returned rows. DeserializeViewArgument
 * routes each argument envelope by name to a helper that deserializes its payload into the
 * matching field, and throws if the payload cannot be read. GetData then resolves the X and Y
 * source and measurement ids to data store ids and runs the regression procedure with those ids
 * and the remaining settings. It passes the result to ProcessData, which fills measurement name
 * and unit columns using the identity mappings GetData stored. The argument fields therefore have
 * to be set before GetData runs, and the mapping fields before ProcessData.
 */
using System;
using System.ComponentModel.Composition;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using ValreNex.Data;
using ValreNex.Reporting.Common;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using JaldeMex.Power.Solutions.Regression.View.Definition;
using ValreNex.Reporting.Processor;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View.ViewArguments;

namespace JaldeMex.Power.Solutions.Regression.View.Provider
{
    /// <summary>
    /// Exported through MEF as an IViewProvider so a composition container can discover it; it also
    /// reports a license feature id through ILicensableFeature.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class RegressionViewProvider : ViewProviderBase, ILicensableFeature
    {
        /// <summary>
        /// Argument values set by the Deserialize helpers; each keeps its default (null or false)
        /// until its argument arrives.
        /// </summary>
        private SourceIdListArgument sourceX;
        private MeasurementIdListArgument measurementX;
        private SourceIdListArgument sourceY;
        private MeasurementIdListArgument measurementY;
        private DateRangeArgument dateRange;
        /// <summary>
        /// These settings are kept as strings and forwarded unchanged to the stored procedure; only
        /// yCalculationMethod is inspected here, and only against "Sum".
        /// </summary>
        private string xCalculationMethod;
        private string pivotPoint;
        private string yCalculationMethod;
        private string aggregationPeriod;
        private string regressionType;
        private bool excludeWeeks;
        private bool excludeIncompleteDays;
        private bool excludeDaysWithRollOver;
        /// <summary>
        /// Mappings fetched in GetData; the two measurement collections are read again later by
        /// ProcessData, so they carry state between those two calls.
        /// </summary>
        private IdentityMappingCollection sourceXIdentityMappings;
        private IdentityMappingCollection sourceYIdentityMappings;
        private IdentityMappingCollection measurementXIdentityMappings;
        private IdentityMappingCollection measurementYIdentityMappings;
        /// <summary>
        /// Run against the "ReportData" data store through GetRawData.
        /// </summary>
        private const string RegressionStoredProcedureName = "dbo.Custom_SP_Regression_Analysis";
        /// <summary>
        /// Returned unchanged by FeatureId.
        /// </summary>
        private const string FEATURE_ID = "IE7_XY_Regression";

        /// <summary>
        /// Same string as RegressionViewSchema.TableName.
        /// </summary>
        public override string Name
        {
            get
            {
                return "ReportView_Regression";
            }
        }

        /// <summary>
        /// A new schema object is built on every access.
        /// </summary>
        protected override ITableSchema TableSchema
        {
            get
            {
                return new RegressionViewSchema();
            }
        }

        /// <summary>
        /// The names come from RegressionViewDefinition, not from the switch in
        /// DeserializeViewArgument, so the two lists have to agree for every argument to be read.
        /// </summary>
        public override string[] GetArgumentNames()
        {
            return RegressionViewDefinition.GetArgumentNames();
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Code is still easy to read.")]
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            // A null envelope is ignored rather than rejected.
            if (argument != null)
            { 
                // Names are matched exactly and case-sensitively; an unknown name falls through
                // and is ignored without error, and a repeated argument overwrites the earlier
                // value.
                switch (argument.ArgumentName)
                {
                    case "@XDeviceID":
                        DeserializeSourceXIdListArgument(argument);
                        break;
                    case "@XMeasurementID":
                        DeserializeMeasurementXIdListArgument(argument);
                        break;
                    case "@YDeviceID":
                        DeserializeSourceYIdListArgument(argument);
                        break;
                    case "@YMeasurementID":
                        DeserializeMeasurementYIdListArgument(argument);
                        break;
                    case "@DateRange":
                        DeserializeDateRangeArgument(argument);
                        break;
                    case "@XAxisCalculationMethod":
                        DeserializeXAxisCalculationMethodArgument(argument);
                        break;
                    case "@DegreeDaysPivotPoint":
                        DeserializeDegreeDaysArgument(argument);
                        break;
                    case "@YAxisCalculationMethod":
                        DeserializeYAxisCalculationMethodArgument(argument);
                        break;
                    case "@AggregationMethod":
                        DeserializeAggregationMethodArgument(argument);
                        break;
                    case "@RegressionType":
                        DeserializeRegressionTypeArgument(argument);
                        break;
                    case "@ExcludeDaysWithLessThan80percent":
                        DeserializeExcludeDaysWithLessThan80percentArgument(argument);
                        break;
                    case "@ExcludeDaysWithStopLesserThanStart":
                        DeserializeDaysWithStopLesserThanStartArgument(argument);
                        break;
                    case "@ExcludeIncompleteWeeks":
                        DeserializeExcludeWeeksArgument(argument);
                        break;
                }
            }
        }

        /// <summary>
        /// Each helper re-checks the name the switch already matched, so when called from there
        /// only a failed TryDeserialize reaches the throw, which reports the argument name and the
        /// expected type.
        /// </summary>
        private void DeserializeSourceXIdListArgument(ArgumentEnvelope argument)
        {
            if ((argument.ArgumentName == "@XDeviceID") &&
                !Serializer.TryDeserialize(argument.ArgumentData, out sourceX))
            {
                throw new ArgumentDeserializationException("@XDeviceID", typeof(SourceIdListArgument));
            }
        }

        private void DeserializeMeasurementXIdListArgument(ArgumentEnvelope argument)
        {
            if ((argument.ArgumentName == "@XMeasurementID") &&
                !Serializer.TryDeserialize(argument.ArgumentData, out measurementX))
            {
                throw new ArgumentDeserializationException("@XMeasurementID", typeof(MeasurementIdListArgument));
            }
        }

        private void DeserializeSourceYIdListArgument(ArgumentEnvelope argument)
        {
            if ((argument.ArgumentName == "@YDeviceID") &&
                !Serializer.TryDeserialize(argument.ArgumentData, out sourceY))
            {
                throw new ArgumentDeserializationException("@YDeviceID", typeof(SourceIdListArgument));
            }
        }

        private void DeserializeMeasurementYIdListArgument(ArgumentEnvelope argument)
        {
            if ((argument.ArgumentName == "@YMeasurementID") &&
                !Serializer.TryDeserialize(argument.ArgumentData, out measurementY))
            {
                throw new ArgumentDeserializationException("@YMeasurementID", typeof(MeasurementIdListArgument));
            }
        }

        private void DeserializeDateRangeArgument(ArgumentEnvelope argument)
        {
            if ((argument.ArgumentName == "@DateRange") &&
                !Serializer.TryDeserialize(argument.ArgumentData, out dateRange))
            {
                throw new ArgumentDeserializationException("@DateRange", typeof(DateRangeArgument));
            }
        }


        /// <summary>
        /// String and bool arguments follow the same TryDeserialize pattern, naming typeof(string)
        /// or typeof(bool) in the exception.
        /// </summary>
        private void DeserializeXAxisCalculationMethodArgument(ArgumentEnvelope argument)
        {
            if ((argument.ArgumentName == "@XAxisCalculationMethod") &&
                !Serializer.TryDeserialize(argument.ArgumentData, out xCalculationMethod))
            {
                throw new ArgumentDeserializationException("@XAxisCalculationMethod", typeof(string));
            }
        }

        private void DeserializeDegreeDaysArgument(ArgumentEnvelope argument)
        {
            if ((argument.ArgumentName == "@DegreeDaysPivotPoint") &&
                !Serializer.TryDeserialize(argument.ArgumentData, out pivotPoint))
            {
                throw new ArgumentDeserializationException("@DegreeDaysPivotPoint", typeof(string));
            }
        }

        private void DeserializeYAxisCalculationMethodArgument(ArgumentEnvelope argument)
        {
            if ((argument.ArgumentName == "@YAxisCalculationMethod") &&
                !Serializer.TryDeserialize(argument.ArgumentData, out yCalculationMethod))
            {
                throw new ArgumentDeserializationException("@YAxisCalculationMethod", typeof(string));
            }
        }

        private void DeserializeAggregationMethodArgument(ArgumentEnvelope argument)
        {
            if ((argument.ArgumentName == "@AggregationMethod") &&
                !Serializer.TryDeserialize(argument.ArgumentData, out aggregationPeriod))
            {
                throw new ArgumentDeserializationException("@AggregationMethod", typeof(string));
            }
        }

        private void DeserializeRegressionTypeArgument(ArgumentEnvelope argument)
        {
            if ((argument.ArgumentName == "@RegressionType") &&
                !Serializer.TryDeserialize(argument.ArgumentData, out regressionType))
            {
                throw new ArgumentDeserializationException("@RegressionType", typeof(string));
            }
        }

        private void DeserializeExcludeDaysWithLessThan80percentArgument(ArgumentEnvelope argument)
        {
            if ((argument.ArgumentName == "@ExcludeDaysWithLessThan80percent") &&
                !Serializer.TryDeserialize(argument.ArgumentData, out excludeIncompleteDays))
            {
                throw new ArgumentDeserializationException("@ExcludeDaysWithLessThan80percent", typeof(bool));
            }
        }

        private void DeserializeDaysWithStopLesserThanStartArgument(ArgumentEnvelope argument)
        {
            if ((argument.ArgumentName == "@ExcludeDaysWithStopLesserThanStart") &&
                !Serializer.TryDeserialize(argument.ArgumentData, out excludeDaysWithRollOver))
            {
                throw new ArgumentDeserializationException("@ExcludeDaysWithStopLesserThanStart", typeof(bool));
            }
        }

        private void DeserializeExcludeWeeksArgument(ArgumentEnvelope argument)
        {
            if ((argument.ArgumentName == "@ExcludeIncompleteWeeks") &&
                !Serializer.TryDeserialize(argument.ArgumentData, out excludeWeeks))
            {
                throw new ArgumentDeserializationException("@ExcludeIncompleteWeeks", typeof(bool));
            }
        }


        /// <summary>
        /// Runs two MeasurementMetaDataProcessor instances over the rows in one DataProcessor pass,
        /// one for the X measurement columns and one for the Y, each built from the mapping
        /// collection GetData stored.
        /// </summary>
        private void ProcessData(DataTable data)
        {
            // DataColumnCollection.IndexOf returns -1 when a column is absent, the same value
            // passed in all the other index positions of the constructor.
            int measIdCol = data.Columns.IndexOf(RegressionViewSchema.XMeasurementIdColumn);
            int topicCol = data.Columns.IndexOf(RegressionViewSchema.XTopicNameColumn);
            int unitCol = data.Columns.IndexOf(RegressionViewSchema.XTopicUnitColumn);

            MeasurementMetaDataProcessor measXProcessor = new MeasurementMetaDataProcessor(measurementXIdentityMappings,
                                                                            -1, -1, -1, measIdCol, topicCol, -1, -1, -1, -1, -1, unitCol, false);

            // The index variables are reused for the Y columns; the X values were already passed
            // to the X processor's constructor.
            measIdCol = data.Columns.IndexOf(RegressionViewSchema.YMeasurementIdColumn);
            topicCol = data.Columns.IndexOf(RegressionViewSchema.YTopicNameColumn);
            unitCol = data.Columns.IndexOf(RegressionViewSchema.YTopicUnitColumn);

            MeasurementMetaDataProcessor measYProcessor = new MeasurementMetaDataProcessor(measurementYIdentityMappings,
                                                                            -1, -1, -1, measIdCol, topicCol, -1, -1, -1, -1, -1, unitCol, false);


            DataProcessor processor = new DataProcessor(IsAbortRequested);

            processor.ProcessRows(data, new IRowProcessor[] { measXProcessor, measYProcessor });
        }

        /// <summary>
        /// Resolves X before Y and sources before measurements; each collection goes through
        /// CheckSourceDataStoreIds or CheckMeasurementDataStoreIds right after it is fetched,
        /// before any lookup in it.
        /// </summary>
        protected override DataTable GetData()
        {
            DataTable data = GetSampleDataTable();
            sourceXIdentityMappings = DataAccess.GetSourceIdentityMappingCollection(sourceX);
            CheckSourceDataStoreIds(sourceXIdentityMappings);

            // The whole list argument is used to fetch the collection, but only its first id is
            // looked up and sent to the procedure.
            IIdentityMapping xMapping = sourceXIdentityMappings.FindIdentityForControlId(sourceX.SourceIdList[0]);

            sourceYIdentityMappings = DataAccess.GetSourceIdentityMappingCollection(sourceY);
            CheckSourceDataStoreIds(sourceYIdentityMappings);

            IIdentityMapping yMapping = sourceYIdentityMappings.FindIdentityForControlId(sourceY.SourceIdList[0]);

            measurementXIdentityMappings = DataAccess.GetMeasurementIdentityMappingCollection(measurementX);
            CheckMeasurementDataStoreIds(measurementXIdentityMappings);

            // Measurement ids are converted to strings for the control id lookup, while source ids
            // are passed as they are.
            IIdentityMapping xMeasurementIdentityMapping = measurementXIdentityMappings.FindIdentityForControlId(Convert.ToString(measurementX.MeasurementIdList[0]));

            measurementYIdentityMappings = DataAccess.GetMeasurementIdentityMappingCollection(measurementY);
            CheckMeasurementDataStoreIds(measurementYIdentityMappings);

            IIdentityMapping yMeasurementIdentityMapping = measurementYIdentityMappings.FindIdentityForControlId(Convert.ToString(measurementY.MeasurementIdList[0]));

            // When the first Y measurement mapping is cumulative and the Y method is "Sum", a
            // warning is posted and the empty sample table is returned, skipping both the
            // procedure and ProcessData.
            if (IsCumulativeMeasurement(measurementYIdentityMappings[0]) && yCalculationMethod == "Sum")
            {
                PostMessage(new ViewMessageHandlerArgs(Resources.InvalidCalculationMethodMessage, "Regression View Provider", "Warning"));
                return data;
            }

            // The UTC bounds of the date range become @StartDate and @StopDate.
            DateTime startDate = dateRange.StartDateUtc;
            DateTime stopDate = dateRange.EndDateUtc;

            // Parameter names mirror the view argument names except for the two dates; the ids
            // sent are data store ids from the mappings, not the control ids the arguments
            // carried.
            ParameterCollection parameters = new ParameterCollection();
            parameters.AddInputParameter("@XDeviceID", xMapping.DataStoreId);
            parameters.AddInputParameter("@XMeasurementID", xMeasurementIdentityMapping.DataStoreId);

            parameters.AddInputParameter("@YDeviceID", yMapping.DataStoreId);
            parameters.AddInputParameter("@YMeasurementID", yMeasurementIdentityMapping.DataStoreId);

            parameters.AddInputParameter("@StartDate", startDate);
            parameters.AddInputParameter("@StopDate", stopDate);

            parameters.AddInputParameter("@XAxisCalculationMethod", xCalculationMethod);

            parameters.AddInputParameter("@DegreeDaysPivotPoint", pivotPoint);

            parameters.AddInputParameter("@YAxisCalculationMethod", yCalculationMethod);

            parameters.AddInputParameter("@AggregationMethod", aggregationPeriod);

            parameters.AddInputParameter("@RegressionType", regressionType);

            parameters.AddInputParameter("@ExcludeDaysWithLessThan80percent", excludeIncompleteDays);

            parameters.AddInputParameter("@ExcludeDaysWithStopLesserThanStart", excludeDaysWithRollOver);

            parameters.AddInputParameter("@ExcludeIncompleteWeeks", excludeWeeks);

            // The sample table goes along with the call, and the table that comes back is what
            // gets processed and returned.
            DataTable dataTable = GetRawData("ReportData", RegressionStoredProcedureName, parameters, data);

            ProcessData(dataTable);

            return dataTable;
        }

        /// <summary>
        /// Forwards directly to DataAccess.ExecuteTableProcedure with the given data store,
        /// procedure, parameters and table.
        /// </summary>
        protected DataTable GetRawData(string dataStore, string procedureName, ParameterCollection parameters, DataTable emptyTable)
        {
            return DataAccess.ExecuteTableProcedure(dataStore, procedureName, parameters, emptyTable);
        }

        #region ILicensableFeature

        /// <summary>
        /// Reports the fixed feature id used for licensing.
        /// </summary>
        public string FeatureId
        {
            get
            {
                return FEATURE_ID;
            }
        }

        #endregion
    }
}
