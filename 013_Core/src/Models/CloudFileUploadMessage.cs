namespace DraveDex.Cloud.Core.Models
{
    using System;

    using Newtonsoft.Json;

    /// <summary>
    /// Reports a produced file by name and type, with Success showing whether the requested
    /// operation was performed. The message carries the content type "FileUpload".
    /// </summary>
    [Serializable]
    public class CloudFileUploadMessage : CloudAgentMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloudFileUploadMessage" /> class.
        /// </summary>
        public CloudFileUploadMessage()
            : base("FileUpload")
        {
        }

        /// <summary>
        /// Gets or sets the name of the file produced.
        /// </summary>
        [JsonProperty("filename")]
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the type of the file produced.
        /// </summary>
        [JsonProperty("file-content-type")]
        public string FileContentType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the requested operation was performed.
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }
    }
}
