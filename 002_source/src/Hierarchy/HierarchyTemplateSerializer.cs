namespace Framework.Interfaces.Hierarchy
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Serializes and deserializes instances of <see cref="HierarchyTemplate"/>.
    /// </summary>
    public static class HierarchyTemplateSerializer
    {
        /// <summary>
        /// Deserializes an instance of <see cref="HierarchyTemplate"/>.
        /// </summary>
        /// <param name="data">Serialized <see cref="HierarchyTemplate"/> as a textual XML string.</param>
        /// <returns>A instance of <see cref="HierarchyTemplate"/>.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="data"/> is <see langword="null"/>.</exception>
        public static HierarchyTemplate Deserialize(string data)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                throw new ArgumentNullException("data");
            }

            // The string is turned into UTF-8 bytes so XmlReader has a stream to read from.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(data)))
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                // DTDs are ignored and no resolver is set, so no external entity or schema is
                // fetched while reading.
                var serializer = new XmlSerializer(typeof(HierarchyTemplate));
                var template = (HierarchyTemplate)serializer.Deserialize(reader);

                // Predefined types and the view are never persisted, so they are restored on every
                // read. Any same-URI type in the XML is replaced. The resulting order is device
                // first, then the stored types, then virtual meter, then sub-meter.
                PredefinedNodeTypeDefinition.SetDeviceNodeType(template);
                PredefinedNodeTypeDefinition.SetVirtualMeterNodeType(template);
                PredefinedNodeTypeDefinition.SetSubMeterNodeType(template);
                PredefinedViewDefinition.SetVirtualMeterView(template);  

                return template;
            }
        }
        
        /// <summary>
        /// Serializes an instance of <see cref="HierarchyTemplate"/>.
        /// </summary>
        /// <param name="hierarchyTemplate"><see cref="HierarchyTemplate"/> instance to serialize.</param>
        /// <returns>Serialized <see cref="HierarchyTemplate"/> as a textual XML string.</returns>
        /// <exception cref="ArgumentNullException">If <paramref name="hierarchyTemplate"/> is <see langword="null"/>.</exception>
        public static string Serialize(HierarchyTemplate hierarchyTemplate)
        {
            if (hierarchyTemplate == null)
            {
                throw new ArgumentNullException("hierarchyTemplate");
            }

            // Work on a deep copy so the caller's template keeps its predefined entries.
            var template = new HierarchyTemplate(hierarchyTemplate);

            // Strip everything Deserialize re-adds, so the saved XML holds only user-defined types
            // and views.
            PredefinedNodeTypeDefinition.RemoveDeviceNodeType(template);
            PredefinedNodeTypeDefinition.RemoveVirtualMeterNodeType(template);
            PredefinedNodeTypeDefinition.RemoveSubMeterNodeType(template);
            PredefinedViewDefinition.RemoveVirtualMeterView(template);  

            var xmlSerializerNamespaces = new XmlSerializerNamespaces();
            // The template namespace is mapped to the empty prefix so elements are written without
            // a prefix.
            xmlSerializerNamespaces.Add(string.Empty, HierarchyTemplate.TemplateNamespace);
            var serializer = new XmlSerializer(typeof(HierarchyTemplate));
            var sb = new StringBuilder();
            var settings = new XmlWriterSettings
            {
                Encoding = Encoding.UTF8,
                OmitXmlDeclaration = true,
                Indent = true
            };

            // The writer must be disposed before reading sb, so buffered output is flushed.
            using (var writer = XmlWriter.Create(sb, settings))
            {
                serializer.Serialize(writer, template, xmlSerializerNamespaces);
            }

            return sb.ToString();
        }
    }
}
