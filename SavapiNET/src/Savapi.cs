using System;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Threading;
using Setup;
using Helper = Setup.Helper;

namespace SavapiNET
{
    /// <summary>
    /// Global class which gives access to all SAVAPI functionality and wraps the SAVAPI.dll.
    /// </summary>
    public static class Savapi
    {
        #region EventHandler and fields

        /// <summary>
        /// Starts at Error, so a first subscription to OnLoggerMessage registers the native
        /// callback at Error level until LogLevel is changed.
        /// </summary>
        private static LoggingLevel logLevel = LoggingLevel.Error;

        private static EventHandler<LoggerEventArgs> onLoggerMessage;
        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays reachable; a delegate
        /// held only by native code can be collected while the library still calls it.
        /// </summary>
        private static LogCallback logCallback;
        /// <summary>
        /// Set only after SAVAPI_OA_initialize succeeds; Uninitialize reads it to decide whether
        /// the on-access environment and its mutex must be torn down.
        /// </summary>
        private static bool oaInitialized = false;
        /// <summary>
        /// Set only after SAVAPI_APC_initialize succeeds; Uninitialize reads it to decide whether
        /// to call SAVAPI_APC_uninitialize.
        /// </summary>
        private static bool apcInitialized = false;
        /// <summary>
        /// Stays null until the whole of Initialize has run, so IsInitialized reports false
        /// whenever any init step threw.
        /// </summary>
        private static SavapiGlobalInitProperties globalInitProperties = null;
        /// <summary>
        /// Both on-access delegates live in static fields because native code keeps calling them
        /// after SAVAPI_OA_create_instances returns.
        /// </summary>
        private static OnAccessInstanceCallback oaInitCallback;
        private static OnAccessInstanceCallback oaUninitCallback;

        /// <summary>
        /// used to give the user the ability to put a custom path for the SAVAPI.
        /// use this property if you have a custom path or the SAVAPI is missing from the application root folder (first time default is documents folder)
        /// </summary>
        public static string SavapiSdkBinPath
        {
            get
            {
                return _savapiSdkBinPath;
            }

            set
            {
                _savapiSdkBinPath = value;
            }
        }

        /// <summary>
        /// used to check if the savapi is initialized
        /// </summary>
        public static bool IsInitialized
        {
            get
            {
                // Tied to globalInitProperties, which is assigned last in Initialize and cleared
                // by Uninitialize.
                return globalInitProperties != null;
            }
        }

        /// <summary>
        /// used to check if the OA is initialized
        /// </summary>
        public static bool IsOnAccessInitialized
        {
            get
            {
                return oaInitialized;
            }
        }

        /// <summary>
        /// used to check if the APC is initialized
        /// </summary>
        public static bool IsApcInitialized
        {
            get
            {
                return apcInitialized;
            }
        }

        /// <summary>
        /// used to get the active global init properties, look at <see cref="SavapiGlobalInitProperties"/> for more info
        /// </summary>
        public static SavapiGlobalInitProperties GlobalInitProperties
        {
            get
            {
                return globalInitProperties;
            }
        }

        /// <summary>
        /// Contains handling information for engine reload. Looked at during engine reload.
        /// </summary>
        public static EngineReloadHandling EngineReloadHandling { get; private set; }

        /// <summary>
        /// Notifies the user when the engine has successfully been relaoded.
        /// </summary>
        public static EventHandler<ReloadEngineEventArgs> EngineReloaded;


        /// <summary>
        /// This event is raised when a new OnAccess scanner instance is created.
        /// Events are raised when the SAVAPI OnAccess scan environment is initialized
        /// or when scanners are created during initialization.
        /// May be raised at any time if the OS created new scanners.
        /// </summary>
        public static event EventHandler<OnAccessInstanceEventArgs> OnAccessScannerInitCallback;

        /// <summary>
        /// This event is raised when an existing OnAccess scanner instance is being destroyed.
        /// Events are raised when the SAVAPI OnAccess scan environment is uninitialized
        /// or when OnAccess scanner are deleted.
        /// May be raised at any time if the OS deleted scanners.
        /// </summary>
        public static event EventHandler<OnAccessInstanceEventArgs> OnAccessScannerUninitCallback;

