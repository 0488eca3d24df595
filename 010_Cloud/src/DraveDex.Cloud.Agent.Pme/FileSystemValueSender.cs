/*
 * Writes each message that passes the base class send checks to its own JSON file. The files go in
 * the directory that holds the agent configuration's extract item file. When that directory can't
 * be worked out, the message is dropped without error.
 */
using System;
using System.IO;
using DraveDex.Cloud.Core.ExtractionProfile;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    /// Writes serialized data messages to files.
    /// </summary>
    public class FileSystemValueSender : ValueSender
    {
        public FileSystemValueSender(IExtractionProfile extractionProfile)
            : base(extractionProfile)
        {
            AgentConfiguration agentConfiguration = new AgentConfiguration();
            string settingsPath = agentConfiguration.ExtractItemFilePath;
            FileStoragePath = Path.GetDirectoryName(settingsPath);
        }

        public string FileStoragePath { get; }

        protected override void SendMessage(string dataKey, DateTime timestampUtc, CloudAgentMessage dataMessage)
        {
            string result = SerializeReading(dataMessage);
            // The name joins the data key, the timestamp to the second and a new GUID, so two
            // messages with the same key in the same second still land in separate files.
            string fileName = $"{dataKey}_{timestampUtc:yyyy-MM-dd-HH-mm-ss}_{Guid.NewGuid()}.json";
            WriteJsonReadingToFile(result, fileName);
        }

        private void WriteJsonReadingToFile(string serializedResult, string fileName)
        {
            if (FileStoragePath is null)
                return;

            // Any character not allowed in file names, which a data key may contain, becomes an
            // underscore before the name is joined to the directory.
            foreach (char invalidFileNameChar in Path.GetInvalidFileNameChars())
                fileName = fileName.Replace(invalidFileNameChar, '_');

            using (StreamWriter fileWriter = new StreamWriter(Path.Combine(FileStoragePath, fileName)))
                fileWriter.WriteLine(serializedResult);
        }
    }
}
