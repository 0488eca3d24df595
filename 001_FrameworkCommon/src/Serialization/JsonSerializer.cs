/*
 * Wraps JavaScriptSerializer to turn objects into JSON text and back, creating a new serializer on
 * every call so instances hold no state. Expected serializer failures are rethrown as
 * SerializationException, whose message embeds the original message, with the original kept as the
 * inner exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;

namespace Framework.Common.Serialization
{
        /// <summary>
        /// Provides javascript serialization and deserialization.
        /// </summary>
        public class JsonSerializer
        {
            /// <summary>
            /// Composite format strings; {0} receives the caught exception's message.
            /// </summary>
            private const string SERIALIZATION_FAIL = "Failed to serialize object, due to {0}.";
            private const string DESERIALIZATION_FAIL = "Failed to deserialize string to object, due to {0}.";

            [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Want this class to behave as an instance class.")]
            [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object", Justification = "A more general name is not appropriate here.")]
            public string Serialize(object objectToSerialize)
            {
                try
                {
                    var serializer = new JavaScriptSerializer();
                    // An InvalidOperationException here, such as for a circular reference or
                    // output above the serializer's maximum length, is the only type converted;
                    // others pass through.
                    return serializer.Serialize(objectToSerialize);
                }
                catch (InvalidOperationException e)
                {
                    throw new SerializationException(string.Format(SERIALIZATION_FAIL, e.Message), e);
                }
            }

            [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Want this class to behave as an instance class.")]
            public T Deserialize<T>(string serializedObjectData)
            {
                try
                {
                    var serializer = new JavaScriptSerializer();
                    // A null string raises ArgumentNullException and malformed JSON raises
                    // ArgumentException; these, and conversion errors surfacing as
                    // InvalidOperationException or FormatException, are converted below, while any
                    // other type propagates unchanged.
                    return serializer.Deserialize<T>(serializedObjectData);
                }
                catch (ArgumentNullException e)
                {
                    throw new SerializationException(string.Format(DESERIALIZATION_FAIL, e.Message), e);
                }
                catch (ArgumentException e)
                {
                    throw new SerializationException(string.Format(DESERIALIZATION_FAIL, e.Message), e);
                }
                catch (InvalidOperationException e)
                {
                    throw new SerializationException(string.Format(DESERIALIZATION_FAIL, e.Message), e);
                }
                catch (FormatException e)
                {
                    throw new SerializationException(string.Format(DESERIALIZATION_FAIL, e.Message), e);
                }
            }
        }
}
