namespace Framework.Interfaces.ProviderEngine
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Xml.Serialization;

    using Framework.Interfaces.Faults;

    [ServiceContract(Namespace = NamespaceInfo.NamespaceV1, Name = "Request")]
    public interface IRequest
    {
        /// <summary>
        /// Action "*" routes here every message that matches no other operation. The untyped
        /// Message accepts any body.
        /// </summary>
        [OperationContract(Action = "*")]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        ClaimCheck SubmitRequest(Message request);

        /// <summary>
        /// The ClaimCheck returned by SubmitRequest is the only handle these operations accept.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void CancelRequest(ClaimCheck claimCheck);

        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        TicketStatusReport GetRequestStatus(ClaimCheck claimCheck);

        // "*" here doesn't have the same meaning as the Action="*"
        // in operation contract, the wcf runtime cannot determine the response message action from body (target) type

        // So we should pick its name from wsdl we get "http://tempuri.org/IRequest/GetResultsResponse"
        // since the name space is incorrect, we just remove the name space that contains in Action we could use it
        [OperationContract(ReplyAction = "*")]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        Message GetResults(ClaimCheck claimCheck);
    }
}
