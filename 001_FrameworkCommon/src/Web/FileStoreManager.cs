namespace Framework.Common.Web
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;


    /// <summary>
    ///   Manages the storage of uploaded files.
    /// </summary>
    public class FileStoreManager
    {
        private readonly IFileValidator _validator;

        private const long DEFAULT_MAX_STORE_SIZE_GB = 2L;
        /// <summary>
        /// 1073741824 is 1024^3 (2^30). The default of 2 GB allows 2147483648 bytes.
        /// </summary>
        private const long BYTES_PER_GIGABYTE = 1073741824L;

        private readonly DirectoryInfo _storageDirectory;

        /// <summary>
        /// Gets or sets the maximum size of the maximum supported file store in gigabytes.
        /// </summary>
        ///
        /// <value>
        /// The maximum size of the maximum supported file store in gigabytes.
        /// </value>
        public long MaximumStorageSizeGigabytes { get; set; }

        /// <summary>
        /// Gets the file store directory.
        /// </summary>
        ///
        /// <value>
        /// The file store directory.
        /// </value>
        public string FileStoreDirectory
        {
            get
            {
                return _storageDirectory.FullName;
            }
        }

        /// <summary>
        ///   Initializes a new instance of the FileStoreManager class.
        /// </summary>
        /// 
        /// <param name="fileStoreDirectoryPath"> Full pathname of the file store directory.</param>
        /// <param name="validator"> The validator.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Validator cannot be null.
        /// or
        /// File store directory cannot be null, empty, or whitespace.
        /// </exception>
        /// <exception cref="System.ArgumentException">The file store directory path must be rooted.</exception>
        public FileStoreManager(string fileStoreDirectoryPath, IFileValidator validator)
        {
            if (validator == null)
            {
                throw new ArgumentNullException("validator");
            }

            if (string.IsNullOrWhiteSpace(fileStoreDirectoryPath))
            {
                throw new ArgumentNullException("fileStoreDirectoryPath");
            }

            // Requiring a rooted path keeps the store location independent of the process working
            // directory.
            if (!Path.IsPathRooted(fileStoreDirectoryPath))
            {
                throw new ArgumentException("The file store directory path must be rooted.");
            }

            // CreateDirectory also creates any missing parent directories.
            if (!Directory.Exists(fileStoreDirectoryPath))
            {
                Directory.CreateDirectory(fileStoreDirectoryPath);
            }

            _storageDirectory = new DirectoryInfo(fileStoreDirectoryPath);
            _validator = validator;
            // This can be changed after construction; each Add reads the current value.
            MaximumStorageSizeGigabytes = DEFAULT_MAX_STORE_SIZE_GB;
        }

        /// <summary>
        ///   Gets a file name collection for all files that exist in the file store.
        /// </summary>
        ///
        /// <value>
        /// The file names.
        /// </value>
        public IEnumerable<string> FileNames => 
            from fullFileName in Directory.GetFiles(FileStoreDirectory)
            select Path.GetFileName(fullFileName)
            into fileName
            where _validator.IsSupportedName(fileName)
            select fileName;

        /// <summary>
        /// Deletes the specified file.
        /// </summary>
        /// <param name="fileName">
        ///     Name of the file.
        /// </param>
        public void Delete(string fileName)
        {
            // An unsupported name throws. A supported name with no file behind it is ignored.
            string filePath = GetFullPathSafe(fileName);
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Adds the specified file to the file store.
        /// </summary>
        ///
        /// <remarks>
        /// This method expects that the <see cref="Stream"/> is currently pointing to the beginning of the <see cref="Stream"/>,
        /// which is position zero. If this is not the case, you may see an <see cref="System.ArgumentException"/> due to
        /// specifying invalid parameters.
        /// </remarks>
        ///
        /// <param name="fileName">
        /// The file name.
        /// </param>
        /// <param name="contentType">
        /// The content type.
        /// </param>
        /// <param name="fileStream">
        /// A stream used to read the file's contents.
        /// </param>
        ///
        /// <returns>
        /// A <see cref="FileInfo"/> object that denotes the file that was added to the file store.
        /// </returns>
        ///
        /// <exception cref="ArgumentNullException">
        /// <paramref name="fileStream"/> is <see langword="null"/>.
        /// </exception>
        ///
        /// <exception cref="ArgumentException">
        /// <list type="bullet">
        ///   <item>
        ///     <description>The file name specified by <paramref name="fileName"/> is not valid.</description>
        ///   </item>
        ///   <item>
        ///     <description>
        ///     The file's contents are not valid according to the validator specified in the constructor.
        ///     </description>
        ///   </item>
        ///   <item>
        ///     <description>
        ///     The file contents specified by <paramref name="fileStream"/> are not valid. The <see cref="Stream"/> may not
        ///     be pointing to the beginning of the <see cref="Stream"/>.
        ///     </description>
        ///   </item>
        /// </list>
        /// </exception>
        public FileInfo Add(string fileName, string contentType, Stream fileStream)
        {
            if (fileStream == null)
            {
                throw new ArgumentNullException("fileStream");
            }

            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            // Check if upload will exceed maximum allocated storage
            CheckStorageSize();

            // replace characters that are not supported in stored file names
            fileName = fileName.Replace('#', '_');
            fileName = fileName.Replace('&', '_');
            fileName = fileName.Replace('%', '_');
            fileName = fileName.Replace('+', '_');

            // Validation and storage both use the name after replacement, so the stored name can
            // differ from the caller's. The returned FileInfo gives the actual name.
            string fullFilePath = GetFullPathSafe(fileName);
            // The validator may read the stream, which is why the copy below seeks back to the
            // start.
            _validator.Validate(fileName, contentType, fileStream);

            // FileMode.Create overwrites an existing file of the same name.
            using (FileStream fileWriteStream = new FileStream(fullFilePath, FileMode.Create, FileAccess.Write))
            {
                // Seek throws NotSupportedException on a non-seekable stream, so fileStream must
                // support seeking.
                fileStream.Seek(0, SeekOrigin.Begin);
                fileStream.CopyTo(fileWriteStream);
            }

            return new FileInfo(fullFilePath);
        }

        /// <summary>
        /// Gets the file information.
        /// </summary>
        /// 
        /// <param name="fileName"> Filename of the file.</param>
        /// 
        /// <returns> The file information.</returns>
        public FileInfo GetFileInfo(string fileName)
        {
            return new FileInfo(GetFullPathSafe(fileName));
        }

        /// <summary>
        ///   Throws an ArgumentException if the provided file name is not supported. Otherwise, returns the full
        ///   path to the file.
        /// </summary>
        /// <param name="fileName"> The name of the file.</param>
        protected string GetFullPathSafe(string fileName)
        {
            ThrowIfNameNotSupported(fileName);
            // The combined path stays directly inside the store only if the validator rejects
            // names with directory parts. DefaultFileValidator does reject them.
            return Path.Combine(FileStoreDirectory, fileName);
        }

        protected void ThrowIfNameNotSupported(string fileName)
        {
            if (!_validator.IsSupportedName(fileName))
            {
                throw new ArgumentException("File name contains invalid characters or extension is not supported.");
            }
        }

        /// <summary>
        /// Check whether the current files in the file store directory 
        /// reach the MaximumStorage size allocated
        /// </summary>
        private void CheckStorageSize()
        {
            // The multiplication is unchecked long arithmetic. Values above long.MaxValue / 2^30
            // (about 8.6 billion GB) wrap around.
            long maxStorageBytes = MaximumStorageSizeGigabytes * BYTES_PER_GIGABYTE;
            long storageTotal = 0;

            // GetFiles lists only the top-level directory, including files the validator would not
            // report in FileNames.
            FileInfo[] fileInfoCollection = _storageDirectory.GetFiles();
            foreach (FileInfo fileInfoResult in fileInfoCollection)
            {
                storageTotal += fileInfoResult.Length;
                // Only files already stored are counted; the incoming file's size is not included.
                // The check throws as soon as the running total reaches the limit, so the limit
                // itself counts as exceeded.
                if (storageTotal >= maxStorageBytes)
                {
                    throw new ArgumentException("Maximum file storage size exceeded.");
                }
            }
        }
    }
}
