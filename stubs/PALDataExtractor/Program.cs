// Stand-in for the PAL Extraction utility (PALDataExtractor.exe), the device-side tool the data utility's `extract` runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;

namespace PALDataExtractor
{
    /// <summary>
    /// Takes the data utility's arguments (--startdate="..." --enddate="..." --uniquefilename=false --overwrite
    /// --outfile=NAME) and writes NAME.zip in its working directory: one .hist file per device with one sample a minute
    /// from the start date up to (not including) the end date for each of the device's measurements; the values are
    /// computed from the sample time.
    /// </summary>
    public static class Program
    {
        private static readonly XNamespace Pal = "http://zallanex-electric/pal/models/";
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        private static readonly XNamespace Xsd = "http://www.w3.org/2001/XMLSchema";

        public static readonly string[] Devices = { "Main_Incomer", "Feeder_1" };
        public static readonly string[] Measurements = { "Voltage A-N", "Current A", "Active Power" };
        private static readonly double[] Levels = { 230, 120, 80 };

        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string arg in args)
            {
                if (!arg.StartsWith("--"))
                    continue;
                int equals = arg.IndexOf('=');
                options[equals < 0 ? arg.Substring(2) : arg.Substring(2, equals - 2)] = equals < 0 ? "" : arg.Substring(equals + 1).Trim('"');
            }

            DateTime start, end;
            string outFile;
            if (!options.TryGetValue("startdate", out string startText) || !DateTime.TryParse(startText, out start) ||
                !options.TryGetValue("enddate", out string endText) || !DateTime.TryParse(endText, out end) ||
                !options.TryGetValue("outfile", out outFile) || outFile.Length == 0 || end < start)
            {
                Console.Error.WriteLine("Usage: PALDataExtractor --startdate=\"<date>\" --enddate=\"<date>\" [--uniquefilename=false] [--overwrite] --outfile=<name>");
                return 1;
            }

            string archive = Path.GetFullPath(outFile.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) ? outFile : outFile + ".zip");
            if (File.Exists(archive))
            {
                if (!options.ContainsKey("overwrite"))
                {
                    Console.Error.WriteLine("{0} exists (use --overwrite).", archive);
                    return 1;
                }
                File.Delete(archive);
            }

            int samples = 0;
            using (ZipArchive zip = ZipFile.Open(archive, ZipArchiveMode.Create))
            {
                foreach (string device in Devices)
                {
                    XDocument hist = History(device, start, end, ref samples);
                    using (var writer = new StreamWriter(zip.CreateEntry(device + ".hist").Open()))
                        hist.Save(writer);
                }
            }
            Console.WriteLine("Extracted {0} samples of {1} devices to {2}", samples, Devices.Length, archive);
            return 0;
        }

        private static XDocument History(string device, DateTime start, DateTime end, ref int samples)
        {
            var groups = new XElement(Pal + "SampleGroups");
            for (int m = 0; m < Measurements.Length; m++)
            {
                var values = new XElement(Pal + "SampleRecordValues");
                for (DateTime time = start; time < end; time = time.AddMinutes(1))
                {
                    double value = Math.Round(Levels[m] * (1 + 0.02 * Math.Sin(time.Ticks / (double)TimeSpan.TicksPerMinute)), 3);
                    values.Add(new XElement(Pal + "SampleRecordValue",
                        new XAttribute("Timestamp", time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)),
                        new XAttribute("OriginalValue", value.ToString(CultureInfo.InvariantCulture))));
                    samples++;
                }
                groups.Add(new XElement(Pal + "SampleGroup",
                    new XAttribute("DeviceName", device), new XAttribute("ElementName", Measurements[m]), values));
            }

            return new XDocument(new XElement(Pal + "HistoryData",
                new XAttribute(XNamespace.Xmlns + "xsi", Xsi), new XAttribute(XNamespace.Xmlns + "xsd", Xsd),
                new XElement(Pal + "Devices", new XElement(Pal + "Device", new XAttribute("DeviceName", device))),
                groups));
        }
    }
}
