/*
 * Reads one unit by id or all units, and reads either all conversion entries or only those whose
 * input is a given unit.
 */
namespace Framework.Interfaces.UnitConversion
{
    using System.Collections.Generic;

    public interface IUnitConversionDataStoreRead
    {
        Unit GetUnitById(int unitId);

        IEnumerable<Unit> GetAllUnits();

        IEnumerable<UnitConversionEntry> GetConversionsByInputUnitId(int unitId);

        IEnumerable<UnitConversionEntry> GetAllConversions();
    }
}
