using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    /// <summary>
    ///     Splits the data from a <see cref="CloudAgentMessage" /> into smaller packet sizes under Azure IoT Hub message size
    ///     limit.
    /// </summary>
    /// <remarks>
    ///     Call the <see cref="MessageFragmenter.Next" /> to move to a new piece of the fragment. The
    ///     <see cref="MessageFragmenter.CurrentFragment" /> will contain a serialized <see cref="CloudFragmentMessage" />
    ///     that contains the message data at the current state. All properties will be set properly unless an exception is
    ///     thrown.
    /// </remarks>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Fragmenter")]
    public class MessageFragmenter
    {
        #region Constants and Fields

        /// <summary>
        /// The maximum IoT Hub message size is 256K and we need to leave some overhead for the 
        /// wrapper message and headers and such so we'll just use 250K max.
        /// </summary>
        private const int MAX_TRANSMIT_BYTES = 250000;
        private readonly string _messageData;
        private readonly string _id;
        private readonly int _maxTransmitBytes;
        private int _currentFragment;
        private int _nextStart;
        private bool _done;

        #endregion

        #region Constructors and Destructors

        public MessageFragmenter(CloudAgentMessage message) : 
            this(message, MAX_TRANSMIT_BYTES)
        { }

        public MessageFragmenter(CloudAgentMessage message, int maxTransmitBytes) :
            this(maxTransmitBytes)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            if (message is CloudFragmentMessage)
                throw new ArgumentException("Fragment message type cannot be fragmented.", nameof(message));

            _messageData = MessageSerializer.Serialize(message);
            _id = Guid.NewGuid().ToString("D");
        }

        public MessageFragmenter(JObject message) :
            this(message, MAX_TRANSMIT_BYTES)
        { }

        public MessageFragmenter(JObject message, int maxTransmitBytes) :
            this(maxTransmitBytes)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            var contentType = message.Property("content-type");
            if (contentType == null)
                throw new ArgumentException("Message does not have a content type property.", nameof(message));

            if (contentType.Value.Value<string>() == "Fragment")
                throw new ArgumentException("Fragment message type cannot be fragmented.", nameof(message));

            _messageData = MessageSerializer.Serialize(message);
            _id = Guid.NewGuid().ToString("D");
        }

        private MessageFragmenter(int maxTransmitBytes)
        {
            if (maxTransmitBytes <= 0)
                throw new ArgumentOutOfRangeException(nameof(maxTransmitBytes));

            _maxTransmitBytes = maxTransmitBytes;
        }

        #endregion

        #region Public Properties

        public int Size => _messageData.Length;

        #endregion

        #region Public Methods and Operators

        public bool Next()
        {
            if (_done)
                return false;

            Count++;

            if (IsFirstAndLastFragment())
            {
                _done = true;

                CurrentFragment = _messageData;
                return true;
            }

            var fragment = GetNextFragment();

            CurrentFragment = JsonConvert.SerializeObject(fragment);

            return true;
        }

        public string CurrentFragment { get; private set; }

        public int Count { get; private set; }

        #endregion

        #region Methods

        private bool IsFirstAndLastFragment()
        {
            return _currentFragment == 0 && !(_maxTransmitBytes < Encoding.UTF8.GetByteCount(_messageData));
        }

        private CloudFragmentMessage GetNextFragment()
        {
            var substrStart = _nextStart;
            var length = Math.Min(_maxTransmitBytes, _messageData.Length - substrStart);

            // The limit counts the bytes sent: the chunk JSON-escaped and UTF-8 encoded. A character takes a byte or
            // more, so taking the excess off in characters brings the chunk under it. A surrogate pair stays whole.
            var excess = Encoding.UTF8.GetByteCount(JsonConvert.ToString(_messageData.Substring(substrStart, length))) - 2 - _maxTransmitBytes;
            length = Math.Max(1, length - Math.Max(0, excess));
            if (length > 1 && char.IsHighSurrogate(_messageData[substrStart + length - 1]))
                length--;

            string substr;

            if (substrStart + length >= _messageData.Length)
            {
                substr = _messageData.Substring(substrStart);
                _done = true;
            }
            else
            {
                substr = _messageData.Substring(substrStart, length);
            }

            _nextStart += substr.Length;

            var fragmentMessage = new CloudFragmentMessage
            {
                MessageId = _id,
                IsFinal = _done,
                Sequence = _currentFragment,
                Data = substr
            };

            _currentFragment++;

            return fragmentMessage;
        }

        #endregion
    }
}
