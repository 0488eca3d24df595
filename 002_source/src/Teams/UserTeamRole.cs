using System;
using Framework.Interfaces.Security;

namespace Framework.Interfaces.Teams
{
    /// <summary>
    /// Represents a users role for a particular team.
    /// </summary>
    public class UserTeamRole
    {
        /// <summary>
        /// This constructor is required by the JSON serializer.
        /// </summary>
        public UserTeamRole() : this(null, Guid.Empty)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="UserTeamRole"/> class.
        /// </summary>
        /// <param name="pmeIdentityId">the pme identity of the user to assign to the role.</param>
        /// <param name="teamId">the id of the team the user is assigned to.</param>
        public UserTeamRole(string pmeIdentityId, Guid teamId)
        {
            // The parameterless constructor passes null and Guid.Empty here. Role is not set by
            // either constructor.
            PmeIdentityId = pmeIdentityId;
            TeamId = teamId;
        }

        /// <summary>
        /// Gets or sets the users <see cref="PmeIdentity"/> in string format.
        /// </summary>
        public string PmeIdentityId { get; set; }

        /// <summary>
        /// Gets or sets the id of the team the role is associated with.
        /// </summary>
        public Guid TeamId { get; set; }

        /// <summary>
        /// Gets or sets the role of the user in the team.
        /// </summary>
        public Role Role { get; set; }
    }
}
