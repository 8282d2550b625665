using System;
using System.Runtime.InteropServices;

namespace SavapiNET
{
    /// <summary>
    /// The global initialization data passed to <c>SAVAPI_initialize</c> and <c>SAVAPI_reload_engine_ex</c>.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct GlobalInitProperties
    {
        public uint ProgramType;
        public uint ApiMajorVersion;
        public uint ApiMinorVersion;
        public string EngineDirectoryPath;
        public string VdfDirectoryPath;
        public string KeyFileName;
    }

    /// <summary>
    /// The initialization data of the OnAccess scan environment.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct OnAccessInitData
    {
        public uint scmPendingTime;
        public uint threadsNumber;
    }

    /// <summary>
    /// The initialization data of the Protection Cloud.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct ApcInitData
    {
        public ApcScanMode ScanMode;
        public string LibraryPath;
        public string CertificatePath;
        public uint BlackoutRetries;
        public uint BlackoutTimeout;
    }

    /// <summary>
    /// A version as the SDK returns it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SAVAPI_version
    {
        public uint major;
        public uint minor;
        public uint build_major;
        public uint build_minor;
    }

    /// <summary>
    /// The data of a callback from the SDK: its type and a pointer to the data of that type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CallbackData
    {
        public CallbackTypes Type;
        public CallbackDataUnion Data;
    }

    /// <summary>
    /// The pointer of <see cref="CallbackData"/>; which one is valid depends on <see cref="CallbackData.Type"/>.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct CallbackDataUnion
    {
        [FieldOffset(0)]
        public IntPtr FileStatus;
        [FieldOffset(0)]
        public IntPtr Error;
        [FieldOffset(0)]
        public IntPtr ApcScan;
    }

    /// <summary>
    /// The OS information about a file.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct FileDetails
    {
        /// <summary>
        /// The path of the file.
        /// </summary>
        public string FileName;
    }

    /// <summary>
    /// The content of a FILE_STATUS callback.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct FileStatusData
    {
        /// <summary>
        /// The path of the scanned file.
        /// </summary>
        public string FileName;

        /// <summary>
        /// The scan answer: 0 = clean, 1 = infected.
        /// </summary>
        public int ScanAnswer;

        /// <summary>
        /// The name of the malware found, <c>null</c> if the file is clean.
        /// </summary>
        public string MalwareName;
    }

    /// <summary>
    /// The content of an ERROR_REPORT callback.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ErrorData
    {
        /// <summary>
        /// The severity, which tells the enum of <see cref="Code"/>.
        /// </summary>
        public ErrorLevel ErrorLevel;

        /// <summary>
        /// A <see cref="Status"/>, <see cref="ScanWarnings"/> or <see cref="ScanInfo"/>, by <see cref="ErrorLevel"/>.
        /// </summary>
        public int Code;
    }

    /// <summary>
    /// The report information an APC handler gives with <see cref="ApcScanData.SetReportInfo"/>.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ApcReportData
    {
        /// <summary>
        /// The scan answer: 0 = clean, 1 = infected.
        /// </summary>
        public int ScanAnswer;

        /// <summary>
        /// The name of the malware found.
        /// </summary>
        public string MalwareName;
    }
}
