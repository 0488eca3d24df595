/*
 * Supplies alarm history rows for a report. Argument envelopes for the source list, priority
 * ranges and date range are deserialized into fields first. GetData then runs the alarm stored
 * procedure with those values and passes every returned row through source metadata, time zone and
 * event localization processors. GetRawData has to run before ProcessData, because it stores the
 * source identity mappings that the source name processor reads. The date range argument has to be
 * supplied before GetData, since both steps read it directly.
 */
using System;
using System.ComponentModel.Composition;
using System.Data;
using System.Globalization;
using ValreNex.Configuration;
using ValreNex.Data;
using ValreNex.Reporting.Aggregation;
using ValreNex.Reporting.Common;
using ValreNex.Reporting.Processor;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Reporting.View.Factory;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Validation;
using ValreNex.Serialization;
using ValreNex.Utilities;
using System.Collections.Generic;

namespace ValreNex.Reporting.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class AlarmHistoryViewProvider : ViewProviderBase, ILicensableFeature
    {

        private SourceIdListArgument m_SourceIdListArgument;
        private DateRangeArgument m_DateRangeArgument;
        /// <summary>
        /// Starts empty, so a request without priority ranges sends empty bound lists; each
        /// deserialized priority argument replaces the whole list rather than adding to it.
        /// </summary>
        private List<PriorityRange> m_Priorities;        
        private readonly AlarmHistorySchema m_TableSchema = new AlarmHistorySchema();
        /// <summary>
        /// Set by GetRawData and read again by ProcessData, so it always reflects the most recent
        /// query.
        /// </summary>
        private IdentityMappingCollection m_SourceIdentityMappings;
        #region Constructors
        public AlarmHistoryViewProvider()
        {
            m_Priorities = new List<PriorityRange>();
        }

        protected override ITableSchema TableSchema
        {
            get { return m_TableSchema; }
        }
        #endregion

        /// <summary>
        /// Null envelopes and unrecognised argument names are ignored, and a later envelope with
        /// the same name overwrites the value stored from an earlier one.
        /// </summary>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            if (argument != null)
            {
                switch (argument.ArgumentName)
                {
                    case ViewArgumentConstants.SourceIdListArgumentName:
                        DeserializeSourceIdsArgument(argument);
                        break;

                    case "MultiplePriorityRanges":
                        DeserializePrioritiesArgument(argument);
                        break;

                    default:
                        if (argument.ArgumentName == ViewArgumentConstants.DateRangeArgumentName)
                        {
                            DeserializeDateRangeArgument(argument);
                        } 
                        break;
                }
            }
        }
        protected override DataTable GetData()
        {
            DataTable resultTable = GetRawData();
            ProcessData(resultTable);
            return resultTable;
        }

        public override string[] GetArgumentNames()
        {
            string[] result = {
                                 ViewArgumentConstants.SourceIdListArgumentName,
                                 "MultiplePriorityRanges",
                                 ViewArgumentConstants.DateRangeArgumentName
                             };
            return result;
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        public override string Name
        {
            get { return "ReportView_AlarmHistory"; }
        }

        private void DeserializeSourceIdsArgument(ArgumentEnvelope argument)
        {
            // The field itself is the out target, so a failed attempt still overwrites it with
            // whatever TryDeserialize assigned, and only then is the exception thrown.
            if (!Serializer.TryDeserialize(argument.ArgumentData, out m_SourceIdListArgument))
            {
                throw new ArgumentDeserializationException (ViewArgumentConstants.SourceIdListArgumentName,
                                                            typeof (SourceIdListArgument));
            }
        }
        
        private void DeserializePrioritiesArgument(ArgumentEnvelope argument)
        {
            PriorityRange[] priorities = null;
            // m_Priorities is assigned only after a successful deserialization, so a failure
            // leaves the previous ranges in place.
            if (!Serializer.TryDeserialize(argument.ArgumentData, out priorities))
            {
                throw new ArgumentDeserializationException("MultiplePriorityRanges",
                                                           typeof(PriorityRange []));
            }
            m_Priorities = new List<PriorityRange>(priorities);
        }

        private void DeserializeDateRangeArgument(ArgumentEnvelope argument)
        {
            if (!Serializer.TryDeserialize(argument.ArgumentData, out m_DateRangeArgument))
            {
                throw new ArgumentDeserializationException(ViewArgumentConstants.DateRangeArgumentName,
                                                           typeof(DateRangeArgument));
            }
        }

        private DataTable GetRawData()
        {

            // The mappings are kept in a field rather than a local because ProcessData needs them
            // to resolve source names after the query returns.
            m_SourceIdentityMappings = DataAccess.GetSourceIdentityMappingCollection(m_SourceIdListArgument);
            CheckSourceDataStoreIds(m_SourceIdentityMappings );
            string sourceIdString = DataAccess.DataStoreIdsToSqlDelimitedString(m_SourceIdentityMappings);

            DateTime startUtc = m_DateRangeArgument.StartDateUtc;
            DateTime endUtc = m_DateRangeArgument.EndDateUtc;

            // Both bound strings come from the same m_Priorities list, one holding lower bounds
            // and one holding upper bounds; for example, ranges 1 to 5 and 10 to 20 give lower
            // bounds 1 and 10 and upper bounds 5 and 20.
            string priorityLowerString = DataAccess.ArrayToSqlDelimitedString(PriorityRange.LowerBoundArray(m_Priorities));
            string priorityUpperString = DataAccess.ArrayToSqlDelimitedString(PriorityRange.UpperBoundArray(m_Priorities));

            ParameterCollection parameters = new ParameterCollection();
            parameters.AddInputParameter("@SourceIDs", DatabaseTools.DBNullIfNull(sourceIdString));
            // The invariant culture keeps the date strings the same whatever the server's regional
            // settings are.
            parameters.AddInputParameter("@StartDatesUtc", startUtc.ToString(DatabaseTools.SortableDatetimeComparisonFormatToTheSecond, CultureInfo.InvariantCulture));
            parameters.AddInputParameter("@EndDatesUtc", endUtc.ToString(DatabaseTools.SortableDatetimeComparisonFormatToTheSecond, CultureInfo.InvariantCulture));
            parameters.AddInputParameter("@LowPriorities", DatabaseTools.DBNullIfNull(priorityLowerString)); 
            parameters.AddInputParameter("@HighPriorities", DatabaseTools.DBNullIfNull(priorityUpperString));

            // The schema's empty sample table goes to the procedure call with the parameters, so
            // the call gets the column layout this view defines.
            DataTable sampleTable = GetSampleDataTable();
            DataTable resultTable = DataAccess.ExecuteTableProcedure("ReportData", "dbo.spDAL_GetAlarms", parameters, sampleTable);

            return resultTable;
        }

        private void ProcessData(DataTable data)

        {
            // A null or empty result skips all post-processing and is returned as it is.
            if (data != null && data.Rows != null && data.Rows.Count > 0)
            {
                // Column positions are looked up by the schema's names;
                // DataColumnCollection.IndexOf returns -1 for a name the returned table lacks.
                int sourceIdColumn = data.Columns.IndexOf(AlarmHistorySchema.SourceIdColumn);
                int sourceNameColumn = data.Columns.IndexOf(AlarmHistorySchema.SourceNameColumn);
                SourceMetaDataProcessor sourceRowProcessor = new SourceMetaDataProcessor(m_SourceIdentityMappings, sourceIdColumn, sourceNameColumn, -1, -1, -1, -1); 
                
                int utcColumn = data.Columns.IndexOf (AlarmHistorySchema.TimestampUtcColumn);
                int timezoneKeyColumn = data.Columns.IndexOf(AlarmHistorySchema.TimeZoneKeyNameColumn);
                int timezoneNameColumn = data.Columns.IndexOf (AlarmHistorySchema.TimeZoneNameColumn);
                int timestampColumn = data.Columns.IndexOf(AlarmHistorySchema.TimestampColumn);
                // The time processor gets the argument's selected time zone, the report time zone
                // computed from the same argument, and the indexes of the UTC, zone key, zone name
                // and local timestamp columns.
                TimeZoneInfo reportTimeZone = GetReportTimeZone (m_DateRangeArgument);
                TimeProcessor timeProcessor = new TimeProcessor(m_DateRangeArgument.SelectedTimeZone, -1,
                    utcColumn, timezoneKeyColumn, timezoneNameColumn, timestampColumn, reportTimeZone);

                int causeColumn = data.Columns.IndexOf (AlarmHistorySchema.CauseColumn);
                int causeValueColumn = data.Columns.IndexOf(AlarmHistorySchema.CauseValueColumn);
                int effectColumn = data.Columns.IndexOf (AlarmHistorySchema.EffectColumn);
                int effectValueColumn = data.Columns.IndexOf(AlarmHistorySchema.EffectValueColumn);

                EventLocalizationProcessor eventLocalizationProcessor = new EventLocalizationProcessor(causeColumn, causeValueColumn, effectColumn, effectValueColumn);
                // One DataProcessor applies all three row processors and is given
                // IsAbortRequested, so processing of a large result can take an abort request into
                // account.
                DataProcessor processor = new DataProcessor(IsAbortRequested);
                processor.ProcessRows(data, sourceRowProcessor, timeProcessor, eventLocalizationProcessor);
            }
        }

        #region Implementation of ILicensableFeature

        public string FeatureId
        {
            get { return "IE7_Event_History"; }
        }
        #endregion
    }
}
