// Stand-in for the maker's PowerMonitoring.LogSubsystem.Pipeline library: what the log pipeline host asks of a
// data processor plug-in (it resolves ILogDataProcessor through the object factory and hands it each log record).
using System.Threading;

namespace PowerMonitoring.LogSubsystem.Pipeline
{
    public interface ILogDataProcessor
    {
        void ProcessRecorderData(RecorderLogData recorderData);

        void ProcessWaveformData(WaveformLogData waveformData);

        void ProcessEventData(EventLogData eventData);

        void ProcessBurstData(BurstData burstData);
    }

    /// <summary>A processor whose life the host manages: it is initialized before data comes and halted at the end.</summary>
    public interface IManagedDataProcessor
    {
        bool IsEnabled { get; }

        void Initialize(CancellationToken cancellationToken);

        void Halt();
    }
}
