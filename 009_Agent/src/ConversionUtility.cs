/*
 * Static helpers used across the agent cover several jobs: a literal, case-insensitive string
 * replace, and marking SourceInfo entries as excluded by name. They also save and load exclusion
 * lists as XML and check directory ACLs for the current Windows user. Other helpers find files by
 * name prefix, build a base-36 time code, GZip UTF-16 text, and read integer or boolean
 * application settings. The exclusion helpers form a round trip: DeserializeExcludableSources
 * loads a list, ApplyExclusionList marks sources from it, ConstructExtractionEnumeration filters
 * on those marks, and ConstructExclusionList turns the marks back into a list for
 * SerializeExcludableSources.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace DraveDex.Cloud.Agent.Pme
{
    public static class ExtensionMethods
    {
        public static string ReplaceCaseInsensitiveFind(this string input, string findMe, string newValue)
        {
            // The find text is escaped so it matches literally. In the replacement, each "$"
            // followed by digits is rewritten as "$" plus that match, so "$1" becomes "$$1" and is
            // written out as the literal text "$1" rather than a group reference.
            return System.Text.RegularExpressions.Regex.Replace(
                input, System.Text.RegularExpressions.Regex.Escape(findMe), System.Text.RegularExpressions.Regex.Replace(newValue, @"\$[0-9]+", @"$$$0"),
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        public static IEnumerable<SourceInfo> ConstructExtractionEnumeration(this IEnumerable<SourceInfo> sourceList)
        {
            // Keeps only sources marked for extraction and not excluded; the query is deferred, so
            // flags changed before enumeration are seen.
            return sourceList.Where(src => src.Extract && !src.Exclude);
        }

        public static void ApplyExclusionList(this IList<SourceInfo> sourceList, IList<ExcludableSource> exclusionList)
        {
            // A null list on either side leaves every Exclude flag as it was.
            if (sourceList == null || exclusionList == null)
            {
                return;
            }

            // All flags are cleared first so that a source no longer named in the exclusion list
            // becomes included again.
            foreach (SourceInfo src in sourceList)
            {
                src.Exclude = false;
            }

            // Names match by exact, case-sensitive string equality; a name listed twice yields its
            // source twice, which just sets the flag again.
            foreach (SourceInfo src in sourceList.Join(exclusionList, src => src.SourceName, excl => excl.SourceName, (src, excl) => src))
            {
                src.Exclude = true;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public static List<ExcludableSource> ConstructExclusionList(this IEnumerable<SourceInfo> sourceList)
        {
            // Inverse of ApplyExclusionList: one entry per excluded source, in source order, with
            // repeated names kept.
            return sourceList.Where(excl => excl.Exclude).Select(item => new ExcludableSource { SourceName = item.SourceName }).ToList();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "Our Dispose Methods aren't set up properly")]
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public static List<ExcludableSource> DeserializeExcludableSources(string fileName)
        {
            // Any failure, such as a missing file, malformed XML or a different root type, returns
            // null, so callers see null rather than an exception and must tell it apart from an
            // empty list.
            try
            {
                using (FileStream fs = File.Open(fileName, FileMode.Open))
                {
                    XmlSerializer s = new XmlSerializer(typeof(List<ExcludableSource>));

                    using (XmlReader reader = XmlReader.Create(fs))
                    {
                        return (List<ExcludableSource>)s.Deserialize(reader);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "Our Dispose Methods aren't set up properly")]
        public static void SerializeExcludableSources(string fileName, IEnumerable<ExcludableSource> exclusionList)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.CloseOutput = true;
            settings.Indent = true;
            // Entitize writes line breaks inside values as character references so they survive
            // reading back.
            settings.NewLineHandling = NewLineHandling.Entitize;
            settings.Encoding = Encoding.UTF8;
            settings.NamespaceHandling = NamespaceHandling.OmitDuplicates;

            XmlSerializer s = new XmlSerializer(typeof(List<ExcludableSource>));

            // FileMode.Create truncates an existing file; unlike the reader, errors here propagate
            // to the caller.
            using (FileStream fs = File.Open(fileName, FileMode.Create))
            {
                using (XmlWriter writer = XmlWriter.Create(fs, settings))
                {
                    s.Serialize(writer, exclusionList);
                }
            }
        }

        public static bool DirectoryHasPermission(string directoryPath, FileSystemRights accessRight)
        {
            // A null or empty path counts as no permission.
            if (string.IsNullOrEmpty(directoryPath))
            {
                return false;
            }

            try
            {
                AuthorizationRuleCollection rules = Directory.GetAccessControl(directoryPath).GetAccessRules(true, true, typeof(SecurityIdentifier));
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);

                // Succeeds on the first single Allow rule, for a SID the current user holds, that
                // covers every requested bit; rights do not combine across rules, so asking for
                // Read and Write with one rule granting each returns false.
                foreach (FileSystemAccessRule rule in rules)
                {
                    if (!principal.IsInRole(rule.IdentityReference as SecurityIdentifier))
                    {
                        continue;
                    }

                    if (((accessRight & rule.FileSystemRights) == accessRight) && (rule.AccessControlType == AccessControlType.Allow))
                    {
                        return true;
                    }
                }
            }
            catch (ArgumentNullException)
            {
            }
            catch (IOException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            // Reached when no rule matched or one of the caught exceptions occurred.
            return false;
        }

        public static FileInfo[] EnumeratePrefixedFileSet(string outputPathAndFileName)
        {
            // For example "C:\out\report.csv" gives directory "C:\out" and prefix "report", so the
            // search pattern "report*.*" matches report.csv and report_1.csv.
            string directoryName = Path.GetDirectoryName(outputPathAndFileName);

            if (string.IsNullOrEmpty(directoryName))
            {
                directoryName = Directory.GetCurrentDirectory();
            }

            string outputFilePrefix = Path.GetFileNameWithoutExtension(outputPathAndFileName);

            // A path with no file name part, such as one ending in a separator, cannot form a
            // prefix.
            if (string.IsNullOrEmpty(outputFilePrefix))
            {
                throw new ArgumentException("Output path contains no filename.");
            }

            DirectoryInfo directory = new DirectoryInfo(directoryName);
            return directory.GetFiles(outputFilePrefix + "*.*");
        }

        /// <summary>
        /// Seconds since the Unix epoch, written in base 36 with the most significant digit first.
        /// </summary>
        public static string GetEpochTimeCode()
        {
            char[] chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
            long epochTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            string epochTimeCode = string.Empty;

            // For example, 100 seconds gives remainder 28 ("S") then 2 ("2"), so "2S"; a time at
            // or before the epoch gives an empty string.
            while (epochTime > 0)
            {
                epochTimeCode = chars[epochTime % 36] + epochTimeCode;
                epochTime /= 36;
            }

            return epochTimeCode;
        }

        /// <summary>
        /// Null and non-disposable objects are ignored.
        /// </summary>
        public static void DisposeIfDisposable(this object candidate)
        {
            (candidate as IDisposable)?.Dispose();
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "Our Dispose Methods aren't set up properly.")]
        public static byte[] Compress(this string input)
        {
            // Null and empty input both give an empty array.
            if (string.IsNullOrEmpty(input))
            {
                return new byte[0];
            }
#pragma warning disable CA2202 // Do not dispose objects multiple times
            // Text is encoded as UTF-16 (Encoding.Unicode), the same encoding Decompress uses, so
            // the two round-trip.
            using (MemoryStream source = new MemoryStream(Encoding.Unicode.GetBytes(input)))
            {
                using (MemoryStream target = new MemoryStream())
                {
                    using (GZipStream gzip = new GZipStream(target, CompressionMode.Compress))
                    {
#pragma warning restore CA2202 // Do not dispose objects multiple times
                        source.CopyTo(gzip);
                    }
                    // The GZip stream must be disposed first so its final block is flushed;
                    // ToArray still works after that disposal closes the MemoryStream.
                    return target.ToArray();
                }
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "Our Dispose Methods aren't set up properly.")]
        public static string Decompress(this byte[] compressed)
        {
            if (compressed == null)
            {
                throw new ArgumentNullException("compressed");
            }
#pragma warning disable CA2202 // Do not dispose objects multiple times
            using (MemoryStream source = new MemoryStream(compressed))
            {
                using (MemoryStream target = new MemoryStream())
                {
                    using (GZipStream gzip = new GZipStream(source, CompressionMode.Decompress))
                    {
#pragma warning restore CA2202 // Do not dispose objects multiple times
                        gzip.CopyTo(target);
                    }
                    // Decoded only after the GZip stream is disposed, once all bytes have been
                    // copied into target.
                    return Encoding.Unicode.GetString(target.ToArray());
                }
            }
        }

        public static bool IsToggleActive(this string featureToggle)
        {
            if (string.IsNullOrWhiteSpace(featureToggle))
            {
                return false;
            }

            // A missing, unparseable or "false" setting gives false; only a value parsing as true,
            // in any letter case, enables the toggle.
            bool success = bool.TryParse(System.Configuration.ConfigurationManager.AppSettings[featureToggle], out bool isEnable);
            success &= isEnable;

            return success;
        }

        public static int ReadSetting(this string settingName, int defaultValue)
        {
            // A blank setting name skips the lookup and gives the default.
            if (string.IsNullOrWhiteSpace(settingName))
            {
                return defaultValue;
            }

            // A missing or non-integer value, such as "abc", falls back to defaultValue.
            return int.TryParse(System.Configuration.ConfigurationManager.AppSettings[settingName], out int settingValue) ? settingValue : defaultValue;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static string GetUserName()
        {
            string userName;
            // Any failure reading the current Windows identity, like a null name, ends as "unknown
            // user".
            try
            {
                userName = WindowsIdentity.GetCurrent().Name;
            }
            catch (Exception)
            {
                userName = null;
            }
            return userName ?? "unknown user";
        }
    }
}
