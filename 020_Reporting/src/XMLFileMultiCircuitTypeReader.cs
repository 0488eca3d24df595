/*
 * Reads multi-circuit type names from MultiCircuitTypes.xml in the application's search path,
 * returning each MultiCircuitType element's text in document order, or an empty list when the file
 * is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace ValreNex.Reporting.View.Provider
{
    public class XMLFileMultiCircuitTypeReader : IMultiCircuitTypeReader
    {
        public List<string> GetAllMultiCircuitTypes()
        {
            // RelativeSearchPath is used when set, otherwise the base directory.
            string filePath = Path.Combine(AppDomain.CurrentDomain.RelativeSearchPath ?? AppDomain.CurrentDomain.BaseDirectory, "MultiCircuitTypes.xml");
            var result = new List<string>();
            if (File.Exists(filePath))
            {
                // DTD declarations in the file are ignored rather than processed.
                XmlReaderSettings settings = new XmlReaderSettings()
                {
                    DtdProcessing = DtdProcessing.Ignore
                };

                using (XmlReader reader = XmlReader.Create(filePath, settings))
                {
                    var doc = XDocument.Load(reader);
                    // Value joins all text inside each element, including nested elements.
                    result.AddRange(doc.Descendants("MultiCircuitType")
                    .Select(element => element.Value));
                }
            }
            return result;
        }
    }
}
