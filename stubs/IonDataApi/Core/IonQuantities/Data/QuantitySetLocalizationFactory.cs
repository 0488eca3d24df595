// Stand-in for the maker's IonDataApi library: the quantity sets the alarm viewer offers for bursts (e.g. "Voltage":
// Vln a, Vln b, Vln c), the rows of the store's table "dbo.QuantitySet", one row per member with the columns "Name"
// (the set's name) and "QuantityID" (a quantity of table "dbo.Quantity", columns ID, Name). Members that are not
// quantities of dbo.Quantity are left out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace IonDataApi.Core.IonQuantities.Data
{
    public class QuantityDisplay
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    public class QuantitySetDisplay
    {
        public string Name { get; set; }

        /// <summary>Its quantities, in the order of the rows, each once.</summary>
        public List<QuantityDisplay> Quantities { get; set; } = new List<QuantityDisplay>();
    }

    public class QuantitySetLocalizationFactory
    {
        public const string QuantitySetTable = "dbo.QuantitySet";

        public static QuantitySetLocalizationFactory Instance { get; } = new QuantitySetLocalizationFactory();

        /// <summary>The quantity sets, by name.</summary>
        public List<QuantitySetDisplay> GetQuantitySets()
        {
            lock (DataStore.SyncRoot)
            {
                var names = new Dictionary<int, string>();
                foreach (var row in DataStore.Rows("dbo.Quantity"))
                {
                    int? id = IntColumn(row, "ID");
                    if (id.HasValue && !names.ContainsKey(id.Value))
                    {
                        names.Add(id.Value, TextColumn(row, "Name"));
                    }
                }

                var sets = new List<QuantitySetDisplay>();
                foreach (var row in DataStore.Rows(QuantitySetTable))
                {
                    string setName = TextColumn(row, "Name");
                    int? quantityId = IntColumn(row, "QuantityID");
                    if (string.IsNullOrWhiteSpace(setName) || !quantityId.HasValue || !names.ContainsKey(quantityId.Value))
                    {
                        continue;
                    }

                    var set = sets.FirstOrDefault(s => string.Equals(s.Name, setName, StringComparison.OrdinalIgnoreCase));
                    if (set == null)
                    {
                        set = new QuantitySetDisplay { Name = setName };
                        sets.Add(set);
                    }
                    if (set.Quantities.All(q => q.Id != quantityId.Value))
                    {
                        set.Quantities.Add(new QuantityDisplay { Id = quantityId.Value, Name = names[quantityId.Value] });
                    }
                }
                return sets.OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
            }
        }

        private static object Column(Dictionary<string, object> row, string column)
        {
            return row.FirstOrDefault(c => string.Equals(c.Key, column, StringComparison.OrdinalIgnoreCase)).Value;
        }

        private static string TextColumn(Dictionary<string, object> row, string column)
        {
            object value = Column(row, column);
            return value == null || value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static int? IntColumn(Dictionary<string, object> row, string column)
        {
            return int.TryParse(TextColumn(row, column), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : (int?)null;
        }
    }
}
