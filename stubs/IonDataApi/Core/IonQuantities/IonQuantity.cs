// Stand-in for the maker's IonDataApi library: a quantity (measurement) of the product database.
namespace IonDataApi.Core.IonQuantities
{
    public class IonQuantity
    {
        public int Id { get; set; }

        /// <summary>The quantity's name in the product, e.g. "Vln a".</summary>
        public string SystemName { get; set; }
    }
}
