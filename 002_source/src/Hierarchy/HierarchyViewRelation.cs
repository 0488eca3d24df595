namespace Framework.Interfaces.Hierarchy
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// A relation to follow that specified the relation and values on the target.
    /// </summary>
    [Serializable]
    public class HierarchyViewRelation
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public HierarchyViewRelation()
        {
            // Start empty so values can be added without null checks.
            Values = new Collection<HierarchyViewValue>();
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="original">Instance of <see cref="HierarchyViewRelation"/>.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="original"/> is <see langword="null"/>.</exception>
        public HierarchyViewRelation(HierarchyViewRelation original)
        {
            if (original == null)
            {
                throw new ArgumentNullException("original");
            }

            // Follow names the relation to traverse. UseReverse traverses it from the target side.
            Follow = original.Follow;
            UseReverse = original.UseReverse;
            // Values are deep-copied through HierarchyViewValue's copy constructor.
            Values = new Collection<HierarchyViewValue>(original.Values.Select(v => new HierarchyViewValue(v)).ToList());
        }

        /// <summary>
        /// Gets or sets the name of the relation to follow.
        /// </summary>
        [XmlAttribute("follow", Namespace = "uri:application-modules/power/model/template#")]
        public string Follow { get; set; }

        /// <summary>
        /// Gets or sets a boolean that indicates if the relation should be followed in reverse.
        /// </summary>
        [XmlAttribute("reverse", Namespace = "uri:application-modules/power/model/template#")]
        public bool UseReverse { get; set; }

        /// <summary>
        /// Gets or sets the values associated with the relation to follow.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Required by serializer.")]
        [XmlElement("Value", Namespace = "uri:application-modules/power/model/template#")]
        public Collection<HierarchyViewValue> Values { get; set; }
    }
}
