using System;
using System.IO;

namespace Setup
{
    /// <summary>
    /// Writes the product's debug log: one line for each message, in a plain text file.
    /// </summary>
    public static class LoggerEngine
    {
        private static readonly object syncRoot = new object();
        private static StreamWriter writer;

        /// <summary>
        /// Gets whether the log file is open.
        /// </summary>
        public static bool IsOpen
        {
            get
            {
                return writer != null;
            }
        }

        /// <summary>
        /// Opens the log file, creating its folder if needed.
        /// </summary>
        /// <param name="path">The path of the log file.</param>
        /// <param name="append"><c>true</c> to append to an existing file, <c>false</c> to overwrite it.</param>
        public static void Open(string path, bool append)
        {
            lock (syncRoot)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                writer = new StreamWriter(new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
                writer.AutoFlush = true;
            }
        }

        /// <summary>
        /// Writes a line with the time, the member name and the message; does nothing while the log is closed.
        /// </summary>
        /// <param name="memberName">The method or property that writes.</param>
        /// <param name="message">The text to be written.</param>
        public static void Write(string memberName, string message)
        {
            lock (syncRoot)
            {
                if (writer != null)
                {
                    writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, memberName, message);
                }
            }
        }
    }
}
