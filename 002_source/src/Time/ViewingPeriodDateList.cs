/*
 * Named list of viewing period entries whose collection is created on demand.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;


namespace Framework.Interfaces.Time
{
    public class ViewingPeriodDateList
    {
        private Collection<ViewingPeriodDateListEntry> _entries;

        public string Name { get; set; }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public Collection<ViewingPeriodDateListEntry> Entries
        {
            // Creates the collection on first read. The setter stores null as given, so a read
            // after assigning null returns a fresh empty collection, never null.
            get { return _entries ?? (_entries = new Collection<ViewingPeriodDateListEntry>()); }

            set { _entries = value; }
        }
    }
}
