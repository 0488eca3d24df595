namespace SoftwareAlarms.Core.Model
{
	using SE.IONServices.DataProcessor;
	using System.Collections.Generic;

	/// <summary>
	/// Type container for the alarm rule framework.  It contains attributes to describe the rule template and the configuration defaults
	/// for a DataProcessing rule.  
	/// </summary>
	public class AlarmRuleTemplate
	{
		/// <summary>
		/// The unique identifier for the rule template.
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// The user facing name of the rule.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The user facing description of the rule.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// The unique identifier for the rule group that this rule belongs under.
		/// </summary>
		public string GroupKey { get; set; }

		/// <summary>
		/// The user facing name of the rule group that this rule belongs under.
		/// </summary>
		public string GroupDisplayName { get; set; }

		/// <summary>
		/// Flag - true if the rule should be shown to all users.  False if it's limited to ENVMON users.
		/// </summary>
		public bool IsCommonTemplate { get; set; }

		public bool IsGenericTemplate { get; set; }

		/// <summary>
		/// Disable OverUnder modes
		/// </summary>
		public bool Disable_OverUnderModes { get; set; }
		
		/// <summary>
		/// The default update rate in seconds for rules configured by the alarm rule framework.
		/// </summary>
		public int UpdateInterval { get; set; }

		public string AlarmDefinitionClassificationType { get; set; }

		/// <summary>
		/// The processing start mode of the data processing engine.
		/// </summary>
		public DataInputMode UpdateDataInputMode { get; set; }

		/// <summary>
		/// A list of the allowed measurements for the rule.
		/// </summary>
		public IList<string> MeasurementNames { get; private set; }
		/// <summary>
		/// The private setter keeps the list created by the constructor, so callers add to it
		/// rather than replace it.
		/// </summary>
		public IList<string> OutputMeasurementNames { get; private set; }

		public AlarmRuleSetPoint SetPoint { get; set; }

		/// <summary>
		/// The rollup interval, if the instance is automatically set to update at fixed intervals.
		/// </summary>
		public DataInputRollupInterval UpdateDataRollupInterval { get; set; }

		/// <summary>
		/// Guarantees non-null name lists and SetPoint. The rollup interval starts as the default
		/// value of its type.
		/// </summary>
		public AlarmRuleTemplate()
		{
			this.MeasurementNames = new List<string>();
			this.OutputMeasurementNames = new List<string>();
			this.SetPoint = new AlarmRuleSetPoint();
			this.UpdateDataRollupInterval = default(DataInputRollupInterval);
		}
	}
}
