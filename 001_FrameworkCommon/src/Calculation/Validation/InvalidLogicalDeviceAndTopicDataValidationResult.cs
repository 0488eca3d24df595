using System;

namespace Framework.Common.Calculation.Validation
{
    /// <summary>
    /// This class provides a specific data integrity validation result for cases where an invalid logical device and topic is indicated.
    /// </summary>
    public class InvalidLogicalDeviceAndTopicDataValidationResult : DataIntegrityValidationResult
    {
        /// <summary>
        /// Default constructor for the invalid LD/Topic result type, with no additional information passed in.
        /// </summary>
        public InvalidLogicalDeviceAndTopicDataValidationResult()
        {
            
        }

        /// <summary>
        /// Overridden way to update timestamps to time zone. NOTE: DOES NOTHING FOR THIS RESULT TYPE!
        /// </summary>
        public override void UpdateTimestampsToTimeZone( TimeZoneInfo sourceTimeZone, TimeZoneInfo destinationTimeZone )
        {

        }

        /// <summary>
        /// Overridden to check whether the two data types are the same.
        /// </summary>
        public override bool Equals( object obj )
        {
            // Check ref equality. If this is null or different type, cannot be equal.
            if ( obj == null || GetType() != obj.GetType() )
            {
                // Only an instance of exactly this type can match.
                return false;
            }

            // All instances are equal because the result carries no device, topic or timestamp.
            return true;
        }

        /// <summary>
        /// Overridden to get a hash code for this specific type.
        /// </summary>
        public override int GetHashCode()
        {
            // The constant hash matches every instance being equal.
            return 1;
        }
    }
}
