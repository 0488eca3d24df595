/*
 * Keep-alive processor that accepts each message and does nothing with it.
 */
using System.Messaging;

namespace ValreNex.Messaging
{
    public class NoOpKeepAliveProcessor : IKeepAliveProcessor
    {
        public void Process(System.Messaging.Message message)
        {
        }
    }
}
