/*
 * Checks a unit conversion library built over a small in-memory store of units and one-way links.
 * Single values, boxed values, the points of one topic in a device-keyed data object, and a time
 * series are all converted along the shortest path, and units with no path are reported as such.
 * Library() builds a fresh library for each test from the same temperature links. The last test
 * builds its own store, with a link that has only a multiplier.
 */
namespace Framework.Tests
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System.Linq;
    using Framework.Common.UnitConversion;
    using Framework.Interfaces.CommonDataStructures;
    using Framework.Interfaces.UnitConversion;
    using Xunit;

    public class UnitConversionTests
    {
        /// <summary>
        /// Unit ids. Metre has no link to or from any other unit, so it stands for a unit with no
        /// path.
        /// </summary>
        private const int Celsius = 1, Fahrenheit = 2, Kelvin = 3, Rankine = 4, Metre = 5;

        private static readonly Timestamp T0 = new Timestamp("2021-03-01T00:00:00Z");

        /// <summary>
        /// Builds a linear link. The expected numbers fit output = input × multiplier + offset,
        /// e.g. 100 × 1.8 + 32 = 212.
        /// </summary>
        private static UnitConversionEntry Linear(int from, int to, double multiplier, double offset) =>
            new UnitConversionEntry { InputUnitId = from, OutputUnitId = to, Multiplier = multiplier, Offset = offset };

        // One-way temperature links; the direct Celsius -> Rankine link is a custom algorithm (cost 100),
        // so the two-step linear paths (cost 2) are the shortest.
        private static UnitConversionLibrary Library() => new UnitConversionLibrary(new UnitConversionReadOnlyDataStore(
            new HashSet<Unit>(new[] { Celsius, Fahrenheit, Kelvin, Rankine, Metre }.Select(id => new Unit { UnitId = id, BaseUnitId = id })),
            new HashSet<UnitConversionEntry>
            {
                new UnitConversionEntry { InputUnitId = Celsius, OutputUnitId = Rankine, IsCustomConversionAlgorithm = true },
                Linear(Celsius, Fahrenheit, 1.8, 32),
                Linear(Fahrenheit, Rankine, 1, 459.67),
                Linear(Celsius, Kelvin, 1, 273.15),
                Linear(Kelvin, Rankine, 1.8, 0),
            }));

        [Fact]
        public void Convert_ComposesTheConversionsOfTheShortestPath_ForAValueAndASeries()
        {
            var library = Library();

            // Both two-step paths give the same result: 100 × 1.8 + 32 = 212, then + 459.67 =
            // 671.67; or 100 + 273.15 = 373.15, then × 1.8 = 671.67.
            Assert.Equal(671.67, library.Convert(100.0, Celsius, Rankine), 9);
            // The object overload returns an object, hence the cast back to double.
            Assert.Equal(212.0, (double)library.Convert((object)100.0, Celsius, Fahrenheit), 9);

            var data = new TransportDataObject();
            data.AddRow(1, "UTC", 10, T0, 0.0, DataQuality.Good);
            // A second point of topic 10 on device 1, at a later time, so a topic with more than
            // one point is converted point by point.
            data.AddRow(1, null, 10, new Timestamp(T0.UtcTicks + 9000000000), -40.0, DataQuality.Good);
            data.AddRow(1, null, 20, T0, 5.0, DataQuality.Good);
            // Converts in place: 0 → 273.15 and −40 → 233.15.
            library.Convert(data, new[] { new TopicConversion { TopicId = 10, FromUnitId = Celsius, ToUnitId = Kelvin } });

            // Rounding to 9 places keeps floating-point noise from failing the exact sequence
            // comparison.
            Assert.Equal(new[] { 273.15, 233.15 }, data.Devices[1][10].Select(p => Math.Round(p.Value, 9)));
            Assert.Equal(5.0, data.Devices[1][20][0].Value); // topic without a conversion is left as it is

            var series = new Collection<TimeValuePair> { new TimeValuePair(T0, 100.0) };
            library.Convert(series, Celsius, Fahrenheit);
            Assert.Equal(212.0, series[0].Value, 9);
        }

        [Fact]
        public void UnitsWithoutAPath_CannotBeConverted_AndLeaveASeriesUnchanged()
        {
            var library = Library();

            Assert.True(library.CanConvert(Celsius, Rankine));
            Assert.False(library.CanConvert(Rankine, Celsius)); // links are one-way
            // Metre is linked to nothing, so no conversion is computed and null comes back.
            Assert.Null(library.ComputeConversion(Celsius, Metre));

            var data = new TransportDataObject();
            data.AddRow(1, "UTC", 10, T0, 20.0, DataQuality.Good);
            library.Convert(data, new[] { new TopicConversion { TopicId = 10, FromUnitId = Celsius, ToUnitId = Metre } });
            // With no path the point keeps its value; the call does not throw.
            Assert.Equal(20.0, data.Devices[1][10][0].Value);

            // Only units reachable along outgoing links count; sorting by id makes the comparison
            // independent of the set's order.
            Assert.Equal(new[] { Fahrenheit, Kelvin, Rankine }, library.GetUnitsCompatibleWithUnit(Celsius).Select(u => u.UnitId).OrderBy(id => id));
            Assert.Empty(library.GetUnitsCompatibleWithUnit(Metre));
        }

        [Fact]
        public void Convert_TakesAConversionWithoutAnOffset_AsAMultiplier_AlsoAsAStepOfAPath()
        {
            // The Kelvin → Rankine link sets only Multiplier, leaving Offset at its default.
            var library = new UnitConversionLibrary(new UnitConversionReadOnlyDataStore(
                new HashSet<Unit>(new[] { Celsius, Kelvin, Rankine }.Select(id => new Unit { UnitId = id, BaseUnitId = id })),
                new HashSet<UnitConversionEntry> { Linear(Celsius, Kelvin, 1, 273.15), new UnitConversionEntry { InputUnitId = Kelvin, OutputUnitId = Rankine, Multiplier = 1.8 } }));

            // 100 × 1.8 = 180.
            Assert.Equal(180.0, library.Convert(100.0, Kelvin, Rankine), 9);
            // (100 + 273.15) × 1.8 = 671.67, with the multiplier-only link as the second step of
            // the path.
            Assert.Equal(671.67, library.Convert(100.0, Celsius, Rankine), 9);
        }
    }
}
