using System;
using System.CodeDom.Compiler;
using System.IO;

namespace ValreNex.Messaging
{
    [GeneratedCode("shim", "1.0.0.0")]
    public static class DirectorySize
    {
        public static long Calculate(string path)
        {
            var size = 0L;
            try
            {
                if (path == null || path.Length <= 0)
                    throw new ArgumentException("The path must be specified.", nameof(path));
                
                var directory = new DirectoryInfo(path);
                var fso = directory.GetFileSystemInfos();

                foreach (var file in fso)
                {
                    if (file is FileInfo)
                    {
                        var fi = (FileInfo) file;
                        size += fi.Length;
                    }
                    else if (file is DirectoryInfo)
                    {
                        var di = (DirectoryInfo) file;
                        size += Calculate(di.FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                var message = string.Format("Error occurred while attempting to calculate size of directory with path '{0}':  {1}.", path, ex.Message);
                throw new InvalidOperationException(message, ex);
            }

            return size;
        }
    }
}
