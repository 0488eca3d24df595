/*
 * Reports the version of the assembly that contains this code as a one-row table in the
 * ReportView_Version schema. It takes no arguments and reads no database. GetData builds the row
 * from assembly metadata each time it is called.
 */
using System;
using System.Data;
using System.Reflection;
using System.ComponentModel.Composition;

using ValreNex.Serialization;
using ValreNex.Data;
using ValreNex.Reporting;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.ViewArguments;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View.Platform;


namespace ValreNex.Reporting.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class ReportVersionViewProvider : ViewProviderBase
    {
        /// <summary>
        /// Formats major, minor and build only; the revision number is dropped.
        /// </summary>
        private const string c_VersionString = "{0}.{1}.{2}";

        #region public Properties

        public override string Name
        {
            get
            {
                return "ReportView_Version";
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// No arguments are defined for this view, so nothing is stored.
        /// </summary>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {

        }

        protected override DataTable GetData()
        {
            DataTable rawData = GetRawData();
            return rawData;
        }

        public override string[] GetArgumentNames()
        {
            var argumentNames = new string[] { };

            return argumentNames;
        }

        /// <summary>
        /// A new schema object is created on each access rather than cached in a field.
        /// </summary>
        protected override ITableSchema TableSchema
        {
            get 
            {
                ITableSchema schema = new ReportVersionSchema();
                return schema;
            }
        }

        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        #endregion

        #region Private Methods

        private DataTable GetRawData()
        {
            // Starts from the schema-shaped table, then adds exactly one row.
            DataTable resultData = GetSampleDataTable();

            DataRow row = resultData.NewRow();
            // Get the current assembly
            Assembly NASAssembly = Assembly.GetExecutingAssembly();

            // In order to get the assembly info we need to get the Assembly Name
            AssemblyName AssemblyName = NASAssembly.GetName();

            string VersionValue = string.Format(c_VersionString, AssemblyName.Version.Major, AssemblyName.Version.Minor, 
                                                                 AssemblyName.Version.Build);
            row[ReportVersionSchema.VersionColumn] = VersionValue;
            resultData.Rows.Add(row);
            return resultData;
        }

        #endregion

        #region Constructor

        public ReportVersionViewProvider()
        {

        }

        #endregion
    }
}
