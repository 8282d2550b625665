using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using Setup;

namespace SavapiNET
{
    /// <summary>
    /// This class provides some methods for logging.
    /// </summary>
    public static class LoggingHelper
    {
        private static String per_machine_user_appdata_directory;

        /// <summary>
        /// Gets the name of linked property.
        /// </summary>
        /// <returns>The property name.</returns>
        public static string GetPropertyName()
        {
            // Frame 1 is the caller, so this must be called straight from a property accessor;
            // being inlined would shift the frame.
            StackFrame frame = new StackFrame(1);
            // Removing the first four characters turns accessor names like "get_Name" or
            // "set_Name" into "Name"; a name shorter than four characters throws.
            return frame.GetMethod().Name.Substring(4);
        }

        /// <summary>
        /// Writes a trace message.
        /// </summary>
        /// <param name="message">The text to be written.</param>
        /// <param name="memberName">The method or property name directly.</param>
        /// <param name="sourceFilePath">The path to the source file.</param>
        /// <param name="sourceLineNumber">The first source code line.</param>
        public static void TraceMessage(
            string message,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0
            )
        {
            // Only the member name and message are logged; the file path and line number are
            // accepted but not used.
            LoggerEngine.Write(memberName, message);
        }


        /// <summary>
        /// Opens the debug log file in the application data directory if it is not open yet.
        /// </summary>
        public static void OpenLogger()
        {
            // Any failure, including a missing registry key, is swallowed, so the logger simply
            // stays closed.
            try
            {
                string path = Path.Combine(LoggingHelper.AppData, "debugEngine.log");
                if (!LoggerEngine.IsOpen)
                    LoggerEngine.Open(path, false);
            }
            catch (Exception)
            { }
        }

        public static string AppData
        {
            get
            {
                // The path is read from the registry once and cached for the life of the process.
                if (per_machine_user_appdata_directory == null)
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(
                        string.Format(@"Software\{0}\{1}", LabelSetup.CompanyName, LabelSetup.LabelName)))
                    {
                        if (key != null)
                        {
                            // A missing AppDataPath value becomes an empty string, which makes the
                            // result a relative path of just the label name.
                            per_machine_user_appdata_directory = Path.Combine(
                                (string)key.GetValue("AppDataPath", ""),
                                LabelSetup.LabelName);
                        }
                        else
                        {
                            // Throws when the key is absent; nothing is cached, so the next call
                            // looks again.
                            throw new ArgumentException("AppData cannot be found.");
                        }
                    }
                }
                return per_machine_user_appdata_directory;
            }
        }
    }
}
