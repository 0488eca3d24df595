using System;
using System.Collections.ObjectModel;
using DraveDex.Cloud.Core;

#if CODE_ANALYSIS
using System.Diagnostics.CodeAnalysis;
#endif

namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    /// Encapsulates feature license information and allows consumers to check for specific feature support.
    /// </summary>
    /// <remarks>The contents of this
    /// class should not be considered to be static; to ensure that the information is current, call the
    /// <see cref="Refresh"/> method prior to requesting any license information.</remarks>
    /// <exception cref="InvalidOperationException">Thrown if license information is not available.</exception>
    public class PmeLicense
    {
        #region Constants and Fields

        private const string FEATURE_NAME = "PSW_Cloud_Agent";
        private const string LOG_TARGET = "Cloud Licensing";

        private ReadOnlyDictionary<string, string> _licenseInfo;

        // NOTE: readonly field and constant need to be initialized in the same order
        private const int VENDOR_STRING = 0;
        private readonly string[] _keys = new[] { "VendorString" };

        private static readonly SingleMessageLogger SingleLogger = new SingleMessageLogger(LOG_TARGET);

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PmeLicense"/> class and loads the license information.
        /// </summary>
        public PmeLicense()
        {
            Refresh();
        }

        #region Exposed Properties

        /// <summary>
        /// License feature set information for the specified license.
        /// </summary>
        public ReadOnlyDictionary<string, string> LicenseInfo
        {
            get
            {
                // Load license info if it does not already exist.
                if (_licenseInfo == null)
                {
                    Refresh();
                }
                return _licenseInfo;
            }
        }

        /// <summary>Vendor-defined string containing license support</summary>
        /// <remarks><para>In addition to the actual value of this property, this method can also throw several exceptions:
        /// <list type="bullet">
        /// <item><description><see cref="InvalidOperationException"/> if the license information is unavailable. This generally means that the application is not
        /// executing in 32-bit mode, in which case no license information will be available.</description></item>
        /// </list>
        /// </para></remarks>
        public string VendorString
        {
            get { return GetLicenseValue(VENDOR_STRING); }
        }

        /// <summary>Returns the value from the license for a given key</summary>
        /// <param name="keyIndex">Location of the key in the private array.</param>
        /// <param name="throwIfMissing">Whether to throw an exception if the vendor string is not found. <para>
        ///     Optional. Default is <c>true</c>, which throws an exception.</para></param>
        /// <returns>Value associated with the key, or <c>null</c>.</returns>
        private string GetLicenseValue(int keyIndex, bool throwIfMissing = true)
        {
            if (LicenseInfo == null)
            {
                if (throwIfMissing)
                {
                    throw new InvalidOperationException("Licensing information is not available.");
                }
                return null;
            }

            if (keyIndex >= _keys.Length)
            {
                if (throwIfMissing)
                {
                    throw new ArgumentException(string.Format("Key index ({0}) refers to a value that does not exist.", keyIndex), "keyIndex");
                }
                return null;
            }

            string key = _keys[keyIndex];
            string value;
            bool keyFound = LicenseInfo.TryGetValue(key, out value);

            // If key was not found and it is necessary, throw exception
            if (!keyFound)
            {
                if (throwIfMissing)
                {
                    throw new ArgumentException(string.Format("Specified key {0} is not present in the licensing information.", key));
                }
                return null;
            }

            // Key was found, so return the value
            return value;
        }

        /// <summary> Determines if the current licenses key supports a named feature. </summary>
        /// <returns>True or False if feature is supported.</returns>
        #if CODE_ANALYSIS
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        #endif
        public bool IsAvailable
        {
            get
            {
                return Licensing.IsFeatureActivated(FEATURE_NAME);
            }
        }

        /// <summary>
        /// Manually refreshes the license information.
        /// </summary>
        #if CODE_ANALYSIS
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        #endif
        public bool Refresh()
        {
            try
            {
                _licenseInfo = Licensing.GetFeatureInfo(FEATURE_NAME);
                SingleLogger.Reset();
                return true;
            }
            catch (Exception e)
            {
                string msg = string.Format("A problem occurred reading license information: {0}", e.Message);
                SingleLogger.WriteInformation(msg, e);
                _licenseInfo = null;
            }
            return false;
        }

        #endregion

        #region Helper Methods

        private static Licensing.ILicenseManager Licensing
        {
            get
            {
                // 64 bit licensing is not supported.
                if (Environment.Is64BitProcess)
                {
                    throw new InvalidOperationException("Licensing information cannot be accessed from a 64bit process.");
                }

                return global::Licensing.LicenseManagerFactory.Instance;
            }
        }
        #endregion
    }
}
