/*
 * Checks engine reloads and restarts. ReloadEngine keeps scanner options and picks up signatures
 * added to the VDF. A failed reload leaves existing scanners unusable. RestartEngine rereads the
 * folder and fails with VdfNotFound once aevdf.dat is gone. EngineReloadHelper moves engine files
 * aside and back. EngineReloaded events are collected to check one ReloadStarted and
 * SignalReloadDone pair per reload, and the static handler is removed in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace SavapiNET.Tests
{
    public class ReloadTests
    {
        [Fact]
        public void ReloadKeepsChangedOptionsAndFindsNewSignatures()
        {
            using (var sdk = new SdkFolder())
            {
                // No signature matches the sample at first, so the first scan reports a null
                // malware name, and after the signature appended below the same file reports
                // "Test-Sample".
                string sample = sdk.WriteSample("sample.txt", "some sample text");
                Savapi.Initialize(1);
                var events = new List<ReloadEvent>();
                EventHandler<ReloadEngineEventArgs> handler = (sender, e) => events.Add(e.ReloadEvent);
                Savapi.EngineReloaded += handler;
                try
                {
                    using (var scanner = Savapi.CreateScanner())
                    {
                        var malware = new List<string>();
                        scanner.FileStatus += (sender, e) => malware.Add(e.FileStatusData.MalwareName);
                        scanner.Options.ScanMode = "SMART";
                        scanner.Scan(sample);

                        // Appending a second signature line raises the count read after the reload
                        // to 2.
                        File.AppendAllText(sdk.File("xbv00000.vdf"), "Test-Sample=sample text\n");
                        Savapi.ReloadEngine();

                        Assert.Equal("ReloadStarted,SignalReloadDone", string.Join(",", events));
                        // The ScanMode set before the reload survives it.
                        Assert.Equal("SMART", scanner.Options.ScanMode);
                        Assert.Equal(2u, scanner.Options.VdfNumberOfSignatures);
                        scanner.Scan(sample);
                        Assert.Equal(new[] { null, "Test-Sample" }, malware);
                    }

                    // After the reload the engine files must still be in place, and the SDK folder
                    // must hold no folder other than samples.
                    foreach (var name in new[] { "aeset.dat", "aevdf.dat", "xbv00000.vdf", "savapi.dll" })
                    {
                        Assert.True(File.Exists(sdk.File(name)), name);
                    }

                    Assert.Equal(new[] { sdk.File("samples") }, Directory.GetDirectories(sdk.Path));
                }
                finally
                {
                    Savapi.EngineReloaded -= handler;
                }
            }
        }

        [Fact]
        public void FailedReloadReleasesTheScanners()
        {
            using (var sdk = new SdkFolder())
            {
                Savapi.Initialize(1);
                using (var scanner = Savapi.CreateScanner())
                {
                    // This adds an FNAME entry for a file that does not exist, so the listed VDF
                    // set is incomplete.
                    File.AppendAllText(sdk.File("aevdf.dat"), "FNAME=missing.vdf\n");
                    // The overload that takes properties returns the Status instead of throwing.
                    Assert.Equal(Status.VdfNotFound, Savapi.ReloadEngine(Savapi.GlobalInitProperties));

                    // The parameterless ReloadEngine does not throw on the still broken folder,
                    // and the assertions after it expect the existing scanner to have been
                    // released.
                    Savapi.ReloadEngine();

                    // The scanner was not disposed, yet scanning and reading options both throw
                    // InvalidOperationException.
                    Assert.Throws<InvalidOperationException>(() => scanner.Scan(sdk.File("aeset.dat")));
                    Assert.Throws<InvalidOperationException>(() => scanner.Options.ScanMode);
                    // The failed reload leaves the existing VDF file in the folder.
                    Assert.True(File.Exists(sdk.File("xbv00000.vdf")));
                }
            }
        }

        [Fact]
        public void RestartEngineRereadsTheEngineFolder()
        {
            using (var sdk = new SdkFolder())
            {
                Savapi.Initialize(1);
                var events = new List<ReloadEvent>();
                EventHandler<ReloadEngineEventArgs> handler = (sender, e) => events.Add(e.ReloadEvent);
                Savapi.EngineReloaded += handler;
                try
                {
                    // The first reload comes before the change, and the restart after the append
                    // must let a new scanner see 2 signatures.
                    Savapi.ReloadEngine();
                    File.AppendAllText(sdk.File("xbv00000.vdf"), "Test-Sample=sample text\n");
                    Savapi.RestartEngine();
                    using (var scanner = Savapi.CreateScanner())
                    {
                        Assert.Equal(2u, scanner.Options.VdfNumberOfSignatures);
                    }

                    // Without aevdf.dat the restart throws VdfNotFound.
                    File.Delete(sdk.File("aevdf.dat"));
                    var ex = Assert.Throws<SavapiException>(() => Savapi.RestartEngine());
                    Assert.Equal(Status.VdfNotFound, ex.Code);
                    // Three pairs are expected: one from ReloadEngine, one from the successful
                    // restart, and one from the failed restart, which still raises both events.
                    Assert.Equal("ReloadStarted,SignalReloadDone,ReloadStarted,SignalReloadDone,ReloadStarted,SignalReloadDone", string.Join(",", events));
                }
                finally
                {
                    Savapi.EngineReloaded -= handler;
                }
            }
        }

        [Fact]
        public void EngineReloadHelperMovesTheListedFilesAndUndoes()
        {
            string folder = Path.Combine(Path.GetTempPath(), "engine-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // aevdf.dat lists a.vdf (with a ";size=1" suffix) and b.vdf, and aeset.dat lists
                // engine.dat, next to files that are not listed.
                File.WriteAllText(Path.Combine(folder, "aevdf.dat"), "[VDF]\nVERSION=8.19.44.102\nFNAME=a.vdf;size=1\nFNAME=b.vdf\n");
                File.WriteAllText(Path.Combine(folder, "aeset.dat"), "VERSION=8.3.64.10\nFNAME=engine.dat\n");
                foreach (var name in new[] { "a.vdf", "b.vdf", "engine.dat", "local01.vdf", "other.txt" })
                {
                    File.WriteAllText(Path.Combine(folder, name), name);
                }

                var helper = new EngineReloadHelper(folder);
                helper.MoveEngineFiles();
                // Only other.txt stays behind, and the moved folder holds the other 6 of the 7
                // files.
                Assert.Equal(new[] { "other.txt" }, Array.ConvertAll(Directory.GetFiles(folder), Path.GetFileName));
                Assert.Equal(6, Directory.GetFiles(helper.MovedDirectory).Length);

                // Dispose puts all 7 files back and removes the moved folder. After that,
                // UndoMoveEngineFiles throws, while a second Dispose must not throw.
                helper.Dispose();
                Assert.Equal(7, Directory.GetFiles(folder).Length);
                Assert.Empty(Directory.GetDirectories(folder));
                Assert.Throws<Exception>(() => helper.UndoMoveEngineFiles());
                helper.Dispose();
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
