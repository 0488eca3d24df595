// The constants that RegistryConfig and LicenseHandle use: registry key and value names of the help/licence
// settings under HKEY_LOCAL_MACHINE, the event log source, and the texts of the messages they show and log.

internal static class CommonImplFile
{
    #region Registry (RegistryConfig.BuildMessage: <g_swDEImplementationID>\<root>\<application>\<location>)

    /// <summary>First part of every key path under HKEY_LOCAL_MACHINE.</summary>
    internal const string g_swDEImplementationID = "SOFTWARE";

    /// <summary>Subkey of an application's key that holds its locations and language.</summary>
    internal const string g_swRemoteHelpLocationID = "RemoteHelp";

    /// <summary>Value: the application's data (remote help) directory.</summary>
    internal const string g_swRemoteHelpLocationName = "RemoteHelpLocation";

    /// <summary>Value: the application's install directory.</summary>
    internal const string g_swLocalInstallLocationName = "LocalInstallLocation";

    /// <summary>Value: the LCID of the default language.</summary>
    internal const string g_swDefaultLanguageLCIDName = "DefaultLanguageLCID";

    /// <summary>Folder name used when the registry gives no directory (under the temp or the install directory).</summary>
    internal const string g_swRemoteHelpLocation_Default = "RemoteHelp";

    /// <summary>File name of the helper assembly holding this code, cut from its location to give its directory.</summary>
    internal const string g_swHelpHelperDllName = "ActBrickDotNetWrapper.dll";

    /// <summary>Key of the help settings (read from the 32-bit view).</summary>
    internal const string g_swHelpSettingRoot = @"SOFTWARE\SE\Help";

    /// <summary>Value under <see cref="g_swHelpSettingRoot"/> whose presence turns event logging on.</summary>
    internal const string g_swEnableHelpEventLogName = "EnableHelpEventLog";

    #endregion

    #region Event log

    /// <summary>Event log source that must exist for entries to be written.</summary>
    internal const string g_swEnableHelpEventLogSource = "SEPlanDesignUpdateWorker";

    /// <summary>Source the entries are written with (the same source).</summary>
    internal const string STDAPI_LOG_SOURCE_LABEL = g_swEnableHelpEventLogSource;

    /// <summary>
    /// Texts of the licence handle's log entries. This one ends with a space, unlike the rest, so
    /// anything appended to it stays separated from it.
    /// </summary>
    internal const string STDAPI_LOG_INSTANCEONCE = "License handle instance created once. ";
    /// <summary>
    /// The STARTDIDSET/ENDIDSET pair brackets the release run from the finalizer and the
    /// STARTDISPOSE/ENDDISPOSE pair the release run from Dispose, so the log shows which path freed
    /// the handle.
    /// </summary>
    internal const string STDAPI_LOG_STARTDIDSET = "License handle release (finalizer) started.";
    internal const string STDAPI_LOG_ENDIDSET = "License handle release (finalizer) ended.";
    internal const string STDAPI_LOG_STARTDISPOSE = "License handle dispose started.";
    internal const string STDAPI_LOG_ENDDISPOSE = "License handle dispose ended.";
    internal const string STDAPI_LOG_DISPOSEDIDSET = "License registry key closed.";
    /// <summary>
    /// Failing to unset the running registration and failing to close it are logged with separate
    /// texts.
    /// </summary>
    internal const string STDAPI_LOG_FAILEDTOUNSETAPPRUNNING = "Failed to unset the application running registration.";
    internal const string STDAPI_STR_CLOSEREGFAIL = "Failed to close the application running registration.";

    #endregion

    #region Messages shown to the user

    /// <summary>
    /// Caption of the messages shown to the user; the three texts below are their bodies.
    /// </summary>
    internal const string STDAPI_TITLE = "SE Plan Design Update Worker";
    internal const string STDAPI_E_APP_RUNNING = "The application is already running.";
    /// <summary>
    /// Creating and removing the running key fail with separate messages.
    /// </summary>
    internal const string STDAPI_E_CREATEAPPRUNNINGKEYFAIL = "The application running key could not be created.";
    internal const string STDAPI_E_APPRUNNINGKEYFAIL = "The application running key could not be removed.";

    #endregion
}
