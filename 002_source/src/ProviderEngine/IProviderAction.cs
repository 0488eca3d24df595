/*
 * Declares the ProviderAction WCF contract for work tracked by a ticket Guid. Through it the work
 * reports its percentage of progress, reports completion with an information string and an
 * immediate result, or reports failure with a reason, and asks whether the ticket was canceled.
 * Every operation lists SystemFault and BusinessFault as typed faults.
 */
namespace Framework.Interfaces.ProviderEngine
{
    using System;
    using System.ServiceModel;

    using Framework.Interfaces.Faults;

    [ServiceContract(Namespace = NamespaceInfo.NamespaceV1, Name = "ProviderAction")]
    public interface IProviderAction
    {
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void UpdateTicketStatus(Guid ticketId, int percentCompete);

        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void ReportCompletion(Guid ticketId, string information, string immediateResult);

        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void ReportFailure(Guid ticketId, string reason);

        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        bool TicketCanceled(Guid ticketId);
    }
}
