/*
 * Manages units and the conversions between them, keyed by integer unit id. Units are created
 * against a base unit, optionally with an explicit id, and deleted by id or by name. Directed
 * conversions are defined, deleted, checked and applied. The overloads that take a collection or a
 * TransportDataObject return nothing, so their results must be written into the data passed in.
 */
namespace Framework.Interfaces.UnitConversion
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using Framework.Interfaces.CommonDataStructures;

    public interface IUnitConversion
    {
        int CreateUnit(int baseUnitId, string name, string description);

        int CreateUnit(int unitId, int baseUnitId, string name, string description);

        void DeleteUnit(int unitId);

        void DeleteUnit(string name);

        void CreateConversion(int fromUnitId, int toUnitId, ConversionDefinition conversionDefinition);

        void DeleteConversion(int fromUnitId, int toUnitId);

        bool CanConvert(int fromUnitId, int toUnitId);

        double Convert(double value, int fromUnitId, int toUnitId);

        object Convert(object value, int fromUnitId, int toUnitId);

        void Convert(Collection<TimeValuePair> values, int fromUnitId, int toUnitId);

        void Convert(TransportDataObject transportData, TopicConversion[] topicConversions);
        
        Unit GetUnit(int unitId);

        IEnumerable<Unit> GetAllUnits();

        IEnumerable<UnitConversionEntry> GetAllConversions();

        IEnumerable<Unit> GetUnitsCompatibleWithUnit(int unitId);
    }
}
