// Stand-in for the product's team service (ITeamService): the teams of each user, as the caller gives them.
namespace Framework.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Framework.Interfaces.Security;
    using Framework.Interfaces.Teams;

    /// <summary>Answers the teams of a user from a map of PME identity to teams.</summary>
    public class TeamService : ITeamService
    {
        private readonly IDictionary<string, Team[]> _teamsByIdentity;

        public TeamService(IDictionary<string, Team[]> teamsByIdentity)
        {
            _teamsByIdentity = teamsByIdentity ?? throw new ArgumentNullException(nameof(teamsByIdentity));
        }

        public IEnumerable<Team> GetTeams(UserIdentity userIdentity)
        {
            if (userIdentity == null) throw new ArgumentNullException(nameof(userIdentity));
            return _teamsByIdentity.Where(entry => PmeIdentity.AreEqual(entry.Key, userIdentity.PmeIdentity.Value)).SelectMany(entry => entry.Value).ToList();
        }

        public void Dispose()
        {
        }

        public bool TeamModeEnabled => throw new NotSupportedException();

        public Guid GetGlobalTeamId() => throw new NotSupportedException();

        public string GetGlobalTeamName() => throw new NotSupportedException();

        public Guid GetUnassignedTeamId() => throw new NotSupportedException();

        public IEnumerable<Team> GetTeams() => throw new NotSupportedException();

        public IEnumerable<Team> GetTeams(string pmeIdentity) => throw new NotSupportedException();

        public Dictionary<string, IEnumerable<UserTeamRole>> GetAllUsersWithTeamInfo() => throw new NotSupportedException();

        public IEnumerable<UserTeamRole> GetTeamRolesForUser(string pmeIdentityId) => throw new NotSupportedException();

        public IEnumerable<Guid> GetTeamIdsForResource(CommonRelationshipType relationshipType, TeamResource resource) => throw new NotSupportedException();

        public TeamResourceCollection GetResourcesForTeam(Guid teamId, string relationshipType, string resourceType) => throw new NotSupportedException();

        public TeamResourceCollection GetResourcesForTeam(Guid teamId, CommonRelationshipType relationshipType, CommonResourceType resourceType) => throw new NotSupportedException();

        public TeamResourceCollection GetResourcesForTeams(IEnumerable<Guid> teamIds, string relationshipType, string resourceType) => throw new NotSupportedException();

        public TeamResourceCollection GetResourcesForTeams(IEnumerable<Guid> teamIds, CommonRelationshipType relationshipType, CommonResourceType resourceType) => throw new NotSupportedException();

        public void SetTeamAccessToResource(Guid teamId, CommonRelationshipType relationshipType, TeamResource resource, bool replaceExistingRelationship) => throw new NotSupportedException();

        public void SetTeamAccessToResources(Guid teamId, CommonRelationshipType relationshipType, TeamResourceCollection resources, bool replaceExistingRelationships) => throw new NotSupportedException();

        public void SetTeamAccessToResources(Guid teamId, CommonRelationshipType relationshipType, IEnumerable<TeamResource> resources, bool replaceExistingRelationships) => throw new NotSupportedException();

        public void SetTeamAccessToResource(Guid teamId, string relationshipType, TeamResource resource, bool replaceExistingRelationship) => throw new NotSupportedException();

        public void SetTeamAccessToResources(Guid teamId, string relationshipType, TeamResourceCollection resources, bool replaceExistingRelationships) => throw new NotSupportedException();

        public void SetTeamAccessToResources(Guid teamId, string relationshipType, IEnumerable<TeamResource> resources, bool replaceExistingRelationships) => throw new NotSupportedException();

        public void RemoveTeamResource(TeamResource resource) => throw new NotSupportedException();

        public void RemoveTeamResource(TeamResource resource, CommonResourceType relationshipType) => throw new NotSupportedException();

        public void RemoveTeamResource(TeamResource resource, string relationshipType) => throw new NotSupportedException();

        public void RemoveTeamResources(IEnumerable<TeamResource> resources) => throw new NotSupportedException();

        public void RemoveTeamResources(Guid teamId) => throw new NotSupportedException();
    }
}
