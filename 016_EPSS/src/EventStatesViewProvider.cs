using System;
using System.Data;

using ValreNex.Data;


using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Processor;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Common;
using JaldeMex.Power.Solutions.EPSS.View.Argument;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Defines base methods of the view provider.
    /// </summary>
    public abstract class EventStatesViewProvider : ViewProviderBase
    {
        protected string m_ReportID = "";
        protected RunInformationArgument _RunInformation;

        /// <summary>
        /// Gets the interim event data.
        /// </summary>
        /// <returns>Data.</returns>
        protected abstract DataTable GetInterimEventData();
        /// <summary>
        /// Gets the data for the view provider feed.
        /// </summary>
        /// <param name="InterimEvents">The interim events.</param>
        /// <param name="Events">The events.</param>
        protected abstract void ProcessEvents(DataTable InterimEvents, ref DataTable Events);

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <returns>Data.</returns>
        protected override DataTable GetData()
        {
            // This call sits outside the try, so an exception while fetching interim events
            // reaches the caller instead of being posted as a message.
            DataTable InterimEvents = GetInterimEventData();
            // Events is passed by ref, so ProcessEvents may replace the table as well as fill it;
            // the returned table is whichever one it holds afterwards.
            DataTable Events = GetSampleDataTable();

            // A failure in ProcessEvents is posted as an "EXCEPTION" error message and is not
            // rethrown. Events is still returned and keeps whatever rows were added before the
            // failure.
            try
            {
                ProcessEvents(InterimEvents, ref Events);
            }
            catch (Exception x)
            {
                ViewMessageHandlerArgs viewMessageHandler = null;
                viewMessageHandler = new ViewMessageHandlerArgs("EXCEPTION", x.Message, "Error");
                PostMessage(viewMessageHandler);
            }
            return Events;
        }

        /// <summary>
        /// Gets the platform data access instance.
        /// </summary>
        /// <returns>PlatformDataAccess.</returns>
        protected override PlatformDataAccess GetPlatformDataAccessInstance()
        {
            return PlatformDataAccessFactory.GetInstance();
        }

        /// <summary>
        /// Validates the data table.
        /// </summary>
        /// <param name="dataTable">The data table.</param>
        /// <returns>True if valid.</returns>
        protected override bool ValidateDataTable(DataTable dataTable)
        {
            return base.ValidateDataTable(dataTable);
        }
    }
}
