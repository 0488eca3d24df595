/*
 * Configuration collection of RetrySettings elements keyed by their Name, so entries can be looked
 * up by that name.
 */
using System.Configuration;

namespace Framework.Common.ClientServices
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface")]
    [ConfigurationCollection(typeof(RetrySettings))]
    public class RetrySettingsCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new RetrySettings();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((RetrySettings)element).Name;
        }

        /// <summary>
        /// Returns null rather than throwing when no element has the given name.
        /// RetrySettingsManager turns that null into a configuration error.
        /// </summary>
        public RetrySettings TryGet(string retrySettingsName)
        {
            return (RetrySettings)BaseGet(retrySettingsName);
        }
    }
}
