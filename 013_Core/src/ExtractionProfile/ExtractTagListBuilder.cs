using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;
using DraveDex.Cloud.Core.Models;
using System.Linq;

namespace DraveDex.Cloud.Core.ExtractionProfile
{
    /// <summary>
    /// Builds lists of extract tags from source metadata and extraction templates.
    /// </summary>
    public class ExtractTagListBuilder
    {
        /// <summary>
        /// BuildExtractTag changes this one shared parser's state on every call, so calls on one
        /// builder must not overlap.
        /// </summary>
        private readonly IExtractTagParser _parser;

        public ExtractTagListBuilder()
            : this(new SourceMeasureTagParser())
        { 
        }

        public ExtractTagListBuilder(IExtractTagParser parser)
        {
            if (parser == null)
            {
                throw new ArgumentNullException("parser");
            }
            _parser = parser;
        }

        /// <summary>
        /// Returns a list of extract tags based on the "source" tag metadata of the site information
        /// and the entries of the extraction template.
        /// </summary>
        public IEnumerable<IExtractTag> GetExtractTags(SiteInformation information, ExtractTemplate template)
        {
            if (information == null)
            {
                throw new ArgumentNullException("information");
            }
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }
            
            // Need to make sure that there's at least a container of "source" values and a minimum of one value.
            Dictionary<String, Dictionary<String, String>> sourceMetadata;
            // Without a "source" container no tags are built, even if other metadata containers
            // exist.
            if (!information.TagMetadata.TryGetValue("source", out sourceMetadata))
            {
                return Enumerable.Empty<IExtractTag>();
            }

            // Goes through JSON to reach the dictionary overload.
            var sourceElements = JObject.FromObject(sourceMetadata);
            var entries = template.Entries;

            return GetExtractTags(sourceElements, entries);
        }

        /// <summary>
        /// Returns a list of extract tags based on site information and extraction template.
        /// </summary>
        public IEnumerable<IExtractTag> GetExtractTags(JObject sourceMetadata, JObject extractionTemplateEntries)
        {
            if (sourceMetadata == null)
            {
                throw new ArgumentNullException("sourceMetadata");
            }
            if (extractionTemplateEntries == null)
            {
                throw new ArgumentNullException("extractionTemplateEntries");
            }

            // Metadata maps each source name to its properties. The template maps each device type
            // to its quantity mappings.
            var metadata = sourceMetadata.ToObject<Dictionary<string, Dictionary<string, string>>>();
            var template = extractionTemplateEntries.ToObject<Dictionary<string, List<QuantityMapping>>>();

            return GetExtractTags(metadata, template);
        }

        /// <summary>
        /// Returns a list of extract tags based on site information and extraction template.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public IEnumerable<IExtractTag> GetExtractTags(Dictionary<string, Dictionary<string, string>> sourceMetadata, Dictionary<String, List<QuantityMapping>> extractionTemplate)
        {
            if (sourceMetadata == null)
            {
                throw new ArgumentNullException("sourceMetadata");
            }
            if (extractionTemplate == null)
            {
                throw new ArgumentNullException("extractionTemplate");
            }
            
            var tagList = new List<IExtractTag>();

            foreach (var pair in sourceMetadata)
            {
                var source = pair.Key;
                // A source with no "device-type" value adds no tags.
                var deviceType = GetDeviceType(pair.Value);

                if (!String.IsNullOrWhiteSpace(deviceType))
                {
                    List<QuantityMapping> mappings;
                    // A device type found in the template with an empty list adds nothing and does
                    // not fall back to "Default".
                    if (extractionTemplate.TryGetValue(deviceType, out mappings))
                    {
                        if (mappings.Count > 0)
                        {
                            foreach (var mapping in mappings)
                            {
                                // origin id is the source measure (e.g. "BOLT AMP A 1")
                                var et = BuildExtractTag(source, mapping.OriginId);
                                tagList.Add(et);
                            }
                        }
                    }
                    else if (extractionTemplate.TryGetValue("Default", out mappings))
                    {
                        foreach (var mapping in mappings)
                        {
                            // origin id is the source measure (e.g. "BOLT AMP A 1")
                            var et = BuildExtractTag(source, mapping.OriginId);
                            tagList.Add(et);
                        }
                    }
                }
            }
            
            // Keys are not de-duplicated or sorted.
            return tagList;
        }

        /// <summary>
        /// sourceInfo must not be null.
        /// </summary>
        private static string GetDeviceType(IReadOnlyDictionary<string, string> sourceInfo)
        {
            string deviceType;
            return sourceInfo.TryGetValue("device-type", out deviceType) ? deviceType : null;
        }

        /// <summary>
        /// For source "S1" and measure "BOLT AMP A 1" the key is "BOLT AMP A 1@S1". A blank origin
        /// id makes the parser throw.
        /// </summary>
        private IExtractTag BuildExtractTag(string source, string measure)
        {
            _parser.SetSourceMeasure(source, measure);

            return new SimpleExtractTag
            {
                Key = _parser.Key
            };
        }
    }
}
