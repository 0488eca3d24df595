// Stand-in for the maker's ValreNex.Subscriptions library: a report subscription as its store keeps it.
using System;

namespace ValreNex.Subscriptions
{
    public class Subscription
    {
        public int SubscriptionId { get; set; }

        public string ReportName { get; set; }

        /// <summary>The mail addresses the report goes to, separated by commas.</summary>
        public string Recipients { get; set; }

        public DateTime ExpirationDateUtc { get; set; }
    }

    /// <summary>A schedule that triggers a subscription.</summary>
    public class SubscriptionSchedule
    {
        public Guid ScheduleId { get; set; }

        public int SubscriptionId { get; set; }
    }
}
