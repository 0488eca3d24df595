// Stand-in for the maker's IonDataApi library: the identity columns of the product database's tables, for the
// rows the stand-in factories add to the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;

namespace IonDataApi.Core
{
    public static class StoreIds
    {
        /// <summary>The next id of a table: one more than the highest id it holds (1 when empty).</summary>
        public static int Next<T>(IEnumerable<T> rows, Func<T, int> id)
        {
            return rows.Select(id).DefaultIfEmpty(0).Max() + 1;
        }
    }
}
