using System;
using System.Globalization;
using System.Linq;

namespace Framework.Interfaces.NodeStore
{
    /// <summary>
    /// Contains extension methods that can be used for querying specialized schema.
    /// </summary>
    public static class NodeSchema
    {
        /// <summary>
        /// The base namespace for all other namespaces.
        /// </summary>
        public const string BaseNamespace = "uri:application-modules/power/model/";

        /// <summary>
        /// The Template namespace.
        /// </summary>
        public const string TemplateNamespace = BaseNamespace + "template#";

        /// <summary>
        /// The Node namespace.
        /// </summary>
        public const string NodeNamespace = BaseNamespace + "node#";

        /// <summary>
        /// The Relation namespace.
        /// </summary>
        public const string RelationNamespace = BaseNamespace + "relation#";

        /// <summary>
        /// The Attribute namesapce.
        /// </summary>
        public const string AttributeNamespace = BaseNamespace + "attribute#";

        /// <summary>
        /// The Type namespace.
        /// </summary>
        public const string TypeNamespace = BaseNamespace + "type#";

        /// <summary>
        /// The Device namespace.
        /// </summary>
        public const string DeviceNamespace = BaseNamespace + "device#";

        /// <summary>
        /// Device node type, used to find device nodes.
        /// </summary>
        public const string DeviceNodeType = TypeNamespace + "device";

        /// <summary>
        /// Sub-meter node type, used to find sub-meter nodes.
        /// </summary>
        public const string SubMeterNodeType = TypeNamespace + "subMeter";

        /// <summary>
        /// Virtual meter node type, used to find virtual meter nodes.
        /// </summary>
        public const string VirtualMeterNodeType = TypeNamespace + "virtualMeter";

        /// <summary>
        /// Virtual meter display name.
        /// </summary>
        public const string VirtualMeterDisplayName = "Virtual Meter";

        /// <summary>
        /// The relationship that links a <see cref="Node"/> to a type (often a template).
        /// </summary>
        public const string TypeProperty = RelationNamespace + "type";

        /// <summary>
        /// The attribute that represents a name.
        /// </summary>
        public const string NameProperty = AttributeNamespace + "name";

        /// <summary>
        /// The attribute that represents the relative weight of a meter in the hierarchy *or* to total point calculations.
        /// </summary>
        public const string WeightProperty = AttributeNamespace + "weight";

        /// <summary>
        /// The relationship that links a meter (or reading type) to a device.
        /// </summary>
        public const string MeteredByProperty = RelationNamespace + "meteredBy";

        /// <summary>
        /// Gets the node resource identifier given a sequential number.
        /// </summary>
        /// <param name="deviceId">The sequential number.</param>
        /// <returns>A string representing the device resource identifier including the base namespace and the hash i.e. uri:application-modules/power/model/device#.</returns>
        public static string GetDeviceResourceIdentifier(long deviceId)
        {
            // Zero is accepted and gives "uri:application-modules/power/model/device#0".
            // IsValidDeviceNode still rejects that id because it requires a value above zero. For
            // example, 42 gives "...device#42".
            if (deviceId < 0)
                throw new InvalidOperationException("Device Id must be zero or greater.");
            var deviceIdAsString = deviceId.ToString(CultureInfo.InvariantCulture);
            return GetIdentifier(DeviceNamespace, deviceIdAsString);
        }

        /// <summary>
        /// Gets the device Id from the device resource identifier.
        /// </summary>
        /// <param name="deviceResourceIdentifier">This can be either the device id or the device node.</param>
        /// <returns>Device id -- or -1 if it could not be located.</returns>
        public static long GetDeviceIdFromIdentifier(string deviceResourceIdentifier)
        {
            // Every failure path returns -1, so callers can test "0 < id" to mean a usable device
            // id.
            var result = -1L;

            if (string.IsNullOrWhiteSpace(deviceResourceIdentifier))
                return -1;

            // The prefix match ignores case. Input without the device namespace, including a bare
            // number, returns -1. The remainder is parsed with NumberStyles.Integer, so
            // surrounding whitespace and a sign are accepted: "device#-5" yields -5. Text that is
            // not a number or overflows a long yields -1. A bare "device#" with nothing after it
            // also yields -1.
            if (deviceResourceIdentifier.StartsWith(DeviceNamespace, StringComparison.OrdinalIgnoreCase))
            {
                // yes this is a device id/namespace - let's strip out the namespace
                var deviceIdAsString = deviceResourceIdentifier.Substring(DeviceNamespace.Length);

                // and now attempt to parse out the device id if the resource identifier existed as something other than the namespace.
                if ((deviceIdAsString.Length > 0) && (!long.TryParse(deviceIdAsString, NumberStyles.Integer, CultureInfo.InvariantCulture, out result)))
                    result = -1;
            }

            return result;
        }

