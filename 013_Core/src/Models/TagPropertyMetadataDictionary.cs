using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace DraveDex.Cloud.Core.Models
{
    /// <summary>
    /// Container for tag metadata key-value instances such as ...
    /// 
    /// {
    ///    "source": {
    ///        "RGuess.I": {
    ///            "scope": "system",
    ///        }
    ///    }
    /// }
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable")]
    public class TagPropertyMetadataDictionary : Dictionary<string, Dictionary<string, Dictionary<string, string>>>
    {
        public TagPropertyMetadataDictionary()
        {
        }

        /// <summary>
        /// Serialization constructor that Dictionary's ISerializable support calls for derived
        /// types.
        /// </summary>
        protected TagPropertyMetadataDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Sets the property metadata at the specified locations ...
        /// 
        /// e.g. Set("source", "RGuess.I", "scope", "system")
        /// 
        /// can be used to add or update the "scope" metadata for the "RGuess.I" property
        /// of the "source" container
        /// </summary>
        public void Set(string tagProperty, string tagPropertyValue, string subProperty, string subPropertyValue)
        {
            Dictionary<string, Dictionary<string, string>> metadataProps;
            if (!TryGetValue(tagProperty, out metadataProps))
            {
                metadataProps = new Dictionary<string, Dictionary<string, string>>();
                Add(tagProperty, metadataProps);
            }

            Dictionary<string, string> props;
            if (!metadataProps.TryGetValue(tagPropertyValue, out props))
            {
                props = new Dictionary<string, string>();
                metadataProps[tagPropertyValue] = props;
            }

            props[subProperty] = subPropertyValue;
        }
    }
}
