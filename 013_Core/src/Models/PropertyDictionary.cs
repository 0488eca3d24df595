namespace DraveDex.Cloud.Core.Models
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Dictionary containing string key/values.
    /// </summary>
    [System.Serializable]
    public class PropertyDictionary : Dictionary<string, string>
    {
        /// <summary>
        /// Needed because declaring the serialization constructor removes the implicit
        /// parameterless one, which JSON deserialization and CloudHeartbeatMessage use.
        /// </summary>
        public PropertyDictionary()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyDictionary"/> class.
        /// </summary>
        /// <param name="info">The serialization information.</param>
        /// <param name="context">The context.</param>
        protected PropertyDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
