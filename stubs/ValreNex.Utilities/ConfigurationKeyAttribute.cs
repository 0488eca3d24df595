// Stand-in for the maker's ValreNex.Utilities library: documents an app.config key a program reads.
using System;

namespace ValreNex.Utilities
{
    public enum ConfigurationKeyType
    {
        String,
        Int32,
        Boolean
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ConfigurationKeyAttribute : Attribute
    {
        public ConfigurationKeyAttribute(string name, string description, ConfigurationKeyType type, object defaultValue)
            : this(name, description, type, null, defaultValue)
        {
        }

        public ConfigurationKeyAttribute(string name, string description, ConfigurationKeyType type, string unit, object defaultValue)
        {
            Name = name;
            Description = description;
            Type = type;
            Unit = unit;
            DefaultValue = defaultValue;
        }

        public string Name { get; }
        public string Description { get; }
        public ConfigurationKeyType Type { get; }
        public string Unit { get; }
        public object DefaultValue { get; }
    }
}
