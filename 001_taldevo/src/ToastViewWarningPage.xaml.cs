/*
 * Shows a warning toast in a popup owned by the main toast window, driven by event codes broadcast
 * through App.onRadioBroadcast. OnEvent filters each code and either hides the toast through
 * HideMain or builds its text and icon through ShowMain, which marks an entry animation as
 * pending. A background thread started in the constructor polls the shared flags isShow,
 * isRunShow, isWait and showTime. It grows the content width, slides the popup left, and holds it
 * for a countdown or until the button is pressed, then slides back and shrinks it before HideMain
 * resets everything. UI changes made from non-UI threads go through Dispatcher.Invoke.
 */
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace taldevo
{
    /// <summary>
    /// ToastViewWarningPage.xaml 的交互逻辑
    /// </summary>
    public partial class ToastViewWarningPage : Page
    {
        /// <summary>
        /// Event codes received through App.onRadioBroadcast; EVT_HIDE_FIRST to EVT_HIDE_LAST is an
        /// inclusive range, so codes 1000, 1001 and 1002 all hide the toast.
        /// </summary>
        private const int EVT_SET_DPI = 8;
        private const int EVT_BONDING = 301;
        private const int EVT_UNCONNECTED = 900;
        private const int EVT_NO_TOAST = 901;
        private const int EVT_CONNECTED_USB = 902;
        private const int EVT_CONNECTED_BLE = 903;
        private const int EVT_HIDE_FIRST = 1000;
        private const int EVT_HIDE_LAST = 1002;
        private const int EVT_AIVA_FAILED = 1014;
        private const int EVT_NO_VOICE = 1017;
        private const int EVT_HIDE_REPORT = 1037;
        private const int EVT_SERVER_ERROR = 1042;
        private const int EVT_LOGIN_ERROR = 1044;
        private const int EVT_CHECK_MIC = 1048;
        private const int EVT_NETWORK_ERROR = 4002;
        private const int EVT_LOW_POWER = 4022;
        private const int EVT_TEXT_TOAST = 6003;
        private const int EVT_TEST_TOAST = 7020;
        private const int EVT_TEST_TOAST_WAIT = 7021;
        private const int EVT_HIDE_UPDATE = 7022;
        private const int EVT_CLOUD_TEXT_TOAST = 8017;
        private const int EVT_SET_DPI_EXTREME = 80000;
        private const string POPUP_WARNING = "warning";

        private ToastViewMainWindow father;
        private ConfManager CFM;
        private DeviceManager DM;
        /// <summary>
        /// Last code passed to ShowMain, set even when ShowMain returns without showing;
        /// HintBtn_Click reads it to decide on the low-power follow-up.
        /// </summary>
        private int evt;
        /// <summary>
        /// Remaining hold time in 10 ms ticks; RunShow sets it to 300 (about 3 seconds) and the
        /// polling loop counts it down.
        /// </summary>
        private int showTime;
        /// <summary>
        /// Gates the background loop; while false the loop only idles.
        /// </summary>
        public bool isShow;
        /// <summary>
        /// While true the toast stays up indefinitely and HintBtn is visible, so only the button or
        /// a hide event closes it.
        /// </summary>
        private bool isWait;
        /// <summary>
        /// True while the entry animation (width growth then left slide) still has steps to run.
        /// </summary>
        private bool isRunShow;
        /// <summary>
        /// Pixel step applied per animation tick to both the content width and the popup offset.
        /// </summary>
        private int spet = 10;
        /// <summary>
        /// Subscribes to the app broadcast and starts the background animation loop immediately, so
        /// the loop runs for the page's lifetime even before anything is shown.
        /// </summary>
        public ToastViewWarningPage(ToastViewMainWindow father, Popup popup)
        {
            this.father = father;
            this.CFM = father.CFM;
            this.DM = DeviceManager.Entity();
            InitializeComponent();
            App.onRadioBroadcast += new App.OnRadioBroadcast(OnEvent);
            new Thread(new ThreadStart(RunToStop)) { IsBackground = true }.Start();
            this.SizeChanged += new System.Windows.SizeChangedEventHandler(this.ToastViewWarning_SizeChanged);
        }

        /// <summary>
        /// Only a size change while hidden flips isShow to true, which is what lets the background
        /// loop start animating a toast prepared by ShowMain.
        /// </summary>
        private void ToastViewWarning_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!isShow)
            {
                isShow = true;
                WARING_INFO.Visibility = Visibility.Visible;
            }
        }

        public void OnEvent(int evt, object obj)
        {
            // Hide events are checked first, before the father.IsShow guard, so they take effect
            // even while the main window is showing.
            if ((evt >= EVT_HIDE_FIRST && evt <= EVT_HIDE_LAST) || evt == EVT_HIDE_REPORT || evt == EVT_HIDE_UPDATE)
            {
                HideMain();
            }
            // No-voice and low-power warnings bypass the father.IsShow guard; they are absent from
            // the list below, so they are never shown twice.
            if (evt == EVT_NO_VOICE || evt == EVT_LOW_POWER)
            {
                ShowMain(evt, obj);
            }
            // While the main window is showing, every other event is ignored.
            if (father.IsShow)
            {
                return;
            }
            else if (evt == EVT_CONNECTED_BLE ||
                     evt == EVT_CONNECTED_USB ||
                     evt == EVT_AIVA_FAILED ||
                     evt == EVT_CHECK_MIC ||
                     evt == EVT_TEXT_TOAST ||
                     evt == EVT_BONDING ||
                     evt == EVT_SET_DPI ||
                     evt == EVT_SET_DPI_EXTREME ||
                     evt == EVT_CLOUD_TEXT_TOAST ||
                     evt == EVT_SERVER_ERROR ||
                     evt == EVT_LOGIN_ERROR ||
                     evt == EVT_NETWORK_ERROR ||
                     evt == EVT_TEST_TOAST ||
                     evt == EVT_TEST_TOAST_WAIT
                )
            {
                if (evt == EVT_CONNECTED_USB || evt == EVT_CONNECTED_BLE)
                {
                    // A connect toast appears only when fast-connect is flagged or obj is true;
                    // obj is cast to bool only when isFastCont is false, and the flag is cleared
                    // after one use.
                    if (!CFM.isFastCont && !(bool)obj)
                    {
                        return;
                    }
                    CFM.isFastCont = false;
                }
                // Bonding results are shown only in debug builds.
                if (evt == EVT_BONDING && !App.isDebug)
                {
                    return;
                }
                // The microphone check is shown only when obj is exactly "warning".
                if (evt == EVT_CHECK_MIC && (string)obj != POPUP_WARNING)
                {
                    return;
                }
                ShowMain(evt, obj);
            }
        }

        /// <summary>
        /// Sets the title, icon path and wait mode for the code, then on the UI thread either opens
        /// the popup fresh or, if already shown, just replaces text and button visibility and
        /// rearms the entry animation.
        /// </summary>
        public void ShowMain(int evt, object obj)
        {
            this.evt = evt;
            // Default icon for any case that doesn't set its own path.
            string path = "/res/image/low_power.png";
            string title = "";
            isWait = false;
            switch (evt)
            {
                case EVT_LOGIN_ERROR:
                    title = "登录状态异常，请重新登录试试！";
                    break;
                case EVT_SERVER_ERROR:
                    title = "连接服务器异常，请稍后试试！";
                    break;
                case EVT_BONDING:
                    // obj must be an int here: 1 gives the bound message, any other value the
                    // unbound one.
                    title = (int)obj == 1 ? "绑定成功" : "解除成功";
                    path = "/res/image/connected_icon.png";
                    break;
                case EVT_UNCONNECTED:
                    title = "未连接上鼠标";
                    path = "/res/image/unconnected_icon.png";
                    break;
                case EVT_CONNECTED_USB:
                    {
                        // For a product name other than these two, the title stays empty but the
                        // icon still shows.
                        switch (DM.Mouse.product)
                        {
                            case "M1":
                                title = "示例智能鼠标M1已连接USB接收器";
                                break;
                            case "MM34":
                                title = "样例语音鼠标已连接USB接收器";
                                break;
                        }
                        path = "/res/image/connected_icon.png";
                        break;
                    }
                case EVT_CONNECTED_BLE:
                    {
                        switch (DM.Mouse.product)
                        {
                            case "M1":
                                title = "示例智能鼠标M1已连接蓝牙";
                                break;
                            case "MM34":
                                title = "样例语音鼠标已连接蓝牙";
                                break;
                        }
                        path = "/res/image/connected_icon.png";
                        break;
                    }
                case EVT_NETWORK_ERROR:
                    title = "网络异常，请检查网络连接！";
                    break;
                case EVT_AIVA_FAILED:
                    title = "未通过小爱认证！";
                    break;
                case EVT_LOW_POWER:
                    {
                        switch (DM.Mouse.product)
                        {
                            case "M1":
                                title = "鼠标电池电量过低，请及时更换电池！";
                                break;
                            case "MM34":
                                title = "鼠标电池电量过低，请及时充电！";
                                break;
                        }
                        // Low-power warnings wait for HintBtn instead of timing out.
                        isWait = true;
                        break;
                    }
                case EVT_NO_VOICE:
                    father.HideInput(true);
                    title = "长时间未检测到人声，即将停止收音";
                    break;
                case EVT_SET_DPI:
                    path = "/res/image/connected_icon.png";
                    title = "已将DPI设置为" + obj;
                    break;
                case EVT_SET_DPI_EXTREME:
                    path = "/res/image/connected_icon.png";
                    // obj must be an int: 1 selects lowest, anything else highest.
                    title = "已将DPI设置为" + ((int)obj == 1 ? "最低" : "最高");
                    break;
                case EVT_TEXT_TOAST:
                case EVT_CLOUD_TEXT_TOAST:
                    title = (string)obj;
                    break;
                case EVT_CHECK_MIC:
                    title = "请检查麦克风";
                    break;
                case EVT_TEST_TOAST:
                case EVT_TEST_TOAST_WAIT:
                    title = "-----弹窗测试-----";
                    isWait = evt == EVT_TEST_TOAST_WAIT;
                    break;
                // These codes and any unknown code return before touching the UI, leaving a shown
                // toast as it was.
                case EVT_NO_TOAST:
                    return;
                default:
                    return;
            }
            // Invoke is synchronous, so a caller on the broadcast or loop thread blocks until the
            // UI thread applies the change.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                isRunShow = true;
                HintText.Text = title;
                HintBtn.Visibility = isWait ? Visibility.Visible : Visibility.Collapsed;
                // Offset and image are reset only on a fresh show; width 0 lets RunShow grow the
                // content from nothing.
                if (!isShow)
                {
                    father.OtherPopup.VerticalOffset = -100;
                    father.OtherPopup.HorizontalOffset = 0;
                    father.ShowPopup(POPUP_WARNING, null);
                    HintImg.Source = UIHelper.initImgSource(path);
                    HintText.Visibility = Visibility.Visible;
                    HintImg.Visibility = Visibility.Visible;
                    WARING_SIZE.Width = 0;
                }
            }));
        }

        /// <summary>
        /// Resets the flags first so the background loop stops animating, then clears and hides the
        /// popup on the UI thread; isRunShow is left unchanged.
        /// </summary>
        public void HideMain()
        {
            isShow = false;
            isWait = false;
            showTime = 0;
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                WARING_INFO.Visibility = Visibility.Collapsed;
                HintText.Text = "";
                HintText.Visibility = Visibility.Hidden;
                HintImg.Visibility = Visibility.Hidden;
                father.HidePopup(POPUP_WARNING, null);
            }));
        }

        /// <summary>
        /// Manual dismissal; for a low-power toast it also calls seePowerNote(true) on the mouse
        /// object.
        /// </summary>
        private void HintBtn_Click(object sender, RoutedEventArgs e)
        {
            HideMain();
            if (this.evt == EVT_LOW_POWER)
            {
                DM.Mouse.seePowerNote(true);
            }
        }

        /// <summary>
        /// One animation step: first widen WARING_SIZE by spet up to WARING_INFO.ActualWidth, then
        /// slide the popup left to -30 and start the hold countdown.
        /// </summary>
        private void RunShow()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                // Example: with ActualWidth 235 the width goes 10, 20 … 230, then 240 is clamped
                // to 235, after which the slide branch runs.
                if (WARING_SIZE.Width < WARING_INFO.ActualWidth)
                {
                    WARING_SIZE.Width += spet;
                    if (WARING_SIZE.Width > WARING_INFO.ActualWidth)
                    {
                        WARING_SIZE.Width = WARING_INFO.ActualWidth;
                    }
                }
                else
                {
                    // From offset 0 the slide takes three steps (-10, -20, -30) before clamping
                    // and ending the entry phase.
                    father.OtherPopup.HorizontalOffset -= spet;
                    if (father.OtherPopup.HorizontalOffset <= -30)
                    {
                        father.OtherPopup.HorizontalOffset = -30;
                        showTime = 300;
                        isRunShow = false;
                    }
                }
            }));
        }

        /// <summary>
        /// One exit step, the reverse of RunShow: slide the popup back to offset 0, then shrink
        /// WARING_SIZE by spet until it is no wider than spet, then hide.
        /// </summary>
        private void RunHide()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
            {
                if (father.OtherPopup.HorizontalOffset != 0)
                {
                    father.OtherPopup.HorizontalOffset += spet;
                    if (father.OtherPopup.HorizontalOffset >= 0)
                    {
                        father.OtherPopup.HorizontalOffset = 0;
                    }
                }
                else if (WARING_SIZE.Width > 1)
                {
                    // Example: width 235 shrinks to 15, then 5; at 5 the next step calls HideMain,
                    // which on the UI thread runs directly.
                    if (WARING_SIZE.Width > spet)
                    {
                        WARING_SIZE.Width -= spet;
                    }
                    else
                    {
                        HideMain();
                    }
                }
            }));
        }

        /// <summary>
        /// Endless polling loop on the background thread; it idles at 10 ms while hidden and runs
        /// about one animation step per millisecond while shown.
        /// </summary>
        private void RunToStop()
        {
            while (true)
            {
                if (isShow)
                {
                    if (isRunShow)
                    {
                        RunShow();
                    }
                    else
                    {
                        // The post-decrement means showTime 300 gives 300 sleeps of 10 ms and
                        // leaves showTime at -1; isWait holds the loop here until HideMain or
                        // ShowMain clears it.
                        while (isWait || showTime-- > 0)
                        {
                            Thread.Sleep(10);
                        }
                        // Rechecked because a hide event or the button may have closed the toast
                        // during the wait.
                        if (isShow)
                        {
                            RunHide();
                        }
                    }
                    Thread.Sleep(1);
                }
                else
                {
                    Thread.Sleep(10);
                }
            }
        }
    }
}
