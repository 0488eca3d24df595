/*
 * Writes the diagnostics returned by a supplied delegate to the JSON file named in the agent
 * configuration, as an object holding the UTC update time and the diagnostics array. Each
 * UpdateDiagnostics call rereads the configured path and creates its directory, then writes only
 * when the serialized diagnostics differ from the last ones seen. Path problems are logged once
 * per process through static flags instead of on every call.
 */
namespace DraveDex.Cloud.Agent.Pme.Service
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.IO;
  using Newtonsoft.Json;
  using Newtonsoft.Json.Linq;
  using ValreNex.SystemLog;
  using SE.Communications.Diagnostics;

  /// <summary>
  /// Saves diagnostic information to a file.
  /// </summary>
  public class DiagnosticFileWriter
  {
    /// <summary>
    /// Static, so each message is written once across all instances in the process.
    /// </summary>
    private static bool _missingDiagnosticDataPathLogMessageWritten;
    private static bool _invalidDiagnosticDataPathLogMessageWritten;
    private static bool _cannotCreateFolderLogMessageWritten;

    private const string LOG_TARGET = "Diagnostic Output";

    private readonly Func<IEnumerable<DiagnosticData>> _diagnosticSource;
    private string _outputFilePath;
    private string _lastSavedDiagnostic = string.Empty;

    [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
    public DiagnosticFileWriter(Func<IEnumerable<DiagnosticData>> diagnosticSource)
    {
      if (diagnosticSource == null)
        throw new ArgumentNullException(nameof(diagnosticSource));

      _diagnosticSource = diagnosticSource;
    }

    public void UpdateDiagnostics()
    {
      PrepareOutputPath();
      if (_outputFilePath == null)
        return;

      var diagnosticData = _diagnosticSource();
      if (IsDiagnosticOutputChanged(diagnosticData))
      {
        // The timestamp is added only here and is not part of the comparison, so an unchanged
        // diagnostic set is not rewritten just to refresh the time.
        var payload = new JObject(
            new JProperty("updateTimeUtc", DateTime.UtcNow.ToString("u")),
            new JProperty("diagnostics", JArray.FromObject(diagnosticData)));
        File.WriteAllText(_outputFilePath, payload.ToString(Formatting.Indented));
      }
    }

    private bool IsDiagnosticOutputChanged(object data)
    {
      // Null data counts as unchanged, so nothing is written.
      if (data == null)
        return false;

      var serializedData = JsonConvert.SerializeObject(data, Formatting.None);
      // The comparison uses compact JSON, and the stored value starts empty, so the first non-null
      // data is written.
      if (_lastSavedDiagnostic != serializedData)
      {
        _lastSavedDiagnostic = serializedData;
        return true;
      }

      return false;
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private void PrepareOutputPath()
    {
      var configuration = new AgentConfiguration();

      if (string.IsNullOrWhiteSpace(configuration.DiagnosticDataFilePath))
      {
        WriteLogMessageOnce(
            "Cloud agent diagnostic file path is not configured.",
            ref _missingDiagnosticDataPathLogMessageWritten);

        return;
      }

      var outputFilePath = configuration.DiagnosticDataFilePath;
      var directoryName = Path.GetDirectoryName(outputFilePath);
      // GetDirectoryName returns null for a root path such as C:\, which has no folder part to
      // create.
      if (directoryName == null)
      {
        WriteLogMessageOnce(
            $"Cloud agent diagnostic file path is not valid: '{outputFilePath}'.",
            ref _invalidDiagnosticDataPathLogMessageWritten);
        
        return;
      }

      try
      {
        // CreateDirectory does nothing when the folder already exists, so repeating it on every
        // call is harmless.
        Directory.CreateDirectory(directoryName);
        _outputFilePath = outputFilePath;
      }
      catch (Exception exception)
      {
        WriteLogMessageOnce(
            "Could not create directory for service diagnostic output.",
            ref _cannotCreateFolderLogMessageWritten,
            exception);

        _outputFilePath = null;
      }
    }

    private static void WriteLogMessageOnce(
        string logMessage,
        ref bool flag,
        Exception exception = null)
    {
      // After the first write the flag stays true and later calls log nothing; with an exception
      // the message goes out at information level instead of diagnostic.
      if (!flag)
      {
        if (exception == null)
        {
          Logger.WriteDiagnostic(LOG_TARGET, logMessage);
        }
        else
        {
          Logger.WriteInformation(exception, LOG_TARGET, logMessage);
        }

        flag = true;
      }
    }
  }
}
