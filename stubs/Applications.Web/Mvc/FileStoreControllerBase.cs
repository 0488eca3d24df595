// Stand-in for the maker's web framework (Applications.Web): the base of controllers that list, serve, take and delete the
// files of a file store (the product keeps them on the web server). The files are kept by Framework.Common's
// FileStoreManager in a folder per controller and subtype below the setting "FileStoreFolder" (default ~/App_Data/FileStore).
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using Framework.Common.Web;

namespace Applications.Web.Mvc
{
    public abstract class FileStoreControllerBase : ServiceControllerBase
    {
        /// <summary>The setting naming the folder of the file store ("~/" for the application's folder).</summary>
        public const string FileStoreFolderSetting = "FileStoreFolder";

        /// <summary>The folder of the file store when the setting is absent.</summary>
        public const string DefaultFileStoreFolder = "~/App_Data/FileStore";

        private const int BytesPerMegabyte = 1024 * 1024;

        private static readonly Regex FolderNamePattern = new Regex("^[A-Za-z0-9_-]+$", RegexOptions.CultureInvariant);

        private FileStoreManager _fileStore;

        protected FileStoreControllerBase(string serviceName)
            : base(serviceName)
        {
        }

        /// <summary>Gets the largest file taken, in megabytes.</summary>
        protected virtual int MaximumFileSizeMegabytes => 10;

        /// <summary>Gets the folder of the files of this controller: the store's folder, the controller's name and, where the
        /// route gives one, the subtype (route value "subtype" or "type").</summary>
        /// <exception cref="ArgumentException">The subtype is not a plain name.</exception>
        protected virtual string FileStoreDirectory
        {
            get
            {
                string controllerName = (string)RouteData.Values["controller"] ?? GetType().Name;
                string directory = Path.Combine(GetFileStoreRoot(), controllerName);
                string subtype = Convert.ToString(RouteData.Values["subtype"] ?? RouteData.Values["type"]);
                if (!string.IsNullOrEmpty(subtype))
                {
                    if (!FolderNamePattern.IsMatch(subtype))
                    {
                        throw new ArgumentException($"The file type \"{subtype}\" is not valid.");
                    }
                    directory = Path.Combine(directory, subtype);
                }
                return directory;
            }
        }

        /// <summary>Gets the store of this controller's files.</summary>
        protected FileStoreManager FileStore => _fileStore ?? (_fileStore = new FileStoreManager(FileStoreDirectory, GetFileValidator()));

        /// <summary>
        /// The names of the files in the store (JSON array).
        /// </summary>
        public virtual ActionResult ListFiles()
        {
            return Answer(() => BigJson(FileStore.FileNames.OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList()));
        }

        /// <summary>
        /// The file of the name, with the content type of its extension; 404 when there is none.
        /// </summary>
        public virtual ActionResult GetFile(string name)
        {
            return Answer(() =>
            {
                var file = FileStore.GetFileInfo(name);
                if (!file.Exists)
                {
                    return GetNotFoundResponse($"There is no file \"{name}\".");
                }
                return File(file.FullName, MimeMapping.GetMimeMapping(file.Name));
            });
        }

        /// <summary>
        /// Stores the files of the request (multipart form data), each checked by the validator and no larger than
        /// <see cref="MaximumFileSizeMegabytes"/> (413 otherwise), and answers their stored names (JSON array).
        /// </summary>
        public virtual ActionResult UploadFile()
        {
            return Answer(() =>
            {
                var files = Request.Files;
                if (files == null || files.Count == 0)
                {
                    return ErrorResponseBuilder.GetErrorResponse(ControllerContext, "No file was uploaded.", null, ErrorResponseBuilder.HttpBadRequest);
                }

                long maximumBytes = (long)MaximumFileSizeMegabytes * BytesPerMegabyte;
                for (int index = 0; index < files.Count; index++)
                {
                    if (files[index].ContentLength > maximumBytes)
                    {
                        return ErrorResponseBuilder.GetErrorResponse(ControllerContext, $"The file \"{files[index].FileName}\" is too large.",
                            $"A file may have at most {MaximumFileSizeMegabytes} MB.", ErrorResponseBuilder.HttpRequestEntityTooLarge);
                    }
                }

                var stored = new string[files.Count];
                for (int index = 0; index < files.Count; index++)
                {
                    HttpPostedFileBase file = files[index];
                    stored[index] = FileStore.Add(GetClientFileName(file.FileName), file.ContentType, file.InputStream).Name;
                }
                return BigJson(stored);
            });
        }

        /// <summary>
        /// Deletes the file of the name; 404 when there is none.
        /// </summary>
        public virtual ActionResult Delete(string name)
        {
            return Answer(() =>
            {
                if (!FileStore.GetFileInfo(name).Exists)
                {
                    return GetNotFoundResponse($"There is no file \"{name}\".");
                }
                FileStore.Delete(name);
                return new EmptyResult();
            });
        }

        /// <summary>Gets the validator of the store's file names, content types and contents.</summary>
        protected abstract IFileValidator GetFileValidator();

        /// <summary>
        /// The folder of the file store: the setting "FileStoreFolder" ("~/..." and relative paths from the application's
        /// folder), by default ~/App_Data/FileStore.
        /// </summary>
        protected static string GetFileStoreRoot()
        {
            string folder = ConfigurationManager.AppSettings[FileStoreFolderSetting];
            if (string.IsNullOrWhiteSpace(folder))
            {
                folder = DefaultFileStoreFolder;
            }
            if (Path.IsPathRooted(folder) && !folder.StartsWith("~", StringComparison.Ordinal))
            {
                return folder;
            }

            string relative = folder.TrimStart('~').TrimStart('/', '\\');
            string mapped = HostingEnvironment.IsHosted ? HostingEnvironment.MapPath("~/" + relative.Replace('\\', '/')) : null;
            return mapped ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relative.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>The name of a file that a client uploads, without the folders some browsers send (with either separator).</summary>
        private static string GetClientFileName(string fileName)
        {
            if (fileName == null)
            {
                return string.Empty;
            }
            return fileName.Substring(fileName.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        }

        /// <summary>The answer of <paramref name="action"/>, or 400 when the file name, type or contents are not valid.</summary>
        private ActionResult Answer(Func<ActionResult> action)
        {
            try
            {
                return action();
            }
            catch (ArgumentException error)
            {
                return ErrorResponseBuilder.GetErrorResponse(ControllerContext, error.Message, null, ErrorResponseBuilder.HttpBadRequest);
            }
        }
    }
}
