namespace SoftwareAlarms.Core.Resx {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class SoftwareAlarms_Core {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SoftwareAlarms_Core() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SoftwareAlarms.Core.Resx.SoftwareAlarms.Core", typeof(SoftwareAlarms_Core).Assembly);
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
        
        internal static string SAC_Active_Loss {
            get {
                return ResourceManager.GetString("SAC_Active_Loss", resourceCulture);
            }
        }
        
        internal static string SAC_Active_Off {
            get {
                return ResourceManager.GetString("SAC_Active_Off", resourceCulture);
            }
        }
        
        internal static string SAC_Active_Ok {
            get {
                return ResourceManager.GetString("SAC_Active_Ok", resourceCulture);
            }
        }
        
        internal static string SAC_Active_On {
            get {
                return ResourceManager.GetString("SAC_Active_On", resourceCulture);
            }
        }
        
        internal static string SAC_Active_Tripped {
            get {
                return ResourceManager.GetString("SAC_Active_Tripped", resourceCulture);
            }
        }
        
        internal static string SAC_AlarmEffect_BreakerStatus {
            get {
                return ResourceManager.GetString("SAC_AlarmEffect_BreakerStatus", resourceCulture);
            }
        }
        
        internal static string SAC_AlarmEffect_CommunicationStatus {
            get {
                return ResourceManager.GetString("SAC_AlarmEffect_CommunicationStatus", resourceCulture);
            }
        }
        
        internal static string SAC_AlarmEffect_Consumption_OverAir {
            get {
                return ResourceManager.GetString("SAC_AlarmEffect_Consumption_OverAir", resourceCulture);
            }
        }
        
        internal static string SAC_AlarmEffect_Consumption_OverElectricity {
            get {
                return ResourceManager.GetString("SAC_AlarmEffect_Consumption_OverElectricity", resourceCulture);
            }
        }
        
        internal static string SAC_AlarmEffect_Consumption_OverGas {
            get {
                return ResourceManager.GetString("SAC_AlarmEffect_Consumption_OverGas", resourceCulture);
            }
        }
        
        internal static string SAC_AlarmEffect_Consumption_OverSteam {
            get {
                return ResourceManager.GetString("SAC_AlarmEffect_Consumption_OverSteam", resourceCulture);
            }
        }
        
        internal static string SAC_AlarmEffect_Consumption_OverWater {
            get {
                return ResourceManager.GetString("SAC_AlarmEffect_Consumption_OverWater", resourceCulture);
            }
        }
        
        internal static string SAC_AlarmEffect_Demand_OverElectricity {
            get {
                return ResourceManager.GetString("SAC_AlarmEffect_Demand_OverElectricity", resourceCulture);
            }
        }
        
        internal static string SAC_AlarmEffect_OverCurrent {
            get {
                return ResourceManager.GetString("SAC_AlarmEffect_OverCurrent", resourceCulture);
            }
        }
        
        internal static string SAC_AlarmEffect_OverVoltage {
            get {
                return ResourceManager.GetString("SAC_AlarmEffect_OverVoltage", resourceCulture);
            }
        }
        
