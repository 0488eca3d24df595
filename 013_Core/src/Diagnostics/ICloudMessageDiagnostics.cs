namespace DraveDex.Cloud.Core.Diagnostics
{
    using System;

    using Models;

    /// <summary>
    /// Interface for the cloud message diagnostics
    /// </summary>
    public interface ICloudMessageDiagnostics
    {
        /// <summary>
        /// Increment the sent count.
        /// </summary>
        /// <param name="message">The message being sent.</param>
        /// <param name="size">The size of the message</param>
        void Sent(CloudAgentMessage message, int size);

        /// <summary>
        /// Increment the sent count.
        /// </summary>
        /// <param name="message">The message being sent.</param>
        void Sent(CloudAgentMessage message);

        /// <summary>
        /// Records a message that was received from a remote source
        /// </summary>
        /// <param name="name">The name of the command.</param>
        /// <param name="timestampUtc">The message timestamp in UTC time.</param>
        /// <param name="size">The size of the message.</param>
        void Received(string name, DateTime timestampUtc, int size);

        /// <summary>
        /// Increment the upload count.
        /// </summary>
        /// <param name="message">The message being uploaded.</param>
        /// <param name="size">The size of the message.</param>
        void Upload(CloudAgentMessage message, int size);

        /// <summary>
        /// Increment the upload count.
        /// </summary>
        /// <param name="fileName">The name of the file being uploaded.</param>
        /// <param name="size">The size of the message.</param>
        void Upload(string fileName, int size);

        /// <summary>
        /// Confirms the message was uploaded.
        /// </summary>
        /// <param name="success">if set to <c>true</c> the message was uploaded.</param>
        void ConfirmUpload(bool success);

        /// <summary>
        /// Confirms the message was sent.
        /// </summary>
        /// <param name="success">if set to <c>true</c> the message was sent.</param>
        void ConfirmSend(bool success);

        /// <summary>
        /// Updates the number of pending messages.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="count">The count.</param>
        void UpdatePendingMessages(int size, int count);
    }
}
