/*
 * Lists the problems a hierarchy template check can report, grouped by the part of the template
 * they concern: template version, node types, references, attributes, views, and predefined node
 * types.
 */
namespace Framework.Interfaces.Hierarchy
{
    public enum TemplateValidationError
    {
        /// <summary>
        /// Zero means no error, so a default-initialized value reads as a valid template.
        /// </summary>
        None = 0,
        TemplateVersionMismatch = 1,
        NoNodeTypeDefined = 2,
        NodeTypeEmptyIdentifier = 3,
        NodeTypeDuplicateIdentifier = 4,
        NodeTypeDuplicateRelation = 5,
        NodeTypeEmptyDisplayName = 6,
        NodeTypeDuplicateName = 7,
        NoReferenceDefined = 8,
        ReferenceInvalidTarget = 9,
        ReferenceReverseMissingForward = 10,
        ReferenceInvalidMinOccurs = 11,
        ReferenceInvalidMaxOccurs = 12,
        AttributeEmptyIdentifier = 13,
        AttributeDuplicateIdentifier = 14,
        AttributeEmptyDisplayName = 15,
        AttributeDuplicateDisplayName = 16,
        AttributeInvalidType = 17,
        NoViewDefined = 18,
        ViewEmptyDisplayName = 19,
        ViewDuplicateDisplayName = 20,
        ViewInvalidRootNodeIdentifier = 21,
        ViewInvalidRelationIdentifier = 22,
        ViewInvalidValueIdentifier = 23,
        ViewEmptyValueLabel = 24,
        /// <summary>
        /// Every member has an explicit number from 0 to 25 with no gaps, so each code keeps its
        /// number if members are reordered.
        /// </summary>
        PredefinedNodeType = 25,
    }
}