        /// <summary>
        /// Manages the reloading of the engine and the scanner.
        /// </summary>
        public static OnAccess onAccess;
        /// <summary>
        /// Replaced with a new instance on every call to Initialize.
        /// </summary>
        public static FalsePositiveControl falsePositiveControl;
        /// <summary>
        /// Pairs each native on-access handle with the scanner a subscriber supplied; entries are
        /// added in OnAccessInitCallback and removed in OnAccessUninitCallback.
        /// </summary>
        private static System.Collections.Generic.List<OnAccessPtrScanners> onAccessPtrScanners;
        /// <summary>
        /// Created in OnAccessCreateScanners, not in Initialize; Uninitialize disposes it when it
        /// exists, after the on-access instances are gone.
        /// </summary>
        private static System.Threading.Mutex onAccessPtrScannersMutex;

        /// <summary>
        /// The path of the SavapiSdk related files and folders.
        /// </summary>
        private static string _savapiSdkBinPath = String.Format("{0}\\MotifLib", Helper.DocumentsFolder);

        /// <summary>
        /// Non-zero only when Initialize loaded savapi.dll from a custom path; Uninitialize frees
        /// it only in that case.
        /// </summary>
        private static IntPtr savapiModuleHandle = IntPtr.Zero;

        /// <summary>
        /// Contains global properties used by all <see cref="Scanner" /> instances. Initialized with default values.
        /// </summary>
        internal static SavapiGlobalOptions globalOptions = new SavapiGlobalOptions();

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes the global SAVAPI environment. This method must be called before any 
        /// <see cref="Scanner"/> instantiation (using method <see cref="CreateScanner"/>) is called for the 
        /// application. When no longer needed Savapi.Uninitialize must be called.
        /// </summary>
        /// <param name="productId">The ProductId that was assigned to the product.</param>
        /// <param name="protectionCloud">Defines if the Protection Cloud should be initialized.
        /// This option should only be used in clients.</param>
        /// <param name="onAccessScan">Defines if only the OnAccess-Scanner should be initialized.
        /// This option should only be used in clients.</param>
        /// <param name="engineReloadHandling">Defines how the application should be handled at reloading of the scan engine.
        /// See <see cref="EngineReloadHandling"/> for more information.</param>
        /// <exception cref="SavapiException">If the initialization fails.</exception>
        public static void Initialize(uint productId,
            ProtectionCloud protectionCloud = ProtectionCloud.Disabled,
            OnAccessScan onAccessScan = OnAccessScan.Disabled,
            EngineReloadHandling engineReloadHandling = EngineReloadHandling.Automatic)
        {

            // The logger is opened only on this overload, not when the properties overload is
            // called directly.
            LoggingHelper.OpenLogger();

            var gip = new SavapiGlobalInitProperties();
            gip.ProductId = productId;

            Initialize(gip, protectionCloud, onAccessScan, engineReloadHandling);

        }