        /// <summary>
        /// Gets a resource identifier for a known type reference.
        /// </summary>
        /// <param name="localName">The local name of the reference.</param>
        /// <returns>A string representing the device resource identifier including the base namespace and the hash.</returns>
        public static string GetNodeTypeIdentifier(string localName)
        {
            return GetIdentifier(TypeNamespace, localName);
        }

        /// <summary>
        /// Gets a resource identifier for a known attribute reference.
        /// </summary>
        /// <param name="localName">The local name of the reference.</param>
        /// <returns>A string representing the device resource identifier including the base namespace and the hash.</returns>
        public static string GetNodeAttributeIdentifier(string localName)
        {
            return GetIdentifier(AttributeNamespace, localName);
        }

        /// <summary>
        /// Gets a resource identifier for a known relation reference.
        /// </summary>
        /// <param name="localName">The relation reference.</param>
        /// <returns>A string representing the device resource identifier including the base namespace and the hash.</returns>
        public static string GetNodeRelationIdentifier(string localName)
        {
            return GetIdentifier(RelationNamespace, localName);
        }

        /// <summary>
        /// Gets a resource identifier for a known node reference.
        /// </summary>
        /// <param name="localName">The node reference.</param>
        /// <returns>A string representing the device resource identifier including the base namespace and the hash.</returns>
        public static string GetNodeInstanceIdentifier(string localName)
        {
            return GetIdentifier(NodeNamespace, localName);
        }

        /// <summary>
        /// Gets a unique node instance identifier.
        /// </summary>
        /// <returns>A string representing the device resource identifier including the base namespace and the hash.</returns>
        public static string GetNodeInstanceIdentifier()
        {
            // The default Guid format contains only hex digits and hyphens, never '#', so it
            // always passes the local-name checks in GetIdentifier.
            var uniqueName = Guid.NewGuid().ToString();
            return GetNodeInstanceIdentifier(uniqueName);
        }

        /// <summary>
        /// Gets an identifier given its namespace and local name.
        /// </summary>
        /// <param name="identifierNamespace">The namespace of the identifier</param>
        /// <param name="identifierLocalName">The local component of the identifier</param>
        /// <returns>A string representing the device resource identifier including the base namespace and the hash.</returns>
        private static string GetIdentifier(string identifierNamespace, string identifierLocalName)
        {
            // Whitespace-only input is reported as ArgumentNullException, the same as null.
            if (string.IsNullOrWhiteSpace(identifierNamespace)) throw new ArgumentNullException("identifierNamespace");
            if (string.IsNullOrWhiteSpace(identifierLocalName)) throw new ArgumentNullException("identifierLocalName");
            // A namespace ending in '#' and a local name free of '#' leave exactly one '#' at the
            // boundary, so the local name is whatever follows it. For example, ("...type#",
            // "device") gives DeviceNodeType.
            if (!identifierNamespace.EndsWith("#", StringComparison.Ordinal)) throw new ArgumentException("Identifier namespace must end with '#'.", "identifierNamespace");
            if (identifierLocalName.IndexOf("#", StringComparison.Ordinal) >= 0) throw new ArgumentException("Identifier local name cannot contain '#'.", "identifierLocalName");
            return identifierNamespace + identifierLocalName;
        }

        /// <summary>
        /// Gets the template ("type") identity for a specified <see cref="Node"/>.
        /// </summary>
        /// <param name="node">The node instance.</param>
        /// <returns>Template if set; otherwise null.</returns>
        public static string GetNodeTypeIdentity(this Node node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            try
            {
                // get the template
                var typeAttr = GetSingleAttribute(node, TypeProperty);

                // return the template's identity if available
                return typeAttr != null ? typeAttr.Value : null;
            }
            catch (InvalidOperationException)
            {
                // Duplicate type attributes are reported with this message, and the inner
                // exception is discarded. A node with no type attribute returns null rather than
                // throwing.
                throw new InvalidOperationException(string.Format("Node <{0}> should have exactly one type value.", node.Id));
            }
        }

