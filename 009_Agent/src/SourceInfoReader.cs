/*
 * Builds one SourceInfo per network source by running a single SQL query that joins the
 * ION_Network source, time zone, category, device, device type, volts mode and logical device
 * tables with ION_Data sources. Each row passes through GetSourceInfoFromReader and then
 * SetIanaTimeZone, and GetSourceInfo yields the results one at a time. Because GetSourceInfo is an
 * iterator, nothing touches the database until enumeration begins. The connection and reader stay
 * open until the caller finishes the loop or disposes the enumerator. SourceInfo's JsonProperty
 * names shape the JSON it serializes to, and members marked JsonIgnore are left out of it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;
using ValreNex.Configuration.IONEnterprise;
using TimeZoneConverter;

namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    /// class for source device info dto
    /// </summary>
    [Serializable]
    public class SourceInfo
    {
        /// <summary>
        /// JsonIgnore keeps this flag out of the serialized JSON, and the reader code here never
        /// sets it.
        /// </summary>
        [JsonIgnore]
        public bool Extract { get; set; }

        [JsonIgnore]
        public bool Exclude { get; set; }

        /// <summary>
        /// The query maps a missing ION_Data source row to 0, so several sources can share the id
        /// 0.
        /// </summary>
        [JsonProperty("device-id")]
        public int SourceId { get; set; }

        /// <summary>
        /// Source Name field definition
        /// REQUIRED:41 characters max, not unique
        /// </summary>
        [JsonProperty("name")]
        public string SourceName { get; set; }

        /// <summary>
        /// Source Name field definition
        /// OPTIONAL:41 characters max, not unique
        /// </summary>
        [JsonProperty("display-name")]
        public string DisplayName { get; set; }

        [JsonIgnore]
        public string DeviceTypeId { get; set; }

        /// <summary>
        /// GetSourceInfoFromReader fills this with the display name, or the detailed-name fallback,
        /// but JsonIgnore keeps it out of the JSON.
        /// </summary>
        [JsonIgnore]
        public string DeviceTypeName { get; set; }
        
        [JsonProperty("device-type-detailed")]
        public string DeviceTypeDetailedName { get; set; }

        [JsonProperty("device-type-short")]
        public string DeviceTypeShortName { get; set; }

        /// <summary>
        /// Holds the raw column, which the query fills from the device type display name, then the
        /// detailed type, then the literal 'unknown'.
        /// </summary>
        [JsonProperty("device-type")]
        public string DeviceTypeDisplayName { get; set; }

        [JsonProperty("device-category")]
        public string SourceCategory { get; set; }
        
        /// <summary>
        /// The query returns the text after the last backslash of the registry key, for example
        /// "X\Y\Eastern Standard Time" gives "Eastern Standard Time", or 'UTC' when there is no
        /// backslash. SetIanaTimeZone later replaces it with an IANA name.
        /// </summary>
        [JsonProperty("timezone")]
        public string DeviceTimeZone { get; set; }
        
        /// <summary>
        /// The query joins gate and port addresses with a backslash, so the result is null when
        /// either part is null.
        /// </summary>
        [JsonProperty("address")]
        public string DeviceIp { get; set; }

        [JsonProperty("slave-id")]
        public string DeviceSlaveId { get; set; }

        [JsonProperty("protocol")]
        public string Protocol { get; set; }

        [JsonProperty("logical-device-type")]
        public string LogicalDeviceType { get; set; }

        /// <summary>
        /// SerialNumber, REQUIRED:150 character max, unique
        /// </summary>
        [JsonProperty("serial-number")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// FrameWork field definition
        /// OPTIONAL:15 characters max, unique
        /// </summary>
        [JsonProperty("framework")]
        public string FrameworkIdentifier { get; set; }

        /// <summary>
        /// Firmware field definition
        /// OPTIONAL:max 15 characters, no dates allowed.
        /// </summary>
        [JsonProperty("firmware")]
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Description field definition
        /// OPTIONAL:This is an optional field
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("volts-mode")]
        public string VoltsMode { get; set; }

        [JsonProperty("active")]
        public bool Active { get; set; }

        /// <summary>
        /// When the column is DBNull, GetSourceInfoFromReader copies Active into this flag instead.
        /// </summary>
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// The query sets this true only when a Device row matched the source by name.
        /// </summary>
        [JsonProperty("has-device")]
        public bool HasDevice { get; set; }
    }

    /// <summary>
    /// provides methods to get information from ion network about the ion database 
    /// </summary>
    public static class SourceInfoReader
    {
        /// <summary>
        /// query string to retrieve source info
        /// </summary>
        private const string SOURCE_INFO_QUERY = @"SELECT 
	  ISNULL(data_source.ID, 0) AS DataSourceID
    , net_source.Name AS Name
    , net_source.DisplayName AS DisplayName
    , category.Name AS SourceCategory
    , net_source.Active AS Active
    , ISNULL(dev_info.DeviceType, 'unknown')  AS DeviceTypeDetailedName
    , COALESCE(dev_type.DisplayName, dev_info.DeviceType, 'unknown') AS DeviceTypeDisplayName
    , COALESCE(dev_type.Type, dev_info.DeviceType, 'unknown') AS DeviceTypeShortName
    , ISNULL(device.Enabled, 0) AS Enabled
    , CASE WHEN CHARINDEX('\', tz.RegistryKey) > 0 
		THEN RIGHT(tz.RegistryKey, CHARINDEX('\', REVERSE(tz.RegistryKey)) - 1) 
		ELSE 'UTC' END AS DeviceTimeZone
    , base.Gate_Address + '\' + base.Port_Address AS DeviceIP
    , device.Address AS DeviceSlaveID
    , base.Protocol_Name AS Protocol
    , LDEV.LogicalDeviceType AS LogicalDeviceType
    , dev_info.SerialNumber AS SerialNumber
    , dev_info.Framework AS FrameworkIdentifier
    , dev_info.Revision AS FirmwareVersion
    , device.Description AS Description
    , vmode.Name AS VoltsMode
    , CASE WHEN device.ID IS NULL THEN CAST(0 AS BIT) ELSE CAST (1 AS BIT) END AS HasDevice
FROM 
	ION_Network.dbo.SRC_Source AS net_source
	JOIN ION_Network.dbo.SRC_TimeZone AS tz ON net_source.TimeZoneID = tz.TimezoneID 
    JOIN ION_Network.dbo.SRC_SourceCategory AS category ON net_source.SourceCategoryID = category.SourceCategoryID
	LEFT OUTER JOIN ION_Network.dbo.Device AS device ON device.Name = net_source.Name
    LEFT OUTER JOIN ION_Network.dbo.DeviceType AS dev_type ON device.DeviceTypeID = dev_type.ID
	LEFT OUTER JOIN ION_Network.dbo.IRM_DeviceInfo AS dev_info ON dev_info.Name = net_source.Name
    LEFT OUTER JOIN ION_Network.dbo.IRM_VoltsMode AS vmode ON dev_info.VoltsModeID = vmode.ID 
	LEFT OUTER JOIN ION_Network.dbo.vPMCDeviceBase AS base ON base.Device_ID = device.ID
	LEFT OUTER JOIN ION_Network.dbo.vLogicalDevice LDEV ON LDEV.Name = net_source.Name
	LEFT OUTER JOIN ION_Data.dbo.Source AS data_source ON data_source.Name = net_source.Name";

        /// <summary>
        /// Gets the source info.
        /// </summary>
        /// <returns>the source info</returns>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public static IEnumerable<SourceInfo> GetSourceInfo()
        {
            // The builder holds only the constant, so sql is exactly SOURCE_INFO_QUERY.
            var query = new StringBuilder();
            query.Append(SOURCE_INFO_QUERY);

            var sql = query.ToString();

            var provider = new ConnectionStringProvider();

            // The connection string comes from the "ION_Data" entry, but the query names both
            // databases in full, so it reads across them.
            using (SqlConnection connection = provider.GetConnection("ION_Data"))
            {
                using (SqlCommand command = PmeDatabase.GetCommand(sql, connection))
                {
                    command.CommandType = CommandType.Text;
                    // A timeout of 0 lets the query run with no time limit.
                    command.CommandTimeout = 0;

                    // Inside an iterator this runs on the first MoveNext, not when GetSourceInfo
                    // is called.
                    connection.Open();
                    using (SqlDataReader sourceInfoReader = command.ExecuteReader())
                    {
                        while (sourceInfoReader.Read())
                        {
                            SourceInfo sourceInfo = GetSourceInfoFromReader(sourceInfoReader);
                            // Conversion runs per row, before the item reaches the caller.
                            SetIanaTimeZone(sourceInfo); // update the timezone from Windows to IANA

                            // Yielding inside the using blocks keeps the reader and connection
                            // open between items, so an early break must still dispose the
                            // enumerator to close them.
                            yield return sourceInfo;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Sets the Iana time zone.
        /// </summary>
        /// <param name="sourceInfo">The source info.</param>
        private static void SetIanaTimeZone(SourceInfo sourceInfo)
        {
            // A null record or a blank zone is left as it is rather than converted.
            if (string.IsNullOrWhiteSpace(sourceInfo?.DeviceTimeZone)) return;

            // TZConvert maps a Windows zone id to its IANA equivalent, for example "Eastern
            // Standard Time" to "America/New_York".
            var iana = TZConvert.WindowsToIana(sourceInfo.DeviceTimeZone);
            sourceInfo.DeviceTimeZone = iana;
        }

        /// <summary>
        /// Gets the source information.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>source infos</returns>
        private static SourceInfo GetSourceInfoFromReader(IDataRecord reader)
        {
            // Get the device type name, falling back to the Detailed type if that's all we have, except for some exceptions.
            string deviceTypeName = reader["DeviceTypeDisplayName"].ToString();
            string deviceTypeDetailedName = reader["DeviceTypeDetailedName"].ToString();
            // The fallback applies only when the display name is blank and the detailed name is
            // usable. The Contains checks are case-sensitive, so "Error" would not be caught.
            if (string.IsNullOrWhiteSpace(deviceTypeName) &&
                !string.IsNullOrWhiteSpace(deviceTypeDetailedName) &&
                !deviceTypeDetailedName.Contains("Exception") && // Do not use <Meter Exception #> for the type name, use unknown for now.
                !deviceTypeDetailedName.Contains("error")) // If it's not a good name, don't use it.
            {
                // Example: display "" with detailed "ION7650" gives "ION7650", while detailed
                // "Meter Exception 3" leaves the name blank.
                deviceTypeName = deviceTypeDetailedName;
            }

            // The direct (bool) casts on Active, Enabled and HasDevice throw InvalidCastException
            // if the column holds DBNull. Enabled avoids this by falling back to Active when it is
            // DBNull.
            var sourceInfo = new SourceInfo
            {
                SourceId = Convert.ToInt32(reader["DataSourceID"]),
                SourceName = reader["Name"].ToString(),
                DisplayName = reader["DisplayName"].ToString(),
                DeviceTypeName = deviceTypeName,
                Active = (bool)reader["Active"],
                Enabled = (reader["Enabled"] == DBNull.Value ? (bool)reader["Active"] : (bool)reader["Enabled"]),
                DeviceIp = reader.GetStringSafe("DeviceIP"),
                DeviceSlaveId = reader.GetStringSafe("DeviceSlaveID"),
                DeviceTimeZone = reader.GetStringSafe("DeviceTimeZone"),
                SerialNumber = reader.GetStringSafe("SerialNumber"),
                Description = reader.GetStringSafe("Description"),
                DeviceTypeDetailedName = reader.GetStringSafe("DeviceTypeDetailedName"),
                DeviceTypeDisplayName = reader.GetStringSafe("DeviceTypeDisplayName"),
                DeviceTypeShortName = reader.GetStringSafe("DeviceTypeShortName"),
                FirmwareVersion = reader.GetStringSafe("FirmwareVersion"),
                FrameworkIdentifier = reader.GetStringSafe("FrameworkIdentifier"),
                VoltsMode = reader.GetStringSafe("VoltsMode"),
                SourceCategory = reader.GetStringSafe("SourceCategory"),
                Protocol = reader.GetStringSafe("Protocol"),
                LogicalDeviceType = reader.GetStringSafe("LogicalDeviceType"),
                HasDevice = (bool)reader["HasDevice"]
            };

            return sourceInfo;
        }

        /// <summary>
        /// Gets the string safely.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="name">The name.</param>
        /// <returns>a string</returns>
        /// <exception cref="System.InvalidOperationException"></exception>
        private static string GetStringSafe(this IDataRecord record, string name)
        {
            // Looks up the column position by name, so the SQL aliases must match these names.
            var ordinal = record.GetOrdinal(name);
            // A negative ordinal is reported with the missing column name.
            if (ordinal < 0) throw new InvalidOperationException(string.Format("Database record does not contain a '{0}' column.", name));
            // DBNull becomes null. Any other value is read with GetString, which needs the column
            // to be a string type.
            return record.IsDBNull(ordinal) ? null : record.GetString(ordinal);
        }
    }
}
