/*
 * Answers unit and conversion lookups from two sets passed in at construction. The sets are stored
 * as given, with no copy and no null check, so later changes by the caller show through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;


namespace Framework.Interfaces.UnitConversion
{
    [Serializable]
    [DataContract(Namespace = "http://services.example/power/services/2012/01/UnitConversion")]
    public class UnitConversionReadOnlyDataStore : IUnitConversionDataStoreRead
    {
        [DataMember(Name = "_units", Order = 0)]
        private readonly HashSet<Unit> _units;

        [DataMember(Name = "_unitConversionEntries", Order = 0)]
        private readonly HashSet<UnitConversionEntry> _unitConversionEntries;

        public UnitConversionReadOnlyDataStore(HashSet<Unit> units, HashSet<UnitConversionEntry> unitConversionEntries)
        {
            _units = units;
            _unitConversionEntries = unitConversionEntries;
        }


        /// <summary>
        /// Returns null when no unit has the id. Throws InvalidOperationException when two do,
        /// which reference-equality sets allow.
        /// </summary>
        public Unit GetUnitById(int unitId) => _units.SingleOrDefault(u => u.UnitId == unitId);


        public IEnumerable<Unit> GetAllUnits() => _units.ToList();


        /// <summary>
        /// Lazy: the filter runs when the result is enumerated, against the set as it is at that
        /// time. GetAllUnits and GetAllConversions instead return list snapshots.
        /// </summary>
        public IEnumerable<UnitConversionEntry> GetConversionsByInputUnitId(int unitId) => _unitConversionEntries.Where(uc => uc.InputUnitId == unitId);


        public IEnumerable<UnitConversionEntry> GetAllConversions() => _unitConversionEntries.ToList();
    }
}
