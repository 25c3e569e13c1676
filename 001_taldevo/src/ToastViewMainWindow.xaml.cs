/*
 * Runs the assistant's floating toast interface: one window whose content lives in four popups,
 * which are the main view (MainPopup), a shared panel for the input, warning and upgrade pages
 * (OtherPopup), a short-lived volume indicator (VoicePopup) and a draggable desktop sphere
 * (DesktopPopup). App-wide broadcasts arrive through OnEvent and are turned into ShowPopup,
 * HidePopup or InitDesktopPopup calls. Each of these marshals its work through Dispatcher.Invoke,
 * so other threads can call them. The sphere position is stored in the configuration and read back
 * by UpdateLocation, MainLocation and MinorLocation, which place the main view next to the sphere
 * without pushing it past screen edges or taskbars. The isShow flags on the pages and on TVH
 * decide which popups may open together.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Media;
using System.Security.RightsManagement;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Point = System.Windows.Point;
using Timer = System.Threading.Timer;
using Window = System.Windows.Window;
using WinMouseEvent = System.Windows.Forms.MouseEventArgs;

// ReSharper disable UseObjectOrCollectionInitializer

namespace taldevo
{
    /// <summary>
    ///     ToastViewMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ToastViewMainWindow : Window
    {
        /// <summary>
        /// Shared configuration; conf.xiaoAiInfo supplies the sphere-mode switch and
        /// SphereLocation, and MainDrag writes a new location back through WriteConf.
        /// </summary>
        public ConfManager CFM;

        /// <summary>
        /// The warning, input and upgrade pages all render into OtherFrame inside OtherPopup, so
        /// only one of them can be visible, and their isShow flags gate each other in ShowPopup.
        /// </summary>
        private ToastViewWarningPage TVWP;

        private ToastViewInputPage TVIP;

        private ToastViewUpgradePage TVUP;

        /// <summary>
        /// Owns the main view's content and state (isShow, isEnter, isClosing, focusMIC), which
        /// this window reads when deciding what to show.
        /// </summary>
        private ToastViewHelper TVH;

        /// <summary>
        /// Plays animations in DesktopImage; InitDesktopPopup runs "standby" when the sphere opens
        /// and pauses it when the sphere closes.
        /// </summary>
        private WebPAnimation DesktopAnimation;
        /// <summary>
        /// Set on mouse-down over the sphere and cleared by the first drag move or by mouse-up;
        /// MainUp reads it to tell a plain click (still true) from a drag (already false).
        /// </summary>
        public bool isDrag;

        /// <summary>
        /// Separate window whose click callbacks are forwarded as broadcasts by
        /// PopupWindow_onPopupWindowClick; CloseMain closes it along with this window.
        /// </summary>
        public PopupWindow popupWindow;

        /// <summary>
        /// Backing field for Entity(); stays null until the first call.
        /// </summary>
        private static ToastViewMainWindow self;

        /// <summary>
        /// InitializeComponent must run first, because every later line uses named XAML elements
        /// (OtherPopup, DesktopImage). The window is shown before the pages are built and before it
        /// subscribes to broadcasts, so OnEvent can only fire after all fields are set.
        /// </summary>
        public ToastViewMainWindow()
        {
            InitializeComponent();

            CFM = ConfManager.Entity();

            Show();

            TVWP = new ToastViewWarningPage(this, OtherPopup);
            TVIP = new ToastViewInputPage(this, OtherPopup);
            TVUP = new ToastViewUpgradePage(this, OtherPopup);
            TVH = ToastViewHelper.Entity(this);

            WindowStartupLocation = WindowStartupLocation.Manual;
            popupWindow = new PopupWindow(null);
            popupWindow.onPopupWindowClick += PopupWindow_onPopupWindowClick;

            DesktopAnimation = new WebPAnimation(DesktopImage);
            Closing += Window_Closing;
            App.onRadioBroadcast += OnEvent;
        }

        /// <summary>
        /// Lazy single instance: the first call runs the constructor, which also shows the window,
        /// and later calls return the same object. The null check has no locking.
        /// </summary>
        public static ToastViewMainWindow Entity()
        {
            if (self == null)
            {
                self = new ToastViewMainWindow();
            }

            return self;
        }

        /// <summary>
        /// TVH.DealPlayData turns the message into page data, and TVH.SetPage displays it.
        /// </summary>
        public void DealPlayInfo(XaMessage msg)
        {
            TVH.SetPage(TVH.DealPlayData(msg));
        }

        /// <summary>
        /// Only the string values "19" and "0" trigger a broadcast, with event 1031 carrying the
        /// click payload and event 6004 a fixed reply text. Any other value, or a boxed number, is
        /// ignored.
        /// </summary>
        private void PopupWindow_onPopupWindowClick(object btn, object obj)
        {
            if (btn.Equals("19")) //发送问题
            {
                App.radioEvent(1031, obj);
            }

            if (btn.Equals("0")) //知道啦
            {
                App.radioEvent(6004, "好的");
            }
        }

        /// <summary>
        /// Cancels every close request, so the window is never destroyed through the normal close
        /// path.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Handler for App.onRadioBroadcast, so it can be called from any thread; branches that
        /// touch controls go through the dispatcher directly or through the helper methods.
        /// </summary>
        public void OnEvent(int evt, object obj)
        {
            switch (evt)
            {
                case 6006:
                    ShowPopup("voice", obj);
                    break;
                case 4009:
                    // The payload must be a bool; the unboxing cast throws for anything else, and
                    // false leaves the upgrade page closed.
                    if (!(bool) obj) return;
                    ShowPopup("upgrade", obj);
                    break;
                case 19:
                case 20:
                case 4023:
                case 7010:
                case 7011:
                    // All five events only recompute whether the desktop sphere should be visible.
                    InitDesktopPopup();
                    break;
                case 7018:
                    Dispatcher.Invoke(() =>
                    {
                        // True hides the window content and closes every popup except MainPopup.
                        // False restores each popup from the saved isShow flags rather than from
                        // what was open before.
                        if ((bool) obj)
                        {
                            Main.Visibility = Visibility.Hidden;
                            OtherPopup.IsOpen = false;
                            VoicePopup.IsOpen = false;
                            DesktopPopup.IsOpen = false;
                        }
                        else
                        {
                            Main.Visibility = Visibility.Visible;
                            if (!TVH.isShow)
                                MainPopup.IsOpen = false;
                            else if (!MainPopup.IsOpen)
                                ShowPopup("main", "");
                            // Reopens the shared panel only if one of its three pages still
                            // reports itself as shown.
                            if (TVIP.isShow || TVWP.isShow || TVUP.isShow)
                                OtherPopup.IsOpen = true;
                            else
                                OtherPopup.IsOpen = false;
                            InitDesktopPopup();
                        }
                    });
                    break;
                
                case 7023:
                    CloseMain();
                    break;
                default:
                    break;
            }
        }
        
        public void HideInput(bool isSend)
        {
            TVIP.HideMain(isSend);
        }

        /// <summary>
        /// UpdateLocation runs before the switch, so Top and Left are reset for every type, but
        /// offsets are only recomputed for "main" (and "desktop"). The input and upgrade pages get
        /// fixed offsets here.
        /// </summary>
        public void ShowPopup(string type, object obj)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                UpdateLocation(type);
                switch (type)
                {
                    case "input":
                        OtherFrame.Navigate(TVIP);
                        OtherPopup.VerticalOffset = -170;
                        // Moves the panel left by the X value that Utils.GetRightTaskbar returns,
                        // plus a 20-unit margin.
                        OtherPopup.HorizontalOffset = -20 - Utils.GetRightTaskbar().X;
                        OtherPopup.IsOpen = true;
                        break;
                    case "warning":
                        // Input and upgrade take priority: a warning is dropped while either is
                        // shown, and it keeps whatever offsets OtherPopup had last.
                        if (!TVIP.isShow && !TVUP.isShow)
                        {
                            OtherFrame.Navigate(TVWP);
                            OtherPopup.IsOpen = true;
                        }

                        break;
                    case "upgrade":
                        // Only the input page blocks an upgrade prompt; a showing warning is
                        // replaced.
                        if (!TVIP.isShow)
                        {
                            OtherFrame.Navigate(TVUP);
                            OtherPopup.VerticalOffset = -279;
                            OtherPopup.HorizontalOffset = -20 - Utils.GetRightTaskbar().X;
                            OtherPopup.IsOpen = true;
                            TVUP.isShow = true;
                        }

                        break;
                    case "voice":
                        VoicePopup.IsOpen = true;
                        // The payload must be a boxed int; it sets both the bar value and the
                        // label text.
                        ProgressValue.Value = (int) obj;
                        VoiceValue.Content = obj;
                        // Each voice event starts its own timer thread, which closes VoicePopup
                        // about three seconds later.
                        var timeThread = new Thread(RunToStopOther);
                        timeThread.Start();
                        break;
                    case "main":
                        MainPopup.IsOpen = true;
                        // Called after MainPopup opens, so InitDesktopPopup can hide the sphere
                        // whenever TVH.isShow is set.
                        InitDesktopPopup();
                        break;
                }
            }));
        }

        public void HidePopup(string type, object obj)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                switch (type)
                {
                    // The three pages share OtherPopup, so hiding any of them clears all three
                    // flags and closes the panel.
                    case "input":
                    case "warning":
                    case "upgrade":
                        TVWP.isShow = false;
                        TVIP.isShow = false;
                        TVUP.isShow = false;
                        OtherPopup.IsOpen = false;
                        break;
                    case "voice":
                        VoicePopup.IsOpen = false;
                        break;
                    case "main":
                        MainPopup.IsOpen = false;
                        // Recomputes the sphere after the main view closes, so it can reappear.
                        InitDesktopPopup();
                        break;
                }
            }));
        }

        public void CloseMain()
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                DesktopPopup.IsOpen = false;
                MainPopup.IsOpen = false;
                OtherPopup.IsOpen = false;
                VoicePopup.IsOpen = false;
                // Unsubscribes first, so no broadcast reaches this instance after the popups are
                // closed.
                App.onRadioBroadcast -= OnEvent;
                if (popupWindow != null)
                    popupWindow.Close();
                Close();
            }));
        }


        /// <summary>
        /// The sphere is shown only if all four hold: sphere mode is on, the main view is not
        /// showing, no app is fullscreen, and no OTA is running. If any fails, the sphere closes
        /// and its animation pauses.
        /// </summary>
        public void InitDesktopPopup()
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                if (CFM.conf.xiaoAiInfo.IsSphere && !(TVH.isShow) && !AppState.IsSystemFullscreen && !DeviceManager.Entity().isOTA)
                {
                    // Reapplies the stored SphereLocation before opening, so the sphere appears
                    // where it was last dropped.
                    UpdateLocation("desktop");
                    DesktopPopup.IsOpen = true;
                    DesktopAnimation.run("standby");
                }
                else
                {
                    DesktopPopup.IsOpen = false;
                    DesktopAnimation.Pause();
                }
            }));
        }

        private void QueryClick(object sender, MouseButtonEventArgs e)
        {
            // Empty text is ignored. Otherwise the last character is cut off before sending:
            // "weather?" is sent as "weather".
            if (Hint.Text.Length - 1 < 0) return;
            string tag = Hint.Text.Substring(0, Hint.Text.Length - 1);
            App.radioEvent(1033, tag);
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Assumes the sender is a Border whose Child is a TextBlock; the TextBlock's Tag is
            // the broadcast payload.
            App.radioEvent(1049, ((TextBlock)((Border)sender).Child).Tag);
            e.Handled = true; //阻止事件冒泡
        }

        private void ButtonClose(object sender, EventArgs e)
        {
            // Delegates closing the main view to the helper, passing true.
            TVH.HideMain(true);
        }

        private void AsrState_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Sends the helper's current focusMIC value with event 7003.
            App.radioEvent(7003, TVH.focusMIC);
            e.Handled = true; //阻止事件冒泡
        }

        /// <summary>
        /// One handler serves both enter and leave, told apart by the routed event.
        /// </summary>
        private void Main_MouseEnter(object sender, MouseEventArgs e)
        {
            if (e.RoutedEvent == Mouse.MouseEnterEvent)
            {
                TVH.isEnter = true;
                TVH.isClosing = false;
                // On enter, clears any pending close, moves keyboard focus to the scroll area and
                // activates the window so it receives input.
                Scroll.Focus();
                Activate();
            }
            else
            {
                TVH.isEnter = false;
                // On leave, the view closes with code 7 only if MainPopup is open and the player
                // is not in the playing state.
                if (PlayerManager.Entity().playState != PlayerManager.PSTATE.PLAY_ING && MainPopup.IsOpen)
                {
                    TVH.CloseView(7);
                }
            }
        }

        /// <summary>
        /// Runs on its own thread: 300 sleeps of 10 ms block that thread for about 3 seconds before
        /// the dispatcher closes VoicePopup. The UI thread is not blocked.
        /// </summary>
        public void RunToStopOther()
        {
            var value = 300;
            while (value-- > 0)
            {
                Thread.Sleep(10);
            }

            Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                VoicePopup.IsOpen = false;
            }));
        }
        
        private void MainDown(object sender, MouseButtonEventArgs e)
        {
            isDrag = true;
        }

        private void MainDrag(object sender, MouseEventArgs e)
        {
            // The first move after mouse-down handles the whole drag and then clears isDrag, so
            // the following MainUp treats the gesture as a drag, not a click.
            if (isDrag)
            {
                // Dragging is ignored outside sphere mode or while Speak is visible; isDrag then
                // stays true.
                if (!CFM.conf.xiaoAiInfo.IsSphere || Speak.Visibility == Visibility.Visible)
                {
                    return;
                }

                Utils.POINT aPoint;
                // Finds the window under the cursor, releases mouse capture and sends it message
                // 161 with wParam 2 through the Win32 helpers.
                Utils.GetCursorPos(out aPoint);
                IntPtr aIntPtr = Utils.WindowFromPoint(aPoint);
                Utils.ReleaseCapture();
                Utils.SendMessage(aIntPtr, 161, new IntPtr(2), IntPtr.Zero);
                var temp = e.GetPosition(DesktopPopup);
                // The raw position relative to DesktopPopup goes through Utils.CountMoreOffset
                // with the sphere image width. The result is stored and written to the
                // configuration.
                var value = Utils.CountMoreOffset(temp, (int)DesktopImage.Width);
                CFM.conf.xiaoAiInfo.SphereLocation = value;
                CFM.WriteConf();
                // When the adjusted location differs from the raw one, InitDesktopPopup reapplies
                // the stored offsets so the sphere jumps to the adjusted place.
                if (value.X != temp.X || value.Y != temp.Y)
                {
                    InitDesktopPopup();
                }

                isDrag = false;
            }
        }

        private void MainUp(object sender, MouseButtonEventArgs e)
        {
            // The cast assumes this handler is attached only to popups; only the sphere runs the
            // logic below, but isDrag is cleared for every sender.
            if (((Popup) sender).Name == "DesktopPopup")
            {
                App.Debug("[TOAST DESKTOP UP]");
                // Any page in the shared panel is dismissed first. The last branch goes through
                // HidePopup, which clears all three flags.
                if (TVIP.isShow)
                {
                    TVIP.HideMain(true);
                }
                else if (TVWP.isShow)
                {
                    TVWP.HideMain();
                }
                else
                {
                    HidePopup("upgrade", null);
                }

                // The checks run in order (network, login, microphone), and each failure stops the
                // click from starting recording; the login and microphone failures also send their
                // own broadcast.
                if (!AppState.IsNet())
                {
                    isDrag = false;
                    return;
                }

                if (!AsrManager.Entity().isLogin)
                {
                    isDrag = false;
                    App.radioEvent(1019, null);
                    return;
                }

                if (!RecordManager.Entity().isMic)
                {
                    isDrag = false;
                    App.radioEvent(1048, "warning");
                    return;
                }

                // Still true only if no drag move happened since mouse-down, so only a plain click
                // opens the local microphone and records that source in focusMIC.
                if (isDrag)
                {
                    App.radioEvent(7003, "open_local");
                    TVH.focusMIC = "open_local";
                }
            }

            isDrag = false;
        }

        /// <summary>
        /// The single | evaluates all three operands, so ToastViewTranslate.Entity() is called on
        /// every read.
        /// </summary>
        public bool IsShow => TVH.isShow | TVIP.isShow | ToastViewTranslate.Entity().isShow;

        /// <summary>
        /// Sets Top and Left to the primary screen's height and width. The offsets set below are
        /// zero or negative, counted leftward and upward from that corner, which is why
        /// SphereLocation values are compared against negative screen sizes.
        /// </summary>
        public void UpdateLocation(string type)
        {
            Top = SystemParameters.PrimaryScreenHeight;
            Left = SystemParameters.PrimaryScreenWidth;
            switch (type)
            {
                case "desktop":
                     DesktopPopup.HorizontalOffset = CFM.conf.xiaoAiInfo.SphereLocation.X;
                     DesktopPopup.VerticalOffset = CFM.conf.xiaoAiInfo.SphereLocation.Y;
                    break;
                case "main":
                    if (CFM.conf.xiaoAiInfo.IsSphere)
                    {
                        // On one screen, or when Utils.IsMainScreen (called with 5) reports the
                        // sphere on the primary screen, MainLocation is used; otherwise
                        // MinorLocation gets that screen's data.
                        if (Utils.GetScreenCount() <= 1)
                        {
                            MainLocation();
                        }
                        else
                        {
                            ScreenData BS = Utils.IsMainScreen(CFM.conf.xiaoAiInfo.SphereLocation, 5);
                            if (BS.isMain)
                                MainLocation();
                            else MinorLocation(BS);
                        }
                    }
                    else
                    {
                        // Outside sphere mode the main view uses fixed offsets.
                        MainPopup.HorizontalOffset = -270;
                        MainPopup.VerticalOffset = -50;
                    }
                    break;
            }
        }

        //主屏幕时窗口的显示位置
        public void MainLocation()
        {
            // Uses screen 0's full bounds and working area. A width or height difference between
            // them is the taskbar size, and the working area's X or Y shows which side that
            // taskbar is on.
            ScreenData screenInfo = Utils.GetScreen(0);
            Point point = CFM.conf.xiaoAiInfo.SphereLocation;
            int ToastMainWidth = (int)Main.Width;//主窗口宽度
            int ToastMainHeightLow = 145;
            int ToastMainHeightTop = 640;
            int topDistance = 20;//顶部距离
            int taskWidth = screenInfo.bounds.Width - screenInfo.workingArea.Width; //计算任务栏宽度
            int taskHeight = screenInfo.bounds.Height - screenInfo.workingArea.Height; //计算任务栏高度
            //任务栏在左侧则设置太后的水平显示位置

            if (screenInfo.bounds.Width != screenInfo.workingArea.Width && screenInfo.workingArea.X > 0 && point.X <= -screenInfo.bounds.Width + taskWidth + ToastMainWidth + topDistance)
            {
                MainPopup.HorizontalOffset = -screenInfo.bounds.Width + taskWidth + topDistance;
            }
            //任务栏在右侧则设置太后的水平显示位置
            else if (screenInfo.bounds.Width != screenInfo.workingArea.Width && screenInfo.workingArea.X == 0 && point.X >= -ToastMainWidth - taskWidth)
            {
                MainPopup.HorizontalOffset = -ToastMainWidth - taskWidth - topDistance;
            }
            //设置弹窗水平显示的位置
            else if (point.X >= -ToastMainWidth)
                MainPopup.HorizontalOffset = -ToastMainWidth - topDistance;
            else if (point.X <= -screenInfo.bounds.Width + ToastMainWidth + topDistance)
                MainPopup.HorizontalOffset = -screenInfo.bounds.Width + topDistance;
            else MainPopup.HorizontalOffset = point.X - ToastMainWidth / 2;
            //设置底部任务栏在底部时 主窗口的垂直显示的位置
            if (screenInfo.bounds.Height != screenInfo.workingArea.Height && screenInfo.workingArea.Y == 0 && point.Y >= -taskHeight)
            {
                MainPopup.VerticalOffset = -taskHeight - topDistance;
            }
            //设置距顶位置
            else if (point.Y >= -topDistance)
                MainPopup.VerticalOffset = -topDistance;
            //设置底部任务栏存在时的垂直显示位置
            else if (screenInfo.bounds.Height != screenInfo.workingArea.Height && screenInfo.workingArea.Y > 0)
            {
                // The working area starts below Y 0 here, and the first inner case applies only
                // when the taskbar is taller than 145.
                if (point.Y < -screenInfo.bounds.Height + taskHeight + ToastMainHeightLow && taskHeight > ToastMainHeightLow)
                {
                    MainPopup.VerticalOffset = -screenInfo.bounds.Height + taskHeight + ToastMainHeightTop;
                }
                else if (point.Y >= -screenInfo.bounds.Height + ToastMainHeightTop)
                {
                    MainPopup.VerticalOffset = point.Y;
                }
                else
                {
                    MainPopup.VerticalOffset = -screenInfo.bounds.Height + topDistance;
                }
                //如果底部任务栏不存在，即设置底部垂直显示位置
            }
            else if (point.Y <= -screenInfo.bounds.Height + ToastMainHeightLow)
            {
                MainPopup.VerticalOffset = -screenInfo.bounds.Height + topDistance;
            }
            else if (point.Y <= -screenInfo.bounds.Height + ToastMainHeightTop)
            {
                MainPopup.VerticalOffset = -screenInfo.bounds.Height + ToastMainHeightTop;
            }
            else
            {
                MainPopup.VerticalOffset = point.Y;
            }
        }

        /// <summary>
        /// Converts the chosen secondary screen's edges into offsets from the primary corner by
        /// subtracting the primary width or height from the secondary bounds. For example, a
        /// 1920-wide secondary screen to the right of a 1920-wide primary has its left edge at
        /// offset 0 and its right edge at 1920.
        /// </summary>
        private void MinorLocation(ScreenData BS)
        {
            Point current_location = CFM.conf.xiaoAiInfo.SphereLocation;
            // The primary size and work area come from SystemParameters, truncated to int, while
            // BS comes from Utils.
            ScreenData MainScreen = new ScreenData(new System.Drawing.Rectangle(0, 0, (int)SystemParameters.PrimaryScreenWidth,
                (int)SystemParameters.PrimaryScreenHeight),
                new System.Drawing.Rectangle((int)SystemParameters.WorkArea.X, (int)SystemParameters.WorkArea.Y,
                    (int)SystemParameters.WorkArea.Width, (int)SystemParameters.WorkArea.Height));
            int ToastMainWidth = (int)Main.Width;
            int topDistance = 20;
            int taskWidth = BS.bounds.Width - BS.workingArea.Width;
            int taskHeight = BS.bounds.Height - BS.workingArea.Height;
            int ToastMainHeightTop = 640;
            int ToastMainHeightLow = 145;

            // When the working area starts right of the bounds, the taskbar width is reserved on
            // the left; otherwise it is reserved on the right. In both cases a sphere away from
            // the edges is centred with X - ToastMainWidth / 2.
            if (BS.bounds.X != BS.workingArea.X)
            {
                if (current_location.X >=
                    BS.bounds.X - MainScreen.bounds.Width + BS.bounds.Width - ToastMainWidth)
                {
                    MainPopup.HorizontalOffset = BS.bounds.X - MainScreen.bounds.Width +
                                                 BS.bounds.Width - ToastMainWidth - topDistance;
                }
                else if (current_location.X <=
                         BS.bounds.X - MainScreen.bounds.Width + taskWidth + ToastMainWidth)
                {
                    MainPopup.HorizontalOffset = BS.bounds.X - MainScreen.bounds.Width + taskWidth + topDistance;
                }
                else
                {
                    MainPopup.HorizontalOffset = current_location.X - ToastMainWidth / 2;
                }
            }
            else
            {
                if (current_location.X >=
                    BS.bounds.X - MainScreen.bounds.Width + BS.bounds.Width - taskWidth - ToastMainWidth)
                {
                    MainPopup.HorizontalOffset = BS.bounds.X - MainScreen.bounds.Width +
                                                 BS.bounds.Width - taskWidth - ToastMainWidth - topDistance;
                }
                else if (current_location.X <=
                         BS.bounds.X - MainScreen.bounds.Width - taskWidth + ToastMainWidth)
                {
                    MainPopup.HorizontalOffset = BS.bounds.X - MainScreen.bounds.Width + topDistance;
                }
                else
                {
                    MainPopup.HorizontalOffset = current_location.X - ToastMainWidth / 2;
                }
            }

            #region 右下角副屏主界面在可显示的位置

            // A top offset between bounds and working area selects the branch that adds taskHeight
            // to the upper limits; a sphere within taskHeight of the bottom is raised by 20.
            if (BS.bounds.Y != BS.workingArea.Y)
            {
                if (current_location.Y >=
                    BS.bounds.Y - MainScreen.bounds.Height + BS.bounds.Height - taskHeight)
                {
                    MainPopup.VerticalOffset = current_location.Y - topDistance;
                }
                else if (current_location.Y <=
                         BS.bounds.Y - MainScreen.bounds.Height + taskHeight + ToastMainHeightLow)
                {
                    if (taskHeight <= ToastMainHeightLow)
                    {
                        MainPopup.VerticalOffset = BS.bounds.Y - MainScreen.bounds.Height + taskHeight +
                                                   topDistance;
                    }
                    else
                    {
                        MainPopup.VerticalOffset = BS.bounds.Y - MainScreen.bounds.Height + taskHeight +
                                                   ToastMainHeightTop;
                    }
                }
                else if (current_location.Y <= BS.bounds.Y - MainScreen.bounds.Height + ToastMainHeightTop)
                {
                    MainPopup.VerticalOffset = BS.bounds.Y - MainScreen.bounds.Height + ToastMainHeightTop +
                                               taskHeight + topDistance;
                }
                else
                {
                    MainPopup.VerticalOffset = current_location.Y;
                }

                #endregion
            }
            else
            {
                #region 右下角副屏主界面在可显示的位置

                // Without a top offset, the limits use only 145 and 640. Example with a secondary
                // screen at Y 0 with height 1080, above a 1080-high primary, and no taskbar: Y =
                // -100 passes none of the limits (0, -935, -440) and is kept as is.
                if (current_location.Y >=
                    BS.bounds.Y - MainScreen.bounds.Height + BS.bounds.Height - taskHeight)
                {
                    MainPopup.VerticalOffset = current_location.Y - topDistance;
                }
                else if (current_location.Y <= BS.bounds.Y - MainScreen.bounds.Height + ToastMainHeightLow)
                {
                    MainPopup.VerticalOffset = BS.bounds.Y - MainScreen.bounds.Height + topDistance;
                }
                else if (current_location.Y <= BS.bounds.Y - MainScreen.bounds.Height + ToastMainHeightTop)
                {
                    MainPopup.VerticalOffset =
                        BS.bounds.Y - MainScreen.bounds.Height + ToastMainHeightTop + topDistance;
                }
                else
                {
                    MainPopup.VerticalOffset = current_location.Y;
                }

                #endregion
            }
        }
    }
}
