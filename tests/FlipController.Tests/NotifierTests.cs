using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using StaticTools;
using Xunit;

namespace FlipControllerWinForm.Tests
{
    /// <summary>
    /// The notifier that FlipController.Start() brings up, in this process, reading and writing the
    /// device file of the StaticTools stand-in in a fresh folder. No PTP IDs and no Wi-Fi power
    /// change, so no service is called.
    /// </summary>
    [TestCaseOrderer("FlipControllerWinForm.Tests.DeclarationOrderer", "FlipController.Tests")]
    public class NotifierTests
    {
        static NotifierTests()
        {
            string folder = Path.Combine(Path.GetTempPath(), "FlipControllerTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
        }

        private static FlipController Notifier
        {
            get { return (FlipController)typeof(FlipController).GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        private static void AssertModeApplied(bool laptop)
        {
            Assert.Equal(laptop.ToString(), DeviceFile.Read("KeyboardLight"));
            Assert.Equal(laptop.ToString(), DeviceFile.Read("GSensor"));
            Assert.Equal(laptop.ToString(), DeviceFile.Read("TouchPad"));
        }

        private static void WaitUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(20))
                Thread.Sleep(100);
        }

        [Fact]
        public void StopBeforeStartThrows_StartAppliesTheHingePosition()
        {
            Assert.Throws<InvalidOperationException>(() => FlipController.Stop());

            File.WriteAllText("FlipDevice.ini", "FlipOver=True\nWifiPowerChange=False\n");
            FlipController.Start();

            WaitUntil(() => Notifier != null && DeviceFile.Read("TouchPad") != "");
            AssertModeApplied(false);
        }

        [Fact]
        public void StopEndsTheNotifier()
        {
            FlipController notifier = Notifier;
            FlipController.Stop();

            WaitUntil(() => notifier.IsDisposed);
            Assert.True(notifier.IsDisposed);
        }
    }
}
