// Stand-in for the maker's IonDataApi library: the data points of one quantity in a burst.
using System.Collections.Generic;
using IonDataApi.Core.IonQuantities;

namespace IonDataApi.Core.Bursts
{
    public class BurstSeries
    {
        public IonQuantity Quantity { get; set; }

        public List<BurstDataPoint> DataPoints { get; set; } = new List<BurstDataPoint>();
    }
}
