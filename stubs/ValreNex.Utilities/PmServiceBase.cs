// Stand-in for the maker's ValreNex.Utilities library: the base of the product's Windows services. The service
// manager's start and stop reach StartService and StopService; in console mode ServiceProgram calls them itself.
using System.ServiceProcess;

namespace ValreNex.Utilities
{
    public abstract class PmServiceBase : ServiceBase
    {
        protected PmServiceBase()
        {
            // The service logs through the system log, not the Windows event log.
            AutoLog = false;
        }

        public abstract void StartService(string[] args);

        public abstract void StopService();

        protected override void OnStart(string[] args)
        {
            StartService(args);
        }

        protected override void OnStop()
        {
            StopService();
        }
    }
}
