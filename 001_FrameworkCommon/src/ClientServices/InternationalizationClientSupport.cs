namespace Framework.Common.ClientServices
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Threading;
    using Interfaces.Internationalization;

    /// <summary>
    /// Sets the culture of work a service does for its callers to the system's internationalization settings.
    /// </summary>
    public static class InternationalizationClientSupport
    {
        /// <summary>
        /// Sets the current thread's UI culture to the default display language and its culture to the default region of the
        /// internationalization service; where the service cannot be reached or names neither, the thread keeps its cultures.
        /// </summary>
        public static void SetCurrentThreadCulture()
        {
            InternationalizationSettings settings;
            // Any failure while resolving or calling the service is traced and the method returns,
            // leaving both thread cultures as they were.
            try
            {
                using (var factory = new ServiceFactory("Internationalization Client Support"))
                {
                    settings = factory.ResolveService<IInternationalizationService>().GetDefaultSettings();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Could not read the internationalization settings: " + ex.Message, "InternationalizationClientSupport");
                return;
            }

            // Null settings or a null section behave the same as an empty name: that culture is
            // not touched.
            string language = settings?.LanguageSettings?.DisplayLanguageSpecifier;
            if (!string.IsNullOrEmpty(language))
            {
                // GetCultureInfo throws CultureNotFoundException for an unknown name. That
                // exception is not caught here, unlike service failures. The UI culture and the
                // culture are set independently, so one may change without the other.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(language);
            }

            string region = settings?.RegionalSettings?.DisplayRegionSpecifier;
            if (!string.IsNullOrEmpty(region))
            {
                Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(region);
            }
        }
    }
}
