// The message bus (ValreNex.Messaging) has no program of its own; this one does a host's part on the queues of
// host "localhost": it provisions the router's and the client's queues, starts a Router, a client QueueListener
// that registers with it and sets its own filter (inserts and updates only), and a DataMessengerBase sender,
// sends an insert, an update and a delete through the router, prints what the client receives, and stops everything.
// Every send goes through the library's own QueueWriters.

using System;
using System.Messaging;
using System.Threading;
using ValreNex.Messaging;

namespace MessageBus
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // What the host hands in: a logger and a settings store (RouterHost names the queue host).
            var configuration = new DevelopmentConfiguration();
            configuration.Save("MessageServiceConfig", "RouterHost", "localhost");
            configuration.EnableMessageSend();
            Configurator.Initialize(configuration);
            Logger.Initialize(new DevelopmentLogger());

            // Without -c the library prints no queue activity characters.
            string host = MessageHelper.GetServiceSetup(args).QueueHost;
            var routerId = new QueueIdentity("ExampleRouter", host);
            var clientId = new QueueIdentity("ExampleClient", host);
            routerId.InitializeStandardQueues();
            clientId.InitializeStandardQueues();

            int received = 0;
            int exitCode = 1;
            using (var router = new ExampleRouter(routerId, clientId))
            using (var client = new QueueListener(clientId, routerId) { UnregisterOnShutdown = true })
            using (var meter = new MeterMessenger(routerId))
            {
                router.Start();
                Console.WriteLine($"Router {routerId.Identity} started.");

                client.InitializeClient(message =>
                {
                    Console.WriteLine($"Client {clientId.Identity} received: {message.Operation} {message.Payload}");
                    Interlocked.Increment(ref received);
                });
                client.SetFilter(new DataMessageFilter { UpdateType = OperationType.Insert | OperationType.Update });
                client.Listen();
                if (!router.ClientFilterReceived.WaitOne(TimeSpan.FromSeconds(10)))
                    Console.WriteLine("The client did not register.");

                var readings = new[] { OperationType.Insert, OperationType.Update, OperationType.Delete };
                for (int i = 0; i < readings.Length; i++)
                {
                    string reading = $"meter {i + 1}: {229.8 + i * 0.6:0.0} V";
                    bool sent = meter.Send(new DataMessage(new QueueIdentity("ExampleMeter", host), readings[i]) { Payload = reading });
                    Console.WriteLine($"Sender sent {readings[i]} '{reading}' to {routerId.Identity}: {sent}");
                }

                // the two it accepts, and no third after them
                if (SpinWait.SpinUntil(() => received == 2, 10000) && !SpinWait.SpinUntil(() => received > 2, 1000))
                {
                    Console.WriteLine("The client received the insert and the update through the router; its filter kept the delete out.");
                    exitCode = 0;
                }
                else
                {
                    Console.WriteLine($"The client received {received} messages, not the 2 its filter accepts.");
                }

                client.Shutdown(); // unregisters with the router, which removes it from its registry
                var registry = new ValreNex.Messaging.Data.Registrar(routerId);
                for (int i = 0; i < 100 && registry.GetRegisteredClientIdentities().Count > 0; i++)
                    Thread.Sleep(100);
                router.Stop();
                Console.WriteLine("Router and client stopped.");
            }

            foreach (QueueIdentity identity in new[] { routerId, clientId })
            {
                MessageQueue.Delete(identity.GetPath(QueueType.Data));
                MessageQueue.Delete(identity.GetPath(QueueType.Control));
            }

            // A process that used a queue must end with Environment.Exit (the broker client's threads stay up).
            Environment.Exit(exitCode);
            return exitCode;
        }
    }

    /// <summary>
    /// The library's Router; it tells when the client's filter arrives, which the client sends when the router asks
    /// for it after putting the client in its routing table.
    /// </summary>
    internal sealed class ExampleRouter : Router
    {
        private readonly QueueIdentity _client;

        public ExampleRouter(QueueIdentity identity, QueueIdentity client) : base(identity)
        {
            _client = client;
        }

        public ManualResetEvent ClientFilterReceived { get; } = new ManualResetEvent(false);

        protected override bool OnReceiveControlMessage(ControlMessage controlMessage)
        {
            if (controlMessage.Action == ControlAction.Filter && _client.Equals(controlMessage.Sender))
                ClientFilterReceived.Set();
            return false;
        }
    }

    /// <summary>The sender: a DataMessengerBase that sends readings to the router's data queue.</summary>
    internal sealed class MeterMessenger : DataMessengerBase
    {
        public MeterMessenger(QueueIdentity router) : base(router)
        {
        }

        public bool Send(DataMessage message)
        {
            return SendMessage(message);
        }
    }
}
