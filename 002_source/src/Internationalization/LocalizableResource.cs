namespace Framework.Interfaces.Internationalization
{
	/// <summary>
	///   Identifies a localized resource key and its resource set for use with properties in the
	///   <see creaf="Json.Schema.JsonSchema"/> class.
	/// </summary>
	public class LocalizableResource
	{
		/// <summary>
		///   Gets or sets the key for a localized resource.
		/// </summary>
		/// <value>A localized resource key.</value>
		public string Key { get; set; }

		/// <summary>
		///   Gets or sets the localized resource set that contains the key.
		/// </summary>
		/// <value>The name of the localized resource set.</value>
		public string ResourceSet { get; set; }

		public override string ToString()
		{
			// Gives "Key@ResourceSet", e.g. "Title@Common". A null part renders as empty text.
			return string.Format("{0}@{1}", Key, ResourceSet);
		}
	}
}