        /// <summary>
        /// Initializes the global SAVAPI environment. This method must be called before any 
        /// <see cref="Scanner"/> instantiation (using method <see cref="CreateScanner"/>) is called for the 
        /// application. When no longer needed Savapi.Uninitialize must be called.
        /// </summary>
        /// <param name="globalInitProps">All needed global initialization data.</param>
        /// <param name="protectionCloud">Defines if the Protection Cloud should be initialized.
        /// This option should only be used in clients.</param>
        /// <param name="onAccessScan">Defines if only the OnAccess-Scanner should be initialized.
        /// This option should only be used in clients.</param>
        /// <param name="engineReloadHandling">Defines how the application should be handled at reloading of the scan engine.
        /// See <see cref="EngineReloadHandling"/> for more information.</param>
        /// <exception cref="SavapiException">If the initialization fails.</exception>
        public static void Initialize(SavapiGlobalInitProperties globalInitProps,
            ProtectionCloud protectionCloud,
            OnAccessScan onAccessScan,
            EngineReloadHandling engineReloadHandling)
        {
            // These objects and the list are replaced on every call, so calling Initialize twice
            // drops earlier on-access scanner entries.
            onAccess = new OnAccess();
            falsePositiveControl = new FalsePositiveControl();
            onAccessPtrScanners = new System.Collections.Generic.List<OnAccessPtrScanners>();

            EngineReloadHandling = engineReloadHandling;

            var initProps = new GlobalInitProperties();
            // The product id is passed to the native layer as the program type.
            initProps.ProgramType = globalInitProps.ProductId; 
            initProps.ApiMajorVersion = globalInitProps.ApiMajorVersion; 
            initProps.ApiMinorVersion = globalInitProps.ApiMinorVersion; 
            initProps.EngineDirectoryPath = globalInitProps.EngineDirectoryPath;
            initProps.VdfDirectoryPath = globalInitProps.VdfsDirectoryPath;//Dateien(*.vdf)
            initProps.KeyFileName = globalInitProps.KeyFileName;

            var oaInitData = new OnAccessInitData();
            // On-access init data is fixed here: a pending time of 0 and 16 threads; the caller
            // cannot change them.
            oaInitData.scmPendingTime = 0;
            oaInitData.threadsNumber = 16;

            // Loading savapi.dll explicitly from the custom folder before the first P/Invoke call
            // makes the process resolve that already-loaded module instead of searching the
            // default paths.
            if (_savapiSdkBinPath != AppDomain.CurrentDomain.BaseDirectory)
            {
                string binPath = Path.Combine(_savapiSdkBinPath, "savapi.dll");

                savapiModuleHandle = NativeMethods.LoadLibrary(binPath);
                if (savapiModuleHandle == IntPtr.Zero)
                {
                    throw new FileNotFoundException("The SAVAPI binary could not be loaded", binPath);
                }
            }

            // Protection Cloud settings are fixed: full scan mode, library and certificates from
            // the SDK folder, 100 blackout retries with a timeout of 1000.
            var apcInitData = new ApcInitData();
            apcInitData.ScanMode = ApcScanMode.ModeFull;
            apcInitData.LibraryPath = _savapiSdkBinPath;
            apcInitData.CertificatePath = _savapiSdkBinPath;
            apcInitData.BlackoutRetries = 100;
            apcInitData.BlackoutTimeout = 1000;



            // The core engine must be initialized before Protection Cloud or on-access, and before
            // scanner sync structures are created.
            CheckResult(NativeMethods.SAVAPI_initialize(ref initProps));

            // If this or a later step throws, the core engine remains initialized while
            // IsInitialized still reports false.
            Scanner.CreateSyncStructures();

            if (protectionCloud == ProtectionCloud.Enabled)
            {
                CheckResult(NativeMethods.SAVAPI_APC_initialize(ref apcInitData));
                apcInitialized = true;
            }

            if (onAccessScan == OnAccessScan.Enabled)
            {
                // Uses CheckResultEx, so a Busy status fails on-access init here, whereas
                // CheckResult would let Busy pass silently.
                CheckResultEx(NativeMethods.SAVAPI_OA_initialize(ref oaInitData));
                oaInitialized = true;
            }
            // Assigned last so that IsInitialized becomes true only after every requested
            // subsystem started.
            globalInitProperties = globalInitProps;
        }

