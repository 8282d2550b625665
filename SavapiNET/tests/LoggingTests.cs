/*
 * Checks the two logging outputs: OnLoggerMessage events filtered by Savapi.LogLevel, and a
 * debugEngine.log file written below an AppDataPath read from the local machine registry.
 * LogLevel, the event and the registry key are process-wide, so each test restores them in a
 * finally block, leaving LoggingLevel.Error and no handler for later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Setup;
using Xunit;

namespace SavapiNET.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void EngineMessagesAreFilteredByLevel()
        {
            using (var sdk = new SdkFolder())
            {
                string clean = sdk.WriteSample("clean.txt", "clean");
                Savapi.Initialize(1);
                var messages = new List<LoggerEventArgs>();
                EventHandler<LoggerEventArgs> handler = (sender, e) => messages.Add(e);
                Savapi.OnLoggerMessage += handler;
                try
                {
                    using (var scanner = Savapi.CreateScanner())
                    {
                        scanner.Scan(clean);
                        // The missing file produces error messages, and at the Error level every
                        // message received must be at Error.
                        Assert.Throws<SavapiException>(() => scanner.Scan(sdk.File("missing.txt")));
                        Assert.NotEmpty(messages);
                        Assert.All(messages, m => Assert.Equal(LoggingLevel.Error, m.LogLevel));

                        messages.Clear();
                        // After the level is raised to Debug, even a clean scan must produce a
                        // Debug message that contains the scanned path.
                        Savapi.LogLevel = LoggingLevel.Debug;
                        scanner.Scan(clean);
                        Assert.Contains(messages, m => m.LogLevel == LoggingLevel.Debug && m.LogMessage.Contains(clean));
                    }
                }
                finally
                {
                    Savapi.OnLoggerMessage -= handler;
                    Savapi.LogLevel = LoggingLevel.Error;
                }
            }
        }

        [Fact]
        public void DebugLogIsWrittenUnderTheRegisteredAppDataPath()
        {
            // The key path is built from LabelSetup's company and label names, and the log path
            // below uses the label name again.
            string keyName = string.Format(@"Software\{0}\{1}", LabelSetup.CompanyName, LabelSetup.LabelName);
            string appData = Path.Combine(Path.GetTempPath(), "appdata-" + Guid.NewGuid().ToString("N"));
            // The value is set before SdkFolder and Initialize run, and the whole key tree is
            // removed in finally even if an assertion fails.
            using (var key = Registry.LocalMachine.CreateSubKey(keyName))
            {
                key.SetValue("AppDataPath", appData);
            }

            try
            {
                using (var sdk = new SdkFolder())
                {
                    Savapi.Initialize(1);
                    using (var scanner = Savapi.CreateScanner())
                    {
                        Assert.Throws<SavapiException>(() => scanner.Scan(sdk.File("missing.txt")));
                    }
                }

                string log = Path.Combine(appData, LabelSetup.LabelName, "debugEngine.log");
                // FileShare.ReadWrite lets the log be opened even while another handle still holds
                // it open for writing.
                using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    // The expected line ties the log entry to the FileOpenFailed raised by the
                    // scan of the missing file.
                    Assert.Contains("[CheckResult] Master throw CheckResult: FileOpenFailed", reader.ReadToEnd());
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(keyName);
            }
        }
    }
}