        /// <summary>
        /// Gets the node's name by looking for a single property with the <see cref="NameProperty"/>.
        /// </summary>
        /// <param name="node">The node instance.</param>
        /// <returns>The node name or null.</returns>
        public static string GetNodeName(this Node node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            try
            {
                // get the name
                var nameAttr = GetSingleAttribute(node, NameProperty, PropertyType.Literal);

                // return the name if available
                return nameAttr != null ? nameAttr.Value : null;
            }
            catch (InvalidOperationException)
            {
                // This also catches the exception thrown when the single name attribute is not
                // Literal, so that case is reported with this same message.
                throw new InvalidOperationException(string.Format("Node <{0}> has more than one name value.", node.Id));
            }
        }

        /// <summary>
        /// Returns the device Id (corresponds to the Object Id on the associated meter) for this node or -1 if no device exists.
        /// </summary>
        /// <param name="node">The node instance.</param>
        /// <returns>Device Id or -1.</returns>
        public static long GetDeviceId(this Node node)
        {
            if (node == null) return -1;

            // Returns an id only for a node typed as a device whose Id parses to a value above
            // zero. Every other node, including one with id 0, returns -1.
            return IsValidDeviceNode(node) ? GetDeviceIdFromIdentifier(node.Id) : -1;
        }

        /// <summary>
        /// Returns whether or not this node represents a device.
        /// </summary>
        /// <param name="node">The node instance.</param>
        /// <returns>True if this node is a device node.</returns>
        public static bool IsDeviceNodeType(this Node node)
        {
            if (node == null) return false;
            return node.IsType(DeviceNodeType);
        }

        /// <summary>
        /// Returns whether or not this node represents a device node.
        /// </summary>
        /// <param name="node">The node instance.</param>
        /// <returns>True if this node is a valid device node.</returns>
        public static bool IsValidDeviceNode(this Node node)
        {
            if (node == null) return false;
            // A node can be of the device type yet invalid when its Id lacks the device namespace
            // or parses to zero or less.
            return node.IsDeviceNodeType() && 0 < GetDeviceIdFromIdentifier(node.Id);
        }

        /// <summary>
        /// Gets a single attribute with the given identity.
        /// </summary>
        /// <param name="node">The node instance.</param>
        /// <param name="attributeIdentity">The attribute we are seeking.</param>
        /// <returns>The found attribute or null.</returns>
        public static NodeProperty GetSingleAttribute(this Node node, string attributeIdentity)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            // Matches by Id alone, ignoring PropertyType and case. SingleOrDefault returns null
            // when there is no match and throws InvalidOperationException when there are two or
            // more, which is rethrown with the node and attribute named.
            try
            {
                // find the attribute
                return node.Attributes.SingleOrDefault(attribute => IsSameIdentifier(attribute.Id, attributeIdentity));
            }
            catch (InvalidOperationException)
            {
                throw new InvalidOperationException(string.Format("Node <{0}> has more than one <{1}> attribute relationship.", node.Id, attributeIdentity));
            }
        }

        /// <summary>
        /// Gets a single attribute with the given identity.
        /// </summary>
        /// <param name="node">The node to inspect.</param>
        /// <param name="attributeIdentity">The identity of the attribute.</param>
        /// <param name="expectedType">The expected property type.</param>
        /// <returns>The found attribute or null.</returns>
        public static NodeProperty GetSingleAttribute(this Node node, string attributeIdentity, PropertyType expectedType)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            var attribute = GetSingleAttribute(node, attributeIdentity);
            // A missing attribute still returns null. Only a present attribute of another
            // PropertyType throws.
            if (attribute != null && attribute.PropertyType != expectedType)
                throw new InvalidOperationException(string.Format("Node <{0}> contains attribute <{1}> but it is not the expected type. Expected <{2}> but found <{3}>.", node.Id, attributeIdentity, expectedType, attribute.PropertyType));

