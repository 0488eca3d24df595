#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Runtime;

#endregion

namespace Framework.Common.Calculation.Validation
{
    /// <summary>
    /// Performs data integrity validation on results from the Data Service.
    /// </summary>
    /// <remarks>
    /// 
    /// Note:  By default, ION storage uses StartOfInterval storage style which puts
    /// timestamps at the start of the interval. The ION API has an operation to be able 
    /// to access values as EndOfInterval timestamps. If TimeIDE is not set, or it is set
    /// to StartOfInterval this code does not handle the case where StartOfInterval
    /// timestamps were requested to be returned.  To change this the timestamp needs to be 
    /// adjusted by one more interval to put it at the interval end.  For example, if the 
    /// timestamps starts at 0:15 with a baseperiod of 15 minutes the timestamps should be 
    /// 0:15 0:30 0:45 etc. and they should be adjusted to be 0:30 0:45 1:00 etc.
    /// 
    /// If your timestamps are given at 0:14 0:29 0:44 etc. then it is not possible to snap
    /// this automatically to the baseperiod as we can in most cases.  The timestamp for the
    /// entire stream will have to be explicitly overridden to have the 0:15 alignment.
    /// 
    /// This code will only check for no data values, and does not check for data quality.
    /// </remarks>
    public class DataIntegrityValidation
    {
        /// <summary>
        /// Checked only at the top of each loop pass. Jitter, duplicate and final gap results added
        /// later can leave the list a few entries above this.
        /// </summary>
        private const int MAX_DQ_RESULTS = 500;    
        /// <summary>
        /// Keeps a row from being logged twice as jitter. ExecuteDetection snaps the same row again
        /// when it does not consume it. The value also carries over between calls to
        /// ValidateResultTable.
        /// </summary>
        private DateTime _lastLoggedJitter = DateTime.MinValue;

        //input
        private int TimestampColumnIndex { get; set; }
        private int DataColumnIndex { get; set; }
        private DataTable RawResultTable { get; set; }
        
        //internal
        private TimeSpan   IntervalDetectedFromData { get; set; }
        private DateTime RequestStartDateUtc { get; set; }
        private DateTime RequestEndDateUtc { get; set; }
        private bool CheckGapDetection { get; set; }
        private bool CheckJitterDetection { get; set; }
        private bool CheckDuplicateDetection { get; set; }
        private List<DataIntegrityValidationResult> DataIntegrityResults { get; set; }

        public DataIntegrityValidation(DateTime startDateUtc, DateTime endDateUtc, int timestampColumnIndex, int dataColumnIndex, DataTable resultTable,
            bool checkGapDetection, bool checkJitterDetection, bool checkDuplicateDetection)
        {
            RequestStartDateUtc = startDateUtc;
            RequestEndDateUtc = endDateUtc;

            TimestampColumnIndex = timestampColumnIndex;
            DataColumnIndex = dataColumnIndex;
            RawResultTable = resultTable;

            CheckGapDetection = checkGapDetection;
            CheckJitterDetection = checkJitterDetection;
            CheckDuplicateDetection = checkDuplicateDetection;            
        }

        public ReadOnlyCollection<DataIntegrityValidationResult> ValidateResultTable()
        {            
            DataIntegrityResults = new List<DataIntegrityValidationResult>();

            // Three rows or fewer yield no results at all.
            if (RawResultTable.Rows.Count > 3)
            {
                var intervalCount       = DetectIntervals();
                IntervalDetectedFromData = DetectMostCommonInterval(intervalCount);                
                // An empty interval map gives TimeSpan.MaxValue, and descending rows give a
                // negative interval; both stop here. This also keeps a zero interval out of the
                // modulo in SnapTimestampToInterval.
                if ((IntervalDetectedFromData < new TimeSpan(0, 0, 1)) || (IntervalDetectedFromData > new TimeSpan(23, 59, 59)))
                {
                    // Too much data missing to compute an accurate base period.
                    return new ReadOnlyCollection<DataIntegrityValidationResult>(DataIntegrityResults);
                }
                DateTime snapToIntervalStartTime;
                DateTime snapToIntervalEndTime;

                DetectIntervalAlignedTimeRange(out snapToIntervalStartTime, out snapToIntervalEndTime);
                // The snapped request start itself is never checked. With a 15 minute interval, a
                // start of 00:00 or 00:05 begins checking at 00:15. A start of 00:08 snaps to
                // 00:15, which is already later, so it stays.
                if (snapToIntervalStartTime <= RequestStartDateUtc)
                {
                    snapToIntervalStartTime = snapToIntervalStartTime.Add(IntervalDetectedFromData);
                }
                ExecuteDetection(snapToIntervalStartTime, snapToIntervalEndTime); 
            }
            
            return new ReadOnlyCollection<DataIntegrityValidationResult>(DataIntegrityResults);
        }

