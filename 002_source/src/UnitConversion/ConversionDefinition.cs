/*
 * Carries a scale and offset, or a custom conversion algorithm with its parameters.
 */
using System.Collections.Generic;

namespace Framework.Interfaces.UnitConversion
{
    public class ConversionDefinition
    {
        public bool IsCustomConversion { get; set; }

        public string ConversionAlgorithm { get; set; }

        public double Scale { get; set; }

        public double Offset { get; set; }

        /// <summary>
        /// Read-only reference to a list created for each instance. Callers can add to it but
        /// cannot replace it.
        /// </summary>
        public ICollection<string> Parameters => _parameters;
        private readonly ICollection<string> _parameters = new List<string>();
    }
}
