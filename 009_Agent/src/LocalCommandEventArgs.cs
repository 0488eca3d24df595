/*
 * Event data for LocalCommandReceived. Commands is a new list copied from the argument, so later
 * changes to the caller's list don't show here.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace DraveDex.Cloud.Agent.Pme
{
    public class LocalCommandEventArgs : EventArgs
    {
        public LocalCommandEventArgs(IList<JObject> commands, string userName)
        {
            Commands = new List<JObject>(commands);
            UserName = userName;
        }

        public string UserName { get; }
        public IList<JObject> Commands { get; }
    }
}