        /// <summary>
        /// Called by native code for each on-access instance; returns 0 to the native caller in all
        /// cases.
        /// </summary>
        private static int OnAccessInitCallback(IntPtr savapi_fd)
        {
            var instanceEventArgs = new OnAccessInstanceEventArgs(ref savapi_fd);
            // Subscribers may put their own scanner on the event args; whatever is there after the
            // event is what gets stored.
            OnAccessScannerInitCallback.SafeInvoke(null, instanceEventArgs);

            // Add a tupel of savapi_fd/scanner to the list.
            // The Savapi user can deliver a custom scanner via the event.
            // The old value of savapi_fd is needed to find the scanner in CreateScanner().
            onAccessPtrScannersMutex.WaitOne();
            // Stores the handle value after the event, which the args may have updated through the
            // ref parameter.
            onAccessPtrScanners.Add(new OnAccessPtrScanners { savapi_fd = savapi_fd, scanner = instanceEventArgs.scanner });
            onAccessPtrScannersMutex.ReleaseMutex();
            return 0;
        }
        private static int OnAccessUninitCallback(IntPtr savapi_fd)
        {
            // If no entry matches, Find returns null and the line after the mutex throws. The entry
            // is removed, so a handle value the SDK reuses later finds only its own scanner.
            onAccessPtrScannersMutex.WaitOne();
            var ptrScanner = onAccessPtrScanners.Find(val => val.savapi_fd == savapi_fd);
            onAccessPtrScanners.Remove(ptrScanner);
            onAccessPtrScannersMutex.ReleaseMutex();
            OnAccessScannerUninitCallback.SafeInvoke(null, new OnAccessInstanceEventArgs(ptrScanner.scanner));
            ptrScanner.scanner.Dispose();
            return 0;
        }

        /// <summary>
        /// Requires SAVAPI_OA_initialize to have succeeded, which Initialize does when on-access is
        /// enabled. Delegates and the mutex must exist before the native call, since the native
        /// side may call back during it.
        /// </summary>
        public static void OnAccessCreateScanners()
        {
            oaInitCallback = OnAccessInitCallback;
            oaUninitCallback = OnAccessUninitCallback;
            onAccessPtrScannersMutex = new System.Threading.Mutex();
            CheckResult(NativeMethods.SAVAPI_OA_create_instances(oaInitCallback, oaUninitCallback));
        }

        #endregion initialization

        /// <summary>
        /// Starts the OAEAV scanner to monitor operations
        /// </summary>
        public static bool OnAccessStartScan()
        {
            LoggingHelper.TraceMessage("OnAccessStartScan IsOaAccessEnabled = " + IsOaAccessEnabled.ToString());

            Status status = NativeMethods.SAVAPI_OA_start_scan();
            // The flag records only whether the native start succeeded; it is set before
            // CheckResult so a failure still leaves false.
            IsOaAccessEnabled = status == Status.Success;
            LoggingHelper.TraceMessage("IsOaAccessEnabled? " + IsOaAccessEnabled.ToString());

            try
            {
                // Failures are logged and swallowed; callers learn the outcome only from the
                // return value.
                CheckResult(status);
            }
            catch (Exception ex)
            {
                LoggingHelper.TraceMessage("CheckResult? " + ex.Message);

            }

            return IsOaAccessEnabled;

        }

        /// <summary>
        /// Status for OnAccessEngine
        /// </summary>
        public static bool IsOaAccessEnabled
        { get; set; }

        /// <summary>
        /// Stops the OAEAV scanner from monitoring operations
        /// </summary>
        public static bool OnAccessStopScan()
        {
            // Only stops when the wrapper believes scanning is running; a scan started outside
            // OnAccessStartScan is not stopped here.
            if (IsOaAccessEnabled)
            {
                LoggingHelper.TraceMessage("OnAccessStopScan IsOaAccessEnabled = " + IsOaAccessEnabled.ToString());

                Status status = NativeMethods.SAVAPI_OA_stop_scan();
                // Set before checking the status, so a failed stop still reports running.
                IsOaAccessEnabled = status != Status.Success;
                try
                {
                    CheckResult(status);
                }
                catch (Exception ex)
                {
                    LoggingHelper.TraceMessage("CheckResult? " + ex.Message);

                }
            }

            // False when leaving this method, unless the native stop failed.
            return IsOaAccessEnabled;
        }

        /// <summary>
        /// Reloads the malware detection database of the scan engine (<b>reload-engine</b>).
        /// This causes all running <see cref="Scanner"/> instances to release the scan engine.
        /// Subsequent use of the <see cref="Scanner"/> instances throws <see cref="InvalidOperationException"/>
        /// if not indicated otherwise by the <see cref="ReloadEvent"/>.
        /// </summary>
        public static void RestartEngine()
        {
            // Subscribers always get ReloadStarted followed by SignalReloadDone, whether the
            // reload succeeded or threw.
            EngineReloaded.SafeInvoke(null, new ReloadEngineEventArgs(ReloadEvent.ReloadStarted));

            var status = NativeMethods.SAVAPI_reload_engine();

            if (status != Status.Success)
            {
                EngineReloaded.SafeInvoke(null, new ReloadEngineEventArgs(ReloadEvent.SignalReloadDone));
                throw new SavapiException(status);
            }
            EngineReloaded.SafeInvoke(null, new ReloadEngineEventArgs(ReloadEvent.SignalReloadDone));
        }

