using System;
using System.Linq;
using AgentWrapper;

namespace DraveDex.Cloud.Agent.Dsp.Adapter
{
    /// <summary>
    /// This class contains results of a file upload from the native agent code via the IoT Hub.
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class FileUploadResponseEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public string FileName { get; }

        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public IotHubAgentError Result { get; }

        /// <summary>
        /// Gets the result text.
        /// </summary>
        /// <value>
        /// The result text.
        /// </value>
        public String ResultText { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileUploadResponseEventArgs"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="result">The result.</param>
        /// <exception cref="System.ArgumentNullException">fileName</exception>
        public FileUploadResponseEventArgs(string fileName, IotHubAgentError result)
        {
            // Null, empty and whitespace-only names are all rejected, and each is reported as
            // ArgumentNullException.
            if (String.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            FileName = fileName;
            Result = result;
            // ResultText is computed once from Result at construction, so the two always describe
            // the same outcome.
            ResultText = result.GetMessage();
        }
    }
}
