/*
 * Flags that say whether to drop the first data point, the last one, or both from a set.
 */
using System;
using System.Runtime.Serialization;

namespace Framework.Interfaces.ProviderEngine
{
    /// <summary>
    /// Represents how to exclude datapoints from a DataPointSet.
    /// </summary>
    [Flags]
    [DataContract(Namespace = "http://platform.example/power/services/2012/01/ProviderEngine", Name = "DataPointExclusion")]
    public enum DataPointExclusion
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Beginning = 0x01,
        [EnumMember]
        End = 0x02,
        /// <summary>
        /// Both is the bitwise OR of the two bits, 0x01 | 0x02 = 3, so a value of Both also passes
        /// a bit test for Beginning or End alone.
        /// </summary>
        [EnumMember]
        Both = Beginning|End
    }
}
