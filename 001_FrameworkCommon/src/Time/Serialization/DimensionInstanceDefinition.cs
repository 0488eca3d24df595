using System.Xml.Serialization;

namespace Framework.Common.Time.Serialization
{
  /// <summary>
  /// Maps one Instance element. InstanceId is an int, so a non-numeric InstanceID attribute makes
  /// deserialization of the whole document fail.
  /// </summary>
  public class DimensionInstanceDefinition
  {
    #region Properties

    /// <summary>
    /// <para>Gets or sets the instance identifier.</para>
    /// </summary>
    /// <value>The instance identifier.</value>
    [XmlAttribute("InstanceID", Namespace = DimensionDefinition.DimensionXmlNamespace)]
    public int InstanceId { get; set; }

    /// <summary>
    /// <para>Gets or sets the name.</para>
    /// </summary>
    /// <value>The name.</value>
    [XmlAttribute("Name", Namespace = DimensionDefinition.DimensionXmlNamespace)]
    public string Name { get; set; }

    /// <summary>
    /// <para>Gets or sets the definition.</para>
    /// </summary>
    /// <value>The definition.</value>
    [XmlAttribute("Definition", Namespace = DimensionDefinition.DimensionXmlNamespace)]
    public string Definition { get; set; }

    #endregion
  }
}
