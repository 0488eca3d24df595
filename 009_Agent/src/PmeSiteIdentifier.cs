using DraveDex.Cloud.Core.Registration;
using System;

namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    /// Manages identifier for ION enterprise site.
    /// </summary>
    public class PmeSiteIdentifier : SiteIdentifier
    {
        /// <summary>
        /// Organizational unit identifying ION clients.
        /// </summary>
        public const string PmeOrgUnit = "001100";

        /// <summary>
        /// Product class for ION enterprise.
        /// </summary>
        public const string PmeProductClass = "PME";

        /// <summary>
        /// Initializes a new instance of the <see cref="PmeSiteIdentifier"/> class by parsing the specified
        /// identifier.
        /// </summary>
        /// <param name="identifier">Site identifier to parse.</param>
        public PmeSiteIdentifier(string identifier)
            : base(identifier)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PmeSiteIdentifier"/> class.
        /// </summary>
        /// <param name="uniqueKey">Unique key for the site.</param>
        public PmeSiteIdentifier(Guid uniqueKey)
            : base(uniqueKey, PmeProductClass, PmeOrgUnit)
        {
        }

        /// <summary>
        /// Gets a value indicating whether this instance contains a valid site identifier.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if this instance contains a valid identifier; otherwise <see langword="false"/>.
        /// </value>
        public override bool IsValid
        {
            // The string constructor can parse an identifier that is well formed but belongs to
            // another product.
            get
            {
                // Validity also needs the org unit and product class to match the PME constants
                // exactly. Both checks are ordinal and case-sensitive, so any other product's
                // identifier is rejected.
                return base.IsValid && PmeOrgUnit == OrgUnit && PmeProductClass == ProductClass;
            }
        }
    }
}
