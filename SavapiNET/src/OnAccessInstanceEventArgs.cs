using System;

namespace SavapiNET
{
    /// <summary>
    /// Describes an OnAccess scanner instance that the SDK created.
    /// </summary>
    public class OnAccessInstanceEventArgs : EventArgs
    {
        /// <summary>
        /// The scanner for the instance. It starts as a <see cref="Scanner"/> wrapping the instance;
        /// a subscriber may replace it with its own scanner, which is then kept for the instance.
        /// </summary>
        public Scanner scanner;

        /// <summary>
        /// Initializes the event arguments with a scanner wrapping the instance.
        /// </summary>
        /// <param name="savapi_fd">The OnAccess scanner instance of the SDK.</param>
        public OnAccessInstanceEventArgs(ref IntPtr savapi_fd)
        {
            scanner = new Scanner(ref savapi_fd);
        }

        /// <summary>
        /// Initializes the event arguments with the scanner kept for an instance.
        /// </summary>
        /// <param name="scanner">The scanner kept for the instance.</param>
        internal OnAccessInstanceEventArgs(Scanner scanner)
        {
            this.scanner = scanner;
        }
    }
}
