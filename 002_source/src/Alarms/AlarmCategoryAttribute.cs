using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Framework.Interfaces.Alarms
{
	/// <summary>
	/// Not a .NET attribute: a serializable id, name and type record. The suppression keeps the
	/// "Attribute" suffix despite the naming rule.
	/// </summary>
	[DataContract]
	[SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix",
		Justification = "This is in fact an attribute of a different kind.")]
    public class AlarmCategoryAttribute
    {
		/// <summary>
		/// Gets or sets the 'attribute id' of the <see cref="AlarmCategoryAttribute"/>.
		/// </summary>
		[DataMember]
        public int AttributeId { get; set; }
		
		/// <summary>
		/// Gets or sets the name of the <see cref="AlarmCategoryAttribute"/>.
		/// </summary>
		[DataMember]
		public string Name { get; set; }
		
		/// <summary>
		/// Gets or sets the type of the <see cref="AlarmCategoryAttribute"/>.
		/// </summary>
		[DataMember]
		public string AttributeType { get; set; }
    }
}
