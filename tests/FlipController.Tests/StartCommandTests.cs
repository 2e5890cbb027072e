using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace FlipControllerWinForm.Tests
{
    /// <summary>
    /// The start command as its user runs it: the services stand-in, then FlipController.exe, as
    /// processes in a fresh folder. The test host reads its own .config, so in-process the program
    /// reaches the services only from an AppDomain given FlipController.exe.config.
    /// </summary>
    public class StartCommandTests
    {
        internal static readonly string Bin = Path.GetDirectoryName(typeof(StartCommandTests).Assembly.Location);

        private static Process StartMono(string exe, string folder)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\"");
            info.WorkingDirectory = folder;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            return Process.Start(info);
        }

        /// <summary>
        /// Starts the services stand-in in that folder and returns once it listens.
        /// </summary>
        internal static Process StartServices(string folder)
        {
            Process services = StartMono(Path.Combine(Bin, "FlipServices.exe"), folder);
            string line;
            while ((line = services.StandardOutput.ReadLine()) != null && !line.Contains("listening"))
            {
            }
            return services;
        }

        [Fact]
        public void StartInTabletModeTurnsTouchpadsOffAndWifiPowerLow()
        {
            string folder = Path.Combine(Path.GetTempPath(), "FlipControllerStart-" + Guid.NewGuid().ToString("N"));
            string device = Path.Combine(folder, "FlipDevice.ini");
            Directory.CreateDirectory(folder);
            File.WriteAllText(device, "FlipOver=True\nPTPHardwareIDs=PTP_A,PTP_B\nWifiPowerChange=True\nWifiSetting=Realtek\n");

            Process services = StartServices(folder);
            Process controller = null;
            try
            {
                controller = StartMono(Path.Combine(Bin, "FlipController.exe"), folder);

                NotifierTests.WaitUntil(() => File.ReadAllText(device).Contains("WifiProduct="));
            }
            finally
            {
                services.Kill();
                if (controller != null)
                    controller.Kill();
            }

            string[] lines = File.ReadAllLines(device);
            foreach (string expected in new[] { "KeyboardLight=False", "GSensor=False", "TouchPad=False", "PTP PTP_A=False", "PTP PTP_B=False", "WifiLow=True", "WifiProduct=Realtek" })
                Assert.Contains(expected, lines);
        }
    }
}
