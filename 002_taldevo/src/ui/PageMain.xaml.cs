/*
 * The installer's first page fills in the install folder and copies the experience-plan choice to
 * MainWindow.isUserPlan. It also opens the agreement pages, and on install it hands the trimmed
 * folder to PageInstalling.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace taldevo.ui
{
    /// <summary>
    /// 首页：安装目录、用户体验改善计划、协议链接、立即安装
    /// </summary>
    public partial class PageMain : Page
    {
        private MainWindow father;

        public PageMain(MainWindow father)
        {
            this.father = father;
            InitializeComponent();
            // A previous install folder is reused only while it still exists. An empty beforPath
            // fails Directory.Exists and falls back to LocalAppData\Programs\Mi Smart Mouse.
            InstallPath.Text = Directory.Exists(App.beforPath) ? App.beforPath
                : Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Programs\Mi Smart Mouse";
        }

        private void UserPlanClick(object sender, RoutedEventArgs e)
        {
            father.isUserPlan = UserPlan.IsChecked == true;
        }

        private void LinkClick(object sender, RoutedEventArgs e)
        {
            // 浏览器加载失败时，PageWebView 已用默认浏览器打开并切回首页
            PageWebView page = new PageWebView(father, (string)((Hyperlink)sender).Tag);
            if (page.isSwitch)
            {
                father.main_frame.Navigate(page);
            }
        }

        private void InstallClick(object sender, RoutedEventArgs e)
        {
            // Blank or whitespace-only input is ignored; otherwise the surrounding spaces are
            // removed before installing.
            if (InstallPath.Text.Trim() != "")
            {
                father.main_frame.Navigate(new PageInstalling(father, InstallPath.Text.Trim()));
            }
        }
    }
}
