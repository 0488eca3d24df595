using System;


namespace Framework.Common.Calculation.Validation
{
    /// <summary>
    /// This class represents a data integrity result signifying that there is no data for a given individual expression.
    /// </summary>
    public class DataIntegrityNoDataResult : DataIntegrityValidationResult
    {
        /// <summary>
        /// Overridden way to update timestamps to time zone. NOTE: DOES NOTHING FOR THIS RESULT TYPE!
        /// </summary>
        public override void UpdateTimestampsToTimeZone( TimeZoneInfo sourceTimeZone, TimeZoneInfo destinationTimeZone )
        {

        }

        /// <summary>
        /// Overridden to check if two no-data results are equal.
        /// </summary>
        public override bool Equals( object obj )
        {
            // Check ref equality. If this is null or different type, cannot be equal.
            if ( obj == null || GetType() != obj.GetType() )
            {
                // An instance of a subclass never equals an instance of this type.
                return false;
            }

            // All instances of exactly this type are equal, since this result carries no data.
            return true;
        }

        /// <summary>
        /// Overridden to provide a hash code for this result type.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash is constant to stay consistent with every instance being equal.
            return 978537;
        }
    }
}
