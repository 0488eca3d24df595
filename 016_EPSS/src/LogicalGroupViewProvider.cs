using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View;
using ValreNex.Data;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Provides logical group data.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class LogicalGroupViewProvider : ViewProviderBase
    {
        /// <summary>
        /// This stays at -1 until a GroupID argument is deserialized.
        /// </summary>
        private int m_GroupID = -1;
        private bool m_HasExcludedDevices;
        private List<int> m_ExcludedGeneratorIDs;
        private List<int> m_ExcludedTransferSwitchIDs;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogicalGroupViewProvider"/> class.
        /// </summary>
        public LogicalGroupViewProvider()
        {
          
        }

        #region IViewProvider Members

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value></value>
        public override string Name
        {
            /// <summary>
            /// The name of the view definition.
            /// </summary>
            get
            {
                return "ReportView_LogicalGroup";
            }
        }

    
        protected override ITableSchema TableSchema
        {
            get
            {
                return new LogicalGroupViewSchema();
            }
        }

        /// <summary>
        /// Deserializes the view argument.
        /// </summary>
        /// <param name="argument">The argument.</param>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            // Unrecognised argument names are ignored. The excluded ID lists stay null unless
            // their arguments arrive.
            switch (argument.ArgumentName)
            {
                case "GroupID":
                    m_GroupID = Serializer.Deserialize<int>(argument.ArgumentData);
                    break;
                case "HasExcludedDevices":
                    m_HasExcludedDevices = Serializer.Deserialize<Boolean>(argument.ArgumentData);
                    break;
                case "ExcludedGeneratorIDs":
                    m_ExcludedGeneratorIDs = Serializer.Deserialize<List<int>>(argument.ArgumentData);
                    break;
                case "ExcludedTransferSwitchIDs":
                    m_ExcludedTransferSwitchIDs = Serializer.Deserialize<List<int>>(argument.ArgumentData);
                    break;
            }
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <returns></returns>
        protected override DataTable GetData()
        {
            // The group table is built from the EPSS configuration.
            DataTable groupTable = GetEPSSGroupData();
            
            return groupTable;
        }

        /// <summary>
        /// Gets the argument names.
        /// </summary>
        /// <returns></returns>
        public override string[] GetArgumentNames()
        {
            string[] arguments = new string[0];
            

            return arguments;
        }

        /// <summary>
        /// Gets the platform data access instance.
        /// </summary>
        /// <returns></returns>
        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        /// <summary>
        /// Gets the EPSS group data.
        /// </summary>
        /// <returns></returns>
        private DataTable GetEPSSGroupData()
        {
            // Get sample table.
            DataTable groupTable = GetSampleDataTable();
            
            // Get the list of groups and iterate through each one to populate the group table.
            IList<Group> groups = new ReportBusinessLogic(new EPSSConfigurationDataAccess()).Groups;

            // Check if groups were returned.
            if (groups != null && groups.Count > 0)
            {
                foreach (Group group in groups)
                {
                    DataRow newRow = groupTable.NewRow();
                    newRow["LogicalGroupID"] = group.GroupId;
                    newRow["LogicalGroupName"] = group.GroupName;  
                    // Assigning to a column the table does not have throws ArgumentException. A
                    // group whose TimeZone is null throws NullReferenceException here, before the
                    // row is added.
                    newRow["LogicalGroupTimezoneId"] = group.TimeZone.Id;    
                    newRow["LogicalGroupTimezoneStandardName"] = group.TimeZone.StandardName;  
                    newRow["LogicalGroupTimezoneDisplayName"] = group.TimeZone.DisplayName;  
                    // The row is added only after every field has been set, so a failure part way
                    // through leaves no half-filled row.
                    groupTable.Rows.Add(newRow);
                }
            } 
            else
            {
                // Configuration error.  
                string message = "No EPSS Groups were found in the configuration.";
                // The error is posted under the "EPSSGroupsConfig" identifier with the "Error"
                // level. No exception is thrown, so the caller still gets the empty table.
                ViewMessageHandlerArgs args = new ViewMessageHandlerArgs("EPSSGroupsConfig", message, "Error");
                PostMessage(args);
            }
           
            return groupTable;
        }
        #endregion        
    }
}
