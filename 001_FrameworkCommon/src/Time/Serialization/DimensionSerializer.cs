/*
 * Converts DimensionDefinition objects to and from XML text and files with XmlSerializer.
 * Serialize writes into a StringBuilder, and SaveDimension writes that string to a path.
 * LoadDimension reads a file as text and passes it to the string Deserialize, which encodes it as
 * UTF-8 bytes and hands the stream to the Stream overload. Each call builds its own serializer, so
 * no state is shared between calls.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Framework.Common.Time.Serialization
{
  public static class DimensionSerializer
  {
    [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "XmlWriter", Justification = "This is a type name that describes the problem.")]
    public static string Serialize(DimensionDefinition definition)
    {
      if (definition == null)
      {
        throw new ArgumentNullException("definition");
      }

      var definitionSerializationNamespaces = new XmlSerializerNamespaces();
      // Mapping the empty prefix to the dimension namespace makes it the default namespace, so
      // elements in it are written without a prefix.
      definitionSerializationNamespaces.Add(String.Empty, DimensionDefinition.DimensionXmlNamespace);
      var definitionSerializer = new XmlSerializer(typeof(DimensionDefinition));
      var stringBuilder = new StringBuilder();
      var settings = new XmlWriterSettings
                       {
                         Encoding = Encoding.UTF8
                         , OmitXmlDeclaration = true
                         ,Indent=true
                       };
      using (var xmlWriter = XmlWriter.Create(stringBuilder, settings))
      {
        if (xmlWriter == null)
        {
          throw new InvalidOperationException("Could not obtain an XmlWriter.");
        }

        definitionSerializer.Serialize(xmlWriter, definition, definitionSerializationNamespaces);
      }

      return stringBuilder.ToString();
    }

    public static DimensionDefinition Deserialize(string data)
    {
      // Null, empty or whitespace-only text is rejected before any parsing. An empty file read by
      // LoadDimension ends here too.
      if (String.IsNullOrWhiteSpace(data))
      {
        throw new ArgumentNullException("data");
      }

      using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(data)))
      {
        return Deserialize(memoryStream);
      }
    }

    public static DimensionDefinition Deserialize(Stream stream)
    {
      if (stream == null)
      {
        throw new ArgumentNullException("stream");
      }

      var definitionSerializer = new XmlSerializer(typeof(DimensionDefinition));
      return (DimensionDefinition)definitionSerializer.Deserialize(stream);
    }

    public static void SaveDimension(DimensionDefinition definition, string path)
    {
      if (String.IsNullOrWhiteSpace(path))
      {
        throw new ArgumentNullException("path");
      }
      var data = Serialize(definition);
      File.WriteAllText(path, data);
    }

    public static DimensionDefinition LoadDimension(string path)
    {
      // No path check happens here; File.ReadAllText raises its own exceptions for a null, bad or
      // missing path.
      var data = File.ReadAllText(path);
      return Deserialize(data);
    }
  }
}
