using System.ServiceModel;
using Framework.Interfaces.Faults;

namespace Framework.Interfaces.Hierarchy
{
    /// <summary>
    /// WCF service contract for interacting with the hierarchy service
    /// </summary>
    [ServiceContract(Namespace = NamespaceInfo.NamespaceV1, Name = "HierarchyTemplateStore")]
    public interface IHierarchyTemplateStore
    {
        /// <summary>
        /// Gets the names of the available hierarchy templates.
        /// </summary>
        /// <returns>The names of the available hierarchy templates.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        string[] GetAvailableTemplates();

        /// <summary>
        /// Retrieve's a hierarchy's template.
        /// </summary>
        /// <returns>The template file for desired hierarchy.</returns>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        HierarchyTemplate ReadTemplate(string name);

        /// <summary>
        /// Saves a new hierarchy configuration.
        /// </summary>
        /// <param name="name">Name of the new hierarchy</param>
        /// <param name="hierarchyTemplate">The configuration of the new hierarchy.</param>
        [OperationContract]
        [FaultContract(typeof(SystemFault))]
        [FaultContract(typeof(BusinessFault))]
        void WriteTemplate(string name, HierarchyTemplate hierarchyTemplate);
    }
}
