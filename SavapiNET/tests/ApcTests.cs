/*
 * Checks the scanner's ApcScan handler when cloud protection is on. The handler is called for each
 * stage of a file, can read the scanned bytes through a stream, and can either set a report that
 * replaces the local verdict or stop and leave the local verdict in place. Each test builds a
 * fresh SdkFolder, initializes Savapi with ProtectionCloud.Enabled and collects handler data and
 * FileStatus results in lists. The assertions run only after the scanner is disposed, outside the
 * engine callback.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace SavapiNET.Tests
{
    public class ApcTests
    {
        [Fact]
        public void CloudHandlerReadsTheFileAndReportsItInfected()
        {
            using (var sdk = new SdkFolder())
            {
                // The 100000 bytes follow a repeating pattern (i * 7 cut to a byte, so byte 10 is
                // 70), so the stream checks can compare real content and length.
                byte[] content = Enumerable.Range(0, 100000).Select(i => (byte)(i * 7)).ToArray();
                // WriteSample only writes text, so it is used here to create the samples folder
                // and the path, and the binary content then overwrites the file.
                string path = sdk.WriteSample("payload.bin", string.Empty);
                File.WriteAllBytes(path, content);
                Savapi.Initialize(new SavapiGlobalInitProperties(), ProtectionCloud.Enabled, OnAccessScan.Disabled, EngineReloadHandling.Automatic);

                // The handlers fill these lists and locals during Scan, and they are only checked
                // after Scan returns.
                var stages = new List<ApcScanStage>();
                var results = new List<FileStatusData>();
                var seen = new List<string>();
                byte[] read = null;
                long length = 0;
                int byteTen = -1, reportStatus = -1;
                using (var scanner = Savapi.CreateScanner())
                {
                    scanner.FileStatus += (sender, e) => results.Add(e.FileStatusData);
                    scanner.ApcScan += (sender, e) =>
                    {
                        // Nothing throws in here: the handler runs inside the engine's callback.
                        stages.Add(e.ApcScanData.Stage);
                        // One entry is added per call, and the Distinct check below expects every
                        // stage to see the same file name and hash.
                        seen.Add(e.ApcScanData.FileDetails.FileName + " " + e.ApcScanData.Hash);
                        // At Lookup the handler leaves ApcScanResult untouched, and the stage
                        // assertion expects an Upload call to follow.
                        if (e.ApcScanData.Stage == ApcScanStage.Upload)
                        {
                            using (var stream = e.ApcScanData.GetScannedFileStream())
                            {
                                length = stream.Length;
                                // Seeking, reading one byte and then rewinding shows that the
                                // stream allows random access, and the full copy made after the
                                // rewind must still equal the whole content.
                                stream.Seek(10, SeekOrigin.Begin);
                                byteTen = stream.ReadByte();
                                stream.Position = 0;
                                var copy = new MemoryStream();
                                stream.CopyTo(copy);
                                read = copy.ToArray();
                            }

                            var report = new ApcReportData { ScanAnswer = 1, MalwareName = "Cloud-Verdict" };
                            // SetReportInfo returns an int status, and 0 is Status.Success.
                            reportStatus = e.ApcScanData.SetReportInfo(ref report);
                            // With Report, the values set above become the file's single
                            // FileStatus result: ScanAnswer 1 and "Cloud-Verdict".
                            e.ApcScanResult = ApcScanResult.Report;
                        }
                    };
                    scanner.Scan(path);
                }

                Assert.Equal("Lookup,Upload", string.Join(",", stages));
                Assert.Single(seen.Distinct());
                // After the escaped path and one space, the hash must be exactly 16 lowercase hex
                // characters.
                Assert.Matches("^" + System.Text.RegularExpressions.Regex.Escape(path) + " [0-9a-f]{16}$", seen[0]);
                Assert.Equal(content.Length, length);
                Assert.Equal(content[10], byteTen);
                Assert.Equal(content, read);
                Assert.Equal(0, reportStatus);
                Assert.Equal(1, results.Single().ScanAnswer);
                Assert.Equal("Cloud-Verdict", results.Single().MalwareName);
            }
        }

        [Fact]
        public void CloudHandlerThatStopsLeavesTheLocalResult()
        {
            using (var sdk = new SdkFolder())
            {
                string clean = sdk.WriteSample("clean.txt", "clean");
                string infected = sdk.WriteSample("eicar.com", SdkFolder.Eicar);
                Savapi.Initialize(new SavapiGlobalInitProperties(), ProtectionCloud.Enabled, OnAccessScan.Disabled, EngineReloadHandling.Automatic);

                var results = new List<FileStatusData>();
                int calls = 0;
                using (var scanner = Savapi.CreateScanner())
                {
                    scanner.FileStatus += (sender, e) => results.Add(e.FileStatusData);
                    scanner.ApcScan += (sender, e) =>
                    {
                        calls++;
                        // An infected report is set but then discarded by Stop, so the results
                        // must keep the local verdicts: 0 for the clean file and the local
                        // signature name, not "Ignored", for the EICAR sample.
                        var report = new ApcReportData { ScanAnswer = 1, MalwareName = "Ignored" };
                        e.ApcScanData.SetReportInfo(ref report);
                        e.ApcScanResult = ApcScanResult.Stop;
                    };
                    scanner.Scan(clean);
                    scanner.Scan(infected);
                }

                // Stopping at the first stage gives one call per file, unlike the Lookup and
                // Upload pair in the test above.
                Assert.Equal(2, calls);
                Assert.Equal(0, results[0].ScanAnswer);
                Assert.Equal("Eicar-Test-Signature", results[1].MalwareName);
            }
        }
    }
}
