// Stand-in for the maker's IonDataApi library: one device chosen in a device filter, by id.
namespace IonDataApi.Core.IonSources.Data.Filters
{
    public class SelectedDevice
    {
        public long Id { get; set; }
    }
}
