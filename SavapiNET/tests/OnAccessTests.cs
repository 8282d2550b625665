/*
 * Walks through the on-access lifecycle: Initialize with OnAccessScan.Enabled,
 * OnAccessCreateScanners with an init callback that may substitute its own Scanner, start and
 * stop, and then Uninitialize with an uninit callback that must see the same scanners. The
 * callbacks are static events, so each handler is detached in finally to keep it from staying
 * attached for later tests.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace SavapiNET.Tests
{
    public class OnAccessTests
    {
        [Fact]
        public void OnAccessScannersAreCreatedStartedStoppedAndDisposed()
        {
            using (new SdkFolder())
            {
                // Without OnAccessCreateScanners, Uninitialize still tears everything down.
                Savapi.Initialize(new SavapiGlobalInitProperties(), ProtectionCloud.Disabled, OnAccessScan.Enabled, EngineReloadHandling.Automatic);
                Savapi.Uninitialize();
                Assert.False(Savapi.IsInitialized);

                Savapi.Initialize(new SavapiGlobalInitProperties(), ProtectionCloud.Disabled, OnAccessScan.Enabled, EngineReloadHandling.Automatic);
                Assert.True(Savapi.IsOnAccessInitialized);
                // Starting before any on-access scanners exist returns false.
                Assert.False(Savapi.OnAccessStartScan());

                var scanners = new List<Scanner>();
                Scanner custom = Savapi.CreateScanner();
                // On the first call the handler replaces e.scanner with a scanner created here,
                // and every call records the scanner that ends up in use.
                EventHandler<OnAccessInstanceEventArgs> handler = (sender, e) =>
                {
                    if (scanners.Count == 0)
                    {
                        e.scanner = custom;
                    }

                    scanners.Add(e.scanner);
                };
                Savapi.OnAccessScannerInitCallback += handler;
                try
                {
                    Savapi.OnAccessCreateScanners();
                }
                finally
                {
                    Savapi.OnAccessScannerInitCallback -= handler;
                }

                // Sixteen scanners are expected, with the substituted one first, and each must
                // hold a native instance.
                Assert.Equal(16, scanners.Count);
                Assert.Same(custom, scanners[0]);
                Assert.All(scanners, s => Assert.NotEqual(IntPtr.Zero, s.GetSavapiInstance()));

                Assert.True(Savapi.OnAccessStartScan());
                Assert.False(Savapi.OnAccessStopScan());

                var uninitScanners = new List<Scanner>();
                EventHandler<OnAccessInstanceEventArgs> uninitHandler = (sender, e) => uninitScanners.Add(e.scanner);
                Savapi.OnAccessScannerUninitCallback += uninitHandler;
                try
                {
                    Savapi.Uninitialize();
                }
                finally
                {
                    Savapi.OnAccessScannerUninitCallback -= uninitHandler;
                }

                Assert.Equal(16, uninitScanners.Count);
                // The lists are compared as sets, so the order of the uninit calls does not
                // matter, but every created scanner, including the substituted one, must be handed
                // back.
                Assert.Equal(new HashSet<Scanner>(scanners), new HashSet<Scanner>(uninitScanners));
                Assert.False(Savapi.IsOnAccessInitialized);
                // After Uninitialize, GetSavapiInstance throws InvalidOperationException instead
                // of returning IntPtr.Zero.
                Assert.All(scanners, s => Assert.Throws<InvalidOperationException>(() => s.GetSavapiInstance()));
            }
        }
    }
}
