using System;
using System.Linq;

namespace DraveDex.Cloud.Agent.Dsp
{
    /// <summary>
    /// Contains result of a file upload resulting from a request to upload a file from the native agent code via the IoT Hub
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class FileUploadEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileUploadEventArgs"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="success">if set to <c>true</c> file upload was successful.</param>
        /// <param name="result">The result.</param>
        public FileUploadEventArgs(string fileName, Boolean success, String result)
        {
            // The same rule as FileUploadResponseEventArgs applies: an empty or whitespace name
            // also throws ArgumentNullException.
            if (String.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            FileName = fileName;
            // Success and Result are stored as given. Nothing checks that they agree, and Result
            // may be null.
            Success = success;
            Result = result;
        }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public String FileName { get; }

        /// <summary>
        /// Gets or sets a value indicating whether file upload operation successful.
        /// </summary>
        /// <value>
        ///   <c>true</c> if file upload operation successful; otherwise, <c>false</c>.
        /// </value>
        public Boolean Success { get; }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public String Result { get; }

    }
}
