// Stand-in for the reporting platform's view provider contract (ValreNex.Reporting.View): what the report engine (the
// host) calls on a [Export(typeof(IViewProvider))] plug-in, the named arguments it hands over and the messages it receives.
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

namespace ValreNex.Reporting.View
{
    public interface IViewProvider
    {
        /// <summary>The view's unique name, by which the host finds it (e.g. "ReportView_TabularData").</summary>
        string Name { get; }

        /// <summary>The names of the arguments the view reads.</summary>
        string[] GetArgumentNames();

        /// <summary>The view's data for the arguments.</summary>
        DataTable GetData(ArgumentEnvelopeCollection arguments);

        /// <summary>An empty table of the view's columns.</summary>
        DataTable GetSampleDataTable();

        /// <summary>Warnings, information and errors the view reports while it works.</summary>
        event ViewMessageHandler Message;

        /// <summary>Asks the view to stop its work.</summary>
        void AbortProcessing();
    }

    public delegate void ViewMessageHandler(object sender, ViewMessageHandlerArgs args);

    /// <summary>A message of a view: its code (e.g. "NODATA"), text and type ("Information", "Warning", "Error", "Diagnostic").</summary>
    public class ViewMessageHandlerArgs : EventArgs
    {
        public ViewMessageHandlerArgs(string messageId, string description, string messageType)
        {
            MessageId = messageId;
            Description = description;
            MessageType = messageType;
        }

        /// <summary>A message without a code.</summary>
        public ViewMessageHandlerArgs(string description, string messageType)
            : this(null, description, messageType)
        {
        }

        public string MessageId { get; }

        public string Description { get; }

        public string MessageType { get; }

        /// <summary>The exception behind an error message, if any.</summary>
        public Exception Exception { get; set; }

        public override string ToString() => $"{MessageType} {MessageId}: {Description}";
    }

    /// <summary>One named argument of a view; its data is the argument object serialized by the view serializer.</summary>
    public class ArgumentEnvelope
    {
        public ArgumentEnvelope(string argumentName, string argumentData, string argumentDataType = null)
        {
            ArgumentName = argumentName;
            ArgumentData = argumentData;
            ArgumentDataType = argumentDataType;
        }

        public string ArgumentName { get; }

        public string ArgumentData { get; set; }

        /// <summary>The name of the argument's type, when the sender gives it.</summary>
        public string ArgumentDataType { get; }
    }

    public class ArgumentEnvelopeCollection : Collection<ArgumentEnvelope>
    {
        public bool Contains(string argumentName) => this.Any(a => a.ArgumentName == argumentName);

        /// <summary>The argument of that name; null when there is none.</summary>
        public ArgumentEnvelope this[string argumentName] => this.FirstOrDefault(a => a.ArgumentName == argumentName);
    }

    [Serializable]
    public class ArgumentDeserializationException : Exception
    {
        public ArgumentDeserializationException(string argumentName, Type argumentType)
            : base($"The argument '{argumentName}' could not be read as {argumentType}.")
        {
            ArgumentName = argumentName;
            ArgumentType = argumentType;
        }

        public string ArgumentName { get; }

        public Type ArgumentType { get; }
    }

    [Serializable]
    public class ProcessingException : Exception
    {
        public ProcessingException(string message)
            : base(message)
        {
        }
    }
}

namespace ValreNex.Reporting.View.Resources
{
    /// <summary>The types of a view's messages.</summary>
    public static class MessageTypes
    {
        public const string Warning = "Warning";
    }
}
