/*
 * Runs account login inside an embedded Gecko browser. initView loads the login address when the
 * network is up and otherwise shows an error panel with a retry action. The navigation handlers
 * send sign-up, help and download pages to the external browser, show the login view when a page
 * completes, and hand any redirect carrying a code to GetCode, which broadcasts it with event
 * 7001. A spinner thread runs while isRun is set. While the page is loaded, a polling thread
 * reloads once the network is up but the error panel is still shown.
 */
using RestSharp;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace taldevo.ui {
    public partial class PageAccount : Page {
        ConfManager CFM;
        AccountConf account;
        Gecko.GeckoWebBrowser MyBrowser;

        /// <summary>
        /// isRun keeps the spinner thread looping; angle is the spinner's current rotation in
        /// degrees.
        /// </summary>
        bool isRun;
        int  angle;

        /// <summary>
        /// Clearing isRunNet ends the poll loop. isLoad records that the page is shown and is
        /// required before polling starts.
        /// </summary>
        bool isRunNet;
        bool isLoad;

        public string LOGOUT = "RalteVia@_未登录";
        public string UNGET  = "RalteVia@_未命名";
        public string KEY;

        static PageAccount self;
        /// <summary>
        /// Holds the last code broadcast, so a redirect reported by several browser events is sent
        /// only once.
        /// </summary>
        string         tmpCode = "";

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int lpdwBufferLength);

        /// <summary>
        /// initGeckoView needs the host control from InitializeComponent and wires Loaded/Unloaded,
        /// so this order matters. initView then starts the first load.
        /// </summary>
        public PageAccount() {
            CFM     = ConfManager.Entity();
            account = CFM.conf.accountConf;
            KEY     = "KEY_PREFIX_PLACEHOLDER_" + CFM.conf.deviceid + "_KEY_SALT_PLACEHOLDER";

            App.onRadioBroadcast += new App.OnRadioBroadcast(onEvent);
            InitializeComponent();

            initGeckoView();
            initView();
        }

        public static PageAccount Entity() {
            if (self == null) {
                self = new PageAccount();
            }

            return self;
        }

        /// <summary>
        /// 4001 reloads only while the error panel is visible and the page is loaded;
        /// Dispatcher.Invoke reads the visibility on the UI thread. 1018 only stops the spinner.
        /// </summary>
        public void onEvent(int evt, object obj) {
            switch (evt) {
            case 4001:
                if (!Dispatcher.Invoke(() => NetErrer.Visibility == Visibility.Visible)) {
                    break;
                }
                if (isLoad) {
                    initView();
                }
                break;
            case 4002:
                initNetErrer("加载失败，请检查网络或刷新重试");
                break;
            case 1014:
                initNetErrer("登录异常，请重新登录");
                break;
            case 7002:
                initView();
                break;
            case 1018:
                isRun = false;
                break;
            case 7016:
                LoginOpen(obj);
                break;
            case 7025:
                if ((string)obj == "close") {
                    LoginOpen(false);
                }
                break;
            }
        }

        /// <summary>
        /// obj must be a boxed bool or null, and null is ignored. Clearing isRunNet ends a running
        /// poll loop. The new thread keeps polling only when obj is true, because RunNet returns at
        /// once when isLoad is false.
        /// </summary>
        public void LoginOpen(object obj) {
            if (obj == null) {
                return;
            }
            isLoad   = (bool)obj;
            isRunNet = false;
            new Thread(RunNet).Start();
        }

        public void initView() {
            if (AppState.IsNet()) {
                initWebView();
            } else {
                initNetErrer("加载失败，请检查网络或刷新重试");
            }
        }

        /// <summary>
        /// Clearing tmpCode lets the next login broadcast its code even if it equals the previous
        /// one.
        /// </summary>
        public void initUser() {
            tmpCode = "";
            AsrManager.Entity().isLogin = false;
        }

        /// <summary>
        /// The spinner starts here and stops once a page completes, a login page fails into the
        /// login view, or the error view shows. Navigation is queued onto the UI thread from a
        /// background thread.
        /// </summary>
        void initWebView() {
            App.Debug("initWebView");
            initUser();
            AngleRunderSwitch();

            string url = HttpHelper.getLoginUrl(CFM.conf.deviceid);

            new Thread(() => {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate {
                    NetErrer.Visibility = Visibility.Hidden;
                    Login.Visibility    = Visibility.Hidden;

                    InternetSetOption(IntPtr.Zero, 42, IntPtr.Zero, 0);
                    MyBrowser.Navigate(url);
                }));
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Can be called from any thread because all work is dispatched. It also stops the spinner
        /// and resets the login state.
        /// </summary>
        public void initNetErrer(string str) {
            App.Debug("initNetErrer");
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate {
                isRun = false;

                Hint.Content          = str;
                NetErrer.Visibility   = Visibility.Visible;
                Login.Visibility      = Visibility.Hidden;
                initUser();
            }));
        }

        /// <summary>
        /// The browser fills the WinForms host MyForm, and HTTP activity observation is turned off.
        /// </summary>
        public void initGeckoView() {
            MyBrowser = new Gecko.GeckoWebBrowser() {Dock = System.Windows.Forms.DockStyle.Fill, BackColor = System.Drawing.Color.White};
            MyForm.Child = MyBrowser;

            MyBrowser.UseHttpActivityObserver = false;
            MyBrowser.DocumentCompleted       += new EventHandler<Gecko.Events.GeckoDocumentCompletedEventArgs>(MyBrowser_DocumentCompleted);
            MyBrowser.Navigating              += new EventHandler<Gecko.Events.GeckoNavigatingEventArgs>(MyBrowser_Navigating);
            MyBrowser.NavigationError         += new EventHandler<Gecko.Events.GeckoNavigationErrorEventArgs>(MyBrowser_NavigationError);
            MyBrowser.Navigated               += new EventHandler<Gecko.GeckoNavigatedEventArgs>(MyBrowser_Navigated);
            MyBrowser.CreateWindow            += new EventHandler<Gecko.GeckoCreateWindowEventArgs>(MyBrowser_CreateWindow);
            this.Loaded                       += new RoutedEventHandler(PageAccount_Loaded);
            this.Unloaded                     += new RoutedEventHandler(PageAccount_Unloaded);
        }

        /// <summary>
        /// Pop-up requests are cancelled, and the address taken from the browser's status text (not
        /// from the event) opens externally. When offline, JudgeNet shows the error view and
        /// nothing opens.
        /// </summary>
        void MyBrowser_CreateWindow(object sender, Gecko.GeckoCreateWindowEventArgs e) {
            if (!JudgeNet()) {
                return ;
            }
            try {
                App.Debug("[BROSWER CREATE] [" + MyBrowser.StatusText + "]");
                string url = MyBrowser.StatusText;
                e.Cancel = true;
                Utils.OpenWebStart(url);
            } catch (Exception ex) {
                App.Debug("[BROSWER CREATE EXCEPTION] [" + ex.Message + "]");
            }
        }

        /// <summary>
        /// Failed loads are sorted in order. The redirect address still carries the code, so it
        /// goes to GetCode. Account login pages show the login view anyway. IsOutUrl pages and the
        /// sts/oauth address are ignored. Anything else shows the load error.
        /// </summary>
        void MyBrowser_NavigationError(object sender, Gecko.Events.GeckoNavigationErrorEventArgs e) {
            if (e == null || e.Uri == null) {
                return;
            }
            if (!JudgeNet()) {
                return;
            }
            App.Debug("[BROSWER NATIVIGATION ERROR] [" + e.Uri + "]");
            string url = e.Uri;

            if (url.Contains("http://voice-mouse.example/?")) {
                GetCode(url);
                return ;
            }
            if (url.Contains("account.xiaomi.com/oauth2") || url.Contains("account.xiaomi.com/pass")) {
                isRun = false;
                Login.Visibility = Visibility.Visible;
                return;
            }
            if (IsOutUrl(url) || url.Contains("account.xiaomi.com/sts/oauth?")) {
                return;
            }
            initNetErrer("加载失败，请检查网络或刷新重试");
        }

        /// <summary>
        /// Only the redirect is handled here; other pages are handled in DocumentCompleted.
        /// </summary>
        void MyBrowser_Navigated(object sender, Gecko.GeckoNavigatedEventArgs e) {
            if (e == null || null == e.Uri) {
                return;
            }
            if (!JudgeNet()) {
                return ;
            }
            App.Debug("[BROSWER NAVIGATED] [" + e.Uri?.ToString() + "]");
            try {
                string url = e.Uri.AbsoluteUri;
                if (url.Contains("http://voice-mouse.example/?")) {
                    GetCode(url);
                    return ;
                }
            } catch (Exception ex) {
                App.Debug("[BROSWER NAVIGATED EXCEPTION] [" + ex.Message + "]");
            }
        }

        /// <summary>
        /// Addresses matched by IsOutUrl are cancelled in the embedded browser and opened
        /// externally instead.
        /// </summary>
        void MyBrowser_Navigating(object sender, Gecko.Events.GeckoNavigatingEventArgs e) {
            if (e == null || null == e.Uri) {
                return;
            }
            if (!JudgeNet()) {
                return;
            }
            App.Debug("[BROSWER NAVIGATING] [" + e.Uri?.ToString() + "]");
            try {
                string url = e.Uri.AbsoluteUri;
                if (url == null) {
                    return;
                }
                if (IsOutUrl(url)) {
                    e.Cancel = true;
                    Utils.OpenWebStart(url);
                }
            } catch (Exception ex) {
                App.Debug("[BROSWER NAVIGATING EXCEPTION] [" + ex.Message + "]");
            }
        }

        /// <summary>
        /// Each completed document starts RunNet, whose isRunNet guard keeps a single loop. An
        /// error page counts as a failure unless its address holds the code or a redirect_uri
        /// parameter. Otherwise the spinner stops and the login view shows. The injected script
        /// whitens the page, hides horizontal scrolling and blocks selection and the context menu,
        /// and its try/catch keeps script errors inside the page.
        /// </summary>
        void MyBrowser_DocumentCompleted(object sender, Gecko.Events.GeckoDocumentCompletedEventArgs e) {
            if (e == null || null == e.Uri) {
                return;
            }
            if (!JudgeNet()) {
                return;
            }
            new Thread(RunNet).Start();
            App.Debug("[BROSWER COMPLETED] [" + e.Uri?.ToString() + "]");
            try {
                string url = e.Uri.AbsoluteUri;
                if (url.Contains("http://voice-mouse.example/?")) {
                    GetCode(url);
                    return ;
                }
                if (url.Contains("res://ieframe.dll") && !url.Contains("http://voice-mouse.example/?code") && !url.Contains("redirect_uri%3D")) {
                    initNetErrer("加载失败，请检查网络或刷新重试");
                    return ;
                }
                isRun            = false;
                Login.Visibility = Visibility.Visible;
                Gecko.JQuery.JQueryExecutor executor = new Gecko.JQuery.JQueryExecutor(MyBrowser.Window);
                executor.ExecuteJQuery("try{document.body.style.background = '#fff'; document.body.style.overflowX='hidden'; document.body.style.MozUserSelect = 'none'; document.oncontextmenu=function(e){return false;}; } catch(e){} ");

            } catch (Exception ex) {
                App.Debug("[BROSWER COMPLETED EXCEPTION] [" + ex.Message + "]");
            }
        }

        /// <summary>
        /// Stops the poll loop and blocks new ones until Loaded sets isLoad again.
        /// </summary>
        void PageAccount_Unloaded(object sender, RoutedEventArgs e) {
            isRunNet = false;
            isLoad   = false;
        }

        void PageAccount_Loaded(object sender, RoutedEventArgs e) {
            isLoad = true;
            new Thread(RunNet).Start();
        }

        /// <summary>
        /// Returns false and shows the error view when offline, so callers can simply return.
        /// </summary>
        public bool JudgeNet() {
            if (!AppState.IsNet()) {
                initNetErrer("加载失败，请检查网络或刷新重试");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns at once while a loop already runs or when the page isn't loaded. Each second, if
        /// the network is up, the error panel is visible and the page is loaded, it calls initView.
        /// Going offline ends the loop, so polling restarts only through Loaded, LoginOpen or a
        /// completed document.
        /// </summary>
        public void RunNet() {
            if (isRunNet || !isLoad) {
                return;
            }
            isRunNet = true;

            while (isRunNet) {
                if (AppState.IsNet()) {
                    if (Dispatcher.Invoke(() => NetErrer.Visibility == Visibility.Visible) && isLoad) {
                        initView();
                    }
                } else {
                    break;
                }
                Thread.Sleep(1000);
            }
            isRunNet = false;
        }

        /// <summary>
        /// The code is the text between "code=" and "&amp;state". For "...?code=ab12&amp;state=x",
        /// size is the index after "code=" and the result is "ab12". A redirect without the code
        /// (the user denied access) or without "&amp;state" after it shows the login error view.
        /// </summary>
        public void GetCode(string url) {
            // The spinner keeps running until something clears isRun, such as event 1018 or the
            // error view.
            AngleRunderSwitch();
            int    size  = url.IndexOf("code=") + 5;
            int    last  = url.IndexOf("&state");
            if (size < 5 || last < size) {
                initNetErrer("登录异常，请重新登录");
                return;
            }

            string code = url.Substring(size, last - size);
            // The same code can arrive from Navigated, DocumentCompleted and NavigationError;
            // comparing with tmpCode lets only the first send event 7001.
            if (tmpCode != code) {
                tmpCode = code;

                App.radioEvent(7001, code);
            }
            Login.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Plain substring checks, so any address that contains one of these paths anywhere, even
        /// in its query, counts as external.
        /// </summary>
        public bool IsOutUrl(string url) {

            if (url.Contains("pass/register") 
                || url.Contains("pass/forgetPassword") 
                || url.Contains("helpcenter/faq")
                || url.Contains("g.home.mi.com/views/download-mihome.html") 
                || url.Contains("www.mi.com/appdownload/")
                || url.Contains("mina.mi.com/download")) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the default command of the IEXPLORE.EXE start-menu entry, trying the WOW6432Node
        /// key first. It returns the major part of that file's version, so "11.0.9600.16384" gives
        /// 11. A missing key, an empty value or any failure leaves 11.
        /// </summary>
        public int GetVersion() {
            int      Version = 11;

            try {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Clients\StartMenuInternet\IEXPLORE.EXE\shell\open\command");
                if (key == null) {
                    key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet\IEXPLORE.EXE\shell\open\command");
                }
                if (key != null) {
                    string value = key.GetValue(null)?.ToString();
                    if (!string.IsNullOrEmpty(value)) {
                        Version = int.Parse(System.Diagnostics.FileVersionInfo.GetVersionInfo(value)?.FileVersion.Split('.')[0]);
                    }
                    key.Close();
                }
            } catch {
            }
            App.Debug("IE Version:" + Version);
            return Version;
        }

        /// <summary>
        /// Adds 4 degrees per tick, wraps to 0 at 360, and rotates CircleBar about (20, 20) with a
        /// new transform each time.
        /// </summary>
        public void UIAngleSwitch() {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate {
                angle += 4;
                if (angle >= 360) {
                    angle = 0;
                }
                System.Windows.Media.RotateTransform transform = new System.Windows.Media.RotateTransform();
                transform.CenterX        = 20.0;
                transform.CenterY        = 20.0;
                transform.Angle          = angle;

                CircleBar.RenderTransform = transform;
            }));
        }

        /// <summary>
        /// Loops with 10 ms pauses until isRun is cleared. At 90 steps per turn, one turn takes at
        /// least 900 ms.
        /// </summary>
        void AngleRunderSwitch() {
            isRun = true;
            new Thread(new ThreadStart(delegate {
                while (isRun) {
                    UIAngleSwitch();
                    Thread.Sleep(10);
                }
            })).Start();
        }

        /// <summary>
        /// Clears cookies through MainWindow.ClearCookie, then reloads, or shows the error view
        /// again if still offline.
        /// </summary>
        void retry_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            MainWindow.ClearCookie();
            initView();
        }
    }
}
