using System.Runtime.Serialization;

namespace Framework.Interfaces.ProviderEngine
{
    /// <summary>
    /// Different types of data from ESPP
    /// </summary>
    [DataContract(Name="DataType", Namespace="http://platform.example/power/services/2012/01/ProviderEngine")]
    public enum DataType
    {
        /// <summary>
        /// No explicit values: Raw is 0 and Intermediate 1, so reordering renumbers them.
        /// </summary>
        [EnumMember]
        Raw, 
        [EnumMember]
        Intermediate        
    }
}
