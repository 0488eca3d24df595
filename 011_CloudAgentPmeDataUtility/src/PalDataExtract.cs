/*
 * Runs the PAL extraction executable for a window ending now, unpacks the archive left in the
 * configured directory, and rewrites each .hist XML file there as a JSON CloudDataMessage file
 * beside it. Extract drives three steps in order. LaunchPAExtractCommandLineApp blocks until the
 * extractor exits, UnzipArchive clears old .hist files and extracts PAL_Extract.zip, and
 * ConvertToJson reads whatever .hist files the directory then holds. All three steps work in the
 * directory from Settings.Default.PAL_Location. Extractor failures are only logged, so the later
 * steps still run.
 */
using System;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Xml;
using DraveDex.Cloud.Core.Models;
using System.Diagnostics.CodeAnalysis;
using ValreNex.SystemLog;
using DraveDex.Cloud.Agent.Pme.DataUtility.Properties;

namespace DraveDex.Cloud.Agent.Pme.DataUtility
{
    /// <summary>
    /// Holds no state, and every step reads and writes files in the one directory passed down from
    /// Extract.
    /// </summary>
    public static class PalDataExtract
    {
        /// <summary>
        /// First retrieves data from the specified number of minutes in the past using the PAL
        /// Extraction utility. Then extracts the data from the resulting archive and converts
        /// the data into JSON. The JSON is stored locally.
        /// </summary>
        /// <param name="minutes">Minutes of data to extract.</param>
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "CloudAgentDataUtility")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
        public static void Extract(int minutes)
        {
            var extractorDirectoryPath = Settings.Default.PAL_Location;
            // Path.Combine receives one already-concatenated string, so the configured directory
            // must end with a path separator for the executable path to come out right. The JSON
            // output names are later built from the same directory the same way.
            var extractorExecutablePath = Path.Combine(extractorDirectoryPath + "PALDataExtractor.exe");

            Console.WriteLine("Retrieving archive...");
            // Both bounds use local time and the current culture's default DateTime format, and
            // are passed to the extractor as text.
            var currentDateString = DateTime.Now.ToString();
            var startDateString = GetStartDate(minutes).ToString();
            
            // "PAL_Extract" is the out-file name given to the extractor. UnzipArchive below looks
            // for PAL_Extract.zip in the same directory.
            LaunchPAExtractCommandLineApp(extractorExecutablePath, startDateString, currentDateString, "PAL_Extract");

            Console.WriteLine("Unzipping archive...");
            UnzipArchive(extractorDirectoryPath);

            Console.WriteLine("Converting data...");
            // This step runs even when unzipping was skipped, and in that case converts any .hist
            // files already in the directory.
            ConvertToJson(extractorDirectoryPath);

            Console.WriteLine("Done");
        }

        /// <summary>
        /// Counts back from local now, so minutes = 15 at 10:00 gives 09:45. A negative count moves
        /// the start after now.
        /// </summary>
        private static DateTime GetStartDate(int minutes)
        {
            var startDate = DateTime.Now;
            startDate = startDate.AddMinutes(-minutes);
            return startDate;
        }

        /// <summary>
        /// Unzips PALs archive into the specifed directory.
        /// </summary>
        /// <param name="archivePath">Desired extraction directory.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String,System.Object)")]
        private static void UnzipArchive(string archivePath)
        {
            // When the archive is absent, nothing is deleted or extracted, and the method returns
            // after printing the path.
            var pathToArchive = Path.Combine(archivePath, "PAL_Extract.zip");

            if (!File.Exists(pathToArchive))
            {
                Console.WriteLine("Archive {0} does not exist. Cannot unzip it.", pathToArchive);
                return;
            }
            
            // ZipFile.ExtractToDirectory throws IOException if an entry's target file already
            // exists, so earlier .hist files are removed first.
            DeleteHistoryFiles(archivePath);
            ZipFile.ExtractToDirectory(pathToArchive, archivePath);
        }

