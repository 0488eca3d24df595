namespace Framework.Common.ServiceModel
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ServiceModelResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ServiceModelResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Framework.Common.ServiceModel.ServiceModelResources", typeof(ServiceModelResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Communication_ConfigurationServiceClass_1 {
            get {
                return ResourceManager.GetString("Communication_ConfigurationServiceClass_1", resourceCulture);
            }
        }
        
        internal static string Communication_ConfigurationServiceInstance_1 {
            get {
                return ResourceManager.GetString("Communication_ConfigurationServiceInstance_1", resourceCulture);
            }
        }
        
        internal static string Communication_ConfigurationServiceInterface_1 {
            get {
                return ResourceManager.GetString("Communication_ConfigurationServiceInterface_1", resourceCulture);
            }
        }
        
        internal static string Communication_ContractCannotBeResolved_1 {
            get {
                return ResourceManager.GetString("Communication_ContractCannotBeResolved_1", resourceCulture);
            }
        }
        
        internal static string Communication_InvalidAssemblyQualifiedName_1 {
            get {
                return ResourceManager.GetString("Communication_InvalidAssemblyQualifiedName_1", resourceCulture);
            }
        }
        
        internal static string Communication_OpeningChannelError_2 {
            get {
                return ResourceManager.GetString("Communication_OpeningChannelError_2", resourceCulture);
            }
        }
        
        internal static string Communication_StartingService_0 {
            get {
                return ResourceManager.GetString("Communication_StartingService_0", resourceCulture);
            }
        }
        
        internal static string Communication_StoppingService_0 {
            get {
                return ResourceManager.GetString("Communication_StoppingService_0", resourceCulture);
            }
        }
        
        internal static string EndpointConfiguration_MexNotCompatibleWithWebHttp {
            get {
                return ResourceManager.GetString("EndpointConfiguration_MexNotCompatibleWithWebHttp", resourceCulture);
            }
        }
        
        internal static string ServiceHost_CouldNotRetrieveEnvironmentInformation_1 {
            get {
                return ResourceManager.GetString("ServiceHost_CouldNotRetrieveEnvironmentInformation_1", resourceCulture);
            }
        }
        
        internal static string ServiceHost_StartingWebService_3 {
            get {
                return ResourceManager.GetString("ServiceHost_StartingWebService_3", resourceCulture);
            }
        }
        
        internal static string ServiceHost_StartingWorkerService_2 {
            get {
                return ResourceManager.GetString("ServiceHost_StartingWorkerService_2", resourceCulture);
            }
        }
        
        internal static string ServiceHost_StatusWebService_3 {
            get {
                return ResourceManager.GetString("ServiceHost_StatusWebService_3", resourceCulture);
            }
        }
        
        internal static string ServiceHost_StatusWorkerService_3 {
            get {
                return ResourceManager.GetString("ServiceHost_StatusWorkerService_3", resourceCulture);
            }
        }
        
        internal static string UriAssistant_InvalidPort_1 {
            get {
                return ResourceManager.GetString("UriAssistant_InvalidPort_1", resourceCulture);
            }
        }
        
        internal static string UriAssistant_UriDidNotMatchExpectedFormat_1 {
            get {
                return ResourceManager.GetString("UriAssistant_UriDidNotMatchExpectedFormat_1", resourceCulture);
            }
        }
    }
}
