/*
 * Turns a SizeTracker's message-size statistics into a serializable record with a name and
 * timestamp. The parameterless constructor leaves every property at its default. The other
 * constructor validates its inputs and copies each figure once, so later changes to the tracker do
 * not show in the record.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace DraveDex.Cloud.Core.Diagnostics
{
    /// <summary>
    /// Contains the diagnostics message data ...
    /// </summary>
    public class MessageDiagnostic
    {
        public MessageDiagnostic()
        {
        }

        public MessageDiagnostic(string name, SizeTracker sizeTracker, DateTime timestamp)
        {
            // Blank or whitespace names are rejected with ArgumentNullException, just as null ones
            // are.
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }
           
            if (sizeTracker == null)
            {
                throw new ArgumentNullException("sizeTracker");
            }

            Name = name;
            Count = sizeTracker.Count;
            LastSizeBytes = sizeTracker.Last;
            MinSizeBytes = sizeTracker.Min;
            MaxSizeBytes = sizeTracker.Max;
            AverageSizeBytes = sizeTracker.Average;
            LastTimestampUTC = timestamp;
            CumulativeSizeKilobytes = sizeTracker.CumulativeKilobytes;
            // The direction is stored as text, so the record holds a plain string rather than the
            // tracker's direction value.
            Direction = sizeTracker.Direction.ToString();
        }

        public string Name { get; set; }
        /// <summary>
        /// The average is a double while the min, max and last sizes are ints, so a fractional
        /// average such as 512.5 keeps its fraction.
        /// </summary>
        public double AverageSizeBytes { get; set; }
        public int MaxSizeBytes { get; set; }
        public int MinSizeBytes { get; set; }
        public int LastSizeBytes { get; set; }
        public long Count { get; set; }
        public double CumulativeSizeKilobytes { get; set; }
        public string Direction { get; set; }
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "UTC")]
        public DateTime LastTimestampUTC { get; set; }
    }
}
