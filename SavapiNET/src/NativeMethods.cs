using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SavapiNET
{
    /// <summary>
    /// Receives a log message of the SDK.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    internal delegate void LogCallback(LoggingLevel loggingLevel, string loggingMessage, IntPtr userData);

    /// <summary>
    /// Receives an OnAccess scanner instance that the SDK creates or destroys.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int OnAccessInstanceCallback(IntPtr savapi_fd);

    /// <summary>
    /// The SDK function that sets the report information of the file under APC scan.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int ApcSetReportInfo(IntPtr savapiInstance, ref ApcReportData reportData);

    /// <summary>
    /// Receives the callbacks of a <c>savapi instance</c> during a scan.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int ScanCallback(ref CallbackData callbackData);

    /// <summary>
    /// The functions of savapi.dll and kernel32.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// A bare module name, so the loader resolves it by its usual search. If a savapi.dll was
        /// already loaded by full path, that copy is the one these imports bind to.
        /// </summary>
        private const string SavapiDll = "savapi.dll";

        /// <summary>
        /// Returns IntPtr.Zero on failure. SetLastError lets Marshal.GetLastWin32Error read the
        /// cause. The path is marshalled in the ANSI code page.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern IntPtr LoadLibrary(string fileName);

        /// <summary>
        /// Each successful LoadLibrary needs exactly one FreeLibrary. The module unloads only when
        /// its count reaches zero.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool FreeLibrary(IntPtr module);

        /// <summary>
        /// The struct is passed by reference, so its managed layout must match the native one field
        /// for field.
        /// </summary>
        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Status SAVAPI_initialize(ref GlobalInitProperties initProperties);

        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Status SAVAPI_uninitialize();

        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Status SAVAPI_reload_engine();

        /// <summary>
        /// Same struct as initialization, so a reload can take new folders or settings.
        /// </summary>
        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Status SAVAPI_reload_engine_ex(ref GlobalInitProperties initProperties);

        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Status SAVAPI_APC_initialize(ref ApcInitData initData);

        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Status SAVAPI_APC_uninitialize();

        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Status SAVAPI_OA_initialize(ref OnAccessInitData initData);

        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Status SAVAPI_OA_uninitialize();

        /// <summary>
        /// The SDK calls both delegates later: the init one while creating instances, the uninit
        /// one during Uninitialize. Both must stay referenced until then, or the collector may free
        /// the marshalled thunks.
        /// </summary>
        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Status SAVAPI_OA_create_instances(OnAccessInstanceCallback initCallback, OnAccessInstanceCallback uninitCallback);

        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Status SAVAPI_OA_start_scan();

        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Status SAVAPI_OA_stop_scan();

        /// <summary>
        /// The delegate must stay referenced for as long as the SDK may log, not just for this
        /// call.
        /// </summary>
        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Status SAVAPI_set_log_callback(LogCallback callback, LoggingLevel level, int userData);

        /// <summary>
        /// Filled in by the SDK; the caller supplies zeroed storage.
        /// </summary>
        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Status SAVAPI_get_version(ref SAVAPI_version version);

        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Status SAVAPI_engine_versions_get(ref SAVAPI_version engineVersion, ref SAVAPI_version minEngineVersion, ref SAVAPI_version vdfVersion);

        /// <summary>
        /// The folder path is converted to the ANSI code page. Characters outside it do not survive
        /// the conversion.
        /// </summary>
        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern Status SAVAPI_extract_malware_names(string directory);

        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern Status SAVAPI_global_set(GlobalOptions option, string value);

        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Status SAVAPI_create_instance(ref IntPtr savapiInstance);

        /// <summary>
        /// Passed by reference so the SDK can update the caller's handle variable.
        /// </summary>
        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Status SAVAPI_release_instance(ref IntPtr savapiInstance);

        /// <summary>
        /// One registration per callback type. The delegate must outlive every scan on this
        /// instance.
        /// </summary>
        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Status SAVAPI_register_callback(IntPtr savapiInstance, CallbackTypes type, ScanCallback callback);

        /// <summary>
        /// The file name is marshalled as ANSI, like the other string arguments here.
        /// </summary>
        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern Status SAVAPI_scan(IntPtr savapiInstance, string fileName);

        /// <summary>
        /// On entry length is the buffer capacity. When that is too small, the engine reports the
        /// length it needs and the read is repeated, as the 32-character case in the option tests
        /// shows.
        /// </summary>
        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern Status SAVAPI_get(IntPtr savapiInstance, Options option, StringBuilder buffer, ref uint length);

        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern Status SAVAPI_set(IntPtr savapiInstance, Options option, string value);

        /// <summary>
        /// Both pointers are outputs that the SDK writes.
        /// </summary>
        [DllImport(SavapiDll, CallingConvention = CallingConvention.Cdecl)]
        internal static extern Status SAVAPI_get_fops(IntPtr savapiInstance, ref IntPtr fops, ref IntPtr fopsContext);
    }
}
