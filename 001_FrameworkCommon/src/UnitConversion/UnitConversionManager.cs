/*
 * Applies unit and conversion changes to a data store and keeps the inherited
 * UnitConversionLibrary in step with it. Each change method writes through the store, commits, and
 * then refreshes the library from that same store, so conversions done through the base class see
 * the new data once the call returns. The store is passed to the base constructor and also kept
 * here for writes.
 */
using Framework.Interfaces.UnitConversion;

namespace Framework.Common.UnitConversion
{
    public class UnitConversionManager : UnitConversionLibrary, IUnitConversion
    {
        private readonly IUnitConversionDataStore _unitConversionDataStoreInstance;

        public UnitConversionManager(IUnitConversionDataStore unitConversionDataStore) : base(unitConversionDataStore)
        {
            _unitConversionDataStoreInstance = unitConversionDataStore;
        }

        public int CreateUnit(int baseUnitId, string name, string description)
        {
            // Passing 0 lets the data store assign the id; the overload called here already
            // commits and refreshes the library.
            int newUnitId = CreateUnit(0 /*automatically generate new UnitId*/, baseUnitId, name, description);
            UpdateConversionLibrary();
            return newUnitId;
        }

        public int CreateUnit(int unitId, int baseUnitId, string name, string description)
        {
            var unit = _unitConversionDataStoreInstance.AddUnit(new Unit()
            {
                UnitId = unitId,
                BaseUnitId = baseUnitId,
                Name = name,
                Description = description
            });
            _unitConversionDataStoreInstance.Commit();
            UpdateConversionLibrary();
            // The store's returned unit holds the generated id when 0 was passed, for example 8 if
            // the highest existing id was 7.
            return unit.UnitId;
        }

        public void DeleteUnit(int unitId)
        {
            _unitConversionDataStoreInstance.DeleteUnit(unitId);
            // Store deletes only stage the removal and Commit persists it; an id that is not found
            // still commits and refreshes.
            _unitConversionDataStoreInstance.Commit();
            UpdateConversionLibrary();
        }

        public void DeleteUnit(string name)
        {
            _unitConversionDataStoreInstance.DeleteUnit(name);
            _unitConversionDataStoreInstance.Commit();
            UpdateConversionLibrary();
        }

        public void CreateConversion(int fromUnitId, int toUnitId, ConversionDefinition conversionDefinition)
        {
            // A null definition is ignored: nothing is staged, committed or refreshed.
            if (conversionDefinition == null)
                return;
            // Maps Scale to the stored Multiplier and IsCustomConversion to
            // IsCustomConversionAlgorithm; the other fields carry over by name.
            _unitConversionDataStoreInstance.AddUnitConversion(new UnitConversionEntry()
            {
                InputUnitId = fromUnitId,
                OutputUnitId = toUnitId,
                ConversionAlgorithm = conversionDefinition.ConversionAlgorithm,
                IsCustomConversionAlgorithm = conversionDefinition.IsCustomConversion,
                Multiplier = conversionDefinition.Scale,
                Offset = conversionDefinition.Offset
            });
            _unitConversionDataStoreInstance.Commit();
            UpdateConversionLibrary();
        }

        public void DeleteConversion(int fromUnitId, int toUnitId)
        {
            _unitConversionDataStoreInstance.DeleteUnitConversion(fromUnitId, toUnitId);
            _unitConversionDataStoreInstance.Commit();
            UpdateConversionLibrary();
        }

        private void UpdateConversionLibrary()
        {
            // Refreshes the base library by passing it the same store that was given to the
            // constructor.
            UpdateUnitConversionDataStoreReadInstance(_unitConversionDataStoreInstance);
        }
    }
}