        /// <summary>
        /// Deletes all .hist files in the directory.
        /// </summary>
        /// <param name="directory">Directory to delete .hist files from.</param>
        private static void DeleteHistoryFiles(string directory)
        {
            if (Directory.GetFiles(directory, "*.hist").Length > 0)
            {
                foreach (var file in Directory.GetFiles(directory, "*.hist"))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Launches the PAL Extraction command line utility to retrieve the
        /// desired data from the PAL.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static void LaunchPAExtractCommandLineApp(string extractorExecutableFullPath, string startDate, string endDate, string outFile) 
        {
            var extractorExecutableName = Path.GetFileName(extractorExecutableFullPath);
            var extractorWorkingDirectory = Path.GetDirectoryName(extractorExecutableFullPath);
            
            // Only the file name is given as the program, with WorkingDirectory set to the
            // executable's folder. The dates are quoted because default DateTime strings contain a
            // space between the date and the time.
            ProcessStartInfo extractionStartInfo = new ProcessStartInfo(extractorExecutableName);
            extractionStartInfo.WorkingDirectory = extractorWorkingDirectory;
            extractionStartInfo.Arguments = "--startdate=\"" + startDate + "\" --enddate=\"" + endDate + "\" --uniquefilename=false --overwrite --outfile=" + outFile;

            try
            {
                using (Process extractionProcess = Process.Start(extractionStartInfo))
                {
                    // WaitForExit blocks until the extractor ends, and its exit code is not read.
                    // Any exception from starting or waiting is logged and swallowed, so Extract
                    // goes on to the unzip step.
                    extractionProcess.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                Logger.Write(LogPriority.Error, Program.LogTarget, string.Format("Encountered an error: {0}", ex.Message), ex);
            }
        }

        /// <summary>
        /// Takes the static pseudo data retrieved from the PAL extractor
        /// and converts it into a JSON DataMessage object. This JSON is then stored
        /// locally. 
        /// </summary>
        /// <param name="palExtractorDirectory">Directory where the JSON is to be stored.</param>
        private static void ConvertToJson(string palExtractorDirectory)
        {
            if (Directory.GetFiles(palExtractorDirectory, "*.hist").Length > 0)
            {
                foreach (var file in Directory.GetFiles(palExtractorDirectory, "*.hist"))
                {
                    XmlDocument doc = new XmlDocument();
                    // With XmlResolver set to null, Load does not fetch external DTDs or entities
                    // referenced by the file.
                    doc.XmlResolver = null;

                    XmlNamespaceManager namespaceManager = new XmlNamespaceManager(doc.NameTable);
                    // These prefixes bind the def: names used in every XPath query below, and
                    // those queries match only elements in that namespace.
                    namespaceManager.AddNamespace("def", "http://zallanex-electric/pal/models/");
                    namespaceManager.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                    namespaceManager.AddNamespace("xsd", "http://www.w3.org/2001/XMLSchema");

                    doc.Load(file);

                    // Only Device elements that carry a DeviceName attribute are visited. One
                    // CloudDataMessage collects the payloads for the whole file.
                    XmlNodeList devices = doc.SelectNodes("//def:Device[@DeviceName]", namespaceManager);

                    var historyPayload = new CloudDataMessage();
                    
                    foreach (XmlNode deviceNode in devices)
                    {
                        //devices
                        String deviceName = deviceNode.Attributes["DeviceName"].Value;
                        // The query starts with //, so it searches the whole document for
                        // SampleGroups with that DeviceName, not just those under the device node.
                        var sampleGroupXPath = string.Format("//def:SampleGroup[@DeviceName = '{0}']", deviceName);

                        foreach (XmlNode elementNode in doc.SelectNodes(sampleGroupXPath, namespaceManager))
                        { 
                            //we are now enumerating measured items (measurements)
                            var sampleGroupRecordXPath = "def:SampleRecordValues/def:SampleRecordValue";

                            // Each SampleRecordValue becomes its own TimeSeriesPayload with a
                            // single reading, so payloads are not merged by tag. One device with
                            // two sample groups of three records each adds six payloads.
                            // OriginalValue is parsed with the invariant culture, so "12.5" reads
                            // as 12.5 under any machine locale.
                            foreach (XmlNode recordNode in elementNode.SelectNodes(sampleGroupRecordXPath, namespaceManager))
                            {
                                var signalTag = new PmeExtractTag(deviceName, elementNode.Attributes["ElementName"].Value);
                                var signalPayload = new TimeSeriesPayload() { Tag = signalTag.Key  };

                                signalPayload.Readings.Add(new TimeSeriesReading()
                                {
                                    Timestamp = recordNode.Attributes["Timestamp"].Value,
                                    Value = Convert.ToDouble(recordNode.Attributes["OriginalValue"].Value, System.Globalization.CultureInfo.InvariantCulture)
                                });

                                historyPayload.Payload.Add(signalPayload);
                            }
                        }
                    }

                    var jsonPayload = JsonConvert.SerializeObject(historyPayload);
                    // The output name is the directory, the file's base name and ".json" joined as
                    // text. So "PAL_Extract.hist" becomes PAL_Extract.json in the same folder, and
                    // any earlier file of that name is overwritten.
                    using (var outputFile = new StreamWriter(palExtractorDirectory + Path.GetFileNameWithoutExtension(file) + ".json"))
                    {
                        outputFile.WriteLine(jsonPayload);
                    }
                }
            }
        }
    }
}
