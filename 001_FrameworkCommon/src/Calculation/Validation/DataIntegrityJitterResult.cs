#region

using System;

#endregion

namespace Framework.Common.Calculation.Validation
{
    /// <summary>
    /// Represents an event that jitter occurs in data.
    /// </summary>
    public class DataIntegrityJitterResult : DataIntegrityValidationResult
    {
        /// <summary>
        /// Initializes a new instance of the Framework.Common.Calculation.Validation.DataIntegrityJitterResult class.
        /// </summary>
        /// <param name="startTimestamp"></param>        
        public DataIntegrityJitterResult(DateTime startTimestamp)
        {
            StartTimestamp = startTimestamp;
        }

        public override bool Equals(object obj)
        {
            // An exact runtime type match is required, so a derived jitter result never equals
            // this type.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            DataIntegrityJitterResult result = (DataIntegrityJitterResult)obj;
            // The start timestamp is the whole identity, and GetHashCode hashes the same field.
            // Two jitter events at one instant are therefore equal.
            return (StartTimestamp == result.StartTimestamp);
        }

        public override int GetHashCode()
        {
            return StartTimestamp.GetHashCode();
        }
    }
}
