namespace AlarmFramework.Providers.Resx
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Resources;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    internal class AlarmFrameworkProviders
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AlarmFrameworkProviders()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                ResourceManager resourceManager;
                if (AlarmFrameworkProviders.resourceMan == null)
                {
                    AlarmFrameworkProviders.resourceMan = new ResourceManager("AlarmFramework.Providers.Resx.AlarmFrameworkProviders", typeof(AlarmFrameworkProviders).Assembly);
                }
                resourceManager = AlarmFrameworkProviders.resourceMan;
                return resourceManager;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return AlarmFrameworkProviders.resourceCulture;
            }
            set
            {
                AlarmFrameworkProviders.resourceCulture = value;
            }
        }

        internal static string Placeholder
        {
            get
            {
                return AlarmFrameworkProviders.ResourceManager.GetString("Placeholder", AlarmFrameworkProviders.resourceCulture);
            }
        }
    }
}
