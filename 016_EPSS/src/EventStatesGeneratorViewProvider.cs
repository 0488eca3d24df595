using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ComponentModel.Composition;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Processor;
using ValreNex.Reporting.View.Platform;
using ValreNex.Data;
using ValreNex.Serialization;
using JaldeMex.Power.Solutions.EPSS.View.Definition;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Resources;
using JaldeMex.Power.Solutions.EPSS.EEMTMWrapper;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using ArgumentOutOfRangeException = System.ArgumentOutOfRangeException;
using ArgumentException = System.ArgumentException;
using Argument = ValreNex.Reporting.View.Argument;


namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Provides the event states of the generators of a run.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class EventStatesGeneratorViewProvider : EventStatesViewProvider
    {
        #region Public Methods

        /// <summary>
        /// Gets the event states for the given run.
        /// </summary>
        /// <param name="runInformation"></param>
        public DataTable GetData(JaldeMex.Power.Solutions.EPSS.View.Argument.RunInformationArgument runInformation)
        {
            // The argument is stored directly, bypassing DeserializeViewArgument, so code callers
            // need no serialized envelopes.
            _RunInformation = runInformation;
            return GetData();
        }

        /// <summary>
        /// Gets the name of the view
        /// </summary>
        public override string Name
        {
            get { return "ReportView_EPSS_EventStatesGenerator"; }
        }
        #endregion

        #region Methods

        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            string argumentName = argument.ArgumentName;
            switch (argumentName)
            {
                case "RunInformation":
                    _RunInformation = Serializer.Deserialize<RunInformationArgument>(argument.ArgumentData);
                    break;
            }
        }

        /// <summary>
        /// Returns an array of the argument names that are associated with this view.
        /// </summary>
        public override string[] GetArgumentNames()
        {
            // "RunInformation" is the only argument this view accepts.
            return new string[] { "RunInformation" };
        }

        /// <summary>
        /// Gets the raw event data from the DAL.
        /// </summary>
        protected DataTable GetRawEventData()
        {
            // Get the report criteria from the arguments.
            ArgumentEnvelopeCollection rawEventDataViewCriteria = GetArgumentEnvelopeCollection("RunInformation");

            // A new child provider is created on each call. Its messages are forwarded through
            // PostMessage, so callers receive them from this provider.
            DualEventStatesGeneratorViewProvider dualEventsViewProvider = new DualEventStatesGeneratorViewProvider();
            dualEventsViewProvider.Message += new ViewMessageHandler(ViewProvider_Message);

            return dualEventsViewProvider.GetData(rawEventDataViewCriteria);
        }

        protected override DataTable GetInterimEventData()
        {
            // Get the report criteria from the arguments.
            ArgumentEnvelopeCollection rawEventDataViewCriteria = GetArgumentEnvelopeCollection("RunInformation");

            // Get the resulting value from the data table.
            InterimEventStatesGeneratorViewProvider dualEventsViewProvider = new InterimEventStatesGeneratorViewProvider();
            dualEventsViewProvider.Message += new ViewMessageHandler(ViewProvider_Message);

            return dualEventsViewProvider.GetData(rawEventDataViewCriteria);
        }

        private ArgumentEnvelopeCollection GetArgumentEnvelopeCollection(string argumentName)
        {
            // _RunInformation is re-serialized and wrapped as a single envelope under the given
            // name. This gives the child provider the same run as this one.
            string serializedRunInformationArgument = ViewSerializerFactory.GetStringSerializer().Serialize(_RunInformation);
            ArgumentEnvelope argumentEnvelop = new ArgumentEnvelope(argumentName, serializedRunInformationArgument);
            ArgumentEnvelopeCollection rawEventDataViewCriteria = new ArgumentEnvelopeCollection();
            rawEventDataViewCriteria.Add(argumentEnvelop);
            return rawEventDataViewCriteria;
        }

        private void ViewProvider_Message(object sender, ViewMessageHandlerArgs args)
        {
            PostMessage(args);
        }

        /// <summary>
        /// Processes the interim events into the event states.
        /// </summary>
        /// <param name="interimEvents"></param>
        /// <param name="events"></param>
        protected override void ProcessEvents(DataTable interimEvents, ref DataTable events)
        {
            // Create a report business logic component for talking to the EPSS data access
            ReportBusinessLogic epssReportBusinessLogic = new ReportBusinessLogic(new EPSSConfigurationDataAccess());


            // Both processor calls below add to this one list. The warnings are posted only after
            // both have finished.
            List<string> warnings = new List<string>();
               // Get the generator events processor.
            GeneratorEventsProcessor eventsProcessor = new GeneratorEventsProcessor();
            // The events table is filled here first. AddEpsAvailableEvents then adds to the same
            // table, using the raw dual event data.
            eventsProcessor.ProcessEvents(interimEvents, events, epssReportBusinessLogic, warnings);

            DataTable dualEventTable = GetRawEventData();

             // Add all of the EPS off events.
            eventsProcessor.AddEpsAvailableEvents(epssReportBusinessLogic, events, dualEventTable, warnings);

            foreach(string warning in warnings)
                {
                    // Each warning is posted as its own "Diagnostic" message with code
                    // "GAPSINDATA". No warnings means no messages.
                    ViewMessageHandlerArgs arguments = new ViewMessageHandlerArgs("GAPSINDATA", warning, "Diagnostic");
                    PostMessage(arguments);
                }
        }

        /// <summary>
        /// Gets the table schema.
        /// </summary>
        /// <value>The table schema.</value>
        protected override ITableSchema TableSchema
        {
            get { return new EventStatesGeneratorViewSchema(); }
        }

        #endregion
    }
}
