/*
 * Turns a parsed CommandSet into queued work and replies to the cloud for every command it accepts
 * or refuses. Dispatch parses the set and enqueues each known command. Any command the queue
 * refuses gets an immediate ERROR response on the caller's thread. Accepted commands come back on
 * a queue thread through ProcessQueuedCommand, which looks up a handler by command name and falls
 * back to the built-in Unknown handler. ProcessCloudCommand always sends exactly one response
 * message per command. Handler exceptions become ERROR responses instead of stopping the queue
 * loop.
 */
using System;
using System.Collections.Generic;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Models;
using DraveDex.Cloud.Core.Transport;

namespace DraveDex.Cloud.Core
{
    public sealed class CloudCommandDispatcher : IDisposable
    {
        private const string LOG_TARGET = "Cloud Agent";

        /// <summary>
        /// Handlers keyed by CommandName. The "Unknown" entry is added in the constructor, so a
        /// user handler with that name is rejected as a duplicate.
        /// </summary>
        private readonly Dictionary<string, ICommandHandler> _handlers = new Dictionary<string, ICommandHandler>();
        private readonly ICommandHandler _unknownCommandHandler = new UnknownCommandHandler();
        private readonly ICloudDataSender _sender;
        private readonly CloudCommandParser _parser;

        private readonly ICloudCommandDispatchQueue _dispatchQueue;

        public CloudCommandDispatcher(ICloudDataSender sender, CloudCommandParser parser)
            : this(sender, parser, null)
        {
        }

        public CloudCommandDispatcher(ICloudDataSender sender, CloudCommandParser parser, ICloudCommandDispatchQueue dispatchQueue)
        {
            if (null == sender)
                throw new ArgumentNullException("sender");

            if (null == parser)
                throw new ArgumentNullException("parser");

            _sender = sender;
            _parser = parser;
            // With no queue supplied, the dispatcher creates its own. Dispose disposes the queue
            // either way.
            _dispatchQueue = dispatchQueue ?? new CloudCommandDispatchQueue();

            // Wiring the callback here means a queue passed in from outside is taken over as well,
            // and any action it already had is replaced.
            _dispatchQueue.CommandAction = ProcessQueuedCommand;
            _handlers.Add("Unknown", _unknownCommandHandler);
        }

        /// <summary>
        /// Validates all the handlers in order and throws on the first invalid one; handlers before
        /// it in the array stay registered.
        /// </summary>
        public void AddHandlers(params ICommandHandler[] handlers)
        {
            if (null == handlers)
                throw new ArgumentNullException("handlers");

            foreach (var t in handlers)
            {
                if (null == t)
                    throw new ArgumentException("Handlers may not be null.", "handlers");

                if (String.IsNullOrWhiteSpace(t.CommandName))
                    throw new ArgumentException("Handlers must have a valid command name.", "handlers");

                if (_handlers.ContainsKey(t.CommandName))
                    throw new ArgumentException($"A handler for command '{t.CommandName}' has already been added.", "handlers");

                _handlers[t.CommandName] = t;
            }
        }

        public void Dispatch(CommandSet commandSet)
        {
            if (null == commandSet)
                throw new ArgumentNullException("commandSet");

            // Unknown commands are removed from the result and added to
            // commandSet.UnknownCommands, so they are never queued or answered here.
            var commands = _parser.Parse(commandSet.CommandData, commandSet.UnknownCommands);

            foreach (var t in commands)
            {
                if (_dispatchQueue.Enqueue(t, commandSet.Source)) continue;

                string reason = _dispatchQueue.EnqueueFailedReason;
                // The refusal reason, such as a full bulk queue, is sent as the ERROR details for
                // that single command. The rest of the set continues.
                SendCommandResponse(t, false, reason);
            }
        }

        /// <summary>
        /// Runs on the queue's processing thread. A name with no registered handler goes to the
        /// Unknown handler, which produces an UnknownCommand response.
        /// </summary>
        private void ProcessQueuedCommand(CloudCommand command)
        {
            if (command == null)
                return;

            ICommandHandler handler;

            if (!_handlers.TryGetValue(command.Name, out handler))
                handler = _unknownCommandHandler;

            ProcessCloudCommand(command, handler);
        }

        private void SendCommandResponse(CloudCommandResponse response)
        {
            var message = new CloudCommandResponseMessage();
            message.Responses.Add(response);
            _sender.Send(message);
        }

        private void SendCommandResponse(CloudCommand command, bool success, string error)
        {
            var message = new CloudCommandResponseMessage();

            var response = new CloudCommandResponse(command)
            {
                Status = success ? "OK" : "ERROR",
                Details = error,
            };

            message.Responses.Add(response);

            _sender.Send(message);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void ProcessCloudCommand(CloudCommand command, ICommandHandler handler)
        {
            if (null == command)
                throw new ArgumentNullException("command");

            if (null == handler)
                throw new ArgumentNullException("handler");

            bool success = false;
            string error = null;

            // A response from the handler is sent as-is. A null response on success sends a
            // generic OK with null details. An exception sends ERROR with the message built below.
            CloudCommandResponse response;

            try
            {
                response = handler.Process(command, _sender);

                success = true;
            }
            catch (Exception e)
            {
                // For example, a handler for "Reboot" that throws "timeout" produces "Could not
                // process command Reboot: timeout", which is logged as a warning and sent as the
                // details.
                error = $"Could not process command {command.Name}: {e.Message}";

                CloudLog.WriteWarning(LOG_TARGET, error, e);

                response = null;
            }

            if (response != null)
            {
                SendCommandResponse(response);
            }
            else
            {
                SendCommandResponse(command, success, error);
            }
        }

        /// <summary>
        /// The queue is disposed first, so its loops stop before the handlers they call are
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            _dispatchQueue.Dispose();

            foreach (var handler in _handlers.Values)
                handler.DisposeIfDisposable();
        }

        class UnknownCommandHandler : ICommandHandler
        {
            string ICommandHandler.CommandName { get { return "Unknown"; } }

            CloudCommandResponse ICommandHandler.Process(CloudCommand command, ICloudDataSender sender)
            {
                if (null == command)
                    throw new ArgumentNullException("command");

                // Commands that are already an UnknownCommand are used directly; any other command
                // is wrapped in a new UnknownCommand.
                return new CloudCommandResponse(command as UnknownCommand ?? new UnknownCommand(command));
            }
        }
    }
}
