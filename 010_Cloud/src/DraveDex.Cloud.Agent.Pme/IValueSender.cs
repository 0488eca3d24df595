/*
 * Sending contract used by the data processors. Three overloads build messages from raw readings,
 * one sends a ready-made message under a tag, and Active with its event reports whether sending is
 * currently possible.
 */
using System;
using System.Collections.Generic;
using PowerMonitoring.LogSubsystem.Pipeline;
using DraveDex.Cloud.Core.ExtractionProfile;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Agent.Pme
{
    public interface IValueSender
    {
        void Send(string sourceName, DateTime timestampUtc, string measurement, double value);
        void Send(string sourceName, DateTime timestampUtc, IList<string> measurements, IList<double> values);
        void Send(string sourceName, DateTime timestampUtc, IList<RecorderValue> values);
        void Send(IExtractTag tag, DateTime timestampUtc, CloudAgentMessage dataMessage);
        
        bool Active { get; }
        event EventHandler ActiveStateChanged;
    }
}
