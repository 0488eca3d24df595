namespace Framework.Interfaces.Alarms
{
    /// <summary>
    /// Has no DataContract attribute, so its public read/write properties are serialized
    /// implicitly.
    /// </summary>
    public class AlarmServiceStatus
    {
        /// <summary>
        /// Gets or sets the value indicating that the service is available.
        /// </summary>
        public bool IsAvailable { get; set; }

		/// <summary>
		/// Gets or sets the status text string detailing the status information.
		/// </summary>
        public string StatusText { get; set; }
    }
}
