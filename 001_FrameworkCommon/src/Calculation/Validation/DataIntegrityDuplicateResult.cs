using System;


namespace Framework.Common.Calculation.Validation
{
    /// <summary>
    /// This class represents a data integrity result part of the exception flyout indicating there is duplicate data for the given timestamp.
    /// </summary>
    public class DataIntegrityDuplicateResult : DataIntegrityValidationResult
    {
        /// <summary>
        /// This constructor takes the timestamp of the duplicate data to report to the user.
        /// </summary>
        /// <param name="startTimestamp">Start timestamp of the duplicate/gap region.</param>
        public DataIntegrityDuplicateResult( DateTime startTimestamp )
        {
            StartTimestamp = startTimestamp;
        }

        /// <summary>
        /// Overridden to check whether the two data types are the same.
        /// </summary>
        public override bool Equals( object obj )
        {
            // Check ref equality. If this is null or different type, cannot be equal.
            if ( obj == null || GetType() != obj.GetType() )
            {
                return false;
            }

            // The cast cannot fail because the exact runtime types matched above.
            var myObj = ( DataIntegrityDuplicateResult )obj;

            // Only the start timestamp counts, so two duplicates at the same instant collapse into
            // one result. DateTime equality compares ticks and ignores Kind.
            return StartTimestamp == myObj.StartTimestamp;
        }

        /// <summary>
        /// Overridden to get a hash code for this specific type.
        /// </summary>
        public override int GetHashCode()
        {
            return StartTimestamp.GetHashCode();
        }
    }
}
