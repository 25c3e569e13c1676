/*
 * Hosts the installer's pages in main_frame and gives worker threads a way to change page or show
 * a warning. Both calls are marshalled to the UI thread through Dispatcher.Invoke. The main page
 * is created once and reused, so returning to it keeps what was typed.
 */
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using taldevo.ui;

namespace taldevo
{
    public partial class MainWindow : Window
    {
        public bool isUserPlan;//是否加入用户体验改善计划
        private PageMain pageMain;

        public MainWindow()
        {
            InitializeComponent();
            SwitchPage("main");
        }

        /// <summary>
        /// 可在工作线程调用；"main" 页只创建一次，保留已填的安装目录
        /// </summary>
        public void SwitchPage(string page)
        {
            // Invoke blocks the calling thread until the delegate has run on the UI thread.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                // Any name other than "main" or "finish" does nothing.
                switch (page)
                {
                    case "main":
                        if (pageMain == null)
                        {
                            pageMain = new PageMain(this);
                        }
                        main_frame.Navigate(pageMain);
                        break;
                    case "finish":
                        // A fresh PageFinish is built on every switch.
                        main_frame.Navigate(new PageFinish(this));
                        break;
                }
            }));
        }

        /// <summary>
        /// 可在工作线程调用；恢复关闭按钮，让用户能退出
        /// </summary>
        public void ShowWarning(string title, string text)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                winClose.Visibility = Visibility.Visible;
                MessageBox.Show(this, text, title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }));
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is held, which is why it sits in the
            // button-down handler.
            DragMove();
        }

        private void BntClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
