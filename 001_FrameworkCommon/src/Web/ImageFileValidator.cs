namespace Framework.Common.Web
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;


    /// <summary>
    ///   Validation concrete implementation for uploaded image files.
    /// </summary>
    public class ImageFileValidator : DefaultFileValidator
    {
        /// <summary>
        /// Used by the parameterless constructor as the accepted extensions and content types.
        /// </summary>
        private static readonly string[] ImageExtensions = { ".jpg", ".png", ".gif", ".jpeg" };
        private static readonly string[] ImageContentTypes = { "image/jpg", "image/jpeg", "image/pjpeg", "image/gif", "image/x-png", "image/png" };

        private const int DEFAULT_IMAGE_MINIMUM_BYTES = 512;

        /// <summary>
        ///   Initializes a new instance of the ImageFileValidator class, for image files.
        /// </summary>
        public ImageFileValidator()
            : this(ImageExtensions, ImageContentTypes)
        {
        }

        /// <summary>
        /// Both the number of header bytes inspected and the smallest accepted file length. Zero
        /// skips both checks, and a negative value makes the buffer allocation throw.
        /// </summary>
        public int MinimumImageSize { get; set; } = DEFAULT_IMAGE_MINIMUM_BYTES;

        /// <summary>
        ///   Initializes a new instance of the ImageFileValidator class.
        /// </summary>
        /// 
        /// <param name="extensions"> The set of image file extensions.</param>
        /// <param name="contentTypes"> The set of valid image content types.</param>
        public ImageFileValidator(IEnumerable<string> extensions, IEnumerable<string> contentTypes)
            : base(extensions, contentTypes)
        {
        }

        /// <summary>
        /// Validates the contents of a file
        /// </summary>
        /// <param name="fileName">Name of the file</param>
        /// <param name="contentType">The type of the content</param>
        /// <param name="fileStream">The file stream to be validated</param>
        protected override void ValidateFileContents(string fileName, string contentType, Stream fileStream)
        {
            if (fileStream == null)
            {
                throw new ArgumentNullException("fileStream");
            }

            // For the image validation, we read the start of the file as a binary file, then 
            // examine a string version of the first 512 bytes. We then check the string version against
            // a list of web page keywords that would not be normally found in an image file.
            // It is not meant to be a comprehensive check, but just some basic validation.
            try
            {
                if (!fileStream.CanRead)
                {
                    throw new ArgumentException("Cannot read from image data.");
                }

                // Rewinds so the check always sees the first bytes, whatever position the caller
                // left the stream at.
                fileStream.Seek(0, SeekOrigin.Begin);

                // check the first N bytes - image cannot be < N bytes and should not contain invalid characters
                byte[] imageBytes = new byte[MinimumImageSize];
                // Only one Read call is made, and any result below the requested count rejects the
                // file as too small.
                if (fileStream.Read(imageBytes, 0, MinimumImageSize) < MinimumImageSize)
                {
                    throw new ArgumentException("File size is too small to be a valid image.");
                }

                // Invalid UTF-8 sequences decode to replacement characters, while ASCII markup
                // survives intact for the pattern below.
                string stringData = Encoding.UTF8.GetString(imageBytes);
                const string REGEX_HACK_PATTERN =
                    @"<script|<html|<head|<title|<body|<pre|<table|<a\s+href|<img|<plaintext|<cross\-domain\-policy";
                if (Regex.IsMatch(stringData, REGEX_HACK_PATTERN,
                    RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant))
                {
                    throw new ArgumentException("The image content is not valid.");
                }
            }
            catch (IOException)
            {
                // Read and seek failures are reported with the same exception type as the content
                // checks.
                throw new ArgumentException("The image data cannot be accessed.");
            }

            // now try to create an image from the uploaded data. If the image is not valid, an exception will be thrown.
            try
            {
                // The header check left the stream after the first MinimumImageSize bytes, so it
                // must be rewound before decoding.
                fileStream.Seek(0, SeekOrigin.Begin);
                // Bitmap throws ArgumentException for data it cannot decode. Disposing releases
                // the decoded image at once.
                using (Bitmap imageData = new Bitmap(fileStream))
                {
                    if ((imageData.Width < 1) || (imageData.Height < 1))
                    {
                        throw new ArgumentException("The image content is not valid.");
                    }
                }
            }
            catch (ArgumentException)
            {
                // This also wraps the zero-size ArgumentException above, so every decoding
                // rejection carries this one message. Other exception types pass through
                // unchanged.
                throw new ArgumentException("The content is not an image.");
            }
        }
    }
}
