using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Framework.Interfaces.Configuration
{
    /// <summary>
    /// Describes a set of target data that encompasses both logical/virtual and physical
    /// data with historical and/or real-time data availability that is transformed over
    /// space, time, and/or measurement type.
    /// </summary>
    [DataContract(Namespace = "http://timeseries-vendor.example/power/services/2012/01/Configuration", Name = "ConfigurationItem")]
    public class ConfigurationItem
    {
        [DataMember(Name = "Identifier", Order = 0)]
        public string Identifier { get; set; }

        [DataMember(Name = "ItemType", Order = 0)]
        public string ItemType { get; set; }

        [DataMember(Name = "Key", Order = 0)]
        public string Key { get; set; }

        [DataMember(Name = "KeyDescription", Order = 0)]
        public string KeyDescription { get; set; }

        [DataMember(Name = "UserId", Order = 0)]
        public string UserId { get; set; }

        [DataMember(Name = "Value", Order = 0)]
        public string Value { get; set; }

        /// <summary>
        /// Leaves every field null, so IsValid returns false until Identifier, ItemType and Key are
        /// set.
        /// </summary>
        public ConfigurationItem()
        {
        }

        public ConfigurationItem(string identifier, string itemType, string key, string keyDescription, string userId, string value)
        {
            Identifier = identifier;
            ItemType = itemType;
            Key = key;
            KeyDescription = keyDescription;
            UserId = userId;
            Value = value;
        }

        /// <summary>
        /// Determines if the configuration item has the fields needed to store a setting.
        /// </summary>
        public bool IsValid()
        {
            // Non-short-circuit & evaluates all three checks every time. Identifier and ItemType
            // may be empty but not null, while Key must be non-empty. UserId and Value are not
            // checked, so a null Value still counts as valid.
            return
                ItemType != null &
                Identifier != null &
                !string.IsNullOrEmpty(Key);
        }
    }
}
