/*
 * Serves a bulk data request from PME sources by overriding the BulkDataBuilder hooks for events,
 * waveforms, source settings, time series and bursts. Each hook first parses Request.Tag into a
 * PmeExtractTag, throwing FormatException if it is invalid. It then queries PmeDatabase,
 * WaveformFactory or BurstFactory with the tag's source, and measurement where needed, over the
 * request's UTC window. Results are mapped into transport payloads with timestamps passed through
 * FormatTimestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IonDataApi.Core.Bursts.Data;
using IonDataApi.Core.IonSources.Data.Filters;
using IonDataApi.Core.Waveforms.Data;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Models;
using DraveDex.Cloud.Core.Transport;

namespace DraveDex.Cloud.Agent.Pme
{
    public class PmeBulkDataBuilder : BulkDataBuilder
    {
        public PmeBulkDataBuilder(BulkDataRequest item, string correlationId) : base(item, correlationId) { }

        /// <summary>
        /// The tag is parsed again in each hook; nothing is cached between calls.
        /// </summary>
        private PmeExtractTag GetPmeTag()
        {
            var result = new PmeExtractTag(Request.Tag);
            if (!result.IsValid())
                throw new FormatException($"Expected a valid PME tag format: {Request.Tag}.");

            return result;
        }

        protected override IEnumerable<EventPayload> GetEvents()
        {
            var list = new List<EventPayload>();

            var tag = GetPmeTag();
            var database = new PmeDatabase();
            // The database calls this back once per event, and the results are collected into a
            // list before returning.
            database.ReadSourceEventLog(tag.Source, StartTimeUtc, EndTimeUtc, (source, timestamp, properties) =>
            {
                var eventPayload = PmeEventFactory.Create(source, timestamp, properties);

                list.Add(eventPayload);
            });

            return list;
        }

        protected override IEnumerable<WaveformPayload> GetWaveforms()
        {
            var tag = GetPmeTag();
            var waveforms = WaveformFactory.Instance.GetBasicWaveforms(tag.Source, tag.Measurement, StartTimeUtc, EndTimeUtc);
            // Select is lazy, so the mapping runs as the caller enumerates. Each tag is rebuilt
            // from the waveform's own source and measurement, and samples are converted to float.
            return waveforms.Select(wf => new WaveformPayload
            {
                Tag = PmeExtractTag.GetKey(wf.Source, wf.Measurement),
                TriggerTime = wf.TriggerTimeUtc.FormatTimestamp(),
                FirstPointTime = wf.TimeOfFirstPointUtc.FormatTimestamp(),
                SamplingFrequency = wf.SamplingFrequency,
                Samples = wf.Samples.Select(Convert.ToSingle).ToList()
            });
        }

        protected override IEnumerable<SourceSettingsPayload> GetSourceSettings()
        {
            var tag = GetPmeTag();

            var database = new PmeDatabase();

            // Returns a single payload with Changed false, to which every setting read for the
            // source is appended.
            var settings = new SourceSettingsPayload { Changed = false, Source = tag.Source};
            database.ReadSourceSettings(tag.Source, (source, quantity, value, timestamp) =>
            {
                settings.Settings.Add(new SourceSetting
                {
                    Name = quantity,
                    Value = value,
                    Timestamp = timestamp.FormatTimestamp()
                });
            });

            return new[] {settings};
        }

        protected override TimeSeriesPayload GetTimeSeries()
        {
            var tag = GetPmeTag();

            // Keeps the request's original tag string, whereas waveforms and bursts rebuild their
            // keys.
            var payload = new TimeSeriesPayload { Tag = Request.Tag };

            var database = new PmeDatabase();

            database.ReadSourceMeasurementData(tag.Source, tag.Measurement, StartTimeUtc, EndTimeUtc,
                (timestamp, value) => { payload.Readings.Add(new TimeSeriesReading(timestamp, value)); });
             
            return payload;
        }

        protected override IEnumerable<BurstRmsPayload> GetBurstData()
        {
            var tag = GetPmeTag();

            // The first pass fetches burst headers only, capped at short.MaxValue (32767) bursts,
            // for the tag's source.
            var filter = new BurstFilter
            {
                DeviceFilter = new DeviceFilter
                {
                    DeviceDataRepresentations = new List<string> { tag.Source }
                },
                StartDateUtc = StartTimeUtc,
                EndDateUtc = EndTimeUtc,
                IncludeBurstData = false,
                MaxBursts = short.MaxValue
            };

            var bursts = BurstFactory.Instance.GetBursts(filter);

            foreach (var burst in bursts)
            {
                // Each burst is then reloaded by id with its data, and an empty result is skipped.
                var burstData = BurstFactory.Instance.GetBurstsById(includeBurstData: true, burstIdsToRetrieve: new[] {burst.Id});
                var burstWithData = burstData.FirstOrDefault();
                if (burstWithData == null)
                    continue;

                foreach (var series in burstWithData.Series)
                {
                    var seriesTag = new PmeExtractTag(burstWithData.Source.SystemName, series.Quantity.SystemName);
                    var payload = new BurstRmsPayload
                    {
                        Tag = seriesTag.Key,
                        TriggerTime = burstWithData.TriggerTimeUtc.FormatTimestamp(),
                        Readings = series.DataPoints.Select(dp => new TimeSeriesReading(dp.TimestampUtc, dp.Value)).ToList()
                    };

                    // In this iterator nothing runs, tag parsing included, until enumeration. It
                    // yields one payload per series of each burst, tagged by source and quantity.
                    yield return payload;
                }
            }
        }
    }
}
