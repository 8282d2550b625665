using System;
using System.Runtime.InteropServices;

namespace SavapiNET
{
    /// <summary>
    /// Describes the content of a FILE_STATUS callback.
    /// </summary>
    public class FileStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the FILE_STATUS information provided from the SDK.
        /// </summary>
        public FileStatusData FileStatusData { get; private set; }

        /// <summary>
        /// Initializes the FILE_STATUS event arguments class.
        /// </summary>
        /// <param name="callbackData">The delivered callback information from the SDK.</param>
        internal FileStatusEventArgs(CallbackData callbackData)
        {
            if (callbackData.Type != CallbackTypes.FileStatus)
            {
                throw new ArgumentException();
            }

            // The native data is copied into a managed struct, so the args stay valid after the
            // callback returns.
            FileStatusData = (FileStatusData)Marshal.PtrToStructure(callbackData.Data.FileStatus, typeof(FileStatusData));
        }

        internal FileStatusEventArgs(FileStatusData fileStatus)
        {
            // Used when the status data is already managed, so no marshalling is needed.
            FileStatusData = fileStatus;
        }
    }
}
