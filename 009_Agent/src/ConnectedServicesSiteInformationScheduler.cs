using DraveDex.Cloud.Core;
using DraveDex.Cloud.Core.Models;
using DraveDex.Cloud.Core.Transport;

namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    /// Monitors site information and automatically updates cloud services on processing interval.
    /// </summary>
    public class ConnectedServicesSiteInformationScheduler : TrackingSiteInformationScheduler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectedServicesSiteInformationScheduler"/> class.
        /// </summary>
        /// <param name="client">The client.</param>
        public ConnectedServicesSiteInformationScheduler(ICloudDataClient client)
            : base(client)
        {
        }

        /// <summary>
        /// Gets the site information.
        /// </summary>
        /// <returns>The site information.</returns>
        protected override SiteInformation GetSiteInformation()
        {
            // A new generator is built on every call, so no generator instance is shared between
            // scheduling passes or reused after this method returns.
            var generator = new SiteInformationGenerator();
            return generator.GetSiteInformation();
        }
    }
}
