using System;
using System.IO;
using SavapiNET;

namespace SavapiNET.Example
{
    /// <summary>
    /// Scans files and folders with SAVAPI.NET.
    /// Usage: SavapiNET.Example.exe SDK_FOLDER PATH...
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Two arguments are the minimum, the SDK folder and one path; with fewer it exits with
            // code 2 before anything is loaded.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: SavapiNET.Example.exe SDK_FOLDER PATH...");
                return 2;
            }

            // Must be set before Initialize, which loads the engine library from this folder. A
            // relative argument is resolved now against the current directory.
            Savapi.SavapiSdkBinPath = Path.GetFullPath(args[0]);
            Savapi.Initialize(0);
            // Uninitialize sits in finally so a failed scan still tears the SDK down. The scanner
            // is disposed first because its using block ends inside the try.
            try
            {
                Console.WriteLine("SAVAPI version: {0}", Savapi.Version);
                Console.WriteLine(Savapi.EngineVersion);

                using (var scanner = Savapi.CreateScanner())
                {
                    // A ScanAnswer of 0 is printed as clean; any other value is printed with its
                    // malware name.
                    scanner.FileStatus += (sender, e) => Console.WriteLine(e.FileStatusData.ScanAnswer == 0
                        ? string.Format("{0}: clean", e.FileStatusData.FileName)
                        : string.Format("{0}: infected with {1}", e.FileStatusData.FileName, e.FileStatusData.MalwareName));
                    scanner.Error += (sender, e) => Console.WriteLine("error: {0}", e.ErrorCode);

                    for (int i = 1; i < args.Length; i++)
                    {
                        // Folders go to ScanDirectory. Anything else goes to Scan, whose failure
                        // has already been printed by the Error handler, so the loop continues
                        // with the next path.
                        if (Directory.Exists(args[i]))
                        {
                            scanner.ScanDirectory(args[i], null);
                        }
                        else
                        {
                            try
                            {
                                scanner.Scan(args[i]);
                            }
                            catch (SavapiException)
                            {
                                // Already reported through the Error event.
                            }
                        }
                    }
                }
            }
            finally
            {
                Savapi.Uninitialize();
            }

            return 0;
        }
    }
}