        /// <summary>
        /// Reloads the malware detection database of the scan engine (<b>reload-engine</b>) with a given directory.
        /// The directory given normally contains the new malware detection database when using the signal reload feature.
        /// This causes all running <see cref="Scanner"/> instances to release the scan engine.
        /// Subsequent use of the <see cref="Scanner"/> instances throws <see cref="InvalidOperationException"/>
        ///  if not indicated otherwise by the <see cref="ReloadEvent"/>.
        /// </summary>
        public static void ReloadEngine()
        {
            EngineReloaded.SafeInvoke(null, new ReloadEngineEventArgs(ReloadEvent.ReloadStarted));

            Status status = Status.Success;
            // Requires a prior successful Initialize; otherwise globalInitProperties is null and
            // this throws before any engine change.
            using (var reloadHelper = new EngineReloadHelper(globalInitProperties.EngineDirectoryPath))
            {
                reloadHelper.MoveEngineFiles();

                // Works on a shallow copy so the stored properties keep their original directories
                // after the reload.
                var globalInitProps = globalInitProperties.Clone();
                globalInitProps.EngineDirectoryPath = reloadHelper.MovedDirectory;
                globalInitProps.VdfsDirectoryPath = reloadHelper.MovedDirectory;

                // Runs inside the using block so the moved files are still present while the
                // engine reloads from them.
                status = ReloadEngine(globalInitProps);
            }

            // Scanner reload events are raised under the global scanner mutex so scanners do not
            // run while they are released or reinitialized.
            Scanner.globalMutex.WaitOne();
            if (status != Status.Success)
            {
                // On failure scanners are told to release the engine; EngineReloaded gets
                // SignalReloadDone either way.
                Scanner.EngineReload.SafeInvoke(null, new ReloadEngineEventArgs(ReloadEvent.ReleaseScannerForEngineReload));
            }
            else
            {
                Scanner.EngineReload.SafeInvoke(null, new ReloadEngineEventArgs(ReloadEvent.ReinitializeScanner));
            }
            EngineReloaded.SafeInvoke(null, new ReloadEngineEventArgs(ReloadEvent.SignalReloadDone));
            Scanner.globalMutex.ReleaseMutex();
        }

        /// <summary>
        /// Reloads the malware detection database of the scan engine (<b>reload-engine</b>) with a given directory.
        /// The directory given normally contains the new malware detection database when using the signal reload feature.
        /// Paths to VDFs and engine need to be in the property, key filename is optional.
        /// This method may only be called by the single background process 
        /// that should have been setup previoulsy.
        /// </summary>
        public static Status ReloadEngine(SavapiGlobalInitProperties globalInitProps)
        {
            var initProps = new GlobalInitProperties();
            initProps.ProgramType = globalInitProps.ProductId;
            // API version 0.0 is sent here, unlike Initialize, which sends the versions from the
            // properties.
            initProps.ApiMajorVersion = 0;
            initProps.ApiMinorVersion = 0;
            initProps.EngineDirectoryPath = globalInitProps.EngineDirectoryPath;
            initProps.VdfDirectoryPath = globalInitProps.VdfsDirectoryPath;
            initProps.KeyFileName = globalInitProps.KeyFileName;

            return NativeMethods.SAVAPI_reload_engine_ex(ref initProps);
        }

