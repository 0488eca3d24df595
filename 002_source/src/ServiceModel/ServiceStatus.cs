namespace Framework.Interfaces.ServiceModel
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Status of the service.
    /// </summary>
    [DataContract(Namespace = NamespaceInfo.NamespaceV1, Name = "ServiceStatus")]
    public enum ServiceStatus
    {
        /// <summary>
        /// Unknown
        /// </summary>
        [EnumMember]
        Unknown,
        /// <summary>
        /// The service is ready
        /// </summary>
        [EnumMember]
        Ready, 
        /// <summary>
        /// The service is starting
        /// </summary>
        [EnumMember]
        Starting, 
        /// <summary>
        /// The service is running
        /// </summary>
        [EnumMember]
        Running,

        /// <summary>
        /// The service is running and performing some looped actions that take longer than maximum recommended SCM (Service Control Manager) response time
        /// In order to register as "responding" to the SCM, there are CheckPoints required to be called periodically. THis status tells the service runner
        /// to report status every now and then.
        /// </summary>
        [EnumMember]
        RunningCheck,

        /// <summary>
        /// The service is paused
        /// </summary>
        [EnumMember]
        Paused, 
        /// <summary>
        /// The service is stopped
        /// </summary>
        [EnumMember]
        Stopped,
        /// <summary>
        /// The service state fell outside the enum value
        /// </summary>
        [EnumMember]
        Faulted,
        /// <summary>
        /// An Unrecoverable Error Occured and the service will be stopped.
        /// </summary>
        [EnumMember]
        UnrecoverableFailure,
        /// <summary>
        /// Under the data contract serializer, members travel by name, so renaming one breaks peers
        /// using the old name. A member without [EnumMember] cannot be serialized. Values are
        /// implicit and follow declaration order, so new members go at the end to keep earlier
        /// numbers unchanged.
        /// </summary>
        [EnumMember]
        NotYetInitialized,
        [EnumMember]
        Error,
        [EnumMember]
        Unavailable
    }
}
