// Stand-in for the maker's ValreNex.Subscriptions library. SQL Server and its Agent are not to be had
// here, so the heartbeat job cannot be created: the stand-in refuses, as the product does without the Agent.
using System;

namespace ValreNex.Subscriptions
{
    public class SqlAgentScheduler
    {
        public void CreateSqlAgentHeartbeat()
        {
            throw new InvalidOperationException("SQL Server Agent is not available to run the subscription heartbeat.");
        }
    }
}
