/*
 * Tests for MessageServiceBase and MessageHelper.GetServiceSetup. A TestService subclass records
 * whether PreQueueSetup ran and collects the data messages it is given. A LineOnRequest reader
 * holds the console stop loop until the test releases it. The console-mode test runs the service
 * on a task, reads the Register message from the router's control queue, feeds one data message,
 * releases the input, and then expects Unregister. The other tests check option parsing, the -help
 * text, and a start without a router identity. Every test restores RouterHost and the console
 * streams in finally.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ValreNex.Messaging;
using Xunit;

namespace Messaging.Tests
{
    /// <summary>
    /// The messaging service base: MessageHelper.GetServiceSetup reads -c -u -x -help and the RouterHost
    /// setting; MessageServiceBase.MessageServiceStart in console mode starts the listener, registers with the router,
    /// hands data messages to the service, and on a line of input stops (unregistering with -u).
    /// </summary>
    /// <remarks>
    /// These tests set RouterHost and replace Console.In/Out, which the whole process shares, so they run apart.
    /// </remarks>
    [Collection(SharedSettingsCollection.Name)]
    public class ServiceBaseTests
    {
        /// <summary>
        /// Every receive, poll and task wait in these tests is bounded by 10 s.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        public ServiceBaseTests()
        {
            MessagingFixture.EnsureInitialized();
        }

        [Fact]
        public async Task InConsoleMode_TheServiceListensAndRegisters_ThenStopsAndUnregistersOnALineOfInput()
        {
            QueueIdentity service = MessagingFixture.NewIdentity("Svc");
            QueueIdentity router = MessagingFixture.NewIdentity("SvcRouter");
            // Only the router's Control queue is created, because the service sends only register
            // and unregister messages to it; the handles are kept so they can be disposed in
            // finally.
            MessageQueue[] queues =
            {
                MessagingFixture.CreateQueue(service, QueueType.Data),
                MessagingFixture.CreateQueue(service, QueueType.Control),
                MessagingFixture.CreateQueue(router, QueueType.Control)
            };
            TextReader consoleIn = Console.In;
            var input = new LineOnRequest();
            TestService instance = null;
            try
            {
                MessagingFixture.SetSetting("RouterHost", "localhost");
                // "-c" selects console mode, and "-u" makes the service unregister when it stops;
                // that Unregister is checked at the end.
                ServiceSetup setup = MessageHelper.GetServiceSetup(new[] { "-c", "-u" });
                setup.RouterIdentity = router.Component; // the program names its router; GetServiceSetup does not
                instance = new TestService(service.Component, setup);
                // Replaced only after setup, so the stop loop's ReadLine blocks on LineOnRequest
                // until Release.
                Console.SetIn(input);

                // MessageServiceStart blocks in console mode until it reads a line, so it runs on
                // its own task while the test drives it.
                Task run = Task.Run(() => MessageServiceBase.MessageServiceStart(instance));

                // The first message on the router's control queue has to be the service's
                // Register, with the service as sender and the router as recipient.
                var register = (ControlMessage)MessagingFixture.Take(router, QueueType.Control, Wait);
                Assert.Equal(ControlAction.Register, register.Action);
                Assert.Equal(service, register.Sender);
                Assert.Equal(router, register.Recipient);

                MessagingFixture.Put(service, QueueType.Data, new DataMessage(router, OperationType.Insert) { Payload = service.Component });
                Assert.True(MessagingFixture.WaitUntil(() => instance.Received.Count == 1, Wait));
                Assert.Equal(service.Component, instance.Received.Single().Payload);
                // The run is still going, because no input line has been released yet.
                Assert.False(run.IsCompleted);

                input.Release();
                // The delay bounds the wait; Assert.Same shows the service finished first, and
                // awaiting run then rethrows any exception it raised.
                Assert.Same(run, await Task.WhenAny(run, Task.Delay(Wait)));
                await run;
                var unregister = (ControlMessage)MessagingFixture.Take(router, QueueType.Control, Wait);
                Assert.Equal(ControlAction.Unregister, unregister.Action);
                Assert.Equal(service, unregister.Sender);
            }
            finally
            {
                // Releasing again in finally keeps a failed test from leaving the service thread
                // blocked on ReadLine; setting the event twice does no harm.
                input.Release();
                Console.SetIn(consoleIn);
                // Null when construction failed; otherwise it disposes the listener and router
                // monitor the service made.
                instance?.Cleanup();
                MessagingFixture.SetSetting("RouterHost", null);
                foreach (MessageQueue queue in queues)
                    queue.Dispose();
                MessagingFixture.DeleteQueues(service, router);
            }
        }

        [Fact]
        public void GetServiceSetup_ReadsTheOptions_AndTakesTheQueueHostFromRouterHost_ElseTheMachineName()
        {
            try
            {
                MessagingFixture.SetSetting("RouterHost", "localhost");
                // "Meter" follows "-c" and becomes the ConsoleApplication; each of the other flags
                // sets its own property.
                ServiceSetup all = MessageHelper.GetServiceSetup(new[] { "-c", "Meter", "-u", "-x", "-help" });
                Assert.True(all.ConsoleMode);
                Assert.Equal("Meter", all.ConsoleApplication);
                Assert.True(all.UnregisterOnStop);
                Assert.True(all.NoRegisterOnStart);
                Assert.True(all.Help);
                Assert.Equal("localhost", all.QueueHost);
                // GetServiceSetup leaves QueuePath empty and RouterIdentity null, which is why the
                // console test sets RouterIdentity itself.
                Assert.Equal(string.Empty, all.QueuePath);
                Assert.Null(all.RouterIdentity);

                ServiceSetup none = MessageHelper.GetServiceSetup(new string[0]);
                Assert.False(none.ConsoleMode || none.UnregisterOnStop || none.NoRegisterOnStart || none.Help);
                Assert.Null(none.ConsoleApplication);

                // "(local)" or no RouterHost: the machine's own name (which no test uses as a queue host).
                MessagingFixture.SetSetting("RouterHost", "(local)");
                // "(local)" and an unset RouterHost both give the machine's DNS host name as
                // QueueHost.
                Assert.Equal(Dns.GetHostName(), MessageHelper.GetServiceSetup(new[] { "-c" }).QueueHost);
                MessagingFixture.SetSetting("RouterHost", null);
                Assert.Equal(Dns.GetHostName(), MessageHelper.GetServiceSetup(new[] { "-c" }).QueueHost);
            }
            finally
            {
                MessagingFixture.SetSetting("RouterHost", null);
            }
        }

        [Fact]
        public void WithHelp_TheConsoleServiceShowsItsOptions_AndDoesNotStart()
        {
            TextWriter consoleOut = Console.Out;
            var output = new StringWriter();
            try
            {
                MessagingFixture.SetSetting("RouterHost", "localhost");
                var instance = new TestService("SvcHelp", MessageHelper.GetServiceSetup(new[] { "-c", "-help" }));
                Console.SetOut(output);
                MessageServiceBase.MessageServiceStart(instance);
                // Restored right after the call; finally restores it again in case the start
                // throws.
                Console.SetOut(consoleOut);

                // With -help, PreQueueSetup never ran, so the service printed its options without
                // starting.
                Assert.False(instance.Started);
                string text = output.ToString();
                Assert.Contains("Service Starting in Application Mode", text);
                Assert.Contains("ServiceComponent [options]", text);
                // Compared as an exact line, including the padding before the description.
                Assert.Contains("-x                Do not register client when service starts.", text);
            }
            finally
            {
                Console.SetOut(consoleOut);
                MessagingFixture.SetSetting("RouterHost", null);
            }
        }

        [Fact]
        public void WithoutARouterIdentity_StartFailsWithAnInitializationException_AndIsLogged()
        {
            try
            {
                MessagingFixture.SetSetting("RouterHost", "localhost");
                QueueIdentity service = MessagingFixture.NewIdentity("SvcNoRouter");
                var instance = new TestService(service.Component, MessageHelper.GetServiceSetup(new[] { "-c" }));

                // RouterIdentity stays null here because only GetServiceSetup is called, and that
                // null makes the start fail.
                var error = Assert.Throws<MessagingInitializationException>(() => MessageServiceBase.MessageServiceStart(instance));

                // The exception carries the component as its Source and an ArgumentNullException
                // inside; Started being true shows the failure came after PreQueueSetup.
                Assert.Equal(service.Component, error.Source);
                Assert.IsType<ArgumentNullException>(error.InnerException);
                Assert.True(instance.Started);
                Assert.Contains(MessagingFixture.Log.Entries, e => e.Target == service.Component
                    && e.Priority == MessageLogPriority.Error && e.Message == "Error starting message service.");
            }
            finally
            {
                MessagingFixture.SetSetting("RouterHost", null);
            }
        }

        /// <summary>A messaging service as a program would write one (nothing in the tree subclasses the base).</summary>
        private sealed class TestService : MessageServiceBase
        {
            public TestService(string component, ServiceSetup setup) : base(component, setup)
            {
                // ServiceName is set from the component, the same value the error Source and log
                // Target are checked against.
                ServiceName = component;
            }

            public bool Started { get; private set; }

            /// <summary>
            /// A concurrent queue, because ProcessDataMessage runs on the listener's thread while
            /// the test polls Count.
            /// </summary>
            public ConcurrentQueue<DataMessage> Received { get; } = new ConcurrentQueue<DataMessage>();

            protected override void PreQueueSetup()
            {
                Started = true;
            }

            protected override void ProcessDataMessage(DataMessage message)
            {
                Received.Enqueue(message);
            }

            /// <summary>
            /// Either member may be null when the start never got far enough to create it.
            /// </summary>
            public void Cleanup()
            {
                Listener?.Dispose();
                RouterMonitor?.Dispose();
            }
        }

        /// <summary>Console input whose ReadLine gives an empty line once the test asks for it.</summary>
        private sealed class LineOnRequest : TextReader
        {
            private readonly ManualResetEventSlim _released = new ManualResetEventSlim();

            public void Release() => _released.Set();

            /// <summary>
            /// Blocks until Release; after that the event stays set, so every call returns an empty
            /// line at once.
            /// </summary>
            public override string ReadLine()
            {
                _released.Wait();
                return string.Empty;
            }
        }
    }
}
