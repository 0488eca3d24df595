/*
 * Plain holder of three time zone name strings: generic, standard and daylight.
 */
namespace Framework.Interfaces.Time
{
    public class TimeZoneNameTriple
    {
        public string GenericName { get; set; }

        public string StandardName { get; set; }

        public string DaylightName { get; set; }
    }
}
