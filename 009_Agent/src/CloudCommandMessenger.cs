/*
 * Sends cloud commands to the local agent queue: SendCommands wraps them in a LocalCommandMessage
 * and hands it to a private messenger bound to CloudDataForwarder.QueueIdentity, so a
 * CloudDataForwarder listening there raises them as LocalCommandReceived.
 */
using System;
using ValreNex.Messaging;
using DraveDex.Cloud.Core.Commands;

namespace DraveDex.Cloud.Agent.Pme
{
    public sealed class CloudCommandMessenger : IDisposable
    {
        private readonly CommandMessenger _messenger = new CommandMessenger();

        public CloudCommandMessenger()
        {
        }

        /// <summary>
        /// Exposes the base SendMessage for LocalCommandMessage instances only.
        /// </summary>
        private class CommandMessenger : ControlMessengerBase
        {
            public CommandMessenger() : base(CloudDataForwarder.QueueIdentity) { }

            public bool Send(LocalCommandMessage message) { return SendMessage(message); }
        }

        /// <summary>
        /// Sends the specified commands.
        /// </summary>
        /// <param name="commands">The commands.</param>
        /// <returns>true if commands were sent; otherwise, false.</returns>
        public bool SendCommands(params CloudCommand[] commands)
        {
            var message = LocalCommandMessage.Create(commands);

            return _messenger.Send(message);
        }

        public void Dispose()
        {
            _messenger.Dispose();
        }
    }
}
