// Stand-in for the maker's IonDataApi library: which alarm definitions a query covers (AlarmDefinitionFactory). Each
// condition given narrows the answer; an empty or missing list is no condition. Sent to the provider engine, so it is a
// data contract.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IonDataApi.Core.Alarms.Data;

namespace IonDataApi.Core.Alarms.Data.Filters
{
    [DataContract]
    public partial class AlarmDefinitionFilter
    {
        /// <summary>Ids of the definitions.</summary>
        [DataMember]
        public List<int> Ids { get; set; } = new List<int>();

        /// <summary>System names of the definitions' sources (without case).</summary>
        [DataMember]
        public List<string> SourceSystemNames { get; set; } = new List<string>();

        /// <summary>Only definitions added or changed after this time (UTC).</summary>
        [DataMember]
        public DateTime? ChangedAfterUtc { get; set; }

        internal bool Matches(AlarmDefinition definition)
        {
            return (Ids == null || Ids.Count == 0 || Ids.Contains(definition.Id))
                && (SourceSystemNames == null || SourceSystemNames.Count == 0
                    || SourceSystemNames.Any(name => string.Equals(name, definition.SourceSystemName, StringComparison.OrdinalIgnoreCase)))
                && MatchesViewerConditions(definition);
        }
    }
}
