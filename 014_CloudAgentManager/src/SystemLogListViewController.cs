#define CODE_ANALYSIS

#region Imports

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Cloud.Agent.Pme.Manager.Properties;
using DraveDex.Cloud.Agent.Pme;

#endregion

namespace Cloud.Agent.Pme.Manager
{
    /// <summary>
    /// Acts as an intermediary between data collected from the DLL and
    /// what is presented to the user.  This class will do the work of
    /// getting the data in a format suitable for the UI and registering
    /// for ListView events.
    /// </summary>
    public class SystemLogListViewController
    {
        private readonly ListView _listView;
        // Holds the latest copy of the data
        private DataTable _data;
        public event EventHandler Updated;

        // Stores custom column widths from configuration
        private readonly Dictionary<string, int> _customColumnWidths = new Dictionary<string, int>();

        public int PageSize { get; } = 100;

        /// <summary>
        /// Constructs a new ListView controller.
        /// </summary>
        /// <param name="target">The ListView to control.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="target"/> is 
        /// <c>null</c>.</exception>
        public SystemLogListViewController(ListView target)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }
            
            _listView = target;

            // Load custom column widths from configuration
            LoadCustomColumnWidths();
            // This replaces the initializer's 100 with the configured value.
            PageSize = ExtensionMethods.ReadSetting("SYSLOGLIST_PAGE_SIZE", 100);
        }

        /// <summary>
        /// Loads custom column widths from configuration.
        /// Format: "ColumnName1=Width1;ColumnName2=Width2"
        /// </summary>
        private void LoadCustomColumnWidths()
        {
            string widthsConfig = ConfigurationManager.AppSettings["SYSLOG_COLUMN_WIDTHS"];
            
            if (string.IsNullOrWhiteSpace(widthsConfig))
            {
                return;
            }

            string[] columnSettings = widthsConfig.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            
            foreach (string setting in columnSettings)
            {
                // Limiting the split to 2 parts keeps any further '=' inside the width text, which
                // then fails to parse and is skipped. With RemoveEmptyEntries, "=5" or "Name="
                // leaves one part and is ignored. For a repeated name the last entry wins. A width
                // of 0 is accepted.
                string[] parts = setting.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2)
                {
                    string columnName = parts[0];
                    if (int.TryParse(parts[1], out int width) && width >= 0)
                    {
                        _customColumnWidths[columnName] = width;
                    }
                }
            }
        }

        /// <summary>
        /// Checks to see if two data sets are the same.
        /// </summary>
        /// <param name="old">The first data set to compare.</param>
        /// <param name="update">The second data set to compare.</param>
        /// <returns><c>true</c> if the two data sets are not equal; otherwise <c>false</c>.</returns>
        private static bool IsDataTableUpdated(DataTable old, DataTable update)
        {
            // If both old and update are null, they are essentially the same
            if (old == null && update == null)
            {
                return false;
            }

            // If only one of them is null, they are not the same
            if (old == null || update == null)
            {
                return true;
            }

            // If the count of rows is different, they are not the same.
            if (old.Rows.Count != update.Rows.Count)
            {
                return true;
            }

            // Otherwise, only compare the latest update in the two data sets.
            int oldTempId = old.Rows.Count > 0 ? (int)old.Rows[0]["ID"] : 0;
            int updateTempId = update.Rows.Count > 0 ? (int)update.Rows[0]["ID"] : 0;

            return (oldTempId != updateTempId);
        }

        /// <summary>
        /// Updates the view with new data from the agent.
        /// </summary>
        /// <param name="data"></param>
        public void Update(DataTable data)
        {
            // Since the agent only has the most recent data we have no guarantee
            // that the new results will contain the old results.
            //
            // This means previous results are discarded.
            // 
            // If there are updates - and the user has the ListView open - we save
            // the currently selected item, update the UI and re-select the same item.
            bool updated = IsDataTableUpdated(_data, data);

            // The latest table is kept even when no redraw happens, so later page changes read
            // current data.
            _data = data;
            if (!updated)
            {
                // nothing to do
                return;
            }

            // Re-applying the current page clamps it to the new page count, in case the new data
            // has fewer rows.
            SetCurrentPage(CurrentPage);
        }

        private void OnUpdated()
        {
            Updated?.Invoke(this, new EventArgs());
        }

        private void UpdateListView()
        {
            if (_data == null)
            {
                return;
            }

            // Store the currently selected item to ensure it is restored
            // after the update.
            object selectedItem = null;
            // Only a single selection is restored. Tags are compared with Equals, so boxed IDs
            // match by value.
            if (_listView.SelectedItems.Count == 1)
            {
                selectedItem = _listView.SelectedItems[0].Tag;
            }

            // Must be initialized before updating list-view because
            // data column names are used as column display names.
            InitializeListViewHeaders(_data);

            // Ensure valid indices before looping
            if (StartIndex < 0) StartIndex = 0;
            if (EndIndex >= _data.Rows.Count) EndIndex = _data.Rows.Count - 1;

            // Track if we need to restore a selected item
            ListViewItem selectedItemToRestore = null;

            _listView.Items.Clear();
            
            for (var rowIndex = StartIndex; rowIndex <= EndIndex; ++rowIndex)
            {
                var row = _data.Rows[rowIndex];
                // Subitem 0 is the TimeStampLocal column that InitializeListViewHeaders adds
                // first, so data column N goes into subitem N + 1. The extra slot keeps the item's
                // subitems aligned with the list-view headers.
                var viewItem = new ListViewItem(new string[_data.Columns.Count + 1]);
                viewItem.Font = new Font(viewItem.Font, FontStyle.Regular);

                DateTime rowtime;
                // The local timestamp is filled only when the first data column parses as a date.
                // Otherwise subitem 0 stays empty.
                if (DateTime.TryParse(row[0].ToString(), out rowtime))
                {
                    viewItem.SubItems[0].Text = row[0].FormatField(true);
                }

                for (var colIndex = 0; colIndex < _data.Columns.Count; ++colIndex)
                {
                    string subItemText = row[colIndex].FormatField(false);
                    switch (_data.Columns[colIndex].ColumnName)
                    {
                        case "ID":
                            // The row's ID value becomes the item's Tag. Selection restore,
                            // GetDetailKey and GetSelectedEventId all depend on it, and the latter
                            // two cast it to int.
                            viewItem.Tag = row[colIndex];
                            break;

                        case "Details":
                            // Details is shown only as "True" or an empty string. GetDetailKey
                            // parses this text back, and an empty cell fails bool.TryParse and
                            // yields -1.
                            subItemText = (row.IsNull(colIndex)) ? string.Empty : bool.TrueString;
                            break;
                    }
                    viewItem.SubItems[colIndex + 1].Text = subItemText;
                }

                _listView.Items.Add(viewItem);

                // Check if this is the item we need to restore
                if (selectedItem != null && selectedItem.Equals(viewItem.Tag))
                {
                    selectedItemToRestore = viewItem;
                }
            }

            if (selectedItemToRestore != null)
            {
                selectedItemToRestore.Selected = true;
                selectedItemToRestore.EnsureVisible();
            }

            // Raised after every redraw, including plain page changes.
            OnUpdated();
        }

        public void SetCurrentPage(int currentPage)
        {
            // Check if _data is null before proceeding
            if (_data == null)
            {
                return;
            }

            CurrentPage = currentPage;

            // With no rows PageCount is 0, so CurrentPage becomes 0 and the lower clamp is
            // skipped. That gives StartIndex -PageSize and EndIndex -1. UpdateListView then raises
            // StartIndex to 0 and the loop draws nothing.
            if (CurrentPage > PageCount)
            {
                CurrentPage = PageCount;
            }
            else if (CurrentPage < 1)
            {
                CurrentPage = 1;
            }

            // Set indices based on CurrentPage and PageSize
            StartIndex = (CurrentPage - 1) * PageSize;
            // For example, PageSize 100 and 250 rows on page 3 give 200..299, and the end is
            // clamped to 249.
            EndIndex = (CurrentPage * PageSize) - 1;

            // Ensure indices are within the bounds of the data - the last page may not be full
            if (EndIndex >= _data.Rows.Count)
            {
                EndIndex = _data.Rows.Count - 1;
            }

            // Update ListView if there are rows to display
            _listView.BeginUpdate();
            try
            {
                UpdateListView();
            }
            finally
            {
                _listView.EndUpdate();
            }
        }

        public int CurrentPage { get; private set; } = 1;

        public int StartIndex { get; private set; }

        public int EndIndex { get; private set; }

        public int RowCount
        {
            get { return _data?.Rows.Count ?? 0; }
        }

        public void ShowNextPage()
        {
            SetCurrentPage(CurrentPage + 1);
        }

        public void ShowPreviousPage()
        {
            SetCurrentPage(CurrentPage - 1);
        }

        public int PageCount
        {
            get
            {
                int results = 0;

                if (_data != null)
                {
                    // 250 rows at 100 per page gives Ceiling(2.5) = 3. PageSize must be positive.
                    // With 0 the division yields infinity or NaN, and Convert.ToInt32 throws
                    // OverflowException.
                    results = Convert.ToInt32(
                        Math.Ceiling(Convert.ToDouble(_data.Rows.Count) / PageSize));
                }

                return results;
            }
        }

        /// <summary>
        /// Gets the key that can be used to uniquely retrieve event details.
        /// </summary>
        /// <returns>Unique key to retrieve event details.</returns>
        public int GetDetailKey()
        {
            string detailsColName = GetSysLogColumnName("Details");
            // The lookup key is built from the display name. It matches only if the Details
            // column's formatted header text is exactly "Details".
            ColumnHeader header = _listView.Columns[detailsColName];

            // If the header does not exist, there is no key
            if (header == null)
            {
                return -1;
            }

            if (_listView.SelectedItems.Count != 1)
            {
                return -1;
            }

            ListViewItem selectedItem = _listView.SelectedItems[0];

            if (!bool.TryParse(selectedItem.SubItems[header.Index].Text, out bool hasDetails))
            {
                // has_details column holds an un-parseable value
                return -1;
            }

            if (!hasDetails)
            {
                // item does not have details
                return -1;
            }

            return (int)selectedItem.Tag;
        }

        public int GetSelectedEventId()
        {
            if (_listView.SelectedItems.Count != 1)
            {
                return -1;
            }

            return (int)_listView.SelectedItems[0].Tag;
        }

        /// <summary>
        /// Ensures the appropriate headers are configured in the ListView.
        /// </summary>
        /// <param name="data">Returned data values.</param>
        private void InitializeListViewHeaders(DataTable data)
        {
            // The flag lives on the ListView's Tag, so headers are built once per ListView, from
            // the first table seen. Later column changes in the data are not reflected in the
            // headers.
            if (!Initialized)
            {
                _listView.Columns.Clear();

                // Get default width from settings
                int defaultWidth = ExtensionMethods.ReadSetting("DEFAULT_LISTVIEW_COLUMN_WIDTH", 140);

                // Add the 'TimeStampLocal' column first, left-aligned only.
                AddListViewColumn(CloudAgentManagerResources.ColumnHeader_TimeStampLocal, defaultWidth);

                // Cannot reliably determine the data-type of columns in an empty data table.
                foreach (DataColumn col in data.Columns)
                {
                    // Use custom width if available, otherwise use default
                    int columnWidth = _customColumnWidths.TryGetValue(col.ColumnName, out int customWidth) ? customWidth : defaultWidth;

                    // Format the column to display nicely.
                    string headerName = col.ColumnName.FormatCamelCase();
                    AddListViewColumn(headerName, columnWidth);
                }
                Initialized = true;
            }
        }

        private bool Initialized
        {
            get
            {
                return (_listView.Tag as ListViewState)?.Initialized ?? false;
            }
            set
            {
                ListViewState state = _listView.Tag as ListViewState;
                if (state != null)
                {
                    state.Initialized = value;
                    return;
                }

                // Any non-ListViewState object already in Tag is replaced here.
                _listView.Tag = new ListViewState() { Initialized = value };
            }
        }

        private void AddListViewColumn(string displayName, int columnWidth)
        {
            string columnName = GetSysLogColumnName(displayName);
            _listView.Columns.Add(columnName, displayName, columnWidth);
        }

        private string GetSysLogColumnName(string displayName)
        {
            return _listView.Name + "Header" + displayName;
        }

        /// <summary>
        /// For storing additional results from adding headers to the <see cref="ListView"/>
        /// </summary>
        private class ListViewState
        {
            public bool Initialized { get; set; }
        }
    }
}
