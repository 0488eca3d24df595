/*
 * Reads an XML extraction profile and produces a table from device type name to quantity mappings,
 * or the JSON template form that ExtractTemplate deserializes. Instances are only created through
 * Load, which reads a file, or Parse, which reads a string. Both go through LoadXmlDocument and
 * pass the parsed document to the private constructor. GetDeviceTypeQuantityMappings runs the
 * XPath queries, and GetExtractionTemplate wraps its result with the fixed id, display name and
 * version constants.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DraveDex.Cloud.Core.ExtractionProfile
{
    /// <summary>
    /// Manages the creation of an extraction template from a standard PAL extraction profile.
    /// </summary>
    public class PalExtractionProfileParser
    {
        public const string PalIdentifier = "PowerAdvisor";
        public const string PalDisplayName = "Power Advisor";
        public const string ParserVersion = "1.0";

        /// <summary>
        /// {0} is filled with a device type name. The leading // searches the whole document even
        /// when the query is run from a node, so every DeviceType with that Name adds its mappings.
        /// </summary>
        private const string QUANTITY_MAPPING_XPATH_QUERY = "//DeviceType[Name='{0}']/Quantities/QuantityMapping";
        /// <summary>
        /// Selects the Name child of every DeviceType anywhere in the document, in document order.
        /// A name that occurs twice is returned twice.
        /// </summary>
        private const string DEVICE_TYPE_NAME_XPATH_QUERY = "//DeviceType/Name";

        private readonly XmlDocument _document;
        private readonly XmlNamespaceManager _namespaceManager;

        private PalExtractionProfileParser(XmlDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            _document = document;

            // The xsi and xsd prefixes are registered on a manager built from the document's own
            // name table and passed to every query.
            _namespaceManager = new XmlNamespaceManager(_document.NameTable);
            _namespaceManager.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            _namespaceManager.AddNamespace("xsd", "http://www.w3.org/2001/XMLSchema");
        }

        /// <summary>
        /// Gets the extraction metadata in template form.
        /// </summary>
        public JObject GetExtractionTemplate()
        {
            // Entries is placed in the template before it is filled. The template holds this same
            // instance, so device types added in the loop appear in the returned object.
            var entries = new JObject();

            var template = new JObject
            {
                { "id", PalIdentifier } ,
                { "display-name", PalDisplayName },
                { "version", ParserVersion },
                { "entries", entries }
            };

            // Example: a profile with device types Meter and Breaker yields entries { "Meter":
            // [...], "Breaker": [...] }. Each array item carries the origin-id, target-id and
            // scale-factor keys from QuantityMapping's attributes.
            foreach (var pair in GetDeviceTypeQuantityMappings())
            {
                var maps = new JArray();
                entries.Add(pair.Key, maps);

                foreach (var item in pair.Value)
                {
                    maps.Add(JObject.FromObject(item));
                }
            }

            return template;
        }

        /// <summary>
        /// Gets the device type quantity mappings.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public Dictionary<String, List<QuantityMapping>> GetDeviceTypeQuantityMappings()
        {
            // Keys keep their original case and are compared ordinally, so names that differ only
            // in case become separate entries.
            var mapping = new Dictionary<String, List<QuantityMapping>>();

            // get the device types ...
            var deviceTypeNames = _document.SelectNodes(DEVICE_TYPE_NAME_XPATH_QUERY, _namespaceManager);
            if (deviceTypeNames == null)
            {
                return mapping;
            }

            foreach (XmlNode deviceTypeName in deviceTypeNames)
            {
                // A repeated device type name is skipped here. Because the query below searches
                // the whole document, the first occurrence has already collected the mappings of
                // every DeviceType with that name.
                if (!mapping.ContainsKey(deviceTypeName.InnerText))
                {
                    var values = new List<QuantityMapping>();
                    mapping.Add(deviceTypeName.InnerText, values);

                    // Example: the name Meter gives
                    // //DeviceType[Name='Meter']/Quantities/QuantityMapping.
                    var xpathQuery = String.Format(QUANTITY_MAPPING_XPATH_QUERY, deviceTypeName.InnerText);
                    var mappingNodes = deviceTypeName.SelectNodes(xpathQuery, _namespaceManager);
                    if (mappingNodes != null)
                    {
                        foreach (XmlNode node in mappingNodes)
                        {
                            // StartName, EndName and ScalingFactor are read as child elements. If
                            // one is absent, the indexer returns null and reading InnerText
                            // throws. ScalingFactor is parsed with the invariant culture, so "0.5"
                            // is read with a dot as the decimal separator on any machine locale.
                            var qm = new QuantityMapping
                            {
                                OriginId = node["StartName"].InnerText,
                                TargetId = node["EndName"].InnerText,
                                ScalingFactor = Convert.ToDouble(node["ScalingFactor"].InnerText, CultureInfo.InvariantCulture)
                            };

                            values.Add(qm);
                        }
                    }
                }
            }

            return mapping;
        }

        /// <summary>
        /// Reads and parses the file at path. A blank path throws ArgumentNullException, and file
        /// or XML errors propagate to the caller.
        /// </summary>
        public static PalExtractionProfileParser Load(String path)
        {
            if (String.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            XmlDocument xmlDocument;

            using (var reader = new StreamReader(path))
            {
                // wrap the stream reader in a using block to ensure the reader gets closed
                xmlDocument = LoadXmlDocument(reader);
            }

            return new PalExtractionProfileParser(xmlDocument);
        }

        /// <summary>
        /// Same as Load, but parses XML text held in memory. Blank text is rejected before parsing.
        /// </summary>
        public static PalExtractionProfileParser Parse(String text)
        {
            if (String.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentNullException("text");
            }

            XmlDocument xmlDocument;

            using (var reader = new StringReader(text))
            {
                // wrap the string reader in a using block to ensure the reader gets closed
                xmlDocument = LoadXmlDocument(reader);
            }

            return new PalExtractionProfileParser(xmlDocument);
        }

        /// <summary>
        /// Load and Parse share this method so the same reader settings apply to both.
        /// DtdProcessing.Ignore skips any DOCTYPE declaration instead of throwing on it.
        /// </summary>
        private static XmlDocument LoadXmlDocument(TextReader inputReader)
        {
            var document = new XmlDocument();
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore };
            // Disposing the XmlReader does not close the TextReader it wraps; the caller closes
            // that reader in its own using block.
            using (var xmlReader = XmlReader.Create(inputReader, settings))
            {
                document.Load(xmlReader);
            }

            return document;
        }
    }
}
