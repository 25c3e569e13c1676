/*
 * The main WPF window is the application's hub. Its constructor starts the embedded Gecko engine,
 * fetches singleton managers and windows through their Entity() methods, builds the tray icon and
 * its menu, and subscribes OnMainEvent to the App broadcast channel. Integer event codes from that
 * channel drive the tray text, the connection and battery images, the login display and the
 * left-menu selection, and every control update is marshalled onto the dispatcher thread.
 * MenuCheck sets a left-menu item's IsChecked, and MenuClick turns an element's numeric Tag into
 * an OnNavigationClick call, which navigates MainFrame and brings the window forward. Closing only
 * hides the window; real shutdown runs through OnRelease.
 */
using RestSharp;
using System;
using System.Diagnostics;
using System.Management;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using taldevo.ui.prtsc;
using taldevo.core;
using taldevo.ui;
using taldevo.ui.setting;
using Gecko;
using System.Windows.Threading;

namespace taldevo
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        //主窗体
        public static MainWindow main;
        /// <summary>
        /// Filled in by the static ClearCookie from the Gecko cookie service, so it stays null
        /// until that method runs.
        /// </summary>
        public static nsICookieManager CookieManager;
        
        //托盘菜单项目
        string[] MenuText = new string[] { "打开主界面", "基础设置", "小爱捷径", "帮助中心", "意见反馈", "退出" };
        /// <summary>
        /// Built in WindowThd_InitViews but attached to the tray icon only when event 4005 arrives;
        /// it has one extra DBUG slot when App.isDebug is set.
        /// </summary>
        System.Windows.Forms.MenuItem[] menus;

        //界面指针
        public NotifyIcon menuIcon;
        /// <summary>
        /// These references are all assigned from Entity() calls in WindowThd_InitTools, which runs
        /// before InitializeComponent.
        /// </summary>
        public DeviceManager DM;
        public AppState AS;
        public ShortcutWindow SW;
        public PrtscWindow Prtsc;
        public ShortcutOcr OCR;
        ToastViewTranslate TVT;
        public ToastViewMainWindow TVMW;
        public HotKeyHelper HK;
        public GlobalHook GH;
        public ConfManager CFM;
        OperatorManager OM;
        AsrManager AM;
        PlayerManager PM;
        RecordManager RM;
        /// <summary>
        /// Created only when App.isDebug or App.log is set, so it is null otherwise; the DBUG menu
        /// entry that uses it exists only in debug mode.
        /// </summary>
        DBUG dbug;
        /// <summary>
        /// Currently selected left-menu page. A value of -1 means none has been chosen yet:
        /// MenuClick ignores clicks while it is -1, and MenuCheck promotes it to 1.
        /// </summary>
        int index = -1;
        /// <summary>
        /// Set by OnMouseLeave and cleared by OnMouseEnter; the delayed close in OnMouseLeave
        /// closes the popup only if this is still true after 500 ms.
        /// </summary>
        bool isHidePopup = false;
        /// <summary>
        /// Last connected state code, 902 or 903, stored by those cases; the 19/900 case reads it
        /// to decide whether to show the Bluetooth-unconnected image.
        /// </summary>
        int linkTypepreview;
        /// <summary>
        /// Last known window position, refreshed by MainWindow_LayoutUpdated and OnNavigationClick;
        /// this file only reads it in that comparison.
        /// </summary>
        double Wintop, Winleft;
         
        public MainWindow()
        {
            // The window starts with zero height; OnNavigationClick sets it to 510 when a page is
            // first shown.
            Height = 0;
            main = this;
            // Gecko is initialized before any manager or window is created, so later Entity()
            // calls find it ready; a failure here is only logged and startup continues.
            InitBroswer();
            // Managers are created and OnMainEvent is subscribed before InitializeComponent, so
            // broadcasts can arrive early; handlers touch named controls only inside
            // Dispatcher.Invoke.
            WindowThd_InitTools();
            InitializeComponent();
            WindowThd_InitViews();
            // Handlers for closing, state changes, layout and application release are attached
            // only after all fields and controls exist.
            this.Closing += new System.ComponentModel.CancelEventHandler(OnClosing);//窗体关闭事件
            this.StateChanged += new EventHandler(MainWindow_StateChanged);//窗口状态变化事件
            this.LayoutUpdated += new EventHandler(MainWindow_LayoutUpdated);
            App.onSystemRelease += new App.OnSystemRelease(OnRelease);//系统退出

            // Show followed by Hide creates the native window handle without leaving the window on
            // screen.
            Show();
            Hide();
        }

        public void InitBroswer()
        {
            try
            {
                // Profile monitoring is switched off before Initialize, and Gecko loads its
                // runtime from the application's base directory.
                Gecko.Xpcom.EnableProfileMonitoring = false;
                Xpcom.Initialize(AppDomain.CurrentDomain.BaseDirectory);
                // The preference can be set only after Xpcom.Initialize has succeeded; if
                // Initialize throws, this line is skipped along with it.
                GeckoPreferences.User["browser.xul.error_pages.enabled"] = true;
            }
            catch (Exception e)
            {
                App.Debug("[LOAD ERROR] [" + e.Message + "]");
            }
        }

        //退出整个系统
        public void OnRelease()
        {
            //退出 UI线程
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => {
            //所有界面进入退出流程
            App.radioEvent(7023, null);
                //主窗体退出
                isExit = true;
                // Moving the window far off-screen makes it invisible at once, while the real
                // Close is queued later from the worker thread.
                Left = 1000000;
                // The debug window exists only when it was created, so both the null check and
                // App.isDebug guard the Close.
                if (dbug != null && App.isDebug) dbug.Close();
                //图标退出
                menuIcon.Visible = false;
                // The tray icon is hidden before being disposed, so it does not linger in the
                // notification area.
                menuIcon.Dispose();
                //停止监听广播
                App.onRadioBroadcast -= new App.OnRadioBroadcast(OnMainEvent);
                // Gecko is shut down on the UI thread, inside the same synchronous Invoke; the
                // worker thread below starts only after this block has run.
                Shutdown();
            }));
            //工作线程
            new Thread(() => {
                // Releases AppState, DeviceManager and AsrManager in that order. An exception in
                // one skips those after it and is only logged.
                try
                {
                    AS.OnRelease();
                    DM.OnRelease();
                    AM.OnRelease();
                }
                catch (Exception e)
                {
                    App.Debug("[RELEASE EXCEPTION]" + e.Message);
                }
                // After the 30 ms pause, Close is queued at Background priority and App.Kill runs
                // without waiting for it.
                Thread.Sleep(30);//延时30毫秒彻底退出进程
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() => {Close();}));
                App.Kill();
            }).Start();
        }

        /// <summary>
        /// Gecko shutdown failures are logged and swallowed so the exit sequence continues.
        /// </summary>
        public void Shutdown()
        {
            try
            {
                Xpcom.Shutdown();
            }
            catch (Exception e)
            {
                App.Debug("[SHUTDOWN EXCEPTION]" + e.Message);
            }
        }

        private void MainWindow_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires after every layout pass, so the stored position changes only
            // when Top or Left actually differ.
            if (Top != Wintop || Left != Winleft)
            {
                Wintop = Top;
                Winleft = Left;
            }
        }
          
        /// <summary>
        /// 窗口状态变化时切换标题栏样式
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // Only Normal hides the title bar; both Minimized and Maximized take the else branch
            // and get the standard border.
            if (WindowState == WindowState.Normal)
            {
                this.WindowStyle = WindowStyle.None;//隐藏标题栏
            }
            else
            {
                this.WindowStyle = WindowStyle.SingleBorderWindow;//显示标题栏
            }
        }

        //初始化资源指针
        private void WindowThd_InitViews()
        {
            // The tray icon starts with the unconnected image, and events 19/900 through 903
            // replace it later.
            menuIcon = new NotifyIcon();
            menuIcon.Text = "小爱鼠标";
            menuIcon.Icon = Properties.Resources.mouse_Unconnect;
            menuIcon.Visible = true; //图标可显示

            // With six entries in MenuText, the array holds 6 items normally and 7 in debug mode.
            menus = new System.Windows.Forms.MenuItem[App.isDebug ? MenuText.Length + 1 : MenuText.Length];
            for (int i = 0; i < MenuText.Length; i++)
            {
                menus[i] = new System.Windows.Forms.MenuItem(MenuText[i]);
                menus[i].Click += new EventHandler(Menu_Click);
                // The Tag holds the display text, and Menu_Click switches on the Tag, so a menu
                // text and its case label must match exactly.
                menus[i].Tag = MenuText[i];
            }
            if(App.isDebug)
            {
                menus[MenuText.Length] = new System.Windows.Forms.MenuItem("DBUG");
                menus[MenuText.Length].Click += new EventHandler(Menu_Click);
                menus[MenuText.Length].Tag = "DBUG";
            }
        }

        private void WindowThd_InitTools()
        {
            CFM = ConfManager.Entity();
            DM = DeviceManager.Entity();
            AM = AsrManager.Entity();
            OM = OperatorManager.Entity();
            PM = PlayerManager.Entity();
            RM = RecordManager.Entity();
            TVT = ToastViewTranslate.Entity();
            TVMW = ToastViewMainWindow.Entity();
            SW = ShortcutWindow.Entity();
            Prtsc = PrtscWindow.Entity();
            OCR = ShortcutOcr.Entity();
            AS = AppState.Entity();
            // HotKeyHelper and GlobalHook are created through the dispatcher at ApplicationIdle
            // priority, and event 4031 is broadcast only after both exist.
            Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new ThreadStart(() => { HK = HotKeyHelper.Entity(); GH = GlobalHook.Entity(); App.radioEvent(4031, null); }));
            if (App.isDebug || App.log) dbug = new DBUG(CFM);
            // Subscribing before InitConf means any broadcast raised while configuration loads
            // already reaches OnMainEvent.
            App.onRadioBroadcast += new App.OnRadioBroadcast(OnMainEvent);
            CFM.InitConf();
            // The training-plan page singleton is created up front; the returned instance is not
            // kept.
            PageTrainingPlan.Entity();
        }

        /// <summary>
        /// 事件中心监听
        /// </summary>
        private void OnMainEvent(int state, object obj)
        {
            // Every case runs inside an empty catch, so any exception, including a bad cast of
            // obj, silently ends handling of that event.
            try
            {
                switch (state)
                {
                    case 4005://ui初始化完成
                        // Dispatcher.Invoke is synchronous, so the broadcasting thread waits until
                        // the tray and UI updates finish.
                        Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                        // The tray context menu and left-click handler are attached only here, so
                        // the tray icon has no menu before UI initialization completes.
                        menuIcon.ContextMenu = new System.Windows.Forms.ContextMenu(menus);
                        menuIcon.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MenuIcon_MouseDown);

                            // On first start the flag is cleared and the guide window opens;
                            // otherwise RunDesktop runs on its own thread.
                            if (CFM.conf.isFristStart)//首次启动
                            {
                                CFM.clearFirst("start");
                                new GuideWindow();
                            }
                            else
                            {
                                new Thread(RunDesktop).Start();
                            }
                        }));
                        // This runs on the broadcasting thread after the UI block. A saved login
                        // restores the display from stored data, and then the device, speech and
                        // app-state managers initialize.
                        if (CFM.conf.accountConf.IsCode) initUserInfo(null);
                        DM.Init();
                        AM.InitAsr();
                        AS.Init();
                        // GlobalHook is marked ready only after the device, speech and app-state
                        // initialization calls above have returned.
                        GH.isInitDone = true;
                        break;
                    // Codes 19 and 900 share the unconnected display.
                    case 19:
                    case 900:
                        Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            menuIcon.Icon = Properties.Resources.mouse_Unconnect;
                            // The tray text follows the configured pid_vid; any other value leaves
                            // the text unchanged.
                            switch (CFM.conf.pid_vid)
                            {
                                case "b014_10d6":
                                    menuIcon.Text = "声悦智能鼠标M1";
                                    break;
                                case "501d_2717":
                                    menuIcon.Text = "星辰小爱鼠标";
                                    break;
                            }
                            PowerImg.Source = UIHelper.initImgSource("/res/image/notconnect_icon.png");
                            // If the last connection was Bluetooth (903), a Bluetooth-unconnected
                            // image is shown; after a USB receiver link (902) or none, the image
                            // is hidden.
                            if (linkTypepreview == 903)
                            {
                                ConnectImg.Source = UIHelper.initImgSource("/res/image/bleunconnect_icon.png");
                                ConnectImg.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                ConnectImg.Visibility = Visibility.Hidden;
                            }
                            tip.Content = "未连接";
                        }));
                        break;
                    case 901:
                        Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            // This state shows the gray receiver image with a not-connected label.
                            menuIcon.Icon = Properties.Resources.mouse_findDongle;
                            switch (CFM.conf.pid_vid)
                            {
                                case "b014_10d6":
                                    menuIcon.Text = "声悦智能鼠标M1";
                                    break;
                                case "501d_2717":
                                    menuIcon.Text = "星辰小爱鼠标";
                                    break;
                            }
                            PowerImg.Source = UIHelper.initImgSource("/res/image/notconnect_icon.png");
                            ConnectImg.Source = UIHelper.initImgSource("/res/image/dongleconnect_grayicon.png");
                            ConnectImg.Visibility = Visibility.Visible;
                            tip.Content = "未连接";
                        }));
                        break;
                    case 903://蓝牙已连接
                        Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            // The battery percentage is read once, so the tray text, the image and
                            // the label all show the same value.
                            int mousePower = DM.Mouse.mousePower;
                            menuIcon.Icon = Properties.Resources.mouse_dongleConnect;
                            // Tray text depends on DM.Mouse.product; any product other than M1 or
                            // MM34 leaves the previous text in place.
                            switch (DM.Mouse.product)
                            {
                                case "M1":
                                    menuIcon.Text = "声悦智能鼠标M1 \n蓝牙已连接 " + mousePower + "%";
                                    break;
                                case "MM34":
                                    menuIcon.Text = "星辰小爱鼠标 \n蓝牙已连接 " + mousePower + "%";
                                    break;
                            }
                            PowerImg.Source = UIHelper.initImgSource(Utils.GetpowerLevel(mousePower));
                            tip.Content = "已连接，电量 " + mousePower + "%";
                            // In this case state is 903, so the Bluetooth image is chosen.
                            String image = (state == 903) ? "bleconnect_icon" : "dongleconnect_icon";
                            ConnectImg.Source = UIHelper.initImgSource("/res/image/" + image + ".png");
                            ConnectImg.Visibility = Visibility.Visible;
                            // The connection type is remembered so that a later disconnect
                            // (19/900) knows which image to show.
                            linkTypepreview = state;
                        }));
                        break;
                    case 902://USB接收器已连接
                        Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            int mousePower = DM.Mouse.mousePower;
                            menuIcon.Icon = Properties.Resources.mouse_dongleConnect;
                            switch (DM.Mouse.product)
                            {
                                case "M1":
                                    menuIcon.Text = "声悦智能鼠标M1 \nUSB接收器已连接 " + mousePower + "%";
                                    break;
                                case "MM34":
                                    menuIcon.Text = "星辰小爱鼠标 \nUSB接收器已连接 " + mousePower + "%";
                                    break;
                            }
                            PowerImg.Source = UIHelper.initImgSource(Utils.GetpowerLevel(mousePower));
                            tip.Content = "已连接，电量 " + mousePower + "%";
                            // In this case state is 902, so the conditional selects
                            // dongleconnect_icon.
                            String image = (state == 903) ? "bleconnect_icon" : "dongleconnect_icon";
                            ConnectImg.Source = UIHelper.initImgSource("/res/image/" + image + ".png");
                            ConnectImg.Visibility = Visibility.Visible;
                            linkTypepreview = state;
                        }));
                        break;
                    // Battery refresh: the image and label update only when DM.Mouse.isMouse() is
                    // true.
                    case 113://电量刷新
                        Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            int mousePower = DM.Mouse.mousePower;
                            if (DM.Mouse.isMouse())
                            {
                                PowerImg.Source = UIHelper.initImgSource(Utils.GetpowerLevel(mousePower));
                                tip.Content = "已连接，电量 " + mousePower + "%";
                            }
                            // The tray text is rewritten only if it already carries one of the
                            // connected prefixes. For example, a Bluetooth text ending in 80%
                            // becomes one ending in 75% when mousePower is 75; a not-connected
                            // text stays as it is.
                            if (menuIcon.Text.Contains("星辰小爱鼠标 \nUSB接收器已连接"))
                            {
                                menuIcon.Text = "星辰小爱鼠标 \nUSB接收器已连接 " + mousePower + "%";
                            }
                            else if (menuIcon.Text.Contains("星辰小爱鼠标 \n蓝牙已连接"))
                            {
                                menuIcon.Text = "星辰小爱鼠标 \n蓝牙已连接 " + mousePower + "%";
                            }
                            if (menuIcon.Text.Contains("声悦智能鼠标M1 \nUSB接收器已连接"))
                            {
                                menuIcon.Text = "声悦智能鼠标M1 \nUSB接收器已连接 " + mousePower + "%";
                            }
                            else if (menuIcon.Text.Contains("声悦智能鼠标M1 \n蓝牙已连接"))
                            {
                                menuIcon.Text = "声悦智能鼠标M1 \n蓝牙已连接 " + mousePower + "%";
                            }

                        }));
                        break;

                    case 1019://未登录
                        // Selects the account menu item and resets the display to the logged-out
                        // state.
                        MenuCheck(0);
                        LogoutInfo();
                        break;
                    case 4026://用户信息
                        // obj must be an XaUserInfo here, or the cast throws and the outer catch
                        // drops the event.
                        initUserInfo((XaUserInfo)obj);
                        break;
                    case 8002:
                        MenuCheck(4);
                        break;
                    case 7024:
                        MenuCheck(3);
                        break;
                    case 7014:
                        // obj must be a boxed int holding a menu index.
                        MenuCheck((int)obj);
                        break;
                    case 1050://调试信息
                        Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            // Shows the Debug label with obj as its content.
                            Debug.Visibility = Visibility.Visible;
                            Debug.Content = obj;
                        }));
                        break;
                }
            }
            catch { }
        }

        public void RunDesktop()
        {
            // Runs on a background thread started from the 4005 case, so this 4-second wait does
            // not block the UI before event 4023 goes to the toast window.
            Thread.Sleep(4000);
            TVMW.OnEvent(4023, null);
        }

        #region 事件绑定
        /// <summary>
        /// 托盘图标菜单默认单击事件
        /// </summary>
        private void Menu_Click(object sender, EventArgs e)
        {
            // Cases match the Tag text set in WindowThd_InitViews; any tag without a case is
            // ignored.
            switch ((string)((System.Windows.Forms.MenuItem)sender).Tag)//全局 UI变化事件向下传递
            {
                    case "打开主界面"://主窗口
                        MenuCheck(1); break;
                    case "基础设置":
                        MenuCheck(5); break;
                    case "小爱捷径":
                        App.radioEvent(8009, null); break;
                    case "退出":
                        App.release(); break;
                    case "DBUG":
                        // The about-page singleton is obtained before the debug window is shown;
                        // its return value is unused.
                        PageAboutOption.Entity();
                        dbug.UIShow();
                        break;
                //帮助中心
                case "帮助中心":
                        // The configured pid_vid picks either a web page or a 4019 broadcast
                        // carrying the about page; any other pid_vid does nothing.
                        switch (CFM.conf.pid_vid)
                        {
                            case "b014_10d6":
                                Utils.OpenWebStart("www.vendor.example/m1/more");
                                break;
                            case "501d_2717":
                                App.radioEvent(4019, PageAboutOption.Entity());
                                break;
                        }
                            break;
                  //意见反馈
                 case "意见反馈":
                        // The same pid_vid split as the help entry, using broadcast 4020.
                        switch (CFM.conf.pid_vid)
                        {
                            case "b014_10d6":
                                Utils.OpenWebStart("www.vendor.example/#contact");
                                break;
                            case "501d_2717":
                                App.radioEvent(4020, PageAboutOption.Entity());
                                break;
                        }
                            break;
            }
        }

        /// <summary>
        /// 切换左侧菜单
        /// </summary>
        private void MenuClick(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored until MainFrame exists and a page has been selected. The sender's
            // Tag must be a numeric string, or int.Parse throws.
            if (MainFrame != null && index != -1)
                OnNavigationClick(int.Parse((string)((FrameworkElement)sender).Tag));
        }
        #endregion

        #region 菜单面板
        /// <summary>
        /// Set only by OnRelease.
        /// </summary>
        public bool isExit;
        private void MenuIcon_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A left click on the tray reopens the last selected page; if none was selected (-1),
            // MenuCheck turns that into page 1.
            if (e.Button == MouseButtons.Left)
                MenuCheck(index);
        }
        public void OnNavigationClick(int index)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    // The window gets its full height here, replacing the zero height set in the
                    // constructor.
                    Height = 500 + 10;
                    // The account page gets a white header background; every other page gets a
                    // light gray one.
                    AccountGrid.Background = (index == 0 )? Brushes.White: new SolidColorBrush(Color.FromArgb(0xFF, 0xF3, 0xF5, 0xF9));
                    switch (index)
                    {
                        case 0://账号
                            // When already logged in (IsCode), the account item is unchecked and
                            // the method returns before index is updated or the window is shown.
                            if (!CFM.conf.accountConf.IsCode) MainFrame.Navigate(PageAccount.Entity());
                            else { Account.IsChecked = false; return; }
                            App.radioEvent(7016, true);
                            break;
                        case 1://语音
                            MainFrame.Navigate(PageVoiceButton.Entity());
                            App.radioEvent(9102, null);
                            break;
                        case 2://翻译
                            MainFrame.Navigate(PageTranslationButton.Entity());
                            break;
                        case 3://小爱
                            MainFrame.Navigate(PageXiaoAi.Entity());
                            if (CFM.conf.xiaoAiInfo.IsSphere)
                                App.radioEvent(7008, true);
                            break;
                        case 4://训练计划
                            // The training plan requires login; otherwise the account item is
                            // selected instead and this call returns early.
                            if (!CFM.conf.accountConf.IsCode) { MenuCheck(0); return; }
                            MainFrame.Navigate(PageTrainingPlan.Entity());
                            App.radioEvent(9103, null);
                            break;
                        case 5://设置
                            MainFrame.Navigate(PageMouseSetting.Entity());
                            break;
                        case 6://关于
                            MainFrame.Navigate(PageAboutOption.Entity());
                            break;
                        case 10:
                            // Index 10 checks the training item through MenuCheck, which also
                            // stores 10 as the current index below.
                            MenuCheck(10);
                            break;
                    }
                    // The page index and window position are stored only after the navigation
                    // switch completes without an early return.
                    this.index = index;
                    Wintop = Top;
                    Winleft = Left;
                    if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
                    // Setting Topmost on, then Show and Activate, then Topmost off brings the
                    // window to the front without leaving it pinned above others.
                    Topmost = true;
                    Show();
                    Activate();
                    Topmost = false;
                }
                catch (Exception e)
                {
                    // Navigation errors are logged and swallowed, so the window may stay hidden.
                    App.Debug("[MAIN NAVIGATION] [" + e.Message + "]");
                }
            }));

        }
        
        /// <summary>
        /// 更改状态
        /// </summary>
        /// <param name="index">对应左侧菜单项</param>
        private void MenuCheck(int index)
        {
            // A request for -1 becomes page 1 and is stored. Otherwise, if no page has been stored
            // yet, 1 is stored while the requested index is still checked. For example,
            // MenuCheck(3) at startup stores 1 but checks the third menu item.
            if (index == -1)
            {
                index = this.index = 1;
            }else if(this.index == -1)
            {
                this.index = 1;
            }

            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => {
                switch (index)
                {
                    case 0:
                        // Clearing and then setting IsChecked makes the item raise Checked again
                        // even when it was already checked.
                        Account.IsChecked = false;
                        Account.IsChecked = true;
                        break;
                    case 1:
                        MainSitting.IsChecked = false;
                        MainSitting.IsChecked = true;
                        break;
                    case 2:
                        MainTranslate.IsChecked = false;
                        MainTranslate.IsChecked = true;
                        break;
                    case 3:
                        MainXa.IsChecked = false;
                        MainXa.IsChecked = true;
                        break;
                    case 5:
                        MainSet.IsChecked = false;
                        MainSet.IsChecked = true;
                        break;
                    // Indexes 4 and 10 both select the training item.
                    case 4:
                    case 10:
                        MainTrain.IsChecked = false;
                        MainTrain.IsChecked = true;
                        break;
                    case 6:
                        MainAbout.IsChecked = false;
                        MainAbout.IsChecked = true;
                        break;
                }
            }));
        }

        #endregion

        #region 登录成功后，退出登录
        public bool initUserInfo(XaUserInfo user)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => 
            {
                string nickname = "";
                ImageSource image = null;
                // The nickname tag starts as the UNGET marker and is replaced only when a user
                // object is supplied.
                NickName.Tag = PageAccount.Entity().UNGET;
                if (user != null)
                {
                    nickname = user.data.miliaoNick;
                    image = UIHelper.initNetworkImg(user.data.miliaoIcon);
                    NickName.Tag = nickname;
                    // A fresh nickname is stored encrypted, so a later call with null can show it
                    // again.
                    WriteCode(nickname);
                }
                else
                {
                    // Without a user, the stored text is decrypted with the account page KEY, or
                    // "未命名" is shown when nothing is stored.
                    nickname = CFM.conf.accountConf.text == null ? "未命名" : Utils.DecryptAES(CFM.conf.accountConf.text, PageAccount.Entity().KEY);
                }
                // Falls back to the default logo whenever no network image was loaded.
                image = image == null ? UIHelper.initImgSource("/res/image/account_logo.png") : image;
                // Names longer than 8 characters are cut to 7 plus "..."; a 10-character name
                // shows 7 characters and dots, while an 8-character name is kept whole.
                NicknamePopup.Content = NickName.Content = nickname.Length > 8 ? nickname.Substring(0, 7) + "..." : nickname;
                AccountPopup.ImageSource = image;
                FormIcon.ImageSource = image;
                // On the account or main page, the main item is checked and the account item is
                // taken out of its radio group.
                if (index == 0 || index == 1)
                {
                    MainSitting.IsChecked = true;
                    Account.GroupName = null;
                }
            }));
            // The result only reports whether a user was passed in; it is computed after the
            // synchronous Invoke returns.
            return user != null;
        }

        //退出登录
        public void LogoutInfo()
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // Both avatar images return to the default logo, and the nickname tag becomes the
                // LOGOUT marker that OnMouseEnter checks.
                FormIcon.ImageSource = AccountPopup.ImageSource = UIHelper.initImgSource("/res/image/account_logo.png");
                NickName.Tag = PageAccount.Entity().LOGOUT;
                NickName.Content = NicknamePopup.Content = "未登录";
                LoginPopup.IsOpen = false;
                // Passing null clears the stored nickname in the configuration.
                WriteCode(null);
            }));
        }

        public void WriteCode(string text)
        {
            // A null value is stored as null; any other text is AES-encrypted with the account
            // page KEY before the configuration is written.
            CFM.conf.accountConf.text = text == null ? text : Utils.EncryptAES(text, PageAccount.Entity().KEY);
            CFM.WriteConf();
        }

        public static void ClearCookie()
        {
            try {
                App.Debug("[MAIN CLEAR]");
                // The cookie manager is fetched by contract ID and then queried for its interface;
                // if that yields null, nothing is removed.
                CookieManager = Xpcom.GetService<Gecko.nsICookieManager>("@mozilla.org/cookiemanager;1");
                CookieManager = Xpcom.QueryInterface<nsICookieManager>(CookieManager);
                if (CookieManager == null)
                {
                    return;
                }
                CookieManager.RemoveAll();
                App.Debug("[MAIN CLEAR END]");
            }catch(Exception e)
            {
                // Errors from the Gecko calls are logged and ignored.
                App.Debug("[CLEAR] [" + e.Message + "]");
            }
        }
        public void LoginOut()
        {
            // Broadcasts 7002 first, then resets the display and puts the account item back into
            // the MainMenu group before selecting it.
            App.radioEvent(7002, null);
            LogoutInfo();
            LoginGrid.Visibility = Visibility.Hidden;
            Account.GroupName = "MainMenu";
            MenuCheck(0);
        }
        /// <summary>
        /// X关闭
        /// </summary>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps the window alive, so the title-bar X and Alt+F4 only hide
            // it.
            e.Cancel = true;//禁止窗口关闭
            Hide();//窗口关闭
        }

        private void OnMouseEnter(object sender , System.Windows.Input.MouseEventArgs e)
        {
            // An Image sender only shows the connection tip; the account logic below applies to
            // other senders.
            if (sender.GetType().Equals(typeof(System.Windows.Controls.Image)))
            {
                tip.Visibility = Visibility.Visible;
                return;
            }
            // Without a saved login, hovering does nothing more.
            if (!CFM.conf.accountConf.IsCode) return;
            // If the speech manager is not logged in, it is reinitialized; otherwise, while the
            // nickname is still UNGET, the token is broadcast with 4032.
            if (!AM.isLogin) { AM.InitAsr(); }
            else if (NickName.Tag != null && NickName.Tag.ToString().Equals(PageAccount.Entity().UNGET))
            {
                App.radioEvent(4032, AM.getToken());
            }
            // The popup opens for any tag except LOGOUT, and clearing isHidePopup cancels a close
            // still pending from OnMouseLeave.
            if (NickName.Tag != null && !NickName.Tag.ToString().Equals(PageAccount.Entity().LOGOUT))
            {
                LoginPopup.IsOpen = true;
                isHidePopup = false;
            }
        }

        private void OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (sender.GetType().Equals(typeof(System.Windows.Controls.Image)))
            {
                tip.Visibility = Visibility.Hidden;
                return;
            }
            if (!CFM.conf.accountConf.IsCode) return;
            // The popup closes 500 ms later only if the pointer has not re-entered, since
            // OnMouseEnter clears isHidePopup in the meantime.
            isHidePopup = true;
            new Thread(()=> 
            {
                Thread.Sleep(500);
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => {
                    if(isHidePopup)
                    LoginPopup.IsOpen = false;
                }));
            }).Start();
        }

        private void OnMouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                // The account popup is closed before the window drag starts.
                LoginPopup.IsOpen = false;
            }));
            try {
                // DragMove throws when the left button is no longer pressed; the empty catch
                // ignores that.
                DragMove();
            }
            catch { }
        }
        private void OnMainClick(object sender, RoutedEventArgs e)
        {
            // The button's XAML Name selects the action; other names only reach the broadcast
            // below.
            switch (((System.Windows.Controls.Button)sender).Name)
            {
                case "Logout":
                    ClearCookie();
                    LoginOut();
                    Account.IsChecked = true;
                    break;
                case "win_close":
                    Hide();
                    break;
                case "win_minimized":
                    WindowState = WindowState.Minimized;
                    break;
            }
            // Every button click also broadcasts 7025 with the name minus its win_ prefix. For
            // example, win_close becomes close, and Logout is sent unchanged.
            App.radioEvent(7025, ((System.Windows.Controls.Button)sender).Name.Replace("win_", ""));
        }
        #endregion
    }
}