        /// <summary>
        /// Uninitializes the global SAVAPI environment. This method must be called when no 
        /// <see cref="Scanner"/> instances are used anymore and are all disposed.
        /// </summary>
        public static void Uninitialize()
        {
            // The mutex is null when OnAccessCreateScanners never ran; otherwise the uninit
            // callbacks still take it, so it is disposed after them.
            if (oaInitialized)
            {
                CheckResult(NativeMethods.SAVAPI_OA_uninitialize());
                onAccessPtrScannersMutex?.Dispose();
                oaInitialized = false;
            }

            if (apcInitialized)
            {
                CheckResult(NativeMethods.SAVAPI_APC_uninitialize());
                apcInitialized = false;
            }

            // Teardown runs in reverse order of Initialize: on-access, then Protection Cloud, then
            // the core engine, and only then the library is freed.
            CheckResult(NativeMethods.SAVAPI_uninitialize());
            globalInitProperties = null;

            if (savapiModuleHandle != IntPtr.Zero)
            {
                NativeMethods.FreeLibrary(savapiModuleHandle);
                savapiModuleHandle = IntPtr.Zero;
            }

            Scanner.DisposeSyncStructures();
        }

        /// <summary>
        /// Instantiates a new <see cref="Scanner"/> object.
        /// The new instance is returned with all global options already set.
        /// </summary>
        public static Scanner CreateScanner()
        {
            return new Scanner();
        }

        /// <summary>
        /// Private and not called within this class.
        /// </summary>
        private static Scanner CreateScanner(IntPtr savapi_fd)
        {
            return new Scanner(ref savapi_fd);
        }

        #region Logging

        /// <summary>
        /// Gets an occurring SAVAPI logger message.
        /// </summary>
        public static event EventHandler<LoggerEventArgs> OnLoggerMessage
        {
            add
            {
                // The first subscriber also registers the native log callback.
                AddLoggerEventHandler(value);
            }

            remove
            {
                RemoveLoggerEventHandler(value);
            }
        }

        /// <summary>
        /// Used to set the logger level that the SAVAPI will be filtering with on events filteration
        /// only events that are same as the arg or higher (example if the logger is set to <see cref="LoggingLevel.Warning"/> a <see cref="LoggerEventArgs.LoggingLevel"/>).
        /// which is set to <see cref="LoggingLevel.Error"/> will pass the filteration cause <see cref="LoggingLevel.Error"/> is higher than <see cref="LoggingLevel.Warning"/>)
        /// </summary>
        public static LoggingLevel LogLevel
        {
            get
            {
                return logLevel;
            }

            set
            {
                // Re-registration runs only on a real change. Setting a level before anyone
                // subscribes passes a null callback to native code.
                if (logLevel == value)
                {
                    return;
                }

                logLevel = value;

                RegisterLoggerCallback();
            }
        }

        private static void RegisterLoggerCallback()
        {
            // Passes the current level so the native side filters messages before they reach
            // managed code.
            Savapi.CheckResult(NativeMethods.SAVAPI_set_log_callback(logCallback, LogLevel, 0));
        }

        /// <summary>
        /// Native code may call this from its own threads; events are raised with a null sender.
        /// </summary>
        private static void LoggerCallback(LoggingLevel loggingLevel, string loggingMessage, IntPtr userData)
        {
            onLoggerMessage.SafeInvoke(null, new LoggerEventArgs(loggingLevel, loggingMessage));
        }

        private static void RemoveLoggerEventHandler(EventHandler<LoggerEventArgs> value)
        {
            if (onLoggerMessage != null)
            {
                // The native callback stays registered even after the last handler is removed.
                onLoggerMessage -= value;
            }
        }

        private static void AddLoggerEventHandler(EventHandler<LoggerEventArgs> value)
        {
            // Registers only on the first subscriber; after all handlers leave and one subscribes
            // again, this registers once more.
            if (onLoggerMessage == null)
            {
                logCallback = LoggerCallback;
                RegisterLoggerCallback();
            }

            onLoggerMessage += value;
        }

        #endregion Logging

        #region Checks

