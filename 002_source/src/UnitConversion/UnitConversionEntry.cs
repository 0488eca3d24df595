/*
 * Serializable row describing one conversion from an input unit to an output unit. It uses either
 * a multiplier and offset or a custom algorithm with a checksum and a parameter string. Like Unit,
 * it keeps reference equality, which matters for the HashSet in the data store.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;


namespace Framework.Interfaces.UnitConversion
{
    [Serializable]
    [DataContract(Namespace = "http://services.example/power/services/2012/01/UnitConversion")]
    public class UnitConversionEntry
    {
        [DataMember(Name = "UnitConversionId", Order = 0)]
        public virtual int UnitConversionId { get; set; }

        [DataMember(Name = "InputUnitId", Order = 0)]
        public virtual int InputUnitId { get; set; }

        [DataMember(Name = "OutputUnitId", Order = 0)]
        public virtual int OutputUnitId { get; set; }

        [DataMember(Name = "IsCustomConversionAlgorithm", Order = 0)]
        public virtual bool IsCustomConversionAlgorithm { get; set; }

        [DataMember(Name = "ConversionAlgorithm", Order = 0)]
        public virtual string ConversionAlgorithm { get; set; }

        [DataMember(Name = "ConversionAlgorithmChecksum", Order = 0)]
        public virtual string ConversionAlgorithmChecksum { get; set; }

        /// <summary>
        /// Multiplier, Offset and DataType are nullable, so an unset value stays distinct from
        /// zero.
        /// </summary>
        [DataMember(Name = "Multiplier", Order = 0)]
        public virtual double? Multiplier { get; set; }

        [DataMember(Name = "Offset", Order = 0)]
        public virtual double? Offset { get; set; }

        /// <summary>
        /// A single string here, unlike the list of parameters in ConversionDefinition.
        /// </summary>
        [DataMember(Name = "Parameters", Order = 0)]
        public virtual string Parameters { get; set; }

        [DataMember(Name = "DataType", Order = 0)]
        public virtual int? DataType { get; set; }
    }
}
