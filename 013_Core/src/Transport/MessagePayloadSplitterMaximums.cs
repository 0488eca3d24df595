namespace DraveDex.Cloud.Core.Transport
{
    /// <summary>
    /// Maximums for jamming multiple data based messages into a single message.
    /// </summary>
    public static class MessagePayloadSplitterMaximums
    {
        /// <summary>
        /// These are counts of items per message, not byte sizes; Waveforms and Events allow far
        /// fewer.
        /// </summary>
        public const int TimeSeriesReadings = 4500; // 32kb / (13 bytes + 45 bytes)
        public const int Waveforms = 10;
        public const int Events = 500;
        public const int BurstRms = 4500; // 32kb / (13 bytes + 45 bytes)
    }
}
