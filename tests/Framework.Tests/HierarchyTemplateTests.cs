/*
 * Tests how a hierarchy template round-trips through its XML serializer, and tests the rule checks
 * of the template validator. BuildTemplate assembles a small valid template: two user types plus
 * the predefined device type. Each test starts from a fresh template, so a breakage applied in one
 * theory case never reaches another. The round-trip test checks both the XML written and the
 * template read back, then passes the copy to the validator. A deserialized template must
 * therefore also pass every validation rule.
 */
namespace Framework.Tests
{
    using System.Linq;
    using System.Xml.Linq;
    using Framework.Interfaces.Hierarchy;
    using Framework.Interfaces.NodeStore;
    using Xunit;

    public class HierarchyTemplateTests
    {
        /// <summary>
        /// Prefix shared by every user-defined type, attribute and relation identifier below. The
        /// expected validator messages in the theory data are built from the same prefix, so
        /// changing it changes those texts.
        /// </summary>
        private const string Model = "uri:application-modules/power/model/";

        // Site --contains--> Building --meteredBy--> (predefined) device, with the reverse "contains" on Building.
        private static HierarchyTemplate BuildTemplate()
        {
            var template = new HierarchyTemplate();
            // Site has one Number attribute and a forward contains reference whose target is the
            // building type.
            template.NodeTypes.Add(new NodeTypeDefinition
            {
                Identifier = Model + "type#site", DisplayName = "Site",
                Attributes = { new NodePropertyDefinition { Identifier = Model + "attribute#area", DisplayName = "Area", DataType = NodePropertyType.Number } },
                References = { new NodeReferenceDefinition { Identifier = Model + "relation#contains", DisplayName = "Buildings", TargetNodeTypeIdentifier = Model + "type#building" } }
            });
            // Building holds the reverse side of Site's contains relation, which pairs with Site's
            // forward reference. The reverse case in the theory breaks exactly this pairing.
            // Building also holds a metered-by link to the device type.
            template.NodeTypes.Add(new NodeTypeDefinition
            {
                Identifier = Model + "type#building", DisplayName = "Building",
                Attributes = { new NodePropertyDefinition { Identifier = NodeSchema.NameProperty, DisplayName = "Name" } },
                References =
                {
                    new NodeReferenceDefinition { Identifier = Model + "relation#contains", DisplayName = "Site", IsReverse = true, TargetNodeTypeIdentifier = Model + "type#site" },
                    new NodeReferenceDefinition { Identifier = NodeSchema.MeteredByProperty, DisplayName = "Meters", TargetNodeTypeIdentifier = NodeSchema.DeviceNodeType }
                }
            });
            // The view starts at Site and shows its area read-only. It then follows contains down
            // to the buildings and labels each one by its name.
            template.Views.Add(new HierarchyView
            {
                DisplayName = "Sites", RootNodeTypeIdentifier = Model + "type#site",
                Values = { new HierarchyViewValue { ValueIdentity = Model + "attribute#area", Label = "Area", IsEditable = false } },
                Relations = { new HierarchyViewRelation { Follow = Model + "relation#contains", Values = { new HierarchyViewValue { ValueIdentity = NodeSchema.NameProperty, Label = "Building" } } } }
            });
            // Called after the user types are added, yet the round-trip test shows the device type
            // ends up first in NodeTypes, ahead of Site and Building.
            PredefinedNodeTypeDefinition.SetDeviceNodeType(template);
            return template;
        }

