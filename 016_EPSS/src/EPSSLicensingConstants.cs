namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// This class provides constant variables that will be used for different
    /// types of licensing within this project
    /// </summary>
    public class EPSSLicensingConstants
    {
        /// <summary>
        /// Generator Capacity Feature ID
        /// </summary>
        public const string GeneratorCapacityFeatureId = "IE7_Generator_Capacity";

        /// <summary>
        /// Generator Activity Feature ID
        /// </summary>
        public const string GeneratorActivityFeatureId = "IE7_Generator_Activity";

        /// <summary>
        /// Generator Load Summary Feature ID
        /// </summary>
        public const string GeneratorLoadSummaryFeatureId = "IE7_Generator_Load_Summary";

        /// <summary>
        /// Generator BatteryHealth Feature ID
        /// </summary>
        public const string GeneratorBatteryHealthFeatureId = "IE7_Gen_BatteryHealth";

        /// <summary>
        /// Generator Battery Health Export Feature Id
        /// </summary>
        public const string GeneratorBatteryHealthExportFeatureId = "IE7_Gen_BatteryHealth_Export";

        /// <summary>
        /// Equipment Capacity Reports Feature ID
        /// </summary>
        public const string EquipmentCapacityFeatureId = "IE7_Equipment_Capacity";

        /// <summary>
        /// EPSS Feature ID
        /// </summary>
        public const string EpssFeatureId = "IE7_EPSS";

        /// <summary>
        /// UPS Battery Health Summary Feature ID
        /// </summary>
        public const string UpsBatteryHealthFeatureId = "IE7_UPS_Battery_Health";

        /// <summary>
        /// UPS Auto Test Feature ID
        /// </summary>
        public const string UpsAutoTestFeatureId = "IE7_UPS_Auto_Test";
    }
}
