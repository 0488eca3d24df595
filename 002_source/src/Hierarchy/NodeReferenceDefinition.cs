namespace Framework.Interfaces.Hierarchy
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Defines reference of a node type.
    /// </summary>
    [Serializable]
    public class NodeReferenceDefinition
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NodeReferenceDefinition()
        {
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="original">Instance of <see cref="NodeReferenceDefinition"/>.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="original"/> is <see langword="null"/>.</exception>
        public NodeReferenceDefinition(NodeReferenceDefinition original)
        {
            if (original == null)
            {
                throw new ArgumentNullException("original");
            }

            // All members are strings or bool, so a member-wise copy is a full copy.
            Identifier = original.Identifier;
            DisplayName = original.DisplayName;
            IsReverse = original.IsReverse;
            // The target holds a node type URI. It is not a reference to a NodeTypeDefinition
            // instance.
            TargetNodeTypeIdentifier = original.TargetNodeTypeIdentifier;
        }

        /// <summary>
        /// Gets or sets the display name of this reference.
        /// </summary>
        [XmlAttribute("displayName", Namespace = "uri:application-modules/power/model/template#")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets a boolean that indiciate if the reference is reversed.
        /// </summary>
        [XmlAttribute("isReverse", Namespace = "uri:application-modules/power/model/template#")]
        public bool IsReverse { get; set; }

        /// <summary>
        /// Gets or sets the URI of the target node type.
        /// </summary>
        [XmlAttribute("target", Namespace = "uri:application-modules/power/model/template#")]
        public string TargetNodeTypeIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the URI of the node reference.
        /// </summary>
        [XmlAttribute("uri", Namespace = "uri:application-modules/power/model/template#")]
        public string Identifier { get; set; }

        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        /// <returns>A string representation of this instance.</returns>
        public override string ToString()
        {
            // A null identifier gets a placeholder.
            return string.Format("Reference:{0}", Identifier ?? "<no identifier>");
        }
    }
}
