/*
 * Keeps a hidden window that switches the keyboard light, G sensor, touchpad, PTP devices and
 * Wi-Fi power to match whether Tools.IsFlipOver reports the device as flipped over. Every trigger
 * leads into UpdateFlipStatus: the first hidden show, a console connect, a sensor becoming ready,
 * a window message whose WParam matches _GMR_Sensor_Change, a lid close, and a WMI resume event.
 * The resume event is deferred by a one-second timer. Two locks guard the shared state: the
 * previous flip result, the lid flag and the pending-resume flag. Two WCF clients are created on
 * first use and rebuilt after failures.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Timers;
using StaticTools;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.IO;
using System.Management;

namespace FlipControllerWinForm
{
    /// <summary>
    /// A hidden form whose window handle receives power and device messages. It can run on the main
    /// thread through Program, or on its own STA thread through Start. endForm removes the
    /// subscriptions that the constructor and the initialization add.
    /// </summary>
    public class FlipController : Form
    {
        private const int GWL_EXSTYLE = -20;
        /// <summary>
        /// Compared with the WParam of any message that is neither WM_DEVICECHANGE nor
        /// WM_POWERBROADCAST; see WndProc.
        /// </summary>
        private const int _GMR_Sensor_Change = 250;
        private const int WM_POWERBROADCAST = 536;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000;
        private const int PBT_POWERSETTINGCHANGE = 0x8013;

        public const int WM_DEVICECHANGE = 537;
        public const int DBT_DEVNODES_CHANGED = 0x0007;

        /// <summary>
        /// Matches the native notification layout: a 16-byte GUID, a 4-byte length, then the
        /// payload. Data therefore sits at offset 20 and holds only the payload's first byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct POWERBROADCAST_SETTING
        {
            public Guid PowerSetting;
            public uint DataLength;
            public byte Data;
        }
        /// <summary>
        /// SetVisibleCore sets this once the handle exists, and endForm clears it. Stop requires
        /// it, and SetVisibleCore uses it to decide whether the first-show setup runs.
        /// </summary>
        private static FlipController mInstance;
        private ManagementEventWatcher _watcher;

        [DllImport("user32.dll", EntryPoint = "#2507")]
        private static extern bool SetAutoRotation(bool bEnable);

        [DllImport("User32", CallingConvention = CallingConvention.StdCall)]
        static extern private IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, Int32 Flags);

        /// <summary>
        /// Folder of the entry executable, used by ShowToast and CancelToast to locate the notifier
        /// program.
        /// </summary>
        static string _currentDirectory = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

        /// <summary>
        /// True while a resume check is pending. WndProc ignores sensor-change messages until
        /// DelayTimer_Elapsed clears it.
        /// </summary>
        private bool _resumeIn1s = false;
        private System.Timers.Timer _resumeCheckStatusDelayTimer;
        private System.Timers.Timer _resumeIngsTimer;

        /// <summary>
        /// Stays false until the first completed UpdateFlipStatus, so the first toast request is
        /// shown even without a state change.
        /// </summary>
        private bool GetGMRNotify = false;
        /// <summary>
        /// Flip result of the last completed update, lid override included. It is used to detect
        /// changes for toasts and to decide whether a lid close needs an update.
        /// </summary>
        private bool PreGMRNotify_IsFlipOver = false;
        /// <summary>
        /// _lock serializes the resume path and the sensor-change message path, while _lockObj
        /// serializes UpdateFlipStatus itself. WndProc takes _lock before UpdateFlipStatus takes
        /// _lockObj.
        /// </summary>
        private static object _lock = new object();
        private static object _lockObj = new object();

        /// <summary>
        /// Updated from lid power-setting notifications. While it is true, UpdateFlipStatus treats
        /// the device as not flipped over.
        /// </summary>
        private bool isLidClosed = false;

        /// <summary>
        /// Both clients are created on first use by SetWifiPower and SetPTPStatus, not in the
        /// constructor.
        /// </summary>
        private WifiPowerServer.WifiPowerServerClient wifiPowerServer;
        private FlipPTPServer.FlipPTPServerClient flipPTPServerClient;
        /// <summary>
        /// Read once in MainWindow_SourceInitialized. While it is false, SetPTPStatus only logs.
        /// </summary>
        private bool HavePTPDevice = false;

        //
        // Summary:
        //     Start the notifier
        public static void Start()
        {
            // Make it into a thread
            Thread thread = new Thread(FlipController.runForm);
            // A Windows Forms message loop needs STA. A background thread does not keep the
            // process alive once the foreground threads end.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();

        }

        private Guid GUID_LIDSWITCH_STATE_CHANGE = new Guid(0xba3e0f4d, 0xb817, 0x4094, 0xa2, 0xd1, 0xd5, 0x63, 0x79, 0xe6, 0xa0, 0xf3);

        //
        // Summary:
        //     Stop the notifier
        public static void Stop()
        {
            // mInstance is set only when the form is first shown, so calling Stop right after
            // Start can still throw here.
            if (mInstance == null)
            {
                throw new InvalidOperationException("Notifier not started");
            }

            // Invoke runs endForm on the thread that owns the form and blocks until it finishes.
            mInstance.Invoke(new MethodInvoker(mInstance.endForm));
        }

        //
        // Summary:
        //     Private method to run the notifier
        private static void runForm()
        {
            // Application.Run shows the form, which passes through SetVisibleCore, then pumps
            // messages on this thread until Application.Exit.
            Application.Run(new FlipController());
        }

        //
        // Summary:
        //     Private method to end the notifier (from a different thread)
        private void endForm()
        {
            // The static events and the WMI watcher would otherwise keep calling this closed form.
            Microsoft.Win32.SystemEvents.SessionSwitch -= new Microsoft.Win32.SessionSwitchEventHandler(SystemEvents_SessionSwitch);
            Windows7.Sensors.SensorManager.SensorEnter -= SensorEnterHandler;
            if (this._watcher != null)
                this._watcher.Stop();
            this.Close();
            // A later Start then sets up its new form.
            mInstance = null;
            // Ends the message loops, which lets Application.Run return in runForm or
            // Program.Main.
            Application.Exit();
        }


        //
        // Summary:
        //     Set the form as invisible
        //
        // Parameters:
        //   value:
        protected override void SetVisibleCore(bool value)
        {
            // Runs only on the first call after a start. The handle must exist before registering
            // for power notifications, which pass Handle.
            if (mInstance == null)
            {
                // Set internal window handle
                CreateHandle();
                //try register sleep
                RegisterForPowerNotifications();
                // Reads and applies the initial flip state, then creates the resume timer and
                // subscribes to sensor events.
                MainWindow_SourceInitialized();
            }

            mInstance = this;

            // Forcing false keeps the window hidden on every show request while its handle stays
            // alive to receive messages.
            value = false;
            base.SetVisibleCore(value);
        }



        /// <summary>
        /// Subscribes to session switches and starts a WMI watcher for power management events. If
        /// either step throws, the error is only logged and the form is still built without the
        /// steps that did not run.
        /// </summary>
        public FlipController()
        {
            try
            {
                Microsoft.Win32.SystemEvents.SessionSwitch += new Microsoft.Win32.SessionSwitchEventHandler(SystemEvents_SessionSwitch);
                // Events from this query arrive in watcher_EventArrived on a WMI thread, not on
                // the form's thread.
                WqlEventQuery q = new WqlEventQuery("Win32_PowerManagementEvent");
                this._watcher = new ManagementEventWatcher(q);
                this._watcher.EventArrived += new EventArrivedEventHandler(this.watcher_EventArrived);
                this._watcher.Start();
            }
            catch (Exception ex)
            {
                Tools.ShowLog("MainWindow get error :" + ex.Message, Process.GetCurrentProcess().SessionId.ToString(), false);
            }

        }

        /// <summary>
        /// Only ConsoleConnect changes state, by re-reading the flip status without a toast; the
        /// other reasons are only logged.
        /// </summary>
        void SystemEvents_SessionSwitch(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {
            try
            {
                if (e.Reason == Microsoft.Win32.SessionSwitchReason.SessionLogon)
                {
                    Tools.ShowLog("SystemEvents_SessionSwitch SessionLogon", Process.GetCurrentProcess().SessionId.ToString(), false);
                }
                else if (e.Reason == Microsoft.Win32.SessionSwitchReason.SessionLogoff)
                {
                    Tools.ShowLog("SystemEvents_SessionSwitch SessionLogoff", Process.GetCurrentProcess().SessionId.ToString(), false);
                }
                else if (e.Reason == Microsoft.Win32.SessionSwitchReason.SessionLock)
                {
                    Tools.ShowLog("SystemEvents_SessionSwitch SessionLock", Process.GetCurrentProcess().SessionId.ToString(), false);
                }
                else if (e.Reason == Microsoft.Win32.SessionSwitchReason.ConsoleDisconnect)
                {
                    Tools.ShowLog("SystemEvents_SessionSwitch ConsoleDisconnect", Process.GetCurrentProcess().SessionId.ToString(), false);
                }
                else if (e.Reason == Microsoft.Win32.SessionSwitchReason.SessionUnlock)
                {
                    Tools.ShowLog("SystemEvents_SessionSwitch SessionUnlock", Process.GetCurrentProcess().SessionId.ToString(), false);
                }
                else if (e.Reason == Microsoft.Win32.SessionSwitchReason.ConsoleConnect)
                {
                    Tools.ShowLog("SystemEvents_SessionSwitch ConsoleConnect", Process.GetCurrentProcess().SessionId.ToString(), false);
                    bool isFlipOver = UpdateFlipStatus(false);
                    Tools.ShowLog("SystemEvents_SessionSwitch ConsoleConnect isFlipOver:" + isFlipOver, Process.GetCurrentProcess().SessionId.ToString(), false);
                }
            }
            catch (Exception ex)
            {
                Tools.ShowLog("SystemEvents_SessionSwitch get error :" + ex.Message, Process.GetCurrentProcess().SessionId.ToString(), false);
            }
        }

        /// <summary>
        /// Acts only on EventType 7, which the log labels a resume. It decides whether this process
        /// should re-check the flip state and, if so, restarts the one-second delay timer.
        /// </summary>
        private void watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                int evt = Convert.ToInt32(e.NewEvent.Properties["EventType"].Value);

                if (evt == 7)
                {
                    lock (_lock)
                    {
                        Tools.ShowLog("SystemEvents_PowerModeChanged get resume 7", Process.GetCurrentProcess().SessionId.ToString(), false);
                        // An instance in session 0 acts only when no FlipController process runs
                        // in the active console session. An instance in a user session acts only
                        // when that session is the active console.
                        if (Process.GetCurrentProcess().SessionId == 0)
                        {
                            if (!HaveActiveSessionProcessHandle())
                            {
                                Tools.ShowLog("SystemEvents_PowerModeChanged session 0 have no active FlipController", Process.GetCurrentProcess().SessionId.ToString(), false);
                                if (_resumeCheckStatusDelayTimer != null)
                                {
                                    // Stop then Start restarts the countdown, so several resume
                                    // events close together lead to a single check one second
                                    // after the last. If the timer is still null because
                                    // initialization did not finish, the event is dropped.
                                    _resumeCheckStatusDelayTimer.Stop();
                                    _resumeCheckStatusDelayTimer.Start();
                                    _resumeIn1s = true;
                                }
                            }
                        }
                        else
                        {
                            Tools.ShowLog("SystemEvents_PowerModeChanged Resume :" + evt + "  check activeSessionID", Process.GetCurrentProcess().SessionId.ToString(), false);
                            if (ApplicationLoader.WTSGetActiveConsoleSessionId() == (uint)Process.GetCurrentProcess().SessionId)
                            {
                                Tools.ShowLog("SystemEvents_PowerModeChanged Resume :" + evt + "  and get current sessionid", Process.GetCurrentProcess().SessionId.ToString(), false);
                                if (_resumeCheckStatusDelayTimer != null)
                                {
                                    _resumeCheckStatusDelayTimer.Stop();
                                    _resumeCheckStatusDelayTimer.Start();
                                    _resumeIn1s = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.ShowLog("watcher_EventArrived get error :" + ex.Message, Process.GetCurrentProcess().SessionId.ToString(), false);
            }
        }

        /// <summary>
        /// Returns true when any process named FlipController, this one included, runs in the
        /// active console session. Example: with active session 1 and instances in sessions 0 and 1
        /// the result is true; with an instance only in session 0 it is false. Any exception also
        /// yields false.
        /// </summary>
        private bool HaveActiveSessionProcessHandle()
        {
            bool isok = false;

            try
            {
                int activeSessionID = (int)ApplicationLoader.WTSGetActiveConsoleSessionId();
                Process[] processes = Process.GetProcessesByName("FlipController");

                foreach (Process p in processes)
                {
                    if (p.SessionId == activeSessionID)
                    {
                        isok = true;
                        break;
                    }
                }
            }
            catch
            {

            }

            return isok;
        }


        private void MainWindow_SourceInitialized()
        {
            try
            {
                Tools.ShowLog("MainWindow_SourceInitialized start", Process.GetCurrentProcess().SessionId.ToString(), false);
                // Checked only here, so a PTP device that appears later is not picked up while
                // this form lives.
                HavePTPDevice = Tools.CheckSupportPTPDevice();
                

                // Applied without a toast. If it throws, the catch below skips the timer and
                // sensor setup, so resume and sensor-ready events are then not acted on.
                bool isFlipOver = UpdateFlipStatus(false);
                Tools.ShowLog("MainWindow_SourceInitialized isFlipOver:" + isFlipOver, Process.GetCurrentProcess().SessionId.ToString(), false);

                // Get the HWND of the window    
                IntPtr hwnd = this.Handle;

                _resumeCheckStatusDelayTimer = new System.Timers.Timer();
                // One second, counted from the last resume event. The timer stays stopped until
                // watcher_EventArrived starts it.
                _resumeCheckStatusDelayTimer.Interval = 1000;
                // Elapsed fires on a thread-pool thread, which is why DelayTimer_Elapsed runs its
                // update through Invoke.
                _resumeCheckStatusDelayTimer.Elapsed += new ElapsedEventHandler(DelayTimer_Elapsed);
                _resumeCheckStatusDelayTimer.Stop();



                Windows7.Sensors.SensorManager.SensorEnter += SensorEnterHandler;
                Tools.ShowLog("MainWindow_SourceInitialized end", Process.GetCurrentProcess().SessionId.ToString(), false);
            }
            catch (Exception ex)
            {
                Tools.ShowLog("MainWindow_SourceInitialized get error :" + ex.Message, Process.GetCurrentProcess().SessionId.ToString(), false);
            }
        }

        void SensorEnterHandler(Windows7.Sensors.Sensor sensor, Windows7.Sensors.SensorState state)
        {
            // The body runs on the form's thread while the caller waits. An exception inside it is
            // not caught here and goes back to whoever raised the event.
            this.Invoke(new Action(() =>
                {
                    Tools.ShowLog("SensorEnterHandler start", Process.GetCurrentProcess().SessionId.ToString(), false);
                    Tools.ShowLog("SensorEnterHandler sensor  :" + sensor.FriendlyName + "  state: " + state, Process.GetCurrentProcess().SessionId.ToString(), false);

                    // Only the Ready state re-reads the flip status, without a toast; other states
                    // are only logged.
                    if (state == Windows7.Sensors.SensorState.Ready)
                    {
                        bool isFlipOver = UpdateFlipStatus(false);
                        Tools.ShowLog("MainWindow_SourceInitialized isFlipOver:" + isFlipOver, Process.GetCurrentProcess().SessionId.ToString(), false);
                    }

                    Tools.ShowLog("SensorEnterHandler end", Process.GetCurrentProcess().SessionId.ToString(), false);
                }));
        }

        private void DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Tools.ShowLog("DelayTimer_Elapsed start", Process.GetCurrentProcess().SessionId.ToString(), false);
                // System.Timers.Timer repeats by default, so it is stopped first to make each
                // resume lead to a single check.
                _resumeCheckStatusDelayTimer.Stop();
                // Cleared before the update, so sensor-change messages that arrive during or after
                // it are handled again.
                _resumeIn1s = false;
                Action action = delegate
                {
                    bool isFlipOver = UpdateFlipStatus(false);
                    Tools.ShowLog("DelayTimer_Elapsed isFlipOver:" + isFlipOver, Process.GetCurrentProcess().SessionId.ToString(), false);
                };
                // Invoke blocks this pool thread until UpdateFlipStatus finishes on the form's
                // thread. Its exceptions come back here and are logged.
                this.Invoke(action);
            }
            catch (Exception ex)
            {
                Tools.ShowLog(MethodInfo.GetCurrentMethod().Name + " get error : " + ex.Message, Process.GetCurrentProcess().SessionId.ToString(), false);
            }
        }


        /// <summary>
        /// Reads the flip sensor, applies the lid override, pushes the result to every input and
        /// Wi-Fi setter, then decides on a toast and records the result. Example: previous state
        /// false, sensor reports flipped, lid open. Keyboard light, G sensor, touchpad and PTP
        /// receive false, Wi-Fi receives setLow true, and with showtoast the notifier starts with
        /// tablet. If a setter throws, the lock is released and neither GetGMRNotify nor
        /// PreGMRNotify_IsFlipOver changes, so the next call compares against the older value.
        /// </summary>
        private bool UpdateFlipStatus(bool showtoast)
        {
            lock (_lockObj)
            {
                bool isFlipOver = Tools.IsFlipOver();
                Tools.ShowLog("UpdateFlipStatus isFlipOver:" + isFlipOver + ", PreGMRNotify_IsFlipOver:" + PreGMRNotify_IsFlipOver + ", isLidClosed:" + isLidClosed, Process.GetCurrentProcess().SessionId.ToString(), false);

                // A closed lid overrides the sensor, so closing the lid while flipped re-enables
                // the inputs and passes setLow false to SetWifiPower.
                if (isLidClosed)
                    isFlipOver = false;

                Tools.SetLightKeyboardWithEvent(!isFlipOver);
                Tools.SetGSensor(!isFlipOver);
                Tools.SetTouchPad(!isFlipOver);
                SetPTPStatus(!isFlipOver);
                SetWifiPower(isFlipOver);

                // With showtoast, which only the sensor-change message path passes, a toast
                // appears on the first update or on a change. Other callers cancel an earlier
                // toast when the state changed.
                if (showtoast)
                {
                    if (GetGMRNotify == false)
                        ShowToast(!isFlipOver);
                    else if (isFlipOver != PreGMRNotify_IsFlipOver)
                        ShowToast(!isFlipOver);
                }
                else
                {
                    if (isFlipOver != PreGMRNotify_IsFlipOver)
                        CancelToast();
                }

                GetGMRNotify = true;
                PreGMRNotify_IsFlipOver = isFlipOver;
                Tools.ShowLog("UpdateFlipStatus end", Process.GetCurrentProcess().SessionId.ToString(), false);
                return isFlipOver;
            }
        }

        /// <summary>
        /// Registers this window for lid-switch power-setting notifications, which then reach
        /// WndProc as WM_POWERBROADCAST.
        /// </summary>
        private void RegisterForPowerNotifications()
        {
            IntPtr returnVal = RegisterPowerSettingNotification(Handle, ref GUID_LIDSWITCH_STATE_CHANGE, DEVICE_NOTIFY_WINDOW_HANDLE);
        }

        /// <summary>
        /// Runs on the form's thread for every message. Errors are logged, and base.WndProc is
        /// always called afterwards so default handling still happens.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                if (m.Msg == WM_DEVICECHANGE)
                {
                    if (m.WParam.ToInt32() == DBT_DEVNODES_CHANGED)
                    {
                        Tools.ShowLog("get DBT_DEVNODES_CHANGED", Process.GetCurrentProcess().SessionId.ToString(), false);
                    }
                }
                else if (m.Msg == WM_POWERBROADCAST)
                {
                    OnPowerBroadcast(m.WParam, m.LParam);
                }
                else
                {
                    // Any message other than the two above is matched on its WParam alone, so a
                    // WParam equal to _GMR_Sensor_Change triggers an update whatever the message
                    // number is.
                    int d = m.WParam.ToInt32();
                    switch (d)
                    {
                        case _GMR_Sensor_Change:
                            // Shares _lock with watcher_EventArrived, so a resume event and a
                            // sensor change cannot interleave their reads and writes of
                            // _resumeIn1s.
                            lock (_lock)
                            {
                                Tools.ShowLog("_GMR_Sensor_Change start,_resumeIn1s:" + _resumeIn1s, Process.GetCurrentProcess().SessionId.ToString(), false);
                                // While a resume check is pending the message is dropped, and
                                // DelayTimer_Elapsed performs the update instead.
                                if (_resumeIn1s == false)
                                {
                                    bool isFlipOver = UpdateFlipStatus(true);
                                    Tools.ShowLog("WndProc isFlipOver:" + isFlipOver, Process.GetCurrentProcess().SessionId.ToString(), false);
                                }
                                Tools.ShowLog("_GMR_Sensor_Change end", Process.GetCurrentProcess().SessionId.ToString(), false);
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Tools.ShowLog("WndProc get error : " + ex.Message, Process.GetCurrentProcess().SessionId.ToString(), false);
            }

            base.WndProc(ref m);
        }

        private void OnPowerBroadcast(IntPtr wParam, IntPtr lParam)
        {
            // Power broadcasts other than power-setting changes are ignored here.
            if ((Int32)wParam == PBT_POWERSETTINGCHANGE)
            {
                // lParam points to the native structure; copying it gives the GUID and the first
                // payload byte in ps.Data.
                POWERBROADCAST_SETTING ps = (POWERBROADCAST_SETTING)Marshal.PtrToStructure(lParam, typeof(POWERBROADCAST_SETTING));
                IntPtr pData = lParam + (int)Marshal.OffsetOf(typeof(POWERBROADCAST_SETTING), "Data");
                Int32 data = (Int32)Marshal.PtrToStructure(pData, typeof(System.Int32));
                // ============================================
                // DATA EQUALS 0x00000000  
                // the lid is closing 
                /***
                Laptop: a selection of the power management event GUIDs
                GUID_LIDSWITCH_STATE_CHANGE				{BA3E0F4D-B817-4094-A2D1-D56379E6A0F3} 
                */ 
                if (ps.PowerSetting == GUID_LIDSWITCH_STATE_CHANGE)
                {
                    // Any nonzero payload byte counts as open.
                    isLidClosed = ps.Data == 0x00;
                    Tools.ShowLog("isLidClosed : " + isLidClosed, Process.GetCurrentProcess().SessionId.ToString(), false);

                    // Only a lid close after a flipped update needs work, because UpdateFlipStatus
                    // then forces the flipped state off. Example: PreGMRNotify_IsFlipOver true
                    // plus the lid closing gives an update that re-enables the inputs; opening the
                    // lid changes only the flag.
                    if (PreGMRNotify_IsFlipOver && isLidClosed)
                    {
                        bool isActiveSession = false;
                        // Uses the same session test as watcher_EventArrived.
                        if (Process.GetCurrentProcess().SessionId == 0)
                        {
                            if (!HaveActiveSessionProcessHandle())
                                isActiveSession = true;
                        }
                        else if (ApplicationLoader.WTSGetActiveConsoleSessionId() == (uint)Process.GetCurrentProcess().SessionId)
                        {
                            isActiveSession = true;
                        }

                        if (isActiveSession)
                        {
                            Tools.ShowLog("Get active session, PreGMRNotify_IsFlipOver=true, isLidClosed=true, start to UpdateFlipStatus", Process.GetCurrentProcess().SessionId.ToString(), false);
                            bool isFlipOver = UpdateFlipStatus(false);
                            Tools.ShowLog("UpdateFlipStatus isFlipOver:" + isFlipOver, Process.GetCurrentProcess().SessionId.ToString(), false);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// setLow is the flip result from UpdateFlipStatus. The method does nothing when
        /// WifiStaticSettings reports no support. Initial is called before every SetPower.
        /// Exceptions are rethrown to the caller after the client is dropped.
        /// </summary>
        public void SetWifiPower(bool setLow)
        {
            if (WifiStaticSettings.SupportWifiPowerChange())
            {
                Tools.ShowLog("SetWifiPower start", Process.GetCurrentProcess().SessionId.ToString(), false);
                Tools.ShowLog("SetWifiPower setLow : " + setLow, Process.GetCurrentProcess().SessionId.ToString(), false);

                if (this.wifiPowerServer == null)
                {
                    int count = 0;

                    // Up to 10 tries 500 ms apart, so this can block the calling thread for about
                    // 5 s. Once created, the client is kept for later calls until a call on it fails.
                    while (this.wifiPowerServer == null && count < 10)
                    {
                        try
                        {
                            Tools.ShowLog("SetWifiPower new WifiPowerServerClient count:" + count, Process.GetCurrentProcess().SessionId.ToString(), false);
                            this.wifiPowerServer = new WifiPowerServer.WifiPowerServerClient();

                            if (this.wifiPowerServer == null)
                            {
                                Thread.Sleep(500);
                                count++;
                            }
                        }
                        catch
                        {
                            Thread.Sleep(500);
                            count++;
                        }
                    }
                }

                if (this.wifiPowerServer == null)
                {
                    Tools.ShowLog("wifiPowerServer == null", Process.GetCurrentProcess().SessionId.ToString(), false);
                }
                else
                {
                    try
                    {
                        // When Initial returns false, SetPower is skipped but the client is kept.
                        if (!this.wifiPowerServer.Initial())
                        {
                            Tools.ShowLog("wifiPowerServer.Initial() is false", Process.GetCurrentProcess().SessionId.ToString(), false);
                        }
                        else
                        {
                            this.wifiPowerServer.SetPower(setLow, WifiStaticSettings.SupportWifiSetting);
                        }
                    }
                    catch
                    {
                        // The channel may be unusable, as after a service restart, so the next
                        // call builds a new client.
                        this.wifiPowerServer.Abort();
                        this.wifiPowerServer = null;
                        throw;
                    }
                }

                Tools.ShowLog("SetWifiPower end", Process.GetCurrentProcess().SessionId.ToString(), false);
            }
        }

        /// <summary>
        /// enable is the opposite of the flip result. Without a PTP device found at startup the
        /// method only logs. Otherwise it sends enable for each ID in Tools.PTPHardwareIDList, so
        /// an empty list sends nothing.
        /// </summary>
        public void SetPTPStatus(bool enable)
        {
            Tools.ShowLog("SetPTPStatus start", Process.GetCurrentProcess().SessionId.ToString(), false);
            Tools.ShowLog("SetPTPStatus enable : " + enable, Process.GetCurrentProcess().SessionId.ToString(), false);

            if (HavePTPDevice)
            {
                // Rebuilds the client when none exists or the channel is Closed (as after the
                // Abort below) or Faulted. An old client is aborted before it is dropped.
                if (this.flipPTPServerClient == null || this.flipPTPServerClient.State == CommunicationState.Closed || this.flipPTPServerClient.State == CommunicationState.Faulted)
                {
                    if (this.flipPTPServerClient != null)
                    {
                        this.flipPTPServerClient.Abort();
                        this.flipPTPServerClient = null;
                    }

                    int count = 0;

                    // Same retry pattern as SetWifiPower: at most 10 attempts, 500 ms apart.
                    while (this.flipPTPServerClient == null && count < 10)
                    {
                        try
                        {
                            Tools.ShowLog("SetPTPStatus new flipPTPSercerClient count:" + count, Process.GetCurrentProcess().SessionId.ToString(), false);
                            this.flipPTPServerClient = new FlipPTPServer.FlipPTPServerClient();

                            if (this.flipPTPServerClient == null)
                            {
                                Thread.Sleep(500);
                                count++;
                            }
                        }
                        catch (Exception ex)
                        {
                            Tools.ShowLog("SetPTPStatus new flipPTPSercerClient get error:" + ex.Message, Process.GetCurrentProcess().SessionId.ToString(), false);
                            Thread.Sleep(500);
                            count++;
                        }
                    }
                }

                if (this.flipPTPServerClient == null)
                {
                    Tools.ShowLog("flipPTPSercerClient == null", Process.GetCurrentProcess().SessionId.ToString(), false);
                }
                else
                {
                    try
                    {
                        // A failure on one ID stops the loop, so the later IDs are not updated in
                        // this call.
                        foreach (String item in Tools.PTPHardwareIDList)
                        {
                            this.flipPTPServerClient.SetPTPStatus(item, enable);
                        }
                    }
                    catch
                    {
                        // A failed call does not always fault the channel; aborting closes it, so the
                        // next call rebuilds it as above.
                        this.flipPTPServerClient.Abort();
                        throw;
                    }
                }
            }
            Tools.ShowLog("SetPTPStatus end", Process.GetCurrentProcess().SessionId.ToString(), false);
        }

        /// <summary>
        /// setlaptop true starts the notifier with notebook, false with tablet. In session 0
        /// nothing is launched. Launch errors are logged and not thrown, so they never stop
        /// UpdateFlipStatus.
        /// </summary>
        private void ShowToast(bool setlaptop)
        {
            Tools.ShowLog("ShowToast setlaptop:" + setlaptop, Process.GetCurrentProcess().SessionId.ToString(), false);
            if (Process.GetCurrentProcess().SessionId != 0)
            {
                try
                {
                    TransformLib.LibToastLauncher.SessionFinder.GetLocalInteractiveSession();
                    if (setlaptop)
                        ApplicationLoader.RunProcessByNormal(_currentDirectory + "\\TransformNotifierGMR.exe", "notebook", false);
                    else
                        ApplicationLoader.RunProcessByNormal(_currentDirectory + "\\TransformNotifierGMR.exe", "tablet", false);
                }
                catch (Exception ex)
                {
                    Tools.ShowLog("ShowToast get error:" + ex.Message, Process.GetCurrentProcess().SessionId.ToString(), false);
                }
            }
        }

        /// <summary>
        /// Starts the same notifier with the argument no, under the same session 0 rule and error
        /// handling as ShowToast.
        /// </summary>
        private void CancelToast()
        {
            Tools.ShowLog("CancelToast", Process.GetCurrentProcess().SessionId.ToString(), false);
            if (Process.GetCurrentProcess().SessionId != 0)
            {
                try
                {
                    ApplicationLoader.RunProcessByNormal(_currentDirectory + "\\TransformNotifierGMR.exe", "no", false);
                }
                catch (Exception ex)
                {
                    Tools.ShowLog("ShowToast get error:" + ex.Message, Process.GetCurrentProcess().SessionId.ToString(), false);
                }
            }
        }
    }
}