            return attribute;
        }

        /// <summary>
        /// Gets all attributes on a node that match the given identity.
        /// </summary>
        /// <param name="node">Node instance.</param>
        /// <param name="attributeIdentity">The identity of the attributes to retrieve.</param>
        /// <returns>A match (possibly empty) of all matching attributes.</returns>
        public static System.Collections.Generic.IEnumerable<NodeProperty> GetAttributes(this Node node, string attributeIdentity)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            // Deferred: the filter runs on each enumeration, so later changes to node.Attributes
            // are reflected.
            return node.Attributes.Where(attribute => IsSameIdentifier(attribute.Id, attributeIdentity));
        }

        /// <summary>
        /// Gets whether or not this node is of the indicated type.
        /// </summary>
        /// <param name="node">The <see cref="Node"/> to inspect.</param>
        /// <param name="nodeTypeIdentifier">The type identifier to match.</param>
        /// <returns>True if the node is the same type; otherwise false.</returns>
        public static bool IsType(this Node node, string nodeTypeIdentifier)
        {
            if (node == null)
                return false;

            // Propagates InvalidOperationException when the node has more than one type attribute.
            // A node with no type returns false because a null identity never matches.
            return IsSameIdentifier(nodeTypeIdentifier, node.GetNodeTypeIdentity());
        }

        /// <summary>
        /// Checks if two node identifiers match (ignoring case)
        /// </summary>
        /// <param name="identifier1">The first device identifer.</param>
        /// <param name="identifier2">The other device identifier.</param>
        /// <returns>True if it's the same; false otherwise.</returns>
        public static bool IsSameIdentifier(string identifier1, string identifier2)
        {
            // Null or blank identifiers never match, not even each other, so a missing Id can
            // never satisfy a lookup.
            if (string.IsNullOrWhiteSpace(identifier1)) return false;
            if (string.IsNullOrWhiteSpace(identifier2)) return false;
            return identifier1.Equals(identifier2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets whether or not this attribute is the meter/reading relationship.
        /// </summary>
        /// <param name="attribute">The attribute to test for 'MeteredBy'.</param>
        /// <returns>True if this is the meter/reading relationship; false otherwise.</returns>
        public static bool IsMeteredByAttribute(this NodeProperty attribute)
        {
            if (attribute == null) return false;
            // PropertyType tells the direction apart: the same meteredBy Id counts as outgoing
            // only when it is a Reference, and as incoming only when it is Incoming.
            return attribute.PropertyType == PropertyType.Reference && IsSameIdentifier(attribute.Id, MeteredByProperty);
        }

        /// <summary>
        /// Gets whether or not this attribute is the incoming meter/reading relationship.
        /// </summary>
        /// <param name="attribute">The attribute to test for 'MeteredBy'.</param>
        /// <returns>True if this is the incoming meter/reading relationship; false otherwise.</returns>
        public static bool IsIncomingMeteredByAttribute(this NodeProperty attribute)
        {
            if (attribute == null) return false;
            return attribute.PropertyType == PropertyType.Incoming && IsSameIdentifier(attribute.Id, MeteredByProperty);
        }

        /// <summary>
        /// Gets whether or not we're dealing with a weight attribute.
        /// </summary>
        /// <param name="attribute">The attribute to test for 'Weight'.</param>
        /// <returns>True if we're dealing with a weight attribute.</returns>
        public static bool IsWeightAttribute(this NodeProperty attribute)
        {
            if (attribute == null) return false;
            // Only a Literal weight counts. A weight stored as Reference or Incoming is ignored.
            return attribute.PropertyType == PropertyType.Literal && IsSameIdentifier(attribute.Id, NodeSchema.WeightProperty);
        }

        /// <summary>
        /// Gets whether or not this node is metered.
        /// </summary>
        /// <param name="node">The node to examine.</param>
        /// <returns>True if the node is metered; false otherwise.</returns>
        public static bool IsMetered(this Node node)
        {
            if (node == null) return false;
            // Metered only when an outgoing meteredBy attribute's Value is a device identifier
            // that parses to above zero. An empty or non-numeric device reference does not count.
            return node.Attributes.Where(IsMeteredByAttribute).Any(attribute => 0 < NodeSchema.GetDeviceIdFromIdentifier(attribute.Value));
        }
    }
}
