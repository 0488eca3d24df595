using System;
using System.ServiceModel;
using Framework.Interfaces.Faults;

namespace Framework.Interfaces.Help
{
    /// <summary>
    /// WCF service contract for interacting with the help service
    /// </summary>
    [ServiceContract(Namespace = NamespaceInfo.NamespaceV1, Name = NamespaceInfo.LocalName)]
    public interface IHelp
    {
        /// <summary>
        /// Retrieve the requested help item for this application
        /// </summary>
        /// <param name="id">The identifier of the help item requested</param>
        /// <returns>The value of the help item</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        IHelpValue GetHelpItem(Guid id);

        /// <summary>
        /// Retrieve the requested help items for a specific topic in this application
        /// </summary>
        /// <param name="topic">The topic that help items are needed for</param>
        /// <returns>An array of the value of the help items</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        IHelpValue[] GetHelpForTopic(String topic);

        /// <summary>
        /// Retrieve the help item at the root of the help's hierarchy for this application
        /// </summary>
        /// <returns>The value of the root node of the tree of help items</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        IHelpValue GetHelpAtRoot();

        /// <summary>
        /// Retrieve the CSS to be applied with all help items
        /// </summary>
        /// <returns>The CSS help item value</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        IHelpValue GetCss();
    }
}
