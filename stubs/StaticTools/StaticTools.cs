// Stand-in for the maker's StaticTools library, which is not to be had here. The laptop's hardware
// behind it is the device file (DeviceFile.cs); only the members that FlipController calls are here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace StaticTools
{
    /// <summary>
    /// The Wi-Fi product whose power the WifiPowerServer service changes.
    /// </summary>
    public enum wifiSetting
    {
        None,
        Intel,
        Realtek,
        Qualcomm,
    }

    public static class Tools
    {
        private static readonly object _logLock = new object();

        public static List<string> PTPHardwareIDList = new List<string>();

        /// <summary>
        /// True when the screen is folded over (tablet mode); read anew on every call.
        /// </summary>
        public static bool IsFlipOver()
        {
            return DeviceFile.ReadBool("FlipOver");
        }

        /// <summary>
        /// Fills PTPHardwareIDList from the comma-separated PTPHardwareIDs and answers whether there is any.
        /// </summary>
        public static bool CheckSupportPTPDevice()
        {
            PTPHardwareIDList.Clear();
            foreach (string id in DeviceFile.Read("PTPHardwareIDs").Split(','))
            {
                string trimmed = id.Trim();
                if (trimmed.Length > 0)
                    PTPHardwareIDList.Add(trimmed);
            }
            return PTPHardwareIDList.Count > 0;
        }

        public static void SetLightKeyboardWithEvent(bool enable)
        {
            DeviceFile.Write("KeyboardLight", enable);
        }

        public static void SetGSensor(bool enable)
        {
            DeviceFile.Write("GSensor", enable);
        }

        public static void SetTouchPad(bool enable)
        {
            DeviceFile.Write("TouchPad", enable);
        }

        /// <summary>
        /// Appends the time, the session id and the message to FlipController.log in the current
        /// directory. Every caller passes false as the last argument, whose meaning is not known here.
        /// </summary>
        public static void ShowLog(string message, string sessionId, bool show)
        {
            lock (_logLock)
            {
                File.AppendAllText("FlipController.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + sessionId + "] " + message + Environment.NewLine);
            }
        }
    }

    public static class ApplicationLoader
    {
        /// <summary>
        /// Nothing here is a Windows console session, so this answers Windows' value for "no session
        /// attached to the console".
        /// </summary>
        public static uint WTSGetActiveConsoleSessionId()
        {
            return 0xFFFFFFFF;
        }

        /// <summary>
        /// Starts the program with those arguments. Every caller passes false as the last argument,
        /// whose meaning is not known here.
        /// </summary>
        public static void RunProcessByNormal(string path, string arguments, bool option)
        {
            Process.Start(path, arguments);
        }
    }

    public static class WifiStaticSettings
    {
        public static bool SupportWifiPowerChange()
        {
            return DeviceFile.ReadBool("WifiPowerChange");
        }

        /// <summary>
        /// The WifiSetting key, a wifiSetting name; missing or unknown reads as None.
        /// </summary>
        public static wifiSetting SupportWifiSetting
        {
            get
            {
                wifiSetting product;
                return Enum.TryParse(DeviceFile.Read("WifiSetting"), out product) ? product : wifiSetting.None;
            }
        }
    }
}
