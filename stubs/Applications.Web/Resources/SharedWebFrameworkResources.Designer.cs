// Stand-in for the maker's web framework (Applications.Web): the strongly typed class of its shared web resources
// (SharedWebFrameworkResources.resx beside this file), in the form the resource designer generates.
namespace Applications.Web.Resources
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Resources;
    using System.Runtime.CompilerServices;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    [CompilerGenerated]
    public class SharedWebFrameworkResources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SharedWebFrameworkResources()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new ResourceManager("Applications.Web.Resources.SharedWebFrameworkResources", typeof(SharedWebFrameworkResources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An error occurred.
        /// </summary>
        public static string Application_AnErrorOccurred
        {
            get
            {
                return ResourceManager.GetString("Application_AnErrorOccurred", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The application could not be loaded. See the diagnostic log for details..
        /// </summary>
        public static string Application_CouldNotLoadMessage
        {
            get
            {
                return ResourceManager.GetString("Application_CouldNotLoadMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Could not load the application.
        /// </summary>
        public static string Application_CouldNotLoadTitle
        {
            get
            {
                return ResourceManager.GetString("Application_CouldNotLoadTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to You do not have the privilege to use this application. Contact your system administrator..
        /// </summary>
        public static string Application_NotAuthorizedMessage
        {
            get
            {
                return ResourceManager.GetString("Application_NotAuthorizedMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Not authorized.
        /// </summary>
        public static string Application_NotAuthorizedTitle
        {
            get
            {
                return ResourceManager.GetString("Application_NotAuthorizedTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to This application is not licensed. Contact your system administrator..
        /// </summary>
        public static string Application_NotLicensedMessage
        {
            get
            {
                return ResourceManager.GetString("Application_NotLicensedMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Not licensed.
        /// </summary>
        public static string Application_NotLicensedTitle
        {
            get
            {
                return ResourceManager.GetString("Application_NotLicensedTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to See the diagnostic log for details..
        /// </summary>
        public static string Application_SeeTheDiagnosticLogForDetails
        {
            get
            {
                return ResourceManager.GetString("Application_SeeTheDiagnosticLogForDetails", resourceCulture);
            }
        }
    }
}
