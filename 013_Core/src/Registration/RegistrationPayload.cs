namespace DraveDex.Cloud.Core.Registration
{
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// Provides the agent registration payload.
	/// </summary>
	public class RegistrationPayload
	{
		/// <summary>
		/// Gets or sets the site identifier.
		/// </summary>
		/// <value>
		/// The site identifier.
		/// </value>
		public string SiteId { get; set; }

		/// <summary>
		/// Gets or sets the type of the device.
		/// </summary>
		/// <value>
		/// The type of the device.
		/// </value>
		public string DeviceType { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="RegistrationPayload"/> class.
		/// </summary>
		public RegistrationPayload()
		{
			// Starts empty so serialization and callers see an empty dictionary rather than null.
			// The public setter can still assign null.
			this.Payload = new Dictionary<string, string>();
		}

		/// <summary>
		/// Gets or sets the collection of values representing the site information.
		/// </summary>
		/// <value>
		/// A (possibly empty) dictionary of name-value pairs.
		/// </value>
		[SuppressMessage(
			"Microsoft.Usage",
			"CA2227:CollectionPropertiesShouldBeReadOnly")]
		public IDictionary<string, string> Payload { get; set; }

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			// Never returns null, so log formatting of a payload without a SiteId prints an empty
			// string.
			return this.SiteId ?? string.Empty;
		}
	}
}
