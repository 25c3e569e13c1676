/*
 * Shows the About page. It builds a product title and a version line from the connected mouse and
 * the configuration, shows a tip icon when an upgrade is available, and offers menu buttons that
 * open upgrade, help, feedback or protocol windows or web pages. The single shared instance
 * listens on App.onRadioBroadcast and refreshes the view or opens windows according to the event
 * code. All UI changes go through Dispatcher.Invoke, so those events may arrive on other threads.
 * showWindon raises an already shown child window instead of opening another, and a hidden burst
 * of clicks toggles logging.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace taldevo.ui {
    public partial class PageAboutOption : Page {
        ConfManager          CFM;
        DeviceManager        DM;

        /// <summary>
        /// Child windows are kept in fields so CloseMain can close them and showWindon can raise
        /// one that is already shown.
        /// </summary>
        PromptUpgradeWindow  Prompt;
        AboutHelpWindow      AboutHelp;
        FeedBackWindow       FeedBack;
        ProtocolPrivacy      ProAndPriTools;

        static PageAboutOption self;
        int                    bugSize;

        /// <summary>
        /// initTipIcon must follow InitializeComponent because it sets TipIcon. The version line
        /// waits for Loaded so the page's controls exist.
        /// </summary>
        public PageAboutOption() {
            CFM = ConfManager.Entity();
            DM  = DeviceManager.Entity();
            App.onRadioBroadcast += new App.OnRadioBroadcast(onEvent);
            InitializeComponent();
            initTipIcon();
            this.Loaded += OnLoaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e) {
            initView(false);
        }

        /// <summary>
        /// Lazily creates the shared page on the first call and returns that same object
        /// afterwards, so the broadcast subscription is made once.
        /// </summary>
        public static PageAboutOption Entity() {
            if (self == null) {
                self = new PageAboutOption();
            }
            return self;
        }

        /// <summary>
        /// Codes 4014 and 4018–4020 pass type -1, which showWindon treats as a call from outside
        /// the page. Unlisted codes are ignored.
        /// </summary>
        public void onEvent(int evt, object obj) {
            switch (evt) {
            case 19:
            case 900:
            case 901:
            case 902:
            case 903:
                initView(false);
                break;
            case 4009:
                initTipIcon();
                break;
            case 4014:
            case 4018:
            case 4019:
            case 4020:
                showWindon(evt, obj, -1);
                break;
            case 7023:
                CloseMain();
                break;
            }
        }

        /// <summary>
        /// Unsubscribes first so no later broadcast refreshes this page or opens a window. Then it
        /// closes each child window that was created; ?. skips those never opened.
        /// </summary>
        void CloseMain() {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate {
                App.onRadioBroadcast -= onEvent;
                Prompt?.Close();
                AboutHelp?.Close();
                FeedBack?.Close();
                ProAndPriTools?.Close();
            }));
        }

        public void initTipIcon() {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate {
                TipIcon.Visibility = AppState.Entity().versionInfo.isUpgread() ? Visibility.Visible : Visibility.Hidden;
            }));
        }private void initView(bool isInit) {
            // With isInit true the title comes from the configured pid_vid, otherwise from the
            // connected mouse's product name. An unmatched value leaves the title unchanged.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate{
                if (isInit) {
                    switch (CFM.conf.pid_vid) {
                    case "b014_10d6":
                        Product_title.Content = "灵犀智能鼠标M1";
                        break;
                    case "501d_2717":
                        Product_title.Content = "灵犀语音鼠标";
                        break;
                    }
                } else {
                    switch (DM.Mouse.product) {
                    case ("M1"):
                        Product_title.Content = "灵犀智能鼠标M1";
                        break;
                    case ("MM34"):
                        Product_title.Content = "灵犀语音鼠标";
                        break;
                    }
                }

                // For version 1.2, mouse firmware 3.4 and no receiver version, the text becomes
                // "软件 V1.2/鼠标固件 V3.4/接收器固件" and HintImg shows. A null mouse version just drops the
                // middle part.
                string str = "软件 V" + App.version;
                if (DM.Mouse.mouseVersion != null ) {
                    str = str + "/鼠标固件 V" + DM.Mouse.mouseVersion;
                }

                if (DM.Mouse.dongleVersion != null) {
                    HintImg.Visibility = Visibility.Collapsed;
                    str = str + "/接收器固件 V" + DM.Mouse.dongleVersion;
                } else {
                    HintImg.Visibility = Visibility.Visible;
                    str = str + "/接收器固件";
                }
                mouseversion.Text = str;

                // The grey background marks logging as on. runDbug switches it both ways.
                if (CFM.conf.isLog) {
                    DBUGVIEW.Background = new BrushConverter().ConvertFrom("#AAA") as SolidColorBrush;
                }

                App.Debug(str);
            }));
        }

        /// <summary>
        /// Shown windows are checked in the order Prompt, AboutHelp, FeedBack, ProAndPriTools; the
        /// first shown one is raised and nothing new opens. With type -1 (broadcasts), the upgrade
        /// prompt opens modeless and help or feedback opens modal, all without an owner. Positive
        /// types come from buttons, and those windows are owned by MainWindow.main.
        /// </summary>
        void showWindon(int evt, object obj, int type) {
            if ((Prompt != null && Prompt.isShow == true)) {
                Prompt.OnTop();
                return;
            }
            if (AboutHelp != null && AboutHelp.isShow == true) {
                AboutHelp.OnTop();
                return;
            }
            if (FeedBack != null && FeedBack.isShow == true) {
                FeedBack.OnTop();
                return;
            }
            if (ProAndPriTools != null && ProAndPriTools.isShow == true) {
                ProAndPriTools.OnTop();
                return;
            }

            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate{
                try {
                    switch (evt) {
                    case 4014:
                    case 4018:
                        Prompt = new PromptUpgradeWindow(this, evt, obj, CFM);
                        if (type != -1) {
                            Prompt.Owner = MainWindow.main;
                            Prompt.ShowDialog();
                            Prompt.Activate();
                        } else {
                            Prompt.Show();
                            Prompt.Activate();
                        }
                        break;
                    case 4019:
                        AboutHelp = new AboutHelpWindow(CFM);
                        if (type != -1) {
                            AboutHelp.Owner = MainWindow.main;
                        }
                        AboutHelp.ShowDialog();
                        AboutHelp.Activate();
                        break;
                    case 4020:
                        // Feedback needs a signed-in account; when IsLogin returns false nothing
                        // opens.
                        if (!AppState.IsLogin(true, "请先登录小米帐号再使用")) {
                            break;
                        }
                        FeedBack = new FeedBackWindow(CFM);
                        if (type != -1) {
                            FeedBack.Owner = MainWindow.main;
                        }
                        FeedBack.ShowDialog();
                        FeedBack.Activate();
                        break;
                    // evt -1 comes only from menu tags 2–4, and type carries that tag number into
                    // ProtocolPrivacy.
                    case -1:
                        ProAndPriTools = new ProtocolPrivacy(type);
                        ProAndPriTools.Owner = MainWindow.main;
                        ProAndPriTools.ShowDialog();
                        ProAndPriTools.Activate();
                        break;
                    }
                } catch (Exception e) {
                    App.Debug("[ABOUT WINDOW EX] [" + e.Message + "]");
                }
            }));
        }

        void LableClick(object sender, RoutedEventArgs e) {
            showWindon(4018, null, 1);
        }

        /// <summary>
        /// Tags 0 and 1 depend on the configured pid_vid: one id opens a web page, the other opens
        /// the help or feedback window, and other ids do nothing. Tags 2–4 are parsed and passed as
        /// type, so tag "3" opens ProtocolPrivacy(3).
        /// </summary>
        void AboutClick_Menu(object sender, RoutedEventArgs e) {
            RadioButton btn = (RadioButton)sender;
            switch (btn.Tag as string) {
            case ("0"):
                switch (CFM.conf.pid_vid) {
                case "b014_10d6":
                    Utils.OpenWebStart("www.mouse-vendor.example/m1/more");
                    break;
                case "501d_2717":
                    showWindon(4019, null, 1);
                    break;
                }
                break;
            case ("1"):
                switch (CFM.conf.pid_vid) {
                case "b014_10d6":
                    Utils.OpenWebStart("www.mouse-vendor.example/#contact");
                    break;
                case "501d_2717":
                    showWindon(4020, null, 1);
                    break;
                }
                break;
            case ("2"):
            case ("3"):
            case ("4"):
                showWindon(-1, null, int.Parse((string)btn.Tag));
                break;
            }
        }

        #region function

        /// <summary>
        /// The popup appears only when dongleVersion is null, the same case in which initView shows
        /// HintImg.
        /// </summary>
        void Main_MouseEnter(object sender, MouseEventArgs e) {
            if (DM.Mouse.dongleVersion == null) {
                WarningPopup.IsOpen = true;
            }
        }

        void Main_MouseLeave(object sender, MouseEventArgs e) {
            WarningPopup.IsOpen = false;
        }

        /// <summary>
        /// The first click starts the timer thread; later clicks only raise the count until runDbug
        /// resets it.
        /// </summary>
        void DEBUG_Event(object sender, EventArgs e) {
            if (bugSize == 0) {
                new Thread(runDbug).Start();
            }
            bugSize++;
        }

        /// <summary>
        /// After 5 seconds, more than 60 clicks (say 70) flips logging. The background turns grey
        /// when logging switches on and transparent when it switches off, App.log follows, and
        /// WriteConf saves the setting. With 60 or fewer clicks, only the count resets.
        /// </summary>
        void runDbug() {
            Thread.Sleep(5000);
            if (bugSize > 60) {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate {
                    if (CFM.conf.isLog) {
                        DBUGVIEW.Background = new BrushConverter().ConvertFrom("#00000000") as SolidColorBrush;
                    } else{
                        DBUGVIEW.Background = new BrushConverter().ConvertFrom("#AAA") as SolidColorBrush;
                    }
                    CFM.conf.isLog = !CFM.conf.isLog;
                    App.log = CFM.conf.isLog;
                    CFM.WriteConf();
                }));
            }
            bugSize = 0;
        }
        #endregion
    }
}
