using System;
using System.Runtime.Serialization;

namespace Framework.Interfaces.DataSourceBus
{
	/// <summary>
	/// A type of measurement, including normalized measurement unit symbol, that is
	/// used for technical analysis and back-testing against known sample.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "http://timeseries-vendor.example/power/services/2012/01/DataSourceBus", Name = "DsbTopic")]
	public class DsbTopic
	{
		/// <summary>
		/// Gets or sets the measurement type identifier. This will map to the IDsbTopicsRepository
		/// for interrogation and display, and the sample TopicId can be used to interact
		/// with methods elsewhere in the system.
		/// </summary>
		[DataMember(Name = "TopicId")]
		public long TopicId { get; set; }

		/// <summary>
		/// Gets or sets a human-readable string that results from the concatenation of the signal,
		/// unitsDesc, symbol, and value, if available.
		/// </summary>
		[DataMember(Name = "Signature")]
		public string Signature { get; private set; }

		/// <summary>
		/// Gets or sets the display name. This is created by the IDsbTopicsRepository from formatting rules and the topic name.
		/// </summary>
		[DataMember(Name = "DisplayName")]
		public string DisplayName { get; set; }

		/// <summary>
		/// Gets or sets the zero-based enumerated number of the unit.
		/// </summary>
		[DataMember(Name = "UnitId")]
		public int UnitId { get; set; }

		/// <summary>
		/// Gets or sets the normalized description of the unit (such as "Ampere", "Degree halceius", "Miles Per Hour", etc).
		/// </summary>
		[DataMember(Name = "UnitName")]
		public string UnitName { get; set; }

		/// <summary>
		/// Gets or sets the normalized symbol of the unit such as "A", "°C", "MPH", etc.
		/// </summary>
		[DataMember(Name = "UnitSymbol")]
		public string UnitSymbol { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DsbTopic"/> class.
		/// </summary>
		public DsbTopic()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DsbTopic"/> class.
		/// </summary>
		/// <param name="topicId">The identifier.</param>
		/// <param name="signature">Human-readable string that results from the concatenation of the signal, unitsDesc, symbol, and value, if available.</param>
		/// <param name="displayName">The display name. This is created by the  IDsbTopicsRepository from formatting rules and the topic name.</param>
		/// <param name="unitId">Zero-based enumerated number of the unit.</param>
		/// <param name="unitName">The description of the unit (such as "Ampere", "Degree halceius", "Miles Per Hour", etc).</param>
		/// <param name="unitSymbol">The normalized symbol of the unit such as "A", "°C", "MPH", etc.</param>
		public DsbTopic(
			long topicId,
			string signature,
			string displayName,
			int unitId,
			string unitName,
			string unitSymbol)
		{
			// These DataMember attributes set Name without Order, so the serializer writes the
			// members alphabetically by Name.
			TopicId = topicId;
			// Signature has a private setter, so this constructor and deserialization are its only
			// writers. An instance from the parameterless constructor keeps a null Signature.
			Signature = signature;
			// Stored as given. The formatting rules that build it are applied before this
			// constructor is called, not here.
			DisplayName = displayName;
			UnitId = unitId;
			UnitName = unitName;
			UnitSymbol = unitSymbol;
		}
	}
}
