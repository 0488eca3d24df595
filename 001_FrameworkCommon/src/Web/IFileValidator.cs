using System.Collections.Generic;
using System.IO;

namespace Framework.Common.Web
{
    /// <summary>
    /// Webservice file validation utility.
    /// </summary>
    public interface IFileValidator
    {
        /// <summary>
        /// Supported file extensions.
        /// </summary>
        ICollection<string> Extensions { get; }

        /// <summary>
        /// Supported content types.
        /// </summary>
        ICollection<string> ContentTypes { get; }

        /// <summary>
        /// Check if a file extension is supported.
        /// </summary>
        /// <param name="fileName">The file name to check.</param>
        /// <returns>Indicates if the file extension is supported.</returns>
        bool IsSupportedName(string fileName);

        /// <summary>
        /// Check if a content type is supported.
        /// </summary>
        /// <param name="contentType">The content type to check against.</param>
        /// <returns>Indicates if the content type is supported.</returns>
        bool IsSupportedContent(string contentType);

        /// <summary>
        /// Throws an ModuleException if the file does not meet the validation criteria.
        /// </summary>
        /// <param name="fileName">The file name to check.</param>
        /// <param name="contentType">The content type to check against.</param>
        /// <param name="fileStream">The file stream to read for security checks.</param>
        /// <exception cref="Framework.Common.Exceptions.ModuleException">The exception exception that names the invalid content type and supported content type.</exception>
        void Validate(string fileName, string contentType, Stream fileStream);
    }
}
