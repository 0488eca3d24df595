/*
 * Builds and splits tag keys of the form measure@source. SetSourceMeasure composes the key from
 * its two parts, and SetKey splits a key back into them. Each successful call overwrites Source,
 * Measure and Key on the same instance, so a parser shared between callers keeps only the latest
 * result.
 */
using System;

namespace DraveDex.Cloud.Core.ExtractionProfile
{
    /// <summary>
    /// Parses and builds extract tag keys of the form measure@source.
    /// </summary>
    public class SourceMeasureTagParser : IExtractTagParser
    {
        public SourceMeasureTagParser()
        {
            // Platform is always "*"; nothing in the class changes it.
            Platform = "*";
        }

        public string Platform { get; private set; }

        public bool SetKey(string key)
        {
            if (String.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException("key");
            }

            var indexOfAt = key.IndexOf("@", StringComparison.Ordinal);

            // at least one character expected before and after the @ character to consider
            // this a valid key ...
            if (indexOfAt < 1 || indexOfAt >= key.Length - 1)
            {
                return false; 
            }

            // The key is split at the first @, so "a@b@c" gives measure "a" and source "b@c".
            Measure = key.Substring(0, indexOfAt);
            Source = key.Substring(indexOfAt + 1);

            Key = String.Format("{0}@{1}", Measure, Source);

            return true;
        }

        public void SetSourceMeasure(string source, string measure)
        {
            if (String.IsNullOrWhiteSpace(source))
            {
                throw new ArgumentNullException("source");
            }

            if (String.IsNullOrWhiteSpace(measure))
            {
                throw new ArgumentNullException("measure");
            }
            
            Source = source;
            Measure = measure;

            Key = String.Format("{0}@{1}", Measure, Source);
        }

        public string Source { get; private set; }

        public string Measure { get; private set; }

        public string Key { get; private set; }
    }
}
