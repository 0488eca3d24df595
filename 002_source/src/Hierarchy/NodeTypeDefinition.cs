namespace Framework.Interfaces.Hierarchy
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// Defines a node in a hierarchy template.
    /// </summary>
    [Serializable]
    public class NodeTypeDefinition
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NodeTypeDefinition()
        {
            // Start empty so Attributes and References can be filled by XmlSerializer or by
            // collection initializers, as the predefined types do.
            Attributes = new Collection<NodePropertyDefinition>();
            References = new Collection<NodeReferenceDefinition>();
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="original">Instance of <see cref="NodeTypeDefinition"/>.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="original"/> is <see langword="null"/>.</exception>
        public NodeTypeDefinition(NodeTypeDefinition original)
        {
            if (original == null)
            {
                throw new ArgumentNullException("original");
            }

            Identifier = original.Identifier;
            DisplayName = original.DisplayName;
            // IsSystemDefined is XmlIgnore. Only copies and code-built definitions keep it.
            // Deserialized types always start false.
            IsSystemDefined = original.IsSystemDefined;
            // Attributes and references are deep-copied, so the copy can be edited freely.
            Attributes = new Collection<NodePropertyDefinition>(original.Attributes.Select(a => new NodePropertyDefinition(a)).ToList());
            References = new Collection<NodeReferenceDefinition>(original.References.Select(r => new NodeReferenceDefinition(r)).ToList());
        }

        /// <summary>
        /// Gets or sets the display name of this instance.
        /// </summary>
        [XmlAttribute("displayName", Namespace = "uri:application-modules/power/model/template#")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the URI for this node type definition.
        /// </summary>
        [XmlAttribute("uri", Namespace = "uri:application-modules/power/model/template#")]
        public string Identifier { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if this node type is system defined.
        /// </summary>
        [XmlIgnore()]
        public bool IsSystemDefined { get; set; }

        /// <summary>
        /// Gets or sets the node attributes for this instance.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Setter required by serialzer.")]
        [XmlElement("Attribute", Namespace = "uri:application-modules/power/model/template#")]
        public Collection<NodePropertyDefinition> Attributes { get; set; }

        /// <summary>
        /// Gets or sets the node references that reference other nodes.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Setter required by serialzer.")]
        [XmlElement("Reference", Namespace = "uri:application-modules/power/model/template#")]
        public Collection<NodeReferenceDefinition> References { get; set; }

        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override string ToString()
        {
            // A null identifier gets a placeholder instead of an empty text.
            return string.Format("NodeType:{0}", Identifier ?? "<no identifier>");
        }
    }
}
