// Stand-in for the maker's IonDataApi library: the classifications of event strings, the rows of the store's table
// "dbo.StringClassification" (columns Value: an event's effect text, Classification: the alarm type it means).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace IonDataApi.Core.Alarms
{
    public class StringClassificationFactory
    {
        private Dictionary<string, string> _classifications;

        public static StringClassificationFactory Instance { get; } = new StringClassificationFactory();

        /// <summary>Loads the classifications from the store (again when forced, else only the first time).</summary>
        public void LoadClassificationValues(bool force)
        {
            if (_classifications != null && !force)
            {
                return;
            }

            var classifications = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            lock (DataStore.SyncRoot)
            {
                foreach (var row in DataStore.Rows("dbo.StringClassification"))
                {
                    if (row.TryGetValue("Value", out var value) && row.TryGetValue("Classification", out var classification) && value != null)
                    {
                        classifications[Convert.ToString(value, CultureInfo.InvariantCulture)] = Convert.ToString(classification, CultureInfo.InvariantCulture);
                    }
                }
            }
            _classifications = classifications;
        }

        /// <summary>The alarm type the text is classified as, or null.</summary>
        public string GetClassification(string text)
        {
            var classifications = _classifications;
            return classifications != null && text != null && classifications.TryGetValue(text, out var type) ? type : null;
        }
    }
}
