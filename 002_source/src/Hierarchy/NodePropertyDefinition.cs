namespace Framework.Interfaces.Hierarchy
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Contains definition of a node attribute.
    /// </summary>
    [Serializable]
    public class NodePropertyDefinition
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NodePropertyDefinition()
        {
            // String is the default data type when the XML omits dataType.
            DataType = NodePropertyType.String;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="original">Instance of <see cref="NodePropertyDefinition"/>.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="original"/> is <see langword="null"/>.</exception>
        public NodePropertyDefinition(NodePropertyDefinition original)
        {
            if (original == null)
            {
                throw new ArgumentNullException("original");
            }

            Identifier = original.Identifier;
            DisplayName = original.DisplayName;
            // DataType is expected to be one of the NodePropertyType constants.
            DataType = original.DataType;
            // IsSystemDefined is XmlIgnore, so it is lost on an XML round trip. Only the copy
            // constructor and code-built definitions carry it.
            IsSystemDefined = original.IsSystemDefined;
        }

        /// <summary>
        /// Gets or sets the display name for this attribute.
        /// </summary>
        [XmlAttribute("displayName", Namespace = "uri:application-modules/power/model/template#")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the data type of this attribute.
        /// </summary>
        [XmlAttribute("dataType", Namespace = "uri:application-modules/power/model/template#")]
        public string DataType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if this attribute is system defined.
        /// </summary>
        [XmlIgnore()]
        public bool IsSystemDefined { get; set; }

        /// <summary>
        /// Gets or sets the URI of this node attribute.
        /// </summary>
        [XmlAttribute("uri", Namespace = "uri:application-modules/power/model/template#")]
        public string Identifier { get; set; }

        /// <summary>
        /// Get a string value of this instance.
        /// </summary>
        /// <returns>A string value describing this instance.</returns>
        public override string ToString()
        {
            // Identifier is the key shown. A null one gets a placeholder.
            return string.Format("Attribute:{0}", Identifier ?? "<no identifier>");
        }
    }
}
