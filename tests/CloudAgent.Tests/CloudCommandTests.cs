/*
 * Runs cloud command messages through CloudCommandParser and CloudCommandDispatcher, with test
 * handlers and a RecordingSender standing in for the transport. Each test builds commands as
 * JObjects, wraps them in a "Command" message, and parses the result into a CommandSet before
 * dispatching it. Handlers then answer through the sender, and the tests take the responses in
 * order with Next. Settings and the log come from CloudTestHost, and the class shares the
 * CloudStaticCollection with other test classes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Configuration;
using DraveDex.Cloud.Core.Models;
using DraveDex.Cloud.Core.Transport;

using Newtonsoft.Json.Linq;

using Xunit;

namespace CloudAgent.Tests
{
    /// <summary>
    /// A command message from the cloud is parsed, queued, run by its handler and answered.
    /// </summary>
    [Collection(CloudStaticCollection.Name)]
    public class CloudCommandTests
    {
        /// <summary>The transport's part: keeps what the dispatcher sends.</summary>
        private sealed class RecordingSender : ICloudDataSender
        {
            /// <summary>
            /// Send may run on the dispatcher's own threads, so a BlockingCollection lets Next wait
            /// for a response across threads.
            /// </summary>
            public readonly BlockingCollection<CloudCommandResponse> Responses = new BlockingCollection<CloudCommandResponse>();

            public void Send(CloudAgentMessage message)
            {
                // One response message can carry several responses, and they are queued one at a
                // time in their order, so Next sees them in that same order.
                foreach (var response in ((CloudCommandResponseMessage)message).Responses)
                    Responses.Add(response);
            }

            /// <summary>
            /// These tests never upload, so an unexpected upload shows up as a thrown exception.
            /// </summary>
            public void Upload(CloudAgentMessage message) => throw new NotSupportedException();
            public void Upload(string fileName, string content) => throw new NotSupportedException();
            /// <summary>
            /// The time and count members are fixed at DateTime.MinValue and zero, because nothing
            /// here reads them.
            /// </summary>
            public DateTime LastSendTime => DateTime.MinValue;
            public DateTime LastConfirmTime => DateTime.MinValue;
            public long MessagesSent => 0;
            public long MessagesConfirmed => 0;

            /// <summary>
            /// Waits up to 10 s for the next response and fails the test with a message if none
            /// comes.
            /// </summary>
            public CloudCommandResponse Next()
            {
                Assert.True(Responses.TryTake(out var response, TimeSpan.FromSeconds(10)), "No command response was sent.");
                return response;
            }
        }

        /// <summary>
        /// Always throws, and the command's Message goes into the exception text, which the
        /// dispatcher turns into the Details of an Error response.
        /// </summary>
        private sealed class FailingPingHandler : CommandHandlerBase<PingCommand>
        {
            protected override CloudCommandResponse Process(PingCommand command, ICloudDataSender sender)
            {
                throw new InvalidOperationException("no route to " + command.Message);
            }
        }

        /// <summary>
        /// Holds the bulk data handler busy so that later bulk commands pile up in the bulk queue
        /// behind it.
        /// </summary>
        private sealed class BlockingBulkDataHandler : CommandHandlerBase<BulkDataCommand>
        {
            /// <summary>
            /// Entered is set once a bulk command has reached the handler. Release lets that
            /// command finish.
            /// </summary>
            public readonly ManualResetEventSlim Entered = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim();

            protected override CloudCommandResponse Process(BulkDataCommand command, ICloudDataSender sender)
            {
                Entered.Set();
                // The 10 s timeout keeps the handler from waiting forever if a test never sets
                // Release.
                Release.Wait(TimeSpan.FromSeconds(10));
                return null;
            }
        }

        /// <summary>A command type outside the parser's assembly.</summary>
        public sealed class EchoCommand : CloudCommand
        {
            /// <summary>
            /// Gives the command the name "Echo". The parser maps this name only after
            /// RegisterCommandType&lt;EchoCommand&gt; has been called.
            /// </summary>
            public EchoCommand() : base("Echo") { }

            public string Text { get; set; }
        }

        private static JObject Command(string name, string correlationId = null)
        {
            // The "correlation-id" key is left out when correlationId is null, so the command is
            // answered without one.
            var command = new JObject { ["name"] = name };
            if (correlationId != null)
                command["correlation-id"] = correlationId;
            return command;
        }

        private static string CommandMessage(params JObject[] commands)
        {
            // ParseCommandMessage accepts only the content type "Command". A "Telemetry" message
            // gives null.
            return new JObject { ["content-type"] = "Command", ["commands"] = new JArray(commands) }.ToString();
        }

        private static CommandSet Dispatch(CloudCommandDispatcher dispatcher, string payload)
        {
            // The unknown list starts empty. In the unknown-commands test, the returned set's
            // UnknownCommands holds the command that no type matched.
            var set = new CommandSet("Cloud Services", CloudCommandParser.ParseMessagePayload(payload), new List<UnknownCommand>());
            dispatcher.Dispatch(set);
            return set;
        }

        [Fact]
        public void Command_message_runs_its_handlers_and_each_command_is_answered()
        {
            // UseSettings returns the settings object that UpdateAgentConfiguration writes into
            // and that the test then reads back.
            var settings = CloudTestHost.UseSettings();
            var sender = new RecordingSender();
            using (var dispatcher = new CloudCommandDispatcher(sender, new CloudCommandParser()))
            {
                dispatcher.AddHandlers(new UpdateAgentConfigurationCommandHandler(), new ReadAgentConfigurationCommandHandler());

                var update = Command("UpdateAgentConfiguration", "c-1");
                update["settings"] = new JObject { ["MessageLimit"] = "5" };
                // The two commands are answered in message order, so c-2 reads the MessageLimit of
                // 5 that c-1 has just written.
                Dispatch(dispatcher, CommandMessage(update, Command("ReadAgentConfiguration", "c-2")));

                var updated = sender.Next();
                Assert.Equal(("UpdateAgentConfiguration", "c-1", CommandStatus.Ok), (updated.Name, updated.CorrelationId, updated.Status));
                Assert.Equal("5", settings.Settings["MessageLimit"]);

                var read = Assert.IsType<ReadAgentConfigurationResponse>(sender.Next());
                Assert.Equal(("ReadAgentConfiguration", "c-2"), (read.Name, read.CorrelationId));
                Assert.Equal("5", read.Settings["MessageLimit"]);
            }
        }

        [Fact]
        public void Parser_knows_the_commands_of_its_own_assembly_and_sets_others_aside()
        {
            var parser = new CloudCommandParser();
            var unknown = new List<UnknownCommand>();
            var diagnostics = Command("DiagnosticsRequest");
            diagnostics["targets"] = new JArray("MessageStatistics");
            var echoData = Command("Echo", "c-9");
            echoData["text"] = "hi";
            var message = JObject.Parse(CommandMessage(diagnostics, Command("BulkData"), echoData));

            // Known commands keep their order: DiagnosticsRequest at index 0 and BulkData at index
            // 1. Echo is not yet registered, so it goes to the unknown list.
            var commands = parser.Parse(CloudCommandParser.ParseCommandMessage(message), unknown);

            Assert.Equal(new[] { "MessageStatistics" }, Assert.IsType<DiagnosticsRequestCommand>(commands[0]).Targets);
            Assert.IsType<BulkDataCommand>(commands[1]);
            var echo = Assert.Single(unknown);
            // An unknown command is named "Unknown", while UnknownName keeps the name that came
            // in.
            Assert.Equal(("Unknown", "Echo", "c-9"), (echo.Name, echo.UnknownName, echo.CorrelationId));

            // Once Echo is registered, its "text" field is mapped onto Text. Registering
            // PingCommand throws ArgumentException because its type is already known.
            parser.RegisterCommandType<EchoCommand>();
            Assert.Equal("hi", Assert.IsType<EchoCommand>(parser.Parse(echoData)).Text);
            Assert.Throws<ArgumentException>(() => parser.RegisterCommandType<PingCommand>());
            Assert.Null(CloudCommandParser.ParseCommandMessage(new JObject { ["content-type"] = "Telemetry" }));
        }

        [Fact]
        public void Failing_handler_is_answered_with_an_error_and_logged()
        {
            var log = CloudTestHost.EnsureLog();
            CloudTestHost.UseSettings();
            var sender = new RecordingSender();
            using (var dispatcher = new CloudCommandDispatcher(sender, new CloudCommandParser()))
            {
                dispatcher.AddHandlers(new FailingPingHandler());
                // Adding a second handler for the same command type is refused with an
                // ArgumentException.
                Assert.Throws<ArgumentException>(() => dispatcher.AddHandlers(new FailingPingHandler()));

                var ping = Command("Ping", "p-1");
                ping["message"] = "HUB";
                Dispatch(dispatcher, CommandMessage(ping));

                var response = sender.Next();
                Assert.Equal(("Ping", "p-1", CommandStatus.Error), (response.Name, response.CorrelationId, response.Status));
                // The exception from Process reaches the response as "Could not process command
                // Ping: " followed by the exception's message.
                Assert.Equal("Could not process command Ping: no route to HUB", response.Details);
                // The same text is also logged as a Warning.
                Assert.Contains(log.Entries, e => e.Priority == CloudLogPriority.Warning && e.Message == response.Details);
            }
        }

        [Fact]
        public void Unknown_commands_are_answered_as_unknown_or_left_to_the_client()
        {
            CloudTestHost.UseSettings();
            var sender = new RecordingSender();
            using (var dispatcher = new CloudCommandDispatcher(sender, new CloudCommandParser()))
            {
                // Reboot matches no command type. Ping is a known command, but no handler for it
                // has been added.
                var set = Dispatch(dispatcher, CommandMessage(Command("Reboot", "u-1"), Command("Ping", "u-2")));

                // A known command with no handler: the dispatcher answers it as unknown.
                var response = sender.Next();
                Assert.Equal(("Ping", "u-2", CommandStatus.Unknown, -1), (response.Name, response.CorrelationId, response.Status, response.Code));
                Assert.Equal("The command was not recognized by the agent.", response.Details);

                // A name no command type has: not dispatched, handed back in the set for the client to answer.
                Assert.Equal(("Reboot", "u-1"), (set.UnknownCommands.Single().UnknownName, set.UnknownCommands.Single().CorrelationId));
                // Ping was the only response, and none arrives for Reboot within 300 ms.
                Assert.False(sender.Responses.TryTake(out _, TimeSpan.FromMilliseconds(300)));
            }
        }

        [Fact]
        public void Bulk_data_has_its_own_bounded_queue()
        {
            // The setting of 20 is below the lowest limit the queue allows.
            var settings = CloudTestHost.UseSettings("BulkDataRequestQueueLimit", "20");
            var sender = new RecordingSender();
            var bulk = new BlockingBulkDataHandler();
            var queue = new CloudCommandDispatchQueue();
            try
            {
                // The limit is held to 100..5000 and the setting corrected.
                Assert.Equal(100, queue.BulkDataQueueLimit);
                Assert.Equal("100", settings.Settings["BulkDataRequestQueueLimit"]);

                using (var dispatcher = new CloudCommandDispatcher(sender, new CloudCommandParser(), queue))
                {
                    dispatcher.AddHandlers(bulk, new FailingPingHandler());

                    // This first bulk command enters the handler and blocks there, so it no longer
                    // occupies a place in the bulk queue.
                    Dispatch(dispatcher, CommandMessage(Command("BulkData")));
                    Assert.True(bulk.Entered.Wait(TimeSpan.FromSeconds(10)));

                    // Another 101 commands follow: b-0 to b-99 fill the 100 places in the queue,
                    // so b-100 is the first response and is an Error.
                    Dispatch(dispatcher, CommandMessage(Enumerable.Range(0, 101).Select(i => Command("BulkData", "b-" + i)).ToArray()));

                    var refused = sender.Next();
                    Assert.Equal(("b-100", CommandStatus.Error), (refused.CorrelationId, refused.Status));
                    Assert.StartsWith("The bulk data queue is full (100).", refused.Details);

                    // Other commands do not wait behind bulk data.
                    Dispatch(dispatcher, CommandMessage(Command("Ping")));
                    Assert.Equal("Ping", sender.Next().Name);

                    // Release is set before the dispatcher is disposed so that the blocked handler
                    // can return.
                    bulk.Release.Set();
                }
            }
            finally
            {
                // Release is set again here in case an assertion failed first, so the handler is
                // not left waiting out its 10 s.
                bulk.Release.Set();
            }
        }
    }
}