        private void ExecuteDetection(DateTime snapToIntervalStartTime, DateTime snapToIntervalEndTime)
        {
            DateTime timestamp = snapToIntervalStartTime;
            // Set apart from the grid so the first row is not compared against a real earlier
            // timestamp.
            DateTime previousActualTimestamp = timestamp.AddSeconds(-1d);
            int rowIndex = 0;
            DataIntegrityGapResult gap = null;

            // Walks the expected grid and the rows together, so rows must be in ascending time
            // order.
            while (timestamp <= snapToIntervalEndTime)
            {
                if(DataIntegrityResults.Count >= MAX_DQ_RESULTS)
                {
                    return;
                }

                // Rows ran out before the range end; the remainder of the range becomes one gap.
                if (rowIndex >= RawResultTable.Rows.Count)
                {
                    // We've reached the end of the data.
                    if ((CheckGapDetection) && (gap == null))
                    {
                        gap = new DataIntegrityGapResult(timestamp, IntervalDetectedFromData);
                    }
                    break;
                }
                DateTime DBtimestamp = Convert.ToDateTime(RawResultTable.Rows[rowIndex][TimestampColumnIndex]);

                DateTime SnapedtoIntervalTimestamp = SnapTimestampToInterval(DBtimestamp, true);
                object dataValue = RawResultTable.Rows[rowIndex][DataColumnIndex];
                if (SnapedtoIntervalTimestamp == timestamp)
                {
                    if (CheckGapDetection)
                    {
                        if (dataValue == DBNull.Value)
                        {
                            if (gap == null)
                            {
                                gap = new DataIntegrityGapResult(timestamp, IntervalDetectedFromData);
                            }
                        }
                        else
                        {
                            if (gap != null)
                            {
                                gap.EndGap(timestamp);
                                DataIntegrityResults.Add(gap);
                                gap = null;
                            }
                        }
                    }
                    timestamp = timestamp.Add(IntervalDetectedFromData);
                    rowIndex++;                   
                }
                else if (SnapedtoIntervalTimestamp > timestamp)
                {
                    if ((CheckGapDetection) && (gap == null))
                    {
                        gap = new DataIntegrityGapResult(timestamp, IntervalDetectedFromData);
                    }
                    timestamp = timestamp.Add(IntervalDetectedFromData);
                }
                else if (SnapedtoIntervalTimestamp < timestamp)
                {
                    if ((CheckDuplicateDetection) && (SnapedtoIntervalTimestamp == previousActualTimestamp)) 
                    {
                        DataIntegrityResults.Add(new DataIntegrityDuplicateResult(SnapedtoIntervalTimestamp));
                    }
                    rowIndex++;
                }
                
                previousActualTimestamp = SnapedtoIntervalTimestamp;
            }
            // An open gap runs to the snapped end of the range.
            if ((CheckGapDetection) && (gap != null))
            {
                gap.EndGap(snapToIntervalEndTime);
                DataIntegrityResults.Add(gap);
            }
        }

        private void DetectIntervalAlignedTimeRange(out DateTime snapToIntervalStartTime, out DateTime snapToIntervalEndTime)
        {        
            snapToIntervalStartTime = SnapTimestampToInterval(RequestStartDateUtc, false);
            snapToIntervalEndTime = SnapTimestampToInterval(RequestEndDateUtc, false);
        }

        private DateTime SnapTimestampToInterval(DateTime originalTime, bool logJitterIfDetected)
        {
            DateTime newTime = originalTime;
            // The grid is counted from DateTime ticks. With 15 minutes, 00:07 snaps to 00:00,
            // while 00:08 and 00:07:30 snap to 00:15 because half an interval or more rounds up.
            long remainderOfIntervalTicks = originalTime.Ticks % IntervalDetectedFromData.Ticks;
            if (remainderOfIntervalTicks != 0)
            {
                // Jitter is recorded only for data rows, never for the request boundaries.
                if ((CheckJitterDetection) && (logJitterIfDetected) && !originalTime.Equals(_lastLoggedJitter))
                {
                    DataIntegrityResults.Add(new DataIntegrityJitterResult(originalTime));
                    _lastLoggedJitter = originalTime;
                }
                newTime = originalTime.Subtract(new TimeSpan(remainderOfIntervalTicks));
                double precentOfInterval = ((double)remainderOfIntervalTicks / IntervalDetectedFromData.Ticks);
                if (precentOfInterval >= .50)
                {
                    newTime = newTime.Add(IntervalDetectedFromData);
                }
            }
            return newTime;
        }

        /// <summary>
        /// Ties go to the smaller interval. An empty map returns TimeSpan.MaxValue.
        /// </summary>
        private static TimeSpan DetectMostCommonInterval(Dictionary<TimeSpan, int> intervalCount)
        {
            // Detect most common interval.
            var detectedInterval = TimeSpan.MaxValue;
            int largestCount = 0;
            foreach (TimeSpan timespan in intervalCount.Keys)
            {
                if (intervalCount[timespan] > largestCount)
                {
                    detectedInterval = timespan;
                    largestCount = intervalCount[timespan];
                }
                else if (intervalCount[timespan] == largestCount)
                {
                    // If two or more intervals are the same count, use the smallest interval.
                    if (detectedInterval > timespan)
                    {
                        detectedInterval = timespan;
                        largestCount = intervalCount[timespan];
                    }
                }
            }
            return detectedInterval;
        }

        /// <summary>
        /// Counts the gap between each pair of consecutive rows. Zero gaps from the first row or
        /// from duplicate timestamps are not counted.
        /// </summary>
        private Dictionary<TimeSpan, int> DetectIntervals()
        {
            var intervalCount = new Dictionary<TimeSpan, int>();
            var prevTimestamp = DateTime.MaxValue;
            int rowCount = RawResultTable.Rows.Count;
            for (int i = 0; i < rowCount; i++)
            {
                DateTime timestamp = Convert.ToDateTime(RawResultTable.Rows[i][TimestampColumnIndex]);
                TimeSpan interval = new TimeSpan();
                if (prevTimestamp != DateTime.MaxValue)
                {
                    interval = timestamp.Subtract(prevTimestamp);
                }
                if (interval.TotalMilliseconds != 0)
                {
                    if (!intervalCount.ContainsKey(interval))
                    {
                        intervalCount.Add(interval, 0);
                    }
                    intervalCount[interval]++;
                }
                prevTimestamp = timestamp;
            }
            return intervalCount;
        }
    }
}
