namespace Framework.Interfaces.Teams
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using Framework.Interfaces.Security;

    /// <summary>
    /// Provides convenient access to team related services.
    /// </summary>
    public interface ITeamService : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether team mode is enabled or not.
        /// </summary>
        bool TeamModeEnabled { get; }

        /// <summary>
        /// Gets the ID corresponding to the 'global' team on this system.
        /// </summary>
        /// <returns>A Guid containing the global team'd ID.</returns>
        Guid GetGlobalTeamId();

        /// <summary>
        /// Gets the display name of the 'global' team on this system.
        /// </summary>
        /// <returns>A string containing the global team's display name.</returns>
        string GetGlobalTeamName();

        /// <summary>
        /// Gets the ID corresponding to the 'unassigned' team on this system.
        /// </summary>
        /// <returns>A Guid containing the 'unassigned' team's ID.</returns>
        Guid GetUnassignedTeamId();

        /// <summary>
        /// Gets all teams in the system.
        /// </summary>
        /// <returns>An IEnumerable containing all teams in alphanumeric ordering.</returns>
        IEnumerable<Team> GetTeams();

        /// <summary>
        /// Gets the teams for a user.
        /// </summary>
        /// <param name="userIdentity">The user identity containing the PME identity to look up.</param>
        /// <returns>An IEnumerable containing a list of teams that user is a member of.</returns>
        IEnumerable<Team> GetTeams(UserIdentity userIdentity);

        /// <summary>
        /// Gets the teams for a user.
        /// </summary>
        /// <param name="pmeIdentity">A string containing a user's team identity.</param>
        /// <returns>An IEnumerable containing a list of teams that user is a member of.</returns>
        IEnumerable<Team> GetTeams(string pmeIdentity);

        /// <summary>
        /// Gets a dictionary containing the team information for all users.
        /// </summary>
        /// <returns>A <see cref="Dictionary{TKey, TValue}"/> where key is the users' window identifiers
        /// and values are <see cref="IEnumerable{T}"/> collections containing <see cref="UserTeamRole"/> objects.</returns>
        [SuppressMessage(
            "Microsoft.Design",
            "CA1006:DoNotNestGenericTypesInMemberSignatures",
            Justification = "I don't think this is too confusing.")]
        Dictionary<string, IEnumerable<UserTeamRole>> GetAllUsersWithTeamInfo();

        /// <summary>
        /// This method retrieves the team roles for a user.
        /// </summary>
        /// <param name="pmeIdentityId">The user identifier.</param>
        /// <returns>A colleciton of <see cref="UserTeamRole"/> objects.</returns>
        IEnumerable<UserTeamRole> GetTeamRolesForUser(string pmeIdentityId);

        /// <summary>
        /// Gets a list of team ids that are responsible for or have access to a given resource.
        /// </summary>
        /// <param name="relationshipType">A <see cref="CommonRelationshipType" /> relationship type.</param>
        /// <param name="resource">A <see cref="TeamResource"/> object containing the resource's ID and type.</param>
        /// <returns>An IEnumerable containing a list of team identifiers that have the given
        /// relationship to that resource.</returns>
        IEnumerable<Guid> GetTeamIdsForResource(CommonRelationshipType relationshipType, TeamResource resource);

        /// <summary>
        /// Gets the list of resources a team is responsible for or has access to by resource type.
        /// </summary>
        /// <param name="teamId">A <see cref="Guid" /> containing the team's identifier.</param>
        /// <param name="relationshipType">A string containing the relationship type.</param>
        /// <param name="resourceType">A string containing the resource type.</param>
        /// <returns>A collection of <see cref="TeamResource"/> objects.</returns>
        TeamResourceCollection GetResourcesForTeam(Guid teamId, string relationshipType, string resourceType);

        /// <summary>
        /// Gets the list of resources a team is responsible for or has access to by resource type.
        /// </summary>
        /// <param name="teamId">A <see cref="Guid" /> containing the team's identifier.</param>
        /// <param name="relationshipType">A <see cref="CommonRelationshipType"/> describing how the team is related to the resources.</param>
        /// <param name="resourceType">A <see cref="CommonResourceType"/> describing the resource type.</param>
        /// <returns>A collection of <see cref="TeamResource"/> objects.</returns>
        TeamResourceCollection GetResourcesForTeam(Guid teamId, CommonRelationshipType relationshipType, CommonResourceType resourceType);

        /// <summary>
        /// Gets a list of resources that are associated to the specified teams
        /// by resource type.
        /// </summary>
        /// <param name="teamIds">An <see cref="IEnumerable{T}"/> containing a list of team identifiers to use when getting the resources.</param>
        /// <param name="relationshipType">A string containing the relationship type.</param>
        /// <param name="resourceType">A string containing the resource type.</param>
        /// <returns>A collection of <see cref="TeamResource"/> objects.</returns>
        TeamResourceCollection GetResourcesForTeams(IEnumerable<Guid> teamIds, string relationshipType, string resourceType);

        /// <summary>
        /// Gets a list of resources that are associated to the specified teams
        /// by resource type.
        /// </summary>
        /// <param name="teamIds">An <see cref="IEnumerable{T}"/> containing a list of team identifiers to use when getting the resources.</param>
        /// <param name="relationshipType">A <see cref="CommonRelationshipType"/> describing the relationship.</param>
        /// <param name="resourceType">A <see cref="CommonResourceType"/> describing the type of resource.</param>
        /// <returns>A collection of <see cref="TeamResource"/> objects.</returns>
        TeamResourceCollection GetResourcesForTeams(IEnumerable<Guid> teamIds, CommonRelationshipType relationshipType, CommonResourceType resourceType);

        /// <summary>
        /// Sets the access that a team has to a resource, optionally replacing the existing
        /// team relationship with this resource.
        /// </summary>
        /// <param name="teamId">A <see cref="Guid" /> representation of the team identifier.</param>
        /// <param name="relationshipType">A <see cref="CommonRelationshipType"/> that describes the type of relationship that will exist between the team and the resource.</param>
        /// <param name="resource">A <see cref="TeamResource"/> to be added as a team resource.</param>
        /// <param name="replaceExistingRelationship"> Indicates if the existing relationship should be replaced with this new one, or whether the resource should be ADDED to the existing one.</param>
        void SetTeamAccessToResource(Guid teamId, CommonRelationshipType relationshipType, TeamResource resource, bool replaceExistingRelationship);

        /// <summary>
        /// Sets the access that a team has to multiple resources, optionally replacing the existing
        /// team relationship with these resources.
        /// </summary>
        /// <param name="teamId">A <see cref="Guid" /> representation of the team identifier.</param>
        /// <param name="relationshipType">A <see cref="CommonRelationshipType"/> that describes the type of relationship that will exist between the team and the resources.</param>
        /// <param name="resources">A collection of <see cref="TeamResource"/> items to be added as team resources.</param>
        /// <param name="replaceExistingRelationships"> Indicates if the existing relationship should be replaced with these new ones, or whether the resource should be ADDED to the existing ones.</param>
        void SetTeamAccessToResources(Guid teamId, CommonRelationshipType relationshipType, TeamResourceCollection resources, bool replaceExistingRelationships);

        /// <summary>
        /// Sets the access that a team has to multiple resources, optionally replacing the existing
        /// team relationship with these resources.
        /// </summary>
        /// <param name="teamId">A <see cref="Guid" /> representation of the team identifier.</param>
        /// <param name="relationshipType">A <see cref="CommonRelationshipType"/> that describes the type of relationship that will exist between the team and the resources.</param>
        /// <param name="resources">An <see cref="IEnumerable{T}"/> set of <see cref="TeamResource"/> items to be added as team resources.</param>
        /// <param name="replaceExistingRelationships"> Indicates if the existing relationship should be replaced with these new ones, or whether the resource should be ADDED to the existing ones.</param>
        void SetTeamAccessToResources(Guid teamId, CommonRelationshipType relationshipType, IEnumerable<TeamResource> resources, bool replaceExistingRelationships);

        /// <summary>
        /// Sets the access that a team has to a resource, optionally replacing the existing
        /// team relationship with this resource.
        /// </summary>
        /// <param name="teamId">A <see cref="Guid" /> representation of the team identifier.</param>
        /// <param name="relationshipType">A string containing the type of relationship that will exist between the team and the resource.</param>
        /// <param name="resource">A <see cref="TeamResource"/> to be added as a team resource.</param>
        /// <param name="replaceExistingRelationship"> Indicates if the existing relationship should be replaced with this new one, or whether the resource should be ADDED to the existing one.</param>
        void SetTeamAccessToResource(Guid teamId, string relationshipType, TeamResource resource, bool replaceExistingRelationship);

        /// <summary>
        /// Sets the access that a team has to multiple resources, optionally replacing the existing
        /// team relationship with these resources.
        /// </summary>
        /// <param name="teamId">A <see cref="Guid" /> representation of the team identifier.</param>
        /// <param name="relationshipType">A string that describes the type of relationship that will exist between the team and the resources.</param>
        /// <param name="resources">A collection of <see cref="TeamResource"/> items to be added as team resources.</param>
        /// <param name="replaceExistingRelationships"> Indicates if the existing relationship should be replaced with these new ones, or whether the resource should be ADDED to the existing ones.</param>
        void SetTeamAccessToResources(Guid teamId, string relationshipType, TeamResourceCollection resources, bool replaceExistingRelationships);

        /// <summary>
        /// Sets the access that a team has to multiple resources, optionally replacing the existing
        /// team relationship with these resources.
        /// </summary>
        /// <param name="teamId">A <see cref="Guid" /> representation of the team identifier.</param>
        /// <param name="relationshipType">A string that describes the type of relationship that will exist between the team and the resources.</param>
        /// <param name="resources">An <see cref="IEnumerable{T}"/> set of <see cref="TeamResource"/> items to be added as team resources.</param>
        /// <param name="replaceExistingRelationships"> Indicates if the existing relationship should be replaced with these new ones, or whether the resource should be ADDED to the existing ones.</param>
        void SetTeamAccessToResources(Guid teamId, string relationshipType, IEnumerable<TeamResource> resources, bool replaceExistingRelationships);

        /// <summary>
        /// Removes a team resource with a given resource id and type.
        /// </summary>
        /// <param name="resource">A <see cref="TeamResource" /> containing a resource identifier and type.</param>
        void RemoveTeamResource(TeamResource resource);

        /// <summary>
        /// Removes a team resource with a given resource id, type, and relationship.
        /// </summary>
        /// <param name="resource">A <see cref="TeamResource" /> containing a resource identifier and type.</param>
        /// <param name="relationshipType">A <see cref="CommonResourceType"/> containing the relationship type to remove.</param>
        void RemoveTeamResource(TeamResource resource, CommonResourceType relationshipType);

        /// <summary>
        /// Removes a team resource with a given resource id, type, and relationship.
        /// </summary>
        /// <param name="resource">A <see cref="TeamResource" /> containing a resource identifier and type.</param>
        /// <param name="relationshipType">A string containing the relationship type to remove.</param>
        void RemoveTeamResource(TeamResource resource, string relationshipType);

        /// <summary>
        /// Removes a collection of team resources.
        /// </summary>
        /// <param name="resources">A collection of <see cref="TeamResource" /> elements to remove.</param>
        void RemoveTeamResources(IEnumerable<TeamResource> resources);

        /// <summary>
        /// Call this method to remove all team resources for a given team.
        /// </summary>
        /// <param name="teamId">A <see cref="Guid" /> representation of the team identifier.</param>
        void RemoveTeamResources(Guid teamId);
    }
}
