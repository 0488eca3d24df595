/*
 * Defines the one-column table that ReportVersionViewProvider fills: a single string column,
 * Version, in a table named ReportView_Version, matching that provider's Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValreNex.Data;

namespace ValreNex.Reporting.View.Provider
{
    public class ReportVersionSchema: TableSchemaBase
    {
        #region Constants

        /// <summary>
        /// ReportVersionViewProvider also uses this as the column key when it writes its row.
        /// </summary>
        public const string VersionColumn = "Version";

        #endregion

        #region Protected Methods

        protected override ColumnGenerator[] GetColumnList()
        {
            List<ColumnGenerator> list = new List<ColumnGenerator>();
            list.Add(new StringColumnGenerator(VersionColumn));

            return list.ToArray();
        }

        #endregion   
     
        #region Public Properties

        public override string TableName
        {
            get { return "ReportView_Version"; }
        }

        #endregion
	}
}
