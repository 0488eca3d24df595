/*
 * Runs the report subscription service and the subscription renderer as separate processes under
 * mono, started from the test assembly's folder, and checks what they print, write and delete. Run
 * starts a program with its standard input and output redirected, hands the live process to an
 * optional callback, then reads all output and waits for the exit. WriteStore resets the files the
 * renderer tests share: a subscription store holding one current subscription, one expired
 * subscription and one schedule. It also removes the mail folder and the renderer's log, so each
 * renderer test must call it before running the renderer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Alarms.Tests
{
    /// <summary>
    /// The report subscription service (017) and its renderer (022), run as programs from the test's folder.
    /// </summary>
    public class ReportSubscriptionTests
    {
        /// <summary>
        /// The renderer receives this id as its second argument, and it is also the only schedule
        /// in the store, so a test can check that the schedule was removed.
        /// </summary>
        private const string ScheduleId = "8f0c2a4e-5b1d-4c3a-9e7f-1a2b3c4d5e6f";
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string StoreFile = Path.Combine(Folder, "Subscriptions.xml");
        private static readonly string MailFolder = Path.Combine(Folder, "mail");
        private static readonly string RendererLog = Path.Combine(Folder, "Subscription Renderer.log");

        private static string Run(string program, string arguments, Action<Process> whileRunning = null)
        {
            // The program path is quoted so a folder with spaces stays one argument; the arguments
            // are appended as given and split by the runtime.
            var startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(Folder, program) + "\" " + arguments)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(startInfo))
            {
                // The callback runs before any output is read, so it can write to standard input
                // while the program is still running.
                whileRunning?.Invoke(process);
                // Output is read to the end before waiting, so a program blocked on a full output
                // pipe cannot stall the wait; ReadToEnd returns only once the program closes its
                // output.
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                return output;
            }
        }

        private static void WriteStore()
        {
            // Subscription 1 expires long after any test run, subscription 2 has already expired,
            // and the schedule names subscription 3, which has no entry under Subscriptions.
            File.WriteAllText(StoreFile,
                "<SubscriptionStore><Subscriptions>" +
                "<Subscription><SubscriptionId>1</SubscriptionId><ReportName>Energy Usage</ReportName><Recipients>a@localhost</Recipients><ExpirationDateUtc>2099-01-01T00:00:00Z</ExpirationDateUtc></Subscription>" +
                "<Subscription><SubscriptionId>2</SubscriptionId><ReportName>Power Quality</ReportName><Recipients>b@localhost</Recipients><ExpirationDateUtc>2020-01-01T00:00:00Z</ExpirationDateUtc></Subscription>" +
                "</Subscriptions><Schedules><SubscriptionSchedule><ScheduleId>" + ScheduleId + "</ScheduleId><SubscriptionId>3</SubscriptionId></SubscriptionSchedule></Schedules></SubscriptionStore>");
            // Without this, mail from earlier runs would break the count of exactly one and then
            // two mail files.
            if (Directory.Exists(MailFolder))
            {
                Directory.Delete(MailFolder, true);
            }
            File.Delete(RendererLog);
        }

        [Fact]
        public void ServiceCommandLineRegistersUnregistersAndRejectsABadArgument()
        {
            // The program only reports the registration it would make; the dash and slash prefixes
            // are both accepted.
            Assert.Contains("Would register service 'IONRS'", Run("IONReportSubscriptionService.exe", "-service[MSSQLSERVER]"));
            Assert.Contains("depending on [MSSQLSERVER]", Run("IONReportSubscriptionService.exe", "/service[MSSQLSERVER]"));
            Assert.Contains("Would unregister service 'IONRS'", Run("IONReportSubscriptionService.exe", "unregserver"));

            // An invalid value for -log makes the program print its usage, and it never starts.
            string usage = Run("IONReportSubscriptionService.exe", "-c -log z");
            Assert.Contains("'z' is not a valid value for argument '-log'", usage);
            Assert.Contains("-refresh n", usage);
            Assert.DoesNotContain("Started", usage);
        }

        [Fact]
        public void ServiceInConsoleModeRunsItsMonitorUntilEnterAndReportsTheMissingDatabase()
        {
            string output = Run("IONReportSubscriptionService.exe", "-c -refresh 1 -log w", process =>
            {
                // Four seconds gives the monitor time to run before the empty line on standard
                // input stops it.
                Thread.Sleep(4000);
                process.StandardInput.WriteLine();
            });

            Assert.Contains("Report Subscription Service Started", output);
            Assert.Contains("Press ENTER to stop application", output);
            // With no database to read, the monitor's retrieval fails, and the service still goes
            // on to stop normally.
            Assert.Contains("The Service failed while retrieving a subscription", output);
            Assert.Contains("Report Subscription Service Stopped", output);
        }

        [Fact]
        public void RendererMailsTheReportThenRemovesAnExpiredSubscription()
        {
            WriteStore();

            // The arguments are the subscription id and then the schedule id.
            Run("SubscriptionRenderer.exe", "1 " + ScheduleId);
            string mail = File.ReadAllText(Directory.GetFiles(MailFolder).Single());
            Assert.Contains("To: a@localhost", mail);
            Assert.Contains("Subject: Energy Usage", mail);
            Assert.Contains("Energy Usage.txt", mail);

            // The expired subscription is still mailed (a second file) and only afterwards removed
            // from the store.
            Run("SubscriptionRenderer.exe", "2 " + ScheduleId);
            Assert.Equal(2, Directory.GetFiles(MailFolder).Length);
            string store = File.ReadAllText(StoreFile);
            Assert.Contains("<SubscriptionId>1</SubscriptionId>", store);
            Assert.DoesNotContain("<SubscriptionId>2</SubscriptionId>", store);
            Assert.Contains("Removed Expired Subscription 2.", File.ReadAllText(RendererLog));
        }

        [Fact]
        public void RendererReportsBadArgumentsAndRemovesTheScheduleOfAnUnknownSubscription()
        {
            WriteStore();

            // A missing argument, a non-numeric subscription id and a malformed schedule id each
            // get only a log entry and no mail.
            Run("SubscriptionRenderer.exe", "1");
            Run("SubscriptionRenderer.exe", "one " + ScheduleId);
            Run("SubscriptionRenderer.exe", "1 not-a-guid");
            Assert.False(Directory.Exists(MailFolder));

            // Subscription 7 is not in the store, so the renderer removes the schedule it was run
            // for.
            Run("SubscriptionRenderer.exe", "7 " + ScheduleId);
            Assert.DoesNotContain(ScheduleId, File.ReadAllText(StoreFile));

            string log = File.ReadAllText(RendererLog);
            Assert.Contains("SubscriptionRenderer only found 1 arguments. Expected 2.", log);
            Assert.Contains("Subsction Id: one could not be converted to int", log);
            Assert.Contains("ScheduleId Id: not-a-guid could not be converted to a Guid", log);
            Assert.Contains("Removed Obsolete Subscription Schedule " + ScheduleId, log);
        }
    }
}
