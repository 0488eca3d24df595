/*
 * Returns IANA time zone name triples keyed by string for a language code.
 */
namespace Framework.Interfaces.Time
{
    using System.Collections.Generic;

    public interface IIanaTimeZones
    {
        IDictionary<string, TimeZoneNameTriple> GetIanaTimeZoneNames(string languageCode);
    }
}
