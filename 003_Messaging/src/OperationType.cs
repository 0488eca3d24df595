using System;

namespace ValreNex.Messaging
{
    /// <summary>Represents the intended purpose for a data message.</summary>
    [Flags]
    public enum OperationType
    {
        /// <summary>An operation has not been specified.</summary>
        None = 0,

        /// <summary>An insert operation has been specified.</summary>
        Insert = 1,

        /// <summary>An update operation has been specified.</summary>
        Update = 2,

        /// <summary>A delete operation has been specified.</summary>
        Delete = 4
    }
}
