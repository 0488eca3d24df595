using System;
using System.Security.Principal;

namespace Framework.Interfaces.Security
{
    /// <summary>
    /// Represents a windows group
    /// </summary>
    public class WindowsGroupDetails
    {
        /// <summary>
        /// Gets or sets the unique id of the group
        /// </summary>
        public Guid? Guid { get; set; }

        /// <summary>
        /// Gets or sets the security identifier of the group
        /// </summary>
        public SecurityIdentifier Sid { get; set; }

        /// <summary>
        /// Gets or sets the windows name of the group
        /// </summary>
        public string ADName { get; set; }

        /// <summary>
        /// Gets or sets the description of the group
        /// </summary>
        public string Description { get; set; }
    }
}