        internal static string SAC_AlarmEffect_UnderVoltage {
            get {
                return ResourceManager.GetString("SAC_AlarmEffect_UnderVoltage", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_CommLoss_Default {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_CommLoss_Default", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_Digital_BreakerStatusTripped {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_Digital_BreakerStatusTripped", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_Digital_Custom {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_Digital_Custom", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_Digital_Datalog_Custom {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_Digital_Datalog_Custom", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_EnergyManagement_Fixed_Consumption_Air {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_EnergyManagement_Fixed_Consumption_Air", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_EnergyManagement_Fixed_Consumption_Electricity {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_EnergyManagement_Fixed_Consumption_Electricity", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_EnergyManagement_Fixed_Consumption_Gas {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_EnergyManagement_Fixed_Consumption_Gas", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_EnergyManagement_Fixed_Consumption_Steam {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_EnergyManagement_Fixed_Consumption_Steam", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_EnergyManagement_Fixed_Consumption_Water {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_EnergyManagement_Fixed_Consumption_Water", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_EnergyManagement_Fixed_Demand_Electricity {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_EnergyManagement_Fixed_Demand_Electricity", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_EnergyManagement_Relative_Consumption_Air {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_EnergyManagement_Relative_Consumption_Air", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_EnergyManagement_Relative_Consumption_Electricity {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_EnergyManagement_Relative_Consumption_Electricity", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_EnergyManagement_Relative_Consumption_Gas {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_EnergyManagement_Relative_Consumption_Gas", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_EnergyManagement_Relative_Consumption_Steam {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_EnergyManagement_Relative_Consumption_Steam", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_EnergyManagement_Relative_Consumption_Water {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_EnergyManagement_Relative_Consumption_Water", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_EnergyManagement_Relative_Demand_Electricity {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_EnergyManagement_Relative_Demand_Electricity", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_Fixed_Custom {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_Fixed_Custom", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_Fixed_Datalog_Custom {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_Fixed_Datalog_Custom", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_Fixed_OverCurrent {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_Fixed_OverCurrent", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_Fixed_OverVoltageLL {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_Fixed_OverVoltageLL", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_Fixed_OverVoltageLN {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_Fixed_OverVoltageLN", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_Fixed_UnderVoltageLL {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_Fixed_UnderVoltageLL", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_Fixed_UnderVoltageLN {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_Fixed_UnderVoltageLN", resourceCulture);
            }
        }
        
        internal static string SAC_FilterDescription_Relative_Datalog_Custom {
            get {
                return ResourceManager.GetString("SAC_FilterDescription_Relative_Datalog_Custom", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_CommLoss_Default {
            get {
                return ResourceManager.GetString("SAC_FilterName_CommLoss_Default", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_Digital_BreakerStatusTripped {
            get {
                return ResourceManager.GetString("SAC_FilterName_Digital_BreakerStatusTripped", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_Digital_Custom {
            get {
                return ResourceManager.GetString("SAC_FilterName_Digital_Custom", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_Digital_Datalog_Custom {
            get {
                return ResourceManager.GetString("SAC_FilterName_Digital_Datalog_Custom", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_EnergyManagement_Fixed_Consumption_Air {
            get {
                return ResourceManager.GetString("SAC_FilterName_EnergyManagement_Fixed_Consumption_Air", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_EnergyManagement_Fixed_Consumption_Electricity {
            get {
                return ResourceManager.GetString("SAC_FilterName_EnergyManagement_Fixed_Consumption_Electricity", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_EnergyManagement_Fixed_Consumption_Gas {
            get {
                return ResourceManager.GetString("SAC_FilterName_EnergyManagement_Fixed_Consumption_Gas", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_EnergyManagement_Fixed_Consumption_Steam {
            get {
                return ResourceManager.GetString("SAC_FilterName_EnergyManagement_Fixed_Consumption_Steam", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_EnergyManagement_Fixed_Consumption_Water {
            get {
                return ResourceManager.GetString("SAC_FilterName_EnergyManagement_Fixed_Consumption_Water", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_EnergyManagement_Fixed_Demand_Electricity {
            get {
                return ResourceManager.GetString("SAC_FilterName_EnergyManagement_Fixed_Demand_Electricity", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_EnergyManagement_Relative_Consumption_Air {
            get {
                return ResourceManager.GetString("SAC_FilterName_EnergyManagement_Relative_Consumption_Air", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_EnergyManagement_Relative_Consumption_Electricity {
            get {
                return ResourceManager.GetString("SAC_FilterName_EnergyManagement_Relative_Consumption_Electricity", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_EnergyManagement_Relative_Consumption_Gas {
            get {
                return ResourceManager.GetString("SAC_FilterName_EnergyManagement_Relative_Consumption_Gas", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_EnergyManagement_Relative_Consumption_Steam {
            get {
                return ResourceManager.GetString("SAC_FilterName_EnergyManagement_Relative_Consumption_Steam", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_EnergyManagement_Relative_Consumption_Water {
            get {
                return ResourceManager.GetString("SAC_FilterName_EnergyManagement_Relative_Consumption_Water", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_EnergyManagement_Relative_Demand_Electricity {
            get {
                return ResourceManager.GetString("SAC_FilterName_EnergyManagement_Relative_Demand_Electricity", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_Fixed_Custom {
            get {
                return ResourceManager.GetString("SAC_FilterName_Fixed_Custom", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_Fixed_Datalog_Custom {
            get {
                return ResourceManager.GetString("SAC_FilterName_Fixed_Datalog_Custom", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_Fixed_OverCurrent {
            get {
                return ResourceManager.GetString("SAC_FilterName_Fixed_OverCurrent", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_Fixed_OverVoltageLL {
            get {
                return ResourceManager.GetString("SAC_FilterName_Fixed_OverVoltageLL", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_Fixed_OverVoltageLN {
            get {
                return ResourceManager.GetString("SAC_FilterName_Fixed_OverVoltageLN", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_Fixed_UnderVoltageLL {
            get {
                return ResourceManager.GetString("SAC_FilterName_Fixed_UnderVoltageLL", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_Fixed_UnderVoltageLN {
            get {
                return ResourceManager.GetString("SAC_FilterName_Fixed_UnderVoltageLN", resourceCulture);
            }
        }
        
        internal static string SAC_FilterName_Relative_Datalog_Custom {
            get {
                return ResourceManager.GetString("SAC_FilterName_Relative_Datalog_Custom", resourceCulture);
            }
        }
        
        internal static string SAC_Grouping_CurrentMonitor {
            get {
                return ResourceManager.GetString("SAC_Grouping_CurrentMonitor", resourceCulture);
            }
        }
        
        internal static string SAC_Grouping_Demand {
            get {
                return ResourceManager.GetString("SAC_Grouping_Demand", resourceCulture);
            }
        }
        
        internal static string SAC_Grouping_Diagnostic {
            get {
                return ResourceManager.GetString("SAC_Grouping_Diagnostic", resourceCulture);
            }
        }
        
        internal static string SAC_Grouping_EnergyManagement {
            get {
                return ResourceManager.GetString("SAC_Grouping_EnergyManagement", resourceCulture);
            }
        }
        
        internal static string SAC_Grouping_PowerQuality {
            get {
                return ResourceManager.GetString("SAC_Grouping_PowerQuality", resourceCulture);
            }
        }
        
        internal static string SAC_Grouping_Protection {
            get {
                return ResourceManager.GetString("SAC_Grouping_Protection", resourceCulture);
            }
        }
        
        internal static string SAC_Grouping_UserDefined {
            get {
                return ResourceManager.GetString("SAC_Grouping_UserDefined", resourceCulture);
            }
        }
    }
}
