/*
 * Hosts one of three pages (check, warning, upgrade) in a frame and switches between them. The
 * constructor picks the first page from the event code and the config. SwitchPage and UIHide run
 * their work through the window's dispatcher, so callers on other threads can use them. While the
 * upgrade page is shown, isUpgrade makes the Closing handler cancel any close. Only UIHide clears
 * that flag before closing, and it also restores the tray icon.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace taldevo.ui
{
    /// <summary>
    /// PromptUpgradeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PromptUpgradeWindow : Window
    {
        private PageCheck check;
        private PageUpgrade upgrade;
        private PageWarning warn;
        public ConfManager CFM;
        public DeviceManager DM;
        PageAboutOption About;
        public VersionInfo versionInfo;
        
        public string page;
        public bool isShow = false;
        //如果是升级状态，那么就不允许退出
        bool isUpgrade = false;
        public string otaType;

        //窗口初始化函数
        public PromptUpgradeWindow(PageAboutOption About,int evt, object obj , ConfManager CFM)
        {
            this.About = About;
            this.CFM = CFM;
            DM = DeviceManager.Entity(); //函数只做一次实例化，剩下的都是操作实例
            versionInfo = AppState.Entity().versionInfo;
            // When given, obj carries the OTA type as a string; a null obj leaves otaType null.
            if (obj != null) { otaType = (string)obj; } 
            InitializeComponent();
            // Any event other than the upgrade-state check opens the check page.
            if (evt == (int)TaldevoEvt.EvtCheckUpgdstate)
            {
                //这个地方启动时有两种情况1.检测到版本不一致的情况,提示显示warning  2.静默升级，根据配置项，直接走升级流程
                if (CFM.conf.isUpgradeHint && (versionInfo.mouseTo!=null || versionInfo.dongleTo != null)){
                    SwitchPage("warn");
                }
                else
                {
                    // Reached when hints are off, or when both mouseTo and dongleTo are null, so
                    // the upgrade starts without a prompt.
                    SwitchPage("upgrade");
                }
            }
            else
            {
                SwitchPage("check");
            }
            isShow = true;
            Closing+=new System.ComponentModel.CancelEventHandler(Window_Closing);
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (isUpgrade)
            {
                e.Cancel = true; //不关闭
            }else
            {
                e.Cancel = false;//关闭
            }
            isShow = false;
        }
        public void UIHide()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(
                delegate ()
                {
                    MainWindow.main.menuIcon.Visible = true;
                    About.initTipIcon();//tips
                    isShow = false;
                    // Cleared before Close so that Window_Closing does not cancel this close.
                    isUpgrade = false;
                    this.Close();
                }
            ));
        }
        private void BtnClick(object sender, RoutedEventArgs e)
        {
            if (page == "upgrade") //当前处于升级状态则退出
            {
                // During an upgrade the button hands shutdown to the upgrade page instead of
                // closing the window.
                upgrade.runClose();
            }else//否则直接关闭UI
            {
                UIHide();
            }
        }

        public void OnTop()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(
                delegate ()
                {
                    this.Activate();
                }
            ));
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        //页面切换
        public void SwitchPage(string page)
        {
            // Set on the calling thread before dispatch, so BtnClick sees the new page at once; an
            // unknown name still updates this field but navigates nowhere.
            this.page = page;
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(
               delegate ()
               {
                   switch (page)
                   {
                       case "check":
                           check = new PageCheck(this);
                           mainFrame.Navigate(check);
                           break;
                       case "upgrade":
                           upgrade = new PageUpgrade(this);
                           mainFrame.Navigate(upgrade);
                           // The main window and tray icon stay hidden until UIHide makes the icon
                           // visible again.
                           MainWindow.main.Hide();
                           MainWindow.main.menuIcon.Visible = false; //设置图标 

                           isUpgrade = true;//页面改成升级状态并禁止退出
                           App.radioEvent((int)TaldevoEvt.EvtUpgradeInit, null);//通知其他窗口初始化
                           break;
                       case "warn":
                           warn = new PageWarning(this);
                           mainFrame.Navigate(warn);
                           break;
                   }
                }
            ));
        }
    }
}
