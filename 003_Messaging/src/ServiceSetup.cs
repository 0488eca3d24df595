/*
 * Value type holding service start-up options: arguments, console mode, queue location, router
 * identity and register or unregister switches. It has no logic of its own.
 */
using System.Diagnostics.CodeAnalysis;

namespace ValreNex.Messaging
{
    /// <summary>
    /// Without an Equals override, comparisons use ValueType's field-by-field equality.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
    public struct ServiceSetup
    {
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public string[] ServiceArguments { get; set; }
        public bool ConsoleMode { get; set; }
        public string ConsoleApplication { get; set; }
        public bool Help { get; set; }
        public string QueueHost { get; set; }
        public string QueuePath { get; set; }
        public string RouterIdentity { get; set; }
        public bool UnregisterOnStop { get; set; }
        public bool NoRegisterOnStart { get; set; }
    }
}
