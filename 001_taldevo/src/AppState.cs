using Microsoft.Win32;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;

namespace taldevo
{
    /// <summary>
    /// 应用状态：网络、登录、全屏、电脑休眠唤醒和升级检查。versionInfo存在配置文件里，卸载程序读同一份。
    /// </summary>
    public class AppState
    {
        [DllImport("shell32.dll")]
        private static extern int SHQueryUserNotificationState(out int state);

        private static AppState self;
        private bool isRun;
        private readonly object otaLock = new object();

        public static bool IsSystemFullscreen { get; private set; }

        public VersionInfo versionInfo
        {
            get { return ConfManager.Entity().conf.versionInfo; }
        }

        private AppState()
        {
            App.onRadioBroadcast += onEvent;
        }

        public static AppState Entity()
        {
            if (self == null)
            {
                self = new AppState();
            }
            return self;
        }

        public void Init()
        {
            isRun = true;
            NetworkChange.NetworkAvailabilityChanged += OnNetChanged;
            SystemEvents.PowerModeChanged += OnPowerChanged;
            App.radioEvent(IsNet() ? 4001 : 4002, null);
            new Thread(Runer) { IsBackground = true }.Start();
        }

        public void OnRelease()
        {
            isRun = false;
            NetworkChange.NetworkAvailabilityChanged -= OnNetChanged;
            SystemEvents.PowerModeChanged -= OnPowerChanged;
        }

        private void onEvent(int evt, object obj)
        {
            // 登录成功后检查升级
            if (evt == 1018)
            {
                new Thread(() => netUpgread(false)).Start();
            }
        }

        private void OnNetChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            App.radioEvent(e.IsAvailable ? 4001 : 4002, null);
        }

        private void OnPowerChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Suspend)
            {
                App.radioEvent(HID.APP_PC_SLEEP, null);
            }
            else if (e.Mode == PowerModes.Resume)
            {
                App.radioEvent(HID.APP_PC_RESUME, null);
            }
        }

        /// <summary>
        /// 每秒查一次是否有全屏程序（忙碌、D3D全屏、演示模式），变化时广播7018
        /// </summary>
        private void Runer()
        {
            while (isRun)
            {
                int state;
                bool full = SHQueryUserNotificationState(out state) == 0 && state >= 2 && state <= 4;
                if (full != IsSystemFullscreen)
                {
                    IsSystemFullscreen = full;
                    App.radioEvent(7018, full);
                }
                Thread.Sleep(1000);
            }
        }

        public static bool IsNet()
        {
            return HttpHelper.isNet();
        }

        /// <summary>
        /// 未登录且showHint时弹出hint提示
        /// </summary>
        public static bool IsLogin(bool showHint, string hint = null)
        {
            bool login = AsrManager.Entity().isLogin;
            if (!login && showHint)
            {
                App.radioEvent(6003, hint);
            }
            return login;
        }

        /// <summary>
        /// 向OTA服务查询软件、鼠标和接收器的新版本，结果存入配置；有新版本返回true。
        /// 广播4009：有新版本且（b或用户未关闭过这次的提示）时为true
        /// </summary>
        public bool netUpgread(bool b)
        {
            if (!IsNet() || !IsLogin(false))
            {
                return false;
            }
            lock (otaLock)
            {
                string token = AsrManager.Entity().getToken();
                string id = ConfManager.Entity().conf.deviceid;
                MouseDevice mouse = DeviceManager.Entity().Mouse;
                string m1 = mouse.product == "M1" ? "m1" : "";
                VersionInfo vi = versionInfo;
                string before = offers(vi);
                vi.setOtaMsg(App.version, ota(HttpHelper.GetOtaPackMsg(token, App.version, "PCapp_windows", id)), "PCapp_windows");
                vi.setOtaMsg(mouse.mouseVersion, mouse.isMouse() ? ota(HttpHelper.GetOtaPackMsg(token, mouse.mouseVersion, m1 + "mouse_bin", id)) : null, m1 + "mouse_bin");
                vi.setOtaMsg(mouse.dongleVersion, mouse.isDongle() ? ota(HttpHelper.GetOtaPackMsg(token, mouse.dongleVersion, m1 + "dongle_bin", id)) : null, m1 + "dongle_bin");
                if (offers(vi) != before)
                {
                    vi.isUpgreadReview = false;
                }
                ConfManager.Entity().WriteConf();
                bool upgread = vi.isUpgread();
                App.radioEvent(4009, upgread && (b || !vi.isUpgreadReview));
                return upgread;
            }
        }

        private static OtaMsg ota(OtaMsg msg)
        {
            return msg != null && msg.data != null && msg.data.Any() ? msg : null;
        }

        private static string offers(VersionInfo vi)
        {
            return string.Join("/", new[] { vi.appTo, vi.mouseTo, vi.dongleTo }.Select(o => o == null ? "" : o.data.First().versionName));
        }

        /// <summary>
        /// 某一项升级完成后清掉它的新版本信息
        /// </summary>
        public void clearOta(string type)
        {
            VersionInfo vi = versionInfo;
            switch (type)
            {
                case "app":
                    vi.appTo = null;
                    break;
                case "mouse":
                    vi.mouseTo = null;
                    break;
                case "dongle":
                    vi.dongleTo = null;
                    break;
            }
            ConfManager.Entity().WriteConf();
            App.radioEvent(4009, false);
        }
    }
}
