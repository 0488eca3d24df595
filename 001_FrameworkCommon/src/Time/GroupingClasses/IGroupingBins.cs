using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Framework.Common.Time.GroupingClasses
{
    /// <summary>
    /// Non-generic interface to access generic bins
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix")]
    public interface IGroupingBins
    {
        /// <summary>
        /// Gets all the bins that were populated.
        /// </summary>
        IEnumerable<GroupingBin> Bins { get; }

        /// <summary>
        /// Gets or set the identifier used to store this bin set in a collection.
        /// </summary>
        string Identifier { get; set; }

        /// <summary>
        /// Places a value into its proper bin.
        /// </summary>
        /// <param name="timestamp">The timestamp of the new data.</param>
        /// <param name="value">The value of the new data.</param>
        /// <param name="timeZoneInfo">The time zone of that will be used to determine the data's location</param>
        void AddValue(DateTimeOffset timestamp, double value, TimeZoneInfo timeZoneInfo);
    }
}
