/*
 * Turns each request in a bulk data command into its own outgoing message. A PmeBulkDataBuilder
 * builds the payload from the request and the command's correlation id, and the handler sends it
 * through the given sender. When the builder yields null, the handler sends a NOTSUPPORTED command
 * response instead. Process returns null once every request is handled, so nothing goes back
 * through the return value. A PmeExtractionProfile is created and initialised once per handler and
 * released in Dispose; it only decides whether a sent payload is logged.
 */
using System;
using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Models;
using DraveDex.Cloud.Core.Transport;

namespace DraveDex.Cloud.Agent.Pme.Commands
{
    /// <summary>
    /// Handler for the <see cref="BulkDataCommand"/>.
    /// </summary>
    public sealed class BulkDataCommandHandler : CommandHandlerBase<BulkDataCommand>, IDisposable
    {
        private const string LOG_TARGET = "Cloud Agent";
        /// <summary>
        /// Kept for the handler's lifetime so the profile is not recreated for each logged request;
        /// it is disposed together with the handler.
        /// </summary>
        private readonly PmeExtractionProfile _profile = new PmeExtractionProfile();
        private readonly SingleMessageLogger _singleLogger = new SingleMessageLogger(LOG_TARGET);

        /// <summary>
        /// Initializes a new instance of the <see cref="BulkDataCommandHandler"/> class.
        /// </summary>
        public BulkDataCommandHandler()
        {
            _profile.Initialize(true, false);
        }

        /// <summary>
        /// Processes the specified <see cref="CloudCommand"/>.
        /// </summary>
        protected override CloudCommandResponse Process(BulkDataCommand command, ICloudDataSender sender)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }

            // Requests are handled one at a time and independently. An unsupported request does
            // not stop the loop, but an exception from the builder or from Send ends it and leaves
            // later requests unsent. An empty request list sends nothing.
            foreach (var request in command.Requests)
            {
                var bulkData = new PmeBulkDataBuilder(request, command.CorrelationId).GetResponse();
                if (bulkData == null)
                {
                    SendNotSupportedResponse(command, request, sender);
                }
                else
                {
                    LogSendingBulkData(request);

                    sender.Send(bulkData);
                }
            }

            // No dedicated response for the bulk data command
            return null;
        }

        private void LogSendingBulkData(BulkDataRequest request)
        {
            var extractTag = new Core.ExtractionProfile.SimpleExtractTag
                             {
                                 Key = request.Tag
                             };

            if (_profile.IsRequested(extractTag))
            {
                // Skip logging requested tags
                return;
            }

            _singleLogger.WriteInformation($"Sending bulk data response '{request.ContentType}' for [{request.Tag}]");
        }

        private static void SendNotSupportedResponse(BulkDataCommand command, BulkDataRequest request, ICloudDataSender sender)
        {
            // The response carries the command's correlation id and is sent once per unsupported
            // request, so a command with two such requests produces two separate NOTSUPPORTED
            // messages, each with Code -1.
            var commandResponse = new CloudCommandResponse("BulkData", command.CorrelationId)
                                  {
                                      Status = "NOTSUPPORTED",
                                      Code = -1,
                                      Details = $"Bulk data is not supported for {request.ContentType}."
                                  };

            var notSupportedResponse = new CloudCommandResponseMessage
                                       {
                                           Responses = { commandResponse }
                                       };

            sender.Send(notSupportedResponse);
        }

        /// <summary>
        /// Releases all resources used by this <see cref="BulkDataCommandHandler"/>.
        /// </summary>
        public void Dispose()
        {
            _profile.Dispose();
        }
    }
}
