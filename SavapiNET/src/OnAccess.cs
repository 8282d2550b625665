using System;

namespace SavapiNET
{
    /// <summary>
    /// The OnAccess scan environment of <see cref="Savapi"/>.
    /// </summary>
    public class OnAccess
    {
    }

    /// <summary>
    /// Pairs an OnAccess scanner instance of the SDK with the scanner kept for it.
    /// </summary>
    internal class OnAccessPtrScanners
    {
        /// <summary>
        /// The OnAccess scanner instance of the SDK.
        /// </summary>
        public IntPtr savapi_fd;

        /// <summary>
        /// The scanner kept for the instance.
        /// </summary>
        public Scanner scanner;
    }
}
