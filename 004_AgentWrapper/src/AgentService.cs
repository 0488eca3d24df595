/*
 * Wraps a native agent library behind one static facade, turning managed configuration models into
 * native callbacks and structs. Init stores the configuration model, opens a log file, registers
 * the enabled callbacks with the native side and only then initializes the agent, so it has to run
 * before Start, sends or uploads. Every registered callback counts its calls and brackets the
 * user's handler with enter and exit markers on the shared model. Each one logs exceptions rather
 * than letting them cross into native code. Uploads either hand over a whole byte array or stream
 * a Stream in blocks, using a context kept in unmanaged memory. Log lines from both sides pass
 * through one locked writer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using AgentWrapper.AgentStructs;
using AgentWrapper.Callbacks;
using AgentWrapper.WrapperModels;
using System.Threading;

namespace AgentWrapper
{
    public static class AgentService
    {
        /// <summary>
        /// Starts as disconnected and is changed only by the connection status callback that Init
        /// registers, which writes it before calling the user's handler.
        /// </summary>
        public static IotHubAgentConnectionState ConnectionState { get; set; } = IotHubAgentConnectionState.IOTHUBAGENT_DISCONNECTED;
        public static IotHubAgentConnectionReason ConnectionReason { get; set; }
        /// <summary>
        /// The callback lambdas read this static property each time they run, so replacing or
        /// clearing it, as Shutdown does, affects callbacks already registered with the native
        /// side.
        /// </summary>
        public static InitConfigurationModel InitConfigModel { get; set; }

        #region init

        /// <summary>
        /// Builds a model that only routes log lines to Trace and leaves every other setting at the
        /// model's defaults.
        /// </summary>
        public static IotHubAgentError Init()
        {
            InitConfigurationModel model = new InitConfigurationModel
            {
                Log =
                {
                    CallBack =  message => Trace.WriteLine(message)
                }
            };

            return Init(model);
        }

        /// <summary>
        /// If any registration fails, its error is returned at once, before AgentInit runs, and
        /// callbacks registered earlier stay in place. AgentInit's result is returned only when
        /// every registration succeeded. Exceptions are logged and rethrown.
        /// </summary>
        public static IotHubAgentError Init(InitConfigurationModel model)
        {
            IotHubAgentError res;

            try
            {
                // Stored first because WriteLogMessage and every callback lambda read it through
                // the static property.
                InitConfigModel = model;

                // Runs before the registrations so native log output produced while they run
                // already reaches the file.
                InitializeLogs();

                // Registered whatever the model says, unlike most callbacks below; the native
                // message is converted into an AgentMessageModel before the handler sees it.
                res = Wrapper.SetMessageReceivedCbk(
                    (ref AgentMessage m) =>
                    {
                        // Starts as OK, so a missing handler, or one that throws, reports success
                        // to the native caller.
                        IotHubAgentError result = IotHubAgentError.IOTHUBAGENT_OK;
                        try
                        {
                            InitConfigModel.MessageReceived.SetEnter();
                            InitConfigModel.MessageReceived.NumberOfCalls++;
                            if (InitConfigModel.MessageReceived.CallBack != null)
                                result = InitConfigModel.MessageReceived.CallBack(AgentMessageModel.FromAgentMessage(m));

                            // Skipped when the handler throws, so the exit marker is set only
                            // after a normal return; the other callbacks follow the same pattern.
                            InitConfigModel.MessageReceived.SetExit();
                        }
                        catch (Exception e)
                        {
                            // Swallowed after logging so no managed exception unwinds into the
                            // native caller.
                            WriteLogMessage(LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_ERROR, $"Problem in MessageReceivedCbk: {e.Message}");
                        }

                        return result;
                    });

                if (res != IotHubAgentError.IOTHUBAGENT_OK)
                {
                    Trace.WriteLine("SetMessageReceivedCbk failed");
                    return res;
                }

                // Also registered whatever the model says; the handler receives the message id and
                // error as the native side passed them.
                res = Wrapper.SetSendConfirmationCbk((id, err) =>
                {
                    try
                    {
                        InitConfigModel.Confirmation.SetEnter();

                        InitConfigModel.Confirmation.NumberOfCalls++;
                        InitConfigModel.Confirmation.CallBack?.Invoke(id, err);

                        InitConfigModel.Confirmation.SetExit();
                    }
                    catch (Exception e)
                    {
                        WriteLogMessage(LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_ERROR, $"Problem in SendConfirmationCbk: {e.Message}");
                    }
                });

                if (res != IotHubAgentError.IOTHUBAGENT_OK)
                {
                    Trace.WriteLine("SetSendConfirmationCbk failed");
                    return res;
                }

                // Registered only when enabled, together with the time service address passed
                // beside it.
                if (InitConfigModel.SetTime.Enable)
                {
                    ExecuteSetTimeCbk setTimeCbk = InitConfigModel.SetTime.Enable ?
                        (ref Time time) =>
                        {
                            IotHubAgentError result = IotHubAgentError.IOTHUBAGENT_OK;

                            try
                            {
                                InitConfigModel.SetTime.SetEnter();

                                InitConfigModel.SetTime.NumberOfCalls++;
                                // tm_year counts years from 1900 and tm_mon counts months from 0,
                                // so 1900 and 1 are added; tm_mon 11 becomes month 12. The value
                                // is tagged as UTC.
                                if (InitConfigModel.SetTime.CallBack != null)
                                    result = InitConfigModel.SetTime.CallBack(
                                        new DateTime(time.tm_year + 1900, time.tm_mon + 1, time.tm_mday, time.tm_hour, time.tm_min, time.tm_sec, DateTimeKind.Utc));
                                InitConfigModel.SetTime.SetExit();
                            }
                            catch (Exception e)
                            {
                                WriteLogMessage(LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_ERROR, $"Problem in SetTimeCbk: {e.Message}");
                            }

                            return result;
                        } : (ExecuteSetTimeCbk)null;

                    res = Wrapper.SetSetTimeCbk(setTimeCbk, InitConfigModel.TimeServiceUrl);
                    if (res != IotHubAgentError.IOTHUBAGENT_OK)
                    {
                        Trace.WriteLine("SetSetTimeCbk failed");
                        return res;
                    }
                }

                // When enabled, the handler's return value becomes the answer to the native reboot
                // request.
                if (InitConfigModel.Reboot.Enable)
                {
                    res = Wrapper.SetRebootCbk(
                        !InitConfigModel.Reboot.Enable ?
                            (ExecuteRebootCbk)null :
                            () =>
                            {
                                IotHubAgentError result = IotHubAgentError.IOTHUBAGENT_OK;
                                try
                                {
                                    InitConfigModel.Reboot.SetEnter();

                                    InitConfigModel.Reboot.NumberOfCalls++;
                                    if (InitConfigModel.Reboot.CallBack != null)
                                        result = InitConfigModel.Reboot.CallBack();

                                    InitConfigModel.Reboot.SetExit();
                                }
                                catch (Exception e)
                                {
                                    WriteLogMessage(LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_ERROR, $"Problem in RebootCbk: {e.Message}");
                                }

                                return result;
                            });
                    if (res != IotHubAgentError.IOTHUBAGENT_OK)
                    {
                        Trace.WriteLine("SetRebootCbk failed");
                        return res;
                    }
                }


                if (InitConfigModel.GetConnectivity.Enable)
                {
                    res = Wrapper.SetGetConnectivityCbk(
                        !InitConfigModel.GetConnectivity.Enable ?
                            (ExecuteGetConnectivityCbk)null :
                            (ref Connectivity connectivity) =>
                            {
                                IotHubAgentError result = IotHubAgentError.IOTHUBAGENT_OK;

                                try
                                {
                                    InitConfigModel.GetConnectivity.SetEnter();

                                    InitConfigModel.GetConnectivity.NumberOfCalls++;

                                    if (InitConfigModel.GetConnectivity.CallBack != null)
                                    {
                                        // The native rssi is copied into a model the handler may
                                        // change, so the handler reports signal strength by
                                        // setting Rssi.
                                        ConnectivityModel connectivityModel = new ConnectivityModel { Rssi = connectivity.rssi };

                                        result = InitConfigModel.GetConnectivity.CallBack(connectivityModel);
                                        // Written back through the ref struct so the native caller
                                        // sees the handler's value; if the handler throws, this
                                        // write is skipped and the native struct keeps its
                                        // original rssi.
                                        connectivity.rssi = connectivityModel.Rssi;
                                    }

                                    InitConfigModel.GetConnectivity.SetExit();
                                }
                                catch (Exception e)
                                {
                                    WriteLogMessage(LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_ERROR, $"Problem in GetConnectivityCbk: {e.Message}");
                                }

                                return result;
                            });
                    if (res != IotHubAgentError.IOTHUBAGENT_OK)
                    {
                        Trace.WriteLine("SetGetConnectivityCbk failed");
                        return res;
                    }

                }

                // All three firmware callbacks go in one call, made when any of them is enabled;
                // each disabled one is passed as null.
                if (InitConfigModel.FirmwareUpdateCheck.Enable || InitConfigModel.FirmwareUpdateDownload.Enable || InitConfigModel.FirmwareUpdateInstall.Enable)
                {
                    res = Wrapper.SetFirmwareUpdateCbks(
                        !InitConfigModel.FirmwareUpdateCheck.Enable ?
                        (ExecuteFirmwareUpdateCheck)null :
                        (version) =>
                        {
                            IotHubAgentError result = IotHubAgentError.IOTHUBAGENT_OK;

                            try
                            {
                                InitConfigModel.FirmwareUpdateCheck.SetEnter();

                                InitConfigModel.FirmwareUpdateCheck.NumberOfCalls++;
                                if (InitConfigModel.FirmwareUpdateCheck.CallBack != null)
                                    result = InitConfigModel.FirmwareUpdateCheck.CallBack(version);

                                InitConfigModel.FirmwareUpdateCheck.SetExit();
                            }
                            catch (Exception e)
                            {
                                WriteLogMessage(LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_ERROR, $"Problem in FirmwareUpdateCbk: {e.Message}");
                            }

                            return result;
                        },
                        !InitConfigModel.FirmwareUpdateDownload.Enable ?
                        (ExecuteFirmwareUpdateDownload)null :
                        (url) =>
                        {
                            IotHubAgentError result = IotHubAgentError.IOTHUBAGENT_OK;

                            try
                            {
                                InitConfigModel.FirmwareUpdateDownload.SetEnter();

                                InitConfigModel.FirmwareUpdateDownload.NumberOfCalls++;
                                if (InitConfigModel.FirmwareUpdateDownload.CallBack != null)
                                    result = InitConfigModel.FirmwareUpdateDownload.CallBack(url);

                                InitConfigModel.FirmwareUpdateDownload.SetExit();
                            }
                            catch (Exception e)
                            {
                                WriteLogMessage(LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_ERROR, $"Problem in FirmwareUpdateDownloadCbk: {e.Message}");
                            }

                            return result;
                        },
                        !InitConfigModel.FirmwareUpdateInstall.Enable ?
                        (ExecuteFirmwareUpdateInstall)null :
                        () =>
                        {
                            IotHubAgentError result = IotHubAgentError.IOTHUBAGENT_OK;

                            try
                            {
                                InitConfigModel.FirmwareUpdateInstall.SetEnter();

                                InitConfigModel.FirmwareUpdateInstall.NumberOfCalls++;
                                if (InitConfigModel.FirmwareUpdateInstall.CallBack != null)
                                    result = InitConfigModel.FirmwareUpdateInstall.CallBack();

                                InitConfigModel.FirmwareUpdateInstall.SetExit();
                            }
                            catch (Exception e)
                            {
                                WriteLogMessage(LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_ERROR, $"Problem in FirmwareUpdateInstallCbk: {e.Message}");
                            }

                            return result;
                        });
                    if (res != IotHubAgentError.IOTHUBAGENT_OK)
                    {
                        Trace.WriteLine("SetFirmwareUpdateCbks failed");
                        return res;
                    }
                }

                // Delegates to FileUploadCompletedCbk, which the streaming UploadBlob also calls,
                // so both upload paths update the same counter and markers.
                if (InitConfigModel.FileUploadCompleted.Enable)
                {
                    res = Wrapper.SetBlobUploadedCbk(
                        !InitConfigModel.FileUploadCompleted.Enable ?
                            (FileUploadCbk)null :
                            (file, err) =>
                            {
                                try
                                {
                                    FileUploadCompletedCbk(file, err);
                                }
                                catch (Exception e)
                                {
                                    WriteLogMessage(LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_ERROR, $"Problem in FileUploadCompletedCbk: {e.Message}");
                                }
                            });
                    if (res != IotHubAgentError.IOTHUBAGENT_OK)
                    {
                        Trace.WriteLine("SetBlobUploadedCbk failed");
                        return res;
                    }
                }

                // Always registered with an empty handler, so state change notifications are
                // accepted and ignored.
                res = Wrapper.SetOnStateChangedCbk(pstate => { });
                if (res != IotHubAgentError.IOTHUBAGENT_OK)
                {
                    Trace.WriteLine("SetOnStateChangedCbk failed");
                    return res;
                }

                if (InitConfigModel.ConnectionStatus.Enable)
                {
                    res = Wrapper.SetConnectionStatusCbk(
                        !InitConfigModel.ConnectionStatus.Enable ?
                            (ExecuteConnectionStatus)null :
                            (status, reason) =>
                            {
                                try
                                {
                                    InitConfigModel.ConnectionStatus.SetEnter();

                                    InitConfigModel.ConnectionStatus.NumberOfCalls++;
                                    // The static properties are updated before the handler runs,
                                    // so they hold the last reported status even when no handler
                                    // is set.
                                    ConnectionState = status;
                                    ConnectionReason = reason;
                                    InitConfigModel.ConnectionStatus.CallBack?.Invoke(status, reason);

                                    InitConfigModel.ConnectionStatus.SetExit();
                                }
                                catch (Exception e)
                                {
                                    WriteLogMessage(LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_ERROR, $"Problem in ConnectionStatusCbk: {e.Message}");
                                }
                            });

                    if (res != IotHubAgentError.IOTHUBAGENT_OK)
                    {
                        Trace.WriteLine("SetConnectionStatusCbk failed");
                        return res;
                    }
                }

                // Reached only after every registration above returned OK.
                res = Wrapper.AgentInit();
            }
            catch (Exception e)
            {
                WriteLogMessage(LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_ERROR, $"Problem initializing configuration model: {e.Message}");
                // Rethrown after logging so the caller still sees the failure.
                throw;
            }

            return res;
        }

        /// <summary>
        /// Has no try/catch of its own: the native blob callback wraps it, but the streaming
        /// upload's data callback calls it directly. It reads InitConfigModel, so Init has to have
        /// run.
        /// </summary>
        static void FileUploadCompletedCbk(string file, IotHubAgentError err)
        {
            InitConfigModel.FileUploadCompleted.SetEnter();

            InitConfigModel.FileUploadCompleted.NumberOfCalls++;
            InitConfigModel.FileUploadCompleted.CallBack?.Invoke(file, err);

            InitConfigModel.FileUploadCompleted.SetExit();
        }

        /// <summary>
        /// Takes a connection string, such as one returned by Bootstrap; callbacks are in place
        /// only if Init ran first.
        /// </summary>
        public static IotHubAgentError Start(string connectionString)
        {
            return Wrapper.AgentStart(connectionString);
        }

        #endregion

        #region public_methods

        /// <summary>
        /// InitializeLogs sets the native level to DEBUG during Init, so a level set before Init is
        /// overwritten.
        /// </summary>
        public static void LoggerLevel(LoggerLevelEnum logLevel)
        {
            Wrapper.AgentSetLoggerLevel(logLevel);
        }

        /// <summary>
        /// On OK the native pointer is read as an ANSI string into a managed string; on any other
        /// result the out string is null.
        /// </summary>
        public static IotHubAgentError Bootstrap(string bootstrapUrl, string deviceId, string enrollmentKey, out string connectionString)
        {
            // Zero pointer that the native call fills in on success.
            IntPtr connectionStringPtr = new IntPtr();
            BootstrapPSKServiceCredentials bootstrapCredentials = new BootstrapPSKServiceCredentials()
            {
                bootstrapServiceURL = bootstrapUrl,
                deviceEndpointId = deviceId,
                bootstrapKey = enrollmentKey
            };

            IotHubAgentError res = Wrapper.AgentBootstrapPSK(ref bootstrapCredentials, ref connectionStringPtr);
            if (res == IotHubAgentError.IOTHUBAGENT_OK)
            {
                connectionString = Marshal.PtrToStringAnsi(connectionStringPtr);
                return res;
            }

            connectionString = null;
            return res;
        }

        /// <summary>
        /// The native side calls getCertCbk to get credentials. The lambda fills them from the
        /// captured certificate and private key, with an empty trusted value and the ECC
        /// certificate type.
        /// </summary>
        public static IotHubAgentError Bootstrap(string bootstrapUrl, string deviceId, string certificate, string privateKey, out string connectionString)
        {
            IntPtr connectionStringPtr = new IntPtr();
            BootstrapCertServiceCredentials bootstrapCredentials = new BootstrapCertServiceCredentials()
            {
                bootstrapServiceURL = bootstrapUrl,
                deviceEndpointId = deviceId,
                getCertCbk = (ref CertificateConfiguration certificateConfiguration) =>
                {
                    certificateConfiguration.certificate = certificate;
                    certificateConfiguration.key = privateKey;
                    certificateConfiguration.trusted = string.Empty;
                    certificateConfiguration.certificateType = IotHubAgentCertType.IOTHUBAGENT_CERT_ECC;

                    return IotHubAgentError.IOTHUBAGENT_OK;
                }
            };

            IotHubAgentError res = Wrapper.AgentBootstrapCert(ref bootstrapCredentials, ref connectionStringPtr);
            if (res == IotHubAgentError.IOTHUBAGENT_OK)
            {
                connectionString = Marshal.PtrToStringAnsi(connectionStringPtr);
                return res;
            }

            connectionString = null;
            return res;
        }

        public static IotHubAgentError SetProxy(ProxyConfiguration proxyConfiguration)
        {
            return Wrapper.AgentSetProxy(ref proxyConfiguration);
        }

        public static void Stop()
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss,fff} STOP agent requested by ITF.");
            Wrapper.AgentStop();
        }

        /// <summary>
        /// The model is cleared after the native shutdown, so Init has to run again before
        /// callbacks can use configuration; logging then skips the log callback and writes only to
        /// the file.
        /// </summary>
        public static void Shutdown()
        {
            Wrapper.AgentShutdown();
            InitConfigModel = null;
        }

        /// <summary>
        /// ToAgentMessage hands the converted native struct to the action; res stays KO if the
        /// action is never invoked.
        /// </summary>
        public static IotHubAgentError SendMessage(AgentMessageModel model)
        {
            IotHubAgentError res = IotHubAgentError.IOTHUBAGENT_KO;

            model.ToAgentMessage(
                m =>
                {
                    res = Wrapper.AgentSendMessage(ref m);
                });

            return res;
        }

        /// <summary>
        /// Serializes log writes from managed code and native logger calls so file appends do not
        /// interleave.
        /// </summary>
        static readonly object LockAgentLogAccess = new object();

        /// <summary>
        /// Same conversion as SendMessage, plus the fragment index and a flag marking the last
        /// fragment.
        /// </summary>
        public static IotHubAgentError SendFragmentMessage(AgentMessageModel model, uint fragmentNumber, bool isLastFragment)
        {
            IotHubAgentError res = IotHubAgentError.IOTHUBAGENT_KO;

            model.ToAgentMessage(
                m =>
                {
                    res = Wrapper.AgentSendMessageFragment(ref m, fragmentNumber, isLastFragment);
                });

            return res;
        }

        /// <summary>
        /// Copies the model, including its nested time zone fields, into native structs and passes
        /// them by ref.
        /// </summary>
        public static IotHubAgentError SetDeviceInfo(DeviceInfoModel model)
        {
            DeviceInfo retVal = new DeviceInfo();

            retVal.firmwareVersion = model.FirmwareVersion;
            retVal.hardwareVersion = model.HardwareVersion;
            retVal.manufacturer = model.Manufacturer;
            retVal.modelNumber = model.ModelNumber;
            retVal.serialNumber = model.SerialNumber;
            retVal.softwareVersion = model.SoftwareVersion;
            retVal.networkBearer = model.NetworkBearer;
            retVal.APN = model.APN;
            retVal.IMSI = model.IMSI;

            DeviceTimeZone tZone = new DeviceTimeZone();
            tZone.countryCode = model.CountryCode;
            tZone.zoneName = model.ZoneName;
            retVal.timeZone = tZone;

            return Wrapper.SetDeviceInfo(ref retVal);
        }

        /// <summary>
        /// The native version pointer is read as an ANSI string.
        /// </summary>
        public static string GetVersion()
        {
            return Marshal.PtrToStringAnsi(Wrapper.AgentGetVersion());
        }
        /// <summary>
        /// Copies the caller's context struct into unmanaged memory for the native upload, blocks
        /// until uploadFinishedEvent is signalled, then copies the possibly updated struct back and
        /// frees the memory.
        /// </summary>
        public static IotHubAgentError UploadMultipleBlocksToBlobAsync(string remoteName, Wrapper.GetDataCallback getDataCallback,
            ref UploadFileContext uploadContextStruct, ref AutoResetEvent uploadFinishedEvent)
        {
            //Allocating memory for uploadContext structure and passing it to the pointer
            IntPtr uploadContext = Marshal.AllocHGlobal(Marshal.SizeOf(uploadContextStruct));
            Marshal.StructureToPtr(uploadContextStruct, uploadContext, false);

            IotHubAgentError upload_result = Wrapper.UploadMultipleBlocksToBlobAsync(remoteName, getDataCallback, uploadContext);

            //If upload to blob was started we need to wait untill upload completed
            if (upload_result == IotHubAgentError.IOTHUBAGENT_OK)
            {
                // Waits only when the upload started; when it did not start, the struct is copied
                // back at once.
                uploadFinishedEvent.WaitOne();
            }

            //Assigning data where stored in 'uploadContext' structure to 'uploadContextStruct' structure
            uploadContextStruct = Marshal.PtrToStructure<UploadFileContext>(uploadContext);
            //Free allocated memory
            Marshal.FreeHGlobal(uploadContext);

            return upload_result;
        }

        /// <summary>
        /// Each read takes at most 4 * 1024 * 1024 = 4194304 bytes, the largest block handed to
        /// native per callback.
        /// </summary>
        private const int BlockMaxSize = 4 * 1024 * 1024;
        /// <summary>
        /// Maps remote names to streams being uploaded; an existing key also blocks a second upload
        /// under the same name.
        /// </summary>
        private readonly static Dictionary<string, Stream> Streams = new Dictionary<string, Stream>();
        /// <summary>
        /// Guards Streams, which both UploadBlob's calling thread and the native data callback use.
        /// </summary>
        private readonly static object streamsAccess = new object();

        /// <summary>
        /// Passed through unmanaged memory between data callbacks. It carries the Streams key and
        /// the block allocated on the previous call, so that block can be freed on the next one.
        /// </summary>
        private struct UploadStreamContext
        {
            public string filename;
            public IntPtr previousPtr;
        }

        /// <summary>
        /// Returns once the native upload has started, not when it finishes; completion is reported
        /// through FileUploadCompletedCbk.
        /// </summary>
        public static IotHubAgentError UploadBlob(Stream stream, string remoteName)
        {
            lock (streamsAccess)
            {
                // A duplicate name is rejected with INVALID_ARG, and the stream already registered
                // under it is left untouched.
                if (Streams.ContainsKey(remoteName))
                {
                    Trace.WriteLine($"There is already a file {remoteName} being uploaded");
                    return IotHubAgentError.IOTHUBAGENT_INVALID_ARG;
                }

                Streams[remoteName] = stream;
            }

            UploadStreamContext uploadContext = new UploadStreamContext { filename = remoteName, previousPtr = IntPtr.Zero };

            // Native calls this for each block. Each call reads the context from unmanaged memory,
            // frees the previous block, fills data and size, and writes the context back.
            Wrapper.GetDataCallback getDataCallback = (result, data, size, context) =>
            {
                var ctx = Marshal.PtrToStructure<UploadStreamContext>(context);

                // The previous block is freed here, so each block stays valid only until native
                // asks for the next one.
                if (ctx.previousPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ctx.previousPtr);
                    ctx.previousPtr = IntPtr.Zero;
                }

                // Non-null data and size pointers ask for the next block; if either is null, the
                // call is taken as the end of the upload and completion is reported.
                if (data != IntPtr.Zero && size != IntPtr.Zero)
                {
                    Byte[] buffer = new Byte[BlockMaxSize];

                    Stream localStream;
                    lock (streamsAccess)
                    {
                        localStream = Streams[ctx.filename];
                    }

                    int numBytesRead = localStream.Read(buffer, 0, BlockMaxSize);

                    // End of stream: a zero size and a null data pointer tell native that no
                    // blocks remain, and removing the stream from Streams frees the name for
                    // reuse.
                    if (numBytesRead == 0)
                    {
                        Marshal.WriteIntPtr(size, IntPtr.Zero);
                        Marshal.WriteIntPtr(data, IntPtr.Zero);

                        lock (streamsAccess)
                        {
                            Streams.Remove(ctx.filename);
                        }
                    }
                    else
                    {
                        // Marshal.SizeOf of a byte is 1, so bufferSize equals numBytesRead; a full
                        // read gives 4194304.
                        var bufferSize = Marshal.SizeOf(buffer[0]) * numBytesRead;
                        IntPtr dataBlock = Marshal.AllocHGlobal(bufferSize);
                        Marshal.Copy(buffer, 0, dataBlock, bufferSize);
                        // Recorded so the next callback frees this block after native has used it.
                        ctx.previousPtr = dataBlock;

                        Marshal.WriteIntPtr(data, dataBlock);
                        Marshal.WriteIntPtr(size, (IntPtr)bufferSize);
                    }
                }
                else
                {
                    FileUploadCompletedCbk(ctx.filename, IotHubAgentError.IOTHUBAGENT_OK);
                }

                // ctx is a copy of the unmanaged struct, so the updated previousPtr has to be
                // written back.
                Marshal.StructureToPtr(ctx, context, false);
            };

            // This unmanaged copy is the context the data callback reads and updates on every
            // block.
            IntPtr uploadContextPtr = Marshal.AllocHGlobal(Marshal.SizeOf(uploadContext));
            Marshal.StructureToPtr(uploadContext, uploadContextPtr, false);

            IotHubAgentError upload_result = Wrapper.UploadMultipleBlocksToBlobAsync(remoteName, getDataCallback, uploadContextPtr);

            // If the upload never started, the name is released so a retry can use it.
            if (upload_result != IotHubAgentError.IOTHUBAGENT_OK)
            {
                lock (streamsAccess)
                {
                    Streams.Remove(remoteName);
                }
            }

            return upload_result;
        }

        /// <summary>
        /// Makes one native call with the whole array and its length.
        /// </summary>
        public static IotHubAgentError UploadBlob(byte[] data, string remoteName)
        {
            IotHubAgentError upload_result = Wrapper.UploadFile(remoteName, data, (uint)data.Length);

            return upload_result;
        }

        public static IotHubAgentState GetState()
        {
            return Wrapper.AgentGetState();
        }

        static void WriteLogMessage(LoggerLevelEnum lvl, string logString)
        {
            WriteLogMessage(lvl, "AgentService.cs", 0, logString);
        }

        /// <summary>
        /// Builds one timestamped line, passes it to the log callback and appends it to the log
        /// file. If either step throws, the line goes to Trace instead, and a callback that throws
        /// also skips the file write.
        /// </summary>
        static void WriteLogMessage(LoggerLevelEnum lvl, string fileName, int line, string logString)
        {
            lock (LockAgentLogAccess)
            {
                var logMessage = $"{DateTime.Now:HH:mm:ss,fff} {lvl} {fileName}({line}): {logString}";

                try
                {
                    InitConfigModel?.Log.CallBack?.Invoke(logMessage);

                    // The file is opened and closed for each message, so no handle stays open
                    // between writes.
                    using (StreamWriter sw = File.AppendText(_logFile))
                    {
                        sw.WriteLine(logMessage);
                    }
                }
                catch
                {
                    Trace.WriteLine(logMessage);
                }

            }
        }

        #endregion

        #region private_methods

        /// <summary>
        /// Set by InitializeLogs; while it is null, File.AppendText throws and messages fall back
        /// to Trace.
        /// </summary>
        private static string _logFile;

        private static void InitializeLogs()
        {
            // The timestamp in the name gives each Init its own file in a logs folder under the
            // current directory, which is created if absent.
            _logFile = Path.Combine(Directory.GetCurrentDirectory(), "logs", $"agent_{DateTime.Now:yyyy-dd-M--HH-mm-ss}.log");
            Directory.CreateDirectory(Path.GetDirectoryName(_logFile));

            // Native logging starts at DEBUG; LoggerLevel can change it after Init.
            Wrapper.AgentSetLoggerLevel(LoggerLevelEnum.IOTHUBAGENT_LOGGER_LEVEL_DEBUG);

            // Sends native log lines through the same locked writer as managed messages.
            Wrapper.AgentLoggerCallback((lvl, fileName, line, logString) =>
            {
                WriteLogMessage(lvl, fileName, line, logString);
            });
        }

        #endregion
    }
}
