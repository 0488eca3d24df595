/*
 * Builds a report table that compares, for each generator source, every non-reference battery
 * waveform against that source's reference waveform, with one row per offset. GetData relies on
 * the base class to load, validate and offset-adjust the waveforms, which also sets Group and
 * LowestPointOffsetPair. It then groups the waveforms by source and passes each reference and its
 * compare set to WaveformsToDataTable, which pivots each pair through PivotWaveformToDataTable.
 * Values at each offset come from GetMaxValueAtOffset and differences from GetDifferenceValue. A
 * running total of the differences is carried down the rows of each compared waveform.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using Framework.Common.Time;
using ValreNex.Data;
using ValreNex.Reporting.Common;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.ArgumentParser;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using JaldeMex.Power.Solutions.EPSS.View.Definition;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Resources;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class BatteryWaveformComparisonViewProvider : BatteryWaveformViewProvider, ILicensableFeature
    {
        public string FeatureId
        {
            get { return "IE7_Gen_BatteryHealth"; }
        }

        /// <summary>
        /// Same string as the TableName of BatteryWaveformComparisonViewSchema, which TableSchema
        /// returns.
        /// </summary>
        public override string Name
        {
            get { return "ReportView_EPSS_BatteryWaveformComparison"; }
        }

        public override string[] GetArgumentNames()
        {
            return BatteryWaveformComparisonViewDefinition.GetArgumentNames();
        }

        /// <summary>
        /// Distinct makes each source id processed once. If a source has several reference
        /// waveforms, only the first one found is used, and a source with none adds no rows.
        /// PostIfNoData runs after every source, so it checks the table as filled up to that point.
        /// </summary>
        protected override DataTable GetData()
        {
            var dt = GetSampleDataTable();

            var waveforms = GetWaveformData();

            //Compare a single reference waveform to each waveform from the same source
            foreach (int sourceId in waveforms.Select(w => w.SourceIdentifier).ToList().Distinct())
            {
                var referenceWaveform = waveforms.Where(w => w.IsReferenceWaveform && w.SourceIdentifier == sourceId).FirstOrDefault();
                var waveformsToCompare = waveforms.Where(w => !w.IsReferenceWaveform && w.SourceIdentifier == sourceId).ToList();
                
                //populate datatable DataRows with the waveform values from each waveform discovered          
                WaveformsToDataTable(dt, referenceWaveform, waveformsToCompare);

                PostIfNoData(dt);
            }

            return dt;       
        }

        /// <summary>
        /// Returns a table schema that describes the fields output in the report view result.
        /// </summary>
        protected override ITableSchema TableSchema
        {
            get { return new BatteryWaveformComparisonViewSchema(); }
        }

        /// <summary>
        /// A null table throws. A missing reference waveform for the source, or a null list, adds
        /// nothing and returns quietly.
        /// </summary>
        private void WaveformsToDataTable(DataTable dt, Waveform referenceWaveform, IEnumerable<Waveform> waveformsToCompare)
        {
            if (dt == null)
            {
                throw new ArgumentNullException("dt");
            }
            if (referenceWaveform == null || waveformsToCompare == null)
            {
                return;
            }

            foreach (var compareWaveform in waveformsToCompare)
            {
                // A compared waveform carrying the reference's id is not compared with itself; a
                // warning naming its source is posted instead.
                if (compareWaveform.WaveformId == referenceWaveform.WaveformId)
                {
                    PostWaveformExcluded(compareWaveform);
                    continue;
                }

                PivotWaveformToDataTable(dt, referenceWaveform, compareWaveform);
            }
        }

        /// <summary>
        /// Writes one row per offset found in either waveform, so both series line up even where
        /// one lacks samples. Times are shown in the report group's time zone, or in the server's
        /// local zone when the group lookup returns null.
        /// </summary>
        private void PivotWaveformToDataTable(DataTable dt, Waveform referenceWaveform, Waveform waveform)
        {
            var configurationDataAccess = new EPSSConfigurationDataAccess();
            var rbl = new JaldeMex.Power.Solutions.EPSS.Configuration.Business.ReportBusinessLogic(configurationDataAccess);

            var group = rbl.GetGroup(_generatorStartArgument.GroupArgument.LogicalGroupId);
            var groupTimezone = group == null ? TimeZoneInfo.Local : group.TimeZone;
            var dateNow = TimeZoneInfo.ConvertTime(DateTime.UtcNow, groupTimezone);
            var timezoneName = groupTimezone.GetDstAwareTimeZoneName(dateNow, GetPmeLanguageCode);

            dt.BeginLoadData();

            var orderedDistinctOffsets = GetOrderedOffsets(referenceWaveform, waveform);
            var sourceName = GetSourceName(waveform.SourceIdentifier);
            // The running total starts at zero for each compared waveform, so CumulativeDifference
            // covers one waveform pair. Example: differences 0.2, null and -0.1 give totals 0.2,
            // 0.2 and 0.1.
            double cumulativeDifference = 0.0;

            foreach (var offset in orderedDistinctOffsets)
            {
                var waveformValue = GetMaxValueAtOffset(waveform, offset);
                var referenceValue = GetMaxValueAtOffset(referenceWaveform, offset);
                var difference = GetDifferenceValue(waveformValue, referenceValue, offset);

                cumulativeDifference += difference.HasValue ? difference.Value : 0.0;

                var row = dt.NewRow();

                row.BeginEdit();
                row["ReportGroup"] = Group.GroupName;
                row["ReportGroupTimezoneName"] = timezoneName;
                row["LogicalSourceId"] = waveform.SourceIdentifier;
                row["LogicalSourceName"] = sourceName;
                row["Offset"] = offset;
                row["WaveformId"] = waveform.WaveformId;
                // Missing values are stored as DBNull rather than zero, as is a null difference.
                row["WaveformValue"] = DbNullIfNull(waveformValue);
                row["ReferenceWaveformId"] = referenceWaveform.WaveformId;
                row["ReferenceWaveformValue"] = DbNullIfNull(referenceValue);
                row["ValueDifference"] = DbNullIfNull(difference);
                row["CumulativeDifference"] = cumulativeDifference;
                row["WaveformFirstTimestamp"] = TimeZoneInfo.ConvertTime(waveform.TimeOfFirstPointUtc, groupTimezone);
                row["ReferenceWaveformFirstTimestamp"] = TimeZoneInfo.ConvertTime(referenceWaveform.TimeOfFirstPointUtc, groupTimezone);
                row.EndEdit();

                dt.Rows.Add(row);
            }

            dt.EndLoadData();
        }

        /// <summary>
        /// Offsets before LowestPointOffsetPair.Offset, which the base class set during offset
        /// adjustment, get no difference: null, stored as DBNull and adding nothing to the total.
        /// From that offset on, the difference is computed.
        /// </summary>
        private double? GetDifferenceValue(double? waveformValue, double? referenceWaveformValue, long offset)
        {
            if (offset < LowestPointOffsetPair.Offset)
            {
                return null;
            }

            return CalculateDifference(waveformValue,referenceWaveformValue); 
        }

        /// <summary>
        /// Returns the reference minus the waveform, and 0 rather than null when either side has no
        /// sample at the offset. Example: reference 12.5 and waveform 12.25 give 0.25, while a
        /// missing waveform value gives 0.
        /// </summary>
        private static double CalculateDifference(double? waveformValue, double? referenceWaveformValue)
        {
            if (!waveformValue.HasValue)
            {
                return 0.0;
            }
            if (!referenceWaveformValue.HasValue)
            {
                return 0.0;
            }

            var diff =  referenceWaveformValue - waveformValue;

            return (double)diff;
        }

        /// <summary>
        /// Union drops repeated offsets and sorting restores order. Example: reference offsets 0,
        /// 1, 2 and waveform offsets 3, 0, 2 give 0, 1, 2, 3; at offset 1 the waveform value is
        /// then null.
        /// </summary>
        private static long[] GetOrderedOffsets(Waveform referenceWaveform, Waveform waveform)
        {
            //Include distinct offsets from both reference and selected waveform to make sure rows line up when wavform is missing samples (offset)
                var allOffsets = referenceWaveform.Pairs.Select(p => p.Offset)
                    .Union(waveform.Pairs.Select(p => p.Offset)).ToArray();

            //Order for report
                return allOffsets.OrderBy(o => o).ToArray();
        }

        //Find max value at a waveform offset. I.E. Part of the wave where it has the highest amplitude
        private static double? GetMaxValueAtOffset(Waveform waveform, long offset)
        {
            // Several pairs can share one offset, in which case the largest value is used. Null
            // means the waveform has no sample at that offset.
            var offeredPeakPairs = waveform.Pairs.Where(w => w.Offset == offset);

            if (offeredPeakPairs.Count() == 0)
            {
                return null;
            }

            return offeredPeakPairs.Where(w => w != null).Max(w => w.Value);
        }

        /// <summary>
        /// Boxes a present value and otherwise returns DBNull.Value, which DataRow columns use for
        /// missing values.
        /// </summary>
        private static object DbNullIfNull<T>(T? value) where T : struct
        {
            return value.HasValue ? value.Value : (object)DBNull.Value;
        }

        /// <summary>
        /// CheckForNoData uses the base class's data-presence validator. When it returns false, the
        /// generic battery health no-data warning is posted.
        /// </summary>
        private void PostIfNoData(DataTable dt)
        {
            if (!CheckForNoData(dt))
            {
                //generic message that no data was found for specified source, times, etc
                PostMessage(new ViewMessageHandlerArgs(EPSSViewProviderResources.NoData_BatteryHealth,
                        EPSSViewProviderResources.WaveformWarning, "Warning"));
            }
        }

        /// <summary>
        /// The message is filled with the source's name as returned by GetSourceName, which is
        /// empty for an unknown source.
        /// </summary>
        private void PostWaveformExcluded(Waveform waveform)
        {
            //explicit message that reference waveform was excluded from comparisons for a specific source
            var message = String.Format(EPSSViewProviderResources.ReferenceWaveformExcluded, GetSourceName(waveform.SourceIdentifier));
            PostMessage(new ViewMessageHandlerArgs(message,
                        EPSSViewProviderResources.WaveformWarning, "Warning"));
        }
    }
}
