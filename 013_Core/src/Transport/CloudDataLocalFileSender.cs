/*
 * Writes cloud messages as JSON files into a fixed, pre-existing directory instead of sending them
 * over a network. Send splits a CloudDataMessage into one file per time-series payload item, named
 * from its tag, content type and first reading's timestamp; any other message is serialized whole
 * into a file named from its content type and generation time. BuildFilePath produces every path,
 * so all names end in .json with invalid file-name characters turned into underscores. A file
 * whose name repeats an earlier one is overwritten.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using DraveDex.Cloud.Core.ExtractionProfile;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    public class CloudDataLocalFileSender : ICloudDataSender
    {
        public string StorageDirectory { get; }

        public CloudDataLocalFileSender(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory))
                throw new ArgumentNullException(nameof(directory));

            if (!Directory.Exists(directory))
                throw new ArgumentException($"Specified directory does not exist: {directory}.");

            StorageDirectory = directory;
        }

        public void Send(CloudAgentMessage message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            // The as-cast yields null for non-data messages, which WriteDataMessageToFile answers
            // with false so they fall through to the whole-message write.
            if (WriteDataMessageToFile(message as CloudDataMessage))
                return;

            WriteAgentMessageToFile(message);

            LastSendTime = DateTime.UtcNow;
            LastConfirmTime = LastSendTime;
            MessagesSent++;
            MessagesConfirmed++;
        }

        public void Upload(CloudAgentMessage message)
        {
            Send(message);
        }


        public void Upload(string fileName, string content)
        {
            // The UTC time, formatted down to the millisecond, is joined as a second name element,
            // giving fileName_timestamp.json.
            File.WriteAllText(BuildFilePath(fileName, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff")), content);
        }

        public DateTime LastSendTime { get; private set; }

        public DateTime LastConfirmTime { get; private set; }

        public long MessagesSent { get; private set; }

        public long MessagesConfirmed { get; private set; }

        private bool WriteDataMessageToFile(CloudDataMessage message)
        {
            if (message == null)
                return false;

            foreach (var item in message.Payload)
            {
                WritePayloadItemToFile(message.ContentType, item);
            }

            return true;
        }

        private void WriteAgentMessageToFile(CloudAgentMessage message)
        {
            var fileName = message.ContentType + "_" + message.GeneratedAt;
            var fileFullName = BuildFilePath(fileName);

            var jsonMessage = JsonConvert.SerializeObject(message);

            using (var writer = new StreamWriter(fileFullName))
            {
                writer.WriteLine(jsonMessage);
            }
        }

        private void WritePayloadItemToFile(string contentType, TimeSeriesPayload readings)
        {
            // Items without a tag or without any reading are skipped silently, because the file
            // name needs both.
            if (string.IsNullOrWhiteSpace(readings.Tag))
                return;

            var reading = readings.Readings.FirstOrDefault();

            if (reading == null)
                return;

            // Only the first reading's timestamp names the file; the whole payload item, with all
            // of its readings, goes inside it.
            var file = contentType + "_" + reading.Timestamp;
            var fileFullName = BuildFilePath(readings.Tag + "_" + file);

            var msg = new CloudDataMessage
            {
                ContentType = contentType,
                Payload = { readings }
            };

            var jsonMessage = JsonConvert.SerializeObject(msg);

            using (var writer = new StreamWriter(fileFullName))
            {
                writer.WriteLine(jsonMessage);
            }
        }

        private string BuildFilePath(params string[] elements)
        {
            if (elements.Length == 0)
                throw new ArgumentNullException(nameof(elements));

            // Elements are joined with underscores before cleaning, so ("Event", "12:30") gives
            // Event_12:30.json, which becomes Event_12_30.json where the platform treats ':' as
            // invalid in file names.
            var fileName = $"{string.Join("_", elements)}.json";

            var invalidChars = Path.GetInvalidFileNameChars();

            foreach (var invalidChar in invalidChars)
            {
                fileName = fileName.Replace(invalidChar, '_');
            }

            return Path.Combine(StorageDirectory, fileName);
        }

        protected virtual string GetFileNamePrefixFromTag(IExtractTag tag)
        {
            if (tag == null)
                throw new ArgumentNullException(nameof(tag));

            return tag.Key;
        }
    }
}
