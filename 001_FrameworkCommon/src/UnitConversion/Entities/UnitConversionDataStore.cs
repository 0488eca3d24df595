/*
 * An Entity Framework ObjectContext that exposes the unit and unit-conversion tables as two object
 * sets and implements the store's read and write operations. Add and delete methods only stage
 * changes in the context; nothing reaches the database until Commit calls SaveChanges. GetAllUnits
 * and GetAllConversions return materialized lists, while GetConversionsByInputUnitId returns a
 * query that runs when it is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.Linq;
using Framework.Interfaces.UnitConversion;

namespace Framework.Common.UnitConversion.Entities
{
    public class UnitConversionDataStore : ObjectContext, IUnitConversionDataStore
    {
        private readonly ObjectSet<Unit> _units;
        private readonly ObjectSet<UnitConversionEntry> _unitConversionEntries;

        /// <summary>
        /// The "name=" form resolves a named connection string from the application configuration
        /// file.
        /// </summary>
        private const string ConnectionString = "name=UnitConversionsEntities";

        public UnitConversionDataStore()
            : base(ConnectionString,
                "UnitConversionEntities")
        {
            _units = CreateObjectSet<Unit>("Units");
            _unitConversionEntries = CreateObjectSet<UnitConversionEntry>("UnitConversionEntries");
        }

        #region IUnitConversionDataStoreRead Implementation
        public Unit GetUnitById(int unitId)
        {
            return _units.SingleOrDefault(u => u.UnitId == unitId);
        }

        public IEnumerable<Unit> GetAllUnits()
        {
            return _units.ToList();
        }

        public IEnumerable<UnitConversionEntry> GetConversionsByInputUnitId(int unitId)
        {
            // Returns the deferred query, so each enumeration queries the database and needs the
            // context to be undisposed.
            return _unitConversionEntries.Where(uc => uc.InputUnitId == unitId);
        }
        #endregion

        #region IUnitConversionDataStoreWrite Implementation
        public Unit AddUnit(Unit unit)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }

            // Zero means the id must be assigned: the next id is the current maximum plus one, so
            // existing ids 3 and 7 give 8. The nullable cast makes Max return null on an empty
            // table instead of throwing, so the first unit gets 1.
            if (unit.UnitId == 0)
                unit.UnitId = (_units.Max(p => (int?)p.UnitId) ?? 0) + 1;

            _units.AddObject(unit);
            return unit;
        }

        public void Commit()
        {
            // DetectChangesBeforeSave picks up edits to tracked entities, and
            // AcceptAllChangesAfterSave resets their tracking state once they are saved.
            SaveChanges(SaveOptions.AcceptAllChangesAfterSave | SaveOptions.DetectChangesBeforeSave);
        }

        public void DeleteUnit(int unitId)
        {
            var unit = _units.SingleOrDefault(p => p.UnitId == unitId);
            if (unit != null)
                _units.DeleteObject(unit);
        }

        public void DeleteUnit(string name)
        {
            // Matches names by exact CompareTo equality; SingleOrDefault throws if more than one
            // unit matches, and nothing is deleted when none does.
            var unit = _units.SingleOrDefault(p => p.Name.CompareTo(name) == 0);
            if (unit != null)
                _units.DeleteObject(unit);
        }

        public void DeleteUnitConversion(int fromUnitId, int toUnitId)
        {
            var unitConversion = _unitConversionEntries.SingleOrDefault(p => p.InputUnitId == fromUnitId && p.OutputUnitId == toUnitId);
            if (unitConversion != null)
                _unitConversionEntries.DeleteObject(unitConversion);
        }

        public IEnumerable<UnitConversionEntry> GetAllConversions()
        {
            return _unitConversionEntries.ToList();
        }

        public void AddUnitConversion(UnitConversionEntry conversionDefinition)
        {
            _unitConversionEntries.AddObject(conversionDefinition);
        }
        #endregion
    }
}
