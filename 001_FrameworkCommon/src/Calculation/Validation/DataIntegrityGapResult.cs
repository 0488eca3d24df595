#region

using System;
using System.Linq;

#endregion

namespace Framework.Common.Calculation.Validation
{
    /// <summary>
    /// Represents an event that occurs when timestamp gap is detected which has a starttime and endtime.
    /// 
    /// If a gap is detected in the middle of the requested time interval a gap start will be found.
    /// When the gap ends, the DataIntegrityGapResult is added to the DataIntegrityResult
    /// collection available from the DataIntegrityValidation. If the requested time interval
    /// ends during the gap then the gap end will be manually forced at the requested time end
    /// and the DataIntegrityGapResult is added to the DataIntegrityResult collection.
    /// 
    /// If only a Gap Start is found then EndGap has not been called.  ValidateResultTable
    /// handles calling EndGap if the end of the result table is reached.
    /// </summary>    
    public class DataIntegrityGapResult : DataIntegrityValidationResult
    {
        /// <summary>
        /// EndTimestamp stays default(DateTime) until EndGap is called. Equals and GetHashCode both
        /// read it, so an open gap never equals the same gap once it has been ended.
        /// </summary>
        public DateTime EndTimestamp { get; protected set; }
        public TimeSpan AssumedInterval { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the timestamp gap event class for the Framework.Common.Calculation.Validation namespace. 
        /// </summary>
        /// <param name="startTimestamp">The gap start timestamp.</param>
        /// <param name="assumedInterval">The assumed data interval.</param>
        /// <remarks>
        /// In order to mark the gap End call EndGap().
        /// Framework.Common.Calculation.Validation.DataIntegrityValidation.ValidateResultTable calls EndGap.
        /// </remarks>
        public DataIntegrityGapResult(DateTime startTimestamp, TimeSpan assumedInterval)
        {
            StartTimestamp = startTimestamp;
            AssumedInterval = assumedInterval;
        }

        /// <summary>
        /// Completes a timestamp gap by calling EndGap, which will record the endDateTime of the gap.
        /// </summary>
        /// <param name="endTimestamp">The timestamp identifying the gap end.</param>
        public void EndGap(DateTime endTimestamp)
        {
            EndTimestamp = endTimestamp;
        }

        public override void UpdateTimestampsToTimeZone(TimeZoneInfo sourceTimeZone, TimeZoneInfo destinationTimeZone)
        {
            base.UpdateTimestampsToTimeZone(sourceTimeZone, destinationTimeZone);
            // EndTimestamp is declared here, so it must be converted here as well as in the base
            // call. An unended gap passes default(DateTime) through the conversion.
            EndTimestamp = ConvertTime(EndTimestamp, sourceTimeZone, destinationTimeZone);
        }

        public override bool Equals(object obj)
        {
            // An exact runtime type match is required, so an instance of a derived class never
            // equals a DataIntegrityGapResult.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            DataIntegrityGapResult result = (DataIntegrityGapResult)obj;
            return (StartTimestamp == result.StartTimestamp) 
                && (EndTimestamp == result.EndTimestamp)
                && (AssumedInterval == result.AssumedInterval);
        }

        public override int GetHashCode()
        {
            // Only fields compared in Equals feed the hash, so equal results hash equally. For
            // example, a 5 min interval (3,000,000,000 ticks) plus start 00:00 and end 01:00 (end
            // + 1 day - start = 25 h = 900,000,000,000 ticks) gives 903,000,000,000 before the
            // long is folded.
            long hash = AssumedInterval.Ticks;
            // AddDays throws ArgumentOutOfRangeException if EndTimestamp is within a day of
            // DateTime.MaxValue.
            hash += EndTimestamp.AddDays(1d).Subtract(StartTimestamp).Ticks;
            return hash.GetHashCode();
        }
    }
}
