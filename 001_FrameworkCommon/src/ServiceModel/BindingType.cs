using System.Runtime.Serialization;

namespace Framework.Common.ServiceModel
{
    /// <summary>
    /// The possible binding types
    /// </summary>
    [DataContract]
    public enum BindingType
    {
        /// <summary>
        /// Unknown / Default binding
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// Basic http binding
        /// </summary>
        [EnumMember]
        BasicHttpBinding = 1,

        /// <summary>
        /// Net named pipe binding
        /// </summary>
        [EnumMember]
        NetNamedPipeBinding = 2,

        /// <summary>
        /// Web http binding
        /// </summary>
        [EnumMember]
        WebHttpBinding = 3
    }
}
