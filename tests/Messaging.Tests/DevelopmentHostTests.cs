/*
 * Tests the development host's logger, configuration store and folder-size helper against the
 * fixture's shared process-wide state. The logger test briefly redirects Console.Out and checks
 * both the text written and the last entry the logger keeps. The configuration tests write through
 * Configurator or MessagingFixture.SetSetting and then read back, directly or through freshly
 * built messengers. Every key a test touches is reset to null in a finally block, so other tests
 * sharing the collection start clean. The DirectorySize tests build or name a unique temporary
 * folder and check the summed byte count and the wrapped exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using ValreNex.Messaging;
using Xunit;

namespace Messaging.Tests
{
    /// <summary>
    /// What a development host hands in: DevelopmentLogger (IMessagingLogger) and DevelopmentConfiguration
    /// (IMessagingConfiguration, the store behind Configurator), and DirectorySize, which the diagnostics use to
    /// measure MSMQ's storage folder.
    /// </summary>
    /// <remarks>
    /// The process's Logger is the fixture's recording logger, initialized once; DevelopmentLogger is called as
    /// Logger calls it. Configurator runs over the fixture's DevelopmentConfiguration. The logger test replaces
    /// Console.Out, which the process shares, so this class runs apart.
    /// </remarks>
    [Collection(SharedSettingsCollection.Name)]
    public class DevelopmentHostTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test and ensures
        /// the fixture's logger and configuration exist first.
        /// </summary>
        public DevelopmentHostTests()
        {
            MessagingFixture.EnsureInitialized();
        }

        [Fact]
        public void DevelopmentLogger_WritesEachEntryToTheConsole_AndKeepsTheLast()
        {
            IMessagingLogger logger = new DevelopmentLogger();
            var error = new InvalidOperationException("queue away");
            // The original writer is kept so the finally block can restore it even if Write
            // throws; otherwise later console output in the process would go into this
            // StringWriter.
            TextWriter consoleOut = Console.Out;
            var output = new StringWriter();
            try
            {
                Console.SetOut(output);
                logger.Write(MessageLogPriority.Warning, "Listener", "first", null);
                logger.Write(MessageLogPriority.Error, "Router", "second", error);
            }
            finally
            {
                Console.SetOut(consoleOut);
            }

            // Each entry becomes a line "target (priority): message". When an exception is passed,
            // its text follows on the next line, starting with the type name and message.
            string[] lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal("Listener (Warning): first", lines[0]);
            Assert.Equal("Router (Error): second", lines[1]);
            Assert.StartsWith("System.InvalidOperationException: queue away", lines[2]);

            // The Last* properties are read through the concrete type because the test holds the
            // logger as IMessagingLogger.
            var development = (DevelopmentLogger)logger;
            Assert.Equal(MessageLogPriority.Error, development.LastPriority);
            Assert.Equal("Router", development.LastTarget);
            Assert.Equal("second", development.LastMessage);
            Assert.Same(error, development.LastException);
        }

        [Fact]
        public void DevelopmentConfiguration_BehindConfigurator_KeepsValuesAndObjects_UnderTheKeyAlone()
        {
            // A Guid in "N" format gives a key with no hyphens that no earlier run or other test
            // can share.
            string key = "DevHost" + Guid.NewGuid().ToString("N");
            try
            {
                // What the library saves comes back, whatever the section; a key of another section is the same key.
                Configurator.SaveObject("Router Registry", key, new List<string> { "a@localhost", "b@localhost" });
                Assert.True(Configurator.TryReadObject("Router Registry", key, out List<string> clients));
                Assert.Equal(new[] { "a@localhost", "b@localhost" }, clients);
                // Reading under a different section still succeeds, which shows the section name
                // plays no part in the lookup.
                Assert.True(Configurator.TryReadObject("Message Control", key, out List<string> _));
                // a value of another type is not made when it is read
                Configurator.SaveObject("Router Registry", key, new Version(1, 2));
                // Reading a stored Version as a List<string> throws rather than returning false.
                Assert.Throws<SerializationException>(() => Configurator.TryReadObject("Router Registry", key, out List<string> _));

                // A key it does not hold reads as null: no value, no number, the default flag, no object.
                MessagingFixture.SetSetting(key, null);
                Assert.Null(MessagingFixture.Configuration.Read(null, key));
                // GetValue reports a missing key as an empty string, while Read on the store
                // returns null.
                Assert.Equal(string.Empty, Configurator.GetValue("MessageServiceConfig", key));
                Assert.False(Configurator.TryGetValue(null, key, out long _));
                Assert.True(Configurator.GetBoolean("Message Control", key, true));
                Assert.False(Configurator.TryReadObject("Router Registry", key, out List<string> none));
                // When TryReadObject returns false, its out value is left at null.
                Assert.Null(none);
            }
            finally
            {
                MessagingFixture.SetSetting(key, null);
            }
        }

        [Fact]
        public void DevelopmentConfiguration_EnableMessageSend_LiftsTheMessengersInhibit()
        {
            // The messengers below are built for this new router identity, so their settings are
            // read fresh.
            QueueIdentity router = MessagingFixture.NewIdentity("DevRouter");
            try
            {
                MessagingFixture.SetSetting("DataMessenger.InhibitMessages", "true");
                MessagingFixture.SetSetting("ControlMessenger.InhibitMessages", "true");
                // Inhibit is checked on messengers constructed after each change, so each pair
                // reflects the settings at the time it was built.
                using (var data = new DataMessenger(router))
                using (var control = new ControlMessenger(router))
                {
                    Assert.True(data.Inhibit);
                    Assert.True(control.Inhibit);
                }

                // The shared configuration object is locked so the two Enable calls are applied
                // together against any other code that locks the same object.
                lock (MessagingFixture.Configuration)
                {
                    MessagingFixture.Configuration.EnableMessageSend();
                    MessagingFixture.Configuration.EnableMessagingStatus();
                }

                using (var data = new DataMessenger(router))
                using (var control = new ControlMessenger(router))
                {
                    Assert.False(data.Inhibit);
                    Assert.False(control.Inhibit);
                }
                Assert.Equal("localhost", Configurator.GetValue(null, "MessagingStatusServerName"));
                // EnableMessagingStatus must store the port as text that TryGetValue can parse as
                // a long equal to 7086.
                Assert.True(Configurator.TryGetValue(null, "MessagingStatusServerPort", out long port) && port == 7086);
            }
            finally
            {
                // The two status keys are cleared as well, since the Enable calls wrote them into
                // the shared store.
                foreach (string key in new[] { "DataMessenger.InhibitMessages", "ControlMessenger.InhibitMessages", "MessagingStatusServerName", "MessagingStatusServerPort" })
                    MessagingFixture.SetSetting(key, null);
            }
        }

        [Fact]
        public void DirectorySize_AddsTheFilesOfTheFolderAndItsSubfolders()
        {
            string root = Path.Combine(Path.GetTempPath(), "DirectorySize" + Guid.NewGuid().ToString("N"));
            try
            {
                // CreateDirectory also creates the missing "sub" folder, so one call builds both
                // levels.
                Directory.CreateDirectory(Path.Combine(root, "sub", "deeper"));
                File.WriteAllBytes(Path.Combine(root, "a.bin"), new byte[100]);
                File.WriteAllBytes(Path.Combine(root, "sub", "b.bin"), new byte[20]);
                File.WriteAllBytes(Path.Combine(root, "sub", "deeper", "c.bin"), new byte[3]);

                // 100 + 20 + 3 = 123, so the total only matches if files two levels down are
                // counted.
                Assert.Equal(123L, DirectorySize.Calculate(root));
            }
            finally
            {
                // The recursive delete removes the nested folders and files even when the
                // assertion fails.
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void DirectorySize_ReportsAnEmptyPathOrAMissingFolderAsInvalidOperation()
        {
            string missing = Path.Combine(Path.GetTempPath(), "DirectorySize" + Guid.NewGuid().ToString("N"));

            // An empty path fails with an ArgumentException inside, and a missing folder with a
            // DirectoryNotFoundException whose message includes the path.
            var none = Assert.Throws<InvalidOperationException>(() => DirectorySize.Calculate(""));
            var away = Assert.Throws<InvalidOperationException>(() => DirectorySize.Calculate(missing));

            Assert.IsType<ArgumentException>(none.InnerException);
            Assert.IsType<DirectoryNotFoundException>(away.InnerException);
            Assert.Contains(missing, away.Message);
        }

        /// <summary>
        /// These subclasses only pass the router identity to the base constructor, so the test can
        /// create messengers directly.
        /// </summary>
        private sealed class DataMessenger : DataMessengerBase
        {
            public DataMessenger(QueueIdentity router) : base(router) { }
        }

        private sealed class ControlMessenger : ControlMessengerBase
        {
            public ControlMessenger(QueueIdentity router) : base(router) { }
        }
    }
}
