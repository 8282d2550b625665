using System;

namespace SavapiNET
{
    /// <summary>
    /// Describes a step of an engine reload.
    /// </summary>
    public class ReloadEngineEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the step of the engine reload.
        /// </summary>
        public ReloadEvent ReloadEvent { get; private set; }

        /// <summary>
        /// Initializes the event arguments.
        /// </summary>
        /// <param name="reloadEvent">The step of the engine reload.</param>
        public ReloadEngineEventArgs(ReloadEvent reloadEvent)
        {
            ReloadEvent = reloadEvent;
        }
    }
}
