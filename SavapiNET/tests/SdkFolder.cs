using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SavapiNET.Tests
{
    /// <summary>
    /// A fresh SDK folder for the engine stand-in: savapi.dll, aeset.dat, aevdf.dat and one VDF with the
    /// EICAR signature; <see cref="Savapi.SavapiSdkBinPath"/> points at it.
    /// </summary>
    internal sealed class SdkFolder : IDisposable
    {
        public const string Eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";

        public string Path { get; private set; }

        public SdkFolder(bool withVdf = true)
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "savapi-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            System.IO.File.Copy(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "savapi.dll"), File("savapi.dll"));
            System.IO.File.WriteAllText(File("aeset.dat"), "VERSION=8.3.64.10\n");
            if (withVdf)
            {
                System.IO.File.WriteAllText(File("aevdf.dat"), "VERSION=8.19.44.102\nFNAME=xbv00000.vdf\n");
                System.IO.File.WriteAllText(File("xbv00000.vdf"), "Eicar-Test-Signature=" + Eicar + "\n");
            }

            Savapi.SavapiSdkBinPath = Path;
        }

        public string File(string name)
        {
            return System.IO.Path.Combine(Path, name);
        }

        /// <summary>
        /// Writes a file into a new folder below the SDK folder and returns its path.
        /// </summary>
        public string WriteSample(string name, string content)
        {
            string folder = File("samples");
            Directory.CreateDirectory(folder);
            string path = System.IO.Path.Combine(folder, name);
            System.IO.File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            if (Savapi.IsInitialized)
            {
                Savapi.Uninitialize();
            }

            Directory.Delete(Path, true);
        }
    }
}
