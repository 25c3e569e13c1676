/*
 * Shows the result of an update check and, when updates exist, runs a looping carousel of update
 * cards. The constructor shows a loading spinner, starts a thread that rotates it, and starts a
 * thread that runs the check. If updates are found, one card is filled per update and the first
 * card is copied into the slot after the last. A second thread then scrolls the cards, pausing on
 * each one. The radio buttons move the shared offset `i` to a chosen card, and closing the owner
 * window clears `isRun` to end the carousel loop.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace taldevo.ui
{
    /// <summary>
    /// PageCheck.xaml 的交互逻辑
    /// </summary>
    public partial class PageCheck : Page
    {
        /// <summary>
        /// Owner window: this page reads its `CFM` and `versionInfo` and asks it to switch pages or
        /// hide.
        /// </summary>
        PromptUpgradeWindow father;

        /// <summary>
        /// Every scroll offset that lands on a card is a multiple of this value: card 0 is at 0,
        /// card 1 at 450, card 2 at 900.
        /// </summary>
        private int pageW = 450;//滚动页面的宽
        /// <summary>
        /// One more than the number of update cards. For example, app and mouse updates give 3,
        /// with cards at 0 and 450 and the copy of the first card at 900.
        /// </summary>
        private int pages;
        private ConfManager CFM;
        private AppState AS;
        private VersionInfo versionInfo;
        /// <summary>
        /// Current horizontal offset, written by both the carousel thread and the radio button
        /// handler.
        /// </summary>
        private int i;
        private bool isRun = true;
        /// <summary>
        /// Pause countdown in 10 ms ticks, so 200 is about two seconds on a card.
        /// </summary>
        private int time;
        public bool isShow;

        /// <summary>
        /// `InitializeComponent` must run before `Loging` is touched. `Loging` is set visible
        /// before the spinner starts because the spinner thread stops as soon as it sees `Loging`
        /// not visible.
        /// </summary>
        public PageCheck(PromptUpgradeWindow father)
        {
            this.father = father;
            this.CFM = father.CFM;
            AS = AppState.Entity();
            versionInfo = father.versionInfo;
            InitializeComponent();

            this.Loging.Visibility = Visibility.Visible;
            AngleRunderSwitch();//启动加载条圈圈
            this.PromptRunStatus();//开始检查升级
            isShow = true;
            father.Closed += (s, e) => isRun = false;//对话框关闭时停止轮播线程
        }



        //处理点击事件
        private void BtnClick_Prompt(object sender, RoutedEventArgs e)
        {
            // `btn_import` starts the upgrade and any other button hides the dialog.
            switch (((Button)sender).Name)
            {
                case "btn_import":
                    App.radioEvent((int)UIevent.bypassUpgread, null);
                    // With the upgrade hint enabled and a mouse or dongle firmware update pending,
                    // the warning page is shown instead of starting OTA.
                    if (CFM.conf.isUpgradeHint == true)
                    {
                        if(versionInfo.mouseTo != null || versionInfo.dongleTo != null)
                        {
                            father.SwitchPage("warn");
                            break;
                        }
                    }
                    DeviceManager.Entity().setOta(true, 0);

                    father.SwitchPage("upgrade");
                    break;
                default:
                    father.UIHide();
                    break;
            }
        }

        /// <summary>
        /// Maps `btn1`, `btn2` and `btn3` to offsets 0, 450 and 900. Because `i` becomes a multiple
        /// of `pageW`, the carousel thread pauses on that card on its next pass. Resetting `time`
        /// also restarts a pause already counting down.
        /// </summary>
        private void CheckBtnClick(object sender, EventArgs e)
        {
            switch (((RadioButton)sender).Name)
            {
                case "btn1":
                    i = 0;
                    break;
                case "btn2":
                    i = pageW;
                    break;
                case "btn3":
                    i = pageW + pageW;
                    break;
            }
            this.offsetPPT(i, true);
            this.time = 200;
        }

        //设置升级详情
        private void setInfo(string type, int index)
        {
            // `index` is the page number from `initDetili` (2 to 4), and card slot `index - 2` is
            // filled. Only `data[0]` of each update is read.
            string info = "";
            string title = "";
            switch (type)
            {
                case "app":
                    info = AS.versionInfo.appTo.data[0].versionDescribe;
                    title = "软件发现新版本！";
                    break;
                case "mouse":
                    info = AS.versionInfo.mouseTo.data[0].versionDescribe;
                    title = "鼠标固件发现新版本！";
                    break;
                case "dongle":
                    info = AS.versionInfo.dongleTo.data[0].versionDescribe;
                    title = "接收器固件发现新版本！";
                    break;
                default:
                    break;
            }
            // Strips the HTML wrapper and the two section markers, leaving paragraphs joined by
            // `</p><p>`.
            info = info.Replace("<p>【新增】</p>", "").Replace("<p>【优化】</p>", "").Replace("<html><body><p>", "").Replace("</p></body></html>", "");
            // Paragraph breaks become `-` before splitting, so any `-` already in the text also
            // starts a new line.
            string[] infos = info.Replace("</p><p>", "-").Split('-');
            info = "";
            foreach (var i in infos)
            {
                // A 20-character line shows its first 15 characters plus `...`; a line of exactly
                // 16 characters is kept whole.
                info += "· " + ((i.Length > 16) ? (i.Substring(0, 15) + "...") : i) + "；\n";
            }


            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => {
                switch (index)
                {
                    //第一
                    case 2:
                        //设置底部滑动标签选中
                        btn1.IsChecked = true;
                        lab.Content = title;
                        checkUpdate.Text = info;
                        break;
                    case 3:
                        btn2.IsChecked = false;
                        lab1.Content = title;
                        checkUpdate1.Text = info;
                        break;
                    case 4:
                        btn3.IsChecked = false;
                        lab2.Content = title;
                        checkUpdate2.Text = info;
                        break;
                }
                // Three update cards show three dots and two show two. With one card, this code
                // leaves the dots as they are.
                if (this.pages == 4)
                {
                    btn1.Visibility = Visibility.Visible;
                    btn2.Visibility = Visibility.Visible;
                    btn3.Visibility = Visibility.Visible;
                }
                else if (this.pages == 3)
                {
                    btn1.Visibility = Visibility.Visible;
                    btn2.Visibility = Visibility.Visible;
                }
            }));
        }
        //设置最后一页详情页面
        private void setEndPage(int pages)
        {
            // Copies the first card into slot `pages - 1`, so the last scroll position looks the
            // same as the first. This lets `RunPage` jump back to 0 without a visible change.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => {
                switch (pages)
                {
                    case 2:
                        //将第一个页面设置到第二
                        lab1.Content = lab.Content;
                        checkUpdate1.Text = checkUpdate.Text;
                        break;
                    case 3:
                        //将第一个页面设置到第三个页面
                        lab2.Content = lab.Content;
                        checkUpdate2.Text = checkUpdate.Text;
                        break;
                    case 4:
                        lab3.Content = lab.Content;
                        checkUpdate3.Text = checkUpdate.Text;
                        break;
                }
                // The carousel runs only with at least two update cards (`pages` 3 or 4).
                if (pages != 2)
                {
                    new Thread(RunPage).Start();
                }
            }));
        }
        //加载卡片
        private void initDetili()
        {
            // `pages` starts at 1 and is incremented before each `setInfo` call, so the first card
            // gets index 2. For example, app and dongle updates get indexes 2 and 3, leaving
            // `pages` at 3.
            this.pages = 1;
            if (AS.versionInfo.appTo != null)
            {
                this.setInfo("app", ++this.pages);
            }
            if (AS.versionInfo.mouseTo != null)
            {
                this.setInfo("mouse", ++this.pages);
            }
            if (AS.versionInfo.dongleTo != null)
            {
                this.setInfo("dongle", ++this.pages);
            }
            //一定要将下方的函数放到最后
            this.setEndPage(this.pages);
        }
        //判断是否需要升级
        private void PromptRunStatus()
        {
            // The check runs off the UI thread, and each outcome is applied back on it through the
            // `Dispatcher`.
            new Thread(() => {
                //获取检查升级的信息
                if (AS.netUpgread(false))
                {
                    //更新界面值
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => {
                        this.Loging.Visibility = Visibility.Hidden;
                        initDetili();
                        PromptView.Visibility = Visibility.Visible;
                    }));
                }
                else //无升级
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => {
                        this.Loging.Visibility = Visibility.Hidden;
                        // When no update is found, the message chosen depends first on network
                        // availability and then on login state.
                        if (AppState.IsNet() == true)
                        {
                            if (AppState.IsLogin(false))
                            {
                                this.showlab1.Content = "当前已是最新版本！";
                            }
                            else
                            {
                                this.showlab1.Content = "请登录小米帐号再检查更新！";
                            }
                        }
                        else
                        {
                            this.showlab1.Content = "网络异常，请检查网络连接！";
                        }
                        this.Hint.Visibility = Visibility.Visible;
                    }));
                }
            }).Start();
        }
        /// <summary>
        /// 设置升级页面旋转 负责转圈圈
        /// </summary>
        public void UIAngleSwitch(int an)
        {
            // A new `RotateTransform` around (20, 20) replaces the old one on every call.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => {
                RotateTransform myRotateTransform = new RotateTransform();
                myRotateTransform.CenterX = 20;
                myRotateTransform.CenterY = 20;
                myRotateTransform.Angle = an;
                CircleBar.RenderTransform = myRotateTransform;
            }));
        }
        /// <summary>
        /// 在角度偏转线程中运行 用于开始加载页面中的圈圈转动罢了
        /// </summary>
        private void AngleRunderSwitch()
        {
            int angle = 0;
            // Steps 6 degrees every 10 ms while `Loging` is visible. The angle reaches 360 once,
            // then 366 wraps to 0.
            new Thread(() => {
                while (Dispatcher.Invoke(() => Loging.Visibility == Visibility.Visible))
                {
                    angle += 6;
                    if (angle > 360)
                    {
                        angle = 0;
                    }
                    this.UIAngleSwitch(angle);
                    Thread.Sleep(10);
                }
            }).Start();
        }

        /// <summary>
        /// 偏移页面
        /// </summary>
        private void offsetPPT(int i, bool isBtn)
        {
            //更新界面值
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => {
                // A button click has already checked its own radio button, so only automatic
                // scrolling updates the selection, and only when the offset sits exactly on a
                // card.
                if (!isBtn)
                {
                    if (i % pageW == 0)
                    {
                        switch (i / pageW)
                        {
                            case 0:
                                btn1.IsChecked = true;
                                break;
                            case 1:
                                // Reaching index `pages - 1` means the copy of the first card is
                                // showing, so `btn1` is checked there. Index 3 can only be that
                                // copy, which is why it is `btn1` too.
                                if (pages - 1 == 1) //说明只有两个页面了
                                    btn1.IsChecked = true;
                                else
                                    btn2.IsChecked = true;
                                break;
                            case 2:
                                if (pages - 1 == 2) //说明只有两个页面了
                                    btn1.IsChecked = true;
                                else
                                    btn3.IsChecked = true;
                                break;
                            case 3:
                                btn1.IsChecked = true;
                                break;
                        }
                    }
                }
                PPT.ScrollToHorizontalOffset(i);
            }));
        }
        //偏移线程开始工作
        private void RunPage()
        {
            // Moves 10 px about every 20 ms, so 45 steps per 450 px card, and holds about two
            // seconds whenever `i` is on a card.
            while (isRun)
            {
                if (i % pageW == 0)
                {
                    this.time = 200;
                    while (this.time > 0) {
                        Thread.Sleep(10);
                        this.time--;
                    }
                }
                i += 10;
                //更新界面值
                offsetPPT(i,false);
                Thread.Sleep(20);
                //将i回首页设置为0
                if (i == ((pages - 1) * pageW))
                {
                    i = 0;
                    offsetPPT(i, false);
                }
            }
        }
    }
}
