using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace Framework.Common.Time.Serialization
{
  /// <summary>
  /// Documents must use this root name and namespace; a root element in another namespace fails to
  /// deserialize.
  /// </summary>
  [XmlRoot("Dimension", Namespace = DimensionXmlNamespace, IsNullable = false)]
  [XmlInclude(typeof(DimensionInstanceDefinition))]
  public class DimensionDefinition
  {
    #region Fields

    /// <summary>
    /// Every attribute and element of both definition classes is qualified with this namespace, so
    /// changing it breaks reading documents already saved with the old value.
    /// </summary>
    public const string DimensionXmlNamespace = "uri:zallanex-electric/power/time/dimension#";

    #endregion

    #region Properties

    /// <summary>
    /// <para>Gets or sets the name of the dimension.</para>
    /// </summary>
    /// <value>The name.</value>
    [XmlAttribute("DimensionName", Namespace = DimensionXmlNamespace)]
    public string DimensionName { get; set; }

    /// <summary>
    /// <para>Gets or sets the identifier of the dimension.</para>
    /// </summary>
    /// <value>The identifier.</value>
    [XmlAttribute("DimensionId", Namespace = DimensionXmlNamespace)]
    public string DimensionId { get; set; }

    /// <summary>
    /// <para>Gets or sets the type of the dimension.</para>
    /// </summary>
    /// <value>The type of the dimension.</value>
    [XmlAttribute("DimensionType", Namespace = DimensionXmlNamespace)]
    public string DimensionType { get; set; }

    /// <summary>
    /// <para>Gets or sets the state of the dimension editor.</para>
    /// </summary>
    /// <value>The state of the dimension editor.</value>
    [XmlAttribute("DimensionEditorState", Namespace = DimensionXmlNamespace)]
    public string DimensionEditorState { get; set; }

    /// <summary>
    /// <para>Gets or sets the instance unit of the dimension.</para>
    /// </summary>
    /// <value>The instance unit.</value>
    [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Required for serialization.")]
    [XmlElement("Instance", Namespace = DimensionXmlNamespace)]
    public Collection<DimensionInstanceDefinition> Instances { get; set; } = new Collection<DimensionInstanceDefinition>();

    #endregion
  }
}
