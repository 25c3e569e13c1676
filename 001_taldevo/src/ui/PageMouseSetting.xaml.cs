/*
 * Drives a WPF mouse settings page: it fills button-mapping combo boxes, a DPI drop-down or slider
 * and option check boxes from DeviceManager and ConfManager, and turns user choices into device
 * commands, config writes and App.radioEvent broadcasts. OnEvent reacts to App broadcasts by
 * rebuilding the page through InitData, resyncing the DPI display or closing child windows.
 * InitData picks the visible controls by mouse version and product, and enables input only when a
 * mouse is present. The DPI slider is a grid of Borders built at run time, and the filled bar's
 * column span encodes the DPI step. Releasing the mouse after a drag broadcasts the chosen value.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace taldevo.ui
{
    /// <summary>
    /// PageMouseSetting.xaml 的交互逻辑
    /// </summary>
    public partial class PageMouseSetting : Page
    {
        /// <summary>
        /// Payload for broadcast 9110 from DropDownClosed: name holds the combo box Tag, and
        /// content holds the option chosen or the custom-shortcut label when the dialog was opened.
        /// </summary>
        public class SettingForTrack
        {
            public string name;
            public string content;

            public SettingForTrack(string Name, string Content)
            {
                this.name = Name;
                this.content = Content;
            }
        }


        /// <summary>
        /// CFM holds the configuration that the check-box handlers change and persist with
        /// WriteConf; DM supplies the Mouse state read throughout and receives key mappings through
        /// sendKey.
        /// </summary>
        private ConfManager CFM = ConfManager.Entity();
        private DeviceManager DM = DeviceManager.Entity();
        /// <summary>
        /// Dialog opened for custom shortcuts; kept in a field so CloseMain can close it.
        /// </summary>
        private CustomKey customKey;
        //区分设置左右键对调
        public static int SetLeftRightFlag = 0;
        /// <summary>
        /// True only between DropDownOpened and DropDownClosed; Main_PreviewMouseWheel swallows
        /// wheel events while it is false.
        /// </summary>
        private bool isWheel = false;
        /// <summary>
        /// Set by BlueBorder_MouseDown and cleared by Stop_DPIRolling and InitData; while it is
        /// true, hovering a slider cell moves the filled bar.
        /// </summary>
        private bool DPI_ScrollBar_Scrolling = false; //鼠标按下的 滚动条 标志

        /// <summary>
        /// Last slider cell the pointer entered, assigned in dpi_MouseEnter.
        /// </summary>
        Border LastSelectDPIBorder;

        /// <summary>
        /// The combo box and its selected index are recorded when its drop-down opens.
        /// DropDownClosed compares against lestIndex to detect a real change and restores it when
        /// the custom-shortcut entry is picked. Event 7009 writes back into lestOpen.
        /// </summary>
        private ComboBox lestOpen; //for 重复选择提示
        private int lestIndex;  //for 重复选择提示
        /// <summary>
        /// Created on first need in OnCheckBoxClick and reused after that; closed by CloseMain.
        /// </summary>
        private PopupWindow popupWindow;
        public PageMouseSetting()
        {
            // The handler is subscribed before the controls exist. InitView and InitData must
            // follow InitializeComponent because both touch XAML-named controls. The first layout
            // depends on whether DM.Mouse reports a mouse at construction time.
            App.onRadioBroadcast += new App.OnRadioBroadcast(OnEvent);
            InitializeComponent();
            InitView();
            InitData(DM.Mouse.isMouse());
        }

        private static PageMouseSetting self;

        /// <summary>
        /// Creates the page on the first call and returns that instance afterwards. The constructor
        /// stays public, so direct construction bypasses this cache.
        /// </summary>
        public static PageMouseSetting Entity()
        {
            return self ?? (self = new PageMouseSetting());
        }

        /// <summary>
        /// Runs for every App broadcast. Events 902 and 903 rebuild the page as if a mouse is
        /// connected; 19, 900 and 901 rebuild it without one. Event 8 resyncs the DPI display from
        /// DM.Mouse.dpi, 7009 selects the custom-shortcut entry, 4024 stores the switch-hint flag
        /// and 7023 closes child windows. Any other number is ignored.
        /// </summary>
        private void OnEvent(int evt, object obj)
        {
            switch (evt)
            {
                case 902:
                case 903:
                    InitData(true);
                    break;
                case 19:
                case 900:
                case 901:
                    InitData(false);
                    break;
                case 8:
                    // Version strings lose their dots before parsing, so "4.12" becomes 412 and
                    // "4.5" becomes 45. Any character other than digits and dots would make
                    // int.Parse throw.
                    switch (int.Parse(DM.Mouse.mouseVersion.Replace(".", "")))
                    {
                        case 45:
                        case 48:
                        case 412:
                        case 413:
                            // For versions that show only the DPI drop-down, its selection is
                            // updated only when it differs from the device value.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                            (ThreadStart)(() => {
                                if (dpi.SelectedItem.Equals(DM.Mouse.dpi) == false)
                                {
                                    dpi.SelectedIndex = SET.GetIndex(SET.GetDpi(DM.Mouse.mouseVersion), DM.Mouse.dpi);
                                }
                            }));
                            break;

                        case 414:
                        case 415:
                        default:
                            // For slider versions the hidden drop-down is updated too, then the
                            // bar is placed. For dpi "2400", (2400 - 800) / 200 = 8, so the bar
                            // spans 9 columns.
                            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                            (ThreadStart)(() => {
                                dpi.SelectedIndex = SET.GetIndex(SET.GetDpi(DM.Mouse.mouseVersion), DM.Mouse.dpi);

                                int temp = (Convert.ToInt32(DM.Mouse.dpi) - 800) / 200; //当前dpi在滚动条上的位置
                                BlueSide.SetValue(Grid.ColumnSpanProperty, temp + 1);

                                CurrentDpiLabel.Content = DM.Mouse.dpi;
                            }));
                            break;
                    }

                    break;
                case 7009:
                    // Restores the custom-shortcut entry in whichever combo box was last opened;
                    // lestOpen must already have been set by DropDownOpened.
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                        (ThreadStart)(() => {
                            lestOpen.SelectedItem = "自定义快捷键";
                        }));
                    break;
                case 4024:
                    // obj must be a bool; the new value is persisted immediately.
                    CFM.conf.mouseConf.IsSwitchHint = (bool)obj;
                    CFM.WriteConf();
                    break;

                case 7023://主窗口关闭
                    CloseMain();
                    break;
            }
        }

        private void CloseMain()
        {
            // Runs on the dispatcher thread that owns the windows being closed. Removing a freshly
            // created delegate works because delegate equality compares target and method, so this
            // detaches the handler added in the constructor.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                (ThreadStart)(() => {
                    App.onRadioBroadcast -= new App.OnRadioBroadcast(OnEvent);
                    popupWindow?.Close();
                    customKey?.Close();
                }));
        }

        private void InitView()
        {
            // On first run the low-power hint setting is empty, so it is seeded from
            // Utils.getPower() and saved. This keeps the check box below in agreement with the
            // power setting.
            if (CFM.conf.mouseConf.LowerHint == null)
            {
                CFM.conf.mouseConf.LowerHint = Utils.getPower() == 1 ? "true" : "false";
                CFM.WriteConf();
            }

            // For the Utils.isRun() result, a negative value disables the autostart box and 1
            // checks it. Any other non-negative value leaves the box enabled but unchecked.
            int flag = Utils.isRun();
            able_autostart.IsEnabled = flag >= 0;
            able_autostart.IsChecked = flag == 1 ? true : false;

            able_lowpowernote.IsChecked = CFM.conf.mouseConf.LowerHint == "true";


            // All four key combo boxes share the same open and close handlers, which tell the
            // boxes apart by Tag.
            leftkey.DropDownClosed += new EventHandler(DropDownClosed);
            leftkey.DropDownOpened += new EventHandler(DropDownOpened);

            rightkey.DropDownClosed += new EventHandler(DropDownClosed);
            rightkey.DropDownOpened += new EventHandler(DropDownOpened);

            transkey.DropDownClosed += new EventHandler(DropDownClosed);
            transkey.DropDownOpened += new EventHandler(DropDownOpened);

            middlekey.DropDownClosed += new EventHandler(DropDownClosed);
            middlekey.DropDownOpened += new EventHandler(DropDownOpened);


            // The DPI drop-down gets only the closed handler, so opening it does not set lestOpen,
            // lestIndex or isWheel.
            dpi.DropDownClosed += new EventHandler(DropDownClosed);
        }

        //设置界面数据初始化
        private void InitData(bool isMouse)
        {
            // Marshals onto the page's dispatcher and blocks until the work is done, so broadcast
            // handlers on any thread can call this.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                (ThreadStart)(() => {
                    if (isMouse)
                    {

                        // Uses the same dot-stripping parse as OnEvent, so "4.14" becomes 414.
                        int mouseVersion = int.Parse(DM.Mouse.mouseVersion.Replace(".", ""));

                        //重置UI
                        switchs.Visibility = Visibility.Collapsed;
                        // Resets to the drop-down-only layout first, so the version switch below
                        // only has to turn controls on.
                        dpi_scroll_Grid.Visibility = Visibility.Collapsed;
                        dpi.Visibility = Visibility.Visible;

                        middleBox.Visibility = Visibility.Collapsed;

                        // ItemsSource is assigned before SelectedIndex so that each index, looked
                        // up from the box's Tag, refers to the new list.
                        leftkey.ItemsSource = KeyUtils.GetRollerAble(DM.Mouse.mouseVersion);
                        rightkey.ItemsSource = KeyUtils.GetRollerAble(DM.Mouse.mouseVersion);
                        transkey.ItemsSource = KeyUtils.GetRollerAbleTrans(DM.Mouse.mouseVersion);

                        leftkey.SelectedIndex = DM.Mouse.getIndex((string)leftkey.Tag);
                        rightkey.SelectedIndex = DM.Mouse.getIndex((string)rightkey.Tag);
                        transkey.SelectedIndex = DM.Mouse.getIndex((string)transkey.Tag);


                        // Versions 45 and 48 keep the drop-down-only layout, and 412 and 413 add
                        // the switch and middle-key controls. Versions 414, 415 and any other
                        // version also swap the DPI drop-down for the slider.
                        switch (mouseVersion)
                        {
                            case 45:
                            case 48:
                                break;
                            case 412:
                            case 413:
                                switchs.Visibility = Visibility.Visible;
                                middleBox.Visibility = Visibility.Visible;

                                switchType.IsChecked = DM.Mouse.SwitchType;

                                middlekey.ItemsSource = KeyUtils.GetRollerAbleMiddle(DM.Mouse.mouseVersion);
                                middlekey.SelectedIndex = DM.Mouse.getIndex((string)middlekey.Tag);
                                break;
                            case 414:
                            case 415:
                            default:
                                switchs.Visibility = Visibility.Visible;
                                middleBox.Visibility = Visibility.Visible;
                                dpi_scroll_Grid.Visibility = Visibility.Visible;
                                dpi.Visibility = Visibility.Collapsed;


                                middlekey.ItemsSource = KeyUtils.GetRollerAbleMiddle(DM.Mouse.mouseVersion);
                                middlekey.SelectedIndex = DM.Mouse.getIndex((string)middlekey.Tag);

                                switchType.IsChecked = DM.Mouse.SwitchType;



                                break;
                        }

                        // The slider is rebuilt for the product before the bar position is set,
                        // because the bar span counts columns of that grid. The drop-down and the
                        // slider are both refreshed whatever layout was chosen.
                        build_dpi_scrollBar(DM.Mouse.product);
                        dpi.ItemsSource = SET.GetDpi(DM.Mouse.mouseVersion);
                        dpi_scrollBar_init(DM.Mouse.dpi);
                        dpi.SelectedIndex = SET.GetIndex(SET.GetDpi(DM.Mouse.mouseVersion), DM.Mouse.dpi);

                        //侧键
                        switch (DM.Mouse.product)
                        {
                            case "MM34":
                            default:
                                LeftBox.Visibility = Visibility.Visible;
                                RightBox.Visibility = Visibility.Visible;
                                RightBox_Label.Content = "滚轮向右拨动";
                                switchs.Visibility = Visibility.Visible;
                                break;
                            case "M1":
                                LeftBox.Visibility = Visibility.Collapsed;
                                RightBox.Visibility = Visibility.Visible;//转移到右侧键上的灯光开关
                                RightBox_Label.Content = "短按配对键";
                                switchs.Visibility = Visibility.Collapsed;//灯光还是开着
                                break;
                        }


                    }
                    else if (DM.Mouse.isDongle())//saomiao
                    {
                        switch (DM.Mouse.product)
                        {
                            case "MM34":
                            default:
                                LeftBox.Visibility = Visibility.Visible;
                                RightBox.Visibility = Visibility.Visible;
                                RightBox_Label.Content = "滚轮向右拨动";
                                switchs.Visibility = Visibility.Visible;
                                break;
                            case "M1":
                                LeftBox.Visibility = Visibility.Collapsed;
                                RightBox.Visibility = Visibility.Visible;
                                RightBox_Label.Content = "短按配对键";
                                switchs.Visibility = Visibility.Collapsed;
                                break;
                        }
                    }
                    else//conf里的
                    {
                        // With neither mouse nor dongle, the stored receiver pid_vid chooses the
                        // layout: b014_10d6 gets the M1-style layout and anything else gets the
                        // default.
                        switch (CFM.conf.pid_vid) //echoring conf无记忆设备没保存产品型号，只能判断接收器pid
                        {
                            case "501d_2717":
                            default:
                                LeftBox.Visibility = Visibility.Visible;
                                RightBox.Visibility = Visibility.Visible;
                                RightBox_Label.Content = "滚轮向右拨动";
                                switchs.Visibility = Visibility.Visible;
                                break;
                            case "b014_10d6":
                                LeftBox.Visibility = Visibility.Collapsed;
                                RightBox.Visibility = Visibility.Visible;
                                RightBox_Label.Content = "短按配对键";
                                switchs.Visibility = Visibility.Collapsed;
                                break;
                        }
                    }
                    // The controls keep their last values but accept input only while a mouse is
                    // connected.
                    leftkey.IsEnabled = isMouse;
                    rightkey.IsEnabled = isMouse;
                    transkey.IsEnabled = isMouse;
                    middlekey.IsEnabled = isMouse;
                    dpi.IsEnabled = isMouse;
                    switchType.IsEnabled = isMouse;
                    BlueBorder.IsEnabled = isMouse;//dpi bar ok

                    ///setting页面  dpi  DPI_ScrollBar_Scrolling flag reset;
                    if (DPI_ScrollBar_Scrolling)
                    {
                        // A drag that was cut off is cancelled, so the next hover does not move
                        // the bar.
                        DPI_ScrollBar_Scrolling = false;
                    }

                }));
        }


        private void DropDownClosed(object sender, EventArgs e)
        {
            // Handles both the DPI drop-down and the four key boxes, told apart by Tag. isWheel is
            // cleared first so wheel input is blocked again once any list closes.
            ComboBox comboBox = (ComboBox)sender;
            isWheel = false;
            switch ((string)comboBox.Tag)
            {
                case "dpi":
                    // Only 1200, 1800, 2400 and 4000 broadcast; choosing "1800", for example,
                    // sends 81800. Any other item closes the list with no broadcast.
                    switch ((string)comboBox.SelectedItem)
                    {
                        case "1200":
                            App.radioEvent(81200, null);
                            break;
                        case "1800":
                            App.radioEvent(81800, null);
                            break;
                        case "2400":
                            App.radioEvent(82400, null);
                            break;
                        case "4000":
                            App.radioEvent(84000, null);
                            break;
                    }
                    break;
                case "leftbtn":
                case "rightbtn":
                case "transbtn":
                case "middlebtn":
                    // The custom-shortcut item puts the box back to the index saved on open and
                    // shows a modal CustomKey dialog. The tracking broadcast goes out after the
                    // dialog closes. A different ordinary item is sent to the device and
                    // broadcast, and keeping the same item does nothing.
                    if (comboBox.SelectedItem.Equals("自定义快捷键"))
                    {
                        lestOpen.SelectedIndex = lestIndex;//重置
                        customKey = new CustomKey(CFM, "基础设置", (string)comboBox.Tag);
                        customKey.Owner = MainWindow.main;
                        customKey.ShowDialog();
                        App.radioEvent(9110, new SettingForTrack((string)comboBox.Tag, "自定义快捷键"));
                    }
                    else if (comboBox.SelectedIndex != lestIndex)
                    {
                        // sendKey receives the box Tag and the visible item text as they stand.
                        DM.sendKey((string)comboBox.Tag, (string)comboBox.SelectedItem);
                        App.radioEvent(9110, new SettingForTrack((string)comboBox.Tag, (string)comboBox.SelectedItem));
                    }

                    break;

            }

        }

        //不接收器时加入开机自行  防止设备休眠后第一次启动 会丢失信号
        private void AddRunProcess()
        {
            // Runs Utils.AddRun on a new thread, so the check-box handler returns without waiting
            // for it.
            Thread thread = new Thread(() =>
            {
                Utils.AddRun();//true
            });
            thread.Start();
        }


        private void DeleteRunProcess()
        {
            // Removes autostart the same way, on its own thread without waiting.
            Thread thread = new Thread(() => {
                Utils.DeleteRun();//true
            });
            thread.Start();
        }

        private void OnCheckBoxClick(object sender, RoutedEventArgs e)
        {
            CheckBox check = (CheckBox)sender;
            // Dispatches on the XAML Name of the clicked box. IsChecked.Value is read directly, so
            // these boxes are expected to be two-state.
            switch (check.Name)
            {
                case "able_autostart":
                    if (check.IsChecked.Value)//若未设置开机启动，则抬头设置
                    {
                        AddRunProcess();
                    }
                    else
                    {
                        DeleteRunProcess();
                    }
                    break;
                case "able_lowpowernote":
                    // Stores the hint as the strings "true" and "false" and mirrors it into
                    // Utils.setPower as 1 and 0. InitView reads the same pair back.
                    CFM.conf.mouseConf.LowerHint = check.IsChecked.Value ? "true" : "false";
                    Utils.setPower(check.IsChecked.Value ? 1 : 0);//ConfManager按Utils.getPower()提示低电量
                    CFM.WriteConf();
                    break;
                case "able_remember":
                    CFM.conf.mouseConf.IsRemember = check.IsChecked.Value;
                    CFM.WriteConf();
                    break;
                case "switchType":
                    // Checking broadcasts 90004 and, if the stored hint flag allows, shows the
                    // switch hint in a popup created once. Unchecking broadcasts 90005. The flag
                    // itself is changed through event 4024.
                    if (check.IsChecked.Value)
                    {
                        App.radioEvent(90004, null);
                        if (CFM.conf.mouseConf.IsSwitchHint)
                        {
                            popupWindow ??= new PopupWindow(MainWindow.main);
                            popupWindow.InitView("switch_hint", new object[] { "" });
                        }
                    }
                    else
                    {
                        App.radioEvent(90005, null);
                    }
                    break;
            }
        }

        private void key_MouseEnter(object sender, MouseEventArgs e)
        {
            // Shows the custom shortcut text for a key box only when its selection is the
            // custom-shortcut item. Text over 32 characters is cut to 32 and followed by "...", so
            // a 40-character shortcut shows as 35 characters.
            ComboBox comboBox = (ComboBox)sender;
            switch (comboBox.Name)
            {
                case "leftkey":
                    if (comboBox.SelectedItem.Equals("自定义快捷键"))
                    {
                        LeftTips.Content = DM.Mouse.getCustomKey((string)comboBox.Tag);
                        if (LeftTips.Content.ToString().Length > 32)
                        {
                            LeftTips.Content = LeftTips.Content.ToString().Substring(0, 32) + "...";
                        }

                        LeftTips.Visibility = Visibility.Visible;
                    }
                    break;
                case "rightkey":
                    if (comboBox.SelectedItem.Equals("自定义快捷键"))
                    {
                        RightTips.Content = DM.Mouse.getCustomKey((string)comboBox.Tag);
                        if (RightTips.Content.ToString().Length > 32)
                        {
                            RightTips.Content = RightTips.Content.ToString().Substring(0, 32) + "...";
                        }

                        RightTips.Visibility = Visibility.Visible;
                    }
                    break;
                case "transkey":
                    if (comboBox.SelectedItem.Equals("自定义快捷键"))
                    {
                        TransTips.Content = DM.Mouse.getCustomKey((string)comboBox.Tag);
                        if (TransTips.Content.ToString().Length > 32)
                        {
                            TransTips.Content = TransTips.Content.ToString().Substring(0, 32) + "...";
                        }

                        TransTips.Visibility = Visibility.Visible;
                    }
                    break;
                case "middlekey":
                    if (comboBox.SelectedItem.Equals("自定义快捷键"))
                    {
                        MiddleTips.Content = DM.Mouse.getCustomKey((string)comboBox.Tag);
                        if (MiddleTips.Content.ToString().Length > 32)
                        {
                            MiddleTips.Content = MiddleTips.Content.ToString().Substring(0, 32) + "...";
                        }

                        MiddleTips.Visibility = Visibility.Visible;
                    }
                    break;
            }
        }

        private void build_dpi_scrollBar(string product)
        {
            // Clears both grids and the cell Borders, so rebuilding on each InitData call does not
            // stack columns.
            dpi_scrollBar.ColumnDefinitions.Clear();
            dpi_Silder.ColumnDefinitions.Clear();
            dpi_Silder.Children.Clear();

            // M1 gets 9 steps and any other product 17. The top label is 800 + (nums - 1) * 200,
            // which gives 2400 for M1 and 4000 otherwise.
            Int32 nums = 0;
            switch (product)
            {
                case "M1":
                    nums = 9;
                    break;
                default:
                    nums = 17;
                    break;
            }

            Max_Dpi.Content = 800 + (nums - 1) * 200;

            // Each step adds a matching column to both grids and a transparent Border named Dpi_i
            // that catches hover, press and leave. That name is what Dpi() maps back to a value.
            for (int i = 0; i < nums; i++)
            {
                dpi_scrollBar.ColumnDefinitions.Add(new ColumnDefinition());
                dpi_Silder.ColumnDefinitions.Add(new ColumnDefinition());
                Border border = new Border
                {
                    Name = "Dpi_" + i.ToString(),
                    Background = Brushes.Transparent
                };
                border.MouseEnter += new MouseEventHandler(dpi_MouseEnter);
                border.MouseDown += new MouseButtonEventHandler(dpi_Click);
                border.MouseLeave += new MouseEventHandler(dpi_MouseLeave);
                dpi_Silder.Children.Add(border);
                Grid.SetColumn(border, i);
            }
        }

        private void key_MouseLeave(object sender, MouseEventArgs e)
        {
            // Clears and hides the tip for the box the pointer left.
            switch (((ComboBox)sender).Name)
            {
                case "leftkey":
                    LeftTips.Content = "";
                    LeftTips.Visibility = Visibility.Collapsed;
                    break;
                case "rightkey":
                    RightTips.Content = "";
                    RightTips.Visibility = Visibility.Collapsed;
                    break;
                case "transkey":
                    TransTips.Content = "";
                    TransTips.Visibility = Visibility.Collapsed;
                    break;
                case "middlekey":
                    MiddleTips.Content = "";
                    MiddleTips.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        private void DropDownOpened(object sender, EventArgs e)
        {
            // Records the box and its index before the user changes anything, for use by
            // DropDownClosed and event 7009. Wheel events are let through while the list is open.
            lestOpen = (ComboBox)sender;
            lestIndex = lestOpen.SelectedIndex;
            isWheel = true;
        }

        private void Page_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking these keys handled on the tunnelling preview event keeps arrows, Tab and
            // Enter from reaching any control on the page.
            if (e.Key == Key.Left || e.Key == Key.Up ||
                e.Key == Key.Right || e.Key == Key.Down ||
                e.Key == Key.Tab || e.Key == Key.Return)
                e.Handled = true;
        }

        private void Main_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel input is swallowed page-wide unless a key drop-down is open.
            if (isWheel == false) e.Handled = true;
        }

        //点击Border设置dpi
        private void dpi_Click(object sender, MouseEventArgs e)
        {
            // Does nothing while InitData has the slider disabled. The clicked Border's position
            // among the slider children gives the step, so index 4 spans 5 columns and shows 1600.
            // This moves the bar and shows the value but sends no broadcast.
            if (BlueBorder.IsEnabled == false) return;

            var myborder = sender as Border;
            for (int i = 0; i < dpi_Silder.Children.Count; i++)
            {
                if (myborder == dpi_Silder.Children[i])
                {
                    BlueSide.SetValue(Grid.ColumnSpanProperty, i + 1);
                    switch (i)
                    {
                        case 0:
                            SetDpi("800");
                            CurrentDpiLabel.Content = "800";
                            break;
                        case 1:
                            SetDpi("1000");
                            CurrentDpiLabel.Content = "1000";
                            break;
                        case 2:
                            SetDpi("1200");
                            CurrentDpiLabel.Content = "1200";
                            break;
                        case 3:
                            SetDpi("1400");
                            CurrentDpiLabel.Content = "1400";
                            break;
                        case 4:
                            SetDpi("1600");
                            CurrentDpiLabel.Content = "1600";
                            break;
                        case 5:
                            SetDpi("1800");
                            CurrentDpiLabel.Content = "1800";
                            break;
                        case 6:
                            SetDpi("2000");
                            CurrentDpiLabel.Content = "2000";
                            break;
                        case 7:
                            SetDpi("2200");
                            CurrentDpiLabel.Content = "2200";
                            break;
                        case 8:
                            SetDpi("2400");
                            CurrentDpiLabel.Content = "2400";
                            break;
                        case 9:
                            SetDpi("2600");
                            CurrentDpiLabel.Content = "2600";
                            break;
                        case 10:
                            SetDpi("2800");
                            CurrentDpiLabel.Content = "2800";
                            break;
                        case 11:
                            SetDpi("3000");
                            CurrentDpiLabel.Content = "3000";
                            break;
                        case 12:
                            SetDpi("3200");
                            CurrentDpiLabel.Content = "3200";
                            break;
                        case 13:
                            SetDpi("3400");
                            CurrentDpiLabel.Content = "3400";
                            break;
                        case 14:
                            SetDpi("3600");
                            CurrentDpiLabel.Content = "3600";
                            break;
                        case 15:
                            SetDpi("3800");
                            CurrentDpiLabel.Content = "3800";
                            break;
                        case 16:
                            SetDpi("4000");
                            CurrentDpiLabel.Content = "4000";
                            break;
                    }
                }
            }
        }

        //鼠标在DPI滚动条的移动事件
        private void dpi_MouseEnter(object sender, MouseEventArgs e)
        {
            // While dragging, the bar follows the hovered cell and the label shows 800 + i * 200;
            // the seventh cell, i = 6, shows 2000. The popup shows the hovered cell's value
            // whether or not a drag is active.
            LastSelectDPIBorder = sender as Border;
            if (DPI_ScrollBar_Scrolling)
            {
                for (int i = 0; i < dpi_Silder.Children.Count; i++)
                {
                    if (LastSelectDPIBorder == dpi_Silder.Children[i])
                    {
                        BlueSide.SetValue(Grid.ColumnSpanProperty, i + 1);
                        CurrentDpiLabel.Content = Convert.ToString(800 + i * 200);
                        break;
                    }
                }
            }

            SetDpi(Dpi(((Border)sender).Name));
        }

        /// <summary>
        /// Maps a slider cell name to its DPI text, from Dpi_0 as 800 up to Dpi_16 as 4000 in steps
        /// of 200. Any other name gives "1200".
        /// </summary>
        public string Dpi(string value)
        {
            switch (value)
            {
                case "Dpi_0":
                    value = 800.ToString();
                    break;
                case "Dpi_1":
                    value = 1000.ToString();
                    break;
                case "Dpi_2":
                    value = 1200.ToString();
                    break;
                case "Dpi_3":
                    value = 1400.ToString();
                    break;
                case "Dpi_4":
                    value = 1600.ToString();
                    break;
                case "Dpi_5":
                    value = 1800.ToString();
                    break;
                case "Dpi_6":
                    value = 2000.ToString();
                    break;
                case "Dpi_7":
                    value = 2200.ToString();
                    break;
                case "Dpi_8":
                    value = 2400.ToString();
                    break;
                case "Dpi_9":
                    value = 2600.ToString();
                    break;
                case "Dpi_10":
                    value = 2800.ToString();
                    break;
                case "Dpi_11":
                    value = 3000.ToString();
                    break;
                case "Dpi_12":
                    value = 3200.ToString();
                    break;
                case "Dpi_13":
                    value = 3400.ToString();
                    break;
                case "Dpi_14":
                    value = 3600.ToString();
                    break;
                case "Dpi_15":
                    value = 3800.ToString();
                    break;
                case "Dpi_16":
                    value = 4000.ToString();
                    break;
                default:
                    value = 1200.ToString();
                    break;
            }
            return value;
        }

        //更新滚动条上的dpi
        private void dpi_scrollBar_init(string DPI)
        {
            // Sets the bar span to the step number of the DPI text, (dpi - 800) / 200 + 1, so
            // "1000" gives 2. A value not listed leaves the bar and label as they were.
            switch (DPI)
            {
                case "800":
                    BlueSide.SetValue(Grid.ColumnSpanProperty, 1);
                    CurrentDpiLabel.Content = "800";
                    break;
                case "1000":
                    BlueSide.SetValue(Grid.ColumnSpanProperty, 2);
                    CurrentDpiLabel.Content = "1000";
                    break;
                case "1200":
                    BlueSide.SetValue(Grid.ColumnSpanProperty, 3);
                    CurrentDpiLabel.Content = "1200";
                    break;
                case "1400":
                    BlueSide.SetValue(Grid.ColumnSpanProperty, 4);
                    CurrentDpiLabel.Content = "1400";
                    break;
                case "1600":
                    BlueSide.SetValue(Grid.ColumnSpanProperty, 5);
                    CurrentDpiLabel.Content = "1600";
                    break;
                case "1800":
                    BlueSide.SetValue(Grid.ColumnSpanProperty, 6);
                    CurrentDpiLabel.Content = "1800";
                    break;
                case "2000":
                    BlueSide.SetValue(Grid.ColumnSpanProperty, 7);
                    CurrentDpiLabel.Content = "2000";
                    break;
                case "2200":
                    BlueSide.SetValue(Grid.ColumnSpanProperty, 8);
                    CurrentDpiLabel.Content = "2200";
                    break;
                case "2400":
                    BlueSide.SetValue(Grid.ColumnSpanProperty, 9);
                    CurrentDpiLabel.Content = "2400";
                    break;
                case "2600":
                    BlueSide.SetValue(Grid.ColumnSpanProperty, 10);
                    CurrentDpiLabel.Content = "2600";
                    break;
                case "2800":
                    BlueSide.SetValue(Grid.ColumnSpanProperty, 11);
                    CurrentDpiLabel.Content = "2800";
                    break;
                case "3000":
                    BlueSide.SetValue(Grid.ColumnSpanProperty, 12);
                    CurrentDpiLabel.Content = "3000";
                    break;
                case "3200":
                    BlueSide.SetValue(Grid.ColumnSpanProperty, 13);
                    CurrentDpiLabel.Content = "3200";
                    break;
                case "3400":
                    BlueSide.SetValue(Grid.ColumnSpanProperty, 14);
                    CurrentDpiLabel.Content = "3400";
                    break;
                case "3600":
                    BlueSide.SetValue(Grid.ColumnSpanProperty, 15);
                    CurrentDpiLabel.Content = "3600";
                    break;
                case "3800":
                    BlueSide.SetValue(Grid.ColumnSpanProperty, 16);
                    CurrentDpiLabel.Content = "3800";
                    break;
                case "4000":
                    BlueSide.SetValue(Grid.ColumnSpanProperty, 17);
                    CurrentDpiLabel.Content = "4000";
                    break;
            }
        }

        //鼠标按下dpi滚动条的标志
        private void BlueBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A drag starts only when the slider is enabled, so a disabled slider never broadcasts
            // from Stop_DPIRolling.
            if (BlueBorder.IsEnabled)
                DPI_ScrollBar_Scrolling = true;
        }

        //滚动条发送消息,标志 停止滚动
        private void Stop_DPIRolling(object sender, MouseEventArgs e)
        {
            // Acts only on the release that ends a drag started in BlueBorder_MouseDown.
            if (DPI_ScrollBar_Scrolling)
            {
                // The current bar span is the source of the DPI: span 5 gives i = 4, which
                // broadcasts 81600 and shows 1600. A span outside 1 to 17 broadcasts nothing, but
                // the flag is still cleared.
                int i = Convert.ToInt32(BlueSide.GetValue(Grid.ColumnSpanProperty)) - 1;
                switch (i)
                {
                    case 0:
                        App.radioEvent(80800, null);
                        SetDpi("800");
                        CurrentDpiLabel.Content = "800";
                        break;
                    case 1:
                        App.radioEvent(81000, null);
                        SetDpi("1000");
                        CurrentDpiLabel.Content = "1000";
                        break;
                    case 2:
                        App.radioEvent(81200, null);
                        SetDpi("1200");
                        CurrentDpiLabel.Content = "1200";
                        break;
                    case 3:
                        App.radioEvent(81400, null);
                        SetDpi("1400");
                        CurrentDpiLabel.Content = "1400";
                        break;
                    case 4:
                        App.radioEvent(81600, null);
                        SetDpi("1600");
                        CurrentDpiLabel.Content = "1600";
                        break;
                    case 5:
                        App.radioEvent(81800, null);
                        SetDpi("1800");
                        CurrentDpiLabel.Content = "1800";
                        break;
                    case 6:
                        App.radioEvent(82000, null);
                        SetDpi("2000");
                        CurrentDpiLabel.Content = "2000";
                        break;
                    case 7:
                        App.radioEvent(82200, null);
                        SetDpi("2200");
                        CurrentDpiLabel.Content = "2200";
                        break;
                    case 8:
                        App.radioEvent(82400, null);
                        SetDpi("2400");
                        CurrentDpiLabel.Content = "2400";
                        break;
                    case 9:
                        App.radioEvent(82600, null);
                        SetDpi("2600");
                        CurrentDpiLabel.Content = "2600";
                        break;
                    case 10:
                        App.radioEvent(82800, null);
                        SetDpi("2800");
                        CurrentDpiLabel.Content = "2800";
                        break;
                    case 11:
                        App.radioEvent(83000, null);
                        SetDpi("3000");
                        CurrentDpiLabel.Content = "3000";
                        break;
                    case 12:
                        App.radioEvent(83200, null);
                        SetDpi("3200");
                        CurrentDpiLabel.Content = "3200";
                        break;
                    case 13:
                        App.radioEvent(83400, null);
                        SetDpi("3400");
                        CurrentDpiLabel.Content = "3400";
                        break;
                    case 14:
                        App.radioEvent(83600, null);
                        SetDpi("3600");
                        CurrentDpiLabel.Content = "3600";
                        break;
                    case 15:
                        App.radioEvent(83800, null);
                        SetDpi("3800");
                        CurrentDpiLabel.Content = "3800";
                        break;
                    case 16:
                        App.radioEvent(84000, null);
                        SetDpi("4000");
                        CurrentDpiLabel.Content = "4000";
                        break;
                }
                DPI_ScrollBar_Scrolling = false;
            }
        }

        private void SetDpi(string value)
        {
            // Opens the value popup, and an empty string shows the current label instead. It goes
            // through the dispatcher so it can be called from any thread.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
            (ThreadStart)(() =>
            {
                DpiPopup.IsOpen = true;
                ShowDpi.Content = value == "" ? CurrentDpiLabel.Content : value;
            }));
        }

        private void HideDpi()
        {
            // Closes the popup that SetDpi opened; this runs when the pointer leaves a slider
            // cell.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
            (ThreadStart)(() => { DpiPopup.IsOpen = false; }));
        }

        private void dpi_MouseLeave(object sender, MouseEventArgs e)
        {
            HideDpi();
        }

        //说明提示键
        private void HintKey_MouseEvent(object sender, MouseEventArgs e)
        {
            // Any routed event other than MouseEnter, such as MouseLeave, closes the key hint
            // popup.
            if (e.RoutedEvent == Mouse.MouseEnterEvent)
                KeyPopup.IsOpen = true;
            else
                KeyPopup.IsOpen = false;
        }
    }
}
