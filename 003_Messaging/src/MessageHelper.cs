namespace ValreNex.Messaging
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Messaging;
    using System.Net;
    using System.Security.Principal;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Helper methods and constants used by other message library API classes and methods.
    /// </summary>
    public static class MessageHelper
    {
        /// <summary>
        /// Shared by the whole process and overwritten by GetServiceSetup.
        /// </summary>
        static internal bool ShowConsoleActivity = true;
        /// <summary>
        /// RouterHost value meaning this machine.
        /// </summary>
        private const string LOCAL_HOST_MAGIC_NAME = "(local)";
        private const string CONFIG_SECTION_MESSAGING = "MessageServiceConfig";
        private const string CONFIG_KEY_ROUTER_HOST = "RouterHost";

        private const string QUEUE_QUOTA_KEY_FORMAT = "{0}QueueQuotaKiloBytes";

        /// <summary>
        /// 0 is not applied as a quota, since ProvisionQueue sets only positive values, so the
        /// queue keeps the system default.
        /// </summary>
        private const long DATA_QUEUE_DEFAULT_QUOTA_KB = 0;         // No size limit
        /// <summary>
        /// Kilobytes: 1 * 1024 KB = 1 MB.
        /// </summary>
        private const long CONTROL_QUEUE_DEFAULT_QUOTA_KB = 1 * 1024;  // 1 MB

        /// <summary>
        /// Shared by BuildFormatNamePath and GetFormatName. Only BuildFormatNamePath adds
        /// "FORMATNAME:" in front.
        /// </summary>
        private const string MSMQ_FORMAT_NAME_PREFIX = @"DIRECT=OS:";

        // Off Windows (Mono's System.Messaging) format name paths cannot be sent to, and queues have no permissions or labels.
        private static readonly bool IsWindowsMessageQueuing = Environment.OSVersion.Platform != PlatformID.Unix;

        private const int MQ_OK = 0;
        private const int MQ_ERROR = unchecked((int)0xC00E0001);
        private const int MQ_ERROR_QUEUE_NOT_ACTIVE = unchecked((int)0xC00E0004);
        private const int MQ_ERROR_SERVICE_NOT_AVAILABLE = unchecked((int)0xC00E000B);
        private const int MQ_ERROR_ILLEGAL_PROPERTY_FORMAT = unchecked((int)0xC00E0019);
        private const int MQ_ERROR_BAD_FORMATNAME = unchecked((int)0xC00E001E);
        private const int MQ_ERROR_ACCESS_DENIED = unchecked((int)0xC00E0025);
        /// <summary>
        /// Unlike the constants above, this value has no high bit set and needs no unchecked cast.
        /// GetManagementValue still treats every status other than MQ_OK as a failure.
        /// </summary>
        private const int MQ_ERROR_UNSUPPORTED_PROPERTY = 0x400E0004;

        /// <summary>
        /// Returns the queue path associated with a specified component and queue type. 
        /// </summary>
        /// <param name="hostName">The name of the host containing the queue.</param>
        /// <param name="component">The component name for a messaging implementation. Valid values consist of single letters, numbers and underscore (i.e., A-Z, a-z, 0-9).</param>
        /// <param name="type">Specifies the general function of the queue.</param>
        /// <returns>A complete queue path.</returns>
        /// <exception cref="ArgumentException">The value of <see cref="component"/> contains characters other than letters, digits, and underscore.</exception>
        /// <remarks>Example: To return the path &quot;MyHost\private$\Router_Data&quot; (for the Data queue for a Router process on the "MyHost" computer), specify ("MyHost", "Router", QueueType.Data).</remarks>
        public static string BuildQueuePath(string hostName, string component, QueueType type)
        {
            // A null component throws ArgumentNullException from IsValidName rather than this
            // ArgumentException.
            if (!IsValidName(component))
            {
                throw new ArgumentException("Strings used to construct queue paths may contain only letters and digits.", "component");
            }

            // The enum formats as its name, e.g. ("Router", QueueType.Data) gives "Router_Data".
            string qName = String.Format(CultureInfo.InvariantCulture, "{0}_{1}", component, type);
            // Example: ("MyHost", "Router_Data") gives "MyHost\private$\Router_Data".
            string path = string.Format(CultureInfo.CurrentCulture, @"{0}\private$\{1}", hostName, qName);

            return path;
        }

        /// <summary>
        /// Returns the queue path for the local host for a specified component and queue type. 
        /// </summary>
        /// <param name="component">The component name for a messaging implementation. Valid values consist of single letters, numbers and underscore (i.e., A-Z, a-z, 0-9).</param>
        /// <param name="type">Specifies the general function of the queue.</param>
        /// <returns>A complete queue path.</returns>
        /// <exception cref="ArgumentException">The value of <see cref="component"/> contains characters other than letters, digits, and underscore.</exception>
        /// <remarks>Example: To return the path &quot;MyHost\private$\Router_Data&quot; (for the Data queue for a Router process on a local machine named "MyHost"), specify ("Router", QueueType.Data).</remarks>
        public static string BuildQueuePath(string component, QueueType type)
        {
            // Dns.GetHostName returns the local machine name, so paths built here always point at
            // this host.
            string localHost = Dns.GetHostName();
            return BuildQueuePath(localHost, component, type);
        }

        /// <summary>
        /// Returns a DIRECT OS format name that can be 
        /// used by MessageQueue to identify a queue.
        /// </summary>
        /// <param name="queuePath">The queue path.</param>
        /// <returns>A format name consisting of &quot;FORMATNAME:DIRECT=OS:&quot;  
        /// concatenated with the <see cref="queuePath"/>.</returns>
        public static string BuildFormatNamePath(string queuePath)
        {
            // Example: "MyHost\private$\Router_Data" becomes
            // "FORMATNAME:DIRECT=OS:MyHost\private$\Router_Data".
            string fqn = String.Format(CultureInfo.CurrentCulture, "FORMATNAME:{0}{1}", MSMQ_FORMAT_NAME_PREFIX, queuePath);
            return fqn;
        }

        /// <summary>
        /// Returns a DIRECT OS format name that can be 
        /// used by MessageQueue to identify a queue.
        /// </summary>
        /// <param name="identity">A <see cref="QueueIdentity"/> for the queue owner.</param>
        /// <param name="queueType">Specifies the queue type.</param>
        /// <returns>A format name consisting of &quot;DIRECT=OS:&quot;  
        /// concatenated with a calculated queue path.</returns>
        /// <seealso cref="QueueType"/>
        /// <exception cref="ArgumentNullException">The specified identity is null.</exception>
        public static string GetFormatName(this QueueIdentity identity, QueueType queueType)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            string queuePath = identity.GetPath(queueType);
            // No "FORMATNAME:" prefix here, unlike BuildFormatNamePath. GetManagementValue appends
            // this value to "queue=", e.g. "queue=DIRECT=OS:MyHost\private$\Router_Data".
            string formatName = string.Format(CultureInfo.CurrentCulture, "{0}{1}", MSMQ_FORMAT_NAME_PREFIX, queuePath);

            return formatName;
        }

        /// <summary>
        /// Returns a value indicating whether a specified name will successfully per in queue operations,
        /// since some queue names are composed from other names.
        /// </summary>
        /// <param name="name">
        /// A computer name, participant ID, etc. to be checked.
        /// </param>
        /// <returns>
        /// True if the name is usable.
        /// </returns>
        public static bool IsValidName(string name)
        {
            // \W matches any non-word character. .NET word characters include Unicode letters as
            // well as digits and underscore, so "Router_2" passes and "Router-2" fails. An empty
            // string passes. A null name throws from IsMatch.
            Regex filter = new Regex(@"\W");
            return !filter.IsMatch(name);
        }

        /// <summary>
        /// Initializes the standard queues for the specified identity. Standard queues have well-known names consisting 
        /// of the owner's identity followed the "_Data" or "_Control" suffix.
        /// </summary>
        /// <param name="identity">A <see cref="QueueIdentity"/> object representing the owner of the queue.</param>
        /// <seealso cref="QueueType"/>
        /// <exception cref="MessagingInitializationException">Indicates an error creating queues.</exception>
        public static void InitializeStandardQueues(this QueueIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            // The Data queue is set up before Control. If Control fails, the Data queue may
            // already exist when the exception is thrown.
            try
            {
                // Data defaults to 0, i.e. no quota set. Control defaults to 1024 KB. Either can
                // be overridden by a config key such as "DataQueueQuotaKiloBytes".
                long quota = GetQueueQuotaKilobytes(QueueType.Data, DATA_QUEUE_DEFAULT_QUOTA_KB);
                InitializeLocalQueue(identity.GetPath(QueueType.Data), quota);

                quota = GetQueueQuotaKilobytes(QueueType.Control, CONTROL_QUEUE_DEFAULT_QUOTA_KB);
                InitializeLocalQueue(identity.GetPath(QueueType.Control), quota);
            }
            catch (Exception ex)
            {
                string text = String.Format(CultureInfo.CurrentCulture, "Could not initialize standard queues for {0}: {1}", identity, ex.Message);
                throw new MessagingInitializationException(text, ex);
            }
        }

        /// <summary>
        /// Ensures that a local queue exists. If the queue does not exist, it will be created with permissions for Administrators.
        /// </summary>
        /// <param name="queuePath">The full path for the local queue.</param>
        /// <param name="queueQuotaKilobytes">
        /// A value specifying the maximum size of the queue, in kilobytes. Specify -1 to use the system default value.
        /// </param>
        /// <exception cref="MessagingInitializationException">Indicates an error creating a queue.</exception>
        public static void InitializeLocalQueue(string queuePath, long queueQuotaKilobytes)
        {
            MessageQueue queue = CreateLocalQueue(queuePath, queueQuotaKilobytes);
            // Only the existence of the queue matters here, so the returned object is released
            // straight away.
            queue?.Dispose();
        }

        /// <summary>
        /// Ensures that a local queue exists and returns a message queue object. If the queue does not exist, it will be created with permissions for Administrators.
        /// </summary>
        /// <param name="queuePath">Specifies the full MSMQ path of the queue being used.</param>
        /// <param name="queueLabel">Specifies a descriptive name for the queue.</param>
        /// <param name="queueQuotaKilobytes">
        /// A value specifying the maximum size of the queue, in kilobytes. Specify -1 to use the system default value.
        /// </param>
        /// <returns>The <see cref="MessageQueue"/> object for the queue.</returns>
        /// <exception cref="MessagingInitializationException">Indicates an error creating a queue.</exception>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Queue factory method.")]
        public static MessageQueue CreateLocalQueue(string queuePath, string queueLabel, long queueQuotaKilobytes)
        {
            MessageQueue queue;
            // Records the last stage started, so the error text names where creation stopped.
            string step = string.Empty;

            try
            {
                step = "check exists";
                if (!MessageQueue.Exists(queuePath))
                {
                    step = "provision queue";
                    // Quota and label are applied only when the queue is created here. An existing
                    // queue keeps whatever settings it already has, and these arguments are
                    // ignored for it.
                    queue = ProvisionQueue(queuePath, queueLabel, queueQuotaKilobytes);
                }
                else
                {
                    step = "create object";
                    queue = new MessageQueue(queuePath);
                }

                step = "configure queue";
                // Runs on both the new and the existing queue, so every object handed out uses
                // BinaryMessageFormatter whichever way it was obtained.
                ConfigureQueue(queue, queuePath);
            }
            catch (Exception ex)
            {
                // A failure inside ProvisionQueue arrives already wrapped, so that exception ends
                // up nested one level deeper.
                var text = String.Format(CultureInfo.CurrentCulture, "Could not create queue: (\"{0}\", \"{1}\") at step {2}: {3}", queuePath, queueLabel, step, ex.Message);
                throw new MessagingInitializationException(text, ex);
            }

            return queue;
        }

        /// <summary>
        /// Ensures that a local queue exists and returns a message queue object. If the queue does not exist, it will be created with permissions for Administrators.
        /// </summary>
        /// <param name="queuePath">Specifies the full MSMQ path of the queue being used.</param>
        /// <returns>The <see cref="MessageQueue"/> object for the queue.</returns>
        /// <exception cref="MessagingInitializationException">Indicates an error creating a queue.</exception>
        public static MessageQueue CreateLocalQueue(string queuePath)
        {
            // An empty label skips setting a label, and -1 skips setting a quota.
            return CreateLocalQueue(queuePath, "", -1);
        }

        /// <summary>
        /// Ensures that a local queue exists and returns a message queue object. If the queue does not exist, it will be created with permissions for Administrators.
        /// </summary>
        /// <param name="queuePath">Specifies the full MSMQ path of the queue being used.</param>
        /// <param name="queueQuotaKilobytes">
        /// A value specifying the maximum size of the queue, in kilobytes. Specify -1 to use the system default value.
        /// </param>
        /// <returns>The <see cref="MessageQueue"/> object for the queue.</returns>
        /// <exception cref="MessagingInitializationException">Indicates an error creating a queue.</exception>
        public static MessageQueue CreateLocalQueue(string queuePath, long queueQuotaKilobytes)
        {
            return CreateLocalQueue(queuePath, "", queueQuotaKilobytes);
        }

        /// <summary>
        /// Acquires a reference to a queue using a DIRECT=OS format path createad from a specified queue path.
        /// </summary>
        /// <param name="queuePath">Plain queue path, without any URI prefixes or other format information.</param>
        /// <returns>MessageQueue reference open and ready for use.</returns>
        public static MessageQueue OpenQueue(string queuePath)
        {
            // On Windows a DIRECT=OS format name is used. Off Windows format name paths cannot be
            // used, so the plain path is passed as is.
            string qn = IsWindowsMessageQueuing ? BuildFormatNamePath(queuePath) : queuePath;

            try
            {
                var queue = new MessageQueue(qn);
                return queue;
            }
            catch (Exception ex)
            {
                string text = String.Format(CultureInfo.CurrentCulture, "Could not open queue '{0}': {1}", queuePath, ex.Message);
                // Wrapped as InvalidOperationException rather than
                // MessagingInitializationException, unlike the create methods.
                throw new InvalidOperationException(text, ex);
            }
        }

        /// <summary>
        /// Sets the path of MessageQueue a specified formatter, for interoperability.
        /// </summary>
        /// <param name="queue">MessageQueue being configured.</param>
        /// <param name="queuePath">Queue path to set.</param>
        public static void ConfigureQueue(MessageQueue queue, string queuePath)
        {
            if (queue == null)
            {
                throw new ArgumentNullException("queue");
            }

            // Path is reset to the plain queue path even when the object was built from the same
            // path.
            queue.Path = queuePath;
            // Senders and receivers must agree on the formatter. GetMessageType and the Extract
            // methods depend on Body deserializing to DataMessage or ControlMessage.
            queue.Formatter = new BinaryMessageFormatter();
        }

        /// <summary>
        /// Creates a local queue with a queue path and label.
        /// </summary>
        /// <param name="queuePath"></param>
        /// <param name="queueLabel"></param>
        /// <param name="queueQuotaKilobytes"></param>
        /// <returns></returns>
        /// <exception cref="MessagingInitializationException">Indicates an error creating a queue.</exception>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private static MessageQueue ProvisionQueue(string queuePath, string queueLabel, long queueQuotaKilobytes)
        {
            string step = string.Empty;

            try
            {
                step = "create queue";
                MessageQueue queue = MessageQueue.Create(queuePath);

                // Off Windows, queues have no permissions, so this step is skipped there.
                if (IsWindowsMessageQueuing)
                {
                    step = "set permissions";
                    // Account names are localized, so the group name is resolved from its
                    // well-known SID rather than hard-coded. SetPermissions would fail on a name
                    // the OS does not know.
                    string groupName = GetLocalizedAdministratorsGroupName();
                    queue.SetPermissions(groupName, MessageQueueAccessRights.FullControl);
                }

                step = "set encryption";
                // Optional accepts both encrypted and unencrypted messages.
                queue.EncryptionRequired = EncryptionRequired.Optional;

                step = "set authentication";
                // Unauthenticated messages are accepted.
                queue.Authenticate = false;

                // Both 0 and -1 skip this step, so either leaves the queue without an explicit
                // quota. The value is in kilobytes, the same unit MaximumQueueSize uses.
                if (queueQuotaKilobytes > 0)
                {
                    step = "set quota";
                    queue.MaximumQueueSize = queueQuotaKilobytes;
                }

                // Off Windows, queues have no labels, so the label is skipped there as well as
                // when it is empty.
                if (IsWindowsMessageQueuing && !string.IsNullOrEmpty(queueLabel))
                {
                    step = "set label";
                    queue.Label = queueLabel;
                }

                return queue;
            }
            catch (Exception ex)
            {
                // A failure after "create queue" leaves the queue in place. A later
                // CreateLocalQueue call then finds it exists and takes the open path, so
                // permissions, quota and label from this method are not applied again.
                var text = String.Format(CultureInfo.CurrentCulture, "Could not provision queue: (\"{0}\", \"{1}\") at step {2}: {3}", queuePath, queueLabel, step, ex.Message);
                throw new MessagingInitializationException(text, ex);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static string GetLocalizedAdministratorsGroupName()
        {
            try
            {
                var sid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                // Yields the domain-qualified form of the account name, whereas the fallback below
                // is the bare English name.
                string name = sid.Translate(typeof(NTAccount)).ToString();

                return name;
            }
            catch (Exception ex)
            {
                // Lookup failure is only logged, never thrown, so provisioning continues with the
                // English fallback name.
                Logger.WriteWarning("MessageInitialization", string.Format(CultureInfo.CurrentCulture, "Could not obtain name of built in administrators group: {0}", ex.Message), ex);
            }

            // Try the default in case for some reason we can't get the localized group name; works in English-speaking environment.
            return "Administrators";
        }

        public static ServiceSetup GetServiceSetup(string[] args)
        {
            string queueHost = Configurator.GetValue(CONFIG_SECTION_MESSAGING, CONFIG_KEY_ROUTER_HOST);
            var arguments = new Arguments(args);
            var setup = new ServiceSetup
            {
                ServiceArguments = args,

                ConsoleMode = arguments.Exists("c"),
                ConsoleApplication = arguments["c"],
                Help = arguments.Exists("help"),

                UnregisterOnStop = arguments.Exists("u"),               // Unregister service from Router on OnStop
                NoRegisterOnStart = arguments.Exists("x"),              // Do not register to Router on startup

                QueueHost = (queueHost.Length > 0 && !queueHost.Equals(LOCAL_HOST_MAGIC_NAME)) ? queueHost : Dns.GetHostName(),
                QueuePath = String.Empty
            };

            // Process-wide flag that QueueDebug reads. The most recent call to this method decides
            // whether console output appears.
            ShowConsoleActivity = setup.ConsoleMode;

            return setup;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId="svcname")]
        public static void DisplayCommandLineHelp(string cmdName)
        {
            string cmdHelp =
"(c) Example Company\n\nUsage:\n" + cmdName + @" [options]

OPTION            DESCRIPTION                                                 
-c [<svcname>]    Run in console mode, not as a service. If the executable
                  hosts more than one service, optional <svcname> indicates
                  which service to run.
-log [d|i|w|e|c]  Sets system log threshold so that messages below the 
                  specified priority are NOT displayed.
                  d=Diagnostic; i=Information; w=Warning; e=Error; c=Critical
                  Defaults to Warning.
-u                Unregister client when service shuts down. This will prevent
                  the router from sending additional messages to the queue.
-x                Do not register client when service starts. If the client is
                  unregistered, the router will not write new messages to the
                  queue but the service will read any messages that are
                  already present in the queue.
-help             Displays a help message.
";
            // The verbatim literal carries whatever line endings the source file has. Normalizing
            // to "\n" keeps them consistent with the "\n" in the header.
            Console.WriteLine(cmdHelp.Replace("\r\n", "\n"));
        }

        /// <summary>
        /// Returns a queue type for a message in order to identify the appropriate queue object
        /// in an accompanying MessageQueueConfiguration object.
        /// </summary>
        /// <param name="message">A message placed in a MSMQ message queue.</param>
        /// <returns>
        /// The type of queue from which the message was obtained, based on the message body. 
        /// If the body does not correspond to a known value, returns a value of Unknown.
        /// </returns>
        /// <seealso cref="QueueType"/>
        public static QueueType GetMessageType(Message message)
        {
            // A null message maps to Unknown rather than throwing, the same result as an
            // unrecognized body.
            if (message == null)
            {
                return QueueType.Unknown;
            }

            QueueType messageType = QueueType.Unknown;

            if (message.Body is DataMessage)
            {
                messageType = QueueType.Data;
            }
            else if (message.Body is ControlMessage)
            {
                messageType = QueueType.Control;
            }

            return messageType;
        }

        public static DataMessage ExtractDataMessage(Message message)
        {
            // Returns null both for a null message and for a body of another type.
            var result = message?.Body as DataMessage;

            return result;
        }

        public static ControlMessage ExtractControlMessage(Message message)
        {
            var result = message?.Body as ControlMessage;

            return result;
        }

        public static string GetDisplayName(this QueueIdentity identity, QueueType queueType)
        {
            if (identity == null)
            {
                return null;
            }

            // Example: an identity of "Router" gives "Router_Data", the same name as the last
            // segment of its queue path.
            return $"{identity.Identity}_{queueType}";
        }

        /// <summary>
        /// Returns the number of messages in the local queue specified by the queue type.
        /// </summary>
        /// <param name="identity">A <see cref="QueueIdentity"/> object representing the queue owner.</param>
        /// <param name="queueType">Specifies the general function of the queue; defaults to Data.</param>
        /// <returns>The number of messages waiting to be processed.</returns>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        public static int GetMessageCount(this QueueIdentity identity, QueueType queueType = QueueType.Data)
        {
            // A missing queue reports 0 instead of failing. A queue that exists can still fail
            // below, since any non-OK status throws Win32Exception.
            if (!Exists(identity, queueType))
            {
                return 0;
            }

            int mqmpNumberOfMessages = 7;       // From MQMgmt.h
            int count = GetManagementValue(GetFormatName(identity, queueType), mqmpNumberOfMessages);
            return count;
        }

        /// <summary>
        /// Returns the number of bytes in the local queue specified by the queue type.
        /// </summary>
        /// <param name="identity">A <see cref="QueueIdentity"/> object representing the queue owner.</param>
        /// <param name="queueType">Specifies the general function of the queue; defaults to Data.</param>
        /// <returns>The number of bytes in the queue.</returns>
        /// <seealso cref="QueueType"/>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed")]
        public static int GetBytesInQueue(this QueueIdentity identity, QueueType queueType = QueueType.Data)
        {
            // As with GetMessageCount, a missing queue gives 0 and any management failure throws
            // Win32Exception.
            if (!Exists(identity, queueType))
            {
                return 0;
            }

            // Property id taken from the same header as the message count above. The result is
            // read as a 32-bit value.
            int mqmpBytesPresent = 8;       // From MQMgmt.h
            int length = GetManagementValue(GetFormatName(identity, queueType), mqmpBytesPresent);
            return length;
        }

        /// <summary>
        /// Returns the quota assigned to the local queue specified by 
        /// the queue type.
        /// </summary>
        /// <param name="identity">A <see cref="QueueIdentity"/> object representing the queue owner.</param>
        /// <param name="queueType">Specifies the general function of the queue.</param>
        /// <returns>The quota assigned to the queue.</returns>
        /// <seealso cref="QueueType"/>
        /// <exception cref="ArgumentNullException">The value identity parameter is null.</exception>
        public static long GetQuotaKilobytes(this QueueIdentity identity, QueueType queueType)
        {
            // Returns 0 for a missing queue, -1 when MSMQ refuses the property read, and otherwise
            // the quota in kilobytes.
            if (!Exists(identity, queueType))
            {
                return 0;
            }

            try
            {
                string path = identity.GetPath(queueType);
                using (var queue = new MessageQueue(path))
                {
                    return queue.MaximumQueueSize;
                }
            }
            catch (MessageQueueException)
            {
                // Limited information available.
                return -1L;
            }
        }

        public static bool Exists(this QueueIdentity identity, QueueType queueType)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            string queuePath = identity.GetPath(queueType);

            // MessageQueue.Exists accepts only a path name, not a format name, so this uses
            // GetPath rather than GetFormatName. Every caller taking an identity gets its
            // ArgumentNullException from here.
            bool result = MessageQueue.Exists(queuePath);

            return result;
        }

        private static int GetManagementValue(string queueObjectName, int propertyId)
        {
            // Holds unmanaged property buffers. The finally block releases them whether the call
            // succeeds or throws.
            var properties = new NativeMethods.MQMGMTPROPS(propertyId);
            try
            {
                // A null machine name targets the local computer.
                var hr = NativeMethods.MQMgmtGetInfo(null, "queue=" + queueObjectName, ref properties);

                if (hr != MQ_OK)
                {
                    string message = null;
                    switch (hr)
                    {
                        case MQ_ERROR:
                            message = "A general error occurred while reading messaging properties.";
                            break;
                        case MQ_ERROR_ACCESS_DENIED:
                            message = "Access was denied. Could not read the messaging property.";
                            break;
                        case MQ_ERROR_BAD_FORMATNAME:
                            message = "The message queue format name is not valid.";
                            break;
                        case MQ_ERROR_ILLEGAL_PROPERTY_FORMAT:
                            message = "The data type indicator is not correct for the requested messaging property.";
                            break;
                        case MQ_ERROR_QUEUE_NOT_ACTIVE:
                            message = "The requested message queue is not currently active.";
                            break;
                        case MQ_ERROR_SERVICE_NOT_AVAILABLE:
                            message = "The message queuing service is not available.";
                            break;
                        case MQ_ERROR_UNSUPPORTED_PROPERTY:
                            message = "The requested messaging property is not supported.";
                            break;
                        default:
                            message = "An unexpected error occurred while reading messaging properties.";
                            break;
                    }

                    // The raw status is kept as NativeErrorCode, so callers can tell the cases
                    // apart without parsing the message text.
                    var ex = new Win32Exception(hr, message);
                    throw ex;
                }

                return properties.GetInt32Value();
            }
            finally
            {
                properties.Dispose();
            }
        }

        internal static void QueueDebug(string format, params object[] args)
        {
            if (ShowConsoleActivity)
            {
                // Writes without a newline, so callers must supply their own line breaks in
                // format.
                Console.Write(format, args);
            }
        }

        private static long GetQueueQuotaKilobytes(QueueType queueType, long defaultValue = -1L)
        {
            // InvariantCulture keeps the key stable, e.g. QueueType.Control gives
            // "ControlQueueQuotaKiloBytes".
            string configKey = string.Format(CultureInfo.InvariantCulture, QUEUE_QUOTA_KEY_FORMAT, queueType);

            // A missing key falls back to defaultValue. -1, the default here, leaves the queue
            // without an explicit quota.
            if (!Configurator.TryGetValue(null, configKey, out long size))
            {
                size = defaultValue;
            }

            return size;
        }
    }
}
