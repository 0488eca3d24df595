namespace DraveDex.Cloud.Core.Models
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Used to read and convert payloads from a raw string.
    /// </summary>
    public class PayloadReader
    {
        private readonly JObject _payload;

        /// <summary>
        /// Initializes a new instance of the <see cref="PayloadReader"/> class.
        /// </summary>
        /// <param name="payload">The payload.</param>
        public PayloadReader(string payload)
        {
            // JObject.Parse throws if the text is not valid JSON or its root is not an object.
            this._payload = JObject.Parse(payload);
            // The content type is read once here, so later changes cannot affect it.
            this.ContentType = this.GetContentType();
        }

        /// <summary>
        /// Gets the type of content on the payload if available.
        /// </summary>
        public string ContentType { get; }

        /// <summary>
        /// Converts this instance.
        /// </summary>
        /// <typeparam name="T">Object type that should be returned.</typeparam>
        public T Convert<T>()
        {
            return this._payload.ToObject<T>();
        }

        /// <summary>
        /// Gets the type of the content.
        /// </summary>
        private string GetContentType()
        {
            JToken contentType;
            // The lookup is an exact, case-sensitive match on "content-type". A missing member
            // gives null.
            if (this._payload.TryGetValue("content-type", out contentType))
            {
                return contentType.Value<string>();
            }

            return null;
        }
    }
}
