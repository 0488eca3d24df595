/*
 * Reads the UPS battery health texts by key from the resource set embedded in this assembly. Each
 * property read looks its text up again, in the culture held by Culture. A key missing from the
 * set gives null. The Format texts hold a {0} placeholder, to be filled with string.Format.
 */
namespace JaldeMex.Power.Solutions.EPSS.View.Provider.Resources
{
    using System.Globalization;
    using System.Resources;

    /// <summary>The texts of the UPS battery health analysis (UpsBatteryHealthResources.resx).</summary>
    internal static class UpsBatteryHealthResources
    {
        /// <summary>
        /// The base name must equal the namespace and name of the embedded .resources file, or
        /// every lookup throws MissingManifestResourceException.
        /// </summary>
        private static readonly ResourceManager Manager =
            new ResourceManager("JaldeMex.Power.Solutions.EPSS.View.Provider.Resources.UpsBatteryHealthResources", typeof(UpsBatteryHealthResources).Assembly);

        /// <summary>
        /// Left null, ResourceManager uses the current UI culture. Once set, being static, it
        /// applies to every text of this class on all threads.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        internal static string RefWaveformDropNotFoundMessage => Manager.GetString("RefWaveformDropNotFoundMessage", Culture);

        internal static string RefWaveformRecoveryNotFoundMessage => Manager.GetString("RefWaveformRecoveryNotFoundMessage", Culture);

        internal static string CompWaveformDropNotFoundMessage => Manager.GetString("CompWaveformDropNotFoundMessage", Culture);

        /// <summary>{0}: the recovery target value.</summary>
        internal static string CompWaveformRecoveryNotFoundMessageFormat => Manager.GetString("CompWaveformRecoveryNotFoundMessageFormat", Culture);

        /// <summary>{0}: by how many percent the drop is deeper.</summary>
        internal static string CompWaveformDropMoreThanRefWaveformDropMessageFormat => Manager.GetString("CompWaveformDropMoreThanRefWaveformDropMessageFormat", Culture);

        /// <summary>{0}: by how many milliseconds the recovery is longer.</summary>
        internal static string CompWaveformRecoveryMoreThanRefWaveformRecoveryMessageFormat => Manager.GetString("CompWaveformRecoveryMoreThanRefWaveformRecoveryMessageFormat", Culture);

        internal static string CompWaveformDropAndRecoveryGreaterThanRefWaveformDropAndRecoveryMessage =>
            Manager.GetString("CompWaveformDropAndRecoveryGreaterThanRefWaveformDropAndRecoveryMessage", Culture);
    }
}
