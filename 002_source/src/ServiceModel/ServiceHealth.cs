/*
 * Serializable snapshot of a hosted service's health: the service itself, its app domain name,
 * remaining restart attempts, status, and start and update times.
 */
using System;
using System.Runtime.Serialization;


namespace Framework.Interfaces.ServiceModel
{
    [DataContract(Namespace = "http://services.example/power/services/2012/01/ServiceModel")]
    public class ServiceHealth
    {
        public ServiceHealth(Inventory.HostedService service)
        {
            // Guards construction only. The public setter still accepts null, and
            // DataContractSerializer does not run constructors when deserializing.
            if (service == null) throw new ArgumentNullException(nameof(service));
            Service = service;
        }

        /// <summary>
        /// Every member uses Order 0, so their serialized order is alphabetical by Name.
        /// </summary>
        [DataMember(Name = "Service", Order = 0)]
        public Inventory.HostedService Service { get; set; }


        [DataMember(Name = "AppDomainFriendlyName", Order = 0)]
        public string AppDomainFriendlyName { get; set; }

        [DataMember(Name = "RestartAttemptsRemaining", Order = 0)]
        public int RestartAttemptsRemaining { get; set; }

        [DataMember(Name = "Status", Order = 0)]
        public ServiceStatus Status { get; set; }

        [DataMember(Name = "StartTime", Order = 0)]
        public DateTime StartTime { get; set; }

        [DataMember(Name = "UpdateTime", Order = 0)]
        public DateTime UpdateTime { get; set; }
    }
}
