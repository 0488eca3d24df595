/*
 * Adds and deletes units and conversions. AddUnit returns a Unit, and Commit is a separate call
 * from each change.
 */
namespace Framework.Interfaces.UnitConversion
{
    public interface IUnitConversionDataStoreWrite
    {
        Unit AddUnit(Unit unit);

        void Commit();

        void DeleteUnit(int unitId);

        void DeleteUnit(string name);

        void AddUnitConversion(UnitConversionEntry conversionDefinition);

        void DeleteUnitConversion(int fromUnitId, int toUnitId);
    }
}
