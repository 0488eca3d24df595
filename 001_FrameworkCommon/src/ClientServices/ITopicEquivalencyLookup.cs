namespace Framework.Common.ClientServices
{
    /// <summary>
    /// Defines the methods necessary to query a topic equivalency lookup.
    /// </summary>
    public interface ITopicEquivalencyLookup
    {
        /// <summary>
        /// Returns the topics equivalent to the given topic.
        /// </summary>
        /// <param name="masterTopicId">The given master topic ID</param>
        /// <returns>An array of topics equivalent to the given topic</returns>
        /// <remarks>
        /// The current equivalencies are:
        /// 1. Revenue kW -> Proposal KW.
        /// </remarks>
        long[] GetEquivalentTopics(long masterTopicId);

        /// <summary>
        /// Returns the topics available for the given device from the given master topic Id
        /// </summary>
        /// <param name="deviceId">The device Id to get available topics for</param>
        /// <param name="masterTopicId">The topic equivalent family to get available topics for</param>
        /// <returns>An array of topics available for the given device from the given topic Id</returns>
        /// <remarks>
        /// This function will always return the given master topic in the list, if more than one topic
        /// is in the list it will be in the same equivalency as the given master topic.
        /// </remarks>
        long[] GetAvailableTopics(long deviceId, long masterTopicId);

        /// <summary>
        /// Returns the highest priority available topic in the lookup for the given device.
        /// </summary>
        /// <param name="deviceId">The device Id to get available topics for</param>
        /// <param name="masterTopicId">The topic equivalent family to get available topics for</param>
        /// <returns>The highest priority available topic in the lookup for the given device</returns>
        long? GetHighestPriorityAvailableTopic(long deviceId, long masterTopicId);
    }
}
