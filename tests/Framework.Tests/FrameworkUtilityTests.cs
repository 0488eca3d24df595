/*
 * The tests cover JSON serialization, an XML-file configuration store, loading settings from
 * another config file, a file store that checks uploads, per-user log-on delays, and two locking
 * helpers. Each file-based test makes a uniquely named temporary path with TempPath and deletes it
 * in a finally block. Reading is the shape the serializer writes, and its Next property lets a
 * test build a cycle. RunOnThread hands back the started thread so a caller can Join it.
 */
namespace Framework.Tests
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Threading;
    using System.Threading.Tasks;
    using Framework.Common.ClientServices;
    using Framework.Common.Configuration;
    using Framework.Common.Exceptions;
    using Framework.Common.Security;
    using Framework.Common.Serialization;
    using Framework.Common.Threading;
    using Framework.Common.Web;
    using Framework.Interfaces.Configuration;
    using Xunit;

    public class FrameworkUtilityTests
    {
        public class Reading
        {
            public string Meter { get; set; }
            public double Value { get; set; }
            public DateTime At { get; set; }
            public Reading Next { get; set; }
        }

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens. An empty extension yields a folder
        /// path.
        /// </summary>
        private static string TempPath(string extension) => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);

        private static Thread RunOnThread(ThreadStart work)
        {
            var thread = new Thread(work);
            thread.Start();
            return thread;
        }

        [Fact]
        public void JsonSerializer_RoundTripsInvariantly_AndWrapsFailuresInSerializationException()
        {
            var serializer = new JsonSerializer();
            var culture = CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma, so "1.5" in the output shows that serialization
            // ignores the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                string json = serializer.Serialize(new Reading { Meter = "m1", Value = 1.5, At = new DateTime(2021, 3, 1, 12, 0, 0, DateTimeKind.Utc) });
                // The date uses the "\/Date(milliseconds)\/" form, counted from the Unix epoch.
                Assert.Equal("{\"Meter\":\"m1\",\"Value\":1.5,\"At\":\"\\/Date(1614600000000)\\/\",\"Next\":null}", json);
                var back = serializer.Deserialize<Reading>(json);
                // DateTime equality compares ticks only, so this holds whatever Kind comes back.
                Assert.Equal(("m1", 1.5, new DateTime(2021, 3, 1, 12, 0, 0)), (back.Meter, back.Value, back.At));
            }
            finally { CultureInfo.CurrentCulture = culture; }

            var loop = new Reading();
            // The object refers to itself, so serialization fails; the test expects an
            // InvalidOperationException wrapped in a SerializationException.
            loop.Next = loop;
            Assert.IsType<InvalidOperationException>(Assert.Throws<SerializationException>(() => serializer.Serialize(loop)).InnerException);
            // The JSON lacks the colon after "Meter".
            Assert.IsType<ArgumentException>(Assert.Throws<SerializationException>(() => serializer.Deserialize<Reading>("{\"Meter\" \"m1\"}")).InnerException);
            Assert.IsType<ArgumentNullException>(Assert.Throws<SerializationException>(() => serializer.Deserialize<Reading>(null)).InnerException);
        }

        [Fact]
        public void XmlConfigurationService_SavesItemsBesideOtherSections_AndReadsThemBack()
        {
            string file = TempPath(".xml");
            File.WriteAllText(file, "<AppMod><ConnectionStrings><ConnectionString DataStoreIdentifier=\"ION\" Value=\"Server=db1\" /></ConnectionStrings></AppMod>");
            try
            {
                var service = new XmlConfigurationService { ConfigurationFilePath = file };
                service.SaveConfigurations(new[]
                {
                    new ConfigurationItem("m1", "Meter", "Port", null, null, "502"),
                    new ConfigurationItem("m2", "Meter", "Port", null, null, "503"),
                    new ConfigurationItem("s1", "Site", "Name", null, null, "North"),
                });
                // Saving the same identifier, type and key again replaces m1's value; m2 is
                // untouched.
                service.SaveConfigurations(new[] { new ConfigurationItem("m1", "Meter", "Port", null, null, "602") });

                // A new instance reads only the file, which shows the saves were written to disk.
                var reader = new XmlConfigurationService { ConfigurationFilePath = file };
                Assert.Equal(new[] { "m1=602", "m2=503" }, reader.GetConfigurationsByItemType("Meter").Select(i => i.Identifier + "=" + i.Value));
                Assert.Equal("North", reader.GetConfigurationsByItemTypeAndIdentifierAndKey("Site", "s1", "Name").Value);
                // A key that was never saved gives null.
                Assert.Null(reader.GetConfigurationsByItemTypeAndIdentifierAndKey("Site", "s1", "Owner"));
                Assert.Equal("Server=db1", reader.GetConnectionString("ION"));

                reader.RemoveConfigurationsByItemTypeAndIdentifier("Meter", "m1");
                // Removing by type and identifier drops only m1.
                Assert.Equal(new[] { "m2", "s1" }, new XmlConfigurationService { ConfigurationFilePath = file }.GetAllConfigurations().Select(i => i.Identifier));
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void AssemblyConfiguration_LoadsAppSettingsAndTypedSectionsFromAnotherConfigFile()
        {
            string file = TempPath(".config");
            File.WriteAllText(file,
                "<configuration><configSections><section name=\"retryConfiguration\" type=\"Framework.Common.ClientServices.RetryConfigurationSection, Framework.Common\" /></configSections>" +
                "<retryConfiguration><retrySettings><add name=\"Slow\" maxRetryAttempts=\"5\" sleepTimeInSeconds=\"30\" /></retrySettings></retryConfiguration>" +
                "<appSettings><add key=\"Mode\" value=\"Remote\" /></appSettings></configuration>");
            try
            {
                Assert.Equal("Remote", AssemblyConfiguration.LoadAppSettings(file).Settings["Mode"].Value);
                var section = AssemblyConfiguration.LoadNamedSection<RetryConfigurationSection>(file, "retryConfiguration");
                Assert.Equal((5, 30), (section.RetrySettings.TryGet("Slow").MaxRetryAttempts, section.RetrySettings.TryGet("Slow").SleepTimeInSeconds));
                // An undeclared section gives null, while an empty name throws.
                Assert.Null(AssemblyConfiguration.LoadNamedSection(file, "otherSection"));
                Assert.Throws<ArgumentException>(() => AssemblyConfiguration.LoadNamedSection(file, string.Empty));
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void FileStoreManager_StoresValidatedAudioUnderASafeName_AndRejectsInvalidUploads()
        {
            string folder = TempPath(string.Empty);
            var store = new FileStoreManager(folder, new AudioFileValidator());
            // Returns a stream of exactly the given length: the text's bytes first, then a
            // repeated filler byte.
            Stream Audio(int bytes, string text = "") => new MemoryStream(text.Select(c => (byte)c).Concat(Enumerable.Repeat((byte)0x55, bytes - text.Length)).ToArray());
            try
            {
                // The folder did not exist before the store was created, so this write succeeding
                // shows the constructor made it. FileNames later leaves this file out.
                File.WriteAllText(Path.Combine(folder, "notes.txt"), "not audio");
                // "#" becomes "_" in the stored name, and upper-case extension and content type
                // are accepted.
                FileInfo stored = store.Add("alarm #1.MP3", "audio/MPEG", Audio(600));
                Assert.Equal(600, stored.Length);
                Assert.Equal(new[] { "alarm _1.MP3" }, store.FileNames);

                // 511 bytes fails and 600 passes, so the size floor lies between them.
                Assert.Contains("too small", Assert.Throws<ArgumentException>(() => store.Add("short.mp3", "audio/mpeg", Audio(511))).Message);
                Assert.Contains("not valid", Assert.Throws<ArgumentException>(() => store.Add("page.mp3", "audio/mpeg", Audio(600, "<SCRIPT>"))).Message);
                Assert.Contains("content type", Assert.Throws<ArgumentException>(() => store.Add("song.mp3", "text/html", Audio(600))).Message);
                // A name that climbs out of the folder is rejected.
                Assert.Throws<ArgumentException>(() => store.Add("../escape.mp3", "audio/mpeg", Audio(600)));

                // With a zero limit, any further upload exceeds the quota.
                store.MaximumStorageSizeGigabytes = 0;
                Assert.Contains("Maximum file storage", Assert.Throws<ArgumentException>(() => store.Add("more.wav", "audio/wav", Audio(600))).Message);
            }
            finally { Directory.Delete(folder, true); }
        }

        [Fact]
        public void UserLockoutManager_DoublesTheDelayPerFailureUpToTenSeconds_PerUser()
        {
            var lockout = new UserLockoutManager();
            Assert.Equal(TimeSpan.Zero, lockout.GetLogOnDelay("ann"));

            lockout.LogOnFailed("ann");
            // The delay is 2^n seconds after n failures: 2 after one failure and 4 after two.
            Assert.Equal(TimeSpan.FromSeconds(2), lockout.GetLogOnDelay("ann"));
            lockout.LogOnFailed("ann");
            Assert.Equal(TimeSpan.FromSeconds(4), lockout.GetLogOnDelay("ann"));
            lockout.LogOnFailed("ann");
            lockout.LogOnFailed("ann");
            Assert.Equal(TimeSpan.FromSeconds(10), lockout.GetLogOnDelay("ann")); // 2^4 = 16 is capped
            // Counts are kept per user name, so bob has no delay.
            Assert.Equal(TimeSpan.Zero, lockout.GetLogOnDelay("bob"));

            lockout.ResetUserLogOn("ann");
            Assert.Equal(TimeSpan.Zero, lockout.GetLogOnDelay("ann"));
        }

        [Fact]
        public void ThreadSafeWrapper_SerialisesAccess_AndTimedLockGivesUpOnAHeldLock()
        {
            // An array wraps the count so the lambdas can change shared state. 1000 parallel
            // increments add up to 1000 only if Access lets one caller in at a time.
            var counter = new ThreadSafeWrapper<int[]>(new int[1]);
            Parallel.For(0, 1000, i => counter.Access(c => c[0] = c[0] + 1));
            int total = 0;
            counter.Access(c => total = c[0]);
            Assert.Equal(1000, total);

            var sync = new object();
            bool acquired = false;
            // The probe runs on another thread because Monitor is re-entrant, so the owning thread
            // would always get the lock.
            bool TryLockElsewhere()
            {
                RunOnThread(() => { acquired = Monitor.TryEnter(sync); if (acquired) Monitor.Exit(sync); }).Join();
                return acquired;
            }

            using (var held = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                var holder = RunOnThread(() => { lock (sync) { held.Set(); release.Wait(); } });
                // Waiting for held makes sure the other thread owns the lock before TimedLock
                // tries to take it.
                held.Wait();
                // The lock stays held for the whole 50 ms, so TimedLock gives up and throws.
                Assert.Throws<ModuleException>(() => new TimedLock(sync, 50));
                release.Set();
                holder.Join();
            }

            // TimedLock keeps the lock until it is disposed, so another thread cannot take it
            // inside this block but can once the block ends.
            using (new TimedLock(sync, 50))
            {
                Assert.False(TryLockElsewhere());
            }

            Assert.True(TryLockElsewhere());
        }
    }
}
