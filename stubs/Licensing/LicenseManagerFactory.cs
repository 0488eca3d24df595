// Stand-in for the maker's Licensing library: gives the licence manager. These machines have no licence server and
// no licence, so the manager it gives refuses every feature (see RefusingLicenseManager).
namespace Licensing
{
    public static class LicenseManagerFactory
    {
        private static readonly ILicenseManager LicenseManager = new RefusingLicenseManager();

        /// <summary>The process's licence manager.</summary>
        public static ILicenseManager Instance => LicenseManager;
    }
}
