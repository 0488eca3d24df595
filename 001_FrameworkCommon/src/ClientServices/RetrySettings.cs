/*
 * Configuration element for one named retry policy. Its name is the key within the collection, and
 * it carries a maximum attempt count and a sleep time in seconds, all read and written through the
 * base element's property bag.
 */
using System.Configuration;

namespace Framework.Common.ClientServices
{
    public class RetrySettings : ConfigurationElement
    {
        private const string RETRY_NAME = "name";
        private const string SLEEP_TIME = "sleepTimeInSeconds";
        private const string MAX_RETRY_ATTEMPTS = "maxRetryAttempts";

        [ConfigurationProperty(RETRY_NAME, IsRequired = true, IsKey = true, DefaultValue = "")]
        public string Name
        {
            get { return (string)base[RETRY_NAME]; }
            set { base[RETRY_NAME] = value; }
        }

        /// <summary>
        /// The defaults of 10 attempts and 8 seconds apply to instances built in code. Because
        /// IsRequired is set, each attribute must be present in the configuration file.
        /// </summary>
        [ConfigurationProperty(MAX_RETRY_ATTEMPTS, IsRequired = true, IsKey = false, DefaultValue = 10)]
        public int MaxRetryAttempts
        {
            get { return (int)base[MAX_RETRY_ATTEMPTS]; }
            set { base[MAX_RETRY_ATTEMPTS] = value; }
        }

        [ConfigurationProperty(SLEEP_TIME, IsRequired = true, IsKey = false, DefaultValue = 8)]
        public int SleepTimeInSeconds
        {
            get { return (int)base[SLEEP_TIME]; }
            set { base[SLEEP_TIME] = value; }
        }
    }
}
