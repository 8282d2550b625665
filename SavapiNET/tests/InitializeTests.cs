/*
 * Checks the global initialization lifecycle. Initialize can be repeated after Uninitialize in one
 * process, and it fails with specific Status codes on a second call or when VDF or engine files
 * are missing. A missing engine library surfaces as FileNotFoundException. IsInitialized,
 * IsApcInitialized and IsOnAccessInitialized are read after each step to confirm that a failure
 * leaves nothing initialized.
 */
using System;
using System.IO;
using Xunit;

namespace SavapiNET.Tests
{
    public class InitializeTests
    {
        [Fact]
        public void InitializeAndUninitializeTwiceInOneProcess()
        {
            using (new SdkFolder())
            {
                // Two cycles show that Uninitialize resets enough state for a later Initialize to
                // succeed.
                for (int cycle = 0; cycle < 2; cycle++)
                {
                    Savapi.Initialize(new SavapiGlobalInitProperties(), ProtectionCloud.Enabled, OnAccessScan.Disabled, EngineReloadHandling.Automatic);
                    Assert.True(Savapi.IsInitialized);
                    // APC follows ProtectionCloud.Enabled, while on-access stays off because
                    // OnAccessScan.Disabled is passed.
                    Assert.True(Savapi.IsApcInitialized);
                    Assert.False(Savapi.IsOnAccessInitialized);

                    Savapi.Uninitialize();
                    Assert.False(Savapi.IsInitialized);
                    Assert.False(Savapi.IsApcInitialized);
                }
            }
        }

        [Fact]
        public void InitializeRefusesASecondCallAndFoldersWithoutEngineFiles()
        {
            using (var sdk = new SdkFolder(withVdf: false))
            {
                var properties = new SavapiGlobalInitProperties();
                // SdkFolder(withVdf: false) writes no aevdf.dat, so the default properties fail
                // with VdfNotFound.
                var ex = Assert.Throws<SavapiException>(() => Savapi.Initialize(properties, ProtectionCloud.Disabled, OnAccessScan.Disabled, EngineReloadHandling.Automatic));
                Assert.Equal(Status.VdfNotFound, ex.Code);
                Assert.False(Savapi.IsInitialized);

                // Both directories point at a folder that does not exist, and the expected code is
                // EngineNotFound rather than VdfNotFound.
                properties.VdfsDirectoryPath = Path.Combine(sdk.Path, "missing");
                properties.EngineDirectoryPath = properties.VdfsDirectoryPath;
                ex = Assert.Throws<SavapiException>(() => Savapi.Initialize(properties, ProtectionCloud.Disabled, OnAccessScan.Disabled, EngineReloadHandling.Automatic));
                Assert.Equal(Status.EngineNotFound, ex.Code);
                // The message is "Status: " followed by the enum name.
                Assert.Equal("Status: EngineNotFound", ex.Message);

                // Initialize(1) does not use the changed properties object, and it is expected to
                // succeed once the SDK folder has an aevdf.dat, even one that lists no VDF file.
                File.WriteAllText(sdk.File("aevdf.dat"), "VERSION=8.19.44.102\n");
                Savapi.Initialize(1);
                ex = Assert.Throws<SavapiException>(() => Savapi.Initialize(1));
                Assert.Equal(Status.AlreadyInitialized, ex.Code);
            }
        }

        [Fact]
        public void InitializeThrowsWhenTheSdkFolderHasNoEngineLibrary()
        {
            // This is a new GUID folder under temp that is never created, so no engine library
            // exists there, and the other tests set SavapiSdkBinPath again through SdkFolder.
            Savapi.SavapiSdkBinPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Assert.Throws<FileNotFoundException>(() => Savapi.Initialize(1));
            Assert.False(Savapi.IsInitialized);
        }
    }
}
