// Stand-in for the maker's IonDataApi library: the quantities (measurements) the product ships, the rows of the
// store's table "dbo.Quantity" (columns ID, Name).
using System;
using System.Globalization;
using System.Linq;

namespace IonDataApi.Core.IonQuantities.Data
{
    public static class IonQuantityFactory
    {
        /// <summary>True when the quantity id is one of the product's quantities (a row of dbo.Quantity).</summary>
        public static bool IsFactoryQuantity(int quantityId)
        {
            lock (DataStore.SyncRoot)
            {
                return DataStore.Rows("dbo.Quantity").Any(row =>
                    row.TryGetValue("ID", out var id) && id != null && Convert.ToInt32(id, CultureInfo.InvariantCulture) == quantityId);
            }
        }
    }
}
