/*
 * Checks a HierarchyTemplate for internal consistency as soon as a validator is constructed. The
 * constructor runs a fixed sequence of checks: version, node types, references between node types,
 * attributes, then views with their relations and values. Each failed check records one error code
 * and one formatted message through AddError. A failing check does not stop the ones after it, so
 * one template can produce many messages. Callers read the outcome through IsValid, ErrorCodes and
 * ErrorMessages. Cross-checks match string identifiers by exact equality.
 */
namespace Framework.Interfaces.Hierarchy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Framework.Interfaces.Properties;

    public class TemplateValidator
    {
        /// <summary>
        /// All validation happens here, and nothing else adds errors, so results are fixed once
        /// construction ends; a changed template needs a new validator.
        /// </summary>
        public TemplateValidator(HierarchyTemplate template)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }

            // Both lists must exist before Validate runs, because every failed check writes into
            // them.
            this._errorMessages = new List<string>();
            this._errorCodes = new List<TemplateValidationError>();
            this.Template = template;
            this.Validate();
        }

        /// <summary>
        /// Each AddError call appends to both lists, and codes may repeat across messages.
        /// </summary>
        private readonly List<string> _errorMessages;
        private readonly List<TemplateValidationError> _errorCodes;

        private HierarchyTemplate Template { get; set; }

        public Boolean IsValid
        {
            get
            {
                // Only messages are counted; a template is valid when no check called AddError.
                return this._errorMessages.Count == 0;
            }
        }

        public IEnumerable<TemplateValidationError> ErrorCodes
        {
            get
            {
                // Distinct collapses repeated codes. For example, a duplicate-relation error
                // raised for two node types appears once here but twice in ErrorMessages.
                return this._errorCodes.Distinct();
            }
        }

        public IEnumerable<String> ErrorMessages
        {
            get
            {
                return this._errorMessages;
            }
        }

        /// <summary>
        /// The call order sets the order of messages. Later checks still run after earlier
        /// failures, so with no node types defined, the reference and view checks report their own
        /// errors as well.
        /// </summary>
        private void Validate()
        {
            this.ValidateTemplate();
            this.ValidateNodeTypes();
            this.ValidateReferences();
            this.ValidateAttributes();
            this.ValidateViews();
        }

        private void ValidateTemplate()
        {
            // Compares the version with exact string equality, so null, "1.00" or " 1.0" all fail
            // without an exception.
            if (!"1.0".Equals(this.Template.Version))
            {
                this.AddError(TemplateValidationError.TemplateVersionMismatch, FrameworkInterfaceResources.HierarchyTemplateNotExpectedVersion_2, this.Template.Version, "1.0");
            }
        }

        private void ValidateNodeTypes()
        {
            // Has at least one nodetype defined
            if (this.Template.NodeTypes.Count < 1)
            {
                this.AddError(TemplateValidationError.NoNodeTypeDefined, FrameworkInterfaceResources.HierarchyTemplateNoNodeTypeDefined);
            }

            // Ensure all node types have a display name
            IEnumerable<NodeTypeDefinition> noDisplayName = this.Template.NodeTypes.Where(EmptyDisplayName);
            // Passing EmptyDisplayName as a method group selects its NodeTypeDefinition overload,
            // and whitespace-only names count as empty.
            if (noDisplayName.Count() > 0)
            {
                this.AddError(TemplateValidationError.NodeTypeEmptyDisplayName, FrameworkInterfaceResources.HierarchyTemplateNodeTypeEmptyDisplayName_1, MakeList(from t in noDisplayName select t.Identifier));
            }

            // Ensure node types do not have a duplicate display name
            IEnumerable<string> duplicateDisplayName = from t in this.Template.NodeTypes
                                                       group t by t.DisplayName into g
                                                       where g.Count() > 1
                                                       select g.Key;
            // Grouping by DisplayName also groups several blank or null names together, so those
            // node types are reported here as well as under the empty-name error. Each duplicated
            // name is listed once.
            if (duplicateDisplayName.Count() > 0)
            {
                this.AddError(TemplateValidationError.NodeTypeDuplicateName, FrameworkInterfaceResources.HierarchyTemplateNodeTypeDuplicateName_1, MakeList(duplicateDisplayName));
            }

            // Ensure all node types have an identifier
            this.ValidateNodeTypeIdentifiers();
        }

        private void ValidateNodeTypeIdentifiers()
        {
            // Ensure all node types have an identifier
            IEnumerable<NodeTypeDefinition> noIdentifier = this.Template.NodeTypes.Where(EmptyIdentifier);
            if (noIdentifier.Count() > 0)
            {
                // Blank identifiers have nothing printable, so the message reports how many there
                // are rather than listing them.
                this.AddError(TemplateValidationError.NodeTypeEmptyIdentifier, FrameworkInterfaceResources.HierarchyTemplateNodeTypeWithEmptyIdentifiers_1, noIdentifier.Count());
            }

            // Ensure node types do not have a duplicate identifier
            IEnumerable<string> duplicateIdentifier = from t in this.Template.NodeTypes
                                                      group t by t.Identifier into g
                                                      where g.Count() > 1
                                                      select g.Key;
            // Several node types with blank identifiers also form a duplicate group here.
            if (duplicateIdentifier.Count() > 0)
            {
                this.AddError(TemplateValidationError.NodeTypeDuplicateIdentifier, FrameworkInterfaceResources.HierarchyTemplateNodeTypeDuplicateIdentifiers_1, MakeList(duplicateIdentifier));
            }
        }

        private void ValidateReferences()
        {
            // A lazy query over every reference of every node type; each Count below enumerates it
            // again.
            var references = from type in this.Template.NodeTypes
                             from reference in type.References
                             select reference;

            // Ensure at least one reference is defined
            if (references.Count() < 1)
            {
                this.AddError(TemplateValidationError.NoReferenceDefined, FrameworkInterfaceResources.HierarchyTemplateNoReferenceDefined);
            }

            // Ensure all references link to an existing node Type
            var targetMissingReferences = from r in references
                                          where (from t in this.Template.NodeTypes
                                                 where t.Identifier == r.TargetNodeTypeIdentifier
                                                 select t).Count<NodeTypeDefinition>() == 0
                                          select r;

            // A reference fails when its target matches no node type identifier. Its target name
            // is listed once per failing reference, so two references to the same missing type
            // list it twice.
            if (targetMissingReferences.Count() > 0)
            {
                this.AddError(TemplateValidationError.ReferenceInvalidTarget, FrameworkInterfaceResources.HierarchyTemplateReferenceInvalidTarget_1, MakeList(targetMissingReferences.Select(r => r.TargetNodeTypeIdentifier)));
            }

            // Ensure node types do not define a reference twice
            this.ValidateNoDuplicateReferences();

            // Ensure reverse references have a corresponding forward reference
            this.ValidateReverseReferenceHasForward();
        }

        private void ValidateNoDuplicateReferences()
        {
            foreach (NodeTypeDefinition nodeType in this.Template.NodeTypes)
            {
                // The key joins the identifier and the direction, for example
                // "parent_IsReverse=True", so one identifier used once forward and once in reverse
                // is allowed; the message lists these composite keys.
                IEnumerable<string> duplicateIdentifier = from t in nodeType.References
                                                          group t by t.Identifier + "_IsReverse=" + t.IsReverse into g
                                                          where g.Count() > 1
                                                          select g.Key;
                if (duplicateIdentifier.Count() > 0)
                {
                    this.AddError(TemplateValidationError.NodeTypeDuplicateRelation, FrameworkInterfaceResources.HierarchyTemplateNodeTypeDuplicateRelations_2, nodeType.DisplayName, MakeList(duplicateIdentifier));
                }
            }
        }

        private void ValidateReverseReferenceHasForward()
        {
            // Each reverse reference is recorded with the node type that declares it as its
            // source.
            var localReverseReferenceInfoList = from node in this.Template.NodeTypes
                                                from reference in node.References
                                                where reference.IsReverse
                                                select new { SourceIdentifier = node.Identifier, ReferenceIdentifier = reference.Identifier, TargetIdentifier = reference.TargetNodeTypeIdentifier };

            var forwardReferenceInfoList = from node in this.Template.NodeTypes
                                           from reference in node.References
                                           where !reference.IsReverse
                                           select new { SourceIdentifier = node.Identifier, ReferenceIdentifier = reference.Identifier, TargetIdentifier = reference.TargetNodeTypeIdentifier };

            // A reverse reference R declared on A and targeting B needs a forward reference R
            // declared on B and targeting A. Forward references with no reverse partner are not
            // checked.
            var missingForwardLinks = from reverseReference in localReverseReferenceInfoList
                                      where !forwardReferenceInfoList.Any(forwardReference =>
                                              forwardReference.ReferenceIdentifier == reverseReference.ReferenceIdentifier &&
                                              forwardReference.TargetIdentifier == reverseReference.SourceIdentifier &&
                                              forwardReference.SourceIdentifier == reverseReference.TargetIdentifier)
                                      select reverseReference;

            if (missingForwardLinks.Count() > 0)
            {
                this.AddError(TemplateValidationError.ReferenceReverseMissingForward, FrameworkInterfaceResources.HierarchyTemplateReferenceReverseMissingForward_1, MakeList(missingForwardLinks.Select(missing => missing.ReferenceIdentifier)));
            }
        }

        private void ValidateAttributes()
        {
            // Attribute errors are raised per node type and name it by DisplayName, so one
            // template can yield one message of each kind per node type.
            foreach (NodeTypeDefinition nodeType in this.Template.NodeTypes)
            {
                // Ensure all attributes of a node type have an identifier
                if (nodeType.Attributes.Where(EmptyIdentifier).Count() > 0)
                {
                    // One message per node type, no matter how many of its attributes have blank
                    // identifiers.
                    this.AddError(TemplateValidationError.AttributeEmptyIdentifier, FrameworkInterfaceResources.HierarchyTemplateAttributeEmptyIdentifier_1, nodeType.DisplayName);
                }

                // Ensure all attributes of a node type have a displayname
                if (nodeType.Attributes.Where(EmptyDisplayName).Count() > 0)
                {
                    this.AddError(TemplateValidationError.AttributeEmptyDisplayName, FrameworkInterfaceResources.HierarchyTemplateAttributeEmptyDisplayName_1, nodeType.DisplayName);
                }

                // Ensure all attributes have a valid data type
                IEnumerable<NodePropertyDefinition> invalidDataType = nodeType.Attributes.Where(InvalidDataType);
                if (invalidDataType.Count() > 0)
                {
                    // Lists the display names of the attributes whose data type is not among the
                    // known types.
                    this.AddError(TemplateValidationError.AttributeInvalidType, FrameworkInterfaceResources.HierarchyTemplateAttributeInvalidType_2, nodeType.DisplayName, MakeList(invalidDataType.Select(a => a.DisplayName)));
                }

                // Ensure a node type does not have attribute w/ duplicate identifier
                IEnumerable<string> duplicateIdentifier = from a in nodeType.Attributes
                                                          group a by a.Identifier into g
                                                          where g.Count() > 1
                                                          select g.Key;
                // Blank or null identifiers group together and are reported as a duplicate key as
                // well.
                if (duplicateIdentifier.Count() > 0)
                {
                    this.AddError(TemplateValidationError.AttributeDuplicateIdentifier, FrameworkInterfaceResources.HierarchyTemplateAttributeDuplicateIdentifier_2, nodeType.DisplayName, MakeList(duplicateIdentifier));
                }

                // Ensure a node type does not have attribute w/ duplicate displayname
                IEnumerable<string> duplicateDisplayName = from a in nodeType.Attributes
                                                           group a by a.DisplayName into g
                                                           where g.Count() > 1
                                                           select g.Key;
                if (duplicateDisplayName.Count() > 0)
                {
                    // The same grouping rule as above, applied to attribute display names.
                    this.AddError(TemplateValidationError.AttributeDuplicateDisplayName, FrameworkInterfaceResources.HierarchyTemplateAttributeDuplicateDisplayName_2, nodeType.DisplayName, MakeList(duplicateDisplayName));
                }
            }
        }


        private void ValidateViews()
        {
            // Ensure at least one hierarchy view is defined
            if (this.Template.Views.Count < 1)
            {
                // Counts views only; whether each view has relations or values is not checked.
                this.AddError(TemplateValidationError.NoViewDefined, FrameworkInterfaceResources.HierarchyTemplateNoViewDefined);
            }

            // Ensure all views are named
            IEnumerable<HierarchyView> noDisplayName = this.Template.Views.Where(EmptyDisplayName);
            if (noDisplayName.Count() > 0)
            {
                // Like node type identifiers, unnamed views are reported by count.
                this.AddError(TemplateValidationError.ViewEmptyDisplayName, FrameworkInterfaceResources.HierarchyTemplateViewEmptyDisplayName_1, noDisplayName.Count());
            }

            // Ensure views do not have a duplicate display name
            IEnumerable<string> duplicateDisplayName = from v in this.Template.Views
                                                       group v by v.DisplayName into g
                                                       where g.Count() > 1
                                                       select g.Key;
            if (duplicateDisplayName.Count() > 0)
            {
                // Views with blank names group together and are also listed as duplicates.
                this.AddError(TemplateValidationError.ViewDuplicateDisplayName, FrameworkInterfaceResources.HierarchyTemplateViewDuplicateDisplayName_1, MakeList(duplicateDisplayName));
            }

            // Ensure all hierarchy views link to an existing node Type
            IEnumerable<string> missingView = from v in this.Template.Views
                                              select v.RootNodeTypeIdentifier into r
                                              where (from t in this.Template.NodeTypes
                                                     where t.Identifier == r
                                                     select t).Count() == 0
                                              select r;
            if (missingView.Count() > 0)
            {
                // A root identifier is listed once for each view that uses it, so shared missing
                // roots repeat.
                this.AddError(TemplateValidationError.ViewInvalidRootNodeIdentifier, FrameworkInterfaceResources.HierarchyTemplateViewInvalidRootNodeIdentifier_1, MakeList(missingView));
            }

            // Ensure all relations reference an existing references
            IEnumerable<HierarchyViewRelation> relations = this.ValidateViewRelations();

            // Ensure all values referenced by views are existing node attributes
            this.ValidateViewValues(relations);
        }

        /// <summary>
        /// Checks values on views and on their relations against node type attributes, and requires
        /// each value to have a label.
        /// </summary>
        private void ValidateViewValues(IEnumerable<HierarchyViewRelation> relations)
        {
            // Relations come from ValidateViewRelations unfiltered, so values on relations that
            // failed their own check are still examined.
            var allValues = from v in this.Template.Views.SelectMany(v => v.Values).Concat(relations.SelectMany(r => r.Values))
                            select v;

            var properties = from t in this.Template.NodeTypes
                             from p in t.Attributes
                             select p;

            // A value is valid if its ValueIdentity equals any attribute identifier of any node
            // type, not only attributes of the type the view or relation reaches.
            var invalids = from v in allValues
                           where properties.Count(p => p.Identifier == v.ValueIdentity) == 0
                           select v;

            if (invalids.Count() > 0)
            {
                this.AddError(TemplateValidationError.ViewInvalidValueIdentifier, FrameworkInterfaceResources.HierarchyTemplateViewInvalidValueIdentifier_1, MakeList(invalids.Select(v => v.ValueIdentity)));
            }

            var noLabel = from v in allValues
                          where EmptyLabel(v)
                          select v;
            if (noLabel.Count() > 0)
            {
                // Values are listed by ValueIdentity, because the label is what is missing.
                this.AddError(TemplateValidationError.ViewEmptyValueLabel, FrameworkInterfaceResources.HierarchyTemplateViewValueEmptyLabel_1, MakeList(noLabel.Select(v => v.ValueIdentity)));
            }
        }


        /// <summary>
        /// Checks that every view relation names an existing reference, and returns all relations
        /// so ValidateViewValues can reuse them.
        /// </summary>
        private IEnumerable<HierarchyViewRelation> ValidateViewRelations()
        {
            var references = from type in this.Template.NodeTypes
                             from reference in type.References
                             select reference;

            IEnumerable<HierarchyViewRelation> relations = from v in this.Template.Views
                                                           from r in v.Relations
                                                           select r;

            // A relation matches when any node type declares a reference whose identifier equals
            // Follow and whose IsReverse equals UseReverse; which node type declares it does not
            // matter.
            var missingRelations = from vr in relations
                                   where (from tr in references
                                          where tr.Identifier == vr.Follow && tr.IsReverse == vr.UseReverse
                                          select tr
                                          ).Count() == 0
                                   select vr;
            if (missingRelations.Count() > 0)
            {
                // Lists the Follow names of unmatched relations, once per relation.
                this.AddError(TemplateValidationError.ViewInvalidRelationIdentifier, FrameworkInterfaceResources.HierarchyTemplateViewInvalidRelationIdentifier_1, MakeList(missingRelations.Select(f => f.Follow)));
            }

            return relations;
        }

        /// <summary>
        /// Used by every check to record one code and one message formatted from a resource string
        /// and the given arguments.
        /// </summary>
        private void AddError(TemplateValidationError code, string format, params object[] args)
        {
            this._errorCodes.Add(code);
            String message = String.Format(format, args);
            this._errorMessages.Add(message);
        }

        private static String MakeList(IEnumerable<String> items)
        {
            // Joins the items with the separator taken from resources, and an empty sequence
            // yields an empty string.
            return String.Join(FrameworkInterfaceResources.HierarchyTemplateValidatorListSeparator, items);
        }

        /// <summary>
        /// This and the other predicates below are overloads that Where picks by element type; each
        /// treats null, empty and whitespace-only text alike.
        /// </summary>
        private static bool EmptyIdentifier(NodePropertyDefinition nodePropertyDefinition)
        {
            return String.IsNullOrWhiteSpace(nodePropertyDefinition.Identifier);
        }

        private static bool EmptyDisplayName(NodePropertyDefinition nodePropertyDefinition)
        {
            return String.IsNullOrWhiteSpace(nodePropertyDefinition.DisplayName);
        }

        private static bool InvalidDataType(NodePropertyDefinition nodePropertyDefinition)
        {
            // A data type is valid when at least one entry in NodePropertyType.Types equals it
            // under the data type's own Equals method.
            return NodePropertyType.Types.Count(nodePropertyDefinition.DataType.Equals) == 0;
        }

        private static bool EmptyIdentifier(NodeTypeDefinition nodeTypeDefinition)
        {
            return String.IsNullOrWhiteSpace(nodeTypeDefinition.Identifier);
        }

        private static bool EmptyDisplayName(NodeTypeDefinition nodeTypeDefinition)
        {
            return String.IsNullOrWhiteSpace(nodeTypeDefinition.DisplayName);
        }

        private static bool EmptyDisplayName(HierarchyView hierarchyView)
        {
            return String.IsNullOrWhiteSpace(hierarchyView.DisplayName);
        }

        /// <summary>
        /// Applies to both direct view values and relation values, through the combined sequence
        /// built in ValidateViewValues.
        /// </summary>
        private static bool EmptyLabel(HierarchyViewValue value)
        {
            return String.IsNullOrWhiteSpace(value.Label);
        }
    }
}
