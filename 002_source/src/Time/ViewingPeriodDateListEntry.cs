/*
 * Describes one viewing period entry: its name, key, minimum refresh seconds and resource class
 * name, plus its allowed aggregations and formulas. Both collections are created on demand.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;


namespace Framework.Interfaces.Time
{
    public class ViewingPeriodDateListEntry
    {
        private Collection<ViewingPeriodAggregation> _allowedAggregations;

        private Collection<string> _formulas;

        public string Name { get; set; }

        public int Key { get; set; }

        public int MinimumRefreshSeconds { get; set; }

        public string ResourceClassName { get; set; }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public Collection<ViewingPeriodAggregation> AllowedAggregations
        {
            // Created empty on first read and recreated after null is assigned, so callers can add
            // to it without a null check.
            get { return _allowedAggregations ?? (_allowedAggregations = new Collection<ViewingPeriodAggregation>()); }

            set { _allowedAggregations = value; }
        }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public Collection<string> Formulas
        {
            // Uses the same lazy pattern. An empty collection replaces any null assignment, so
            // null can never be read back.
            get { return _formulas ?? (_formulas = new Collection<string>()); }

            set { _formulas = value; }
        }
    }
}
