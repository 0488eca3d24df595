// The Cloud Agent Manager program (not in this tree) hosts the system-log list; this one does its part: a form
// with a ListView driven by SystemLogListViewController over a few system-log rows of the shape that
// PmeDatabase.ReadSystemLog gives (read here from no database: the rows are made in code). It pages with the
// Previous/Next buttons (page size and column widths from App.config), selects an entry, prints what the
// controller gives, and closes itself after a few seconds (-seconds N; default 5).

using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Cloud.Agent.Pme.Manager;

namespace SystemLogList
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            int seconds = 5;
            if (args.Length == 2 && args[0] == "-seconds" && !int.TryParse(args[1], out seconds))
            {
                Console.Error.WriteLine("usage: SystemLogList.exe [-seconds N]");
                return 2;
            }

            Application.EnableVisualStyles();
            var form = new Form { Text = "Cloud Agent Manager - System Log", ClientSize = new Size(1120, 260) };
            var listView = new ListView
            {
                Name = "SystemLog", View = View.Details, FullRowSelect = true, HideSelection = false,
                MultiSelect = false, Dock = DockStyle.Fill
            };
            var pageLabel = new Label { AutoSize = true, Padding = new Padding(8, 8, 8, 0) };
            var previous = new Button { Text = "< Previous", AutoSize = true };
            var next = new Button { Text = "Next >", AutoSize = true };
            var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34 };
            bar.Controls.AddRange(new Control[] { previous, next, pageLabel });
            form.Controls.Add(listView);
            form.Controls.Add(bar);

            var controller = new SystemLogListViewController(listView);
            controller.Updated += (s, e) => pageLabel.Text = string.Format(
                "Page {0} of {1} (rows {2}-{3} of {4})", controller.CurrentPage, controller.PageCount,
                controller.StartIndex + 1, controller.EndIndex + 1, controller.RowCount);
            previous.Click += (s, e) => controller.ShowPreviousPage();
            next.Click += (s, e) => controller.ShowNextPage();
            listView.SelectedIndexChanged += (s, e) => Console.WriteLine(
                "selected event {0}, detail key {1}", controller.GetSelectedEventId(), controller.GetDetailKey());

            form.Shown += (s, e) =>
            {
                controller.Update(MakeLog());
                Console.WriteLine(pageLabel.Text);
                listView.Items[1].Selected = true;
                listView.Select();
            };

            var closer = new Timer { Interval = Math.Max(1, seconds) * 1000 };
            closer.Tick += (s, e) =>
            {
                closer.Stop();
                controller.ShowNextPage();
                Console.WriteLine(pageLabel.Text + "; closing");
                form.Close();
            };
            closer.Start();

            Application.Run(form);
            return 0;
        }

        /// <summary>System-log rows, newest first, as PmeDatabase.ReadSystemLog gives them.</summary>
        private static DataTable MakeLog()
        {
            var log = new DataTable("SystemLog");
            log.Columns.Add(new DataColumn("TimeStampUTC", typeof(DateTime)) { DateTimeMode = DataSetDateTime.Utc });
            foreach (string name in new[] { "Priority", "Description", "Source", "Target", "Computer", "Category" })
                log.Columns.Add(name, typeof(string));
            log.Columns.Add("Details", typeof(int));
            log.Columns.Add("ID", typeof(int));

            string[] descriptions =
            {
                "Cloud Agent service started", "Registration succeeded", "Licence check refused: Cloud Agent not licensed",
                "Connected to the cloud", "Uploaded 120 data messages", "Tag list updated", "Heartbeat lost; reconnecting",
                "Diagnostics reset"
            };
            string[] priorities = { "Info", "Info", "Warning", "Info", "Routine", "Info", "Error", "Info" };
            DateTime start = DateTime.UtcNow.AddHours(-2);
            for (int i = descriptions.Length - 1; i >= 0; --i)
            {
                log.Rows.Add(start.AddMinutes(i * 7), priorities[i], descriptions[i], "PowerCloudAgentService",
                    "CloudAgent", "localhost", "Cloud Agent", priorities[i] == "Info" ? DBNull.Value : (object)(i + 1), i + 1);
            }
            return log;
        }
    }
}
