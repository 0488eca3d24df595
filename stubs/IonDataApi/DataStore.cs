// Stand-in for the product database that the outside data layers (IonDataApi's factories and the other data
// stand-ins) read: one plain in-memory store which an example (from a JSON file it ships, see Load) or a test
// (in code) fills. Typed lists hold the IonDataApi objects; Tables holds, per table or stored procedure name, the
// rows it returns, each row a column name -> value dictionary. Lock SyncRoot while changing it from several threads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IonDataApi.Core.Alarms.Data;
using IonDataApi.Core.Bursts;
using IonDataApi.Core.Incidents.Data;
using IonDataApi.Core.IonSources;
using IonDataApi.Core.PQEvents;
using IonDataApi.Core.RawEvents;
using IonDataApi.Core.Waveforms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IonDataApi
{
    public static class DataStore
    {
        /// <summary>Lock held by the factories while they read the store.</summary>
        public static readonly object SyncRoot = new object();

        /// <summary>
        /// Fills the store from the JSON file the program's setting "IonDataStoreFile" names (relative to the program's
        /// folder, or the site's for a web application), as the product database holds its data before a program starts.
        /// </summary>
        static DataStore()
        {
            string file = System.Configuration.ConfigurationManager.AppSettings["IonDataStoreFile"];
            if (!string.IsNullOrEmpty(file))
            {
                Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
            }
        }

        /// <summary>Bursts (with their series and data points), read by BurstFactory.</summary>
        public static List<Burst> Bursts { get; } = new List<Burst>();

        /// <summary>Waveforms, read by WaveformFactory.</summary>
        public static List<BasicWaveform> Waveforms { get; } = new List<BasicWaveform>();

        /// <summary>Alarm definitions, read and written by AlarmDefinitionLocalizationFactory.</summary>
        public static List<AlarmDefinition> AlarmDefinitions { get; } = new List<AlarmDefinition>();

        /// <summary>Sources (meters), read by IonSourceFactory and the alarm framework's factories.</summary>
        public static List<IonSource> Sources { get; } = new List<IonSource>();

        /// <summary>Events of the sources' event logs, written by RawEventFactory.PreProcessEvent.</summary>
        public static List<RawEvent> RawEvents { get; } = new List<RawEvent>();

        /// <summary>Alarms, written by AlarmFactory.</summary>
        public static List<Alarm> Alarms { get; } = new List<Alarm>();

        /// <summary>The states (pick-ups and drop-outs) of the alarms, one per event of an alarm; written by AlarmFactory.</summary>
        public static List<AlarmState> AlarmStates { get; } = new List<AlarmState>();

        /// <summary>Incidents (alarms grouped by time), written by IncidentFactory.</summary>
        public static List<Incident> Incidents { get; } = new List<Incident>();

        /// <summary>Power quality events the sources detected, read by AlarmFactory.UpdateAlarmsAssociatedToPQEvents.</summary>
        public static List<PQEvent> PQEvents { get; } = new List<PQEvent>();

        /// <summary>Alarm framework settings (name -> value, names compare without case), read and written by ConfigurationFactory.</summary>
        public static Dictionary<string, object> Settings { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Rows per table or stored procedure name (names compare without case).</summary>
        public static Dictionary<string, List<Dictionary<string, object>>> Tables { get; } =
            new Dictionary<string, List<Dictionary<string, object>>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The rows of a table or stored procedure; an empty list (added to the store) when it has none yet.</summary>
        public static List<Dictionary<string, object>> Rows(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("A table or procedure name is required.", nameof(name));

            lock (SyncRoot)
            {
                if (!Tables.TryGetValue(name, out var rows))
                {
                    rows = new List<Dictionary<string, object>>();
                    Tables.Add(name, rows);
                }
                return rows;
            }
        }

        /// <summary>Empties the store.</summary>
        public static void Clear()
        {
            lock (SyncRoot)
            {
                Bursts.Clear();
                Waveforms.Clear();
                AlarmDefinitions.Clear();
                Sources.Clear();
                RawEvents.Clear();
                Alarms.Clear();
                AlarmStates.Clear();
                Incidents.Clear();
                PQEvents.Clear();
                Settings.Clear();
                Tables.Clear();
            }
        }

        /// <summary>
        /// Adds the content of a JSON file to the store:
        /// {"Bursts":[{"Id":1,"Source":{"SourceId":1,"SystemName":"Site.Meter"},"TriggerTimeUtc":"...","Series":[{"Quantity":{"Id":1,"SystemName":"Vln a"},"DataPoints":[{"TimestampUtc":"...","Value":1.0}]}]}],
        ///  "Waveforms":[{"Source":"Site.Meter","Measurement":"V1 Waveform","TriggerTimeUtc":"...","TimeOfFirstPointUtc":"...","SamplingFrequency":3840.0,"Samples":[0.0]}],
        ///  "AlarmDefinitions":[{"Id":1,"SourceSystemName":"Site.Meter","MeasurementName":"Voltage A-N","Effect":"Over Voltage","Priority":128,"IsPickup":true,"KnownAlarmType":""}],
        ///  "Settings":{"AlarmProcessorHasCompletedFullBackfill":true},
        ///  "Tables":{"name":[{"Column":value}]},
        ///  and "Sources", "RawEvents", "Alarms", "AlarmStates", "Incidents", "PQEvents" as lists of those objects, whose
        ///  "Source" may give only {"SourceId":1} (it becomes that source of "Sources")}; each part may be left out.
        /// </summary>
        public static void Load(string path)
        {
            var content = JObject.Parse(File.ReadAllText(path));
            var serializer = JsonSerializer.Create(new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Utc });

            var bursts = content["Bursts"]?.ToObject<List<Burst>>(serializer) ?? new List<Burst>();
            var waveforms = content["Waveforms"]?.ToObject<List<BasicWaveform>>(serializer) ?? new List<BasicWaveform>();
            var alarmDefinitions = content["AlarmDefinitions"]?.ToObject<List<AlarmDefinition>>(serializer) ?? new List<AlarmDefinition>();
            var settings = content["Settings"]?.ToObject<Dictionary<string, object>>(serializer) ?? new Dictionary<string, object>();
            var tables = (content["Tables"] as JObject)?.Properties()
                .ToDictionary(p => p.Name, p => p.Value.ToObject<List<Dictionary<string, object>>>(serializer))
                ?? new Dictionary<string, List<Dictionary<string, object>>>();

            var sources = content["Sources"]?.ToObject<List<IonSource>>(serializer) ?? new List<IonSource>();
            var rawEvents = content["RawEvents"]?.ToObject<List<RawEvent>>(serializer) ?? new List<RawEvent>();
            var alarms = content["Alarms"]?.ToObject<List<Alarm>>(serializer) ?? new List<Alarm>();
            var alarmStates = content["AlarmStates"]?.ToObject<List<AlarmState>>(serializer) ?? new List<AlarmState>();
            var incidents = content["Incidents"]?.ToObject<List<Incident>>(serializer) ?? new List<Incident>();
            var pqEvents = content["PQEvents"]?.ToObject<List<PQEvent>>(serializer) ?? new List<PQEvent>();

            lock (SyncRoot)
            {
                Sources.AddRange(sources);
                IonSource Source(IonSource source) => source == null ? null : IonSourceFactory.Instance.GetSource(source.SourceId) ?? source;
                rawEvents.ForEach(e => e.Source = Source(e.Source));
                alarms.ForEach(a => a.Source = Source(a.Source));
                incidents.ForEach(i => i.Source = Source(i.Source));
                pqEvents.ForEach(e => e.Source = Source(e.Source));
                RawEvents.AddRange(rawEvents);
                Alarms.AddRange(alarms);
                AlarmStates.AddRange(alarmStates);
                Incidents.AddRange(incidents);
                PQEvents.AddRange(pqEvents);
                Bursts.AddRange(bursts);
                Waveforms.AddRange(waveforms);
                AlarmDefinitions.AddRange(alarmDefinitions);
                foreach (var setting in settings)
                {
                    Settings[setting.Key] = setting.Value;
                }
                foreach (var table in tables)
                {
                    Rows(table.Key).AddRange(table.Value ?? new List<Dictionary<string, object>>());
                }
            }
        }
    }
}
