using System;
using System.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using ValreNex.Data;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.View.Argument;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// This is the base class for the interim event state providers. Subclasses supply the raw
    /// events and the processing, and GetData runs the two in order.
    /// </summary>
    public abstract class InterimEventStatesViewProvider : ViewProviderBase
    {
        /// <summary>
        /// The _ run information
        /// </summary>
        protected RunInformationArgument _RunInformation;
        /// <summary>
        /// Gets the raw event data.
        /// </summary>
        /// <returns></returns>
        protected abstract DataTable GetRawEventData();

        /// <summary>
        /// Processes the interim events.
        /// </summary>
        /// <param name="RawEvents">The raw events.</param>
        /// <param name="InterimEvents">The interim events.</param>
        protected abstract void ProcessInterimEvents(DataTable RawEvents,
            ref DataTable InterimEvents);

        /// <summary>
        /// GetData
        /// </summary>
        /// <returns></returns>
        protected override DataTable GetData()
        {           
            
            // Raw events are fetched outside the try block, so an exception here is not turned
            // into an error message by this method.
            DataTable rawEvents = GetRawEventData();
            DataTable interimEvents = GetSampleDataTable();
            // interimEvents is passed by ref, so a subclass may replace the table. Whatever the
            // variable holds afterwards is returned.
            try
            {
                // Process the interim events table.
                ProcessInterimEvents(rawEvents, ref interimEvents);
            }
            catch (Exception ex)
            {
                ViewMessageHandlerArgs args = null;
                // A processing failure becomes an "Error" message instead of an exception. The
                // interim table is still returned, even if only partly filled.
                args = new ViewMessageHandlerArgs("EXCEPTION", ex.Message, "Error");
                PostMessage(args);
            }          

            return interimEvents;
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
        /// Validates the data table.
        /// </summary>
        /// <param name="dataTable">The data table to validate.</param>
        protected override bool ValidateDataTable(DataTable dataTable)
        {
            // This adds no checks beyond the base validation.
            bool sucess = base.ValidateDataTable(dataTable);                       

            return sucess;
        }
    }
}
