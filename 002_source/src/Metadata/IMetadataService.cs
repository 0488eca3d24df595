using System.Collections.Generic;
using System.ServiceModel;
using Framework.Interfaces.Faults;

namespace Framework.Interfaces.Metadata
{
    /// <summary>
    /// Contract interface for metadata service
    /// </summary>
    [ServiceContract(Namespace = NamespaceInfo.NamespaceV1, Name = "MetadataService")]
    //Ensure we have the target and filter types 
    [ServiceKnownType(typeof(MetadataItemTarget))]
    [ServiceKnownType(typeof(IEnumerable<MetadataItemTarget>))]
    [ServiceKnownType(typeof(MetadataFilterItem))]
    [ServiceKnownType(typeof(IEnumerable<MetadataFilterItem>))]
    [ServiceKnownType(typeof(Targets.MetadataTarget))]
    [ServiceKnownType(typeof(IEnumerable<Targets.MetadataTarget>))]
    public interface IMetadataService
    {
        /// <summary>
        /// Retrieves list of metadata targets of targetType
        /// </summary>
        /// <param name="targetType">Target type of metadata targets to retrieve</param>
        /// <param name="metadataFilterItems">Set of metadata filters to restrict the results</param>
        /// <returns>Array of metadata targets</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        Targets.MetadataTarget[] GetMetadataTargets(string targetType, MetadataFilterItem[] metadataFilterItems);

        /// <summary>
        /// Retrieves list of metadata topic targets
        /// </summary>
        /// <param name="metadataFilterItems">Set of metadata filters to restrict the results</param>
        /// <returns>Array of MetadataTopicTarget</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        Targets.MetadataTopicTarget[] GetMetadataTopicTargets(MetadataFilterItem[] metadataFilterItems);

        /// <summary>
        /// Retrieves list of metadata topic targets based on a given collection of topic ids
        /// </summary>
        /// <param name="topicIds">Set of topic ids which represent a specific collection</param>
        /// <param name="metadataFilterItems">Set of metadata filters to restrict the results</param>
        /// <returns>Array of MetadataTopicTarget</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        Targets.MetadataTopicTarget[] GetMetadataTopicTargetsFromCollection(MetadataFilterItem[] metadataFilterItems, long[] topicIds);

        /// <summary>
        /// Retrieves list of metadata items for the target types in MetadataTargets
        /// </summary>
        /// <param name="metadataTargets">Set of metadata targets to retrieve</param>
        /// <returns>Array of MetadataItemTarget</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        MetadataItemTarget[] GetMetadata(Targets.MetadataTarget[] metadataTargets);

        /// <summary>
        /// Retrieves list of metadata items for the target type id, targetids and filter pairs
        /// </summary>
        /// <param name="targetTypeId">The target type id for the items</param>
        /// <param name="targetIds">The target ids we need the metadata for</param>
        /// <param name="filterPairs">A collection of dimension pairs that will restrict the query</param>
        /// <returns>Array of MetadataItemTarget</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        MetadataItemTarget[] GetMetadataItems(int targetTypeId, IEnumerable<long> targetIds, Dictionary<string, string> filterPairs);

        /// <summary>
        /// Get the metadata item value for the specific metadata equation
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        MetadataItemValue GetMetadataForTargetAndName(Targets.MetadataTarget metadataTarget, string metadataName);

        /// <summary>
        /// Add metadata item for target specified in MetadataTarget
        /// </summary>
        /// <param name="metadataItem">MetadataItemTarget to add</param>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void AddMetadataItem(MetadataItemTarget metadataItem);

        /// <summary>
        /// Add metadata items for target specified in MetadataTarget items 
        /// </summary>
        /// <param name="metadataItems">MetadataItemTarget items to add</param>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void AddMetadataItems(MetadataItemTarget[] metadataItems);

        /// <summary>
        /// Returns the list of allowable values for a particular metadata name
        /// </summary>
        /// <param name="metadataName">Metadata type</param>
        /// <returns>List of allowable values</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        MetadataItemValue[] GetAllowableValues(string metadataName);

        /// <summary>
        /// Get all of the topic information associated with the provided filters
        /// </summary>
        /// <param name="filterPairs">The filters that need to be evaluated.</param>
        /// <returns>An array of MetadataItemTopicInformation</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
            MetadataItemTopicInformation[] GetFilteredMetadataItemTopicInformation(Dictionary<string, string> filterPairs);

        /// <summary>
        /// Get all of the topic information associated with the targetIds
        /// </summary>
        /// <param name="targetIds">The targetIds that need to be evaluated.</param>
        /// <returns>An array of MetadataItemTopicInformation</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        MetadataItemTopicInformation[] GetTopicInformation(IEnumerable<long> targetIds);

        /// <summary>
        /// Get all of the topic information associated with the provided target ids that use the provided filter(s)
        /// </summary>
        /// <param name="targetIds">The target Ids that need to be evaluated.</param>
        /// <param name="filterPairs">The filters that need to be evaluated.</param>
        /// <returns>An array of MetadataItemTopicInformation</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        MetadataItemTopicInformation[] GetMetadataItemTopicInformation(IEnumerable<long> targetIds, Dictionary<string, string> filterPairs);

        /// <summary>
        /// Get all of the Device information for the provided targetIds
        /// </summary>
        /// <param name="targetIds">The target Ids that need to be evaluated.</param>
        /// <returns>An array of MetadataItemDeviceInformation</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        MetadataItemDeviceInformation[] GetDeviceInformation(IEnumerable<long> targetIds);

        /// <summary>
        /// Get all of the Device information for the provided targetIds
        /// </summary>
        /// <param name="targetIds">The target Ids that need to be evaluated.</param>
        /// <returns>An array of MetadataItemDeviceInformation</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        MetadataItemDeviceInformation[] GetDeviceNameInformation(IEnumerable<long> targetIds);
    }
}
