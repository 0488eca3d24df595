/*
 * Runs a named stored procedure as a report view. Arguments other than the procedure name and
 * report id are split by the parsers into argument/property/value rows and kept in a list. At
 * GetData time each row is inserted into the ReportData store under the report id, the chosen
 * procedure is executed with that report id, and a cleanup procedure is then called. The public
 * GetData overload records the names of the incoming arguments, so GetArgumentNames can report
 * them back together with the two fixed names.
 */
namespace ValreNex.Reporting.View.Provider
{
    #region Namespaces

    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Data;
    using System.Data.SqlClient;
    using Data.DataSetFilters.Definitions.Value;
    using View.Definition;

    #endregion    

    [Export(typeof(IViewProvider))]
    public class StoredProcedureViewProvider : ViewProviderBase
    {

        /// <summary>
        /// Argument name that carries the procedure to execute. It also appears in the error raised
        /// when no procedure is given.
        /// </summary>
        public const string ProcedureNameArgument = @"ProcedureName";

        /// <summary>
        /// Data store name passed to every procedure call in this class.
        /// </summary>
        private const string c_PlatformDataStore = "ReportData";
        private string m_ProcedureName = null;

        private string m_ReportId = null;

        #region Properties

        public string ReportID
        {
            get { return m_ReportId; }
        }        

        public string ProcedureName
        {
            get { return m_ProcedureName; }
        }

        #endregion Properties

        #region methods

        /// <summary>
        /// Parsers are tried in order and the first one returning values wins. The source,
        /// measurement and date-range formats are therefore tried before DefaultPropertyParser,
        /// which accepts any text. New parser instances are made on each call, so their value lists
        /// start empty.
        /// </summary>
        private void ReadArgumentProperties(string argumentName, string argumentData)
        {
            ArgumentPropertyValue[] values = null;
            ArgumentPropertyParsers[] parsers = new ArgumentPropertyParsers[]
                { new SourceSelectionPropertyParser(), new MeasurementSelectionPropertyParser(), new DateRangePropertyParser(), new DefaultPropertyParser()};

            foreach (ArgumentPropertyParsers parser in parsers)
            {
                values = parser.GetValues(argumentName, argumentData);
                if (values != null)
                    break;
            }

            if (values == null)
            {
                throw new ApplicationException("Could not obtain argument properties for argument: " + argumentName);
            }

            // Values accumulate in m_ProcedureArguments across every argument this instance
            // deserializes.
            foreach (ArgumentPropertyValue value in values)
                m_ProcedureArguments.Add(value);
        }

        private DataTable ExecuteStoredProcedure()
        {
            // When a name is present, this schema-based table is replaced by the procedure result;
            // otherwise an exception is thrown.
            DataTable data = ValreNex.Data.TableGenerator.CreateNewTable(TableSchema);
            data.TableName = "NoProcedureName";

            if (!string.IsNullOrEmpty(ProcedureName))
            {
                Log("Executing procedure {0}.", ProcedureName);
                // The procedure receives only the report id, which is the same id the argument
                // rows were inserted under by SaveProcedureArguments.
                ValreNex.Data.ParameterCollection cmdParameters = new ValreNex.Data.ParameterCollection(
                    new SqlParameter("@aReportID", ReportID));
                data = DataAccess.ExecuteTableProcedure(c_PlatformDataStore, ProcedureName, cmdParameters);
                data.TableName = ProcedureName;
                // AcceptChanges marks the returned rows as unchanged.
                data.AcceptChanges();
            }
            else
            {
                string message = string.Format("{0} requires a value for stored procedure name argument '{1}'.",
                    GetType().Name, ProcedureNameArgument);
                throw new InvalidOperationException(message);
            }

            return data;
        }

        private void CleanupProcedureArguments()
        {
            // call sproc to clean up all stored arguments
            DataAccess.ExecuteNonQueryProcedure(c_PlatformDataStore, @"spRVW_SprocViewProvider_Argument_Cleanup",
                new ValreNex.Data.ParameterCollection());
        }

        private void SaveProcedureArguments()
        {             
            foreach (ArgumentPropertyValue value in m_ProcedureArguments)
            {
                SaveProcedureArgument(value.Argument, value.Property, value.Value);
            }
        }

        /// <summary>
        /// Each call inserts one argument row for the current report id.
        /// </summary>
        private void SaveProcedureArgument(string argumentName, string propertyName, string argumentValue) 
        {
            // store arguments
            object parm1 = (object)propertyName ?? (object)DBNull.Value;
            // A null property, as produced by DefaultPropertyParser, is sent as DBNull.Value,
            // because a SqlParameter whose Value is null is not sent to the server at all.
            ValreNex.Data.ParameterCollection cmdParameters = new ValreNex.Data.ParameterCollection(
                new SqlParameter("@aReportID", ReportID),
                new SqlParameter("@aName", argumentName),
                new SqlParameter("@aProperty", parm1),
                new SqlParameter("@aValue", argumentValue));

            // call 'ExecuteNonQueryProcedure'
            DataAccess.ExecuteNonQueryProcedure(c_PlatformDataStore, @"spRVW_SprocViewProvider_Argument_Insert",
                cmdParameters);
        }

