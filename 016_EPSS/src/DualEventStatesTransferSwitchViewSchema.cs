/*
 * Supplies the transfer switch view's table name and inherits the shared dual event states column
 * layout from its base schema.
 */
using ValreNex.Data;
using ValreNex.Reporting.View;
using ValreNex.Reporting.View.Processor;

namespace JaldeMex.Power.Solutions.EPSS.View.Provider
{
    public class DualEventStatesTransferSwitchViewSchema : DualEventStatesViewSchema
    {
        public override string TableName
        {
            get
            {
                return "ReportView_EPSS_DualEventStatesTransferSwitch";
            }
        }
    }
}
