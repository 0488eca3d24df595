/*
 * Serializable unit record holding an id, the id of its base unit, a name and a description. Its
 * members are virtual, so subclasses can override them. Equals and GetHashCode are not overridden,
 * so sets of Unit compare by reference, not by UnitId.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;


namespace Framework.Interfaces.UnitConversion
{

    [Serializable]
    [DataContract(Namespace = "http://services.example/power/services/2012/01/UnitConversion")]
    public class Unit
    {
        /// <summary>
        /// Never assigned here, so it keeps the int default of 0. As a static field, it is not part
        /// of the data contract.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "UNIT", Justification = "Existing code. Too risky to change to satisfy SCA.")]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "INVALID", Justification = "Existing code. Too risky to change to satisfy SCA.")]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "ID", Justification = "Existing code. Too risky to change to satisfy SCA.")]
        public static readonly int INVALID_UNIT_ID;

        [DataMember(Name = "UnitId", Order = 0)]
        public virtual int UnitId { get; set; }

        [DataMember(Name = "BaseUnitId", Order = 0)]
        public virtual int BaseUnitId { get; set; }

        [DataMember(Name = "Name", Order = 0)]
        public virtual string Name { get; set; }

        [DataMember(Name = "Description", Order = 0)]
        public virtual string Description { get; set; }
    }
}
