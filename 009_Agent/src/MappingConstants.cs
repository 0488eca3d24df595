/*
 * Holds the string keys used for site tags and their properties: two tag-kind values, keys that
 * describe a source device, and keys that describe a measurement.
 */
namespace DraveDex.Cloud.Agent.Pme
{
    public static class PmeSiteProperties
    {
        /// <summary>
        /// The two tag-kind values.
        /// </summary>
        public const string TagSource = "source";
        public const string TagMeasurement = "measurement";

        /// <summary>
        /// Keys for source properties, covering its names, identifiers, type variants, category,
        /// firmware, serial number, time zone, address, protocol and state flags.
        /// </summary>
        public const string SourceSystemName = "name";
        public const string SourceDisplayName = "display-name";
        public const string SourceId = "device-id";
        public const string SourceTypeId = "device-type-id";
        public const string SourceType = "device-type";
        public const string SourceTypeDetailed = "device-type-detailed";
        public const string SourceTypeShort = "device-type-short";
        public const string SourceCategory = "device-category";
        public const string SourceFirmware = "firmware";
        public const string SourceSerialNumber = "serial-number";
        public const string SourceTimeZone = "timezone";
        public const string SourceAddress = "address";
        public const string SourceSlaveId = "slave-id";
        public const string SourceProtocol = "protocol";
        public const string LogicalDeviceType = "logical-device-type";
        public const string SourceFramework = "framework";
        public const string SourceDescription = "description";
        public const string SourceVoltsMode = "volts-mode";
        public const string SourceActive = "active";
        public const string SourceEnabled = "enabled";
        public const string HasDevice = "has-device";

        /// <summary>
        /// Keys for measurement properties. MeasureUnitBase's value is camelCase while every other
        /// value here is lowercase and hyphenated, so lookups should use these constants rather
        /// than an assumed naming pattern.
        /// </summary>
        public const string MeasureIsCumulative = "is-cumulative";
        public const string MeasureUnitPrefix = "unit-prefix";
        public const string MeasureUnitBase = "unitBase";
    }
}
