/*
 * Drives a window that takes an image from a file dialog, a dropped file or a bitmap delivered by
 * an App broadcast, sends it to OCR through Utils.getOcr and shows the image on the left and the
 * recognised text on the right. Network and login checks run before any upload. The OCR call runs
 * on a background thread, and every UI change is marshalled through Dispatcher.Invoke inside
 * GetLeftView and GetRightView. The isRun flag links the loading view to a spinner thread: showing
 * "loading" starts it, and any other left view or a hide stops it. The window is hidden rather
 * than closed between uses and reopens centred on the screen.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using taldevo.ui.prtsc;

namespace taldevo
{
    public partial class ShortcutOcr : Window
    {
        /// <summary>
        /// Set by Grid_DragEnter and cleared by Grid_DragLeave; OnDrop ignores drops unless it is
        /// true.
        /// </summary>
        private bool isEnter = false;
        /// <summary>
        /// Byte limit for uploads, 4 × 1024 × 1024 = 4,194,304, compared with the PNG stream length
        /// in SetImage and passed to UIHelper.SetPathToImage for files.
        /// </summary>
        private double MAX_SIZE = 4194304;
        /// <summary>
        /// Current spinner rotation in degrees, stepped by UIAngleSwitch.
        /// </summary>
        private int angle = 0;
        /// <summary>
        /// Keeps the spinner thread in AngleRunderSwitch looping; it is read and written from both
        /// that thread and the UI thread.
        /// </summary>
        private bool isRun = false;

        private static ShortcutOcr self;

        /// <summary>
        /// Creates the shared instance lazily on first call. Instances built directly with the
        /// constructor, as ShowMain's recovery path does, are not stored here.
        /// </summary>
        public static ShortcutOcr Entity()
        {
            if (self == null)
            {
                self = new ShortcutOcr();
            }
            return self;
        }

        /** 窗口构造函数 **/
        public ShortcutOcr()
        {
            InitializeComponent();
            // Subscribes for the window's whole lifetime; the recovery path in ShowMain removes
            // this handler again before it replaces the window.
            App.onRadioBroadcast += new App.OnRadioBroadcast(onEvent);
        }

        /** 窗口监听事件函数 **/
        private void onEvent(int evt, object obj)
        {
            // Event 8018 carries the bitmap to recognise, 8023 opens the window and 7023 closes it
            // for real. Any other code is ignored.
            switch (evt)
            {
                case 8018:
                    SetImage(obj as System.Drawing.Bitmap);
                    break;
                case 8023:
                    ShowMain();
                    break;
                case 7023:
                    CloseMain();
                    break;
            }
        }

        /** 窗口按钮 -- 点击事件 **/
        private void OnMainClick(object sender, RoutedEventArgs e)
        {
            switch (((Button)sender).Name)
            {
                case "Close":
                    // Close only hides the window and resets both panels, so the instance can be
                    // shown again.
                    HideMain(true);
                    break;
                case "Prtsc":
                    // Hides without clearing before broadcasting 8004, so the current panels are
                    // kept.
                    HideMain(false);
                    App.radioEvent(8004, "OCR");
                    break;
                case "Select":
                    OpenFileDialog dialog = new OpenFileDialog();
                    dialog.Filter = "图片|*.png;*.jpg;*.jpeg;";
                    if (dialog.ShowDialog() == true)
                    {
                        GetLeftView("loading");
                        // The target area is the image grid's size minus one pixel on each axis;
                        // the same area is used for dropped files.
                        DealFileImage(dialog.FileName, new Point((int)(ImageGrid.Width - 1), (int)(ImageGrid.Height - 1)));
                    }
                    break;
            }
        }

        /** 窗口事件 -- 点击事件 **/
        private void OnMainEvent(object sender, MouseButtonEventArgs e)
        {
            // While a tip is showing, a second copy click is ignored, so only one hide timer runs
            // for the tip.
            if (((Image)sender).Name == "CopyBtn" && TipsGrid.Visibility == Visibility.Visible)
            {
                return;
            }
            switch (((Image)sender).Name)
            {
                case "DelBtn":
                    GetLeftView("default");
                    GetRightView("default");
                    break;
                case "CopyBtn":
                    Copy(Result.Text);
                    Tips.Text = "已复制";
                    TipsImg.Visibility = Visibility.Hidden;
                    TipsGrid.Visibility = Visibility.Visible;
                    new Thread(RunToStop).Start();
                    break;
                case "DelLineBtn":
                    // Removes only "\n", so any "\r" stays in the text.
                    Result.Text = Result.Text.Replace("\n", "");
                    break;
            }
        }
        /** 窗口拖拽 -- 图片处理 **/
        private void OnDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop) && isEnter)
            {
                App.Debug("[DROP IMAGE]");
                GetLeftView("loading");
                // Only the first file of a multi-file drop is used.
                string path = ((Array)e.Data.GetData(DataFormats.FileDrop)).GetValue(0).ToString();
                string suffix = Utils.GetSuffix(path);
                // The extension check ignores case, so ".PNG" is accepted. The loading view is
                // shown before this check, and the error view replaces it when the check fails.
                if (suffix.ToLower() == ".png" || suffix.ToLower() == ".jpg" || suffix.ToLower() == ".jpeg")
                {
                    DealFileImage(path, new Point((int)(ImageGrid.Width - 1), (int)(ImageGrid.Height - 1)));
                }
                else
                {
                    GetLeftView("nonsupport", "上传出错，图片格式错误");
                }
            }
        }
        /** 图片处理 -- 本地图片 **/
        public void DealFileImage(string path, Point area)
        {
            // Without a network or a login, the window is hidden and cleared instead of uploading.
            if (!AppState.IsNet() || !AppState.IsLogin(true, "请先登录小米帐号再使用"))
            {
                HideMain(true);
                return;
            }
            // Runs on the calling thread and returns a code that the worker thread switches on: 1
            // means the image loaded and may be uploaded, 2 means it is over MAX_SIZE, and -1
            // means it failed.
            int type = UIHelper.SetPathToImage(path, MAX_SIZE, area, LoadImage);
            new Thread(() =>
            {
                try
                {
                    switch (type)
                    {
                        case 1:
                            XaOcr xaOcr = Utils.getOcr("file", path);
                            if (xaOcr != null)
                            {
                                App.Debug("[OCR RESULT]" + xaOcr.status.code);
                                // The file image is already in LoadImage, so no hint is passed and
                                // only the panel visibility changes.
                                GetLeftView("image", null);
                                DealOcrCode(xaOcr);
                            }
                            else
                            {
                                // A null result broadcasts 8017 with a service-error message and
                                // resets the right panel through SendEvent.
                                SendEvent(8017, "服务异常，请稍后再试");
                            }
                            break;
                        case 2:
                            GetLeftView("over", "上传出错，图片大小超过4M");
                            break;
                        case -1:
                            GetLeftView("error", "上传出错，请重新上传");
                            break;
                    }
                }catch(Exception e) 
                {
                    // Exceptions on the worker thread are only logged, so the left view keeps
                    // whatever state it last had.
                    App.Debug("[OCR DEAL IMAGE]" + e.Message);
                }
            }).Start();
        }
        /** 图片处理 -- 流数据 **/
        public void DealStreamImage(MemoryStream ms, BitmapImage bi)
        {
            if (!AppState.IsNet() || !AppState.IsLogin(true, "请先登录小米帐号再使用"))
            {
                HideMain(true);
                return;
            }
            new Thread(() =>
            {
                try
                {
                    XaOcr xaOcr = Utils.getOcr("stream", ms);
                    if (xaOcr != null)
                    {
                        App.Debug("[OCR STREAM RESULT]" + xaOcr.status.code);
                        // The frozen BitmapImage from SetImage is handed to the UI thread here to
                        // be shown and sized.
                        GetLeftView("image", bi);
                        DealOcrCode(xaOcr);
                    }
                    else
                    {
                        SendEvent(8017, "服务异常，请稍后再试");
                    }
                }catch(Exception e) 
                {
                    App.Debug("[OCR DEAL STREAM IMAGE]" + e.Message);
                }
            }).Start();
        }
        /** 图片处理 -- 数据处理 **/
        public void SetImage(System.Drawing.Bitmap bitmap)
        {
            // The window is shown first so that even the null-bitmap error is visible. ShowMain
            // returns silently when offline or logged out, and the panels are still updated.
            ShowMain();
            if (bitmap == null)
            {
                GetLeftView("error", "图片显示异常，请重试");
                return;
            }
            BitmapImage bi = new BitmapImage();
            GetLeftView("loading");
            GetRightView("");
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // Re-encodes the bitmap as PNG, so the size checked below is that of the PNG
                    // bytes and not of the original bitmap.
                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    bi.BeginInit();
                    bi.StreamSource = ms;
                    // OnLoad decodes the whole image during EndInit instead of reading the stream
                    // later.
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.EndInit();
                    // Freezing lets the image be passed to the worker thread and then back to the
                    // UI thread without cross-thread access errors.
                    bi.Freeze();
                    if (ms.Length > MAX_SIZE)
                    {
                        GetLeftView("over", "上传出错，图片大小超过4M");
                    }
                    else
                    {
                        DealStreamImage(ms, bi);
                    }
                }
            }
            catch (Exception e)
            {
                App.Debug("[OCR SET IMAGE]" + e.Message);
                SendEvent(8017, "服务异常，请稍后再试");
            }
        }
        /** 图片处理 -- OCR解析 **/
        public void DealOcrCode(XaOcr ocr)
        {
            // Status codes are compared as strings. A code not listed leaves the right panel as it
            // was.
            switch (ocr.status.code)
            {
                case "200":
                    // A 200 status counts as success only when at least one region was returned;
                    // otherwise the tips view reports failure.
                    if (ocr.data != null && ocr.data.regions != null && ocr.data.regions.Count > 0)
                    {
                        GetRightView("result", Utils.ParseOCR(ocr));
                    }
                    else
                    {
                        GetRightView("tips", "识别失败");
                    }
                    break;
                case "401":
                    // On 401, event 1019 is broadcast first, then 8017 with a message asking the
                    // user to log in again.
                    SendEvent(1019, null);
                    SendEvent(8017, "请重新登录小米账号");
                    break;
                case "40010001":
                    GetRightView("tips", "服务异常，请稍后再试");
                    break;
                case "40010004":
                    GetRightView("tips", "图片解码错误");
                    break;
                case "40021101":
                case "40021102":
                case "413":
                    // These codes show the server's own message in the error panel instead of a
                    // fixed text.
                    GetRightView("error", ocr.status.message);
                    break;
                case "50021100":
                    GetRightView("tips", "识别失败");
                    break;
                case "40021103":
                case "50021102":
                    GetRightView("error", "未检测到文字");
                    break;
            }
        }
        /** 图窗口操作 -- 显示窗口 **/
        public void ShowMain()
        {
            // Offline or logged-out calls return before touching the window.
            if (!AppState.IsNet())
            {
                return;
            }
            if (!AppState.IsLogin(true, "请先登录小米帐号再使用"))
            {
                return;
            }
            /** 导航显示 还原初始位置 **/
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    this.Show();
                    this.Activate();
                    double left, top;
                    // Recomputes the centre each time, undoing the off-screen position that
                    // HideMain sets.
                    ScreenUtil.GetScreenCenter(this.Width, this.Height, out left, out top);
                    this.Left = left;
                    this.Top = top;
                }
                catch (Exception e)
                {
                    App.Debug("[OCR SHOW EXCEPTION]" + e.Message);
                    // If showing fails, the handler is removed (delegate equality matches the same
                    // target and method), and a fresh window replaces MainWindow.main.OCR and
                    // shows itself.
                    App.onRadioBroadcast -= new App.OnRadioBroadcast(onEvent);
                    MainWindow.main.OCR = new ShortcutOcr();
                    MainWindow.main.OCR.ShowMain();
                }
            }));
        }
        /** 图窗口操作 -- 隐藏窗口 **/
        public void HideMain(bool isClear)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                // Stops any spinner loop before the window hides.
                isRun = false;
                // The window is parked far off-screen and minimised while the panels are reset. It
                // is then set back to Normal before Hide, so a later Show does not open it
                // minimised.
                this.Left = 1000000;
                this.Top = 1000000;
                this.WindowState = WindowState.Minimized;
                if (isClear == true)
                {
                    GetLeftView("default");
                    GetRightView("default");
                }
                this.WindowState = WindowState.Normal;
                this.Hide();
            }));
        }
        /** 图窗口操作 -- 关闭窗口 **/
        public void CloseMain()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                base.Close();
            }));
        }
        /** 图窗口操作 -- 窗口提示 **/
        public void SendEvent(int evt, object hint)
        {
            // Broadcasts the hint to the app and then clears the right panel; "default" matches no
            // case in GetRightView, so all its panels stay hidden.
            App.radioEvent(evt, hint);
            GetRightView("default", "");
        }
        /** 窗口内容 -- 左侧内容 **/
        public void GetLeftView(string type, object hint = null)
        {
            App.Debug("[OCR SHOW TYPE]" + type);
            // isRun is cleared on the calling thread before dispatching, so a running spinner loop
            // ends on its next check. The loading case sets it true again inside
            // AngleRunderSwitch.
            if (type != "loading")
            {
                isRun = false;
            }
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                // Every left-side element is hidden first, so each case only turns on what it
                // needs. A type that matches no case leaves just the empty LeftGrid visible.
                BigIcon.Visibility = Visibility.Hidden;
                MainTitle.Visibility = Visibility.Hidden;
                SubTitle.Visibility = Visibility.Hidden;
                ThirdTitle.Visibility = Visibility.Hidden;
                LeftGrid.Visibility = Visibility.Visible;
                LoadImage.Visibility = Visibility.Hidden;
                DelBtn.Visibility = Visibility.Hidden;
                CircleBar.Visibility = Visibility.Hidden;
                switch (type)
                {
                    case "default":
                        BigIcon.Visibility = Visibility.Visible;
                        MainTitle.Visibility = Visibility.Visible;
                        ThirdTitle.Visibility = Visibility.Visible;
                        BigIcon.Source = UIHelper.initImgSource("/res/image/shortcut/ocr_down_icon.png");
                        break;
                    case "loading":
                        SubTitle.Visibility = Visibility.Visible;
                        CircleBar.Visibility = Visibility.Visible;
                        SubTitle.Text = "加载中";
                        AngleRunderSwitch();
                        break;
                    case "over":
                    case "nonsupport":
                    case "error":
                        BigIcon.Visibility = Visibility.Visible;
                        SubTitle.Visibility = Visibility.Visible;
                        SubTitle.Text = (string)hint;
                        BigIcon.Source = UIHelper.initImgSource("/res/image/shortcut/ocr_load_error.png");
                        // Error states also clear the right panel, so no stale result stays next
                        // to an error.
                        GetRightView("default");
                        break;
                    case "image":
                        LeftGrid.Visibility = Visibility.Hidden;
                        LoadImage.Visibility = Visibility.Visible;
                        DelBtn.Visibility = Visibility.Visible;
                        if (hint != null)
                        {
                            // Scales the image to fit the grid area minus one pixel; LoadImage
                            // takes the returned width and height.
                            Point area = Utils.CompareBitmapImage((BitmapImage)hint, new Point((int)(ImageGrid.Width - 1), (int)(ImageGrid.Height - 1)));
                            LoadImage.Width = area.X;
                            LoadImage.Height = area.Y;
                            LoadImage.Source = (BitmapImage)hint;
                        }
                        break;
                }
            }));
        }
        /** 窗口内容 -- 右侧内容 **/
        public void GetRightView(string type, string hint = "")
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                // Resets the three result panels. TipsGrid is not reset here; the tips case shows
                // it and RunToStop hides it after about two seconds.
                ResultScroll.Visibility = Visibility.Hidden;
                ErrorGrid.Visibility = Visibility.Hidden;
                BtnGrid.Visibility = Visibility.Hidden;
                switch (type)
                {
                    case "result":
                        ResultScroll.Visibility = Visibility.Visible;
                        BtnGrid.Visibility = Visibility.Visible;
                        // The text shown is what Utils.ParseOCR produced for the regions.
                        Result.Text = hint;
                        break;
                    case "error":
                        ErrorHint.Text = hint;
                        ErrorGrid.Visibility = Visibility.Visible;
                        break;
                    case "tips":
                        TipsGrid.Visibility = Visibility.Visible;
                        TipsImg.Visibility = Visibility.Visible;
                        Tips.Text = hint;
                        new Thread(RunToStop).Start();
                        break;
                }
            }));
        }
        /** 窗口内容 -- 复制 **/
        public void Copy(String text)
        {
            try
            {
                // If the clipboard text differs, Utils.CopyClipboard copies it. If it already
                // matches but Utils.GetCBFirstText differs, the text is set again directly. If
                // both match, nothing is written.
                if (Clipboard.GetText() != text)
                {
                    Utils.CopyClipboard(text);
                }
                else if (Utils.GetCBFirstText() != text)
                {
                    Clipboard.SetText(text);
                }
            }
            catch (Exception e)
            {
                // Clipboard access errors are logged and swallowed, while the caller still shows
                // its copied tip.
                App.Debug("[GENERAL COPY] [" + e.Message + "]");
            }
        }
        /** 窗口提示框 -- 运行时间 **/
        public void RunToStop()
        {
            // 200 sleeps of 10 ms give at least about 2 seconds before the tip hides, measured on
            // a background thread so the UI thread is not blocked.
            int time = 200;
            while (time-- > 0)
            {
                Thread.Sleep(10);
            }
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                TipsGrid.Visibility = Visibility.Hidden;
            }));
        }
        /** 窗口加载 -- 加载动画 **/
        public void UIAngleSwitch()
        {
            // Each call turns the spinner 4 degrees about the point (20, 20); 356 + 4 reaches 360
            // and resets to 0, so a full turn takes 90 steps.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                angle += 4;
                if (angle >= 360)
                {
                    angle = 0;
                }
                System.Windows.Media.RotateTransform st = new System.Windows.Media.RotateTransform();
                st.CenterX = 20;
                st.CenterY = 20;
                st.Angle = angle;
                CircleBar.RenderTransform = st;
            }));
        }
        /** 窗口加载 -- 运行 **/
        private void AngleRunderSwitch()
        {
            // The flag is set on the UI thread inside GetLeftView's dispatch, before the loop
            // thread starts, so the loop always runs at least once.
            isRun = true;
            new Thread(() => 
            {
                while (isRun)
                {
                    // Each step blocks on a synchronous Dispatcher.Invoke, then waits 10 ms, so
                    // one turn takes at least 0.9 seconds.
                    UIAngleSwitch();
                    Thread.Sleep(10);
                }
            }).Start();
        }
        /** 窗口控件的悬停de事件 **/
        private void Note_MouseEvent(object sender, MouseEventArgs e)
        {
            // Opens the notes popup while the pointer is over the control and closes it when the
            // pointer leaves.
            if (e.RoutedEvent == Mouse.MouseEnterEvent)
            {
                NotesPopup.IsOpen = true;
            }
            else if (e.RoutedEvent == Mouse.MouseLeaveEvent)
            {
                NotesPopup.IsOpen = false;
            }
        }
        /** 点击并拖动窗口事件 **/
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets a left-button press anywhere that routes here move the window.
            DragMove();
        }
        /** 拖动进入窗口事件 **/
        private void Grid_DragEnter(object sender, DragEventArgs e)
        {
            isEnter = true;
        }
        /** 拖动离开窗口事件 **/
        private void Grid_DragLeave(object sender, DragEventArgs e)
        {
            isEnter = false;
        }
        /** 文本选中事件 **/
        private void Result_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Every selection change in the result box broadcasts the selected text, which may be
            // empty, as event 1045.
            App.radioEvent(1045, Result.SelectedText);
        }
    }
}
