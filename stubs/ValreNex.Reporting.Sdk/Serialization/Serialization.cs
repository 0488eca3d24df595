// Stand-in for the maker's serialization library (ValreNex.Serialization) as the reporting platform uses it: argument
// objects serialized to text by their type. The view serializer writes XML (XmlSerializer) and reads XML or JSON
// (Newtonsoft.Json, for text not starting with '<', refusing members the type does not have, as a typed deserializer
// does); a text argument may also be given as the plain text.
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ValreNex.Serialization
{
    public interface IStringSerializer
    {
        string Serialize(object value);

        /// <summary>The object the text holds; throws SerializationException when it holds none of the type.</summary>
        T Deserialize<T>(string text);

        bool TryDeserialize<T>(string text, out T value);
    }

    [Serializable]
    public class SerializationException : Exception
    {
        public SerializationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public static class ViewSerializerFactory
    {
        public static IStringSerializer GetStringSerializer() => new ViewStringSerializer();
    }

    public class ViewStringSerializer : IStringSerializer
    {
        public string Serialize(object value)
        {
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            using (var writer = new StringWriter())
            using (var xml = XmlWriter.Create(writer, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(value.GetType()).Serialize(xml, value, namespaces);
                xml.Flush();
                return writer.ToString();
            }
        }

        public T Deserialize<T>(string text)
        {
            string trimmed = (text ?? string.Empty).Trim();
            try
            {
                if (trimmed.StartsWith("<", StringComparison.Ordinal))
                {
                    using (var reader = new StringReader(trimmed))
                    {
                        return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                    }
                }
                if (typeof(T) == typeof(string) && !trimmed.StartsWith("\"", StringComparison.Ordinal))
                {
                    return (T)(object)text;
                }
                var value = JsonConvert.DeserializeObject<T>(trimmed, new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Error });
                if (value == null && default(T) == null) throw new JsonSerializationException("The text holds no value.");
                return value;
            }
            catch (Exception e) when (e is InvalidOperationException || e is JsonException || e is XmlException)
            {
                throw new SerializationException($"The text does not hold a {typeof(T)}.", e);
            }
        }

        public bool TryDeserialize<T>(string text, out T value)
        {
            try
            {
                value = Deserialize<T>(text);
                return true;
            }
            catch (SerializationException)
            {
                value = default(T);
                return false;
            }
        }
    }
}
