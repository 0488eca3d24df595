/*
 * Gives the transfer switch event-states table its own name; all of its columns are inherited
 * unchanged from the EventStatesViewSchema base schema.
 */
using ValreNex.Data;
using ValreNex.Reporting.View.Processor;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    class EventStatesTransferSwitchViewSchema : EventStatesViewSchema
    {
        #region Overrides

        /// <summary>
        /// Gets the name of the table.
        /// </summary>
        public override string TableName
        {
            get { return "ReportView_EPSS_EventStatesTransferSwitch"; }
        }
        #endregion
    }
}
