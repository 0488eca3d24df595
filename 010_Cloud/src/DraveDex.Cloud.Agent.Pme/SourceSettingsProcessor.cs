using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using DraveDex.Cloud.Core.ExtractionProfile;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    /// Represents a cloud data processor for Source Settings messages.
    /// </summary>
    public sealed class SourceSettingsProcessor : IDisposable
    {
        #region [ Members ]
        
        // Fields
        private readonly IValueSender _sender;
        
        #endregion

        #region [ Constructors ]

        /// <summary>
        /// Creates a new instance of the <see cref="SourceSettingsProcessor"/> class.
        /// </summary>
        public SourceSettingsProcessor()
            : this(null)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="SourceSettingsProcessor"/> class.
        /// </summary>
        /// <param name="sender">The value sender used to send source settings. May be null. If null, send a CloudDataValueSender.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public SourceSettingsProcessor(IValueSender sender)
        {
            // The bridge and agent settings are set up before the default sender is built below.
            PmeBridge.ConnectSystemLog();

            PmeBridge.InitializeAgentSettings();

            // With a null argument, a default sender is built over a change-detecting, logging
            // extraction profile. Dispose releases this sender whether it was built here or
            // supplied.
            if (sender == null)
            {
                PmeExtractionProfile extractionProfile = new PmeExtractionProfile();
                extractionProfile.Initialize(enableChangeDetection: true, enableLogging: true);
                _sender = new CloudDataValueSender(extractionProfile);
            }
            else
            {
                _sender = sender;
            }
        }

        #endregion

        #region [ Methods ]
        /// <summary>
        /// Sends the given source settings to the cloud.
        /// </summary>
        /// <param name="sourceName">The name of the source device or mapping, e.g., a PMU device name or possible source mapping name.</param>
        /// <param name="timestampUtc">The UTC timestamp when the setting values were determined.</param>
        /// <param name="changed">true, if the settings changed; false, for a refresh of the current source settings.</param>
        /// <param name="measurements">The list of full, hierarchical measurement names, e.g, Device|SourceDevice!TYPE:NAME|MeasurementGroup!SubGroup:Name|Qualifyer.</param>
        /// <param name="values">The list of measurement values, i.e., setting values. Values can be of type double, int, or string.</param>
        public void Send(string sourceName, DateTime timestampUtc, bool changed, IList<string> measurements, IList<object> values)
        {
            // A name that is only whitespace is rejected the same way as null.
            if (string.IsNullOrWhiteSpace(sourceName))
                throw new ArgumentNullException(nameof(sourceName));

            if (measurements == null)
                throw new ArgumentNullException(nameof(measurements));

            if (values == null)
                throw new ArgumentNullException(nameof(values));

            // Measurements and values are paired by index, so a count mismatch cannot be mapped.
            if (measurements.Count != values.Count)
                throw new ArgumentException("Measurements and values must have the same number of entries.");

            // An empty list is a normal no-op: nothing is sent and no error is raised.
            if (measurements.Count == 0)
                return;
            
            // Note that source settings are sent one message at a time, but that they are being sent for
            // one source with one tag. All measurements and all values get sent in one "SourceSettings"
            // message.
            string unionName = "Source Settings";
            // Every setting shares one tag per source, so the whole set travels in a single
            // message.
            PmeExtractTag exTag = new PmeExtractTag(sourceName, unionName);

            SourceSettingsPayload sourceSettings = new SourceSettingsPayload
            {
                Source = sourceName,
                Changed = changed
            };

            for (int i = 0; i < measurements.Count; i++)
            {
                // All settings in one call carry the same formatted timestamp.
                sourceSettings.Settings.Add(new SourceSetting
                {
                    Name = measurements[i],
                    Value = values[i],
                    Timestamp = timestampUtc.FormatTimestamp()
                });
            }

            if (sourceSettings.Settings.Count == 0)
                return;

            CloudSourceSettingsMessage cloudMessage = new CloudSourceSettingsMessage
            {
                Payload = { sourceSettings }
            };

            _sender?.Send(exTag, timestampUtc, cloudMessage);
        }

        /// <summary>
        /// Releases the resources used by the <see cref="SourceSettingsProcessor"/> object.
        /// </summary>
        public void Dispose()
        {
            // The sender is disposed whether it was created in the constructor or passed in.
            _sender.DisposeIfDisposable();
        }
        #endregion [ Methods ]
    }
}
