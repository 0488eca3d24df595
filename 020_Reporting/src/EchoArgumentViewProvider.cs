/*
 * Returns a table that echoes the argument envelopes it receives, one string row for each, holding
 * the argument's name, data type and serialized data. It implements IViewProvider directly instead
 * of deriving from ViewProviderBase, so it does no deserialization and no data access.
 */
using System;
using System.ComponentModel.Composition;
using System.Data;
using ValreNex.Data;

namespace ValreNex.Reporting.View.Provider
{
    [Export(typeof (IViewProvider))]
    public class EchoArgumentViewProvider : IViewProvider
    {
        private const string c_ArgumentNameColumn = "Argument";
        private const string c_ArgumentTypeColumn = "Type";
        private const string c_ValueNameColumn = "Value";

        public DataTable GetData(ArgumentEnvelopeCollection arguments)
        {
            DataTable sampleTable = GetSampleDataTable();
            // A null collection yields just the empty three-column table.
            if (arguments != null)
            {
                foreach (var arg in arguments)
                {
                    sampleTable.Rows.Add(arg.ArgumentName,
                                         arg.ArgumentDataType,
                                         arg.ArgumentData);
                }
            }
            // AcceptChanges marks the added rows as unchanged, so the returned table has no
            // pending row states.
            sampleTable.AcceptChanges();

            return sampleTable;
        }

        public string[] GetArgumentNames()
        {
            return GetEchoProviderArguments();
        }

        public DataTable GetSampleDataTable()
        {
            DataTable result = new DataTable(GetType().Name);
            result.Columns.Add(c_ArgumentNameColumn, typeof(string));
            result.Columns.Add(c_ArgumentTypeColumn, typeof(string));
            result.Columns.Add(c_ValueNameColumn, typeof(string));
            result.AcceptChanges();
            return result;
        }

        /// <summary>
        /// The empty initial handler means raising the event never needs a null check.
        /// </summary>
        public event ViewMessageHandler Message = (owner, args) => { };

        public void AbortProcessing()
        {
        }

        /// <summary>
        /// Returns no names by default; a subclass can override this to report argument names
        /// through GetArgumentNames.
        /// </summary>
        protected virtual string[] GetEchoProviderArguments()
        {
            return new string[] {};
        }

        public string Name
        {
            get { return "ReportView_EchoArguments"; }
        }
    }
}
