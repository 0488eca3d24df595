#region
using System;
#endregion

namespace Framework.Common.Calculation.Validation
{
    /// <summary>
    /// Base class for data integrity validation results.  
    /// </summary>    
    public abstract class DataIntegrityValidationResult
    {
        /// <summary>
        /// Gets the start timestamp for the Framework.Common.Calculation.Validation.DataIntegrityValidationResult class.
        /// </summary>
        public DateTime StartTimestamp { get; protected set; }

        /// <summary>
        /// Only StartTimestamp is converted here; being virtual lets derived results convert their
        /// other timestamps too.
        /// </summary>
        public virtual void UpdateTimestampsToTimeZone(TimeZoneInfo sourceTimeZone, TimeZoneInfo destinationTimeZone)
        {            
            StartTimestamp = ConvertTime(StartTimestamp, sourceTimeZone, destinationTimeZone);
        }

        protected static DateTime ConvertTime(DateTime dateTime, TimeZoneInfo sourceTimeZone, TimeZoneInfo destinationTimeZone)
        {
            // TimeZoneInfo.ConvertTime throws ArgumentException when the Kind of dateTime
            // disagrees with sourceTimeZone, such as a Utc time with a non-UTC source.
            return TimeZoneInfo.ConvertTime(dateTime, sourceTimeZone, destinationTimeZone);
        }
    }
}