        [Fact]
        public void SerializeThenDeserialize_KeepsNestedTypesAndRestoresPredefinedOnes()
        {
            var original = BuildTemplate();

            var xml = HierarchyTemplateSerializer.Serialize(original);

            // Predefined types are left out of the XML (attributes are written unqualified), but the caller's template keeps them.
            XNamespace ns = HierarchyTemplate.TemplateNamespace;
            // Descendants matches the qualified element name, so the template namespace must be
            // put on Type. The order Site, Building is the order the types were added.
            Assert.Equal(new[] { "Site", "Building" }, XDocument.Parse(xml).Descendants(ns + "Type").Select(t => (string)t.Attribute("displayName")));
            // Serializing does not strip the predefined type from the caller's object: index 0
            // still holds the device type.
            Assert.True(PredefinedNodeTypeDefinition.IsNodeType(original.NodeTypes[0], NodeSchema.DeviceNodeType));

            var copy = HierarchyTemplateSerializer.Deserialize(xml);

            // Reading the XML back restores predefined types around the stored ones. The device
            // type comes first, then Site and Building, then virtual meter and sub-meter types
            // that the original never held. Below, index 1 is Site and index 2 is Building.
            Assert.Equal(
                new[] { NodeSchema.DeviceNodeType, Model + "type#site", Model + "type#building", NodeSchema.VirtualMeterNodeType, NodeSchema.SubMeterNodeType },
                copy.NodeTypes.Select(t => t.Identifier));
            // Site's single area attribute keeps its Number data type through the XML.
            Assert.Equal(NodePropertyType.Number, copy.NodeTypes[1].Attributes.Single().DataType);
            // Building's references keep their order and their reverse flag: first the reverse
            // contains back to Site, then the forward metered-by to the device type.
            Assert.Equal(
                new[] { (Model + "relation#contains", true, Model + "type#site"), (NodeSchema.MeteredByProperty, false, NodeSchema.DeviceNodeType) },
                copy.NodeTypes[2].References.Select(r => (r.Identifier, r.IsReverse, r.TargetNodeTypeIdentifier)));
            // A predefined virtual meter view is also added on read, after the stored Sites view.
            Assert.Equal(new[] { "Sites", PredefinedNodeTypeDefinition.VirtualMeterNodeDisplayName }, copy.Views.Select(v => v.DisplayName));
            Assert.False(copy.Views[0].Values.Single().IsEditable);
            Assert.Equal("Building", copy.Views[0].Relations.Single().Values.Single().Label);

            // The restored template, predefined types included, must pass every rule. If it fails,
            // the joined messages become the assertion text.
            var validator = new TemplateValidator(copy);
            Assert.True(validator.IsValid, string.Join("; ", validator.ErrorMessages));
        }

        /// <summary>
        /// Each case breaks one rule of a valid template, and exactly that one error code and
        /// message must come back. Worked from the data: two unknown targets, plant and yard, give
        /// a single ReferenceInvalidTarget error whose message lists both, comma-separated.
        /// </summary>
        [Theory]
        [InlineData("version", TemplateValidationError.TemplateVersionMismatch, "Version is: 2.0 and expected version is: 1.0.")]
        [InlineData("targets", TemplateValidationError.ReferenceInvalidTarget, "Target not found for Reference " + Model + "type#plant, " + Model + "type#yard")]
        [InlineData("reverse", TemplateValidationError.ReferenceReverseMissingForward, "Forward Reference missing from: " + Model + "relation#partOf")]
        [InlineData("label", TemplateValidationError.ViewEmptyValueLabel, "Empty label at Value " + Model + "attribute#area. Must be non-empty.")]
        public void Validator_RejectsBrokenRuleWithResourceMessage(string breakage, TemplateValidationError code, string message)
        {
            var template = BuildTemplate();
            // Breakages are applied to Site, found by display name rather than by position,
            // because the predefined device type sits at index 0.
            var site = template.NodeTypes.Single(t => t.DisplayName == "Site");
            switch (breakage)
            {
                case "version":
                    // Any version other than the expected 1.0 is a mismatch, and the message
                    // quotes both versions.
                    template.Version = "2.0";
                    break;
                case "targets":
                    site.References.Add(new NodeReferenceDefinition { Identifier = Model + "relation#feeds", TargetNodeTypeIdentifier = Model + "type#plant" });
                    site.References.Add(new NodeReferenceDefinition { Identifier = Model + "relation#near", TargetNodeTypeIdentifier = Model + "type#yard" });
                    break;
                case "reverse":
                    // Building has no forward partOf, so this reverse reference is rejected. The
                    // reverse contains on Building stays valid because Site holds the matching
                    // forward reference.
                    site.References.Add(new NodeReferenceDefinition { Identifier = Model + "relation#partOf", IsReverse = true, TargetNodeTypeIdentifier = Model + "type#building" });
                    break;
                case "label":
                    // A label of only whitespace counts as empty, not just a zero-length one.
                    template.Views[0].Values[0].Label = " ";
                    break;
            }

            var validator = new TemplateValidator(template);

            Assert.False(validator.IsValid);
            // Assert.Single ensures no other rule fired alongside the one that was broken.
            Assert.Equal(code, Assert.Single(validator.ErrorCodes));
            Assert.Equal(new[] { message }, validator.ErrorMessages);
        }

        [Fact]
        public void Validator_EmptyTemplate_RequiresTypesReferencesAndViews()
        {
            // A new template holds no types, references or views. The three messages come in this
            // order, and no other rule fails on it.
            var validator = new TemplateValidator(new HierarchyTemplate());

            Assert.Equal(
                new[] { "At least one node type is required.", "At least one reference is required.", "At least one view is required." },
                validator.ErrorMessages);
        }
    }
}
