/*
 * Combines the longest-continuous-load results of several measurements into one shared window.
 * GetLCLProcessorInfo calls GetLCLProcessor once per logical measurement, and each call fills a
 * fresh processor through a historical data provider over the UTC range. The combined window keeps
 * the latest start and the earliest stop, so it is the overlap of the individual runs. It counts
 * as found only if every measurement found a run and the overlap is not inverted.
 */
namespace JaldeMex.Power.Solutions.EPSS.View.Provider.Common
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
    using JaldeMex.Power.Solutions.EPSS.View.Processor;
    using ValreNex.Reporting.View.ViewArguments;

    #endregion

    /// <summary>
    /// Longest Continuous Load Helper class
    /// </summary>
    public static class LongestContinuousLoadHelper
    {
        #region Public Methods

        /// <summary>
        /// Gets the LCL processor info.
        /// </summary>
        /// <param name="logicalMeasurementList">The MD Measurements.</param>
        /// <param name="startDateUTC">The start date UTC.</param>
        /// <param name="endDateUTC">The end date UTC.</param>
        /// <returns></returns>
        public static LongestContinuousLoadProcessor GetLCLProcessorInfo(List<LogicalMeasurement> logicalMeasurementList, DateTime startDateUTC, DateTime endDateUTC, double threshold, TimeSpan duration, DateRangeArgument.TimeZoneType SelectedTimeZoneForTimeProcessing)
        {
            // Accumulator whose dates the loop only narrows, starting from whatever the
            // constructor sets.
            LongestContinuousLoadProcessor Lcl = new LongestContinuousLoadProcessor(threshold, duration);
            // An empty list leaves this false and skips the loop, so no window is reported.
            Lcl.LCLFound = logicalMeasurementList.Count > 0;

            foreach (LogicalMeasurement logicalMeasurement in logicalMeasurementList)
            {
                LongestContinuousLoadProcessor lclProcessor = GetLCLProcessor(logicalMeasurement.SourceID, logicalMeasurement.MeasurementID, startDateUTC, endDateUTC, threshold, duration, SelectedTimeZoneForTimeProcessing);
                if (lclProcessor.LCLFound)
                {
                    // The start only moves later and the stop only earlier, so runs of 10:00–14:00
                    // and 11:00–13:30 combine to 11:00–13:30.
                    if (Lcl.LCLStartDateUTC < lclProcessor.LCLStartDateUTC)
                    {
                        Lcl.LCLStartDateLocal = lclProcessor.LCLStartDateLocal;
                        Lcl.LCLStartDateUTC = lclProcessor.LCLStartDateUTC;
                    }

                    if (Lcl.LCLStopDateUTC > lclProcessor.LCLStopDateUTC)
                    {
                        Lcl.LCLStopDateLocal = lclProcessor.LCLStopDateLocal;
                        Lcl.LCLStopDateUTC = lclProcessor.LCLStopDateUTC;
                    }
                }
                else
                {
                    // A single measurement without a run clears the flag, but later measurements
                    // still narrow the dates.
                    Lcl.LCLFound = false;
                }
            }

            // Runs that do not overlap, such as 08:00–09:00 and 10:00–11:00, leave a stop of 09:00
            // before a start of 10:00, so there is no common window.
            if (Lcl.LCLStopDateUTC < Lcl.LCLStartDateUTC)
            {
                Lcl.LCLFound = false;
            }

            return Lcl;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Gets the LCL processor.
        /// </summary>
        /// <param name="SourceID">The source ID.</param>
        /// <param name="MeasurementID">The measurement ID.</param>
        /// <param name="StartDateUTC">The start date UTC.</param>
        /// <param name="EndDateUTC">The end date UTC.</param>
        /// <returns></returns>
        private static LongestContinuousLoadProcessor GetLCLProcessor(int SourceID, int MeasurementID, DateTime StartDateUTC, DateTime EndDateUTC, double Threshold, TimeSpan RequiredRunDuration, DateRangeArgument.TimeZoneType SelectedTimeZoneForTimeProcessing)
        {
            // A fresh processor for each measurement, told which columns hold the UTC time, the
            // local time and the value.
            LongestContinuousLoadProcessor _LCL = new LongestContinuousLoadProcessor("TimestampUtc", "Timestamp", "Value", Threshold, RequiredRunDuration);

            GeneratorHistoricalDataViewProvider GenProvider = new GeneratorHistoricalDataViewProvider(_LCL, null);
            // The processor is returned after this call, so its flag and dates reflect what was
            // recorded into it for this source and measurement.
            GenProvider.GetData(SourceID, MeasurementID, StartDateUTC, EndDateUTC, SelectedTimeZoneForTimeProcessing);

            return _LCL;
        }

        #endregion
    }
}
