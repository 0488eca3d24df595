/*
 * Describes a help item as four serializable members: the item's Guid identifier, its body text,
 * its keywords and the topic it belongs to.
 */
using System;
using System.Runtime.Serialization;

namespace Framework.Interfaces.Help
{
    public interface IHelpValue
    {
        /// <summary>
        /// All four members share Order 0, so their relative serialized order is not fixed by
        /// Order.
        /// </summary>
        [DataMemberAttribute(Name = "Id", Order = 0)]
        Guid Id { get; set; }

        [DataMemberAttribute(Name = "Body", Order = 0)]
        String Body { get; set; }

        [DataMemberAttribute(Name = "Keywords", Order = 0)]
        String Keywords { get; set; }

        [DataMemberAttribute(Name = "Topic", Order = 0)]
        String Topic { get; set; }
    }
}
