namespace Framework.Interfaces.Hierarchy
{
    using System;

    /// <summary>
    /// Determines node hierarchy views that is predefined to the system.
    /// </summary>
    public static class PredefinedViewDefinition
    {
        /// <summary>
        /// Sets predefined "Virtual Meter" view definition.
        /// </summary>
        /// <param name="template">Instance of <see cref="HierarchyTemplate"/>.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="template"/> is <see langword="null"/>.</exception>
        public static void SetVirtualMeterView(HierarchyTemplate template)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }

            // Remove first, so repeated calls leave exactly one virtual meter view.
            RemoveVirtualMeterView(template);

            // Setup the basic Virtual Meter presentation. This provides the devices that are part of the
            // meter.
            var virtualMeterView = new HierarchyView();
            // The fixed, non-localized name is the key RemoveVirtualMeterView matches on.
            virtualMeterView.DisplayName = PredefinedNodeTypeDefinition.VirtualMeterNodeDisplayName;
            // Must equal VirtualMeterInstance's Identifier. The view has no values or relations of
            // its own.
            virtualMeterView.RootNodeTypeIdentifier = "uri:application-modules/power/model/type#virtualMeter";
            // Appended after all views already in the template.
            template.Views.Add(virtualMeterView);
        }

        /// <summary>Removes predefined "Virtual Meter" view definition from the <paramref name="template"/> instance.</summary>
        /// <param name="template">Instance of <see cref="HierarchyTemplate"/>.</param>
        /// <returns><see langword="true"/> if <paramref name="template"/> instance contained
        /// the have predefined "Virtual Meter" view definition which is removed; 
        /// <see langword="false"/> if the instance did contain a predefined "Virtual Meter"
        /// view defintion.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="template"/> is <see langword="null"/>.</exception>
        public static bool RemoveVirtualMeterView(HierarchyTemplate template)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }

            bool itemRemoved = false;
            // Backwards scan so RemoveAt does not skip entries. Every matching view is removed.
            for (int i = template.Views.Count - 1; i >= 0; i--)
            {
                // Match is on display name only, using exact, case-sensitive equality. A user view
                // with this name is removed whatever its root type. A null name never matches.
                if (template.Views[i].DisplayName == PredefinedNodeTypeDefinition.VirtualMeterNodeDisplayName)
                {
                    template.Views.RemoveAt(i);
                    itemRemoved = true;
                }
            }

            return itemRemoved;
        }
    }
}
