// Stand-in for the maker's ValreNex.IONServices library: one measurement (e.g. "Voltage A-N") of one source;
// two are equal when source (full name, without case) and measurement (without case) are.
using System;

namespace ValreNex.IONServices
{
    public sealed class SourceMeasurement : IEquatable<SourceMeasurement>
    {
        public SourceMeasurement(ValreNex.Classification.SourceName source, string measurement)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (string.IsNullOrEmpty(measurement))
            {
                throw new ArgumentException("A measurement name is required.", nameof(measurement));
            }

            Source = source;
            Measurement = measurement;
        }

        public ValreNex.Classification.SourceName Source { get; }

        public string Measurement { get; }

        /// <summary>The source's own name (without its namespace), e.g. "Site.Meter".</summary>
        public string SourceName()
        {
            return Source.Name;
        }

        public bool Equals(SourceMeasurement other)
        {
            return other != null && Source.Equals(other.Source)
                && string.Equals(Measurement, other.Measurement, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SourceMeasurement);
        }

        public override int GetHashCode()
        {
            return (Source.GetHashCode() * 397) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(Measurement);
        }

        /// <summary>"namespace/source.measurement".</summary>
        public override string ToString()
        {
            return Source.FullName + "." + Measurement;
        }
    }
}
