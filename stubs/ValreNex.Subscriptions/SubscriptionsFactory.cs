// Stand-in for the maker's ValreNex.Subscriptions library. The product keeps subscriptions and their
// schedules in its database; this stand-in keeps them in the XML file that the setting
// SubscriptionStoreFile names (relative to the program's folder), so that every process sees them.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace ValreNex.Subscriptions
{
    public class SubscriptionsFactory
    {
        private static readonly object s_Lock = new object();

        private SubscriptionsFactory()
        {
        }

        /// <summary>Whether SQL Server Agent runs the schedules (setting UsingSqlServerAgentScheduler) rather than the ScheduleOperator.</summary>
        public static bool UsingSqlServerAgentScheduler
        {
            get
            {
                bool value;
                return bool.TryParse(ConfigurationManager.AppSettings["UsingSqlServerAgentScheduler"], out value) && value;
            }
        }

        public static string StoreFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            ConfigurationManager.AppSettings["SubscriptionStoreFile"] ?? "Subscriptions.xml");

        public static SubscriptionsFactory GetSubscriptionsFactory()
        {
            return new SubscriptionsFactory();
        }

        public Subscription GetSubscription(int subscriptionId)
        {
            return Load().Subscriptions.FirstOrDefault(s => s.SubscriptionId == subscriptionId);
        }

        public void DeleteSubscription(int subscriptionId)
        {
            Update(store =>
            {
                store.Subscriptions.RemoveAll(s => s.SubscriptionId == subscriptionId);
                store.Schedules.RemoveAll(s => s.SubscriptionId == subscriptionId);
            });
        }

        public static void DeleteSubscriptionSchedule(Guid scheduleId)
        {
            Update(store => store.Schedules.RemoveAll(s => s.ScheduleId == scheduleId));
        }

        private static void Update(Action<SubscriptionStore> change)
        {
            lock (s_Lock)
            {
                var store = Load();
                change(store);
                using (var stream = File.Create(StoreFile))
                {
                    new XmlSerializer(typeof(SubscriptionStore)).Serialize(stream, store);
                }
            }
        }

        private static SubscriptionStore Load()
        {
            if (!File.Exists(StoreFile))
            {
                return new SubscriptionStore();
            }
            using (var stream = File.OpenRead(StoreFile))
            {
                return (SubscriptionStore)new XmlSerializer(typeof(SubscriptionStore)).Deserialize(stream);
            }
        }
    }

    [XmlRoot("SubscriptionStore")]
    public class SubscriptionStore
    {
        public List<Subscription> Subscriptions { get; set; } = new List<Subscription>();

        public List<SubscriptionSchedule> Schedules { get; set; } = new List<SubscriptionSchedule>();
    }
}
