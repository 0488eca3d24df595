/*
 * Holds one process-wide handle that marks the application as running. The first GetInstance call
 * opens a registry key by the given name and asks LicenseNative to set the running state,
 * recording success in IsAcquired. Failures are reported through a service-notification message
 * box and an event-log entry rather than an exception. TryDeactivate undoes the running state
 * while the key is open, and Dispose or the finalizer calls Release, which deactivates and then
 * closes the key.
 */
using System;
using System.Windows.Forms;

internal sealed class LicenseHandle : IDisposable
{
    public bool IsAcquired = false;
    /// <summary>
    /// Created only by the first GetInstance call; _bNotFirstTime then stays true, so later calls
    /// return this same object, even after it has been disposed.
    /// </summary>
    private static LicenseHandle _instance;
    private static bool _bNotFirstTime;
    private bool _bDisposed;
    private IntPtr _hkResult = IntPtr.Zero;

    private LicenseHandle(string swRegKeyName)
    {
        IsAcquired = false;

        if (_hkResult == IntPtr.Zero)
        {
            _hkResult = LicenseNative.RegistryKeyOpenSubKey(swRegKeyName);
        }

        // ApplicationSetRegistry is attempted only when the key opened; on either failure path
        // IsAcquired stays false.
        if (_hkResult != IntPtr.Zero)
        {
            if (!LicenseNative.ApplicationSetRegistry())
            {
                MessageBox.Show(CommonImplFile.STDAPI_E_APP_RUNNING, CommonImplFile.STDAPI_TITLE, MessageBoxButtons.OK,
                    MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);

                RegistryConfig.WriteEventLogEntry(CommonImplFile.STDAPI_LOG_INSTANCEONCE, System.Diagnostics.EventLogEntryType.Error);
            }
            else
            {
                // Success
                IsAcquired = true;
            }
        }
        else
        {
            MessageBox.Show(CommonImplFile.STDAPI_E_CREATEAPPRUNNINGKEYFAIL, CommonImplFile.STDAPI_TITLE, MessageBoxButtons.OK,
                MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);

            // This entry differs from the one above by appending the key name that could not be
            // opened.
            RegistryConfig.WriteEventLogEntry(CommonImplFile.STDAPI_LOG_INSTANCEONCE + swRegKeyName, System.Diagnostics.EventLogEntryType.Error);
        }
    }

    ~LicenseHandle()
    {
        RegistryConfig.LogInformation(CommonImplFile.STDAPI_LOG_STARTDIDSET);

        Release(false);
        RegistryConfig.LogInformation(CommonImplFile.STDAPI_LOG_ENDIDSET);
    }

    public void Dispose()
    {
        RegistryConfig.LogInformation(CommonImplFile.STDAPI_LOG_STARTDISPOSE);

        Release(true);
        GC.SuppressFinalize(this);
    }

    protected void Release(bool bDisposing)
    {
        if (!_bDisposed)
        {
            if (_hkResult != IntPtr.Zero)
            {
                // Deactivation must come before closing, because TryDeactivate does nothing once
                // _hkResult is zero.
                if (!TryDeactivate())
                {
                    RegistryConfig.WriteEventLogEntry(CommonImplFile.STDAPI_LOG_FAILEDTOUNSETAPPRUNNING, System.Diagnostics.EventLogEntryType.Warning);
                }

                // If closing fails, _hkResult and IsAcquired keep their values, yet _bDisposed is
                // still set below, so no later Release tries the close again.
                if (LicenseNative.RegistryKeyCloseKey(_hkResult))
                {
                    _hkResult = IntPtr.Zero;
                    IsAcquired = false;

                    RegistryConfig.LogInformation(CommonImplFile.STDAPI_LOG_DISPOSEDIDSET);
                }
            }

            _bDisposed = true;

            RegistryConfig.LogInformation(CommonImplFile.STDAPI_LOG_ENDDISPOSE);
        }
    }

    /// <summary>
    /// Only the first call uses swRegKeyName; later calls ignore it.
    /// </summary>
    public static LicenseHandle GetInstance(string swRegKeyName)
    {
        if (!_bNotFirstTime)
        {
            _instance = new LicenseHandle(swRegKeyName);

            _bNotFirstTime = true;

            RegistryConfig.LogInformation(CommonImplFile.STDAPI_LOG_INSTANCEONCE);
        }

        return _instance;
    }

    public bool TryDeactivate()
    {
        bool bStatus = false;

        // When the key is not open or the state was not acquired, this returns false without a
        // message box, so a second call after success is silent.
        if (_hkResult != IntPtr.Zero && IsAcquired)
        {
            if (LicenseNative.ApplicationUnSetRegistry())
            {
                IsAcquired = false;
                bStatus = true;
            }
            else
            {
                // Fail
                MessageBox.Show(CommonImplFile.STDAPI_E_APPRUNNINGKEYFAIL, CommonImplFile.STDAPI_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);

                RegistryConfig.WriteEventLogEntry(CommonImplFile.STDAPI_STR_CLOSEREGFAIL, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        return bStatus;
    }
}