        /// <summary>
        /// This method is used to check the SAVAPI result and throws an exception (<see cref="SavapiException"/>) if the
        /// result is not success (<see cref="Status.Success"/>) and the status is not <see cref="Status.Busy"/>.
        /// </summary>
        /// <param name="status">The result to check.</param>
        /// <exception cref="SavapiException">If the result is not success (<see cref="Status.Success"/>)
        /// and the status is not <see cref="Status.Busy"/>.</exception>
        internal static void CheckResult(Status status)
        {
            if (status != Status.Success)
            {
                // Every non-success status is logged, including Busy, which does not throw.
                LoggingHelper.TraceMessage("Master throw CheckResult: " + status.ToString());

                // Busy counts as success for callers of this method.
                if (status != Status.Busy)
                {
                    throw new SavapiException(status);
                }
            }
        }
        /// <summary>
        /// Strict form: any non-success status, Busy included, throws.
        /// </summary>
        internal static void CheckResultEx(Status status)
        {
            if (status != Status.Success)
            {
                LoggingHelper.TraceMessage("Master throw CheckResult: " + status.ToString());
                throw new SavapiException(status);
            }
        }

        #endregion Checks

        /// <summary>
        /// Extracts the malware names and weights database to a directory.
        /// </summary>
        /// <param name="directory">Directory to write the files to.</param>
        public static void ExtractMalwareNames(string directory)
        {
            CheckResult(NativeMethods.SAVAPI_extract_malware_names(directory));
        }

        /// <summary>
        /// Gets the file path of the malware names and weights (<b>.malnames</b>) file to be used with <see cref="ExtractMalwareNames"/>.
        /// </summary>
        /// <returns>The file path or <c>null</c> if none could be retrieved.</returns>
        public static string GetMalwareNamesFile()
        {
            // Uses a temporary scanner only to read an option; new never yields null, so the null
            // check never fails.
            using (var scanner = CreateScanner())
            {
                if (scanner != null)
                {
                    return scanner.Options.SavapiGetString(SavapiNET.Options.SAVAPI_OPTION_MALWARE_NAMES_FILE);
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the expiration date of the key file as string with format <i>yyyyMMdd</i>.
        /// </summary>
        /// <returns>The key expiration date or <c>null</c> if none can be retrieved.</returns>
        public static string GetKeyExpiration()
        {
            // Any failure, including an uninitialized engine, yields null instead of an exception.
            try
            {
                using (var scanner = CreateScanner())
                {
                    if (scanner != null)
                    {
                        return scanner.Options.SavapiGetString(SavapiNET.Options.SAVAPI_OPTION_EXPIRE);
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Gets the current version of the SAVAPI.NET and SavapiSDK 
        /// </summary>
        public static Version Version
        {
            get
            {
                SAVAPI_version version = new SAVAPI_version();
                CheckResult(NativeMethods.SAVAPI_get_version(ref version));
                // Native version fields are cast to int; a value above int.MaxValue turns negative
                // and makes Version throw.
                return new Version((int)version.major, (int)version.minor, (int)version.build_major, (int)version.build_minor);
            }
        }

        /// <summary>
        /// Retrieves the version of the Engine, AVLEngine and vdf that are currently used 
        /// </summary>
        public static string EngineVersion
        {
            get
            {
                SAVAPI_version avEngine_version = new SAVAPI_version();
                SAVAPI_version minAvEngine_version = new SAVAPI_version();
                SAVAPI_version vdf_version = new SAVAPI_version();

                CheckResult(NativeMethods.SAVAPI_engine_versions_get(ref avEngine_version, ref minAvEngine_version, ref vdf_version));

                Version avEngineVersion = new Version((int)avEngine_version.major, (int)avEngine_version.minor, (int)avEngine_version.build_major, (int)avEngine_version.build_minor);
                Version avllEngineVersion = new Version((int)minAvEngine_version.major, (int)minAvEngine_version.minor, (int)minAvEngine_version.build_major, (int)minAvEngine_version.build_minor);
                Version vdfVersion = new Version((int)vdf_version.major, (int)vdf_version.minor, (int)vdf_version.build_major, (int)vdf_version.build_minor);

                // Produces three lines, labeled Engine version, Engine pack and VDF version.
                return $"Engine version: {avEngineVersion}{Environment.NewLine}Engine pack: {avllEngineVersion}{Environment.NewLine}VDF version: {vdfVersion}";
            }
        }
    }
}
