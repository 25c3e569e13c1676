/*
 * Shows PagePromptUpgrade at start-up and ends the process when the close button is clicked.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Uninstall.ui;

namespace Uninstall
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            main_frame.Navigate(new PagePromptUpgrade(this));
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void win_close_Click(object sender, RoutedEventArgs e)
        {
            // Kill ends the process at once, so Application exit handlers do not run.
            Process.GetCurrentProcess().Kill();
        }
    }
}
