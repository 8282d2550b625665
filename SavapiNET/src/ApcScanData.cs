using System;
using System.Runtime.InteropServices;

namespace SavapiNET
{
    /// <summary>
    /// This struct is passed to the APC handler when an APC_SCAN
    /// callback is found. It comes directly from the SDK.
    /// </summary>
    public struct ApcScanData
    {
        /// <summary>
        /// This struct provides the OS information about a file.
        /// </summary>
        public FileDetails FileDetails;

        /// <summary>
        /// Contains the stage the scan of the file is in.
        /// </summary>
        public ApcScanStage Stage;

        /// <summary>
        /// This is the hash of this file as delivered by the SDK.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string Hash;

        /// <summary>
        /// This is the risk rating level for this file
        /// </summary>
        public int RiskRatingLevel;

        /// <summary>
        /// Contains the native pointer to the file operations (FOPS).
        /// </summary>
        private IntPtr FopsHandle;

        /// <summary>
        /// Contains the native pointer to the FOPS context. The file operations
        /// are used by the SDK several times to make access to files to scan.
        /// </summary>
        private IntPtr FopsContext;

        /// <summary>
        /// This is a bit mask containing common flags like APC_DELETE or APC_PARTIALLY_VDF.
        /// </summary>
        public uint Flags;

        /// <summary>
        /// Contains the SAVAPI instance which was delivered by the SAPI_ApcScan callback.
        /// It is used to set the report information (i.A. the infection name).
        /// </summary>
        public IntPtr SavapiInstance;

        /// <summary>
        /// Contains the native function that is invoked to set the report information
        /// for the SAVAPI instance.
        /// </summary>
        private ApcSetReportInfo SetReportInfoHandle;

        /// <summary>
        /// This method is called by APC handlers to set the report information
        /// of the scanned file. The method comes directly from the SDK.
        /// </summary>
        /// <param name="reportData">Contains all information about the infection.</param>
        /// <returns></returns>
        public int SetReportInfo(ref ApcReportData reportData)
        {
            // The SDK needs the instance that came with this callback, so a report set here
            // applies to the file currently being scanned.
            return this.SetReportInfoHandle(this.SavapiInstance, ref reportData);
        }

        /// <summary>
        /// Opens a file stream representing the file that is currently scanned.
        /// </summary>
        /// <returns></returns>
        public ScannedFileStream GetScannedFileStream()
        {
            // The stream is built on the handle and context the SDK passed with this callback, so
            // it reads the file under scan through the SDK rather than reopening it by path.
            return new ScannedFileStream(this.SavapiInstance, this.FopsHandle, this.FopsContext);
        }
    }
}
