using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Framework.Interfaces.Teams
{
    /// <summary>
    /// Represents a collection of team resources
    /// </summary>
    public class TeamResourceCollection : Collection<TeamResource>
    {
        /// <summary>
        /// Creates a collection of team resource id's.
        /// </summary>
        /// <returns>a collection of resource id's.</returns>
        public IEnumerable<string> ToStrings()
        {
            // ToList takes a snapshot. Later changes to the collection do not affect the returned
            // list, and null Ids are included.
            return Items.Select(r => r.Id).ToList();
        }

        /// <summary>
        /// Creates a collection of team resource id's returning them as short integer values.
        /// </summary>
        /// <returns>a collection of short integer resource id's</returns>
        public IEnumerable<short> ToInt16()
        {
            // Count is only a capacity hint. Items whose Id does not parse as a short are skipped,
            // so the result can be shorter and positions need not line up with the collection.
            var result = new List<short>(Count);
            foreach (var item in Items)
            {
                short value;
                if (item.TryGetId(out value)) result.Add(value);
            }
            return result;
        }

        /// <summary>
        /// Creates a collection of team resource id's returning them as integer values.
        /// </summary>
        /// <returns>a collection of integer resource id's</returns>
        public IEnumerable<int> ToInt32()
        {
            // Same skipping rule as ToInt16, e.g. a Guid id or an out-of-range number is left out.
            var result = new List<int>(Count);
            foreach (var item in Items)
            {
                int value;
                if (item.TryGetId(out value)) result.Add(value);
            }
            return result;
        }

        /// <summary>
        /// Creates a collection of team resource id's returning them as long integer values.
        /// </summary>
        /// <returns>a collection of long integer resource id's</returns>
        public IEnumerable<long> ToInt64()
        {
            // Same skipping rule; any id that is not a 64-bit integer is dropped.
            var result = new List<long>(Count);
            foreach (var item in Items)
            {
                long value;
                if (item.TryGetId(out value)) result.Add(value);
            }
            return result;
        }

        /// <summary>
        /// Creates a collection of team resource id's returning them as guid values.
        /// </summary>
        /// <returns>a collection of guid resource id's</returns>
        public IEnumerable<Guid> ToGuid()
        {
            // Ids not in a format Guid.TryParse accepts, including numeric ids, are dropped.
            var result = new List<Guid>(Count);
            foreach (var item in Items)
            {
                Guid value;
                if (item.TryGetId(out value)) result.Add(value);
            }
            return result;
        }
    }
}