        #endregion methods

        #region ViewProviderBase Overrides

        /// <summary>
        /// Filled by ReadArgumentProperties during deserialization and read by
        /// SaveProcedureArguments.
        /// </summary>
        private readonly List<ArgumentPropertyValue> m_ProcedureArguments = new List<ArgumentPropertyValue>();
        /// <summary>
        /// Null until the public GetData overload runs. After that, GetArgumentNames returns this
        /// list instead of the fixed pair.
        /// </summary>
        private List<string> m_GetDataArgumentNames;

        private void Log(string format, params object[] args)
        {
            string diagnosticsMessage = string.Format(format, args);
            // Example output: [SprocProvider](R1) Executing procedure X.
            string message = string.Format("[{0}]({1}) {2}", ViewProviderName, ReportID, diagnosticsMessage);
            System.Diagnostics.Trace.WriteLine(message);
        }

        private static string ViewProviderName
        {
            get { return @"SprocProvider"; }
        }

        // Specifies the view's name.  This name must be unique in the system
        // (i.e. unique amongst all reports loaded in the system).  Be careful 
        // not to change the name of an alredy existing view -- this will break
        // the linkage between the compiled report and this view
        public override String Name
        {
            get { return "ReportView_StoredProcedureViewProvider"; }
        }          

        // overiden GetData so the GetDataArgumentNames will be saved
        public override DataTable GetData(ArgumentEnvelopeCollection arguments)
        {
            // A new list is made per call, so names from an earlier request are discarded.
            m_GetDataArgumentNames = new List<string>();
            foreach (var arg in arguments)
            {
                AddGetDataArgumentName(arg.ArgumentName);
            }

            return base.GetData(arguments);
        }

        private void AddGetDataArgumentName(string argumentName)
        {
            // Skips duplicates and does nothing before the list exists.
            if (m_GetDataArgumentNames != null && !m_GetDataArgumentNames.Contains(argumentName))
            {
                m_GetDataArgumentNames.Add(argumentName);
            }
        }

        // Returns the Sample Data for this view.
        protected override DataTable GetData()
        {
            Log(@"Entering GetData.");
            // Arguments are inserted first so they are already in the store when the procedure
            // runs with the same report id.
            SaveProcedureArguments();
            DataTable result = ExecuteStoredProcedure();
            CleanupProcedureArguments();
            Log(@"Leaving GetData.");
            return result;
        }

        // Specifies the argument accepted by this view provider.  All views providers
        // are expected to provider a 'sample data table' which serves as the baseline
        // for the process of creating a view.  The sample data table is generated in
        // part by the 'sample data' arguments
        public override string[] GetArgumentNames()
        {
            // get the arguments supported by the view definition
            string[] argumentNames = new string[]
                {
                    ProcedureNameArgument, @"ReportId"
                };
            // After a GetData call, the fixed names are appended to the recorded names, skipping
            // duplicates. For example, recorded names A and B give A, B, ProcedureName, ReportId,
            // and the stored list keeps the additions.
            if (m_GetDataArgumentNames != null)
            {
                foreach (var argumentName in argumentNames)
                {
                    AddGetDataArgumentName(argumentName);
                }
                argumentNames = m_GetDataArgumentNames.ToArray();
            }
            return argumentNames;
        }

        protected override ValreNex.Data.ITableSchema TableSchema
        {
            get
            {
                // A new schema is built on each read so it follows the current procedure name.
                return new Schema(ProcedureName);
            }
        }

        /// <summary>
        /// Schema with no columns. Its table name is the procedure name, or SampleDataTable when
        /// the name is null or empty.
        /// </summary>
        private class Schema : ValreNex.Data.TableSchemaBase
        {
            // default procedure name
            private const string c_DefaultProcedureName = "SampleDataTable";

            private readonly string m_ProcedureName;

            public Schema()
            {
                m_ProcedureName = c_DefaultProcedureName;
            }

            public Schema(string procedureName) : this()
            {
                if (!string.IsNullOrEmpty(procedureName))
                {
                    m_ProcedureName = procedureName;
                }
            }
            
            protected override ValreNex.Data.ColumnGenerator[] GetColumnList()
            {
                return new ValreNex.Data.ColumnGenerator[0];
            }
            
            public override string TableName
            {
                get
                {
                    return m_ProcedureName;
                }
            }
        }
        
        // Deserializes the argument envelope passed in from the view processor.
        //
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            // The procedure name and report id are kept as plain strings; every other argument
            // goes to the parsers.
            switch (argument.ArgumentName)
            {
                case ProcedureNameArgument:
                    m_ProcedureName = argument.ArgumentData;
                    break;
                case @"ReportId":
                    m_ReportId = argument.ArgumentData;
                    break;
                default:
                    ReadArgumentProperties(argument.ArgumentName, argument.ArgumentData);
                    // store the arguments
                    break;
            }
        }

        protected override ValreNex.Reporting.View.Platform.PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return ValreNex.Reporting.View.Platform.PlatformDataAccessFactory.GetInstance();
        }

        #endregion ViewProviderBase Overrides
    }
}
