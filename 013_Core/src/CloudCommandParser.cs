/*
 * Maps JSON command objects to CloudCommand subclasses using a name-to-type table. The constructor
 * fills the table with every suitable exported CloudCommand subclass in the parser's assembly, and
 * RegisterCommandType adds more. The static helpers pull the command array out of a message, but
 * only when its content-type is "Command". Parse converts each object by its "name" field: a known
 * name is deserialized into its registered type, and anything else becomes an UnknownCommand
 * carrying the correlation id. The list overload returns the known commands and diverts the
 * unknown ones to a separate list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using DraveDex.Cloud.Core.Commands;

namespace DraveDex.Cloud.Core
{
    public class CloudCommandParser
    {
        private readonly Dictionary<string, Type> _commandNameTypes = new Dictionary<string, Type>();

        public CloudCommandParser()
        {
            RegisterCoreCommands();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public void RegisterCommandType<T>() where T : CloudCommand, new()
        {
            var t = new T();

            if (String.IsNullOrWhiteSpace(t.Name))
                throw new ArgumentException("Command instance does not have a valid name property.");

            if (_commandNameTypes.ContainsKey(t.Name))
                throw new ArgumentException($"Command instance is already registered with the parser: '{t.GetType().FullName}'.");

            _commandNameTypes.Add(t.Name, typeof(T));
        }

        public static IList<JObject> ParseMessagePayload(string payload)
        {
            // A blank payload and a message that is not a command both yield null rather than an
            // empty list, so callers must check for null.
            if (String.IsNullOrWhiteSpace(payload))
                return null;

            var message = MessageSerializer.Deserialize<JObject>(payload);

            return ParseCommandMessage(message);
        }

        public static IList<JObject> ParseCommandMessage(JObject message)
        {
            if (null == message)
                throw new ArgumentNullException("message");

            if (message.Value<string>("content-type") != "Command")
                return null;

            // Each entry of the "commands" array is cast to JObject, so a non-object entry throws
            // here.
            return message.Value<JArray>("commands").Cast<JObject>().ToList();
        }

        public CloudCommand Parse(JObject input)
        {
            return GetCommand(input);
        }

        public IList<CloudCommand> Parse(IList<JObject> commandList, IList<UnknownCommand> unknownCommands)
        {
            if (null == commandList)
                throw new ArgumentNullException("commandList");

            var commands = new List<CloudCommand>();

            foreach (var t in commandList)
            {
                var command = Parse(t);

                var unknownCommand = command as UnknownCommand;

                if (unknownCommand != null)
                {
                    // With a null unknownCommands list, unknown commands are silently dropped from
                    // the result.
                    unknownCommands?.Add(unknownCommand);
                }
                else
                {
                    commands.Add(command);
                }
            }

            return commands;
        }

        private CloudCommand GetCommand(JObject incomingCommand)
        {
            string commandName = incomingCommand.Value<string>("name");

            Type commandType;

            // The JSON object is deserialized into the registered type, so its fields have to
            // match that type's JSON mapping.
            return !_commandNameTypes.TryGetValue(commandName, out commandType)
                ? GetUnknownCommand(commandName, incomingCommand)
                : (CloudCommand)incomingCommand.ToObject(commandType);
        }

        protected static CloudCommand GetUnknownCommand(string commandName, JObject incomingCommand)
        {
            if (null == incomingCommand)
                throw new ArgumentNullException("incomingCommand");

            string correlationId = incomingCommand.Value<string>("correlation-id");

            return new UnknownCommand(commandName, correlationId);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void RegisterCoreCommands()
        {
            // GetType() returns the runtime type, so a derived parser scans its own assembly, not
            // this one.
            var exportedTypes = GetType().Assembly.GetExportedTypes();

            // IsSubclassOf leaves out CloudCommand itself.
            var commandTypes = exportedTypes.Where(t => t.IsSubclassOf(typeof(CloudCommand)));

            foreach (var t in commandTypes)
            {
                try
                {
                    // Only types with a public parameterless constructor can be instantiated to
                    // read their Name.
                    if (null == t.GetConstructor(new Type[0]))
                        continue;

                    var command = (CloudCommand)Activator.CreateInstance(t);

                    if (String.IsNullOrWhiteSpace(command.Name))
                        continue;

                    // A duplicate name makes Add throw, and the catch below swallows it, so the
                    // first type found with that name is kept.
                    _commandNameTypes.Add(command.Name, t);
                }
                catch (Exception)
                {
                    // anything that shouldn't be a command is ignored
                }
            }
        }
    }
}
