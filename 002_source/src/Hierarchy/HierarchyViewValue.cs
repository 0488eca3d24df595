namespace Framework.Interfaces.Hierarchy
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Value in a view.
    /// </summary>
    [Serializable]
    public class HierarchyViewValue
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public HierarchyViewValue()
        {
            // Values are editable unless the XML says otherwise. The editable attribute is only
            // applied when present.
            IsEditable = true;
            // Empty strings instead of null, so callers can use Label and ValueIdentity without
            // null checks.
            Label = string.Empty;
            ValueIdentity = string.Empty;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="original">Instance of <see cref="HierarchyViewValue"/>.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="original"/> is <see langword="null"/>.</exception>
        public HierarchyViewValue(HierarchyViewValue original)
        {
            if (original == null)
            {
                throw new ArgumentNullException("original");
            }

            // All members are strings or bool, so a member-wise copy is a full copy.
            ValueIdentity = original.ValueIdentity;
            Label = original.Label;
            IsEditable = original.IsEditable;
        }

        /// <summary>
        /// Gets or sets the URI for this value.
        /// </summary>
        [XmlAttribute("uri", Namespace = "uri:application-modules/power/model/template#")]
        public string ValueIdentity { get; set; }

        /// <summary>
        /// Gets or sets the displayed label for this value.
        /// </summary>
        [XmlAttribute("label", Namespace = "uri:application-modules/power/model/template#")]
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets a boolean that indicates if this value is editable.
        /// </summary>
        [XmlAttribute("editable", Namespace = "uri:application-modules/power/model/template#")]
        public bool IsEditable { get; set; }
    }
}
