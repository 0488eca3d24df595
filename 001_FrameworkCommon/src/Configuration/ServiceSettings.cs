/*
 * Wraps a per-host-instance name/value collection of settings and falls back to the process's
 * AppSettings on lookup. One instance can be stored as data on an AppDomain so that code in that
 * domain can fetch it. SetInstance must have run for the current domain before GetInstance is
 * called, or GetInstance throws ModuleException. Writes go only to the wrapped collection and
 * never to AppSettings.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Framework.Common.Configuration
{
    using Exceptions;

    [Serializable]
    public class ServiceSettings
    {
        private const string SERVICE_HOST_INSTANCE_CONFIGURATION = "ServiceHostInstanceConfiguration";

        private const string SERVICE_URI_SETTING_KEY = "ServiceUri";

        /// <summary>
        /// Held by reference, so Uri's setter changes the caller's collection; the constructor does
        /// not check it for null.
        /// </summary>
        private readonly NameValueCollection _HostInstanceConfiguration;

        public ServiceSettings(NameValueCollection hostInstanceConfiguration)
        {
            _HostInstanceConfiguration = hostInstanceConfiguration;
        }

        [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings")]
        public string Uri
        {
            // Reads only the host-instance collection, with no AppSettings fallback, and yields
            // null when the key is absent.
            get { return _HostInstanceConfiguration[SERVICE_URI_SETTING_KEY]; }
            set { AddOrUpdateValueForKey(SERVICE_URI_SETTING_KEY, value); }
        }

        /// <summary>
        /// Returns the value in settings for the specified key, or in AppSettings if not overridden for this configuration
        /// </summary>
        public string this[string key]
        {
            get
            {
                string value = string.Empty;

                // Membership is tested ignoring case.
                if (_HostInstanceConfiguration.AllKeys.Contains(key, StringComparer.InvariantCultureIgnoreCase))
                {
                    value = _HostInstanceConfiguration[key];
                }

                // An empty value counts as missing: a host entry of "" still falls through to
                // AppSettings, and if neither source has the key the result is the empty string.
                if (string.IsNullOrEmpty(value))
                {
                    if (ConfigurationManager.AppSettings.AllKeys.Contains(key, StringComparer.InvariantCultureIgnoreCase))
                    {
                        value = ConfigurationManager.AppSettings[key];
                    }
                }

                return value;
            }
        }


        #region Application Specific Service Host Instance Configuration

        /// <summary>
        /// Retrieves service host instance configuration for this application, as stored within the current app domain
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "ServiceHostInstanceConfiguration")]
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "ServiceHostEnvironment")]
        public static ServiceSettings GetInstance()
        {
            // The as cast gives null both when nothing is stored under the key and when the stored
            // object is another type; both cases throw below.
            var serviceHostInstanceConfiguration = AppDomain.CurrentDomain.GetData(SERVICE_HOST_INSTANCE_CONFIGURATION) as ServiceSettings;

            if (serviceHostInstanceConfiguration == null)
            {
                throw new ModuleException(String.Format("Could not retrieve Service Host Instance configuration from Application Domain with data key '{0}'", SERVICE_HOST_INSTANCE_CONFIGURATION));
            }

            return serviceHostInstanceConfiguration;
        }

        public static void SetInstance(AppDomain targetDomain, ServiceSettings settings)
        {
            if(targetDomain == null)
            {
                throw new ArgumentNullException("targetDomain");
            }

            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            // Replaces any object already stored under this key. GetInstance reads only the
            // current domain, so it finds this value only when targetDomain is the domain it runs
            // in.
            targetDomain.SetData(SERVICE_HOST_INSTANCE_CONFIGURATION, settings);
        }

        private void AddOrUpdateValueForKey(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Cannot add key to Service Settings with null/empty value", "key");
            }

            // This check is case-sensitive, unlike the indexer's lookup; Add runs when no
            // exact-case key is found.
            if (_HostInstanceConfiguration.AllKeys.Contains(key))
            {
                _HostInstanceConfiguration[key] = value;
            }
            else
            {
                _HostInstanceConfiguration.Add(key, value); 
            }
        }
        #endregion
    }
}
