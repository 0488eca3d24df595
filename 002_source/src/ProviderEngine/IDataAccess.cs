/*
 * Declares a WCF service contract named DataAccess for reading topic data over a time range,
 * storing and fetching ticket results by ticket id or by checksum, writing data with an expiration
 * time, and deleting expired or all cached data. Each operation lists SystemFault and
 * BusinessFault as typed faults, so a client can catch either as a FaultException of that type
 * instead of a general fault.
 */
namespace Framework.Interfaces.ProviderEngine
{
    using System;
    using System.ServiceModel;

    using Framework.Interfaces.CommonDataStructures;
    using Framework.Interfaces.Faults;

    /// <summary>
    /// WCF builds each operation's default SOAP action from this Namespace and Name, so changing
    /// either value changes the messages that existing clients send.
    /// </summary>
    [ServiceContract(Namespace = NamespaceInfo.NamespaceV1, Name = "DataAccess")]
    public interface IDataAccess
    {
        /// <summary>
        /// The range bounds are DateTimeOffset values, so each carries its own UTC offset, and two
        /// bounds given in different offsets still describe exact instants.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        TransportDataObject ReadData(
                long sourceId,
                long commonDataModelTopic,
                Guid topicDependency,
                DateTimeOffset rangeBegin,
                DateTimeOffset rangeEnd,
                DataPointExclusion rangeExclusion,
                DataQuality dataQuality);

        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        string ReadTicketResult(Guid ticketId);

        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        string ReadCachedResult(string checksum);

        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        bool ContainsTicketResult(Guid ticketId);

        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        Guid ClaimCachedResult(string checksum);

        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void WriteData(
                Guid ticketId,
                Guid providerId,
                Guid topicDependency,
                DataType dataType,
                DateTimeOffset expirationUtc,
                TransportDataObject dataToInsert);

        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void WriteTicketResult(Guid ticketId, string checksum, DateTimeOffset expirationUtc, string result);

        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void DeleteExpiredData();

        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void DeleteAllCacheData();
    }
}
