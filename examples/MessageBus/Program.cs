// The message bus (ValreNex.Messaging) has no program of its own; this one does a host's part on the queues of
// host "localhost": it starts a Router, a client QueueListener that registers with it, and a DataMessengerBase
// sender, sends a few data messages through the router, prints what the client receives, and stops everything.
//
// Under Mono, System.Messaging runs over RabbitMQ and cannot send through the "FORMATNAME:DIRECT=OS:" paths that
// QueueWriter opens (MessageHelper.OpenQueue); such a send also breaks the process's broker connection. So every
// send here goes through LocalQueueWriter (a QueueWriter whose SendMessageInternal opens the plain path), fitted at
// the library's seams: the QueueListener constructor that takes an IMessageWriter, MessengerBase.SetMessageWriter,
// and RouterClient.ConfigureMessageWriters in the clients that Router.CreateRouterClient makes. (The Router's
// keep-alive pings would still go through QueueWriters, but the first is due 2 minutes after Start.)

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
            string[] paths =
            {
                routerId.GetPath(QueueType.Data), routerId.GetPath(QueueType.Control),
                clientId.GetPath(QueueType.Data), clientId.GetPath(QueueType.Control)
            };
            foreach (string path in paths)
                CreateEmptyQueue(path);

            var received = new CountdownEvent(3);
            int exitCode = 1;
            using (var router = new ExampleRouter(routerId))
            using (var client = new QueueListener(clientId, routerId, null, new LocalQueueWriter()) { UnregisterOnShutdown = true })
            using (var meter = new MeterMessenger(routerId))
            {
                router.Start();
                Console.WriteLine($"Router {routerId.Identity} started.");

                client.InitializeClient(message =>
                {
                    Console.WriteLine($"Client {clientId.Identity} received: {message.Operation} {message.Payload}");
                    received.Signal();
                });
                client.Listen();
                if (!router.ClientAdded.WaitOne(TimeSpan.FromSeconds(10)))
                    Console.WriteLine("The client did not register.");

                meter.SetMessageWriter(new LocalQueueWriter(meter.Settings.GetQueuePath()));
                foreach (string reading in new[] { "meter 1: 230.4 V", "meter 2: 229.8 V", "meter 3: 231.0 V" })
                {
                    bool sent = meter.Send(new DataMessage(new QueueIdentity("ExampleMeter", host), OperationType.Insert) { Payload = reading });
                    Console.WriteLine($"Sender sent '{reading}' to {routerId.Identity}: {sent}");
                }

                if (received.Wait(TimeSpan.FromSeconds(10)))
                {
                    Console.WriteLine("The client received all 3 messages through the router.");
                    exitCode = 0;
                }
                else
                {
                    Console.WriteLine($"The client received {3 - received.CurrentCount} of 3 messages.");
                }

                client.Shutdown(); // unregisters with the router, which removes it from its registry
                var registry = new ValreNex.Messaging.Data.Registrar(routerId);
                for (int i = 0; i < 100 && registry.GetRegisteredClientIdentities().Count > 0; i++)
                    Thread.Sleep(100);
                router.Stop();
                Console.WriteLine("Router and client stopped.");
            }

            foreach (string path in paths)
                MessageQueue.Delete(path);

            // A process that used a queue must end with Environment.Exit (the broker client's threads stay up).
            Environment.Exit(exitCode);
            return exitCode;
        }

        private static void CreateEmptyQueue(string path)
        {
            try
            {
                MessageQueue.Delete(path); // a queue a former run left behind
            }
            catch (Exception)
            {
                // none was left
            }
            MessageQueue.Create(path).Dispose();
        }
    }

    /// <summary>
    /// The library's Router, whose routing table holds LocalRouterClients (seam: Router.CreateRouterClient).
    /// </summary>
    internal sealed class ExampleRouter : Router
    {
        public ExampleRouter(QueueIdentity identity) : base(identity)
        {
        }

        /// <summary>Set when the Router puts a client in its routing table (it does so under the table's lock, so a
        /// data message that arrives after this is routed to that client).</summary>
        public AutoResetEvent ClientAdded { get; } = new AutoResetEvent(false);

        protected override RouterClient CreateRouterClient(QueueIdentity clientIdentity)
        {
            var client = new LocalRouterClient(clientIdentity);
            ClientAdded.Set();
            return client;
        }
    }

    /// <summary>A router client whose queues are written by plain path.</summary>
    internal sealed class LocalRouterClient : RouterClient
    {
        public LocalRouterClient(QueueIdentity client) : base(client)
        {
        }

        protected override void ConfigureMessageWriters()
        {
            DataQueue = new LocalQueueWriter(Identity.GetPath(QueueType.Data));
            ControlQueue = new LocalQueueWriter(Identity.GetPath(QueueType.Control));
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

    /// <summary>A QueueWriter that sends through a MessageQueue opened on the plain queue path (see the top).</summary>
    internal sealed class LocalQueueWriter : QueueWriter
    {
        public LocalQueueWriter()
        {
        }

        public LocalQueueWriter(string queuePath) : base(queuePath)
        {
        }

        protected override void SendMessageInternal(Message message)
        {
            using (var queue = new MessageQueue(QueuePath))
                queue.Send(message);
        }
    }
}
