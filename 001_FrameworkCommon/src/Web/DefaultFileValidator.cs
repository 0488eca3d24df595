namespace Framework.Common.Web
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Collections.ObjectModel;


    /// <summary>
    /// Default implementation of the IFileValidator interface
    /// </summary>
    public class DefaultFileValidator : IFileValidator
    {
        private readonly HashSet<string> _extensions;
        private readonly HashSet<string> _contentTypes;

        /// <summary>
        /// Initializes a new instance of the DefaultFileValidator class using the specified list of extensions and content types.
        /// </summary>
        /// <param name="extensions">
        /// The extensions list.
        /// </param>
        /// <param name="contentTypes">
        /// The content types list.
        /// </param>
        public DefaultFileValidator(IEnumerable<string> extensions, IEnumerable<string> contentTypes)
        {
            if (extensions == null)
            {
                throw new ArgumentNullException("extensions");
            }
            if (contentTypes == null)
            {
                throw new ArgumentNullException("contentTypes");
            }

            // use Set so extensions and contentTypes will only exist once each
            _extensions = new HashSet<string>(extensions);
            // The sets use the default case-sensitive comparer. Entries differing only in case are
            // both kept, and the emptiness check below counts distinct entries.
            _contentTypes = new HashSet<string>(contentTypes);

            // there must be a set of valid file extensions and valid content types
            if ((_extensions.Count == 0) || (_contentTypes.Count == 0))
            {
                throw new ArgumentException("File validation requires at least one extension and content type.");
            }
        }

        /// <summary>
        /// Gets the valid file Extensions for the validator
        /// </summary>
        public ICollection<string> Extensions
        {
            get
            {
                // Each call copies the set into a new read-only list, so callers cannot change the
                // validator's extensions.
                return new ReadOnlyCollection<string>(_extensions.ToList());
            }
        }

        /// <summary>
        /// Validate the file name and return whether it is valid or not
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns>True if file name and extension are valid</returns>
        public bool IsSupportedName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }

            // assertion - file name cannot have a / or \, it must be name with extensions only
            if (Path.GetFileName(fileName) != fileName)
            {
                return false;
            }

            // Contains with a comparer is the LINQ extension, a linear scan that ignores case
            // rather than a hash lookup. Path.GetExtension includes the leading dot, so entries
            // must be written as ".ext".
            return _extensions.Contains(Path.GetExtension(fileName), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the valid content types for the validator
        /// </summary>
        public ICollection<string> ContentTypes
        {
            get
            {
                return new ReadOnlyCollection<string>(_contentTypes.ToList());
            }
        }

        /// <summary>
        ///  Validate the ContentType and return whether it is valid or not
        /// </summary>
        /// <param name="contentType">Http content type</param>
        /// <returns>True if content type is valid</returns>
        public bool IsSupportedContent(string contentType)
        {
            if (string.IsNullOrWhiteSpace(contentType))
            {
                return false;
            }

            return _contentTypes.Contains(contentType, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Validates the specified file
        /// </summary>
        /// <param name="fileName">Name of the file to be validated</param>
        /// <param name="contentType">ContentType of the file to be validated</param>
        /// <param name="fileStream">FileContent as a Stream</param>
        /// <exception cref="System.ArgumentNullException">
        /// ContentType is missing in the file to be validated.
        /// or
        /// FileName is missing in the file to be validated.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// The content type is not supported.
        /// or
        /// The file name is not supported.
        /// </exception>
        public void Validate(string fileName, string contentType, Stream fileStream)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            // Whitespace-only input is reported as ArgumentNullException, the same as null.
            if (string.IsNullOrWhiteSpace(contentType))
            {
                throw new ArgumentNullException("contentType");
            }

            // This goes through the ContentTypes property, which copies the set on each call.
            if (!ContentTypes.Contains(contentType, StringComparer.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The content type is not supported.");
            }

            // Only the extension is checked here; directory parts in fileName are not examined by
            // this method.
            if (!Extensions.Contains(Path.GetExtension(fileName), StringComparer.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The file name is not supported.");
            }

            // Runs only after the name and content type have passed. The base implementation
            // accepts any content, and subclasses override it to inspect the stream.
            ValidateFileContents(fileName, contentType, fileStream);
        }

        /// <summary>
        /// Validates the contents of a file
        /// </summary>
        /// <param name="fileName">Name of the file</param>
        /// <param name="contentType">The type of the content</param>
        /// <param name="fileStream">The file stream to be validated</param>
        protected virtual void ValidateFileContents(string fileName, string contentType, Stream fileStream)
        {
        }
    }
}
