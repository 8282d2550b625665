using System;
using System.Runtime.InteropServices;

namespace SavapiNET
{
    /// <summary>
    /// Describes the content of an APC_SCAN callback. It provides
    /// the data structure ApcScanData for handling the actions
    /// after receiving the callback.
    /// </summary>
    public class ApcScanEventArgs : EventArgs
    {
        /// <summary>
        /// Provides some information about the file that has currently
        /// been found. New infection information can be applied by
        /// calling SetReportInfo.
        /// </summary>
        public ApcScanData ApcScanData { get; private set; }

        /// <summary>
        /// The result the APC handler sets. Here you can control what the engine should
        /// do with the object that was detected.
        /// </summary>
        public ApcScanResult ApcScanResult { get; set; }

        /// <summary>
        /// Initializes the ScanEventArgs.
        /// </summary>
        /// <param name="callbackData">The delivered callback information by the SDK.</param>
        internal ApcScanEventArgs(CallbackData callbackData)
        {
            // Only APC_SCAN callbacks carry a pointer to this struct; marshalling another
            // callback's data as ApcScanData would read the wrong memory layout.
            if (callbackData.Type != CallbackTypes.ApcScan)
            {
                throw new ArgumentException();
            }

            // PtrToStructure copies the native data into a managed struct, so the layout of
            // ApcScanData must match the SDK's struct field for field, including the private
            // pointers.
            ApcScanData = (ApcScanData)Marshal.PtrToStructure(
                callbackData.Data.ApcScan, typeof(ApcScanData));
        }
    }
}
