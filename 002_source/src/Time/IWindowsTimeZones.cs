/*
 * Returns a name triple for a Windows time zone id and a language code.
 */
namespace Framework.Interfaces.Time
{
    public interface IWindowsTimeZones
    {
        TimeZoneNameTriple GetNames(string windowsTimeZoneId, string languageCode);
    }
}
