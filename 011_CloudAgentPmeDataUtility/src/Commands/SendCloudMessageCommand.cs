/*
 * Sends an arbitrary cloud agent message read from a JSON file named by argument 0. The file is
 * parsed into a JObject, and its "content-type" property picks a model type through
 * GetMessageType. The object is then converted to that type, must come out as a CloudAgentMessage,
 * and is sent by a CloudDataMessenger. A missing file argument answers Usage, and every later
 * failure prints a reason and answers Fail.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DraveDex.Cloud.Core.Models;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace DraveDex.Cloud.Agent.Pme.DataUtility.Commands
{
    /// <summary>
    /// Send a cloud message provided in a JSON message file. Generic client
    /// for sending arbitrary message data.
    /// </summary>
    public class SendCloudMessageCommand : DataUtilityCommand
    {
        /// <summary>
        /// Command implementation method.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
        protected override DataUtilityResult ExecuteCommand()
        {
            var filePath = GetArgument(0);
            if (string.IsNullOrWhiteSpace(filePath))
            {
                Console.WriteLine("The send message command requires a file argument.");
                return DataUtilityResult.Usage;
            }
            var json = ParseFileContents(filePath);
            // ParseFileContents has already printed why the file could not be read or parsed.
            if (json == null)
                return DataUtilityResult.Fail;
            // The JObject indexer yields null when the property is absent, and that case is
            // reported here before any type lookup.
            if (json["content-type"] == null)
            {
                Console.WriteLine("The file does not contain a JSON message object with content type property.");
                return DataUtilityResult.Fail;
            }
            // GetMessageType prints its own message for an unrecognized content type.
            var messageType = GetMessageType(json["content-type"]);
            if (messageType == null)
                return DataUtilityResult.Fail;

            // ToObject maps the whole JSON object, content-type included, onto the chosen type.
            // The as cast gives null when that type is not a CloudAgentMessage.
            var message = json.ToObject(messageType) as CloudAgentMessage;
            if (message == null)
            {
                Console.WriteLine(string.Format("The message data could not be converted to the expected type: '{0}'.", messageType.Name));
                return DataUtilityResult.Fail;
            }

            using (var messenger = new CloudDataMessenger())
            {
                // The messenger's bool result maps to Success or Fail, and the messenger is
                // disposed after the single send.
                return (messenger.Send(message) ? DataUtilityResult.Success : DataUtilityResult.Fail);
            }
        }
        
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
        private static Type GetMessageType(JToken contentTypeToken)
        {
            var contentType = contentTypeToken.ToObject<string>();

            // Matching is exact and case-sensitive. "TimeSeries" maps to CloudDataMessage, while
            // "timeseries" falls to default and returns null.
            switch (contentType)
            {
                case "Command": return typeof(CloudCommandMessage);
                case "CommandResponse": return typeof(CloudCommandResponseMessage);
                case "Event": return typeof(CloudEventMessage);
                case "SiteInformation": return typeof(SiteInformation);
                case "SourceSettings": return typeof(CloudSourceSettingsMessage);
                case "TimeSeries": return typeof(CloudDataMessage);
                case "Waveform": return typeof(CloudWaveformMessage);
                case "BurstRms": return typeof(CloudBurstRmsMessage);
                case "FileUpload": return typeof(CloudFileUploadMessage);
                case "DataQuality": return typeof(CloudDataQualityMessage);
                default:
                    Console.WriteLine(string.Format("The content type of the message file was not recognized: '{0}'.", contentType));
                    return null;
            }
        }
        
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
        private static JObject ParseFileContents(string filePath)
        {
            if (!File.Exists(filePath))
            {
                Console.WriteLine(string.Format("The specified file does not exist: {0}", filePath));
                return null;
            }
            try
            {
                using (var streamReader = new StreamReader(filePath))
                {
                    // A file whose top-level value is not an object, such as an array, fails the
                    // JObject cast with InvalidCastException, and a syntax error throws
                    // JsonReaderException. Both print the exception message and fall through to
                    // return null.
                    return (JObject)JToken.ReadFrom(new JsonTextReader(streamReader));
                }
            }
            catch (JsonReaderException ex)
            {
                Console.WriteLine(string.Format("The file does not contain a valid JSON message object: {0}", ex.Message));
            }
            catch (InvalidCastException ex)
            {
                Console.WriteLine(string.Format("The file does not contain a valid JSON message object: {0}", ex.Message));
            }
            return null;
        }
    }
}
