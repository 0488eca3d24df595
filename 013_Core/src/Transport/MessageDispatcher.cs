/*
 * Routes incoming JSON messages to handlers registered by their "content-type" field and
 * reassembles fragmented messages before routing them. Received(string) parses the payload, looks
 * up an exact handler, falls back to the "*" handler, and logs each content type without a handler
 * once. Fragment messages go to a built-in handler that stores them in the fragment state returned
 * by the constructor's accessor; once a message is complete, its text is fed back through
 * Received(string) as if it had arrived whole. A content type can be registered only once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json.Linq;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    public class MessageDispatcher : LocalLogWriterObject
    {
        private const string LOG_TARGET = "Cloud Messaging";
        /// <summary>
        /// Called on every State access, so the caller decides where the state lives and whether it
        /// persists between messages.
        /// </summary>
        private readonly Func<IMessageFragmentState> _getFragmentState;

        private readonly Dictionary<string, Action<DispatchData>> _contentTypeHandlers =
            new Dictionary<string, Action<DispatchData>>();

        private readonly HashSet<string> _unhandledContentTypes = new HashSet<string>();
        private Action<DispatchData> _anyContentAction = null;
        private bool _isStateReset = false;

        public const string AnyContentType = "*";

        public event EventHandler<MessageDispatchReceivedEventArgs> MessageReceived;

        public MessageDispatcher(Func<IMessageFragmentState> stateAccessor)
        {
            _getFragmentState = stateAccessor ?? throw new ArgumentNullException(nameof(stateAccessor));

            // Registering "Fragment" here means callers cannot add their own handler for that
            // content type.
            AddHandler("Fragment", ProcessMessageFragment);
        }

        private void ProcessMessageFragment(DispatchData dispatchData)
        {
            var fragmentMessage = dispatchData.JsonObject.ToObject<CloudFragmentMessage>();

            try
            {
                // False means the message is not complete yet, or the fragment repeated a stored
                // sequence or had a blank id; nothing is dispatched in those cases.
                if (!State.AddFragment(fragmentMessage))
                    return;
            }
            catch (InvalidOperationException ex)
            {
                // AddFragment throws InvalidOperationException when the state's lists were not
                // sized by Reset or eight fragments are already stored; here the state is reset
                // and this fragment is dropped.
                if(!_isStateReset)
                {
                    LogWarning(LOG_TARGET, $"Resetting message dispatcher state to resolve fragmented message processing issues.", ex);

                    State.Reset();

                    return;
                }
                throw;
            }

            var dataString = State.GetData();

            LogVerbose(LOG_TARGET, $"Recovered fragmented message {State.Id} with {State.FragmentCount} fragments.", null);

            // Reset runs before dispatch so the state is clean even if a handler throws; if
            // GetData returned null, Received drops it as a blank payload.
            State.Reset();

            Received(dataString);
        }

        private IMessageFragmentState State
        {
            get
            {
                var s = _getFragmentState();

                if (s == null)
                    throw new InvalidOperationException("State accessor returned null.");

                return s;
            }
        }

        public virtual void Received(string payload)
        {
            var dispatchData = ReadContentTypeAndMessage(payload);
            if (dispatchData == null)
                return;

            if (!Received(dispatchData))
            {
                LogMissingHandler(dispatchData.ContentType);
            }
        }

        protected static DispatchData ReadContentTypeAndMessage(string payload)
        {
            if (string.IsNullOrWhiteSpace(payload))
                return null;

            var jsonObject = MessageSerializer.Deserialize<JObject>(payload);

            // A payload without a "content-type" field yields null, and Received drops it without
            // logging.
            if (jsonObject?["content-type"] == null)
                return null;

            var contentType = jsonObject["content-type"].ToString();
            string generatedAt = jsonObject["generated-at"]?.ToString();
            return new DispatchData(contentType, generatedAt, payload, jsonObject);
        }

        protected bool Received(DispatchData dispatchData)
        {
            if (dispatchData?.ContentType == null || dispatchData.JsonObject == null)
                return false;

            if (!_contentTypeHandlers.TryGetValue(dispatchData.ContentType, out var action))
            {
                action = _anyContentAction;
                if (action == null)
                    return false;
            }

            // The event fires before the handler, so subscribers see the message even when the
            // handler then throws.
            OnMessageReceived(dispatchData);
            action(dispatchData);
            return true;
        }

        protected void OnMessageReceived(DispatchData dispatchData)
        {
            MessageReceived?.Invoke(this, new MessageDispatchReceivedEventArgs(dispatchData));
        }


        protected void LogMissingHandler(string contentType)
        {
            if (_unhandledContentTypes.Contains(contentType))
                return;

            LogInformation(LOG_TARGET, $"Recieved message with content type '{contentType}' that did not have a handler.", null);
            // The set only grows, so each unhandled content type is logged once for the life of
            // the dispatcher.
            _unhandledContentTypes.Add(contentType);
        }

        public MessageDispatcher AddHandler(string contentType, Action<DispatchData> contentAction)
        {
            if (string.IsNullOrWhiteSpace(contentType))
                throw new ArgumentNullException(nameof(contentType));

            if (contentAction == null)
                throw new ArgumentNullException(nameof(contentAction));

            if (AnyContentType.Equals(contentType, StringComparison.Ordinal))
            {
                if (_anyContentAction != null)
                    throw new ArgumentException($"A content handler for {contentType} has already been registered.",
                        nameof(contentType));
                _anyContentAction = contentAction;
                return this;
            }

            // Keys compare case-sensitively with the default string comparer, so "event" and
            // "Event" are separate handlers.
            if (_contentTypeHandlers.ContainsKey(contentType))
                throw new ArgumentException($"A content handler for {contentType} has already been registered.",
                    nameof(contentType));

            _contentTypeHandlers.Add(contentType, contentAction);

            return this;
        }

        /// <summary>
        /// Gets an iterable of unknown message types that were dispatched.
        /// </summary>
        /// <returns>List of content types</returns>
        public IEnumerable<string> GetUnknownContentTypes()
        {
            return new ReadOnlyCollection<string>(_unhandledContentTypes.ToList());
        }
    }
}
