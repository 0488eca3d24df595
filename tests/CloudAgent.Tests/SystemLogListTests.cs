using System;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

using Cloud.Agent.Pme.Manager;

using Xunit;

namespace CloudAgent.Tests
{
    /// <summary>
    /// The manager's system-log list, driven over a ListView that is never shown.
    /// Settings (App.config): SYSLOGLIST_PAGE_SIZE=2, SYSLOG_COLUMN_WIDTHS="Description=300;Priority=60".
    /// Mono's Windows Forms opens an X display even for a control that is never shown: without DISPLAY the test
    /// starts its own Xvfb (stopped when the test process ends), and is skipped when there is no Xvfb either.
    /// </summary>
    public class SystemLogListTests
    {
        [DisplayFact]
        public void SystemLogList_ShowsPagesWithFormattedHeadersAndFieldsAndGivesTheSelectedEntry()
        {
            // A page size of 2 over 5 rows gives 3 pages of 2, 2 and 1 entries.
            Assert.Equal("2", ConfigurationManager.AppSettings["SYSLOGLIST_PAGE_SIZE"]);
            // Must come before the first control, because the ListView needs DISPLAY to be set.
            DisplayFactAttribute.Ensure();

            // The shape PmeDatabase.ReadSystemLog gives, newest first.
            var log = new DataTable();
            // Utc mode keeps the stored time's kind, and the first column shows it converted to
            // local time.
            log.Columns.Add(new DataColumn("TimeStampUTC", typeof(DateTime)) { DateTimeMode = DataSetDateTime.Utc });
            foreach (string name in new[] { "Priority", "Description", "Source", "Target", "Computer", "Category" })
                log.Columns.Add(name, typeof(string));
            log.Columns.Add("Details", typeof(int));
            log.Columns.Add("ID", typeof(int));
            var first = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);
            // IDs run from 5 down to 1, newest first. Odd IDs have a Details key, even IDs DBNull.
            for (int id = 5; id >= 1; --id)
                log.Rows.Add(first.AddMinutes(id), "Warning", "Entry " + id, "CloudAgent", "Agent", "host", "Cloud Agent",
                    id % 2 == 1 ? (object)id : DBNull.Value, id);

            using (var listView = new ListView { Name = "SystemLog", View = View.Details })
            {
                Assert.NotEqual(IntPtr.Zero, listView.Handle); // created, never shown: selection needs the handle
                var controller = new SystemLogListViewController(listView);
                int updates = 0;
                controller.Updated += (s, e) => ++updates;
                controller.Update(log);

                Assert.Equal(2, controller.PageSize);
                Assert.Equal(3, controller.PageCount);
                Assert.Equal(1, updates);
                Assert.Equal(
                    new[] { "Time Stamp (Local)", "Time Stamp UTC", "Priority", "Description", "Source", "Target", "Computer", "Category", "Details", "ID" },
                    listView.Columns.Cast<ColumnHeader>().Select(c => c.Text).ToArray());
                Assert.Equal(300, listView.Columns["SystemLogHeaderDescription"].Width);
                Assert.Equal(60, listView.Columns["SystemLogHeaderPriority"].Width);
                // SYSLOG_COLUMN_WIDTHS names no width for Source, yet it gets 140.
                Assert.Equal(140, listView.Columns["SystemLogHeaderSource"].Width);

                ListViewItem newest = listView.Items[0];
                Assert.Equal(2, listView.Items.Count);
                Assert.Equal(first.AddMinutes(5).ToLocalTime().ToString("G"), newest.SubItems[0].Text);
                Assert.Equal("Entry 5", newest.SubItems[3].Text);
                // Entry 5 (odd ID) has details and shows True. Entry 4 has none and shows an empty
                // text.
                Assert.Equal(bool.TrueString, newest.SubItems[8].Text);
                Assert.Equal(string.Empty, listView.Items[1].SubItems[8].Text); // no details

                controller.ShowNextPage();
                controller.ShowNextPage();
                controller.ShowNextPage(); // stays on the last page
                Assert.Equal(3, controller.CurrentPage);
                Assert.Equal("Entry 1", listView.Items.Cast<ListViewItem>().Single().SubItems[3].Text);
                // -1 while nothing is selected.
                Assert.Equal(-1, controller.GetSelectedEventId());

                listView.Items[0].Selected = true;
                Assert.Equal(1, controller.GetSelectedEventId());
                // Entry 1's Details value is 1, the same as its ID.
                Assert.Equal(1, controller.GetDetailKey());

                controller.ShowPreviousPage();
                // Page 2 holds the table's third and fourth rows.
                Assert.Equal(new[] { "Entry 3", "Entry 2" }, listView.Items.Cast<ListViewItem>().Select(i => i.SubItems[3].Text).ToArray());
            }
        }
    }

    /// <summary>A fact that needs an X display: DISPLAY, or an Xvfb this process starts.</summary>
    public sealed class DisplayFactAttribute : FactAttribute
    {
        private const string Xvfb = "/usr/bin/Xvfb";
        /// <summary>
        /// Lazy, so Xvfb starts at most once per process and every test sees the same result.
        /// </summary>
        private static readonly Lazy<string> StartFailure = new Lazy<string>(EnsureDisplay);

        public DisplayFactAttribute()
        {
            // Runs when xUnit builds the attribute, before the test. The test is skipped only when
            // there is neither a display nor Xvfb.
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")) || File.Exists(Xvfb))
                return;
            Skip = "Windows Forms under Mono needs an X display: no DISPLAY and no " + Xvfb + ".";
        }

        /// <summary>Called by the test before its first control: starts Xvfb when DISPLAY is not set.</summary>
        public static void Ensure()
        {
            Assert.True(StartFailure.Value == null, StartFailure.Value);
        }

        /// <summary>
        /// Xvfb picks a free display itself and writes its number to standard output once it accepts connections
        /// (-displayfd 1). Answers null when there is a display, else what Xvfb printed.
        /// </summary>
        private static string EnsureDisplay()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                return null;
            var printed = new StringBuilder();
            // Standard error is read asynchronously, so Xvfb cannot block on a full pipe while
            // this thread waits on standard output. -nolisten tcp keeps connections local.
            Process server = Process.Start(new ProcessStartInfo(Xvfb, "-displayfd 1 -nolisten tcp")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            server.ErrorDataReceived += (s, e) => printed.AppendLine(e.Data);
            server.BeginErrorReadLine();
            // Kill throws InvalidOperationException once the process has exited, and that is
            // ignored.
            EventHandler stop = (s, e) => { try { server.Kill(); } catch (InvalidOperationException) { } };
            // Both events are hooked, so Xvfb is stopped whether the domain is unloaded or the
            // process ends.
            AppDomain.CurrentDomain.DomainUnload += stop;
            AppDomain.CurrentDomain.ProcessExit += stop;
            Task<string> display = server.StandardOutput.ReadLineAsync();
            // Xvfb has 30 seconds to report. A null line (Xvfb ended) or a line that is not a
            // number falls through to the failure.
            if (display.Wait(TimeSpan.FromSeconds(30)) && int.TryParse(display.Result, out int number))
            {
                // Set for this process only: a printed 1 gives ":1", which Windows Forms then
                // opens.
                Environment.SetEnvironmentVariable("DISPLAY", ":" + number);
                return null;
            }
            stop(null, EventArgs.Empty);
            server.WaitForExit(); // and for the end of what it printed
            return "Xvfb gave no display (exit code " + server.ExitCode + "); it printed:\n" + printed;
        }
    }
}
