namespace Framework.Interfaces.Hierarchy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Properties;

    /// <summary>
    /// <para>
    /// Establishes a logical structure for node types, to support the
    /// transfer of data between the UI (for editing) and the server (for
    /// hierarchy management).</para>
    /// 
    /// <para>
    /// The collection provided within this definition provides a common set of definitions that can be
    /// used from the server and UI to represent and manipulate hierarchy data.</para>
    /// </summary>
    public static class PredefinedNodeTypeDefinition
    {
        /// <summary>
        /// A constant value for device group.
        /// </summary>
        public const string DeviceGroupProperty = "uri:application-modules/power/model/attribute#devicegroup";

        /// <summary>
        /// A constant value for device name.
        /// </summary>
        public const string DeviceNameProperty = "uri:application-modules/power/model/attribute#devicename";

        /// <summary>
        /// Gets display name attribute.
        /// </summary>
        public static string DisplayName
        {
            get
            {
                // Read from resources on every access, so the result follows the current UI
                // culture.
                return FrameworkInterfaceResources.HierarchyTemplateDisplayName;
            }
        }

        /// <summary>
        /// Gets a collection of predefined node types.
        /// </summary>
        public static ICollection<NodeTypeDefinition> PredefinedNodeTypes
        {
            get
            {
                // The backing field is an array: Add and Remove throw NotSupportedException. Its
                // elements are built once at type initialization and shared by every caller. Their
                // localized names reflect the culture at that moment.
                return _predefinedNodeTypes;
            }
        }

        /// <summary>
        /// Gets the localized Device Group display name.
        /// </summary>
        public static string DeviceGroupDisplayName
        {
            get
            {
                return FrameworkInterfaceResources.HierarchyTemplateGroupDisplayName;
            }
        }

        /// <summary>
        /// Gets the localized Device Name display name.
        /// </summary>
        public static string DeviceNameDisplayName
        {
            get
            {
                return FrameworkInterfaceResources.HierarchyTemplateDeviceNameDisplayName;
            }
        }

        /// <summary>
        /// Gets the localized Full Name display name.
        /// </summary>
        public static string FullNameDisplayName
        {
            get
            {
                return FrameworkInterfaceResources.HierarchyTemplateFullNameDisplayName;
            }
        }

        /// <summary>
        /// Gets the localized Virtual Meter Node display name.
        /// </summary>
        public static string VirtualMeterNodeLocalizedDisplayName
        {
            get
            {
                return FrameworkInterfaceResources.HierarchyVirtualMeterDisplayNameText;
            }
        }

        /// <summary>
        /// Gets the default/phy-ident Virtual Meter Node Display Name.
        /// </summary>
        public static string VirtualMeterNodeDisplayName
        {
            get
            {
                // Deliberately not localized. RemoveVirtualMeterView and SetVirtualMeterView use
                // this text as the match key for the view. Changing it stops existing templates'
                // views from being recognized.
                return "Virtual Meter";
            }
        }

        /// <summary>
        /// Gets the localized display name for 'Virtual Meter Name' attribute.
        /// </summary>
        public static string VirtualMeterNameDisplayName
        {
            get
            {
                return FrameworkInterfaceResources.HierarchyTemplateVirtualMeterNameText;
            }
        }

        /// <summary>
        /// Gets the localized display name for 'Virtual Meter Name' attribute.
        /// </summary>
        public static string VirtualMeterNameChildNodeDisplayName
        {
            get
            {
                // Same resource as VirtualMeterNameDisplayName.
                return FrameworkInterfaceResources.HierarchyTemplateVirtualMeterNameText;
            }
        }

        /// <summary>
        /// Gets the localized display name for 'Sub-Meter' node type.
        /// </summary>
        public static string SubMeterNodeDisplayName
        {
            get
            {
                return FrameworkInterfaceResources.HierarchyTemplateSubMeterTypeNameText;
            }
        }

        /// <summary>
        /// Gets the localized display name for 'Sub Meter Name' attribute.
        /// </summary>
        public static string SubMeterNameDisplayName
        {
            get
            {
                return FrameworkInterfaceResources.HierarchyTemplateSubMeterNameText;
            }
        }

        /// <summary>
        /// Gets the localized display name for 'Sub Meter Name' attribute node within a child node.
        /// </summary>
        public static string SubMeterNameChildNodeDisplayName
        {
            get
            {
                // Same resource as SubMeterNameDisplayName.
                return FrameworkInterfaceResources.HierarchyTemplateSubMeterNameText;
            }
        }

        /// <summary>
        /// Gets the localized display name for 'Sub Meter Weight' attribute.
        /// </summary>
        public static string SubMeterWeightAttributeDisplayName
        {
            get
            {
                // Same resource as HierarchyNodeWeightDisplayName.
                return FrameworkInterfaceResources.HierarchyNodeWeightDisplayName;
            }
        }

        /// <summary>
        /// Indicates if a given <paramref name="nodeTypeDefinition"/>
        /// is of <paramref name="targetNodeType"/>. The comparison is made on the basis of URI.
        /// </summary>
        /// <param name="nodeTypeDefinition">Instance of <see cref="NodeTypeDefinition"/>.</param>
        /// <param name="targetNodeType">URI of the node type.</param>
        /// <returns><see langword="true"/> if node type of <paramref name="nodeTypeDefinition"/>
        /// matches passed <paramref name="targetNodeType"/>.</returns>
        public static bool IsNodeType(NodeTypeDefinition nodeTypeDefinition, string targetNodeType)
        {
            if (nodeTypeDefinition == null)
            {
                // A null definition is treated as "not this type" instead of throwing, so scans
                // over NodeTypes can pass entries unchecked.
                return false;
            }

            return IsNodeType(nodeTypeDefinition.Identifier, targetNodeType);
        }

        /// <summary>
        /// Determines if a URI represents a node type. This method is overloaded for validating a 
        /// <see cref="NodeTypeDefinition"/> instance, which automatically utilizes its
        /// <see cref="NodeTypeDefinition.Identifier"/> value. This
        /// method is typically only used for validating a URI that is not directly associated with an instance.
        /// </summary>
        /// <param name="nodeTypeIdentifier">URI of the node type.</param>
        /// <param name="targetNodeType">URI of the target node to check.</param>
        /// <returns>
        /// <see langword="true"/> if the <paramref name="nodeTypeIdentifier"/> are equal.
        /// </returns>
        public static bool IsNodeType(string nodeTypeIdentifier, string targetNodeType)
        {
            if (string.IsNullOrWhiteSpace(nodeTypeIdentifier))
            {
                // A null or blank identifier never matches, even if targetNodeType is also null or
                // blank.
                return false;
            }

            return Interfaces.NodeStore.NodeSchema.IsSameIdentifier(nodeTypeIdentifier, targetNodeType);
        }

        /// <summary>
        /// Checks if a given node type URI has a predefined type.
        /// </summary>
        /// <param name="nodeTypeIdentifier">URI to check.</param>
        /// <returns><see langword="true"/> if the URI represents a predefined type; otherwise <see langword="false"/>.</returns>
        public static bool IsPredefinedNodeType(string nodeTypeIdentifier)
        {
            // Exact, case-sensitive equality against the three predefined URIs. A null argument
            // matches nothing here.
            return _predefinedNodeTypes.Any(m => m.Identifier == nodeTypeIdentifier);
        }

        /// <summary>
        /// Gets a definition for a "device" <see cref="NodeTypeDefinition"/> instance.
        /// </summary>
        public static NodeTypeDefinition DeviceInstance
        {
            get
            {
                // A new instance on every access, so a template can own and modify it without
                // touching the cached copy in _predefinedNodeTypes.
                return new NodeTypeDefinition
                {
                    DisplayName = DisplayName,
                    Identifier = "uri:application-modules/power/model/type#device",
                    IsSystemDefined = true,
                    Attributes =
                    {
                        new NodePropertyDefinition
                        {
                            // This "name" attribute URI is shared with the virtual meter and
                            // sub-meter types. The type is identified by its own URI, not by
                            // attribute.
                            DataType = NodePropertyType.String,
                            DisplayName = FullNameDisplayName,
                            Identifier = "uri:application-modules/power/model/attribute#name",
                            IsSystemDefined = true
                        },
                        new NodePropertyDefinition
                        {
                            DataType = NodePropertyType.String,
                            DisplayName = DeviceGroupDisplayName,
                            Identifier = DeviceGroupProperty,
                            IsSystemDefined = true
                        },
                        new NodePropertyDefinition
                        {
                            DataType = NodePropertyType.String,
                            DisplayName = DeviceNameDisplayName,
                            Identifier = DeviceNameProperty,
                            IsSystemDefined = true
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Gets a definition of a "virtual meter" <see cref="NodeTypeDefinition"/> instance.
        /// </summary>
        public static NodeTypeDefinition VirtualMeterInstance
        {
            get
            {
                // Uses the fixed, non-localized name. The localized
                // VirtualMeterNodeLocalizedDisplayName is not used here.
                return new NodeTypeDefinition
                {
                    DisplayName = VirtualMeterNodeDisplayName,
                    Identifier = "uri:application-modules/power/model/type#virtualMeter",
                    IsSystemDefined = true,
                    
                    Attributes =
                    {
                        new NodePropertyDefinition
                        {
                            DataType = NodePropertyType.String,
                            DisplayName = FrameworkInterfaceResources.HierarchyTemplateVirtualMeterNameText,
                            Identifier = "uri:application-modules/power/model/attribute#name",
                            IsSystemDefined = false      // This needs to appear as a child in the virtual meter view.
                        }
                    },
                    References =
                    {
                        new NodeReferenceDefinition()
                        {
                            // Links a virtual meter to devices through the meteredBy relation,
                            // followed forward. The target must equal DeviceInstance's Identifier.
                            DisplayName = FrameworkInterfaceResources.HierarchyTemplateVirtualMeterChildDevicesNameText,
                            Identifier = "uri:application-modules/power/model/relation#meteredBy",
                            IsReverse = false,
                            TargetNodeTypeIdentifier = "uri:application-modules/power/model/type#device"
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Gets a definition of a "sub-meter" <see cref="NodeTypeDefinition"/> instance.
        /// </summary>
        public static NodeTypeDefinition SubMeterInstance
        {
            get
            {
                // Unlike the virtual meter, both attributes are system-defined. The weight is
                // declared with the String data type.
                return new NodeTypeDefinition
                {
                    DisplayName = FrameworkInterfaceResources.HierarchyTemplateSubMeterTypeNameText,
                    Identifier = "uri:application-modules/power/model/type#subMeter",
                    IsSystemDefined = true,
                    Attributes =
                    {
                        new NodePropertyDefinition
                        {
                            DataType = NodePropertyType.String,
                            DisplayName = FrameworkInterfaceResources.HierarchyTemplateSubMeterNameText,
                            Identifier = "uri:application-modules/power/model/attribute#name",
                            IsSystemDefined = true
                        },
                        new NodePropertyDefinition
                        {
                            DataType = NodePropertyType.String,
                            DisplayName = FrameworkInterfaceResources.HierarchyNodeWeightDisplayName,
                            Identifier = "uri:application-modules/power/model/attribute#weight",
                            IsSystemDefined = true
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Gets the display text for node weight.
        /// </summary>
        public static string HierarchyNodeWeightDisplayName
        {
            get
            {
                // Same resource as SubMeterWeightAttributeDisplayName.
                return FrameworkInterfaceResources.HierarchyNodeWeightDisplayName;
            }
        }

        /// <summary>
        /// Sets the predefined "Device" node type definition in the <paramref name="template"/>
        /// instance.
        /// </summary>
        /// <param name="template">Instance of <see cref="HierarchyTemplate"/>.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="template"/> is <see langword="null"/>.</exception>
        public static void SetDeviceNodeType(HierarchyTemplate template)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }

            // Remove first, so repeated calls never duplicate the type and any same-URI definition
            // from the template is replaced.
            RemoveDeviceNodeType(template);
            // Index 0: after this call the device type is always the first node type.
            template.NodeTypes.Insert(0, DeviceInstance);
        }

        /// <summary>
        /// Sets the predefined "Virtual Meter" node type definition in the <paramref name="template"/>
        /// instance.
        /// </summary>
        /// <param name="template">Instance of <see cref="HierarchyTemplate"/>.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="template"/> is <see langword="null"/>.</exception>
        public static void SetVirtualMeterNodeType(HierarchyTemplate template)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }

            RemoveVirtualMeterNodeType(template);
            // Appended last. SetSubMeterNodeType runs after this in Deserialize, so the sub-meter
            // type ends up after it.
            template.NodeTypes.Add(VirtualMeterInstance);
        }

        /// <summary>
        /// Sets the predefined "Sub Meter" node type definition in the <paramref name="template"/>
        /// instance.
        /// </summary>
        /// <param name="template">Instance of <see cref="HierarchyTemplate"/>.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="template"/> is <see langword="null"/>.</exception>
        public static void SetSubMeterNodeType(HierarchyTemplate template)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }

            RemoveSubMeterNodeType(template);
            // Appended last, after any other types already present.
            template.NodeTypes.Add(SubMeterInstance);
        }

        /// <summary>
        /// Removes a predefined "Device" <see cref="NodeTypeDefinition"/> from the <paramref name="template"/>
        /// instance.
        /// </summary>
        /// <param name="template">Instance of <see cref="HierarchyTemplate"/>.</param>
        /// <returns><see langword="true"/> if <paramref name="template"/> instance contained
        /// the have predefined "Device" node type which is removed; <see langword="false"/> if
        /// the instance did contain a predefined "Device" node type.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="template"/> is <see langword="null"/>.</exception>
        public static bool RemoveDeviceNodeType(HierarchyTemplate template)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }
            
            bool itemRemoved = false;
            // Walk backwards so RemoveAt does not shift entries not yet visited. Every match is
            // removed, not just the first. Example: [X, device, device] becomes [X] and returns
            // true.
            for (int i = template.NodeTypes.Count - 1; i >= 0; i--)
            {
                if (IsNodeType(template.NodeTypes[i], "uri:application-modules/power/model/type#device"))
                {
                    template.NodeTypes.RemoveAt(i);
                    itemRemoved = true;
                }
            }

            // True if at least one entry was removed. An empty NodeTypes returns false.
            return itemRemoved;
        }

        /// <summary>
        /// Removes a predefined "Virtual Meter" <see cref="NodeTypeDefinition"/> from the <paramref name="template"/>
        /// instance.
        /// </summary>
        /// <param name="template">Instance of <see cref="HierarchyTemplate"/>.</param>
        /// <returns><see langword="true"/> if <paramref name="template"/> instance contained
        /// the have predefined "Virtual Meter" node type which is removed; <see langword="false"/> if
        /// the instance did contain a predefined "Virtual Meter" node type.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="template"/> is <see langword="null"/>.</exception>
        public static bool RemoveVirtualMeterNodeType(HierarchyTemplate template)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }

            bool itemRemoved = false;
            // Backwards scan for the same reason as in RemoveDeviceNodeType. All matches are
            // removed.
            for (int i = template.NodeTypes.Count - 1; i >= 0; i--)
            {
                if (IsNodeType(template.NodeTypes[i], "uri:application-modules/power/model/type#virtualMeter"))
                {
                    template.NodeTypes.RemoveAt(i);
                    itemRemoved = true;
                }
            }

            return itemRemoved;
        }

        /// <summary>
        /// Removes a predefined "Sub Meter" <see cref="NodeTypeDefinition"/> from the <paramref name="template"/>
        /// instance.
        /// </summary>
        /// <param name="template">Instance of <see cref="HierarchyTemplate"/>.</param>
        /// <returns><see langword="true"/> if <paramref name="template"/> instance contained
        /// the have predefined "Sub Meter" node type which is removed; <see langword="false"/> if
        /// the instance did contain a predefined "Sub Meter" node type.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="template"/> is <see langword="null"/>.</exception>
        public static bool RemoveSubMeterNodeType(HierarchyTemplate template)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }

            bool itemRemoved = false;
            // Backwards scan removes every sub-meter entry without skipping neighbours.
            for (int i = template.NodeTypes.Count - 1; i >= 0; i--)
            {
                if (IsNodeType(template.NodeTypes[i], "uri:application-modules/power/model/type#subMeter"))
                {
                    template.NodeTypes.RemoveAt(i);
                    itemRemoved = true;
                }
            }

            return itemRemoved;
        }

        /// <summary>
        /// A list of node types that are predefined to the system.
        /// </summary>
        private static NodeTypeDefinition[] _predefinedNodeTypes = new NodeTypeDefinition[] 
        { 
            DeviceInstance, 
            SubMeterInstance,
            VirtualMeterInstance
        };
    }
}
