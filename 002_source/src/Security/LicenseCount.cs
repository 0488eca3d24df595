namespace Framework.Interfaces.Security
{
    /// <summary>
    /// Defines a license units data object
    /// </summary>
    public class LicenseCount
    {
        /// <summary>
        /// Represents the total license units
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        /// Represents the number of remaining license units
        /// </summary>
        public int Remaining { get; set; }

        /// <summary>
        /// Constructs a new license data object.
        /// </summary>
        /// <param name="total">the total license units</param>
        /// <param name="remaining">the remaining license units</param>
        public LicenseCount(int total, int remaining)
        {
            // Values are stored as given. Nothing ties Remaining to Total or rejects negatives.
            Total = total;
            Remaining = remaining;
        }
    }
}
