// Stand-in for the FlipPTPServer and WifiPowerServer Windows services, which switch the laptop's
// precision touchpads and Wi-Fi power and are not to be had here. It hosts both contracts of
// src/FlipPTPServer and src/WifiPowerServer at the addresses of src/App.config, and the hardware it
// switches is the device file of the StaticTools stand-in (FlipDevice.ini in the current
// directory). Each call is printed on the console. It runs until it is stopped.
using System;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using FlipControllerWinForm.FlipPTPServer;
using FlipControllerWinForm.WifiPowerServer;
using StaticTools;

namespace FlipServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class DeviceServices : IFlipPTPServer, IWifiPowerServer
    {
        public bool Initial()
        {
            Console.WriteLine("Initial");
            return true;
        }

        public Task<bool> InitialAsync()
        {
            return Task.FromResult(Initial());
        }

        public bool SetPTPStatus(string hardwareID, bool enable)
        {
            Console.WriteLine("SetPTPStatus " + hardwareID + " " + enable);
            DeviceFile.Write("PTP " + hardwareID, enable);
            return true;
        }

        public Task<bool> SetPTPStatusAsync(string hardwareID, bool enable)
        {
            return Task.FromResult(SetPTPStatus(hardwareID, enable));
        }

        public bool SetPower(bool setLow, wifiSetting Product)
        {
            Console.WriteLine("SetPower setLow " + setLow + " product " + Product);
            DeviceFile.Write("WifiLow", setLow);
            DeviceFile.Write("WifiProduct", Product);
            return true;
        }

        public Task<bool> SetPowerAsync(bool setLow, wifiSetting Product)
        {
            return Task.FromResult(SetPower(setLow, Product));
        }

        static void Main()
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            ServiceHost host = new ServiceHost(new DeviceServices());
            host.AddServiceEndpoint(typeof(IWifiPowerServer), binding, "net.tcp://localhost:8733/WifiPowerServer");
            host.AddServiceEndpoint(typeof(IFlipPTPServer), binding, "net.tcp://localhost:8733/FlipPTPServer");
            host.Open();
            Console.WriteLine("FlipPTPServer and WifiPowerServer are listening; stop with Ctrl+C.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
