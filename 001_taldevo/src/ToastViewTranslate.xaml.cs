/*
 * Shows a pop-up near the mouse that translates selected or supplied text. Broadcast events reach
 * OnEvent, which takes text from a stored feedback string or the clipboard and hands it to
 * Translate. Translate detects or reads the source and target languages, checks the length limit
 * and calls ShowMain, which either loads the translation page in an embedded Gecko browser with
 * the query in the URL or shows a hint chosen by DealCode. While the page loads, a worker thread
 * spins CircleBar; after navigation ShowWeb waits, sizes the window to the page body and reveals
 * it, and RunHeight keeps re-measuring while the body is still at the minimum. The flags isShow,
 * isRun and isRunHeight are shared between the UI thread and these worker threads and are reset by
 * HideMain; GHTool, created on event 4031, supplies the mouse point ShowMain uses for placement,
 * so it must exist before any ShowMain call.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Forms.Integration;
using Gecko;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace taldevo
{
    public partial class ToastViewTranslate : Window
    {
        /// <summary>
        /// Settings source; Translate reads transConf from it to choose between automatic language
        /// detection and a fixed language pair.
        /// </summary>
        private ConfManager CFM;
        /// <summary>
        /// Base address of the translation page, chosen once in the constructor; ShowMain appends a
        /// query string to it.
        /// </summary>
        private string transUrl = "";
        /// <summary>
        /// True from ShowMain until HideMain; the navigation handlers ignore events while it is
        /// false, and HideMain returns early when it is false.
        /// </summary>
        public bool isShow = false;
        /// <summary>
        /// Current spinner rotation in degrees, advanced by UIAngleSwitch and kept in the range 0
        /// to 356.
        /// </summary>
        private int angle = 0;
        /// <summary>
        /// Measured page height in device-independent units. The value 120.002 is both the floor
        /// SetHeight clamps to and the mark RunHeight treats as not yet measured.
        /// </summary>
        private double height = 120.002;
        private GeckoWebBrowser TransBrowser = null;
        /// <summary>
        /// Keeps the spinner thread started by AngleRunderSwitch looping; ShowWeb, DealFailed,
        /// HideMain and the failure branch of ShowMain clear it to stop that thread.
        /// </summary>
        private bool isRun = false;
        /// <summary>
        /// Single instance handed out by Entity.
        /// </summary>
        private static ToastViewTranslate self = null;
        public GHTool ghtool = null;
        /// <summary>
        /// Text supplied through event 1045. The next translate event uses it in place of the
        /// clipboard and then empties it, so it is used once.
        /// </summary>
        private string FeedBackText = null;
        /// <summary>
        /// Length limit for a translation: words for English, characters otherwise. The navigation
        /// handlers also pass it to ShowWeb as a 400 ms delay.
        /// </summary>
        private const int OUTMAX = 400;
        /// <summary>
        /// Local result codes passed to ShowMain and DealCode next to the numeric status codes the
        /// server returns.
        /// </summary>
        private const int T_NO_TEXT = 90000000;
        private const int T_OUTMAX = 90000001;
        private const int T_NOT_SUPPORT = 90000002;
        private const int T_SUCCESS = 90000003;
        /// <summary>
        /// Spinner time budget in milliseconds, counted in 10 ms steps by AngleRunderSwitch.
        /// </summary>
        private const int MAX_TIME = 120000;
        /// <summary>
        /// Keeps the polling thread started by RunHeight alive; HideMain clears it.
        /// </summary>
        private bool isRunHeight = false;
        public ToastViewTranslate()
        {
            InitializeComponent();
            // The debug flag picks which domain is prefixed to the page path.
            transUrl = (App.isDebug ? App.proviewDomain : App.productDomain) + App.translateH5WebUrl;
            initGeckoView();
            CFM = ConfManager.Entity();
            WindowStartupLocation = WindowStartupLocation.Manual;
            // Two Closing handlers are registered, and both set Cancel, so a Close call never
            // closes the window; the first handler also hides it.
            Closing += new System.ComponentModel.CancelEventHandler(ToastViewTranslate_Closing);
            App.onRadioBroadcast += OnEvent;
            Closing += Window_Closing;
        }
        /// <summary>
        /// Creates the window on the first call and returns that same instance on every later call.
        /// </summary>
        public static ToastViewTranslate Entity()
        {
            if (self == null)
            {
                self = new ToastViewTranslate();
            }
            return self;
        }
        /// <summary>
        /// Dispatches broadcast event codes. Some codes hide the window and announce it, some hide
        /// it silently, two start a translation, and the rest manage the feedback text, the mouse
        /// tracker or closing.
        /// </summary>
        private void OnEvent(int evt, object obj)
        {
            switch (evt)
            {
                case 1037:
                case 4022:
                case 7002:
                    HideMain(true);
                    break;
                case 1000:
                case 1001:
                case 1002:
                    HideMain(false);
                    break;
                case 202:
                case 8005:
                    // Translation needs a network connection and a logged-in account; if either
                    // check fails, the event is dropped with no hint shown.
                    if (!AppState.IsNet())
                    {
                        return;
                    }
                    if (!AppState.IsLogin(true, "请先登录Fabrikam帐号再使用"))
                    {
                        return;
                    }
                    string text = null;
                    // Blank or whitespace-only feedback text counts as absent, so the clipboard is
                    // read instead.
                    if (!string.IsNullOrEmpty(FeedBackText) && !string.IsNullOrWhiteSpace(FeedBackText))
                    {
                        text = FeedBackText;
                        // Emptying the feedback text here makes it apply to this one translation
                        // only.
                        FeedBackText = "";
                    }
                    else
                    {
                        text = ClipboardHelper.GetText();
                    }
                    if (!string.IsNullOrEmpty(text) && !string.IsNullOrWhiteSpace(text))
                    {
                        Translate(text);
                    }
                    else if (evt == 202)
                    {
                        App.radioEvent(7017, null);
                    }
                    else
                    {
                        ShowMain(T_NO_TEXT, null);
                    }
                    break;
                case 7025:
                    FeedBackText = null;
                    break;
                case 1045:
                    // Stores the event payload as the next feedback text; a null payload clears
                    // it.
                    FeedBackText = (obj == null) ? null : ((string)obj);
                    break;
                case 4031:
                    // Each 4031 event creates a new mouse tracker and registers it with the global
                    // hook; ShowMain reads whichever one was created last.
                    ghtool = new GHTool();
                    break;
                case 7023:
                    // The Closing handlers cancel the close, so this only hides the window through
                    // HideMain.
                    CloseMain();
                    break;
            }
        }
        /// <summary>
        /// Runs Close on the window's dispatcher so it can be called from any thread.
        /// </summary>
        public void CloseMain()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(
                    () =>
                    {
                        base.Close();
                    }
                ));
        }
        /// <summary>
        /// Creates the Gecko browser, hosts it in the WebForm host control and wires the navigation
        /// and click handlers; the constructor calls it once.
        /// </summary>
        public void initGeckoView()
        {
            TransBrowser = new GeckoWebBrowser();
            TransBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            WebForm.Child = TransBrowser;
            TransBrowser.Navigated += TransBrowser_Navigated;
            TransBrowser.NavigationError += TransBrowser_NavigationError;
            TransBrowser.DomClick += TransBrowser_DomClick;
        }
        /// <summary>
        /// Starts loading the translation page with the given query string, marshalled onto the UI
        /// thread.
        /// </summary>
        private void initWebView(string param)
        {
            App.Debug("initWebView");
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(
                    () =>
                    {
                        TransBrowser.Navigate(transUrl + param);
                    }
                ));
        }

        /// <summary>
        /// Resets the window to its loading look: empty hint, spinner shown, page hidden, height
        /// restored to the 220 default and the measured height back to the minimum mark. If isHide
        /// is true it also hides the window.
        /// </summary>
        public void InitView(bool isHide)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(
                    () =>
                    {
                        TranslateHint.Text = "";
                        CircleBar.Visibility = Visibility.Visible;
                        WebGrid.Visibility = Visibility.Hidden;
                        height = 120.002;
                        Height = 220;
                        if (isHide)
                        {
                            this.Hide();
                        }
                    }
                ));
        }
        
        /// <summary>
        /// Places and shows the window. With T_SUCCESS, obj must be a TranslateQuery and the page
        /// is loaded. With any other code the spinner stops and DealCode's hint is shown.
        /// </summary>
        public void ShowMain(int evt, object obj)
        {
            // Runs first so the view is reset and the spinner is already turning before the window
            // appears.
            AngleRunderSwitch();
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(
                    () =>
                    {
                        isShow = true;
                        WebGrid.Visibility = Visibility.Hidden;
                        POINT screen = new POINT(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width,
                            System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height);
                        double W = SystemParameters.PrimaryScreenWidth;
                        double H = SystemParameters.PrimaryScreenHeight;
                        // WP and HP convert the hook's physical-pixel point into WPF units.
                        // Example: a 1920-pixel-wide screen reported as 1536 units gives WP 0.8,
                        // so a mouse x of 1000 becomes 800.
                        double WP = SystemParameters.PrimaryScreenWidth / screen.x;
                        double HP = SystemParameters.PrimaryScreenHeight / screen.y;
                        if (evt == T_SUCCESS)
                        {
                            TranslateQuery query = (TranslateQuery)obj;
                            // The query's own fields are overwritten with their URL-encoded values
                            // before being joined into the query string.
                            query.text = HttpUtility.UrlEncode(query.text, Encoding.UTF8);
                            string accesstoken = HttpUtility.UrlEncode(AsrManager.Entity().getToken(), Encoding.UTF8);
                            query.from = HttpUtility.UrlEncode(query.from, Encoding.UTF8);
                            query.to = HttpUtility.UrlEncode(query.to, Encoding.UTF8);
                            string param = "?text=" + query.text + "&from=" + query.from + "&to=" + query.to + "&Authorization=" + accesstoken + "&showLanguageSelector=false";
                            initWebView(param);
                        }
                        else
                        {
                            Height = 220;
                            isRun = false;
                            CircleBar.Visibility = Visibility.Hidden;
                            TranslateHint.Margin = DealCode(evt, obj);
                        }
                        // Horizontal placement: near the left edge the window is pinned at 10,
                        // near the right edge at W - 280, and otherwise it is centred on the mouse
                        // x.
                        if ((ghtool.point.x * WP) <= 200)
                        {
                            Left = 10;
                        }
                        else if ((ghtool.point.x * WP) >= W - 250)
                        {
                            Left = W - 280;
                        }
                        else
                        {
                            Left = ghtool.point.x * WP - (Width / 2);
                        }
                        // Vertical placement: if the window would not fit below the point, it goes
                        // above. Example: H 864, Height 220, mouse y 700 is past the 604
                        // threshold, and 480 is below 614, so Top becomes 450. Only points within
                        // 30 of the bottom take the extra 60 offset.
                        if ((ghtool.point.y * HP) > H - Height - 40)
                        {
                            if (((ghtool.point.y * HP) - Height) < (H - Height - 30))
                            {
                                Top = (ghtool.point.y * HP) - Height - 30;
                            }
                            else
                            {
                                Top = (ghtool.point.y * HP) - Height - 60;
                            }
                        }
                        else
                        {
                            // Otherwise the window goes 20 units below the mouse point.
                            Top = ghtool.point.y * HP + 20;
                        }
                        this.Show();
                        this.Activate();
                        WindowState = WindowState.Normal;
                        App.Debug("Translate [" + isShow + "] [" + IsActive + "] [" + Left +" ," + Top + "]");
                        AsrManager.Entity().TM.AsrEvent(9118, null);
                    }
                ));
        }
        /// <summary>
        /// Hides the window and stops both worker loops. It does nothing if the window is already
        /// hidden, so repeated calls, such as the deactivate and close handlers together, are
        /// harmless. If isSend is true, a hide notice is broadcast.
        /// </summary>
        public void HideMain(bool isSend)
        {
            if (!isShow)
            {
                return;
            }
            if (isSend)
            {
                App.radioEvent(17, "translate");
            }
            isShow = false;
            isRun = false;
            isRunHeight = false;
            InitView(true);
        }
        /// <summary>
        /// Shows the generic or coded failure hint on the UI thread and stops the spinner. It is
        /// used once the window is already visible.
        /// </summary>
        private void DealFailed(int evt, object obj)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(
                    () =>
                    {
                        Height = 220;
                        TranslateHint.Margin = DealCode(evt, obj);
                        isRun = false;
                        CircleBar.Visibility = Visibility.Hidden;
                    }
                ));
        }
        /// <summary>
        /// Runs when the page finishes loading. A missing URI is treated as failure; otherwise the
        /// page is shown after a 400 ms delay.
        /// </summary>
        private void TransBrowser_Navigated(object sender, GeckoNavigatedEventArgs e)
        {
            if (!isShow)
            {
                return;
            }
            if (null == e || null == e.Uri)
            {
                DealFailed(-1, "");
                return;
            }
            // Only the path part of the address is logged, so the query string, which carries the
            // access token, stays out of the log.
            App.Debug("[TRANS NAVIGATED] [" + e.Uri.GetLeftPart(UriPartial.Path) + "]");
            ShowWeb(OUTMAX);
        }
        /// <summary>
        /// A navigation error still ends in ShowWeb, so whatever the browser displays is revealed;
        /// only a missing URI falls back to the failure hint.
        /// </summary>
        private void TransBrowser_NavigationError(object sender, Gecko.Events.GeckoNavigationErrorEventArgs e)
        {
            if (!isShow)
            {
                return;
            }
            if (null == e || null == e.Uri)
            {
                DealFailed(-1, "");
                return;
            }
            App.Debug("[TRANS ERROR] [" + e.Uri.ToString().Split('?')[0] + "]");
            ShowWeb(OUTMAX);
        }
        /// <summary>
        /// Waits the given number of milliseconds on a new thread, then on the UI thread sizes the
        /// window to the page, pads the page's root element, swaps the spinner for the page and
        /// starts height polling. Any exception there becomes the generic failure hint.
        /// </summary>
        public void ShowWeb(int time)
        {
            Thread thd = new Thread(new ThreadStart(
                    () =>
                    {
                        Thread.Sleep(time);
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(
                        () =>
                        {
                            try
                            {
                                SetHeight();
                                if (TransBrowser != null && TransBrowser.Document != null && TransBrowser.Document.GetElementById("root") != null)
                                {
                                    TransBrowser.Document.GetElementById("root").SetAttribute("style", "padding-right: 20px !important;");
                                }
                                CircleBar.Visibility = Visibility.Hidden;
                                WebGrid.Visibility = Visibility.Visible;
                                // Clearing isRun here ends the spinner thread started by ShowMain.
                                isRun = false;
                                App.Debug("[TRANS END]" + ((int)height).ToString());
                                RunHeight();
                            }
                            catch (Exception e)
                            {
                                App.Debug("[TRANS SHOW ERROR] [" + e.Message + "]");
                                DealFailed(-1,"");
                            }
                        }
                    ));
                    }
                ));
            thd.Start();
        }
        /// <summary>
        /// Measures the page body and applies the clamped height to both hosts and the window,
        /// which is 100 units taller than the page. Example: a body of 300 gives a window of 400; a
        /// body of 50 becomes 120.002 and one of 900 becomes 560. If no body is available, the
        /// previous height is reused.
        /// </summary>
        public void SetHeight()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(
                () =>
                {
                    try {
                        if (TransBrowser != null && TransBrowser.Document != null && TransBrowser.Document.Body != null)
                        {
                            var test = TransBrowser.Document.Body.OffsetHeight;
                            height = TransBrowser.Document.Body.OffsetHeight;
                        }
                    
                        height = height < 120.002 ? 120.002 : (height > 560) ? 560 : height;
                        WebForm.Height = height;
                        OverForm.Height = height;
                        Height = height + 100;
                    }
                    catch (Exception e) {
                        App.Debug("[TRANS SHOW HEIGHT ERROR] [" + e.Message + "]");
                    }
                }
              ));
        }
        /// <summary>
        /// Returns at once if the page already measured above the minimum. Otherwise a thread
        /// re-measures every 100 ms until the body grows past it or HideMain clears isRunHeight.
        /// </summary>
        public void RunHeight()
        {
            if (height > 120.002)
            {
                isRunHeight = false;
                return;
            }
            isRunHeight = true;
            int time = 200000;
            Thread thd = new Thread(new ThreadStart(
                    () =>
                    {
                        while (isRunHeight)
                        {
                            Thread.Sleep(100);
                            if (height <= 120.002)
                            {
                                SetHeight();
                            }
                            else
                            {
                                App.Debug("[SET]"+ height);
                                isRunHeight = false;
                            }
                            
                            time += 100;
                        }
                    }
                ));
            thd.Start();
        }

        /// <summary>
        /// Handles clicks inside the page. Only a click on the page's copy span makes a copy: the
        /// text of every sibling before the span's last child node is joined with newlines and
        /// placed on the clipboard.
        /// </summary>
        private void TransBrowser_DomClick(object sender, DomMouseEventArgs e)
        {
            if (sender == null || null == e || null == e.Target)
            {
                return;
            }
            GeckoElement elem = e.CurrentTarget.CastToGeckoElement();
            elem = e.Target.CastToGeckoElement();
            // The element's positional path is rebuilt and evaluated again to get its markup.
            // Element names may come back in either case, so both spellings of span[1] are
            // accepted.
            string path = GetSmallXpath(elem);
            App.Debug("[TRANS PATH] [" + path + "]");
            if (!path.EndsWith("span[1]") && !path.EndsWith("SPAN[1]"))
            {
                return;
            }
            var nodes = TransBrowser.DomDocument.EvaluateXPath(path).GetNodes().Select(x => x as GeckoElement).ToArray();
            // Compares the first matched element's outer markup with the exact copy-button markup.
            // Any other span is left to the page.
            if (FindElement(nodes) != ("<span class=\"toTextCopy___2bkPn\"></span>"))
            {
                return;
            }
            e.PreventDefault();
            var sSpan = e.Target.CastToGeckoElement();
            var mdiv = sSpan.ParentElement;
            var nodeCollection = sSpan.ParentNode.ChildNodes;
            string text = "";
            if (nodeCollection != null && nodeCollection.Length > 1)
            {
                try
                {
                    // Every child except the last is joined, with a newline between entries.
                    // Example: with three children, the result is text0, a newline, then text1.
                    for (uint i = 0; i < nodeCollection.Length - 1; i++)
                    {
                        var node = nodeCollection[i];
                        text += node.TextContent;
                        if (nodeCollection.Length > 1)
                        {
                            if (i < nodeCollection.Length - 2)
                            {
                                text += "\n";
                            }
                        }
                    }
                }
                catch(Exception error)
                {
                    App.Debug("[COPY ERROR] [" + error.Message + "]");
                    return;
                }
            }
            else
            {
                return;
            }
            App.Debug("[TRANS VALUE] [" + nodeCollection.Length + "] [" + text + "]");
            // The clipboard needs an STA thread. After a 100 ms pause the text is written only if
            // it differs from the current clipboard text, and failures are only logged.
            Thread thrCopy = new Thread(new ThreadStart(
                    () =>
                    {
                        Thread.Sleep(100);
                        try
                        {
                            if (System.Windows.Clipboard.GetText() != text)
                            {
                                Utils.CopyClipboard(text);
                            }
                        }
                        catch (Exception error)
                        {
                            App.Debug("[GENERAL COPY] [" + error.Message + "]");
                        }
                    }
                ));
            thrCopy.SetApartmentState(ApartmentState.STA);
            thrCopy.IsBackground = true;
            thrCopy.Start();
        }
        /// <summary>
        /// Sets TranslateHint's text for a result code and returns the hint margin, so it must run
        /// on the UI thread. Codes 401 and the 5003xxxx group come from the server status parsed in
        /// Translate; any unlisted code gets the generic message.
        /// </summary>
        public Thickness DealCode(int result, object obj)
        {
            Thickness margin = new Thickness(12, 0, 12, 0);
            switch (result)
            {
                case 401:
                    TranslateHint.Text = "登录过期，请重新登录";
                    margin = new Thickness(60, 49, 0, 0);
                    break;
                case 50031100:
                    TranslateHint.Text = "翻译服务异常，请稍后再试";
                    margin = new Thickness(45, 49, 0, 0);
                    break;
                case 50031200:
                    TranslateHint.Text = "语种识别服务异常，请稍后再试";
                    margin = new Thickness(30, 49, 0, 0);
                    break;
                case 50031300:
                    TranslateHint.Text = "标点服务异常，请稍后再试";
                    margin = new Thickness(46, 49, 0, 0);
                    break;
                case 50031400:
                    TranslateHint.Text = "查词服务异常，请稍后再试";
                    margin = new Thickness(46, 49, 0, 0);
                    break;
                case 50031500:
                    TranslateHint.Text = "翻译查词异常，请稍后再试";
                    margin = new Thickness(46, 49, 0, 0);
                    break;
                case T_NOT_SUPPORT:
                    TranslateHint.Text = "抱歉，暂不⽀持翻译此语种";
                    margin = new Thickness(46, 49, 0, 0);
                    break;
                case T_NO_TEXT:
                    TranslateHint.Text = "未选择翻译内容";
                    margin = new Thickness(80, 49, 0, 0);
                    break;
                case T_OUTMAX:
                    // For T_OUTMAX, obj is a TranslateQuery whose language is the source language.
                    // "en" switches the unit of the limit in the hint.
                    TranslateHint.Text = "所选文字请控制在" + OUTMAX + (((TranslateQuery)obj).language == "en" ? "个单词以内" : "个字符以内");
                    margin = new Thickness(26, 49, 0, 0);
                    break;
                default:
                    TranslateHint.Text = "处理失败，请重试";
                    margin = new Thickness(74, 49, 0, 0);
                    break;
            }
            App.Debug("[Translate Exception] [" + result + "]");
            return margin;
        }
        /// <summary>
        /// Always cancels closing, so the window instance survives and Entity can keep returning
        /// it.
        /// </summary>
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
        }
        void ToastViewTranslate_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            HideMain(true);
        }
        /// <summary>
        /// DragMove throws when the left button is no longer pressed, so that exception is
        /// swallowed and the window is simply left in place.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch
            {

            }
            WindowState = WindowState.Normal;
        }
        /// <summary>
        /// Routes toolbar buttons by their Name; buttons with other names do nothing.
        /// </summary>
        private void BtnClick(object sender, EventArgs e)
        {
            string name = ((System.Windows.Controls.Button)(sender)).Name;
            switch (name)
            {
                case "Close":
                    HideMain(true);
                    break;
                case "Setting":
                    App.radioEvent(7014, 2);
                    break;
            }
        }
        /// <summary>
        /// Losing focus hides the window, so clicking anywhere else dismisses it.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            HideMain(true);
        }
        #region UIAngleShow
        /// <summary>
        /// Advances the spinner 4 degrees about the point (20, 20) on the UI thread. At 356 the
        /// next step wraps to 0, so a full turn takes 90 steps.
        /// </summary>
        public void UIAngleSwitch()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(
                    () =>
                    {
                        angle += 4;
                        if (angle >= 360)
                        {
                            angle = 0;
                        }
                        RotateTransform img = new RotateTransform();
                        img.CenterX = 20;
                        img.CenterY = 20;
                        img.Angle = angle;
                        CircleBar.RenderTransform = img;
                    }
                ));
        }

        /// <summary>
        /// Resets the view, then spins CircleBar on a worker thread about every 10 ms for as long
        /// as isRun stays true.
        /// </summary>
        private void AngleRunderSwitch()
        {
            isRun = true;
            int time = 0;
            InitView(false);
            Thread thd = new Thread(new ThreadStart(
                    () =>
                    {
                        while (isRun)
                        {
                            // After 120000 ms of counted steps, DealFailed shows the failure hint
                            // and clears isRun, which ends this loop.
                            if (time > MAX_TIME)
                            {
                                DealFailed(-1,"");
                            }
                            UIAngleSwitch();
                            Thread.Sleep(10);
                            time += 10;
                        }
                    }
                ));
            thd.Start();
        }
        #endregion

        #region Python TomBox Code
        /// <summary>
        /// Returns the outer markup of the first node only, because the All predicate returns false
        /// at once; an empty array gives an empty string.
        /// </summary>
        private string FindElement(params GeckoElement[] nodes)
        {
            if (nodes == null)
            {
                return "无匹配项...";
            }
            string html = "";
            nodes.All(x =>
            {
                html = (x as GeckoHtmlElement).OuterHtml;
                return false;
            });
            return html;
        }
        public string GetSmallXpath(GeckoNode node)
        {
            if (node == null)
            {
                return "";

            }

            // An attribute node is written as its owner document's path followed by /@name.
            if (node.NodeType == NodeType.Attribute)
            {
                return string.Format("{0}/@{1}", GetSmallXpath(((GeckoAttribute)node).OwnerDocument), node.NodeName);
            }
            if (node.ParentNode == null)
            {
                return "";

            }
            string id = ((GeckoHtmlElement)node).Id;
            if (!string.IsNullOrEmpty(id))
            {
                return string.Format("//*[@id=\"{0}\"]", id);
            }
            // The position counts earlier siblings with the same name, starting at 1, as XPath
            // positions do.
            int ix = 1;
            GeckoNode prevNode = node.PreviousSibling;
            while (prevNode != null)
            {
                if (prevNode.NodeName == node.NodeName)
                {
                    ix++;

                }
                prevNode = prevNode.PreviousSibling;
            }
            return string.Format("{0}/{1}[{2}]", GetSmallXpath(node.ParentNode), node.NodeName, ix);
        }
        #endregion
        #region Translate
        /// <summary>
        /// Finds the language pair and checks the length limit, then calls ShowMain with the query
        /// or with a result code. Any exception ends the call without showing the window.
        /// </summary>
        public void Translate(string str)
        {
            try
            {
                str = str.Trim();
                int maxlen = 0;
                string transFrom = "";
                int status = 0;
                TranslateQuery query = null;
                AsrManager.Entity().TM.AsrEvent(9117, null);
                if (!(CFM.conf.transConf.IsCustom))
                {
                    // Automatic mode sends at most the first 1000 characters for language
                    // detection. Example: a 1500-character selection is sent as its first 1000.
                    XaTranslate data = HttpHelper.HttpTranslate((int)ImeType.ENGLISH_CHINESE,AsrManager.Entity().getToken(), new TranslateQuery(null,null, str.Length > 1000 ? str.Substring(0, 1000) : str));
                    switch (data.status.code)
                    {
                        case "200":
                            App.Debug("[Translate Language] [" + str + "] [" + data.data.language + "] [" + data.data.prob.ToString() +  "]");
                            // For an unsupported language, query is still null here, which
                            // DealCode accepts because that hint ignores obj.
                            if (!(SET.IsSupport(data)))
                            {
                                ShowMain(T_NOT_SUPPORT, query);
                                return;
                            }
                            // Detection is reduced to two languages: anything other than zh-Hans
                            // becomes en, and the target is always the other one.
                            data.data.language = (data.data.language == "zh-Hans" ? data.data.language : "en");
                            string language2 = (data.data.language == "zh-Hans" ? "en" : "zh-Hans");
                            query = new TranslateQuery(data.data.language, language2, str);
                            transFrom = data.data.language;
                            break;
                        default:
                            try
                            {
                                // A numeric server code becomes the status shown by DealCode; a
                                // non-numeric code becomes -1, which shows the generic failure
                                // hint.
                                status = int.Parse(data.status.code);
                            }
                            catch 
                            {
                                status = -1;
                            }
                            App.Debug("[Translate Language] [" + data.status.code + "] [" + str + "]");
                            break;
                    }
                }
                else
                {
                    // In custom mode the raw configured source drives the word-or-character limit
                    // below, while ConvertParam values go into the query.
                    transFrom = CFM.conf.transConf.tTransFrom;
                    query = new TranslateQuery(SET.ConvertParam(CFM.conf.transConf.tTransFrom), SET.ConvertParam(CFM.conf.transConf.tTransTo), str);
                }

                if (status == 0)
                {
                    if (transFrom == "en")
                    {
                        // The decoded character is replaced by a space before splitting, so it
                        // separates words like a normal space.
                        string ch2 = Encoding.GetEncoding("UTF-8").GetString(new byte[] { 0xc2, 0xa0 });
                        str = str.Replace(ch2, " ");
                        // English length is the number of pieces after the split, empty ones
                        // included. Example: "Hello, world." splits into four pieces and counts as
                        // 4.
                        string[] array = str.Split(new char[] { ' ', ',', '.','，','。', '?', '？', '\u2002' });
                        maxlen = array.Length;
                    }
                    else
                    {
                        // Other languages count UTF-16 characters, so 401 characters exceed the
                        // 400 limit.
                        maxlen = str.Length;
                    }
                    if (maxlen <= OUTMAX)
                    {
                        ShowMain(T_SUCCESS, query);
                    }
                    else
                    {
                        // This two-argument query carries the source language that DealCode reads
                        // for the word-or-character wording.
                        ShowMain(T_OUTMAX, new TranslateQuery(transFrom, str));
                    }
                }
                else
                {
                    ShowMain(status, query);
                }
            }
            catch
            {

            }
            
        }
        #endregion
        #region CLASS
        /// <summary>
        /// Global mouse hook listener that keeps the screen point ShowMain positions the window at.
        /// It registers itself with the hook when constructed.
        /// </summary>
        public class GHTool : GlobalHookListener
        {
            public POINT point = null;
            public GHTool()
            {
                point = new POINT(0, 0);
                GlobalHook.Entity().AddListener(0, this);
            }
            public override NextType MouseListen(int nCode, int wParam, IntPtr lParam)
            {
                MouseHookStruct mhs = (MouseHookStruct)Marshal.PtrToStructure(lParam, typeof(MouseHookStruct));
                // Only left-button events are handled, and events with wParam 512 are skipped.
                if (nCode > -1 && wParam != 512 && GlobalHook.GetButton(wParam) == MouseButtons.Left)
                {
                    switch (GlobalHook.GetEventType(wParam))
                    {
                        case GlobalHook.MouseEventType.MouseDown:
                            point.setPoint(new POINT(mhs.pt.x, mhs.pt.y));
                            break;
                        case GlobalHook.MouseEventType.MouseUp:
                            POINT pt = new POINT(mhs.pt.x, mhs.pt.y);
                            // Integer straight-line distance between press and release. Example: a
                            // press at (100,100) and release at (105,104) gives 6, keeping the
                            // press point; a release at (140,100) gives 40, moving the point to
                            // the release.
                            int D_POINT = (int)Math.Sqrt(Math.Abs((pt.x - point.x)) * Math.Abs((pt.x - point.x)) + Math.Abs((pt.y - point.y)) * Math.Abs((pt.y - point.y)));
                            if (D_POINT > 7)
                            {
                                point.setPoint(pt);
                            }
                            break;
                    }
                }

                // NextType.UNDO is returned for every mouse event, whether or not it was handled.
                return NextType.UNDO;
            }
            
        }
        #endregion
    }
}
