/*
 * Checks file and folder scanning through a Scanner: FileStatus results for clean and infected
 * files, pattern filtering and AbortScan during a folder scan, and how failures reach the Error
 * event. A failed single-file scan raises Error and also throws SavapiException. A folder that
 * does not exist raises Error events carrying DirectoryNotFoundException. Results are gathered
 * from the events into lists and checked after the scan returns.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace SavapiNET.Tests
{
    public class ScanTests
    {
        [Fact]
        public void FolderScanReportsCleanAndInfectedFiles()
        {
            using (var sdk = new SdkFolder())
            {
                string clean = sdk.WriteSample("clean.txt", "nothing to see here");
                // The EICAR text sits between other text, and it must still be found.
                string infected = sdk.WriteSample("eicar.com", "prefix " + SdkFolder.Eicar + " suffix");
                Savapi.Initialize(1);

                var results = new List<FileStatusData>();
                using (var scanner = Savapi.CreateScanner())
                {
                    scanner.FileStatus += (sender, e) => results.Add(e.FileStatusData);
                    // A null pattern scans every file in the folder, so both samples are reported.
                    scanner.ScanDirectory(Path.GetDirectoryName(clean), null);
                }

                Assert.Equal(2, results.Count);
                var cleanResult = results.Single(r => r.FileName == clean);
                Assert.Equal(0, cleanResult.ScanAnswer);
                // A clean file has ScanAnswer 0 and no malware name.
                Assert.Null(cleanResult.MalwareName);
                var infectedResult = results.Single(r => r.FileName == infected);
                Assert.Equal(1, infectedResult.ScanAnswer);
                Assert.Equal("Eicar-Test-Signature", infectedResult.MalwareName);
            }
        }

        [Fact]
        public void FolderScanFollowsThePatternAndCanBeAborted()
        {
            using (var sdk = new SdkFolder())
            {
                sdk.WriteSample("a.txt", "a");
                sdk.WriteSample("b.com", "b");
                sdk.WriteSample("c.txt", "c");
                sdk.WriteSample("d.log", "d");
                Savapi.Initialize(1);

                using (var scanner = Savapi.CreateScanner())
                {
                    var scanned = new List<string>();
                    scanner.FileStatus += (sender, e) => scanned.Add(Path.GetFileName(e.FileStatusData.FileName));
                    // The pattern holds wildcards separated by '|', so d.log is skipped, and the
                    // names are sorted because the scan order is not fixed.
                    scanner.ScanDirectory(sdk.File("samples"), "*.txt|*.com");
                    Assert.Equal(new[] { "a.txt", "b.com", "c.txt" }, scanned.OrderBy(n => n));

                    scanned.Clear();
                    // This second handler is added beside the first, so the first file reported
                    // calls AbortScan, which leaves one recorded name.
                    scanner.FileStatus += (sender, e) => scanner.AbortScan();
                    scanner.ScanDirectory(sdk.File("samples"), null);
                    Assert.Single(scanned);
                }
            }
        }

        [Fact]
        public void MissingFileRaisesErrorAndThrows()
        {
            using (var sdk = new SdkFolder())
            {
                Savapi.Initialize(1);
                using (var scanner = Savapi.CreateScanner())
                {
                    var errors = new List<ErrorEventArgs>();
                    scanner.Error += (sender, e) => errors.Add(e);

                    // Scan raises Error and also throws, and ErrorCode is the Status name.
                    var ex = Assert.Throws<SavapiException>(() => scanner.Scan(sdk.File("missing.txt")));
                    Assert.Equal(Status.FileOpenFailed, ex.Code);
                    Assert.Equal(ErrorLevel.Error, errors.Single().ErrorData.ErrorLevel);
                    Assert.Equal("FileOpenFailed", errors.Single().ErrorCode);

                    // In a folder scan the failure is also raised with the exception.
                    errors.Clear();
                    // For a folder that does not exist, ScanDirectory does not throw and reports
                    // the failures only through Error.
                    scanner.ScanDirectory(sdk.File("missing"), null);
                    Assert.Equal(2, errors.Count); // listing its files and its sub-folders
                    Assert.All(errors, e => Assert.IsType<DirectoryNotFoundException>(e.Exception));
                    // For errors that come from exceptions, ErrorCode carries the exception
                    // message.
                    Assert.Equal(errors[0].Exception.Message, errors[0].ErrorCode);
                }
            }
        }

        [Fact]
        public void EmptyFileIsReportedAsInformation()
        {
            using (var sdk = new SdkFolder())
            {
                // An empty file is not treated as a failure: Scan does not throw, and a single
                // Info-level Error event with the code "EmptyFile" is raised.
                string empty = sdk.WriteSample("empty.txt", string.Empty);
                Savapi.Initialize(1);
                using (var scanner = Savapi.CreateScanner())
                {
                    var errors = new List<ErrorEventArgs>();
                    scanner.Error += (sender, e) => errors.Add(e);
                    scanner.Scan(empty);

                    Assert.Equal(ErrorLevel.Info, errors.Single().ErrorData.ErrorLevel);
                    Assert.Equal("EmptyFile", errors.Single().ErrorCode);
                }
            }
        }
    }
}
