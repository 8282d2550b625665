using System;

namespace SavapiNET
{
    /// <summary>
    /// Provides event arguments for logging.
    /// </summary>
    public class LoggerEventArgs : EventArgs
    {
        /// <summary>
        /// Returns the log message.
        /// </summary>
        public string LogMessage { get; private set; }

        /// <summary>
        /// Gets the logging level.
        /// </summary>
        public LoggingLevel LogLevel { get; private set; }

        /// <summary>
        /// Initializes the logger event arguments.
        /// </summary>
        /// <param name="logLevel">The log level i.e. error or debug.</param>
        /// <param name="logMessage">the log message.</param>
        public LoggerEventArgs(LoggingLevel logLevel, string logMessage)
        {
            // Both values are set once here and cannot be changed afterwards.
            LogLevel = logLevel;
            LogMessage = logMessage;
        }
    }
}
