using System;

namespace SavapiNET
{
    /// <summary>
    /// Extension for EventHandler, so that an event handler
    /// can be called safely (i.e. regardless of a registered
    /// event / callback or not).
    /// </summary>
    public static class EventHandlerExtensions
    {
        /// <summary>
        /// Invokes the event handler safely, so that if no subscriber
        /// is present it will not crash because of a NullReferenceException
        /// or similiar.
        /// </summary>
        /// <param name="evt">The handler to be invoked safely.</param>
        /// <param name="sender">The object that calls it, i.e. "this".</param>
        /// <param name="e">The EventArgs to be provided in this event handler.</param>
        public static void SafeInvoke<T>(this EventHandler<T> evt, object sender, T e) where T : EventArgs
        {
            // A null delegate means no subscriber, so the event is skipped without throwing.
            if (evt != null)
                evt(sender, e);
        }
    }
}
