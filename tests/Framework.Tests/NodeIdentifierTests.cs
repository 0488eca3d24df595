/*
 * Tests the identifier helpers of NodeSchema and the query and equality members of nodes and their
 * properties. Identifiers are built from one model prefix and a kind segment such as device# or
 * type#, and parsing reverses this. Parsing ignores case and returns -1 rather than throwing on
 * malformed input. The node queries read attributes by identifier and property type. They throw
 * rather than guess when a value is duplicated or of the wrong kind.
 */
namespace Framework.Tests
{
    using System;
    using Framework.Interfaces.NodeStore;
    using Xunit;

    public class NodeIdentifierTests
    {
        /// <summary>
        /// Builds one attribute. Tests add several with the same Id to check how queries treat
        /// duplicates and property kinds.
        /// </summary>
        private static NodeProperty Attr(string id, PropertyType type, string value)
        {
            return new NodeProperty { Id = id, PropertyType = type, Value = value };
        }

        [Fact]
        public void DeviceIdentifier_IsWrittenAndParsedBackThroughNode()
        {
            var id = NodeSchema.GetDeviceResourceIdentifier(42);
            Assert.Equal("uri:application-modules/power/model/device#42", id);
            // The upper-cased identifier still parses to 42, so the parse compares without regard
            // to case.
            Assert.Equal(42, NodeSchema.GetDeviceIdFromIdentifier(id.ToUpperInvariant()));
            Assert.Equal("uri:application-modules/power/model/type#site", NodeSchema.GetNodeTypeIdentifier("site"));

            // Both the type value and the name attribute id are upper-cased, yet the node is still
            // recognised as a device named Main Meter. Attribute ids and type values are therefore
            // matched without case.
            var node = new Node(id)
            {
                Attributes =
                {
                    Attr(NodeSchema.TypeProperty, PropertyType.Reference, NodeSchema.DeviceNodeType.ToUpperInvariant()),
                    Attr(NodeSchema.NameProperty.ToUpperInvariant(), PropertyType.Literal, "Main Meter")
                }
            };

            Assert.True(node.IsValidDeviceNode());
            // The device number is read back from the node's own identifier, giving 42.
            Assert.Equal(42, node.GetDeviceId());
            Assert.Equal("Main Meter", node.GetNodeName());
        }

        /// <summary>
        /// Non-digits after device#, nothing after it, the wrong kind segment and blank text each
        /// give -1.
        /// </summary>
        [Theory]
        [InlineData("uri:application-modules/power/model/device#4x2")]
        [InlineData("uri:application-modules/power/model/device#")]
        [InlineData("uri:application-modules/power/model/node#42")]
        [InlineData(" ")]
        public void GetDeviceIdFromIdentifier_MalformedIdentifier_ReturnsMinusOne(string identifier)
        {
            Assert.Equal(-1, NodeSchema.GetDeviceIdFromIdentifier(identifier));
        }

        [Fact]
        public void IdentifierBuilders_RejectInvalidParts()
        {
            // A part containing # is refused with ArgumentException, while a blank part is treated
            // as missing and gives ArgumentNullException. A negative device id gives
            // InvalidOperationException instead.
            Assert.Throws<ArgumentException>(() => NodeSchema.GetNodeAttributeIdentifier("name#2"));
            Assert.Throws<ArgumentNullException>(() => NodeSchema.GetNodeRelationIdentifier(" "));
            Assert.Throws<InvalidOperationException>(() => NodeSchema.GetDeviceResourceIdentifier(-1));
        }

        [Fact]
        public void NodeQueries_RejectAmbiguousOrMistypedAttributes()
        {
            var node = new Node(NodeSchema.GetNodeInstanceIdentifier("n1"));
            // Two type attributes make the type ambiguous, so GetNodeTypeIdentity throws instead
            // of picking one. The message names the node by its full instance identifier.
            node.Attributes.Add(Attr(NodeSchema.TypeProperty, PropertyType.Reference, NodeSchema.GetNodeTypeIdentifier("site")));
            node.Attributes.Add(Attr(NodeSchema.TypeProperty, PropertyType.Reference, NodeSchema.GetNodeTypeIdentifier("building")));
            var ex = Assert.Throws<InvalidOperationException>(() => node.GetNodeTypeIdentity());
            Assert.Equal("Node <uri:application-modules/power/model/node#n1> should have exactly one type value.", ex.Message);

            // The name attribute here is a Reference, not a Literal, so GetNodeName throws rather
            // than returning n1.
            var named = new Node("n2") { Attributes = { Attr(NodeSchema.NameProperty, PropertyType.Reference, "n1") } };
            Assert.Throws<InvalidOperationException>(() => named.GetNodeName());
        }

        [Fact]
        public void IsMetered_NeedsOutgoingMeteredByToPositiveDeviceId()
        {
            var node = new Node("n");
            // Neither an Incoming metered-by nor an outgoing one to device 0 counts. Only an
            // outgoing Reference to a device id above zero makes the node metered.
            node.Attributes.Add(Attr(NodeSchema.MeteredByProperty, PropertyType.Incoming, NodeSchema.GetDeviceResourceIdentifier(7)));
            node.Attributes.Add(Attr(NodeSchema.MeteredByProperty, PropertyType.Reference, NodeSchema.GetDeviceResourceIdentifier(0)));
            Assert.False(node.IsMetered());

            node.Attributes.Add(Attr(NodeSchema.MeteredByProperty, PropertyType.Reference, NodeSchema.GetDeviceResourceIdentifier(7)));
            Assert.True(node.IsMetered());
        }

        [Fact]
        public void Equality_NodeDeviceUsesIdAndInterval_NodePropertyIgnoresDisplayName()
        {
            var start = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.FromHours(2));
            var end = start.AddDays(1);
            // The two devices differ in Weight yet compare equal with equal hashes, so only device
            // id and effective interval take part.
            var device = new NodeDevice { DeviceId = 5, EffectiveInterval = NodeTime.GetInterval(start, end), Weight = 0.5m };
            var sameDevice = new NodeDevice { DeviceId = 5, EffectiveInterval = NodeTime.GetInterval(start, end) };

            Assert.Equal(device, sameDevice);
            Assert.Equal(device.GetHashCode(), sameDevice.GetHashCode());
            // An open-ended interval from the same start differs from the one-day interval, so
            // these devices are unequal.
            Assert.NotEqual(device, new NodeDevice { DeviceId = 5, EffectiveInterval = start.ToEndOfTime() });
            // ToString joins the device id with the UTC ticks of the interval's start and end. The
            // start is at UTC+2, so its UTC ticks fall two hours before local midnight.
            Assert.Equal("Device5_" + start.UtcTicks + "_" + end.UtcTicks, device.ToString());

            var property = Attr(NodeSchema.NameProperty, PropertyType.Literal, "A");
            property.DisplayName = "Name";
            // The == operator ignores DisplayName but compares the property type. The same Id and
            // value as a Reference rather than a Literal are unequal.
            Assert.True(property == Attr(NodeSchema.NameProperty, PropertyType.Literal, "A"));
            Assert.True(property != Attr(NodeSchema.NameProperty, PropertyType.Reference, "A"));
        }
    }
}
