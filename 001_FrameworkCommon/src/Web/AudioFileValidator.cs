namespace Framework.Common.Web
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;


    /// <summary>
    ///   Validation concrete implementation for uploaded media files.
    /// </summary>
    public class AudioFileValidator : DefaultFileValidator
    {
        /// <summary>
        /// Used by the parameterless constructor as the accepted extensions and content types.
        /// </summary>
        private static readonly string[] ValidExtensions = { ".mp3", ".wav" };
        private static readonly string[] ValidContentTypes = { "audio/x-mpeg-3", "audio/mp3", "audio/mpeg", "audio/x-wav", "audio/wav" };

        private const int DEFAULT_MINIMUM_BYTES = 512;

        /// <summary>
        ///   Initializes a new instance of the AudioFileValidator class, for audio files.
        /// </summary>
        public AudioFileValidator()
            : this(ValidExtensions, ValidContentTypes)
        {
        }

         /// <summary>
         /// Both the number of header bytes inspected and the smallest accepted file length. Zero
         /// skips both checks, since an empty read matches nothing, and a negative value makes the
         /// buffer allocation throw.
         /// </summary>
         public int MinimumImageSize { get; set; } = DEFAULT_MINIMUM_BYTES;

        /// <summary>
        ///   Initializes a new instance of the AudioFileValidator class.
        /// </summary>
        /// 
        /// <param name="extensions"> The set of media file extensions.</param>
        /// <param name="contentTypes"> The set of valid media content types.</param>
        public AudioFileValidator(IEnumerable<string> extensions, IEnumerable<string> contentTypes)
            : base(extensions, contentTypes)
        {
        }

        /// <summary>
        /// Validates the contents of a file
        /// </summary>
        /// <param name="fileName">Name of the File</param>
        /// <param name="contentType">The Type of the Content</param>
        /// <param name="fileStream">The file stream to be validated</param>
        protected override void ValidateFileContents(string fileName, string contentType, Stream fileStream)
        {
            if (fileStream == null)
            {
                throw new ArgumentNullException("fileStream");
            }

            // For the audio validation, we read the start of the file as a binary file, then 
            // examine a string version of the first 512 bytes. We then check the string version against
            // a list of web page keywords that would not be normally found in an audio file.
            // It is not meant to be a comprehensive check, but just some basic validation.
            try
            {
                if (!fileStream.CanRead)
                {
                    throw new ArgumentException("Cannot read from media data.");
                }

                // Rewinds so the check always sees the first bytes, whatever position the caller
                // left the stream at.
                fileStream.Seek(0, SeekOrigin.Begin);

                // check the first N bytes - media cannot be < N bytes and should not contain invalid characters
                byte[] imageBytes = new byte[MinimumImageSize];
                // Only one Read call is made, and any result below the requested count rejects the
                // file as too small.
                if (fileStream.Read(imageBytes, 0, MinimumImageSize) < MinimumImageSize)
                {
                    throw new ArgumentException("File size is too small to be valid media.");
                }

                // Invalid UTF-8 sequences decode to replacement characters, while ASCII markup
                // such as "<html" survives intact for the pattern below.
                string stringData = Encoding.UTF8.GetString(imageBytes);
                const string REGEX_HACK_PATTERN =
                    @"<script|<html|<head|<title|<body|<pre|<table|<a\s+href|<img|<plaintext|<cross\-domain\-policy";
                // IgnoreCase also catches forms like "<SCRIPT", and CultureInvariant keeps that
                // case folding independent of the current culture.
                if (Regex.IsMatch(stringData, REGEX_HACK_PATTERN,
                    RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant))
                {
                    throw new ArgumentException("The media content is not valid.");
                }
            }
            catch (IOException)
            {
                // Read and seek failures are reported with the same exception type as the content
                // checks.
                throw new ArgumentException("The media data cannot be accessed.");
            }
        }
    }
}
