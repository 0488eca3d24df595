using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using DraveDex.Cloud.Agent.Pme.DataUtility;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Xunit;

namespace CloudAgent.Tests
{
    /// <summary>
    /// The data utility's `extract` (PalDataExtract) runs the PAL Extraction utility from PAL_Location (the program's
    /// config: "./", the test bin folder, where the stand-in stubs/PALDataExtractor lands), unzips its PAL_Extract.zip and
    /// turns each .hist file into a local JSON file of the same name; and its `bulk` request, sent over the message bus.
    /// </summary>
    public class ExtractTests
    {
        private static readonly XNamespace Pal = "http://zallanex-electric/pal/models/";

        [Fact]
        public void Extract_TurnsEachHistoryFileOfTheArchiveIntoLocalJson()
        {
            string folder = CloudPrograms.Folder;
            // A second back, so the range check below still holds for a first sample stamped
            // within the second the run started.
            DateTime before = DateTime.UtcNow.AddSeconds(-1);
            // Stays empty until the files are found, so the finally block deletes no .hist or
            // .json files when the run fails first.
            string[] hist = new string[0];
            try
            {
                using (var registry = new ChildRegistry())
                using (var run = CloudPrograms.Run(CloudPrograms.DataUtility, registry, "extract", "5"))
                {
                    // The exit code is compared as an int, and the run's output is shown as the
                    // failure message.
                    Assert.True((int)DataUtilityResult.Success == run.ExitCode, run.Output);
                    Assert.Contains("Converting data...", run.Output);
                    Assert.Contains("Done", run.Output);
                }

                Assert.True(File.Exists(Path.Combine(folder, "PAL_Extract.zip")));
                hist = Directory.GetFiles(folder, "*.hist");
                Assert.NotEmpty(hist);
                foreach (string file in hist)
                {
                    // Each sample of the .hist file is one payload item (tag measurement@device, one reading).
                    var samples = XDocument.Load(file).Descendants(Pal + "SampleGroup").SelectMany(group => group
                        .Descendants(Pal + "SampleRecordValue").Select(record => new
                        {
                            Tag = (string)group.Attribute("ElementName") + "@" + (string)group.Attribute("DeviceName"),
                            Time = (string)record.Attribute("Timestamp"),
                            Value = double.Parse((string)record.Attribute("OriginalValue"), CultureInfo.InvariantCulture)
                        })).ToList();
                    // DateParseHandling.None keeps "t" as the text the file holds, so it can be
                    // compared with the .hist Timestamp string as written.
                    var payload = (JArray)JsonConvert.DeserializeObject<JObject>(File.ReadAllText(Path.ChangeExtension(file, ".json")),
                        new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })["payload"];

                    Assert.Equal(samples.Count, payload.Count);
                    for (int i = 0; i < samples.Count; i++)
                    {
                        Assert.Equal(samples[i].Tag, (string)payload[i]["tag"]);
                        var reading = ((JArray)payload[i]["readings"]).Single();
                        Assert.Equal(samples[i].Time, (string)reading["t"]);
                        // Compared as doubles, so the JSON may write the number in another form
                        // than OriginalValue does.
                        Assert.Equal(samples[i].Value, (double)reading["v"]);
                    }

                    // The extractor was asked for the last 5 minutes: 5 samples a minute apart per tag.
                    foreach (var tag in samples.GroupBy(s => s.Tag))
                    {
                        var times = tag.Select(s => DateTime.Parse(s.Time, CultureInfo.InvariantCulture,
                            DateTimeStyles.AdjustToUniversal)).ToList();
                        Assert.Equal(5, times.Count);
                        // For example, a run starting at 12:00:30 gives a first sample between
                        // 11:55:29 and about 11:56:30, because the upper bound is now minus 4
                        // minutes.
                        Assert.InRange(times[0], before.AddMinutes(-5), DateTime.UtcNow.AddMinutes(-4));
                    }
                }
            }
            finally
            {
                // File.Delete does nothing for a file that does not exist, so the cleanup also
                // covers a run that failed halfway.
                foreach (string file in hist)
                {
                    File.Delete(Path.ChangeExtension(file, ".json"));
                    File.Delete(file);
                }
                File.Delete(Path.Combine(folder, "PAL_Extract.zip"));
            }
        }
    }
}
