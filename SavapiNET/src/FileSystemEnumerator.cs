using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace SavapiNET
{
    internal class FileSystemEnumerator
    {
        private bool _scanWasAborted;
        private bool _enumCompleted;
        private int _currentIndex;

        private Action<string> _actionToBeTaken;

        // When something happens while enumerating the contents, this can handle it
        private Action<Exception> _onErrorAction;

        private Thread _scanningThread;

        public void AbortEnumerating()
        {
            _scanWasAborted = true;
        }

        /// <summary>
        /// The action runs once per file path; exceptions from it, and from listing folders, go to
        /// errorAction so one failure does not stop the walk.
        /// </summary>
        public void Enumerate(string directory, Action<string> action, Action<Exception> errorAction, string searchPattern)
        {
            _actionToBeTaken = action;
            _onErrorAction = errorAction;
            // Cleared at the start so a previous AbortEnumerating does not stop a new walk.
            _scanWasAborted = false;

            // Logging must never stop the scan, so any exception from tracing is swallowed.
            try
            {
                if (directory != null)
                    LoggingHelper.TraceMessage(directory);
            }
            catch (Exception) { }
            EnumerateDirectoryWithAbort(directory, searchPattern);
        }

        /// <summary>
        /// Goes through a directory and its sub-directories and aborts when the scan should be aborted.
        /// </summary>
        /// <param name="directoryPath">The root directory to start with the search.</param>
        /// <param name="searchPattern">File pattern to search for. Several patterns can be separated by '|'.</param>
        private void EnumerateDirectoryWithAbort(string directoryPath, string searchPattern)
        {
            // Checked on entry to each recursion level so an abort cuts off the remaining folders
            // quickly.
            if (_scanWasAborted)
                return;

            //Go through the files of the first directory.
            foreach (var filePath in TryGetFiles(directoryPath, searchPattern).Where(filePath => !_scanWasAborted))
            {
                if (_scanWasAborted)
                    break;
                try
                {
                    _actionToBeTaken(filePath);
                }
                catch (Exception e)
                {
                    // One failing file is reported and skipped; the loop carries on with the next
                    // one.
                    _onErrorAction(e);
                }
            }

            //Go through all the subdirectories within this directory
            foreach (string subDirectory in TryGetDirectories(directoryPath))
            {
                // An abort also stops the descent into the remaining sibling folders.
                if (_scanWasAborted)
                    return;
                EnumerateDirectoryWithAbort(subDirectory, searchPattern);
            }
        }

        /// <summary>
        /// Gets the files of a directory and catches every exception, so that loop can continue.
        /// </summary>
        /// <param name="directory">The directory to get the files from.</param>
        /// <param name="searchPattern">File pattern to search for. Several patterns can be separated by '|'.</param>
        private IEnumerable<string> TryGetFiles(string directory, string searchPattern)
        {
            try
            {
                // A null or empty pattern lists every file in the folder.
                if (string.IsNullOrEmpty(searchPattern))
                    return Directory.GetFiles(directory);

                // Each part of a pattern such as "*.exe|*.dll" is searched on its own and the
                // results joined; a file that matches two parts is listed twice.
                if (searchPattern.Contains('|'))
                {
                    var allFiles = new List<string>();
                    foreach (var s in searchPattern.Split('|'))
                    {
                        if (_scanWasAborted)
                            break;
                        var files = Directory.GetFiles(directory, s);
                        allFiles.AddRange(files);
                    }
                    // On abort the files found so far are still returned.
                    return allFiles;
                }
                else
                    return Directory.EnumerateFiles(directory, searchPattern);
            }
            catch (Exception ex)
            {
                // A folder that cannot be read yields no files instead of ending the walk.
                _onErrorAction(ex);
            }

            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Gets the sub-directories of a directory and catches every exception,
        /// so that the loop can continue.
        /// </summary>
        /// <param name="directory">The directory to get the sub-directories from.</param>
        private IEnumerable<string> TryGetDirectories(string directory)
        {
            try
            {
                return Directory.GetDirectories(directory);
            }
            catch (Exception ex)
            {
                // An unreadable folder gives no subfolders, so its branch is skipped.
                _onErrorAction(ex);
            }

            return Enumerable.Empty<string>();
        }
    }
}
