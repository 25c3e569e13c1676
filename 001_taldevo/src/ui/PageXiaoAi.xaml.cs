/*
 * Settings page that shows the values stored in the shared configuration and writes every change
 * back through the config manager. The constructor copies config values into the controls. It then
 * subscribes OnEvent to the application broadcast, so other components can refold the page, switch
 * the voice, refresh the screenshot key or scroll it. Twenty-four child frames each host a
 * LoadXiaoAi page; the first four grid rows stay visible, and the More and Retract handlers show
 * or collapse the remaining rows four at a time. Load and unload handlers reset the folding, the
 * hint and the row state each time the page appears or leaves.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace taldevo.ui
{
    /// <summary>
    /// PageXiaoAi.xaml 的交互逻辑
    /// </summary>
    public partial class PageXiaoAi : Page
    {
        ConfManager CFM;
        LoadXiaoAi page;
        XiaoAiConf conf;
        CustomKey customKey;
        static PageXiaoAi self;
        /// <summary>
        /// Grid rows below this index are collapsed. It starts at 4 because rows 0 to 3 are never
        /// collapsed, and it grows or shrinks in steps of four.
        /// </summary>
        int index = 4;
        private ImageSource M1_Source = UIHelper.initImgSource("/res/image/use_M1_icon.png");
        private ImageSource MM34_Source = UIHelper.initImgSource("/res/image/use_xiaoai_icon.png");
        public PageXiaoAi()
        {
            CFM = ConfManager.Entity();
            conf = CFM.conf.xiaoAiInfo;

            // The config is read before InitializeComponent, but the controls can only be filled
            // after it has created them.
            InitializeComponent();
            InitPage();

            //combo box
            DefaultSearch.ItemsSource = SET.searchEngine;
            // The initial selection is set before SelectionChanged is attached, so loading the
            // page does not run OnComboBoxClick or rewrite the config.
            DefaultSearch.SelectedIndex = SET.GetIndex(SET.searchEngine, conf.SearchEngine);
            DefaultSearch.SelectionChanged += OnComboBoxClick;
            //check box
            PlayTTS.IsChecked = conf.IsPlayTTS;
            SelectVoice(conf.VoiceSelection);
            if (conf.IsPlayTTS)
            {
                PlayPanel.Visibility = Visibility.Visible;
            }
            else
            {
                PlayPanel.Visibility = Visibility.Hidden;
            }

            Sphere.IsChecked = conf.IsSphere;
            LongLeftKeys.IsChecked = conf.IsLongRightKeys;
            LongCenterKeys.IsChecked = conf.IsLongCenterKeys;
            CircleKeys.IsChecked = conf.IsCircleKeys;
            RightMoveKeys.IsChecked = conf.IsRightMoveKeys;
            //label
            PrtscrKey.Content = conf.PrtscrKey;
            // After this subscription OnEvent can be called from other threads, which is why most
            // of its branches marshal through the Dispatcher. CloseMain removes the subscription.
            App.onRadioBroadcast += OnEvent;
            ImageChange(CFM.conf.pid_vid);
        }
        /// <summary>
        /// Creates the page on the first call and returns that same instance on every later call,
        /// so its controls and subscription are reused.
        /// </summary>
        public static PageXiaoAi Entity()
        {
            if (self == null)
            {
                self = new PageXiaoAi();
            }
            return self;
        }
        /// <summary>
        /// Accepts either a vendor/product id pair or a model name. Any other value leaves the
        /// current image unchanged.
        /// </summary>
        public void ImageChange(string pid_vid)
        {
            switch (pid_vid)
            {
                case "b014_10d6":
                case "M1":
                    
                    MouseImage.Source = M1_Source;

                    break;
                case "501d_2717":
                case "MM34":

                    MouseImage.Source = MM34_Source;

                    break;
                default:

                    break;
            }
        }
        /// <summary>
        /// Dispatches broadcast events by code, and obj is cast to whatever type each code expects.
        /// For example, SET_PAGE_PRINTKEY needs a bool and PAGE_SCROLLVIEW_OFFSET needs an int, so
        /// a mismatched payload throws InvalidCastException.
        /// </summary>
        public void OnEvent(int evt, object obj)
        {
            switch (evt)
            {
                case Param.OPNE_PAGE:
                    ShowHint(false);
                    break;
                case Param.SPHERE_UPDATE:
                    if ((string)obj == "close")
                    {
                        // InitInfo returns immediately on an explicit false.
                        InitInfo(false);
                    }
                    break;
                case Param.PAGE_XIAOAI_INIT:
                    InitInfo(obj);
                    break;
                case Param.XIAOAI_TTS_SELECT:
                    SelectVoice((string)obj);
                    break;
                case Param.SPACE_ADD:
                case Param.SPACE_DEL:
                    this.Dispatcher.Invoke(() =>
                    {
                        ImageChange(DeviceManager.Entity().Mouse.product);
                    });
                    break;
                case Param.SET_PAGE_PRINTKEY:
                    this.Dispatcher.Invoke(() =>
                    {
                       // Rereads the key from conf, so whoever stored the new key must update the
                       // config before sending this event. A true payload hides the hint and false
                       // shows it.
                       PrtscrKey.Content=conf.PrtscrKey;
                       if ((bool)obj)
                       {
                           PrtscrHint.Visibility = Visibility.Hidden;
                       }
                       else
                       {
                           PrtscrHint.Visibility = Visibility.Visible;
                       }
                    });
                    break;
                case Param.PAGE_SCROLLVIEW_OFFSET:
                    this.Dispatcher.Invoke(() =>
                    {
                        // Scrolls to the top first, then applies the absolute offset from the
                        // payload.
                        XiaoAiScroll.ScrollToTop();
                        XiaoAiScroll.ScrollToVerticalOffset((int)obj);
                    });
                    break;
                case Param.PAGE_DESCRIPT_CLOSE:
                    CloseMain();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Unsubscribes from the broadcast and closes an open key dialog, on the UI thread because
        /// the event may arrive from elsewhere.
        /// </summary>
        void CloseMain()
        {
            this.Dispatcher.Invoke(() =>
            {
                App.onRadioBroadcast -= OnEvent;
                if (customKey!=null)
                {
                    customKey.Close();
                }
            });
        }
        /// <summary>
        /// A null obj runs the full reset like true does, and only an explicit false skips it. The
        /// order is to fold the child pages, refresh the hint and broadcast SPHERE_NOTICE, then
        /// collapse the extra rows.
        /// </summary>
        void InitInfo(object obj)
        {
            if (obj!=null&&(bool)obj==false)
            {
                return;
            }
            FoldLoadXiaoAi();//折叠子页面
            ShowHint(true);
            InitMore();//收起按钮
        }
        void InitPage()
        {
            // Every frame Page_N gets a LoadXiaoAi built with N. The field page ends up holding
            // only the last one (23), so reach the children through each frame's Content.
            this.Dispatcher.Invoke(() =>
            {
                page = new LoadXiaoAi(0);
                Page_0.Navigate(page);
                page = new LoadXiaoAi(1);
                Page_1.Navigate(page);
                page = new LoadXiaoAi(2);
                Page_2.Navigate(page);
                page = new LoadXiaoAi(3);
                Page_3.Navigate(page);
                page = new LoadXiaoAi(4);
                Page_4.Navigate(page);
                page = new LoadXiaoAi(5);
                Page_5.Navigate(page);
                page = new LoadXiaoAi(6);
                Page_6.Navigate(page);
                page = new LoadXiaoAi(7);
                Page_7.Navigate(page);
                page = new LoadXiaoAi(8);
                Page_8.Navigate(page);
                page = new LoadXiaoAi(9);
                Page_9.Navigate(page);
                page = new LoadXiaoAi(10);
                Page_10.Navigate(page);
                page = new LoadXiaoAi(11);
                Page_11.Navigate(page);
                page = new LoadXiaoAi(12);
                Page_12.Navigate(page);
                page = new LoadXiaoAi(13);
                Page_13.Navigate(page);
                page = new LoadXiaoAi(14);
                Page_14.Navigate(page);
                page = new LoadXiaoAi(15);
                Page_15.Navigate(page);
                page = new LoadXiaoAi(16);
                Page_16.Navigate(page);
                page = new LoadXiaoAi(17);
                Page_17.Navigate(page);
                page = new LoadXiaoAi(18);
                Page_18.Navigate(page);
                page = new LoadXiaoAi(19);
                Page_19.Navigate(page);
                page = new LoadXiaoAi(20);
                Page_20.Navigate(page);
                page = new LoadXiaoAi(21);
                Page_21.Navigate(page);
                page = new LoadXiaoAi(22);
                Page_22.Navigate(page);
                page = new LoadXiaoAi(23);
                Page_23.Navigate(page);
            });
        }
        /// <summary>
        /// The inner catch handles errors in the row reset itself. The outer catch handles
        /// exceptions raised by Dispatcher.Invoke.
        /// </summary>
        public void InitMore()
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // Collapses every row from index 4 up, matching the initial value of
                        // index, and re-enables More.
                        for (int i = 4; i < PageGrid.RowDefinitions.Count; i++)
                        {
                            PageGrid.RowDefinitions[i].Height = new GridLength(0);
                        }
                        index = 4;
                        Retract.Visibility = Visibility.Hidden;
                        More.IsEnabled = true;
                    }
                    catch (Exception e)
                    {
                        App.Debug("[PAGE XIAO AI INIT] [" + e.Message + "]");
                    }
                });
            }
            catch (Exception e)
            {
                App.Debug("[PAGE XIAO AI INVOKE] [" + e.Message + "]");
            }
        }
        /// <summary>
        /// The hint shows only when the sphere option is on and the record manager reports no mic.
        /// With isSend true, SPHERE_NOTICE is broadcast after the hint is updated.
        /// </summary>
        void ShowHint(bool isSend)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (RecordManager.Entity().isMic==false && CFM.conf.xiaoAiInfo.IsSphere)
                {
                    SphereHint.Visibility = Visibility.Visible;
                }
                else
                {
                    SphereHint.Visibility = Visibility.Hidden;
                }
            });
            if (isSend)
            {
                App.radioEvent(Param.SPHERE_NOTICE, null);
            }
        }
        /// <summary>
        /// Each frame's Content is cast to LoadXiaoAi, so this depends on InitPage having navigated
        /// every frame. Other content throws InvalidCastException, and null content throws
        /// NullReferenceException on fold.
        /// </summary>
        void FoldLoadXiaoAi()
        {
            this.Dispatcher.Invoke(() =>
            {
                ((LoadXiaoAi)(Page_0.Content)).fold();
                ((LoadXiaoAi)(Page_1.Content)).fold();
                ((LoadXiaoAi)(Page_2.Content)).fold();
                ((LoadXiaoAi)(Page_3.Content)).fold();
                ((LoadXiaoAi)(Page_4.Content)).fold();
                ((LoadXiaoAi)(Page_5.Content)).fold();
                ((LoadXiaoAi)(Page_6.Content)).fold();
                ((LoadXiaoAi)(Page_7.Content)).fold();
                ((LoadXiaoAi)(Page_8.Content)).fold();
                ((LoadXiaoAi)(Page_9.Content)).fold();
                ((LoadXiaoAi)(Page_10.Content)).fold();
                ((LoadXiaoAi)(Page_11.Content)).fold();
                ((LoadXiaoAi)(Page_12.Content)).fold();
                ((LoadXiaoAi)(Page_13.Content)).fold();
                ((LoadXiaoAi)(Page_14.Content)).fold();
                ((LoadXiaoAi)(Page_15.Content)).fold();
                ((LoadXiaoAi)(Page_16.Content)).fold();
                ((LoadXiaoAi)(Page_17.Content)).fold();
                ((LoadXiaoAi)(Page_18.Content)).fold();
                ((LoadXiaoAi)(Page_19.Content)).fold();
                ((LoadXiaoAi)(Page_20.Content)).fold();
                ((LoadXiaoAi)(Page_21.Content)).fold();
                ((LoadXiaoAi)(Page_22.Content)).fold();
                ((LoadXiaoAi)(Page_23.Content)).fold();
            });
        }
        /// <summary>
        /// Reveals the next four rows, clamped to the row count. With 10 rows, index goes 4→8 and
        /// rows 4–7 become Auto; the next click clamps 12 to 10, shows rows 4–9 and disables More.
        /// </summary>
        private void MoreClick(object sender, RoutedEventArgs e)
        {
            index = index + 4 > PageGrid.RowDefinitions.Count ? PageGrid.RowDefinitions.Count : index + 4;
            Retract.Visibility = Visibility.Visible;
            for (var j = 4; j < index; j++)
            {
                PageGrid.RowDefinitions[j].Height = GridLength.Auto;
            }
            if (index == PageGrid.RowDefinitions.Count)
            {
                More.IsEnabled = false;
            }
        }
        /// <summary>
        /// Undoes MoreClick. When every row is shown, all rows from 4 up collapse at once, which
        /// also covers a last block of fewer than four. For example, with 10 rows and index 10,
        /// rows 4–9 collapse and index becomes 4. Otherwise only the last four revealed rows
        /// collapse, so index 8 hides rows 4–7 and returns to 4, and Retract is hidden again.
        /// </summary>
        private void RetractClick(object sender, MouseButtonEventArgs e)
        {
            if (index <= 4)
            {
                return;
            }
            More.IsEnabled = true;
            if (index == PageGrid.RowDefinitions.Count)
            {
                for (var j = 4; j < PageGrid.RowDefinitions.Count; j++)
                {
                    PageGrid.RowDefinitions[j].Height = new GridLength(0);
                }
                index = 4;
            }
            else
            {
                for (var j = index - 4; j < index; j++)
                {
                    PageGrid.RowDefinitions[j].Height = new GridLength(0);
                }
                index = index - 4 < 0 ? 0 : index - 4;
            }
            if (index <= 4)
            {
                Retract.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// The control's Tag selects which setting changes, and only "search" is handled. The
        /// config is written for any tag.
        /// </summary>
        private void OnComboBoxClick(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            string tag = comboBox.Tag as string;
            switch (tag)
            {
                case "search":
                    conf.SearchEngine = SET.searchEngine[comboBox.SelectedIndex];
                    break;
            }
            CFM.WriteConf();
        }
        private void OnCheckClick(object sender, RoutedEventArgs e)
        {
            // Switches on the control's Name, so renaming a checkbox in XAML silently stops its
            // setting from being saved. The cast of the nullable IsChecked to bool throws for a
            // three-state box left indeterminate.
            CheckBox checkBox = (CheckBox)sender;
            switch (checkBox.Name)
            {
                case "Sphere":
                    conf.IsSphere = (bool)checkBox.IsChecked;
                    // Same visibility rule as ShowHint, applied to the new checkbox value before
                    // conf is reread.
                    if ((bool)checkBox.IsChecked&&RecordManager.Entity().isMic==false)
                    {
                        SphereHint.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        SphereHint.Visibility = Visibility.Hidden;
                    }
                    // Both broadcasts carry the new state so listeners need not reread the config.
                    App.radioEvent(Param.SET_XIAOAI_CHANGE, (bool)checkBox.IsChecked);
                    App.radioEvent(Param.SET_CONTROL_SPHERE, (bool)checkBox.IsChecked);
                    break;
                case "PlayTTS":
                    conf.IsPlayTTS = (bool)checkBox.IsChecked;
                    if ((bool)checkBox.IsChecked)
                    {
                        PlayPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        PlayPanel.Visibility = Visibility.Hidden;
                    }
                    App.radioEvent(Param.XIAOAI_TTS_CHANGED, null);
                    break;
                case "LongLeftKeys":
                    conf.IsLongRightKeys = (bool)checkBox.IsChecked;
                    break;
                case "LongCenterKeys":
                    conf.IsLongCenterKeys = (bool)checkBox.IsChecked;
                    break;
                case "RightMoveKeys":
                    conf.IsRightMoveKeys = (bool)checkBox.IsChecked;
                    break;
                case "CircleKeys":
                    conf.IsCircleKeys = (bool)checkBox.IsChecked;
                    break;
                default:
                    break;
            }
            // Saved after every click, including names that match no case.
            CFM.WriteConf();
        }
        /// <summary>
        /// Maps a stored voice id to its radio button. This is the inverse of OnRadioButtonClick,
        /// except that "None" is shown by checking Candy. Null or unknown ids leave the radio
        /// buttons unchanged.
        /// </summary>
        public void SelectVoice(string type)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (type!=null)
                {
                    switch (type)
                    {
                        case "AiNiRobot":
                        case "None":
                            Candy.IsChecked = true;
                            break;
                        case "BrateLix":
                            Jasmine.IsChecked = true;
                            break;
                        case "BrateLix_M88":
                            Verdant.IsChecked = true;
                            break;
                        case "BrateLix_xinran":
                            Puff.IsChecked = true;
                            break;
                        default:
                            break;
                    }
                }
            });
        }
        /// <summary>
        /// Stores the voice id for the clicked radio button, matched by control Name. An unknown
        /// name keeps the old id but still writes the config.
        /// </summary>
        private void OnRadioButtonClick(object sender, RoutedEventArgs e)
        {
            string type = ((RadioButton)sender).Name;
            switch (type)
            {
                case "Candy":
                    conf.VoiceSelection = "AiNiRobot";
                    break;
                case "Jasmine":
                    conf.VoiceSelection = "BrateLix";
                    break;
                case "Verdant":
                    conf.VoiceSelection = "BrateLix_M88";
                    break;
                case "Puff":
                    conf.VoiceSelection = "BrateLix_xinran";
                    break;
                case "None":
                    conf.VoiceSelection = "None";
                    break;
            }
            CFM.WriteConf();
        }
        /// <summary>
        /// Marking the preview wheel event handled stops it from reaching inner elements, so they
        /// do not scroll by wheel.
        /// </summary>
        private void Main_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// When the sphere option is on, the PAGE_XIAOAI_INIT broadcast with true is left to run
        /// the reset through OnEvent. When it is off, only the hint is refreshed, without a
        /// SPHERE_NOTICE broadcast.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            FoldLoadXiaoAi();//折叠子页面
            if (conf.IsSphere)
            {
                App.radioEvent(Param.PAGE_XIAOAI_INIT,true);
            }
            else
            {
                ShowHint(false);
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Mirrors Page_Loaded but sends false, which InitInfo ignores. The extra rows are
                // then collapsed here, so the page reopens showing only four rows.
                if (conf.IsSphere)
                {
                    App.radioEvent(Param.PAGE_XIAOAI_INIT, false);
                }
                else
                {
                    ShowHint(false);
                }
                InitMore();//收起按钮
            }
            catch (Exception message)
            {
                App.Debug("PAGE XIAOAI UNLOADED：" + message.Message);
            }
        }

        /// <summary>
        /// Dispatches on the Grid's Name. The dialog is kept in customKey so that CloseMain can
        /// close it, and ShowDialog blocks this handler until the dialog is closed.
        /// </summary>
        private void KeyButtonEvent(object sender, MouseButtonEventArgs e)
        {
            switch (((Grid)(sender)).Name)
            {
                case "PrtscrKeyBtn":
                    customKey = new CustomKey(CFM, "截图", (string)PrtscrKey.Content);
                    customKey.Owner = MainWindow.main;
                    customKey.ShowDialog();
                    break;
            }
        }
    }
}
