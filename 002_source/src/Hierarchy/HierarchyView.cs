namespace Framework.Interfaces.Hierarchy
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// Definition for how to traverse the information of a hierarchy template.
    /// </summary>
    [Serializable]
    public class HierarchyView
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public HierarchyView()
        {
            // Start empty so views read from XML or built in code can add relations and values
            // directly.
            Relations = new Collection<HierarchyViewRelation>();
            Values = new Collection<HierarchyViewValue>();
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="original">Instance of <see cref="HierarchyView"/>.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="original"/> is <see langword="null"/>.</exception>
        public HierarchyView(HierarchyView original)
        {
            if (original == null)
            {
                throw new ArgumentNullException("original");
            }

            // DisplayName also identifies the predefined virtual meter view.
            // RemoveVirtualMeterView drops any view whose name equals the fixed "Virtual Meter"
            // text.
            DisplayName = original.DisplayName;
            RootNodeTypeIdentifier = original.RootNodeTypeIdentifier;
            // Values and relations are deep-copied, so editing the copy leaves the original
            // untouched.
            Values = new Collection<HierarchyViewValue>(original.Values.Select(v => new HierarchyViewValue(v)).ToList());
            Relations = new Collection<HierarchyViewRelation>(original.Relations.Select(r => new HierarchyViewRelation(r)).ToList());
        }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        [XmlAttribute("displayName", Namespace = "uri:application-modules/power/model/template#")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the root node type URI.
        /// </summary>
        [XmlAttribute("rootNodeTypeUri", Namespace = "uri:application-modules/power/model/template#")]
        public string RootNodeTypeIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the values associated with the node type URI.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Required by serializer.")]
        [XmlElement("Value", Namespace = "uri:application-modules/power/model/template#")]
        public Collection<HierarchyViewValue> Values { get; set; }

        /// <summary>
        /// Gets or sets relations.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Required by serializer.")]
        [XmlElement("Relation", Namespace = "uri:application-modules/power/model/template#")]
        public Collection<HierarchyViewRelation> Relations { get; set; }

        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override string ToString()
        {
            // A null name is shown as a placeholder instead of an empty string.
            return string.Format("View:{0}", DisplayName ?? "<no name>");
        }
    }
}
