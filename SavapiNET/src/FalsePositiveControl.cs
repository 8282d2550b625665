namespace SavapiNET
{
    /// <summary>
    /// Sets up the false positive control.
    /// </summary>
    public class FalsePositiveControl
    {
        /// <summary>
        /// Sets the timeout the SDK waits before retrying acquiring a lock on the
        /// object to scan. It only takes effect when the file is actually locked.
        /// </summary>
        public uint BlackoutTimeout
        {
            set
            {
                // This writes a process-wide SDK option, so it affects every scanner in the
                // process and not just the instance this object belongs to.
                Savapi.globalOptions.FpcBlackoutTimeout = value;
            }
        }

        /// <summary>
        /// Sets the number of times that the SDK tries to lock the file to
        /// scan it. The SDK waits, after each try, the number of
        /// milliseconds specified by the blackout timeout.
        /// </summary>
        public uint BlackoutRetries
        {
            set
            {
                // Also global; the total wait before giving up on a locked file is roughly retries
                // times the blackout timeout.
                Savapi.globalOptions.FpcBlackoutRetries = value;
            }
        }
    }
}
