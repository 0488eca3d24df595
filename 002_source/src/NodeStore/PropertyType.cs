/*
 * Lists the three kinds of node property used in the node store's data contract.
 */
using System.Runtime.Serialization;

namespace Framework.Interfaces.NodeStore
{
    /// <summary>
    /// Available property types
    /// </summary>
    [DataContract(Name="PropertyType", Namespace=NamespaceInfo.NamespaceV1)]
    public enum PropertyType
    {
        /// <summary>
        /// Literal is pinned to 0, so Reference and Incoming take 1 and 2.
        /// </summary>
        [EnumMember]
        Literal = 0, 

        [EnumMember]
        Reference, 

        [EnumMember]
        Incoming
    }
}
