using System;
using System.Runtime.Serialization;

namespace Framework.Interfaces.Teams
{
    /// <summary>
    /// Represents an individual team
    /// </summary>
    [Serializable]
    [DataContract]
    public class Team
    {
        /// <summary>
        /// Gets or sets the <see cref="Guid"/> team id.
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the team.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Creates a new instance of the <see cref="Team"/> class.
        /// </summary>
        /// <param name="id">the id identifying this team.</param>
        /// <param name="name">the name of this team.</param>
        public Team(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Determines whether the specified object is a <see cref="Team"/> and if
        /// the id's of both teams are equal to each other.
        /// </summary>
        /// <param name="obj">The object to compare</param>
        /// <returns>true if the team id's are equal and the object is a team, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            // Equality depends on Id only. Two teams with the same Id and different names compare
            // equal.
            var team = obj as Team;
            return team != null && Equals(team);
        }

        /// <summary>
        /// Determines whether the attributes of the team are equal.
        /// </summary>
        /// <param name="other">The team to compare</param>
        /// <returns>true if the equal</returns>
        protected bool Equals(Team other)
        {
            // Guid equality is a value comparison, so separately built teams with the same Id
            // match.
            if (other == null) return false;
            return Id.Equals(other.Id);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The hash uses Id alone to stay consistent with Equals. Since Id is settable,
            // changing it after adding the team to a hashed collection makes it unfindable there.
            return Id.GetHashCode();
        }
    }
}
