/*
 * Produces the interim event state table for transfer switches. DeserializeViewArgument stores the
 * two arguments it accepts: run information and an ATS summary. GetRawEventData serializes both
 * again and passes them to a DualEventStatesTransferSwitchViewProvider, whose messages are
 * forwarded to this provider's listeners. The base GetData then hands that raw table and a fresh
 * output table to ProcessInterimEvents, which runs TransferSwitchEventsProcessor and posts its
 * warnings. Arguments must therefore be deserialized before data is requested.
 */
using System.Data;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using ValreNex.Reporting.View;
using ValreNex.Data;
using ValreNex.Serialization;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.View.Argument;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    [Export(typeof(IViewProvider))]
    public class InterimEventStatesTransferSwitchViewProvider : InterimEventStatesViewProvider
    {
        #region IViewProvider Members
        /// <summary>
        /// Name
        /// </summary>
        /// <value></value>
        public override string Name
        {
            get
            {
                return "ReportView_EPSS_InterimEventStatesTransferSwitch";
            }
        }

        /// <summary>
        /// This field is set only when an argument named ATSSummaryArgument arrives. Otherwise it
        /// stays null and is handed to the serializer unchanged in GetRawEventData.
        /// </summary>
        private ATSSummaryArgument m_ATSSummaryArgument;

        /// <summary>
        /// Deserializes the view argument.
        /// </summary>
        /// <param name="argument">The argument.</param>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            // Argument names not matched here are ignored. A missing argument therefore leaves its
            // field at its previous value, which is null on a fresh instance.
            switch (argument.ArgumentName)
            {
                case "ATSSummaryArgument":
                    m_ATSSummaryArgument = Serializer.Deserialize<ATSSummaryArgument>(argument.ArgumentData);
                    break;
                case "RunInformation":
                    _RunInformation = Serializer.Deserialize<RunInformationArgument>(argument.ArgumentData);
                    break;
            }
        }

        /// <summary>
        /// GetArgumentNames
        /// </summary>
        /// <returns></returns>
        public override string[] GetArgumentNames()
        {            
            // Both names must match the case labels in DeserializeViewArgument and the envelope
            // names built in GetRawEventData.
            return new string[] { "RunInformation",  "ATSSummaryArgument"};            
        }

        /// <summary>
        /// Gets the raw event data.
        /// </summary>
        /// <returns></returns>
        protected override DataTable GetRawEventData()
        {
            // Initialize the raw events view provider.
            DualEventStatesTransferSwitchViewProvider rawEventsViewProvider = new DualEventStatesTransferSwitchViewProvider();
            // Forwarding the raw provider's messages lets warnings and errors raised while reading
            // raw events reach whoever listens to this provider.
            rawEventsViewProvider.Message += new ViewMessageHandler(RawEventsViewProvider_Message);

            // Pass the required arguments to the raw events view provider.
            ArgumentEnvelopeCollection arguments = new ArgumentEnvelopeCollection();
            // The stored arguments are serialized again with the string serializer and wrapped in
            // envelopes under the same names this provider accepts. The raw provider thus receives
            // the same run and ATS summary this provider was given.
            var stringSerializer = ViewSerializerFactory.GetStringSerializer();
            string serializedString = stringSerializer.Serialize(_RunInformation);
            string serializedATSSummary = stringSerializer.Serialize(m_ATSSummaryArgument);
            ArgumentEnvelope runInformationEnvelope = new ArgumentEnvelope("RunInformation", serializedString);
            arguments.Add(runInformationEnvelope);
            ArgumentEnvelope atsSummaryEnvelope = new ArgumentEnvelope("ATSSummaryArgument", serializedATSSummary);
            arguments.Add(atsSummaryEnvelope);

            return rawEventsViewProvider.GetData(arguments);
        }

        /// <summary>
        /// Handles the Message event of the RawEventsViewProvider control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="ValreNex.Reporting.View.ViewMessageHandlerArgs"/> instance containing the event data.</param>
        void RawEventsViewProvider_Message(object sender, ViewMessageHandlerArgs args)
        {
            PostMessage(args);
        }

        /// <summary>
        /// Processes the interim events.
        /// </summary>
        /// <param name="rawEvents">The raw events.</param>
        /// <param name="interimEvents">The interim events.</param>
        protected override void ProcessInterimEvents(DataTable rawEvents, ref DataTable interimEvents)
        {
            // Collects warnings from the processor. They are posted after the try block, so any
            // warnings added before a DataException are still reported.
            List<string> messages = new List<string>();

            TransferSwitchEventsProcessor processor = new TransferSwitchEventsProcessor();
            try
            {
                // The fourth argument is the negation of IsPowerOutageMode, so it is true for a
                // run that is not in power outage mode. _RunInformation must already be set; if it
                // is null this throws, and the base GetData catches that and posts it as an error.
                processor.ProcessInterimEvents(rawEvents, interimEvents,
                    new ReportBusinessLogic(new EPSSConfigurationDataAccess()), !_RunInformation.IsPowerOutageMode, messages);
            }
            catch (DataException exception)
            {
                // Only DataException is caught here, and it is reported with a duplicate-rows
                // message. Other exceptions propagate to the base GetData, which posts them with
                // the exception text.
                PostError("Duplicate rows discovered when processing ATS event data.",exception);
            }
            foreach (var message in messages)
            {
                // Each collected string is posted as its own message at the Warning level.
                var messageArgs = new ViewMessageHandlerArgs(message, "Warning");
                PostMessage(messageArgs);
            }
        }

        /// <summary>
        /// Gets the ViewSchema
        /// </summary>
        /// <returns></returns>
        protected override ITableSchema TableSchema
        {
            // A new schema instance is created on each access.
            get { return new InterimEventStatesTransferSwitchViewSchema(); }
        }
    }
    #endregion
}
