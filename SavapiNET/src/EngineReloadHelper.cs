using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace SavapiNET
{
    /// <summary>
    /// Manages movable parts of the SDK (VDFs, ICDs). Can unload and reload them. Used to prepare update.
    /// </summary>
    public sealed class EngineReloadHelper : IDisposable
    {
        private readonly string engineDirectory;
        private string movedEngineDirectory;

        private int retryTimes;
        private int delayOnRetry;

        /// <summary>
        /// Initiating constructor.
        /// </summary>
        /// <param name="engineDirectory">Directory where SDK resides (and will reside after update).</param>
        public EngineReloadHelper(string engineDirectory)
        {
            this.engineDirectory = engineDirectory;
            //Specify retry policy used by MoveWithRetry
            retryTimes = 5;
            delayOnRetry = 1000;
        }

        /// <summary>
        /// Returns the temporary directory containing VDF files moved from Engine directory.
        /// Null if <see cref="MoveEngineFiles"/> was never called
        /// </summary>
        public string MovedDirectory
        {
            get { return movedEngineDirectory; }
        }

        /// <summary>
        /// Removes SDK files from Engine directory.
        /// </summary>
        /// <exception cref="System.IO.IOException">A file could not be moved.</exception>
        public void MoveEngineFiles()
        {
            // The subfolder lives inside the engine folder and is named by the tick count, so each
            // call makes a new name; it must stay on the same volume for File.Move to work.
            movedEngineDirectory = Path.Combine(engineDirectory, Environment.TickCount.ToString());

            if (!Directory.Exists(movedEngineDirectory))
            {
                Directory.CreateDirectory(movedEngineDirectory);
            }

            // The DAT files are parsed before being moved, since the file lists inside them say
            // which files to move.
            var vdfDat = ParseEngineDatFile(Path.Combine(engineDirectory, "aevdf.dat"));
            var aesetDat = ParseEngineDatFile(Path.Combine(engineDirectory, "aeset.dat"));

            //Move all VDF files and all DAT files
            vdfDat.Files.ForEach(file => MoveWithRetry(Path.Combine(engineDirectory, file), Path.Combine(movedEngineDirectory, file)));
            aesetDat.Files.ForEach(file => MoveWithRetry(Path.Combine(engineDirectory, file), Path.Combine(movedEngineDirectory, file)));

            //Move whatever dat files are available
            MoveIfAvailable("aevdf.dat", engineDirectory, movedEngineDirectory);
            MoveIfAvailable("aeset.dat", engineDirectory, movedEngineDirectory);
            MoveLocalVdfIfAvailable(engineDirectory, movedEngineDirectory);

        }

        /// <summary>
        /// Moves the local vdf's
        /// </summary>
        /// <param name="sourceDirectory"></param>
        /// <param name="destinationDirectory"></param>
        private void MoveLocalVdfIfAvailable(string sourceDirectory, string destinationDirectory)
        {
            // Only the top folder is searched; local VDFs in subfolders stay in place.
            var vdfs = Directory.GetFiles(sourceDirectory, "local*.vdf", SearchOption.TopDirectoryOnly);

            for (var i = 0; i < vdfs.Length; i++)
            {
                var sourceFileFullPath = Path.Combine(sourceDirectory, Path.GetFileName(vdfs[i]));
                string destinationFileFullPath = Path.Combine(destinationDirectory, Path.GetFileName(vdfs[i]));
                MoveWithRetry(sourceFileFullPath, destinationFileFullPath);
            }
        }

        /// <summary>
        /// Moves a file from source to destination directory if it exists, does nothing otherwise
        /// </summary>
        /// <param name="fileName">File name to move (e.g. aevdf.dat)</param>
        /// <param name="sourceDirectory">Source directory - no last backslash</param>
        /// <param name="destinationDirectory">Destination directory - no last backslash</param>
        private void MoveIfAvailable(string fileName, string sourceDirectory, string destinationDirectory)
        {
            var file = Path.Combine(sourceDirectory, fileName);
            if (File.Exists(file))
            {
                MoveWithRetry(file, Path.Combine(destinationDirectory, fileName));
            }
        }


        /// <summary>
        /// Undoes <see cref="MoveEngineFiles"/> by restoring removed SDK back to engine.
        /// Should be called after SDK restart.
        /// </summary>
        /// <exception cref="System.IO.IOException">A file could not be moved.</exception>
        public void UndoMoveEngineFiles()
        {
            // Without an earlier MoveEngineFiles there is no folder to restore from, and a second
            // undo fails here because the field is cleared at the end.
            if (string.IsNullOrEmpty(movedEngineDirectory))
            {
                throw new Exception("MoveEngineFiles was not called.");
            }

            // The DAT files are read from the moved folder, since that is where MoveEngineFiles
            // left them.
            var vdfDat = ParseEngineDatFile(Path.Combine(movedEngineDirectory, "aevdf.dat"));
            var aesetDat = ParseEngineDatFile(Path.Combine(movedEngineDirectory, "aeset.dat"));

            //Move all VDF files and all DAT files
            vdfDat.Files.ForEach(file => MoveWithRetry(Path.Combine(movedEngineDirectory, file), Path.Combine(engineDirectory, file)));
            aesetDat.Files.ForEach(file => MoveWithRetry(Path.Combine(movedEngineDirectory, file), Path.Combine(engineDirectory, file)));
            MoveIfAvailable("aevdf.dat", movedEngineDirectory, engineDirectory);
            MoveIfAvailable("aeset.dat", movedEngineDirectory, engineDirectory);
            MoveLocalVdfIfAvailable(movedEngineDirectory, engineDirectory);

            // Directory.Delete without recursion fails if any file is still left in the moved
            // folder.
            Directory.Delete(movedEngineDirectory);
            // Cleared so a repeated undo throws and a later Dispose does nothing instead of
            // restoring twice.
            movedEngineDirectory = string.Empty;
        }

        /// <summary>
        /// Moves a file retrying if move fails.
        /// </summary>
        /// <exception cref="System.IO.IOException">A file could not be moved.</exception>
        private void MoveWithRetry(string sourceFile, string destFile)
        {
            // A file that is missing is skipped without an error, so absent list entries do not
            // fail the move.
            if (!File.Exists(sourceFile))
            {
                return;
            }

            // With retryTimes at 5 this makes up to 6 tries, waiting 1000 ms after each failed
            // one.
            for (int i = 0; i <= retryTimes; i++)
            {
                try
                {
                    File.Move(sourceFile, destFile);
                }
                catch (IOException)
                {
                    // Only the last failure is rethrown; earlier IOExceptions are treated as
                    // temporary, for example a file still locked.
                    if (i == retryTimes)
                    {
                        throw;
                    }

                    Thread.Sleep(delayOnRetry);
                    continue;
                }

                // Reached only after a successful move.
                break;
            }

        }

        #region DAT file parser

        /// <summary>
        /// Parses [aevdf|aeset].dat file (info about engine version and file compositions).
        /// Not exactly a parser - just full text search for a specific
        /// pattern.
        /// </summary>
        /// <param name="vdfDat">File to parse (Could be aevdf.dat or aeset.dat)</param>
        /// <returns>File list (can be empty if the file is empty or absent).</returns>
        internal static EngineFileSet ParseEngineDatFile(string vdfDat)
        {
            var ret = new EngineFileSet();

            if (!File.Exists(vdfDat))
            {
                return ret;
            }

            var allLines = File.ReadAllLines(vdfDat);

            // The first VERSION= match wins; later ones are ignored because Version is only set
            // while still empty.
            var reVersion = new Regex(@"VERSION=([0-9,\.]*)");
            // Only word characters, commas and dots are captured, so "FNAME=a.vdf" gives "a.vdf"
            // and the capture stops at the first other character; an empty capture is still added.
            var reFiles = new Regex(@"FNAME=([\w,\.]*)");


            foreach (var line in allLines)
            {
                if (String.IsNullOrEmpty(ret.Version))
                {
                    //looking for version specifier
                    var match = reVersion.Match(line);
                    if (match.Success && match.Groups.Count >= 2)
                    {
                        ret.Version = match.Groups[1].Value;
                    }
                }

                //looking for files spec
                var matchFile = reFiles.Match(line);
                if (matchFile.Success && matchFile.Groups.Count >= 2)
                {
                    ret.Files.Add(matchFile.Groups[1].Value.Trim());
                }
            }

            return ret;
        }

        internal class EngineFileSet
        {
            public string Version;
            public List<string> Files = new List<string>();
        }

        #endregion

        public void Dispose()
        {
            // Dispose restores the files only while they are moved, so it does nothing without a
            // prior MoveEngineFiles or after UndoMoveEngineFiles.
            if (!string.IsNullOrEmpty(movedEngineDirectory))
            {
                UndoMoveEngineFiles();
            }
        }
    }
}
