using System;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace Framework.Common.Configuration
{
    /// <summary>
    /// Opens .config files that sit beside the entry assembly, instead of the application's own
    /// configuration file.
    /// </summary>
    public static class AssemblyConfiguration
    {
        public static System.Configuration.Configuration Load(string configurationFileName)
        {
            if (String.IsNullOrEmpty(configurationFileName))
            {
                throw new ArgumentException(FrameworkCommonResources.ArgumentMustHaveValue, "configurationFileName");
            }

            // Mapping the file as an exe configuration lets any named file be opened, not only the
            // application's default config.
            var ExeConfigurationFileMap = new ExeConfigurationFileMap
            {
                ExeConfigFilename = GetAssemblyLocatedPath(configurationFileName)
            };

            return (ConfigurationManager.OpenMappedExeConfiguration(
                ExeConfigurationFileMap, ConfigurationUserLevel.None));
        }

        public static AppSettingsSection LoadAppSettings(string configurationFileName)
        {
            return (AssemblyConfiguration.Load(configurationFileName).AppSettings);
        }

        public static ConfigurationSection LoadNamedSection(string configurationFileName, string sectionName)
        {
            if (String.IsNullOrEmpty(sectionName))
            {
                throw new ArgumentException(FrameworkCommonResources.ArgumentMustHaveValue, "sectionName");
            }

            // Returns null when the file declares no section with that name.
            return (AssemblyConfiguration.Load(configurationFileName).GetSection(sectionName));
        }
        
        public static T LoadNamedSection<T>(string configurationFileName, string sectionName)
          where T : ConfigurationSection
        {
            // A missing section casts to null. A section of another type throws
            // InvalidCastException.
            return ((T)AssemblyConfiguration.LoadNamedSection(configurationFileName, sectionName));
        }

        /// <summary>
        /// Returns the absolute path to the file located within the assembly's current location.
        /// If a rooted path is supplied, returns that path unchanged.
        /// </summary>
        /// <param name="fileName">A file name, which may be strictly a file name, or a
        /// relative path</param>
        public static string GetAssemblyLocatedPath(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException(FrameworkCommonResources.ArgumentMustHaveValue, "fileName");
            }

            if (Path.IsPathRooted(fileName))
            {
                return (fileName);
            }

            // When no codebase directory is found, combining with an empty string leaves the name
            // relative. For example, "app.config" stays "app.config" and resolves against the
            // current directory.
            return (Path.Combine(AssemblyConfiguration.GetAssemblyCodebaseDirectory() ?? String.Empty, fileName));
        }

        /// <summary>
        /// Returns the local directory path of the assembly (this is different than the directory where
        /// the executable has been placed, if one's been provided)
        /// </summary>
        /// 
        /// NOTE:
        /// The CodeBase directory will maintain the following format (given the assembly has the name testAssembly of
        /// type testAssemblyType): file:\C:\Projects\TestAssembly\bin\Debug
        /// 
        private static string GetAssemblyCodebaseDirectory()
        {
            string fullyQualifiedAssemblyPath = Path.GetDirectoryName(GetAssembly().CodeBase);
            if (!String.IsNullOrEmpty(fullyQualifiedAssemblyPath))
            {
                // Strip out the 'file:' prefix from the local codebase directory, since 
                // it's not a valid path format
                fullyQualifiedAssemblyPath = fullyQualifiedAssemblyPath.Replace(@"file:\", String.Empty).Replace("file:", String.Empty);
            }

            return (fullyQualifiedAssemblyPath);
        }

        private static Assembly GetAssembly()
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly == null)
            {
                // Use the entry assembly if we have one, otherwise try to use the executing one.
                // (WebHost instance services do not have an entry assembly, for example)
                assembly = Assembly.GetExecutingAssembly();
            }

            if (assembly == null)
            {
                throw new InvalidOperationException("Could not locate assembly.");
            }

            return (assembly);
        }
    }
}
