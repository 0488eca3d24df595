// Stand-in for the maker's IonDataApi library: acknowledges alarm states in the in-memory store (DataStore.AlarmStates).
using System;
using System.Collections.Generic;
using IonDataApi.Core.Alarms.Data;

namespace IonDataApi.Core.Alarms
{
    public class AcknowledgementFactory
    {
        public static AcknowledgementFactory Instance { get; } = new AcknowledgementFactory();

        /// <summary>
        /// Marks the states with the ids acknowledged by the user, with the comment, now. A state already acknowledged keeps
        /// its first acknowledgement; ids the store does not hold are passed over.
        /// </summary>
        public void AcknowledgeAlarmsByStateId(List<int> stateIds, string userName, string comment)
        {
            if (stateIds == null)
            {
                throw new ArgumentNullException(nameof(stateIds));
            }

            var wanted = new HashSet<int>(stateIds);
            DateTime now = DateTime.UtcNow;
            lock (DataStore.SyncRoot)
            {
                foreach (AlarmState state in DataStore.AlarmStates)
                {
                    if (!wanted.Contains(state.Id) || state.IsAcknowledged)
                    {
                        continue;
                    }
                    state.IsAcknowledged = true;
                    state.AcknowledgedBy = userName;
                    state.AcknowledgeComment = comment;
                    state.AcknowledgedTimeUtc = now;
                }
            }
        }
    }
}
