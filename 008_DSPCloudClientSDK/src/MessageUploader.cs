using System;
using System.Linq;
using System.Text.RegularExpressions;
using AgentWrapper;
using DraveDex.Cloud.Agent.Dsp.Adapter;
using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Models;
using DraveDex.Cloud.Core.Transport;

namespace DraveDex.Cloud.Agent.Dsp
{
    /// <summary>
    /// Uploads message via file upload operation.
    /// </summary>
    public class MessageUploader
    {
        /// <summary>
        /// The log target
        /// </summary>
        private const String LOG_TARGET = "DSP Message Uploader";

        /// <summary>
        /// The cloud data sender.
        /// </summary>
        private readonly ICloudDataSender _sender;

        /// <summary>
        /// The message upload file name format
        /// </summary>
        private const string MESSAGE_UPLOAD_FILE_NAME_FORMAT = "ContentType({0}).json";

        /// <summary>
        /// The file upload message regex
        /// </summary>
        private static readonly Regex FileUploadMessageRegex = new Regex(@"^ContentType\((\w+)\)\.json$");

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageUploader"/> class.
        /// </summary>
        /// <param name="sender">The cloud data sender.</param>
        /// <exception cref="System.ArgumentNullException">sender</exception>
        public MessageUploader(ICloudDataSender sender)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }
            _sender = sender;
        }

        /// <summary>
        /// Performs the file upload operation including serializing the message, obtaining file name and then uploading it.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>Length of the serialized message (as sent to the cloud) in bytes.</returns>
        public int Upload(CloudAgentMessage message)
        {
            // The file name is built before serializing, so a null message, a blank content type
            // or a FileUpload/Fragment message throws before anything is serialized or sent.
            String fileName = GetUploadFileName(message);
            String serialized = MessageSerializer.Serialize(message, false);
            _sender.Upload(fileName, serialized);
            return serialized.Length;
        }

        /// <summary>
        /// Builds the name of the file to be used for upload.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>The name of the file to be uploaded</returns>
        /// <exception cref="System.ArgumentNullException">
        /// message
        /// or
        /// Message with no content type cannot be sent via file upload.
        /// </exception>
        /// <exception cref="System.ArgumentException">Message with no content type cannot be sent via file upload.</exception>
        /// <exception cref="System.InvalidOperationException">Cannot upload FileUpload or Fragment content!</exception>        
        public static String GetUploadFileName(CloudAgentMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            if (String.IsNullOrWhiteSpace(message.ContentType))
            {
                throw new ArgumentException("Message with no content type cannot be sent via file upload.",
                    "message");
            }

            // FileUpload and Fragment content is rejected here, so this path only carries other
            // content types.
            if (message.IsContentType("FileUpload") ||
                message.IsContentType("Fragment"))
            {
                throw new InvalidOperationException(
                    String.Format("Cannot send {0} message via file upload.", message.ContentType));
            }

            // For example, content type "Alarm" gives "ContentType(Alarm).json". ProcessResponse
            // and IsMessageUpload only recognize names whose content type is all word characters
            // (\w+). A content type with other characters is still uploaded, but its response is
            // not matched.
            return String.Format(MESSAGE_UPLOAD_FILE_NAME_FORMAT, message.ContentType);
        }

        /// <summary>
        /// Processes the file upload response from the IoT Hub. Note that this is only called if the original file upload event succeeded, not whether the file itself was successfully uploaded.
        /// </summary>
        /// <param name="args">The <see cref="FileUploadResponseEventArgs"/> instance containing the event data.</param>
        /// <returns><c>true</c> if file upload response was recognized as messsage transmission. <c>false</c> if file name was not recognized.</returns>
        /// <exception cref="System.ArgumentNullException">args</exception>
        public Boolean ProcessResponse(FileUploadResponseEventArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            // A null file name becomes empty so Match does not throw. An empty name never matches,
            // so the method returns false.
            String fileName = args.FileName ?? String.Empty;

            // Only names in the exact form built by GetUploadFileName are handled here. Any other
            // upload returns false and is left to the caller.
            Match match = FileUploadMessageRegex.Match(fileName);
            if (match.Success)
            {
                // Any result other than IOTHUBAGENT_OK counts as a failed upload.
                Boolean success = args.Result == IotHubAgentError.IOTHUBAGENT_OK;
                // Group 1 is the content type captured between the parentheses.
                String contentType = match.Groups[1].Value;

                // The status message is sent whether the upload succeeded or failed. The warning
                // below is an extra local record of a failure.
                _sender.Send(new CloudFileUploadMessage()
                {
                    FileName = fileName,
                    FileContentType = contentType,
                    TriggerAction = "FileUpload",
                    Success = success
                });


                if (!success)
                {
                    CloudLog.WriteWarning(LOG_TARGET,
                        String.Format("File upload operation for message content {0} was not successful: {1}.",
                            contentType,
                            args.ResultText));
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the cloud file upload name had been used to upload a message to the cloud.
        /// </summary>
        /// <param name="fileName">Name of file as reported by the IoT hub cloud agent.</param>
        /// <returns><c>true</c> if file name belongs to a message upload, <c>false</c> otherwise.</returns>
        public static Boolean IsMessageUpload(string fileName)
        {
            // Regex.IsMatch throws on null, so blank names are answered here without matching.
            if (String.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }

            return FileUploadMessageRegex.IsMatch(fileName);
        }
    }
}
