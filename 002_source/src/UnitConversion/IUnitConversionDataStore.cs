namespace Framework.Interfaces.UnitConversion
{
    /// <summary>
    /// A unit conversion store that is read and written.
    /// </summary>
    public interface IUnitConversionDataStore : IUnitConversionDataStoreRead, IUnitConversionDataStoreWrite
    {
    }
}
