using System;
using System.Runtime.Serialization;

namespace Framework.Interfaces.DataSourceDrivers
{
    /// <summary>
    /// Represents a user as it passes thru the system.
    /// </summary>
    [DataContract(Namespace = "http://application-modules.com/power/services/2012/01/DataSourceDrivers")]
    [Serializable]
    public class DataSourceUser
    {
        #region Constructors

        /// <summary>
        /// Instantiantes a <see cref="DataSourceUser" />.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="userId">The user id.</param>
        /// <param name="userLevel">The standard user level id.</param>
        /// <param name="userGroup">The user group.</param>
        public DataSourceUser(string dataSource, string userName, string userId, int userLevel, string userGroup)
        {
            // No argument is checked, so any of the strings may be null. The private setters leave
            // the values fixed after this point, apart from deserialization, which does not run
            // this constructor.
            DataSource = dataSource;
            UserName = userName;
            UserId = userId;
            UserLevel = userLevel;
            UserGroup = userGroup;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Name of the user.
        /// </summary>
        [DataMember(Name = "UserName", Order = 0)]
        public string UserName { get; private set; }

        /// <summary>
        /// The user id
        /// </summary>
        [DataMember(Name = "UserId", Order = 0)]
        public string UserId { get; private set; }

        /// <summary>
        /// The standard user level id
        /// </summary>
        [DataMember(Name = "UserLevel", Order = 0)]
        public int UserLevel { get; private set; }

        /// <summary>
        /// The user group
        /// </summary>
        [DataMember(Name = "UserGroup", Order = 0)]
        public string UserGroup { get; private set; }

        /// <summary>
        /// Gets the data source.
        /// </summary>
        /// <value>
        /// The data source.
        /// </value>
        [DataMember(Name = "DataSource", Order = 0)]
        public string DataSource { get; private set; }

        #endregion

        #region Equality and Hashing

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">
        /// The <see cref="System.Object" /> to compare with this instance.
        /// </param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // as yields null for any other type, so a non-user object compares unequal instead of
            // throwing.
            var other = obj as DataSourceUser;
            if (other == null)
            {
                return false;
            }

            return Equals(other);
        }

        /// <summary>
        /// Determines whether the specified <see cref="DataSourceUser" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="DataSourceUser" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="DataSourceUser" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(DataSourceUser other)
        {
            if (other == null)
            {
                return false;
            }

            // String == is an ordinal, case-sensitive comparison. Two null fields count as equal;
            // a null and a non-null do not.
            return DataSource == other.DataSource
                   && UserName == other.UserName
                   && UserId == other.UserId
                   && UserLevel == other.UserLevel
                   && UserGroup == other.UserGroup;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Only DataSource and UserId feed the hash, a subset of what Equals compares.
                // Equal users therefore always hash alike, and users differing only in name, level
                // or group collide. A null field contributes 0, so with both null the hash is 0.
                return ((DataSource?.GetHashCode() ?? 0) * 397) ^ (UserId?.GetHashCode() ?? 0);
            }
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="leftHandSide">The left hand side.</param>
        /// <param name="rightHandSide">The right hand side.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(DataSourceUser leftHandSide, DataSourceUser rightHandSide)
        {
            // This also covers both sides being null, which counts as equal.
            if (ReferenceEquals(leftHandSide, rightHandSide))
            {
                return true;
            }

            // Casting to object keeps this test from calling this operator again and recursing.
            if ((object)leftHandSide == null || (object)rightHandSide == null)
            {
                return false;
            }

            return leftHandSide.Equals(rightHandSide);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="leftHandSide">The left hand side.</param>
        /// <param name="rightHandSide">The right hand side.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(DataSourceUser leftHandSide, DataSourceUser rightHandSide)
        {
            // Defined through == so null handling stays in one place.
            return !(leftHandSide == rightHandSide);
        }

        #endregion
    }
}
