using System;
using System.Threading;

namespace SavapiNET
{
    /// <summary>
    /// Scans files and folders with a <c>savapi instance</c> and raises the callbacks of the SDK as events.
    /// Instances are created with <see cref="Savapi.CreateScanner"/>.
    /// </summary>
    public class Scanner : IDisposable
    {
        /// <summary>
        /// Held by every scan and by <see cref="Savapi.ReloadEngine()"/>, so no scan runs while the scanners
        /// are released or reinitialized.
        /// </summary>
        internal static Mutex globalMutex;

        /// <summary>
        /// Raised by <see cref="Savapi.ReloadEngine()"/> to every scanner made by <see cref="Savapi.CreateScanner"/>.
        /// </summary>
        internal static EventHandler<ReloadEngineEventArgs> EngineReload;

        private readonly object syncRoot = new object();
        private readonly bool ownsInstance;
        private readonly FileSystemEnumerator fileSystemEnumerator = new FileSystemEnumerator();
        private IntPtr savapiInstance;

        /// <summary>
        /// Kept in a field so the delegate handed to native code stays reachable.
        /// </summary>
        private ScanCallback scanCallback;

        /// <summary>
        /// Raised for each scanned file with its result.
        /// </summary>
        public event EventHandler<FileStatusEventArgs> FileStatus;

        /// <summary>
        /// Raised for each error, warning or information of the SDK, and for each failure of a folder scan.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        /// Raised at each stage of the Protection Cloud scan of a file; the handler's
        /// <see cref="ApcScanEventArgs.ApcScanResult"/> goes back to the SDK.
        /// </summary>
        public event EventHandler<ApcScanEventArgs> ApcScan;

        /// <summary>
        /// Gets the options of this scanner.
        /// </summary>
        public SavapiOptions Options { get; private set; }

        /// <summary>
        /// Creates a scanner with a new <c>savapi instance</c> of its own.
        /// </summary>
        internal Scanner()
        {
            ownsInstance = true;
            Options = new SavapiOptions(this);
            CreateInstance();
            EngineReload += OnEngineReload;
        }

        /// <summary>
        /// Creates a scanner for an OnAccess scanner instance of the SDK; the instance stays owned by the SDK.
        /// </summary>
        /// <param name="savapi_fd">The OnAccess scanner instance.</param>
        public Scanner(ref IntPtr savapi_fd)
        {
            Options = new SavapiOptions(this);
            savapiInstance = savapi_fd;
            RegisterCallbacks();
        }

        /// <summary>
        /// Creates the SDK's sync structures used by all scanners.
        /// </summary>
        internal static void CreateSyncStructures()
        {
            globalMutex = new Mutex();
        }

        /// <summary>
        /// Disposes the SDK's sync structures used by all scanners.
        /// </summary>
        internal static void DisposeSyncStructures()
        {
            if (globalMutex != null)
            {
                globalMutex.Dispose();
                globalMutex = null;
            }
        }

        /// <summary>
        /// Locks this scanner against concurrent use of its <c>savapi instance</c>.
        /// </summary>
        public void Lock()
        {
            Monitor.Enter(syncRoot);
        }

        /// <summary>
        /// Releases the lock taken with <see cref="Lock"/>.
        /// </summary>
        public void Release()
        {
            Monitor.Exit(syncRoot);
        }

        /// <summary>
        /// Gets the <c>savapi instance</c> of this scanner.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the instance was released for an engine reload.</exception>
        public IntPtr GetSavapiInstance()
        {
            if (savapiInstance == IntPtr.Zero)
            {
                throw new InvalidOperationException("The scanner has released its SAVAPI instance.");
            }

            return savapiInstance;
        }

        /// <summary>
        /// Scans a file; its result arrives through <see cref="FileStatus"/>, its errors through <see cref="Error"/>.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        /// <exception cref="SavapiException">If the scan fails.</exception>
        public void Scan(string path)
        {
            globalMutex.WaitOne();
            try
            {
                Status status;
                Lock();
                try
                {
                    status = NativeMethods.SAVAPI_scan(GetSavapiInstance(), path);
                }
                finally
                {
                    Release();
                }

                Savapi.CheckResult(status);
            }
            finally
            {
                globalMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Scans the files of a folder and its sub-folders until the walk ends or <see cref="AbortScan"/> is called.
        /// A file that fails and a folder that cannot be read are reported through <see cref="Error"/>.
        /// </summary>
        /// <param name="directory">The folder to scan.</param>
        /// <param name="searchPattern">File pattern to search for. Several patterns can be separated by '|'.</param>
        public void ScanDirectory(string directory, string searchPattern)
        {
            fileSystemEnumerator.Enumerate(directory, Scan,
                ex => Error.SafeInvoke(this, new ErrorEventArgs(new ErrorData { ErrorLevel = ErrorLevel.Error }, ex)),
                searchPattern);
        }

        /// <summary>
        /// Aborts a running <see cref="ScanDirectory"/>.
        /// </summary>
        public void AbortScan()
        {
            fileSystemEnumerator.AbortEnumerating();
        }

        /// <summary>
        /// Releases the <c>savapi instance</c> if this scanner owns it.
        /// </summary>
        public void Dispose()
        {
            if (ownsInstance)
            {
                EngineReload -= OnEngineReload;
                ReleaseInstance();
            }

            savapiInstance = IntPtr.Zero;
        }

        private void CreateInstance()
        {
            Savapi.CheckResult(NativeMethods.SAVAPI_create_instance(ref savapiInstance));
            RegisterCallbacks();
        }

        private void ReleaseInstance()
        {
            if (savapiInstance != IntPtr.Zero)
            {
                Savapi.CheckResult(NativeMethods.SAVAPI_release_instance(ref savapiInstance));
            }
        }

        private void RegisterCallbacks()
        {
            scanCallback = OnCallback;
            foreach (CallbackTypes type in Enum.GetValues(typeof(CallbackTypes)))
            {
                Savapi.CheckResult(NativeMethods.SAVAPI_register_callback(savapiInstance, type, scanCallback));
            }
        }

        /// <summary>
        /// Releases the instance when the engine reload failed; takes a new one and sets the changed
        /// options again when it succeeded.
        /// </summary>
        private void OnEngineReload(object sender, ReloadEngineEventArgs e)
        {
            Lock();
            try
            {
                if (e.ReloadEvent == ReloadEvent.ReleaseScannerForEngineReload)
                {
                    ReleaseInstance();
                }
                else if (e.ReloadEvent == ReloadEvent.ReinitializeScanner)
                {
                    ReleaseInstance();
                    CreateInstance();
                    Options.Reload();
                }
            }
            finally
            {
                Release();
            }
        }

        private int OnCallback(ref CallbackData callbackData)
        {
            switch (callbackData.Type)
            {
                case CallbackTypes.FileStatus:
                    FileStatus.SafeInvoke(this, new FileStatusEventArgs(callbackData));
                    break;
                case CallbackTypes.ErrorReport:
                    Error.SafeInvoke(this, new ErrorEventArgs(callbackData));
                    break;
                case CallbackTypes.ApcScan:
                    var apcScanEventArgs = new ApcScanEventArgs(callbackData);
                    ApcScan.SafeInvoke(this, apcScanEventArgs);
                    return (int)apcScanEventArgs.ApcScanResult;
            }

            return 0;
        }
    }
}
