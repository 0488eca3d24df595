/*
 * Holds one batch of command JSON together with the name of its source. It can also carry an
 * optional list that the parser fills with unknown commands.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using DraveDex.Cloud.Core.Commands;

namespace DraveDex.Cloud.Core
{
    public class CommandSet
    {
        public CommandSet(string name, IList<JObject> commandData, IList<UnknownCommand> unknownCommands)
        {
            if (String.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException("name");

            if (null == commandData)
                throw new ArgumentNullException("commandData");

            this.Source = name;

            this.CommandData = commandData;

            // May be null; the parser then drops unknown commands instead of collecting them.
            this.UnknownCommands = unknownCommands;
        }

        public string Source { get; }

        public IList<JObject> CommandData { get; }

        public IList<UnknownCommand> UnknownCommands { get; }
    }
}
