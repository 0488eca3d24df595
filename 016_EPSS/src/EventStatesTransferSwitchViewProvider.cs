/*
 * Builds the event-states table for one transfer switch in one run. The run and switch arguments
 * arrive either as envelopes or directly through the GetData overload. GetInterimEventData
 * serializes both again into envelopes and asks a separate interim provider for the raw events,
 * relaying that provider's messages as its own. ProcessEvents then turns the interim events into
 * states with a transfer-switch processor and posts each collected warning as a diagnostic
 * message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ComponentModel.Composition;
using ValreNex.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Platform;
using ValreNex.Reporting.View.Processor;
using ValreNex.Serialization;
using JaldeMex.Power.Solutions.EPSS.View.Definition;
using JaldeMex.Power.Solutions.EPSS.View.Provider.Resources;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.EEMTMWrapper;
using JaldeMex.Power.Solutions.EPSS.View.Argument;
using ArgumentOutOfRangeException = System.ArgumentOutOfRangeException;
using ArgumentException = System.ArgumentException;
using Argument = ValreNex.Reporting.View.Argument;


namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// Provides the event states of a transfer switch of a run.
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class EventStatesTransferSwitchViewProvider : EventStatesViewProvider
    {
        #region Fields 
        /// <summary>
        /// Identifies the transfer switch, set at the GetData overload or during deserialization.
        /// It must be set before GetInterimEventData runs, because it is serialized there.
        /// </summary>
        protected JaldeMex.Power.Solutions.EPSS.View.Argument.ATSSummaryArgument m_ATSSummaryArgument;
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the event states for the given run and transfer switch.
        /// </summary>
        /// <param name="runInformation"></param>
        /// <param name="atsSummaryArgument"></param>
        public DataTable GetData(JaldeMex.Power.Solutions.EPSS.View.Argument.RunInformationArgument runInformation,JaldeMex.Power.Solutions.EPSS.View.Argument.ATSSummaryArgument atsSummaryArgument)
        {
            // These fields are stored directly, so the parameterless GetData runs without going
            // through envelope deserialization.
            _RunInformation = runInformation;
            m_ATSSummaryArgument = atsSummaryArgument;
            return GetData();
        }

        /// <summary>
        /// Gets the name of the view
        /// </summary>
        public override string Name
        {
            get { return "ReportView_EPSS_EventStatesTransferSwitch"; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Unknown argument names are ignored, and the matching field keeps whatever value it
        /// already had.
        /// </summary>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            string argumentName = argument.ArgumentName;
            switch (argumentName)
            {
                case "RunInformation":
                    _RunInformation = Serializer.Deserialize<RunInformationArgument>(argument.ArgumentData);
                    break;
                case "ATSSummaryArgument":
                    m_ATSSummaryArgument = Serializer.Deserialize<JaldeMex.Power.Solutions.EPSS.View.Argument.ATSSummaryArgument>(argument.ArgumentData);
                    break;
            }
        }

        /// <summary>
        /// Returns an array of the argument names that are associated with this view.
        /// </summary>
        public override string[] GetArgumentNames()
        {
            // These names must match the case labels in DeserializeViewArgument and the envelope
            // names built in GetInterimEventData.
            return new string[] { "RunInformation", "ATSSummaryArgument" };
        }

        protected override DataTable GetInterimEventData()
        {
            #region Get the report criteria from the arguments.

            InterimEventStatesTransferSwitchViewProvider interimEventsViewProvider = new InterimEventStatesTransferSwitchViewProvider();
            // The handler is subscribed before GetData, so messages the interim provider posts
            // while fetching are passed on.
            interimEventsViewProvider.Message += new ViewMessageHandler(InterimEventsViewProvider_Message);

            ArgumentEnvelopeCollection filterDataViewCriteria = new ArgumentEnvelopeCollection();

            // One serializer is used for both arguments, so the interim provider receives them in
            // the same string format this view accepts.
            IStringSerializer serializer = ViewSerializerFactory.GetStringSerializer();
            string serializedRunInformationArgument = serializer.Serialize(_RunInformation);
            string serializedATSSummaryArgument = serializer.Serialize(m_ATSSummaryArgument);
            
            // The envelopes reuse this view's own argument names, so the interim provider receives
            // the same pair.
            ArgumentEnvelope argumentEnvelop1 = new ArgumentEnvelope("RunInformation", serializedRunInformationArgument);
            ArgumentEnvelope argumentEnvelop2 = new ArgumentEnvelope("ATSSummaryArgument", serializedATSSummaryArgument);

            filterDataViewCriteria.Add(argumentEnvelop1);
            filterDataViewCriteria.Add(argumentEnvelop2);

            #endregion
            // Whatever the interim provider returns becomes the input that ProcessEvents receives
            // as InterimEvents.
            return interimEventsViewProvider.GetData(filterDataViewCriteria);
        }


        private void InterimEventsViewProvider_Message(object sender, ViewMessageHandlerArgs args)
        {
            // Reposts the interim provider's message unchanged through this view's own message
            // channel.
            PostMessage(args);
        }

        /// <summary>
        /// Processes the interim events into the event states.
        /// </summary>
        /// <param name="InterimEvents"></param>
        /// <param name="Events"></param>
        protected override void ProcessEvents(DataTable InterimEvents, ref DataTable Events)
        {
            // Filled by the processor. An empty list means no diagnostics are posted.
            List<string> warnings = new List<string>();

            TransferSwitchEventsProcessor eventsProcessor = new TransferSwitchEventsProcessor();

            // Create a report business logic component for talking to the EPSS data access
            ReportBusinessLogic epssReportBusinessLogic = new ReportBusinessLogic(new EPSSConfigurationDataAccess());
            // The flag passed is the negation of IsPowerOutageMode, so it is true unless the run
            // is in power outage mode. Events is filled in place.
            eventsProcessor.ProcessEvents(InterimEvents, Events, epssReportBusinessLogic, !_RunInformation.IsPowerOutageMode , warnings);

            foreach (string warning in warnings)
            {
                // Each warning becomes its own message with code GAPSINDATA and category
                // "Diagnostic", in the order the processor added them.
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
            // A new schema object is returned on every access.
            get { return new EventStatesTransferSwitchViewSchema(); }
        }
        #endregion

    }
}
