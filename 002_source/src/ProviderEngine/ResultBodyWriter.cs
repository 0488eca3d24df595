using System.Xml;
using System.ServiceModel.Channels;

namespace Framework.Interfaces.ProviderEngine
{
    /// <summary>
    /// Implements a WCF BodyWriter that is used to write the results data out to the client as raw xml.
    /// </summary>
    public class ResultBodyWriter : BodyWriter
    {
        private string SerializedResultData { get; set; }

        /// <summary>
        /// Constructs the result body writer.
        /// </summary>
        /// <param name="serializedResultData">A serialized xml string that will be written as the body.</param>
        public ResultBodyWriter(string serializedResultData)
            : base(true)
        {
            // base(true) marks the body as buffered, so it may be written more than once from the
            // same stored string.
            SerializedResultData = serializedResultData;
        }

        /// <summary>
        /// Handles the actual writing of the result data
        /// </summary>
        /// <param name="writer">The XmlDictionaryWriter that will write the data.</param>
        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            // A null writer is ignored, and nothing is written.
            if (writer == null) return;
            // WriteRaw emits the string without escaping. The stored text must already be
            // well-formed XML, or the message body will be malformed.
            writer.WriteRaw(SerializedResultData);
        }
    }
}
