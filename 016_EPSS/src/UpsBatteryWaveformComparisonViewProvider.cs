namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Data;
    using System.Linq;
    using System.Text;
    using ValreNex.Data;
    using ValreNex.Reporting.Common;
    using ValreNex.Reporting.Processor;
    using ValreNex.Reporting.View;
    using JaldeMex.Power.Solutions.EPSS.View.Definition;
    using JaldeMex.Power.Solutions.EPSS.View.Provider.Resources;

    /// <summary>
    /// Provides a comparison view of UPS battery waveforms against a reference waveform.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class UpsBatteryWaveformComparisonViewProvider : UpsBatteryWaveformViewProvider, ILicensableFeature
    {
        /// <summary>
        /// Boolean to determine whether or not to run the ups processor.
        /// </summary>
        private bool returnWaveformDropDataOnlyArgument = false;

        #region Public Properties

        /// <summary>
        /// Gets the Ups Battery Health feature Id
        /// </summary>
        public string FeatureId
        {
            get { return "IE7_UPS_Battery_Health"; }
        }

        /// <summary>
        /// Gets the name of this reporting view.
        /// </summary>
        public override string Name
        {
            // Must match the schema's TableName string.
            get { return "ReportView_EPSS_UpsBatteryWaveformComparison"; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets a list of the required and optional arguments.
        /// </summary>
        /// <returns>
        /// An array of the argument names.
        /// </returns>
        public override string[] GetArgumentNames()
        {
            return UpsBatteryWaveformComparisonViewDefinition.GetArgumentNames();
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// This method is used to deserialize the view arguments.
        /// </summary>
        /// <param name="argument">The argument to be deserialized.</param>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            switch (argument.ArgumentName)
            {
                case "ReturnWaveformDropDataOnlyArgument":
                    // Convert.ToBoolean turns null into false and throws on data it cannot
                    // convert.
                    returnWaveformDropDataOnlyArgument = Convert.ToBoolean(argument.ArgumentData);
                    break;
                default:
                    // Every other argument name is left to the base provider.
                    base.DeserializeViewArgument(argument);
                    break;
            }
        }

        /// <summary>
        /// Query the EEMDB to provide the data for this provider.
        /// </summary>
        /// <returns>
        /// The data from the EEMDB as a DataTable.
        /// </returns>
        protected override DataTable GetData()
        {
            DataTable dt = GetSampleDataTable();
            IEnumerable<Waveform> waveforms = GetWaveformData();
            // ToList captures the source ids once, and Distinct then yields each id a single time,
            // so each source makes one pass through the loop.
            IEnumerable<int> sourceIds = waveforms.Select(w => w.SourceIdentifier).ToList().Distinct();
            // All sources append to the same table, so the warning check below sees rows from
            // every source processed so far. A source without a reference waveform gets null and
            // adds no rows, and only the first reference per source is used.
            foreach (var sourceId in sourceIds)
            {
                // Get the reference waveform
                Waveform referenceWaveform =
                    waveforms.Where(w => w.IsReferenceWaveform && w.SourceIdentifier == sourceId).
                    FirstOrDefault();

                // Get the waveforms to comapre agains the reference waveform
                List<Waveform> waveformsToCompare =
                    waveforms.Where(w => w.IsReferenceWaveform == false && w.SourceIdentifier == sourceId).ToList();

                // Create a datatable with the comparison data.
                WaveformsToDataTable(dt, referenceWaveform, waveformsToCompare);

                // Post messages if no data is available
                PostIfWarningsExist(dt, referenceWaveform, waveformsToCompare);
            }

            // With no waveforms, the table is returned with no rows.
            return dt;
        }
        #endregion Protected Methods


        #region Protected Properties
        /// <summary>
        /// Gets the table schema to use.
        /// </summary>
        /// <value>
        /// The table schema.
        /// </value>
        protected override ITableSchema TableSchema
        {
            // A new schema instance is built on every access.
            get { return new UpsBatteryWaveformComparisonViewSchema(); }
        }
        #endregion Protected Properties

        /// <summary>
        /// Expose the time zone info for this provider.
        /// </summary>
        private TimeZoneInfo Timezone
        {
            get
            {
                // Falls back to the machine's local zone when GetTimezone returns null. This is
                // evaluated again on every access.
                return EPSSViewProviderBase.GetTimezone(_sourceWaveformInfoArgument.TimeZoneId)
                    ?? TimeZoneInfo.Local;
            }
        }

        #region Helper Methods
        /// <summary>
        /// Take all of the datapoints from a reference waveform and other comparison waveforms and fill up a 
        /// datatable with them.   Rows are arranged first by waveform and within a waveform, they are sorted 
        /// by time offset.   Each row has the value of the reference waveform at the specific time position of the other
        /// waveform if outside of the pairwise boundaries of both waveforms.
        /// </summary>
        /// <param name="dt">Table to fill up</param>
        /// <param name="referenceWaveform">Waveform or which all other waveforms are compared</param>
        /// <param name="waveformsToCompare">Waveforms to compare to the reference waveform</param>
        private void WaveformsToDataTable(DataTable dt,
            Waveform referenceWaveform, IEnumerable<Waveform> waveformsToCompare)
        {
            if (dt == null)
            {
                throw new ArgumentNullException("dt");
            }

            if (referenceWaveform == null || waveformsToCompare == null)
            {
                // A null reference or list adds no rows; the caller still runs the warning check
                // afterwards.
                return;
            }

            // Loop through all other waveform and compare data points to the reference.
            foreach (var waveform in waveformsToCompare)
            {
                // The comparison list already leaves out waveforms flagged as reference. One that
                // shares the reference's id is still skipped here and reported, rather than
                // compared with itself.
                if (waveform.WaveformId == referenceWaveform.WaveformId)
                {
                    PostWaveformExcluded(waveform);
                    continue;
                }

                // Transpose the sample data from the waveforms into a talbe.
                PivotWaveformToDataTable(dt, referenceWaveform, waveform);
            }
        }

        /// <summary>
        /// Transpose a waveform into a datatable and populate new columns with comparison data.
        /// { 'Source', 'Waveform Date', 'Offset', 'A1', 'A2', ... , Reference, 'R2', ... }
        /// A ### is another waveform Value
        /// An R ### is a Reference waveform Value
        /// </summary>
        /// <param name="dt">Table to fill up</param>
        /// <param name="referenceWaveform">Waveform to compare against</param>
        /// <param name="waveform">Waveform that is being compared aginst the reference waveform</param>
        private void PivotWaveformToDataTable(DataTable dt, Waveform referenceWaveform, Waveform waveform)
        {
            // Get the timezone info.  This comes from the sourcetimestamp argument (TimeZoneId).
            string timeZone = GetTimezoneName(_sourceWaveformInfoArgument.TimeZoneId);

            // Load mode suspends notifications, index upkeep and constraint checks until the
            // matching EndLoadData below, once per comparison waveform.
            dt.BeginLoadData();

            // Get an ordered list of all the offsets in both waveforms.
            long[] reversefMap = GetOrderedOffsets(referenceWaveform, waveform);

            // Get a name for the source
            string sourceName = GetSourceName(waveform.SourceIdentifier);
            // Stays true until the first row is added, so the analysis messages appear once per
            // comparison waveform. Waveforms with no offsets add no rows and no messages.
            bool first = true;

            // Transpose all waveform pairs and add to a row.
            foreach (var offset in reversefMap)
            {
                // Attempt to get waveform data at this offset, could be null.
                var waveformValue = GetMaxValueAtOffset(waveform, offset);
                var waveformRefValue = GetMaxValueAtOffset(referenceWaveform, offset);

                // Create a new row in the table.
                DataRow dr = dt.NewRow();
                dr.BeginEdit();

                // Fill columns.
                dr["ReportGroup"] = String.Empty;

                // Backup the timezone name.
                dr["ReportGroupTimezoneName"] = timeZone;
                dr["ReportGroupTimezoneId"] = _sourceWaveformInfoArgument.TimeZoneId;

                // Waveform values
                dr["LogicalSourceId"] = waveform.SourceIdentifier;
                dr["LogicalSourceName"] = sourceName;

                // The Waveform Offset value couldn't come in directly, so it is convert into miliseconds.
                dr["Offset"] = OffSetToMilliseconds(offset);

                // Waveform identification.
                dr["WaveformId"] = waveform.WaveformId;
                // DataRow columns take DBNull rather than null, so an offset missing from one
                // waveform is stored as DBNull.
                dr["WaveformValue"] = DbNullIfNull(waveformValue);

                // Pull the Reference Waveform values straight from the reference waveform.
                // Waveform identification.
                dr["ReferenceWaveformId"] = referenceWaveform.WaveformId;
                dr["ReferenceWaveformValue"] = DbNullIfNull(waveformRefValue);

                // Column for Difference calculation (How much the point is off from the matching pair, could be no match)
                dr["ValueDifference"] = System.DBNull.Value;
                
                // Column for summation of the differences
                dr["CumulativeDifference"] = System.DBNull.Value;

                // WaveformDateTime
                dr["WaveformFirstTimestamp"] =
                    TimeZoneInfo.ConvertTime(waveform.TimeOfFirstPointUtc, Timezone);

                // ReferenceWaveformDateTime
                dr["ReferenceWaveformFirstTimestamp"] =
                    TimeZoneInfo.ConvertTime(referenceWaveform.TimeOfFirstPointUtc, Timezone);

                // Pull the values for the Reference Waveform constants.
                dr["ReferenceWaveformDropFound"] = referenceWaveform.DropFound;
                dr["ReferenceWaveformDropRecoveryFound"] = referenceWaveform.RecoveryFound;

                // Get the lowest/highest values com the waveform data
                dr["ReferenceWaveformDropMinVoltage"] = referenceWaveform.PairWithLowestValue.Value;
                dr["ReferenceWaveformDropMaxVoltage"] = referenceWaveform.PairWithHighestValue.Value;

                // Get the Recovery information
                dr["ReferenceWaveformDropRecoveryTarget"] = referenceWaveform.RecoveryTarget;
                // Recovery time is stored as a count of milliseconds.
                dr["ReferenceWaveformDropRecoveryTime"] = referenceWaveform.RecoveryTimeSpan.TotalMilliseconds;

                // The object cast gives both branches a common type, since double and DBNull have
                // none.
                dr["ReferenceWaveformDropRecoveryValue"] =
                    referenceWaveform.RecoveryPair != null
                    ? (object)referenceWaveform.RecoveryPair.Value
                    : DBNull.Value;

                dr["ReferenceWaveformDropRecoveryOffset"] =
                    referenceWaveform.RecoveryPair != null
                    ? (object)OffSetToMilliseconds(referenceWaveform.RecoveryPair.Offset)
                    : DBNull.Value;

                // Start and end come from the first and last pairs in SamplePairs order. A
                // non-null SamplePairs must hold at least one pair, because First and Last throw
                // on an empty sequence.
                dr["ReferenceWaveformDropStartOffset"] =
                    referenceWaveform.SamplePairs != null
                    ? (object)OffSetToMilliseconds((referenceWaveform.SamplePairs.First().Offset))
                    : DBNull.Value;

                dr["ReferenceWaveformDropEndOffset"] =
                    referenceWaveform.SamplePairs != null
                    ? (object)OffSetToMilliseconds((referenceWaveform.SamplePairs.Last().Offset))
                    : DBNull.Value;

                // Pull the Waveform constants bits
                dr["WaveformDropFound"] = waveform.DropFound;
                dr["WaveformDropRecoveryFound"] = waveform.RecoveryFound;

                // Get the lowest/highest values com the waveform data
                dr["WaveformDropMinVoltage"] = waveform.PairWithLowestValue.Value;
                dr["WaveformDropMaxVoltage"] = waveform.PairWithHighestValue.Value;

                // Get the Recovery information
                dr["WaveformDropRecoveryTarget"] = waveform.RecoveryTarget;
                dr["WaveformDropRecoveryTime"] = waveform.RecoveryTimeSpan.TotalMilliseconds;

                dr["WaveformDropRecoveryValue"] =
                    waveform.RecoveryPair != null
                    ? (object)waveform.RecoveryPair.Value
                    : DBNull.Value;

                dr["WaveformDropRecoveryOffset"] =
                    waveform.RecoveryPair != null
                    ? (object)OffSetToMilliseconds(waveform.RecoveryPair.Offset)
                    : DBNull.Value;

                dr["WaveformDropStartOffset"] =
                    waveform.SamplePairs != null
                    ? (object)OffSetToMilliseconds(waveform.SamplePairs.First().Offset)
                    : DBNull.Value;

                dr["WaveformDropEndOffset"] =
                    waveform.SamplePairs != null
                    ? (object)OffSetToMilliseconds(waveform.SamplePairs.Last().Offset)
                    : DBNull.Value;

                // Data and Battery analasys Messades
                if (first)
                {
                    dr["DataAnalysisMessage"] = GetAnalysisMessage(referenceWaveform, waveform);
                    dr["BatteryAnalysisMessage"] = GetBatteryAnalysisMessage(referenceWaveform, waveform);
                }
                else
                {
                    // We don't want to duplicate the information on other rows, so only write it on the first row.
                    dr["DataAnalysisMessage"] = System.DBNull.Value;
                    dr["BatteryAnalysisMessage"] = System.DBNull.Value;
                }

                dr.EndEdit();
                dt.Rows.Add(dr);
                first = false;
            }

            // Constraint checks resume here, so a row that breaks a constraint surfaces as an
            // exception from this call.
            dt.EndLoadData();
        }

        /// <summary>
        /// Generate an analysis message based on the results from the waveforms processor 
        /// </summary>
        /// <param name="referenceWaveform">Reference waveform</param>
        /// <param name="waveform">Comparison waveform</param>
        /// <returns>The analysis message, or an empty string if there is nothing to report</returns>
        private static String GetAnalysisMessage(Waveform referenceWaveform, Waveform waveform)
        {
            // This is the drop comparison
            if (!referenceWaveform.DropFound)
            {
                // The checks run in this order and only the first unmet one yields a message. A
                // comparison-waveform problem is therefore reported only when the reference has
                // both a drop and a recovery.
                return UpsBatteryHealthResources.RefWaveformDropNotFoundMessage;
            }

            // This is the recovery comparison
            if (!referenceWaveform.RecoveryFound)
            {
                return UpsBatteryHealthResources.RefWaveformRecoveryNotFoundMessage;
            }

            // This is the drop comparison
            if (!waveform.DropFound)
            {
                return UpsBatteryHealthResources.CompWaveformDropNotFoundMessage;
            }

            // This is the recovery comparison
            if (!waveform.RecoveryFound)
            {
                // N2 formats with the current culture, so 11.5 becomes "11.50".
                return String.Format(UpsBatteryHealthResources.CompWaveformRecoveryNotFoundMessageFormat,
                    String.Format("{0:N2}", waveform.RecoveryTarget));
            }

            return String.Empty;
        }

        /// <summary>
        /// Only generate this message if Recovery and Drop were found in reference wave.
        /// </summary>
        /// <param name="referenceWaveform">Reference waveform</param>
        /// <param name="waveform">Comparison waveform</param>
        /// <returns>Batter y analysis message</returns>
        private static String GetBatteryAnalysisMessage(Waveform referenceWaveform, Waveform waveform)
        {
            StringBuilder sb = new StringBuilder();

            // This is the comparison data...
            if (referenceWaveform.DropFound && referenceWaveform.RecoveryFound && waveform.RecoveryFound)
            {
                // A comparison waveform with no drop found also counts as a deeper drop. The
                // percentage below is then still taken from its lowest pair.
                bool drop = !waveform.DropFound
                    || waveform.PairWithLowestValue.Value < referenceWaveform.PairWithLowestValue.Value;
                bool drec = waveform.RecoveryTimeSpan.TotalMilliseconds >
                    referenceWaveform.RecoveryTimeSpan.TotalMilliseconds;
                double per = 0;

                if (drop)
                {
                    // This is the relative drop of the comparison low against the reference low,
                    // as a positive percentage. Reference 10.0 and comparison 9.0 give |(9 - 10) /
                    // 10| * 100 = 10, shown as "10.00". A reference low of 0 gives Infinity or
                    // NaN, because double division does not throw.
                    per = Math.Abs(((waveform.PairWithLowestValue.Value
                        - referenceWaveform.PairWithLowestValue.Value)
                        / referenceWaveform.PairWithLowestValue.Value) * 100);
                    sb.AppendLine(String.Format(
                        UpsBatteryHealthResources.CompWaveformDropMoreThanRefWaveformDropMessageFormat,
                        String.Format("{0:N2}", per)));
                }

                if (drec)
                {
                    // This is the extra recovery time in milliseconds, not a percentage: 1,500
                    // against 1,200 gives 300, shown as "300.00".
                    per = (waveform.RecoveryTimeSpan.TotalMilliseconds
                        - referenceWaveform.RecoveryTimeSpan.TotalMilliseconds);
                    sb.AppendLine(String.Format(
                        UpsBatteryHealthResources.CompWaveformRecoveryMoreThanRefWaveformRecoveryMessageFormat,
                        String.Format("{0:N2}", per)));
                }

                // The combined line comes last, after both per-condition lines, and has no
                // trailing newline.
                if (drop && drec)
                {
                    sb.Append(UpsBatteryHealthResources
                        .CompWaveformDropAndRecoveryGreaterThanRefWaveformDropAndRecoveryMessage);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns at ordered list of the offsets for two waveforms
        /// </summary>
        /// <param name="referenceWaveform">Waveform to align the other to</param>
        /// <param name="waveform">Waveform to align to the reference</param>
        /// <returns>The ordered array of offsets</returns>
        private static long[] GetOrderedOffsets(Waveform referenceWaveform, Waveform waveform)
        {
            long[] temp = referenceWaveform.Pairs.Select(p => p.Offset).ToArray();
            // Union keeps one copy of an offset found in both waveforms, so each offset yields
            // exactly one row. For reference offsets {0, 20, 40} and comparison offsets {10, 20}
            // the result is {0, 10, 20, 40}, and the row at 10 has no reference value.
            temp = temp.Union(waveform.Pairs.Select(p => p.Offset)).ToArray();
            return temp.OrderBy(o => o).ToArray();
        }

        /// <summary>
        /// Gets the maximum value at a given offset
        /// </summary>
        /// <param name="waveform">The waveform</param>
        /// <param name="offset">The offset</param>
        /// <returns>Null or the value at the offset</returns>
        private static double? GetMaxValueAtOffset(Waveform waveform, long offset)
        {
            var matchingPairs = waveform.Pairs.Where(w => w.Offset == offset);
            // Several samples at one offset collapse to their highest value. An offset with no
            // sample gives null, which the row stores as DBNull.
            return matchingPairs.Count() > 0
                ? matchingPairs.Where(w => w != null).Max(w => w.Value)
                : (double?)null;
        }

        /// <summary>
        /// Converts an offset to milliseconds.
        /// </summary>
        /// <param name="offset">The offset to convert</param>
        /// <returns>The offset in miliseconds</returns>
        private static double OffSetToMilliseconds(long offset)
        {
            // Offsets are in 100-nanosecond ticks, 10,000 per millisecond, so 25,000 becomes 2.5
            // and 7 becomes 0.0007.
            return offset / 10000.0;
        }

        /// <summary>
        /// Converts value to DBNull.Value if the original value is null.
        /// </summary>
        /// <typeparam name="T">Value type.</typeparam>
        /// <param name="value">Value to evaluate.</param>
        /// <returns>DBNull.Value if value is null, value otherwise.</returns>
        private static Object DbNullIfNull<T>(T? value) where T : struct
        {
            if (value.HasValue)
            {
                return value.Value;
            }

            return DBNull.Value;
        }

        /// <summary>
        /// Posts a warning to the report manager if it was a result of lack of incoming data or any warnings from
        /// the drop and/or recovery analyses.
        /// </summary>
        /// <param name="dt">Table to fill up</param>
        /// <param name="referenceWaveform">Waveform or which all other waveforms are compared</param>
        /// <param name="waveformsToCompare">Waveforms to compare to the reference waveform</param>
        private void PostIfWarningsExist(DataTable dt,
            Waveform referenceWaveform, IEnumerable<Waveform> waveformsToCompare)
        {
            // When CheckForNoData returns false, only the no-data warning is posted and the
            // per-waveform analysis warnings are skipped.
            if (!CheckForNoData(dt))
            {
                PostMessage(new ViewMessageHandlerArgs
                (
                    EPSSViewProviderResources.NoData_BatteryHealth,
                    EPSSViewProviderResources.WaveformWarning,
                    "Warning"
                ));
            }
            else
            {
                // Post warnings that may have been generated as analysis went on.
                this.PostWaveformsWarningsIfExist(referenceWaveform, waveformsToCompare);
            }
        }

        /// <summary>
        /// Posts a warning to the report manager telling users waveform was excluded if waveform matches
        /// reference waveform.
        /// </summary>
        /// <param name="waveform">The excluded waveform</param>
        private void PostWaveformExcluded(Waveform waveform)
        {
            string message = String.Format(
                EPSSViewProviderResources.ReferenceWaveformExcluded, GetSourceName(waveform.SourceIdentifier));
            this.PostMessage(new ViewMessageHandlerArgs
            (
                message,
                EPSSViewProviderResources.WaveformWarning,
                "Warning"
            ));
        }
        /// <summary>
        /// Posts a warning message to the report manager based on the analysis chosen by the user and based on the
        /// result of the analyses.
        /// </summary>
        /// <param name="referenceWaveform">Waveform or which all other waveforms are compared</param>
        /// <param name="waveformsToCompare">Waveforms to compare to the reference waveform</param>
        private void PostWaveformsWarningsIfExist(
            Waveform referenceWaveform, IEnumerable<Waveform> waveformsToCompare)
        {
            string message = String.Empty;
            // Warning dates are shown in the report time zone.
            DateTime wavDate =
                TimeZoneInfo.ConvertTime(referenceWaveform.TimeOfFirstPointUtc, this.Timezone);

            if (!referenceWaveform.DropFound)
            {
                // The format arguments are the waveform date, then the drop percentage and the
                // sample size arguments.
                message = String.Format(EPSSViewProviderResources.WaveformUpsBatteryHealthNoDropDetected,
                    wavDate, this.WaveformDropPercentageArgument, this.WaveformDropSampleSizeArgument);
                this.PostMessage(new ViewMessageHandlerArgs
                (
                    message,
                    EPSSViewProviderResources.WaveformWarning,
                    "Warning"
                ));
            }

            if (!referenceWaveform.RecoveryFound)
            {
                message = String.Format(EPSSViewProviderResources.WaveformUpsBatteryHealthNoRecoveryDetected
                    , wavDate);
                this.PostMessage(new ViewMessageHandlerArgs
                (
                    message,
                    EPSSViewProviderResources.WaveformWarning,
                    "Warning"
                ));
            }

            // This also covers any waveform skipped earlier for sharing the reference's id, so it
            // can still get warnings.
            foreach (Waveform waveform in waveformsToCompare)
            {
                wavDate = TimeZoneInfo.ConvertTime(waveform.TimeOfFirstPointUtc, this.Timezone);

                if (!waveform.DropFound)
                {
                    message = String.Format(EPSSViewProviderResources.WaveformUpsBatteryHealthNoDropDetected
                        , wavDate, this.WaveformDropPercentageArgument, this.WaveformDropSampleSizeArgument);
                    this.PostMessage(new ViewMessageHandlerArgs
                    (
                        message,
                        EPSSViewProviderResources.WaveformWarning,
                        "Warning"
                    ));
                }

                if (!waveform.RecoveryFound)
                {
                    message = String.Format(EPSSViewProviderResources.WaveformUpsBatteryHealthNoRecoveryDetected
                        , wavDate);
                    this.PostMessage(new ViewMessageHandlerArgs
                    (
                        message,
                        EPSSViewProviderResources.WaveformWarning,
                        "Warning"
                    ));
                }
            }
        }
        #endregion Helper Methods
    }
}
