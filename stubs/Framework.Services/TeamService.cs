// Stand-in for the product's team service (ITeamService): the teams of each user and the resources of each team, as the
// caller gives them; team mode is on when the caller gives teams.
namespace Framework.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Framework.Interfaces.Security;
    using Framework.Interfaces.Teams;

    /// <summary>
    /// Answers the teams of a user from a map of PME identity to teams, and the resources of teams from the relationships
    /// that <see cref="SetTeamAccessToResource(Guid, CommonRelationshipType, TeamResource, bool)"/> sets.
    /// </summary>
    public class TeamService : ITeamService
    {
        private readonly IDictionary<string, Team[]> _teamsByIdentity;
        private readonly List<Relationship> _relationships = new List<Relationship>();

        /// <summary>A team service of no teams: team mode is off.</summary>
        public TeamService()
        {
            _teamsByIdentity = new Dictionary<string, Team[]>();
        }

        /// <summary>A team service of the teams of each user (PME identity): team mode is on.</summary>
        public TeamService(IDictionary<string, Team[]> teamsByIdentity)
        {
            _teamsByIdentity = teamsByIdentity ?? throw new ArgumentNullException(nameof(teamsByIdentity));
            TeamModeEnabled = true;
        }

        public bool TeamModeEnabled { get; private set; }

        public IEnumerable<Team> GetTeams(UserIdentity userIdentity)
        {
            if (userIdentity == null) throw new ArgumentNullException(nameof(userIdentity));
            return _teamsByIdentity.Where(entry => PmeIdentity.AreEqual(entry.Key, userIdentity.PmeIdentity.Value)).SelectMany(entry => entry.Value).ToList();
        }

        public void Dispose()
        {
        }

        public Guid GetGlobalTeamId() => throw new NotSupportedException();

        public string GetGlobalTeamName() => throw new NotSupportedException();

        public Guid GetUnassignedTeamId() => throw new NotSupportedException();

        public IEnumerable<Team> GetTeams() => throw new NotSupportedException();

        public IEnumerable<Team> GetTeams(string pmeIdentity)
        {
            if (pmeIdentity == null) throw new ArgumentNullException(nameof(pmeIdentity));
            return _teamsByIdentity.Where(entry => PmeIdentity.AreEqual(entry.Key, pmeIdentity)).SelectMany(entry => entry.Value).ToList();
        }

        public Dictionary<string, IEnumerable<UserTeamRole>> GetAllUsersWithTeamInfo() => throw new NotSupportedException();

        public IEnumerable<UserTeamRole> GetTeamRolesForUser(string pmeIdentityId) => throw new NotSupportedException();

        public IEnumerable<Guid> GetTeamIdsForResource(CommonRelationshipType relationshipType, TeamResource resource) => throw new NotSupportedException();

        public TeamResourceCollection GetResourcesForTeam(Guid teamId, string relationshipType, string resourceType) => throw new NotSupportedException();

        public TeamResourceCollection GetResourcesForTeam(Guid teamId, CommonRelationshipType relationshipType, CommonResourceType resourceType) => throw new NotSupportedException();

        public TeamResourceCollection GetResourcesForTeams(IEnumerable<Guid> teamIds, string relationshipType, string resourceType) => throw new NotSupportedException();

        /// <summary>The resources of the type that any of the teams has the relationship to, each once.</summary>
        public TeamResourceCollection GetResourcesForTeams(IEnumerable<Guid> teamIds, CommonRelationshipType relationshipType, CommonResourceType resourceType)
        {
            if (teamIds == null) throw new ArgumentNullException(nameof(teamIds));
            var teams = new HashSet<Guid>(teamIds);
            string type = resourceType.AsString();
            var resources = new TeamResourceCollection();
            foreach (var relationship in _relationships.Where(r => teams.Contains(r.TeamId) && r.Type == relationshipType &&
                string.Equals(r.Resource.ResourceType, type, StringComparison.OrdinalIgnoreCase)))
            {
                if (!resources.Any(r => IsSameResource(r, relationship.Resource)))
                {
                    resources.Add(relationship.Resource);
                }
            }
            return resources;
        }

        /// <summary>
        /// Gives the team the relationship to the resource; replacing, the resource's relationships of that type to other
        /// teams are removed first.
        /// </summary>
        public void SetTeamAccessToResource(Guid teamId, CommonRelationshipType relationshipType, TeamResource resource, bool replaceExistingRelationship)
        {
            if (resource == null) throw new ArgumentNullException(nameof(resource));
            _relationships.RemoveAll(r => r.Type == relationshipType && IsSameResource(r.Resource, resource) &&
                (replaceExistingRelationship || r.TeamId == teamId));
            _relationships.Add(new Relationship { TeamId = teamId, Type = relationshipType, Resource = resource });
        }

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

        private static bool IsSameResource(TeamResource first, TeamResource second) =>
            string.Equals(first.ResourceType, second.ResourceType, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(first.Id, second.Id, StringComparison.OrdinalIgnoreCase);

        private sealed class Relationship
        {
            public Guid TeamId { get; set; }

            public CommonRelationshipType Type { get; set; }

            public TeamResource Resource { get; set; }
        }
    }
}
