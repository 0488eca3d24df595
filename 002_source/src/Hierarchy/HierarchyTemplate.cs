namespace Framework.Interfaces.Hierarchy
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// Defines a structure for the <see cref="Node"/> table.
    /// </summary>
    [Serializable]
    [XmlRoot("Template", Namespace = TemplateNamespace, IsNullable = false)]
    [XmlInclude(typeof(NodeTypeDefinition))]
    [XmlInclude(typeof(NodePropertyDefinition))]
    [XmlInclude(typeof(NodeReferenceDefinition))]
    [XmlInclude(typeof(HierarchyView))]
    [XmlInclude(typeof(HierarchyViewRelation))]
    public class HierarchyTemplate
    {
        /// <summary>
        /// Namespace URI for the hierarchy template.
        /// </summary>
        public const string TemplateNamespace = "uri:application-modules/power/model/template#";

        /// <summary>
        /// Gets the current version of the hierarchy template.
        /// </summary>
        public const string CurrentVersion = "1.0";

        /// <summary>
        /// Default constructor.
        /// </summary>
        public HierarchyTemplate()
        {
            // Start with empty collections so callers and XmlSerializer can add items without null
            // checks.
            NodeTypes = new Collection<NodeTypeDefinition>();
            Views = new Collection<HierarchyView>();
            // A document without a version attribute keeps this default, because XmlSerializer
            // only overwrites the attributes it finds.
            Version = CurrentVersion;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="original">Instance of <see cref="HierarchyTemplate"/>.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="original"/> is <see langword="null"/>.</exception>
        public HierarchyTemplate(HierarchyTemplate original)
        {
            if (original == null)
            {
                throw new ArgumentNullException("original");
            }

            // Deep copy: Serialize strips predefined types from the copy, so the caller's template
            // must not share these collections. NodeTypes and Views must not be null here.
            Version = original.Version;
            // Each node type is copied through its own copy constructor, so its attributes and
            // references are copied too.
            NodeTypes = new Collection<NodeTypeDefinition>(original.NodeTypes.Select(t => new NodeTypeDefinition(t)).ToList());
            // Views are copied down to their relations and values.
            Views = new Collection<HierarchyView>(original.Views.Select(v => new HierarchyView(v)).ToList());
        }

        /// <summary>
        /// Gets or sets the version of this hierarchy template, for upgrade purposes.
        /// </summary>
        [XmlAttribute("version", Namespace = TemplateNamespace)]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets a collection of the types that are defined within the view.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Setter required by serialzer.")]
        [XmlArray("Types", Namespace = TemplateNamespace)]
        [XmlArrayItem("Type", Namespace = TemplateNamespace)]
        public Collection<NodeTypeDefinition> NodeTypes { get; set; }

        /// <summary>
        /// Gets or sets a collection of views listed within the hierarchy template.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Setter required by serialzer.")]
        [XmlArray("Views", Namespace = TemplateNamespace)]
        [XmlArrayItem("View", Namespace = TemplateNamespace)]
        public Collection<HierarchyView> Views { get; set; }
    }
}
