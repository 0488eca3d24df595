/*
 * A control message that carries cloud commands as a JSON array string in Payload, addressed to
 * the shared queue. Create serializes the commands, turning null into an empty array.
 * ParseCommands turns the array back into JObjects on the receiving side. The constructor records
 * the current user name.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ValreNex.Messaging;
using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Commands;

namespace DraveDex.Cloud.Agent.Pme
{
    [System.Serializable]
    public class LocalCommandMessage : ControlMessage
    {
        public LocalCommandMessage()
            : base(null, CloudDataForwarder.QueueIdentity, default(ControlAction))
        {
            User = ExtensionMethods.GetUserName();
        }

        public static LocalCommandMessage Create(params CloudCommand[] commands)
        {
            var entity = JsonConvert.SerializeObject(commands ?? new CloudCommand[0]);

            return new LocalCommandMessage{Payload = entity};
        }

        public IList<JObject> ParseCommands()
        {
            var items = new List<JObject>();

            var commandsPayload = Payload as string;
            if (string.IsNullOrWhiteSpace(commandsPayload))
                return items;

            // Each array element must be a JSON object, or the Cast throws.
            return JArray.Parse(commandsPayload).Cast<JObject>().ToList();
        }

        public string User { get; }
    }
}
