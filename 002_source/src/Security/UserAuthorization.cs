using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Principal;
using Framework.Interfaces.Teams;

namespace Framework.Interfaces.Security
{
    /// <summary>
    /// A class implementing the <see cref="IPrincipal"/> interface with information on roles that
    /// the user belongs to
    /// </summary>
    [Serializable]
    public sealed class UserAuthorization : IPrincipal
    {
        /// <summary>
        /// These lists are created lazily. Setters copy the incoming sequence, and getters return
        /// read-only wrappers, so callers cannot change the lists through the properties.
        /// </summary>
        private List<string> _roles;
        private List<string> _privileges;
        private List<Team> _teams;

        /// <summary>
        /// Gets the roles this use belongs to.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public ICollection<string> Roles {
            get
            {
                if (_roles == null)
                {
                    _roles = new List<string>();
                }

                // Each read builds a new wrapper over the current list. A wrapper taken before a
                // later set keeps viewing the old list.
                return new ReadOnlyCollection<string>(_roles);
            }
            // The input is copied, so later changes to the caller's collection do not reach this
            // object. A null value throws ArgumentNullException from the List constructor.
            set { _roles = new List<string>(value); }
        }


        /// <summary>
        /// Gets the privileges this use belongs to.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public ICollection<string> Privileges {
            get
            {
                if (_privileges == null)
                {
                    _privileges = new List<string>();
                }

                return new ReadOnlyCollection<string>(_privileges);
            }
            set{ _privileges = new List<string>(value); }}

        /// <summary>
        /// Gets the teams this user is in.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public ICollection<Team> Teams
        {
            get
            {
                if (_teams == null)
                {
                    _teams = new List<Team>();
                }

                return new ReadOnlyCollection<Team>(_teams);
            }
            set { _teams = new List<Team>(value); }
        }

        /// <summary>
        /// Determines if the authorization is in the global team.
        /// </summary>
        public bool IsMemberOfGlobalTeam
        {
            // Membership is decided by team Id alone, matched against the fixed GlobalTeamId.
            get { return Teams.Any(t => t.Id == TeamResource.GlobalTeamId); }
        }

        /// <summary>
        /// Determine whether the current principal belongs to the specified role.
        /// </summary>
        /// <param name="role">The name of the role for which to check membership. </param>
        /// <returns>true if the current principal is a member of the specified role; otherwise, false. </returns>
        public bool IsInRole(string role)
        {
            // List Contains uses default string equality, so the role match is exact and
            // case-sensitive.
            return Roles.Contains(role);
        }

        /// <summary>
        /// Identity of this user
        /// </summary>
        public UserIdentity UserIdentity { get; set; } = new UserIdentity();

        /// <summary>
        /// Gets the identiy of the current principal.
        /// </summary>
        public IIdentity Identity
        {
            get
            {
                // This returns UserIdentity as stored. It starts non-null from its initializer but
                // can be set to null.
                return UserIdentity;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return $"User Id:{UserIdentity.PmeIdentity}; Name:{UserIdentity.UserName};";
        }
    }
}
