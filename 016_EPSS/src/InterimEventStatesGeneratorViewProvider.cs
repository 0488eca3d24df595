using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using ValreNex.Reporting.View;
using ValreNex.Data;
using ValreNex.Serialization;
using JaldeMex.Power.Solutions.EPSS.Configuration.Business;
using JaldeMex.Power.Solutions.EPSS.Configuration.DataAccess;
using JaldeMex.Power.Solutions.EPSS.View.Argument;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    /// <summary>
    /// InterimEventStatesGeneratorViewProvider
    /// </summary>
    [Export(typeof(IViewProvider))]
    public class InterimEventStatesGeneratorViewProvider : InterimEventStatesViewProvider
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
                return "ReportView_EPSS_InterimEventStatesGenerator";
            }
        }

        /// <summary>
        /// GetArgumentNames
        /// </summary>
        /// <returns></returns>
        public override string[] GetArgumentNames()
        {            
            // This is the only argument this provider declares, and DeserializeViewArgument reads
            // only this name.
            return new string[] { "RunInformation" };            
        }

        /// <summary>
        /// Gets the raw event data.
        /// </summary>
        /// <returns></returns>
        protected override DataTable GetRawEventData()
        {
            // Initialize the raw events view provider.
            DualEventStatesGeneratorViewProvider rawEventsViewProvider = new DualEventStatesGeneratorViewProvider();
            // Messages raised by the inner provider are passed on through this provider's
            // PostMessage, so callers see them as coming from this view.
            rawEventsViewProvider.Message += new ViewMessageHandler(RawEventsViewProvider_Message);

            // Pass the required arguments to the raw events view provider.
            ArgumentEnvelopeCollection arguments = new ArgumentEnvelopeCollection();
            var stringSerializer = ViewSerializerFactory.GetStringSerializer();
            // The run information read from this provider's own argument is serialized again. It
            // is sent on under the same argument name, so the inner provider receives the same
            // run.
            string serializedString = stringSerializer.Serialize(_RunInformation);
            ArgumentEnvelope runInformationEnvelope = new ArgumentEnvelope("RunInformation", serializedString);
            
            arguments.Add(runInformationEnvelope);
            // The raw events table is whatever the inner provider returns for these arguments.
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
        /// Deserializes the view argument.
        /// </summary>
        /// <param name="argument">The argument.</param>
        protected override void DeserializeViewArgument(ArgumentEnvelope argument)
        {
            switch (argument.ArgumentName)
            {                
                case "RunInformation":
                    // Any other argument name is ignored, and _RunInformation keeps its previous
                    // value.
                    _RunInformation = Serializer.Deserialize<RunInformationArgument>(argument.ArgumentData);
                    break;
            }
        }

        /// <summary>
        /// Processes the interim events.
        /// </summary>
        /// <param name="rawEvents">The raw events.</param>
        /// <param name="interimEvents">The interim events.</param>
        protected override void ProcessInterimEvents(DataTable rawEvents, ref DataTable interimEvents)
        {
            
            // The processor adds warnings to this list while it runs.
            List<string> messages = new List<string>();
            try
            {

                GeneratorEventsProcessor processor = new GeneratorEventsProcessor();

                processor.ProcessInterimEvents(rawEvents, interimEvents,
                    new ReportBusinessLogic(new EPSSConfigurationDataAccess()), messages);
            }
            catch (DataException exception)
            {
                // A DataException is reported here as duplicate rows and is not rethrown. Any
                // other exception reaches the base GetData, which posts it as an error.
                PostError("Duplicate rows discovered when processing generator event data.", exception);
            }
            // Collected warnings are posted even when processing stopped on a DataException. Each
            // one is posted with the "Warning" level.
            foreach (var message in messages)
            {
                var messageArgs = new ViewMessageHandlerArgs(message, "Warning");
                PostMessage(messageArgs);
            }

        }

        #endregion
        

        /// <summary>
        /// Gets the ViewSchema
        /// </summary>
        /// <returns></returns>
        protected override ITableSchema TableSchema
        {
            // Each access returns a new schema instance.
            get { return new InterimEventStatesGeneratorViewSchema(); }
        }
    }
}
