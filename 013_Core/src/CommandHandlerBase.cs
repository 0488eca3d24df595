/*
 * Base class for handlers of one command type. The command name is taken from a default instance
 * of T, and the untyped Process checks the type before calling the typed override.
 */
using System;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Transport;

namespace DraveDex.Cloud.Core
{
    public abstract class CommandHandlerBase<T> : ICommandHandler where T : CloudCommand, new()
    {
        protected CommandHandlerBase()
        {
            // A type whose default instance has a blank Name makes the handler impossible to
            // construct.
            var t = new T();

            if (String.IsNullOrWhiteSpace(t.Name))
                throw new InvalidOperationException($"Command type {typeof(T).Name} does not have a valid default name.");

            this.CommandName = t.Name;
        }

        public string CommandName { get; }

        public CloudCommandResponse Process(CloudCommand command, ICloudDataSender sender)
        {
            if (null == command)
                throw new ArgumentNullException("command");

            var typedCommand = command as T;
            if (null == typedCommand)
                throw new ArgumentException($"Expected command of type '{typeof(T).FullName}' but got '{command.GetType().FullName}'", "command");

            return Process(typedCommand, sender);
        }

        protected abstract CloudCommandResponse Process(T command, ICloudDataSender sender);
    }
}
