/*
 * Shows one of three bundled HTML documents, chosen by type 2, 3 or 4, in a Gecko browser hosted
 * in the window. GenerateFile writes the resource text to an HTML file under the application data
 * folder, and initGeckoView navigates to it. For type 4 the page has an element with id "enable"
 * whose class mirrors the stored UserPlan setting: DocumentCompleted sets the class from config,
 * and a click that would open a new window writes it back. Other new-window requests open in the
 * external browser, and UIHide deletes the generated file before closing.
 */
using taldevo.Properties;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Newtonsoft.Json;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Web;
using System.Windows.Resources;
using Gecko;
using Gecko.Events;
using Control = System.Windows.Controls.Control;

namespace taldevo.ui
{
    public partial class ProtocolPrivacy : Window
    {
        public bool isShow;// 是否展示中
        private string filePath="";
        private GeckoWebBrowser MyBrowser;
        /// <summary>
        /// type picks both the file and the title. Any other value leaves the title unchanged and
        /// filePath empty.
        /// </summary>
        public ProtocolPrivacy(int type)
        {
            InitializeComponent();
            initGeckoView(type);
            switch (type)
            {
                case 2:
                    WinTitle.Content = "用户协议";
                    break;
                case 3:
                    WinTitle.Content = "隐私策略";
                    break;
                case 4:
                    WinTitle.Content = "用户体验改善计划";
                    break;
            }
            Closing += Window_Closing;
            isShow = true;
        }

        //初始化控件
        public void initGeckoView(int type)
        {
            // Handlers are attached before Navigate so the first DocumentCompleted event is
            // caught.
            MyBrowser = new GeckoWebBrowser() { Dock = DockStyle.Fill };
            MyForm.Child = MyBrowser;
            MyBrowser.DocumentCompleted += MyBrowser_DocumentCompleted;
            MyBrowser.NavigationError += MyBrowser_NavigationError;
            MyBrowser.CreateWindow += MyBrowser_CreateWindow;

            string dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + $"{Path.DirectorySeparatorChar}RalteVia";
            GenerateFile(type,dir);

            MyBrowser.Navigate(filePath);
        }

        /// <summary>
        /// Every new-window request is cancelled. The target comes from the browser's StatusText
        /// rather than from the event arguments.
        /// </summary>
        private void MyBrowser_CreateWindow(object sender, GeckoCreateWindowEventArgs e)
        {
            try
            {
                //获取要打开的窗口地址
                App.Debug("[ABOUT BROSWER CREATE] [" + this.MyBrowser.StatusText + "]");
                string addressLink = this.MyBrowser.StatusText;
                e.Cancel = true;
                if (addressLink != null && ""!= addressLink)
                {
                    // The title text set in the constructor is what identifies the type 4 page, so
                    // changing that literal means changing it here and in DocumentCompleted too.
                    if (WinTitle.Content == "用户体验改善计划" && addressLink == "javascript:void(0);")
                    {
                        // A class of "select" stores "true" and anything else stores "false". The
                        // config file is written right away.
                        string tagStr = this.MyBrowser.DomDocument.GetElementById("enable").GetAttribute("class") == "select" ? "true" : "false";
                        ConfManager.Entity().conf.xiaoAiInfo.UserPlan = tagStr;
                        ConfManager.Entity().WriteConf();
                    }
                    else
                    {
                        //浏览器打开该窗口地址
                        Utils.OpenWebStart(addressLink);
                    }
                }
            }catch (Exception ex)
            {
                App.Debug("[ABOUT BROSWER CREATE EXCEPTION] [" + ex.Message + "]");
            }

        }

        private void MyBrowser_DocumentCompleted(object sender, GeckoDocumentCompletedEventArgs e)
        {
            try
            {
                App.Debug("[STATIC WEB COMPLETED] ["+e.Uri?.ToString()+"]");
                if(WinTitle.Content == "用户体验改善计划")
                {
                    GeckoElement element = this.MyBrowser.DomDocument.GetElementById("enable");
                    if (ConfManager.Entity().conf.xiaoAiInfo.UserPlan == null)
                    {
                        // An unset UserPlan is defaulted once from Utils.IsUserPlan() returning 1
                        // and is saved before the page is updated.
                        ConfManager.Entity().conf.xiaoAiInfo.UserPlan = Utils.IsUserPlan() ==1 ?"true":"false";
                        ConfManager.Entity().WriteConf();
                    }
                    string classTag = ConfManager.Entity().conf.xiaoAiInfo.UserPlan == "true" ? "select" : "unselect" ;
                    // A page without the "enable" element makes element null, and the exception is
                    // only logged by the catch below.
                    element.SetAttribute("class", classTag);
                }
             }
            catch (Exception ex)
            {
                App.Debug("[STATIC WEB COMPLETED EX] ["+ex.Message+"]");
            }
        }

        private void MyBrowser_NavigationError(object sender, GeckoNavigationErrorEventArgs e)
        {
            try
            {
                App.Debug("[STATIC WEB NAVIGATION ERROR] ["+e.Uri+"]");
            }
            catch (Exception ex)
            {
                App.Debug("[STATIC WEB NAVIGATION ERROR EX] ["+ex.Message+"]");
            }
        }


        /// <summary>
        /// 窗口关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = false;
            this.isShow = false;
        }

        //收起窗口
        public void UIHide()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    // The file is deleted only when GenerateFile succeeded, because a failed write
                    // leaves filePath empty.
                    if ("" != this.filePath && File.Exists(this.filePath))
                    {
                        File.Delete(this.filePath);
                    }
                }
                catch (Exception ex)
                {
                    App.Debug("[STATIC WEB DELETE] ["+this.filePath+"]");
                }
                this.Close();
            }));
        }

        #region 窗口事件

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        private void BtnClick_Win(object sender, RoutedEventArgs e)
        {
            string Tag = ((System.Windows.Controls.Button)sender).Tag as string;
            if (Tag == "10")
            {
                UIHide();
            }
        }
        #endregion

        public void OnTop()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                this.Activate();
            }));
        }

        private void BtnClick(object sender, RoutedEventArgs e)
        {
            string Tag = ((System.Windows.Controls.Button)sender).Tag as string;
            if (Tag == "10")
            {
                UIHide();
            }
        }

        /// <summary>
        /// 写入本地绝对地址文件
        /// </summary>
        /// <param name="type"></param>
        public void GenerateFile(int type, string dir)
        {
            filePath = "";
            string txt = "";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            switch (type)
            {
                case 2:
                    filePath = dir+ "\\UserAgreement.html";
                    txt = taldevo.Properties.Resources.UserAgreement;
                    break;
                case 3:
                    filePath = dir + "\\PrivacyPolicy.html";
                    txt = taldevo.Properties.Resources.PrivacyPolicy;
                    break;
                case 4:
                    filePath = dir + "\\UserPlan.html";
                    txt = taldevo.Properties.Resources.UserPlan;
                    break;
            }
            try
            {
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(txt);
                // FileMode.Create overwrites any file left from an earlier opening.
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                {
                    fileStream.Write(buffer, 0, buffer.Length);
                }
            }
            catch (Exception ex)
            {
                App.Debug("[STATIC GENERATE EX] [" + ex.Message + "]");
                // Clearing filePath on failure means Navigate receives an empty string and UIHide
                // skips the delete.
                filePath = "";
            }

        }
    }
}
