/*
 * Immutable bundle of one received message: its content type, generation time, raw JSON text and
 * parsed JSON object, handed to dispatcher handlers.
 */
using System;
using Newtonsoft.Json.Linq;

namespace DraveDex.Cloud.Core.Transport
{
    public class DispatchData
    {
        public DispatchData(string contentType, DateTime generatedAt, string payload, JObject jsonObject)
        {
            ContentType = contentType;
            Payload = payload;
            JsonObject = jsonObject;
            GeneratedAt = generatedAt;
        }
        public DispatchData(string contentType, string generatedAt, string payload, JObject jsonObject) 
        {
            ContentType = contentType;
            Payload = payload;
            JsonObject = jsonObject;
            // A non-blank value that DateTime.Parse cannot read throws FormatException, so no
            // DispatchData is built for that message.
            GeneratedAt = string.IsNullOrWhiteSpace(generatedAt) ? DateTime.UtcNow : DateTime.Parse(generatedAt); //default to utc if the incoming message is empty or null
        }

        public string ContentType { get; }

        public DateTime GeneratedAt { get; }

        public string Payload { get;  }

        public JObject JsonObject { get; }
    }
}
