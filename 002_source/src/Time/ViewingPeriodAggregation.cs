/*
 * Plain settable record for one aggregation option: key, name, resource class name,
 * default-selection flag and sort order.
 */
namespace Framework.Interfaces.Time
{
    public class ViewingPeriodAggregation
    {
        public bool IsDefaultSelection { get; set; }

        public int Key { get; set; }

        public string Name { get; set; }

        public string ResourceClassName { get; set; }

        public double SortOrder { get; set; }
    }
}
