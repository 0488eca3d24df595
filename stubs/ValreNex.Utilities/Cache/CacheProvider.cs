// Stand-in for the maker's ValreNex.Utilities library: the process's cache of values by group and key, each kept until its
// timeout passes.
using System;
using System.Collections.Generic;

namespace ValreNex.Utilities.Cache
{
    public class CacheValue
    {
        public CacheValue(object value, TimeSpan timeout)
        {
            Value = value;
            ExpiresUtc = DateTime.UtcNow + timeout;
        }

        public object Value { get; }

        public DateTime ExpiresUtc { get; }
    }

    public static class CacheProvider
    {
        private static readonly Dictionary<string, CacheValue> s_Values = new Dictionary<string, CacheValue>();

        public static void Cache(string group, string key, CacheValue value)
        {
            lock (s_Values)
            {
                s_Values[group + "\u001f" + key] = value;
            }
        }

        /// <summary>The value kept under the group and key; null when there is none or it has expired.</summary>
        public static object Fetch(string group, string key)
        {
            lock (s_Values)
            {
                return s_Values.TryGetValue(group + "\u001f" + key, out var value) && value.ExpiresUtc > DateTime.UtcNow ? value.Value : null;
            }
        }
    }
}
