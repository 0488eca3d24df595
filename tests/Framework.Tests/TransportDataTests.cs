/*
 * Checks the container that carries time-value pairs grouped by device and topic, and its
 * timestamp and pair types. A shared five-row sample feeds checks of counts, time and value
 * ranges, indexed access, table export and a DataContractSerializer round trip. Later tests cover
 * merging, the sentinels returned for empty selections, and the equality rules of timestamps and
 * pairs. Every instant is a minute offset from one fixed timestamp, so expected values read as
 * At(n).
 */
namespace Framework.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using Framework.Interfaces.CommonDataStructures;
    using Xunit;

    public class TransportDataTests
    {
        /// <summary>
        /// Written with a +01:00 offset, so its UTC instant is 00:00Z, which the last test asserts.
        /// </summary>
        private static readonly Timestamp T0 = new Timestamp("2021-03-01T01:00:00+01:00");

        private static Timestamp At(int minutes)
        {
            // Offsets are added in UTC ticks and may be negative: At(-15) is 15 minutes before T0.
            return new Timestamp(T0.UtcTicks + TimeSpan.FromMinutes(minutes).Ticks);
        }

        // Device 1: topic 10 (three pairs), topic 20 (one pair); device 2: topic 10 (one pair).
        private static TransportDataObject Sample()
        {
            var data = new TransportDataObject();
            data.AddRow(1, "UTC", 10, At(0), 4.0, DataQuality.Good);
            data.AddRow(1, null, 10, At(15), 9.5, DataQuality.Good);
            // The seventh argument is the error code, read back as 17 through the device and topic
            // indexers further down.
            data.AddRow(1, null, 10, At(30), -1.0, DataQuality.Bad, 17);
            data.AddRow(1, null, 20, At(45), 100.0, DataQuality.Good);
            // Device 2's only pair lies before T0, which makes At(-15) the minimum over all
            // devices.
            data.AddRow(2, null, 10, At(-15), 7.0, DataQuality.Unknown);
            return data;
        }

        [Fact]
        public void TransportDataObject_CarriesPairsPerDeviceAndTopic()
        {
            var data = Sample();

            // Counts pairs across every device and topic: 3 + 1 for device 1 plus 1 for device 2
            // gives 5.
            Assert.Equal(5, data.SampleCount);
            Assert.Equal("UTC", data.Devices[1].TimeZoneId); // later rows without a zone keep the first one
            Assert.Equal(At(-15), data.MinTimestamp());
            Assert.Equal(At(45), data.MaxTimestamp());
            Assert.Equal(At(0), data.MinTimestamp(1));
            Assert.Equal(At(30), data.MaxTimestamp(1, 10));
            // Both window ends count: the -1.0 pair sits exactly at At(30) and is still found.
            Assert.Equal(-1.0, data.MinValue(1, 10, At(0), At(30)));
            Assert.Equal(9.5, data.MaxValue(1, 10, At(0), At(15)));
            // A window holding no pairs yields 0, not a sentinel like the timestamp queries.
            Assert.Equal(0, data.MaxValue(1, 10, At(60), At(90)));

            // Index 2 of topic 10 is the third pair added, At(30).
            Assert.Equal(new TransportDataRow(1, "UTC", 10, At(30), -1.0, DataQuality.Bad), data.GetAtIndex(1, 10, 2));
            Assert.Equal(17, data.Devices[1][10][2].ErrorCode);
            // An index past the end returns the default row instead of throwing.
            Assert.Equal(default(TransportDataRow), data.GetAtIndex(1, 10, 3));
            // Values are sorted before comparing, so the order of the returned pairs is not
            // asserted.
            Assert.Equal(new[] { -1.0, 4.0, 9.5 }, data.GetAtIndex(1, 10).Select(r => r.Value).OrderBy(v => v));
            Assert.Empty(data.GetAtIndex(1, 30));

            // The exported DataTable is filtered with a DataTable.Select expression on the
            // Logical_ID column; exactly one row belongs to device 2.
            var row = data.ToTable().Select("Logical_ID = 2").Single();
            Assert.Equal(At(-15).ToDateTime(), row["DateTime"]);
            Assert.Equal(7.0, row["Value"]);

            // as WCF carries it: the copy counts its samples anew
            var serializer = new DataContractSerializer(typeof(TransportDataObject));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, data);
            // Rewinds the stream, or ReadObject would start reading at its end.
            stream.Position = 0;
            var copy = (TransportDataObject)serializer.ReadObject(stream);
            Assert.Equal(5, copy.SampleCount);
            Assert.Equal(At(-15), copy.MinTimestamp());
        }

        [Fact]
        public void Merge_AddsPairsAndEmptyTopicsAndRecountsSamples()
        {
            var data = Sample();
            Assert.Equal(5, data.SampleCount); // count is cached from here on
            var other = new TransportDataObject();
            other.AddRow(1, null, 10, At(60), 2.0, DataQuality.Good);
            other.AddRow(3, "UTC", 30, At(120), 1.0, DataQuality.Good);
            // An empty topic is added straight into the dictionary to show that Merge also carries
            // topics that hold no pairs.
            other.Devices[3].TopicDataDictionary.Add(31, new TopicDataCollection(31));

            data.Merge(other);

            // The cached count of 5 is recomputed: 5 + 2 merged pairs gives 7.
            Assert.Equal(7, data.SampleCount);
            // Device 1 topic 10 gains the At(60) pair: 3 + 1 = 4.
            Assert.Equal(4, data.Devices[1][10].Count);
            Assert.Equal(At(120), data.MaxTimestamp(3));
            Assert.Equal("UTC", data.Devices[3].TimeZoneId);
            Assert.True(data.Devices.TryGet(3, 31, out var emptyTopic));
            Assert.Equal(0, emptyTopic.Count);
        }

        [Fact]
        public void EmptyTransportDataOrSelection_ReturnsInvertedTimestampSentinels()
        {
            var data = new TransportDataObject();

            // With no data the minimum is Timestamp.MaxValue and the maximum Timestamp.MinValue,
            // the inverted pair expected from a fold over nothing.
            Assert.Equal(Timestamp.MaxValue, data.MinTimestamp(1, 10));
            Assert.Equal(Timestamp.MinValue, data.MaxTimestamp());

            // other devices hold data, the device or topic asked for holds none
            data = Sample();
            Assert.Equal(Timestamp.MaxValue, data.MinTimestamp(9));
            Assert.Equal(Timestamp.MaxValue, data.MinTimestamp(1, 30));
            Assert.Equal(Timestamp.MinValue, data.MaxTimestamp(9));
            Assert.Equal(Timestamp.MinValue, data.MaxTimestamp(2, 20));
        }

        [Fact]
        public void TimestampAndTimeValuePair_CompareByUtcInstantAndSampleContent()
        {
            // Equality goes by UTC instant: 01:00 at +01:00 equals 00:00Z.
            Assert.Equal(new Timestamp("2021-03-01T00:00:00Z"), T0);
            // Between includes its upper bound, so At(15) is inside and At(16) is not.
            Assert.True(At(15).Between(At(0), At(15)));
            Assert.False(At(16).Between(At(0), At(15)));
            Assert.Equal(At(-15), Timestamp.Min(At(0), At(-15), At(30)));
            Assert.Equal(At(30), Timestamp.Max(At(0), At(-15), At(30)));
            // Max with no arguments throws rather than returning a sentinel.
            Assert.Throws<ArgumentException>(() => Timestamp.Max());

            // Pair equality and hash ignore ErrorCode, and a pair built without a quality equals
            // one built with Unknown; a differing quality makes pairs unequal.
            Assert.Equal(new TimeValuePair(T0, 1.0) { ErrorCode = 3 }, new TimeValuePair(T0, 1.0, DataQuality.Unknown));
            Assert.Equal(new TimeValuePair(T0, 1.0) { ErrorCode = 3 }.GetHashCode(), new TimeValuePair(T0, 1.0, DataQuality.Unknown).GetHashCode());
            Assert.NotEqual(new TimeValuePair(T0, 1.0, DataQuality.Good), new TimeValuePair(T0, 1.0, DataQuality.Bad));
        }
    }
}
