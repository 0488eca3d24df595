/*
 * A serializable data contract describing one service endpoint in the inventory. It records the
 * owning ApplicationModule, the binding, endpoint name, host, server, pool and port, the
 * assembly-qualified name of the service contract type, and the endpoint's URI. Every value is a
 * plain settable property with no validation between fields.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;


namespace Framework.Interfaces.Inventory
{
	[DataContract(Namespace = "http://contracts.example/power/services/2012/01/Inventory", Name = "HostedService")]
	[Serializable]
	public class HostedService
	{
		#region Public Properties

		[DataMember(Name = "ApplicationModule", Order = 0)]
		public ApplicationModule ApplicationModule { get; set; }

		[DataMember(Name = "Binding", Order = 0)]
		public string Binding { get; set; }

		[DataMember(Name = "Description", Order = 0)]
		public string Description { get; set; }

		[DataMember(Name = "EndpointName", Order = 0)]
		public string EndpointName { get; set; }

		[DataMember(Name = "ServiceHostName", Order = 0)]
		public string ServiceHostName { get; set; }

		[DataMember(Name = "HostingType", Order = 0)]
		public string HostingType { get; set; }

		[DataMember(Name = "Id", Order = 0)]
		public int Id { get; set; }

		[DataMember(Name = "IsMetadataExchangeEnabled", Order = 0)]
		public bool IsMetadataExchangeEnabled { get; set; }

		/// <summary>
		/// Port is a ushort, so it can only hold values from 0 to 65535, which is the range of TCP
		/// port numbers.
		/// </summary>
		[DataMember(Name = "Port", Order = 0)]
		public ushort Port { get; set; }

		[DataMember(Name = "ServicePool", Order = 0)]
		public string ServicePool { get; set; }

		[DataMember(Name = "ServerName", Order = 0)]
		public string ServerName { get; set; }

		[DataMember(Name = "ServiceContractAssemblyQualifiedName", Order = 0)]
		public string ServiceContractAssemblyQualifiedName { get; set; }

		/// <summary>
		/// The URI is stored as plain text and is never parsed, so any string is accepted.
		/// </summary>
		[DataMember(Name = "Uri", Order = 0)]
		[SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings, Justification=Cannot use complex types in web service data contracts for interoperability")]
		public string Uri { get; set; }

		#endregion

		public override string ToString()
		{
			// string.Format renders a null EndpointName or contract name as empty text, so this
			// call does not throw when they are unset.
			return string.Format("Hosted Service: {0} [{1}]", EndpointName, ServiceContractAssemblyQualifiedName);
		}
	}
}
