// Stand-in for the maker's IonDataApi library: a source (device) of the product database.
namespace IonDataApi.Core.IonSources
{
    public class IonSource
    {
        public int Id { get; set; }

        /// <summary>The source's name in the product, e.g. "Site.Meter".</summary>
        public string SystemName { get; set; }
    }
}
