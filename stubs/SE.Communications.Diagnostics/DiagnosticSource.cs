// Stand-in for the maker's SE.Communications.Diagnostics library: turns the items a source gives into one
// diagnostic table, a column per public readable property of T. Columns named in GetPrioritizedPropertyNames come
// first in that order; a name written "-Name" goes last instead; the other columns keep the order of declaration.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace SE.Communications.Diagnostics
{
    public abstract class DiagnosticSource<T>
    {
        private readonly string _tableName;

        protected DiagnosticSource(string tableName)
        {
            if (string.IsNullOrWhiteSpace(tableName))
                throw new ArgumentNullException(nameof(tableName));

            _tableName = tableName;
        }

        /// <summary>The items of the table, one row each.</summary>
        protected abstract IEnumerable<T> GetDiagnosticSourceData();

        /// <summary>Property names in order of importance; "-Name" puts a column last.</summary>
        protected virtual string[] GetPrioritizedPropertyNames()
        {
            return new string[0];
        }

        /// <summary>Reads the source into a table.</summary>
        public DiagnosticData Read()
        {
            var columns = OrderColumns(typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null)
                .OrderBy(p => p.MetadataToken)
                .ToList());

            var data = new DiagnosticData { GroupName = _tableName };
            foreach (var column in columns)
            {
                data.Header.Add(column.Name);
            }

            foreach (var item in GetDiagnosticSourceData() ?? Enumerable.Empty<T>())
            {
                if (item == null)
                    continue;

                data.Data.Add(columns.Select(column => FormatValue(column.GetValue(item, null))).ToList());
            }

            return data;
        }

        private List<PropertyInfo> OrderColumns(List<PropertyInfo> properties)
        {
            var first = new List<PropertyInfo>();
            var last = new List<PropertyInfo>();
            foreach (var entry in GetPrioritizedPropertyNames() ?? new string[0])
            {
                if (string.IsNullOrWhiteSpace(entry))
                    continue;

                bool toEnd = entry.StartsWith("-", StringComparison.Ordinal);
                string name = toEnd ? entry.Substring(1) : entry;
                var property = properties.FirstOrDefault(p => p.Name == name);
                if (property == null || first.Contains(property) || last.Contains(property))
                    continue;

                (toEnd ? last : first).Add(property);
            }

            return first
                .Concat(properties.Where(p => !first.Contains(p) && !last.Contains(p)))
                .Concat(last)
                .ToList();
        }

        private static string FormatValue(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case string text:
                    return text;
                case DateTime time:
                    return time.ToString(time.Kind == DateTimeKind.Utc ? "yyyy-MM-dd HH:mm:ss.fff'Z'" : "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                case IEnumerable items:
                    return string.Join(", ", items.Cast<object>().Select(FormatValue));
                default:
                    return value.ToString();
            }
        }
    }
}
