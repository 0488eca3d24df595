/*
 * Extends MessageDispatcher with handlers that return tasks. For each message an async handler for
 * its exact content type is tried first; otherwise the synchronous path runs, and only when it
 * finds no handler does the async "*" handler get the message. Reassembled fragment messages
 * re-enter through the overridden Received(string), so they also reach async handlers.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace DraveDex.Cloud.Core.Transport
{
    public class MessageDispatcherAsync : MessageDispatcher
    {
        private Func<DispatchData, Task> _anyContentActionAsync;
        private readonly Dictionary<string, Func<DispatchData,Task>> _contentTypeAsyncHandlers = new Dictionary<string, Func<DispatchData, Task>>();

        public MessageDispatcherAsync(Func<Models.IMessageFragmentState> stateAccessor) : base(stateAccessor)
        {
            // The null entry reserves "Fragment" so AddAsyncHandler rejects it, and lookups fall
            // through to the base class's fragment processing.
            _contentTypeAsyncHandlers.Add("Fragment", null);
        }

        public async Task ReceivedAsync(string payload)
        {
            var dispatchData = ReadContentTypeAndMessage(payload);
            if (dispatchData == null)
                return;

            await ReceivedAsync(dispatchData).ConfigureAwait(false);
        }

        /// <summary>
        /// Dispatches a payload, such as a message recovered from its fragments, to the async handlers as well.
        /// </summary>
        public override void Received(string payload)
        {
            // The base fragment handler calls this after reassembly; it blocks the calling thread
            // until the async dispatch finishes.
            ReceivedAsync(payload).GetAwaiter().GetResult();
        }

        private async Task ReceivedAsync(DispatchData dispatchData)
        {
            if (!_contentTypeAsyncHandlers.TryGetValue(dispatchData.ContentType, out var taskFunc) || taskFunc == null)
            {
                // A synchronous "*" handler accepts every type here, so when one is registered the
                // async "*" handler never runs.
                if (Received(dispatchData))
                    return;

                taskFunc = _anyContentActionAsync;
                if (taskFunc == null)
                {
                    LogMissingHandler(dispatchData.ContentType);
                    return;
                }
            }

            // As in the synchronous path, subscribers are notified before the handler's task
            // starts.
            OnMessageReceived(dispatchData);
            await taskFunc(dispatchData).ConfigureAwait(false);
        }

        public MessageDispatcherAsync AddAsyncHandler(string contentType, Func<DispatchData, Task> contentActionAsync)
        {
            if (string.IsNullOrWhiteSpace(contentType))
                throw new ArgumentNullException(nameof(contentType));

            if (contentActionAsync == null)
                throw new ArgumentNullException(nameof(contentActionAsync));

            if (AnyContentType.Equals(contentType, StringComparison.Ordinal))
            {
                if (_anyContentActionAsync != null)
                    throw new ArgumentException($"An async content handler for {contentType} has already been registered.", nameof(contentType));

                _anyContentActionAsync = contentActionAsync;
                return this;
            }

            if (_contentTypeAsyncHandlers.ContainsKey(contentType))
                throw new ArgumentException($"A async content handler for {contentType} has already been registered.", nameof(contentType));

            _contentTypeAsyncHandlers.Add(contentType, contentActionAsync);

            return this;
        }
    }
}
