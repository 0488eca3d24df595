using System;
using System.Linq;

namespace Framework.Common.Calculation
{
    /// <summary>
    /// Keeps only the rows whose time dimension instance has one of the given labels.
    /// </summary>
    [Serializable]
    public class DimensionFilter
    {
        public DimensionFilter(string dimensionName, string[] labels)
        {
            DimensionName = dimensionName;
            // A null label list becomes empty, so IsMatch then rejects every label instead of
            // throwing.
            Labels = labels ?? new string[0];
        }

        public string DimensionName { get; private set; }

        public string[] Labels { get; private set; }

        /// <summary>
        /// Gets whether the label of a dimension instance is one the filter keeps.
        /// </summary>
        public bool IsMatch(string label)
        {
            // Labels match regardless of case, compared ordinally rather than by culture.
            return Labels.Contains(label, StringComparer.OrdinalIgnoreCase);
        }
    }
}
