using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using StaticTools;
using Windows7.Sensors;
using Xunit;

namespace FlipControllerWinForm.Tests
{
    /// <summary>
    /// The notifier that FlipController.Start() brings up, in this process, reading and writing the
    /// device file of the StaticTools stand-in in a folder of this process's own. No PTP IDs and no
    /// Wi-Fi power change, so no service is called, until the last test. Each event is delivered as
    /// the host would, to the started notifier's own handler.
    /// </summary>
    [TestCaseOrderer("FlipControllerWinForm.Tests.DeclarationOrderer", "FlipController.Tests")]
    public class NotifierTests
    {
        static NotifierTests()
        {
            // Named after the process, so that another AppDomain of it runs in the same folder.
            string folder = Path.Combine(Path.GetTempPath(), "FlipControllerTests-" + Process.GetCurrentProcess().Id);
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

        /// <summary>
        /// Moves the hinge in the device file to the mode opposite the applied one without telling the
        /// notifier, and answers whether that is laptop mode.
        /// </summary>
        private static bool MoveHingeSilently()
        {
            bool laptopApplied = DeviceFile.Read("KeyboardLight") == "True";
            DeviceFile.Write("FlipOver", laptopApplied);
            return !laptopApplied;
        }

        private static void SendToWndProc(int msg, int wParam, IntPtr lParam)
        {
            FlipController notifier = Notifier;
            notifier.Invoke(new Action(() =>
            {
                object[] args = { Message.Create(notifier.Handle, msg, (IntPtr)wParam, lParam) };
                typeof(FlipController).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(notifier, args);
            }));
        }

        private static void SendHingeChange(bool flipOver)
        {
            DeviceFile.Write("FlipOver", flipOver);
            SendToWndProc(0x0400, 250, IntPtr.Zero);
        }

        private static void SendHingeChangeToLaptop()
        {
            SendHingeChange(false);
        }

        /// <summary>
        /// WM_POWERBROADCAST with PBT_POWERSETTINGCHANGE for the lid switch, as the system lays it
        /// out: a GUID, the data's length and a DWORD of data, 0 meaning closed.
        /// </summary>
        private static void SendLidSwitch(int data)
        {
            IntPtr setting = Marshal.AllocHGlobal(24);
            try
            {
                Marshal.Copy(new Guid("ba3e0f4d-b817-4094-a2d1-d56379e6a0f3").ToByteArray(), 0, setting, 16);
                Marshal.WriteInt32(setting, 16, 4);
                Marshal.WriteInt32(setting, 20, data);
                SendToWndProc(536, 0x8013, setting);
            }
            finally
            {
                Marshal.FreeHGlobal(setting);
            }
        }

        private static void AssertDeviceFileUnchangedBy(Action deliver)
        {
            string before = File.ReadAllText("FlipDevice.ini");
            deliver();
            Assert.Equal(before, File.ReadAllText("FlipDevice.ini"));
        }

        internal static void WaitUntil(Func<bool> condition)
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
        public void HingeChangeMessageAppliesTheNewMode()
        {
            SendHingeChange(false);
            AssertModeApplied(true);

            SendHingeChange(true);
            AssertModeApplied(false);
        }

        [Fact]
        public void LidClosingAppliesLaptopModeOnlyInTabletMode()
        {
            SendHingeChange(false);
            DeviceFile.Write("KeyboardLight", false);
            DeviceFile.Write("GSensor", false);
            DeviceFile.Write("TouchPad", false);
            AssertDeviceFileUnchangedBy(() => SendLidSwitch(0));
            SendLidSwitch(1);

            SendHingeChange(true);
            SendLidSwitch(0);
            Assert.Equal("True", DeviceFile.Read("FlipOver"));
            AssertModeApplied(true);
            SendLidSwitch(1);
        }

        [Fact]
        public void ConsoleConnectReappliesTheHingeAndSessionLockOnlyLogs()
        {
            MethodInfo handler = typeof(FlipController).GetMethod("SystemEvents_SessionSwitch", BindingFlags.NonPublic | BindingFlags.Instance);
            bool laptop = MoveHingeSilently();

            AssertDeviceFileUnchangedBy(() => handler.Invoke(Notifier, new object[] { null, new SessionSwitchEventArgs(SessionSwitchReason.SessionLock) }));

            handler.Invoke(Notifier, new object[] { null, new SessionSwitchEventArgs(SessionSwitchReason.ConsoleConnect) });
            AssertModeApplied(laptop);
        }

        [Fact]
        public void SensorArrivingReadyReappliesTheHingeAndNotAvailableChangesNothing()
        {
            // The platform raises SensorManager.SensorEnter; its handlers are the event's field.
            Delegate sensorEnter = (Delegate)typeof(SensorManager).GetField("SensorEnter", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            bool laptop = MoveHingeSilently();

            AssertDeviceFileUnchangedBy(() => sensorEnter.DynamicInvoke(new Sensor(), SensorState.NotAvailable));

            sensorEnter.DynamicInvoke(new Sensor(), SensorState.Ready);
            AssertModeApplied(laptop);
        }

        [Fact]
        public void StopEndsTheNotifierAndALaterStartAppliesTheHingeAgain()
        {
            FlipController notifier = Notifier;
            FlipController.Stop();

            WaitUntil(() => notifier.IsDisposed);
            Assert.True(notifier.IsDisposed);

            bool laptop = MoveHingeSilently();
            FlipController.Start();
            WaitUntil(() => Notifier != null && DeviceFile.Read("KeyboardLight") == laptop.ToString());
            AssertModeApplied(laptop);
            FlipController.Stop();
        }

        /// <summary>
        /// FlipController.exe's own Main, in an AppDomain with its own .config so that it reaches the
        /// services. An update whose call finds the old connection gone fails; the next must not.
        /// </summary>
        [Fact]
        public void UpdatesReachTheServicesAgainAfterTheyRestart()
        {
            File.WriteAllText("FlipDevice.ini", "FlipOver=True\nPTPHardwareIDs=PTP_A\nWifiPowerChange=True\nWifiSetting=Intel\n");
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = StartCommandTests.Bin, ConfigurationFile = Path.Combine(StartCommandTests.Bin, "FlipController.exe.config") };
            AppDomain program = AppDomain.CreateDomain("FlipController", null, setup);
            Process services = StartCommandTests.StartServices(Directory.GetCurrentDirectory());
            try
            {
                Thread main = new Thread(() => program.ExecuteAssembly(Path.Combine(StartCommandTests.Bin, "FlipController.exe")));
                main.IsBackground = true;
                main.Start();
                WaitUntil(() => DeviceFile.Read("WifiLow") == "True");

                services.Kill();
                services.WaitForExit();
                services = StartCommandTests.StartServices(Directory.GetCurrentDirectory());
                WaitUntil(() =>
                {
                    program.DoCallBack(SendHingeChangeToLaptop);
                    return DeviceFile.Read("WifiLow") == "False";
                });
            }
            finally
            {
                services.Kill();
                program.DoCallBack(FlipController.Stop);
            }

            Assert.Equal("True", DeviceFile.Read("PTP PTP_A"));
            Assert.Equal("False", DeviceFile.Read("WifiLow"));
        }
    }
}
