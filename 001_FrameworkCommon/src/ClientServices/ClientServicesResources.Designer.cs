namespace Framework.Common.ClientServices {
    using System;
    
    
    /// <summary>
    ///   Provides strongly-typed, globalized access to strings embedded within this assembly.
    /// </summary>
    // StronglyTypedResourceBuilder automatically generated this class.
    // To add or remove a member, edit your .ResX file, then rerun StronglyTypedResourceBuilder or recompile Visual Studio project.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ClientServicesResources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ClientServicesResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Framework.Common.ClientServices.ClientServicesResources", typeof(ClientServicesResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attempting {0} of {1}, Sleep Seconds Between Attempts: {2}, Action: {3}.
        /// </summary>
        internal static string Retry_ActionFunctionExecutionError_3 {
            get {
                return ResourceManager.GetString("Retry_ActionFunctionExecutionError_3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DoesExceptionSupportRetry.
        /// </summary>
        internal static string Retry_DoesExceptionSupportRetry {
            get {
                return ResourceManager.GetString("Retry_DoesExceptionSupportRetry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} {1} Inner Exception Message {2}.
        /// </summary>
        internal static string Retry_ErrorOccurred {
            get {
                return ResourceManager.GetString("Retry_ErrorOccurred", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Action/Function: {0}, Executing New Try..
        /// </summary>
        internal static string Retry_ExecutingActionFunction_1 {
            get {
                return ResourceManager.GetString("Retry_ExecutingActionFunction_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attempting {0} of {1}, Sleep Seconds Between Attempts: {2}.
        /// </summary>
        internal static string Retry_Status {
            get {
                return ResourceManager.GetString("Retry_Status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error Getting RetrySettings From RetrySettingsManager: {0}.
        /// </summary>
        internal static string RetrySettingsManager_ErrorGettingRetrySettings_1 {
            get {
                return ResourceManager.GetString("RetrySettingsManager_ErrorGettingRetrySettings_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RetrySettings Not Found For: {0}.
        /// </summary>
        internal static string RetrySettingsManager_RetrySettingsNotFound_1 {
            get {
                return ResourceManager.GetString("RetrySettingsManager_RetrySettingsNotFound_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RetrySettings Section Not Found Within Configuration File..
        /// </summary>
        internal static string RetrySettingsManager_RetrySettingsSectionNotFound_1 {
            get {
                return ResourceManager.GetString("RetrySettingsManager_RetrySettingsSectionNotFound_1", resourceCulture);
            }
        }
    }
}
