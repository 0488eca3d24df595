// Stand-in for the maker's web framework (Applications.Web): a configuration item as the browser client sends and receives it.
namespace Applications.Web.Models
{
    /// <summary>
    /// The client's form of a <see cref="Framework.Interfaces.Configuration.ConfigurationItem"/> of the configuration store:
    /// an item is found by its item type, identifier and key; the user id names its owner.
    /// </summary>
    public class ConfigItem
    {
        public string ItemType { get; set; }

        public string Identifier { get; set; }

        public string Key { get; set; }

        public string KeyDescription { get; set; }

        public string UserId { get; set; }

        public string Value { get; set; }
    }
}
