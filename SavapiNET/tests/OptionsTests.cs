/*
 * Checks that scanner and global options reach the engine and read back from it, and that version
 * data comes from the files SdkFolder writes. Options are reached through scanner.Options, so each
 * scanner keeps its own set. A refused value surfaces as SavapiException with Status.InvalidValue
 * and leaves the previous value in place. Global options are checked through OnLoggerMessage
 * lines, so that test raises the level to Info and restores Error and the handler in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SavapiNET.Tests
{
    public class OptionsTests
    {
        [Fact]
        public void VersionsComeFromTheEngineFiles()
        {
            using (var sdk = new SdkFolder())
            {
                // The last write time of aevdf.dat is set so that the expected VdfExpirationData
                // is known, and only the date part of this UTC time is expected back.
                File.SetLastWriteTimeUtc(sdk.File("aevdf.dat"), new DateTime(2026, 11, 30, 12, 0, 0, DateTimeKind.Utc));
                Savapi.Initialize(1);

                // Savapi.Version is the wrapper's own version, and a scanner's SavapiVersion must
                // match it.
                Assert.Equal(new Version(1, 0, 0, 0), Savapi.Version);
                // EngineVersion is three lines joined by Environment.NewLine: the engine version
                // from aeset.dat, the engine pack, and the VDF version from aevdf.dat.
                Assert.Equal("Engine version: 8.3.64.10" + Environment.NewLine + "Engine pack: 8.0.0.0" + Environment.NewLine + "VDF version: 8.19.44.102", Savapi.EngineVersion);

                using (var scanner = Savapi.CreateScanner())
                {
                    var options = scanner.Options;
                    Assert.Equal(Savapi.Version, options.SavapiVersion);
                    Assert.Equal(new Version(8, 3, 64, 10), options.SavapiEngineVersion);
                    Assert.Equal(new Version(8, 19, 44, 102), options.VdfVersion);
                    Assert.Equal(new DateTime(2026, 11, 30), options.VdfExpirationData);
                    // The VDF from SdkFolder holds one signature line, so the count is 1.
                    Assert.Equal(1u, options.VdfNumberOfSignatures);
                    // SavapiProcessId is a string, so the current process id is compared as text.
                    Assert.Equal(Process.GetCurrentProcess().Id.ToString(), options.SavapiProcessId);
                    // No category has been enabled yet, so SelectableDetect is empty.
                    Assert.Equal(string.Empty, options.SelectableDetect);
                }
            }
        }

        [Fact]
        public void ScannerOptionsGoToTheEngineAndComeBack()
        {
            using (new SdkFolder())
            {
                Savapi.Initialize(1);
                using (var scanner = Savapi.CreateScanner())
                using (var other = Savapi.CreateScanner())
                {
                    var options = scanner.Options;
                    // Each setter goes to the engine, and the getters that follow must return the
                    // same values.
                    options.ScanArchive = false;
                    options.ArchiveMaxSize = 1024;
                    options.HeuristicLevel = HeuristicDetectionLevels.High;
                    options.ScanMode = "SMART";
                    Assert.False(options.ScanArchive);
                    Assert.Equal(1024u, options.ArchiveMaxSize);
                    Assert.Equal(HeuristicDetectionLevels.High, options.HeuristicLevel);
                    Assert.Equal("SMART", options.ScanMode);
                    // ApcScanTimeout is never set in this test, and it reads as 0.
                    Assert.Equal(0u, options.ApcScanTimeout);

                    // Each scanner has its own values.
                    Assert.True(other.Options.ScanArchive);
                    // The second scanner still has its default "ALL", while the first now holds
                    // "SMART".
                    Assert.Equal("ALL", other.Options.ScanMode);

                    // Longer than the first buffer of 32 characters: read again with the length the engine asks for.
                    string temp = Path.Combine(Path.GetTempPath(), new string('t', 60));
                    options.TempDirectory = temp;
                    Assert.Equal(temp, options.TempDirectory);
                }
            }
        }

        [Fact]
        public void CategoriesAndNotifyCategoriesAreKeptByTheEngine()
        {
            using (new SdkFolder())
            {
                Savapi.Initialize(1);
                using (var scanner = Savapi.CreateScanner())
                {
                    var options = scanner.Options;
                    // Dialer starts disabled, and SelectableDetect then lists the enabled
                    // categories as short codes joined by commas.
                    Assert.False(options.IsCategoryEnabled(DetectionCategory.Dialer));
                    options.EnableCategory(DetectionCategory.Dialer, true);
                    options.EnableCategory(DetectionCategory.Phishing, true);
                    Assert.True(options.IsCategoryEnabled(DetectionCategory.Dialer));
                    Assert.False(options.IsCategoryEnabled(DetectionCategory.Game));
                    Assert.Equal("DIAL,PHISH", options.SelectableDetect);

                    // After EnableAllCategories, every DetectionCategory value must read as
                    // enabled and have a non-empty description.
                    options.EnableAllCategories();
                    foreach (DetectionCategory category in Enum.GetValues(typeof(DetectionCategory)))
                    {
                        Assert.True(options.IsCategoryEnabled(category));
                        Assert.NotEqual(string.Empty, options.GetDescription(category));
                    }

                    // Notify categories are kept apart from detection categories, and enabling
                    // OfficeMacro leaves Repair off.
                    options.EnableNotify(NotifyCategory.OfficeMacro, true);
                    Assert.True(options.IsNotifyEnabled(NotifyCategory.OfficeMacro));
                    Assert.False(options.IsNotifyEnabled(NotifyCategory.Repair));
                    // An undefined value cast to NotifyCategory is refused with ArgumentException,
                    // not SavapiException.
                    Assert.Throws<ArgumentException>(() => options.EnableNotify((NotifyCategory)99, true));
                }
            }
        }

        [Fact]
        public void RefusedOptionValuesThrowAndAreNotKept()
        {
            using (new SdkFolder())
            {
                Savapi.Initialize(1);
                using (var scanner = Savapi.CreateScanner())
                {
                    // 100000 is accepted and 100001 is refused, so the limit tested is 100000.
                    scanner.Options.ArchiveMaxCount = 100000;
                    var ex = Assert.Throws<SavapiException>(() => scanner.Options.ArchiveMaxCount = 100001);
                    Assert.Equal(Status.InvalidValue, ex.Code);
                    // The refused value is not kept, and the getter still returns the last
                    // accepted one.
                    Assert.Equal(100000u, scanner.Options.ArchiveMaxCount);
                }
            }
        }

        [Fact]
        public void GlobalOptionsAreTakenOrRefusedByTheEngine()
        {
            using (new SdkFolder())
            {
                Savapi.Initialize(1);
                var messages = new System.Collections.Generic.List<string>();
                EventHandler<LoggerEventArgs> handler = (sender, e) => messages.Add(e.LogMessage);
                Savapi.OnLoggerMessage += handler;
                Savapi.LogLevel = LoggingLevel.Info;
                try
                {
                    // These setters take effect at once, with no apply call. The logged lines name
                    // the option number and value: BlackoutTimeout is option 7, BlackoutRetries is
                    // option 8, and OnAccessScanNetworkDrives set to true is option 4 with the
                    // value 1.
                    Savapi.falsePositiveControl.BlackoutTimeout = 250;
                    Savapi.falsePositiveControl.BlackoutRetries = 3;
                    var globalOptions = new SavapiGlobalOptions();
                    globalOptions.OnAccessScanNetworkDrives = true;
                    globalOptions.OnAccessExtensionsList = "exe|dll";
                    Assert.Contains("global option 7 set to 250", messages);
                    Assert.Contains("global option 8 set to 3", messages);
                    Assert.Contains("global option 4 set to 1", messages);

                    // "*.txt" is refused for OnAccessExceptedFiles with InvalidValue, while the
                    // extension list above is accepted.
                    var ex = Assert.Throws<SavapiException>(() => globalOptions.OnAccessExceptedFiles = "*.txt");
                    Assert.Equal(Status.InvalidValue, ex.Code);
                }
                finally
                {
                    Savapi.OnLoggerMessage -= handler;
                    Savapi.LogLevel = LoggingLevel.Error;
                }
            }
        }
    }
}
