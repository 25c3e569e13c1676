/*
 * Shows the mouse help page: the constructor fills a series of frames with ModelView sections
 * built from fixed text and image paths, and sets up a link for binding the USB receiver. The
 * link's colour and cursor always change together through SetBindStyle, and initBind picks them
 * from the mouse state. Clicking an active link starts a thread that raises event 13 or 14 through
 * App.radioEvent. Events from App.onRadioBroadcast may arrive on any thread, so they are
 * marshalled to the UI thread, where they grey out the link or reapply the binding state. Event
 * 301 also opens a result popup, which RunToStop closes from a background thread once showTime
 * counts down to zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using System.Threading;

namespace taldevo.ui
{
    /// <summary>
    /// PageHelpInstruction.xaml 的交互逻辑
    /// </summary>
    public partial class PageHelpInstruction : Page
    {
        private ConfManager CFM;
        /// <summary>
        /// Shared device manager from DeviceManager.Entity(); its Mouse object supplies isDongle,
        /// isMouse and bandState everywhere below.
        /// </summary>
        private DeviceManager DM;
        /// <summary>
        /// Reused for every section; each Frame keeps the instance that was navigated into it, so
        /// reassigning this field does not affect earlier frames.
        /// </summary>
        private ModelView page;
        /// <summary>
        /// Countdown in 10 ms ticks read by RunToStop; 200 ticks keep the popup open for about 2
        /// seconds. The UI thread resets it and the RunToStop thread decrements it.
        /// </summary>
        private int showTime = 200;
        /// <summary>
        /// Read once, when the page is created; later changes to the display scale are not seen.
        /// </summary>
        private double dpiX = Utils.GetScreenScale();
        public PageHelpInstruction(ConfManager CFM)
        {
            InitializeComponent();
            this.CFM = CFM;
            this.DM = DeviceManager.Entity();
            // Handlers on this event can run on non-UI threads, which is why every control update
            // in OnEvent and initBind goes through Dispatcher.Invoke.
            App.onRadioBroadcast += OnEvent;

            // At a scale of 1 or below, Main uses nearest-neighbour bitmap scaling and ClearType
            // text.
            if (dpiX <= 1)
            {
                RenderOptions.SetBitmapScalingMode(Main, BitmapScalingMode.NearestNeighbor);
                RenderOptions.SetClearTypeHint(Main, ClearTypeHint.Enabled);
            }

            ShowText.Text = "如原装USB接收器遗失，在使用新USB接收器时，可进行如下操作：\n1.同时长按鼠标翻译键和语音键3秒，直至指示灯快闪，清除配对并重新进入配对模式。";
            // Without a dongle the link stays grey and inert; otherwise the stored bandState
            // decides its look.
            if (!DM.Mouse.isDongle())
            {
                SetBindStyle("#999999", Cursors.Arrow);
            }
            else
            {
                initBind(DM.Mouse.bandState);
            }

            // The text and image strings carry inline markers such as @NoI, @Img, _@T, _@BC,
            // <font> and <url>. They are passed unchanged to ModelView.
            page = new ModelView(6, @"3", 0, 415, 400, "产品示意图", "注意：Type-C充电接口仅支持充电，不支持数据传输。", @"/res/image/help/help_0@1x.png");
            this.Page_0.Navigate(page);

            page = new ModelView(5, "0", 1, 415, 400, "安装驱动软件", "方法一：访问网址<url>www.vendor-support.example/service/bijiben/drivers/Smart-Mouse</url>（注意区分大小写），根据电脑系统版本下载对应的软件，按照提示完成安装。\n方法二：扫描下方二维码，关注微信公众号，回复“星河小爱鼠标”，根据提示下载驱动软件并安装。@NoI_@T安装完成后，打开驱动软件，进入主界面，登录星河帐号，即可使用语音、翻译和按键自定义等功能。\n\n注意：电脑若无法正常安装驱动软件，请根据页面提示解决或咨询售后客服。", "/res/image/help/help_1.jpg@NoI");
            this.Page_1.Navigate(page);

            page = new ModelView(5, @"2", 0, 415, 400, "升级", "方法一：如有更新，桌面右下角会自动弹框提醒升级，点击“立即升级”即可。@NoI_@T方法二：也可进入驱动软件主界面，点击<font>关于 > 检查更新</font>，检查并更新驱动软件版本。\n\n升级包括软件升级、鼠标固件升级和USB接收器固件升级。\n1.软件升级：电脑连接网络，按照如上方法进行升级。\n2.鼠标固件升级：电脑连接网络，鼠标开机并连接电脑，按照如上方法进行升级。\n3.USB接收器固件升级：电脑连接网络，将USB接收器插入电脑USB接口，按照如上方法进行升级。\n\n注意：\n1.升级时，鼠标功能暂时无法使用。操作鼠标或USB接收器可能导致升级失败，且损坏鼠标或USB接收器。\n2.如有新版本，请及时插入USB接收器进行同步升级。", "/res/image/help/help_2@1x.png@NoI");
            this.Page_2.Navigate(page);

            page = new ModelView(3, "6|181|213|181|300", 0, 415, 400, "USB接收器模式", "1.从鼠标尾端拆下可拆上盖，取出USB接收器。@Img2.打开鼠标电源开关，然后同时长按语音键和翻译键3秒，指示灯快闪，等待配对。@Img3.将USB接收器插入电脑USB接口。@Img提示： 可在驱动软件界面右上角连接显示位置查看当前连接状态。",
                @"/res/image/help/help_3_0@1x.png@Img/res/image/help/help_3_1@1x.png@Img/res/image/help/help_3_2@1x.png@Img/res/image/help/help_3_3@1x.png_@BC");
            this.Page_3.Navigate(page);

            page = new ModelView(3, "6|181|213|181|300", 0, 415, 400, "蓝牙模式", "1.打开电脑蓝牙。@Img2.打开鼠标电源开关，然后同时长按语音键和翻译键3秒，指示灯快闪，等待配对。@Img3.在电脑蓝牙设备中搜索并连接“RalteVia”，鼠标指示灯长亮后熄灭，表示蓝牙连接成功。@Img注意：\n1.Windows 8 及以下系统仅支持USB接收器，不支持蓝牙模式。\n2.可在驱动软件界面右上角连接显示位置查看当前连接状态。",
                @"/res/image/help/help_4_0@1x.png@Img/res/image/help/help_4_1@1x.png@Img/res/image/help/help_4_2@1x.png@Img/res/image/help/help_4_3@1x.png_@BC");
            this.Page_4.Navigate(page);

            page = new ModelView(3, "2", 0, 415, 400, "配对模式", "同时长按鼠标语音键和翻译键3秒至指示灯快闪，可清除鼠标当前的配对记录，并重新进入配对模式。", "/res/image/help/help_5@1x.png");
            this.Page_5.Navigate(page);

            page = new ModelView(5, "6|190|256", 0, 415, 400, "两台电脑间切换", "1.参考“USB接收器模式”或“蓝牙模式”说明，连接第一台电脑。\n2.在驱动软件的<font>基础设置 > 两台电脑间切换</font>中，勾选“长按鼠标左键+右键3秒进行切换”。\n" +
                "3.同时长按鼠标左键和右键3秒，指示灯切换为另一种颜色。@Img4.参考“USB接收器模式”或“蓝牙模式”说明，连接第二台电脑。\n5.两台电脑连接成功后，同时长按鼠标左键和右键3秒，即可在两台电脑间切换。@NoI" +
                "_@T注意：\n1.最多仅支持两台电脑间切换。\n2.默认关闭两台电脑间切换功能，可在驱动软件中打开该功能。", "/res/image/help/help_6_0@1x.png@Img/res/image/help/help_6_1@1x.png@NoI");
            this.Page_6.Navigate(page);

            page = new ModelView(6, "2", 0, 415, 400, "语音输入", "光标置于输入窗口，短按语音键后说话，可自动将识别到的语音转化为文字输入；再次短按语音键，可结束语音输入。\n提示：\n1.语音功能目前仅能识别普通话。\n2.语音输入完成后3秒将自动停止收音（选项）默认开启，若持续3秒检测不到人声将自动停止收音。\n3.建议收音距离：65cm以内。", "/res/image/help/help_8@1x.png");
            this.Page_8.Navigate(page);

            page = new ModelView(5, "1", 0, 415, 400, "长文本输入", "在驱动软件中关闭<font>语音功能 > 语音转文字 > 语音输入完成后3秒将自动停止收音</font>，短按语音键后说话，可进行长文本输入。再次短按语音键，可结束语音输入。\n长文本输入状态下，若持续1分钟检测不到人声将进行提醒并停止收音。", "/res/image/help/help_9@1x.png");
            this.Page_9.Navigate(page);

            page = new ModelView(5, "6|158", 0, 415, 400, "标点添加模式", "在语音输入模式下有三种标点添加模式，分别为“智能添加完整标点”、“自动省略句末句号”、“空格代替所有标点”。可以根据需要在驱动软件的<font>语音功能 > 标点添加模式</font>中进行选择。", "/res/image/help/help_10@1x.png");
            this.Page_10.Navigate(page);

            page = new ModelView(3, "2", 0, 415, 400, "语音搜索/控制（小爱同学）", "长按语音键至弹出小爱同学对话框，松开说话，可根据识别到的语音搜索信息、打开软件或控制智能设备。@NoI" +
                "_@T百科等弹窗支持文字复制功能。\n全部支持技能可参考驱动软件主界面中的“小爱同学”页面。 ", "/res/image/help/help_11@1x.png@NoI");
            this.Page_11.Navigate(page);

            // An empty image path is given for the sections that are text only.
            page = new ModelView(0, "0", 0, 415, 400, "语音播报", "1.在驱动软件的<font>小爱同学 > 如何使用小爱同学 > 语音播报</font>中选择语音播报音色（蜜糖、茉莉、泡芙和青葱四种音色可选），智能对话结果将进行语音播报，请注意调节系统音量。\n2.此功能默认开启（蜜糖），可取消选择“语音播报”关闭此功能。", "");
            this.Page_12.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "免打扰模式", "在全屏播放视频或者PPT模式下，为避免打扰，语音控制、搜索等功能仍然可用 ，但不会出现弹窗。", "");
            this.Page_24.Navigate(page);

            page = new ModelView(8, "6|190", 0, 415, 400, "悬浮球", "在驱动软件的<font>小爱同学 > 如何使用小爱同学</font>中勾选“悬浮球桌面常驻”功能，即可通过点击悬浮球来代替长按语音键，使用小爱同学控制和搜索。\n\n注意：悬浮球使用电脑麦克风，请注意收音距离。", "/res/image/help/help_25@1x.png");
            this.Page_25.Navigate(page);

            page = new ModelView(3, "0", 0, 415, 400, "语音翻译", "光标置于输入窗口，长按翻译键至弹出对话框，松开说话，可将识别到的语音翻译为目标语言输入。短按翻译键，可结束语音翻译。@NoI" +
                "_@T" +
                "\n提示：\n1.语音翻译目前仅能识别普通话。\n2.语音输入完成后3秒将自动停止收音（选项）默认开启，若持续3秒检测不到人声将自动停止收音。\n3.语音翻译的目标语言可在驱动软件中进行设置，目前支持中译英/日/韩。", "/res/image/help/help_14@1x.png@NoI");
            this.Page_14.Navigate(page);

            page = new ModelView(3, "5", 0, 415, 400, "划词翻译", "选中一段文字后，长按翻译键至弹出提示框，可将选中的文字翻译为目标语言。\n此功能默认开启。@NoI" +
                "_@T提示：\n1.默认开启“智能中英互译”模式，也可选择“自定义”模式对翻译语言进行设置，目前支持中英、中日互译，中译韩。\n2.若所选文字是中文或日文，支持翻译包括标点符号在内的400个字符。\n   若所选文字是英文，支持翻译400个单词。", " /res/image/help/help_15@1x.png@NoI");
            this.Page_15.Navigate(page);

            page = new ModelView(5, "6|540", 0, 415, 400, "小爱捷径", "多种功能，一键直达。\n可在“小爱捷径”面板或“训练计划”中创建一个或多个小爱捷径。在驱动软件的<font>小爱同学 > 小爱捷径</font>中选择小爱捷径面板弹出的快捷方式，即可调出小爱捷径面板，目前可选择“长按右键”、“长按滚轮中键”、“长按右键移动”和“鼠标画圈（不按键）” 四种方式。@NoI" +
                "_@T注意：语音说出你设置的小爱捷径命名也可以执行此操作。", "/res/image/help/help_27_1@1x.png@NoI");
            this.Page_26.Navigate(page);

            page = new ModelView(5, "6|274", 0, 415, 400, "训练计划", "添加或新建训练，能让小爱变得更聪明、更个性、更有趣！\n在驱动软件的<font>训练计划 > 新建训练</font>中，按照提示添加训练计划，也可勾选“添加至小爱捷径”将训练计划添加至小爱捷径面板。@NoI" +
                "_@T示例： 对小爱同学说“工作”，即可打开邮箱、微信、工作所需网页等。", "/res/image/help/help_27_0@1x.png@NoI");
            this.Page_27.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "按键功能自定义", "1.四向滚轮：可在驱动软件的<font>基础设置 > 按键功能自定义</font>中设置滚轮向左/向右拨动功能，实现快捷操作。\n2.短按滚轮中键：可在驱动软件的<font>基础设置 > 按键功能自定义</font>中设置短按滚轮中键功能，实现快捷操作。默认为滚轮中键功能。 \n3.短按翻译键：可在驱动软件的<font>基础设置 > 按键功能自定义</font>中设置短按翻译键功能，实现快捷操作。默认为一键回车功能（Enter）。" +
                "\n\n支持功能：\nEnter键/滚轮中键/向左滚动/向右滚动/无功能/前进/后退/复制/粘贴/放大/缩小/静音/提高音量/降低音量/提高DPI/降低DPI/剪切/撤销/搜索/新建浏览器标签页/关闭当前标签页/任务视图/窗口向左贴靠/窗口向右贴靠/关闭当前窗口/显示桌面/此电脑/Windows设置/自定义快捷键" +
                "\n\n自定义快捷键：\n支持将滚轮左右拨动操作、短按滚轮中键和短按翻译键自定义为键盘上的任意一个按键或组合键功能。\n示例：\n单键：Delete\n组合键：Ctrl+A、Ctrl+Alt+Shift+PgDn", "");
            this.Page_16.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "鼠标灵敏度（DPI）", "DPI支持800-4000多挡自由调节, 可在驱动软件的<font>基础设置 > 鼠标灵敏度 > DPI</font>中根据屏幕尺寸、分辨率及个人使用习惯调节合适的DPI。", "");
            this.Page_17.Navigate(page);

            page = new ModelView(6, "3", 0, 415, 400, "灯效说明", "提示：\n1.先连接鼠标的为设备1，蓝灯亮；后连接的为设备2，绿灯亮。\n2.在使用过程中抬起鼠标，指示灯长亮3秒，可指示当前所连接的设备。", "/res/image/help/help_18@1x.png");
            this.Page_18.Navigate(page);

            page = new ModelView(3, "5", 0, 415, 400, "电量说明", "1.鼠标内置750mAh聚合物锂离子电池，可通过附送的Type-C充电线进行充电。\n2.充电时鼠标指示灯红灯常亮，鼠标可正常使用。\n3.将鼠标光标置于驱动软件界面右上角电量显示位置可查看鼠标电量。@NoI" +
                "_@T4.若鼠标电量低于10%，鼠标指示灯红灯快闪；驱动软件在开启状态也会同步弹框进行低电提示。", "/res/image/help/help_19_0@1x.png");
            this.Page_19.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "支持系统", "Windows 7及以上版本（Windows 8及以下仅支持USB接收器模式）。\nmacOS 10.13及以上版本。\n\n注意：Windows和macOS功能存在差异。", "");
            this.Page_20.Navigate(page);

            page = new ModelView(0, "0", 0, 415, 400, "更多功能介绍", "访问网址<url>http://www.audio-maker.example/mouse/more.html</url>", "");
            this.Page_22.Navigate(page);

            page = new ModelView(1, "0", 0, 415, 400, "特色按键", "", "/res/image/help/help_23_0@1x.png@Img/res/image/help/help_23_1@1x.png");
            this.Page_23.Navigate(page);
        }
        private void OnEvent(int evt, object obj)
        {
            // Other event codes are ignored.
            switch (evt)
            {
                // Codes 19 and 900 grey out the link whatever the current binding state is.
                case 19:
                case 900:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        SetBindStyle("#999999", Cursors.Arrow);
                    }));
                    break;
                case 902:
                    // bandState is read on the calling thread, and initBind marshals the style
                    // change itself.
                    initBind(DM.Mouse.bandState);
                    break;
                case 301:
                    // obj must be a boxed int here, or the casts throw InvalidCastException.
                    // initBind dispatches to the UI thread itself, so it is called before the
                    // Invoke below.
                    initBind((int)obj);
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        // obj equal to 1 reports a successful bind; any other value reports an
                        // unbind.
                        HintText.Text = (int)obj == 1 ? "绑定成功" : "解绑成功";
                        ShowPopup.IsOpen = true;
                        // Resetting the counter restarts the 2-second wait, including for a
                        // RunToStop thread that is already running.
                        showTime = 200;
                        if ((int)obj == 1)
                        {
                            SetBindStyle("#999999", Cursors.Arrow);
                        }
                        // RunToStop sleeps for about 2 seconds, so it runs on its own thread to
                        // avoid blocking the dispatcher.
                        new Thread(new ThreadStart(RunToStop)).Start();
                    }));
                    break;
            }
        }
        /// <summary>
        /// Sets the link's look from a binding state. Because &amp;&amp; binds tighter than ||, the
        /// link turns blue with a hand cursor only when the mouse is a dongle, isMouse is true and
        /// state is not 1. For example, isDongle=true, isMouse=true and state=0 give blue; the same
        /// with state=1 gives grey; isDongle=false with state=0 also gives grey. The cursor it sets
        /// is what UsbBinding_MouseLeftButtonDown checks.
        /// </summary>
        private void initBind(int state)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                if ((DM.Mouse.isDongle()) && DM.Mouse.isMouse() || state == 1)
                {
                    if (state == 1)
                    {
                        SetBindStyle("#999999", Cursors.Arrow);
                    }
                    else
                    {
                        SetBindStyle("#2B8DFF", Cursors.Hand);
                    }
                }
                else
                {
                    SetBindStyle("#999999", Cursors.Arrow);
                }
            }));
        }
        /// <summary>
        /// Touches UsbBinding directly, so it must run on the UI thread. value must be a string
        /// that ColorConverter can parse, such as "#RRGGBB"; a string it cannot parse throws.
        /// </summary>
        private void SetBindStyle(String value, Cursor cursor)
        {
            Color color = (Color)ColorConverter.ConvertFromString(value);
            UsbBinding.Foreground = new SolidColorBrush(color);
            UsbBinding.Cursor = cursor;
        }
        /// <summary>
        /// Shows UsbGrid when the checkbox is ticked and collapses it otherwise, so it takes no
        /// layout space. IsChecked.Value throws if the checkbox is ever in the indeterminate (null)
        /// state.
        /// </summary>
        private void CheckClick(object sender, RoutedEventArgs e)
        {
            if (((CheckBox)sender).IsChecked.Value)
            {
                UsbGrid.Visibility = Visibility.Visible;
            }
            else
            {
                UsbGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void UsbBinding_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The cursor doubles as the enabled flag. SetBindStyle always sets colour and cursor
            // together, so an Arrow cursor means the grey, inactive style and the click is
            // ignored.
            if (((System.Windows.Documents.Run)sender).Cursor == Cursors.Arrow)
            {
                return;
            }
            // App.radioEvent is called off the UI thread, so its handlers do not block the page.
            Thread thread = new Thread(new ThreadStart(setBond));
            thread.Start();//启动线程

        }
        /// <summary>
        /// Chooses the event code from the mouse's current bandState: 1 raises 14, and any other
        /// value raises 13.
        /// </summary>
        private void setBond()
        {
            if (DM.Mouse.bandState == 1)
            {
                App.radioEvent(14, null);
            }
            else
            {
                App.radioEvent(13, null);
            }
        }
        public void RunToStop()
        {
            // With showTime at 200, the loop runs 200 times of 10 ms each before the popup closes.
            // Invoke blocks this thread until the close has run on the UI thread.
            while (showTime-- > 0)
            {
                Thread.Sleep(10);
            }
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => { ShowPopup.IsOpen = false; }));
        }
    }
}
