/*
 * Shows a draggable help window whose frame switches between two lazily built pages: the
 * instruction page (index 5, built with the ConfManager) and the common-problems page (index 6).
 * The constructor hides the window and loads page 5, so callers must show it themselves. isShow
 * records whether the window is still open, and OnTop lets other threads bring it to the front.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;

namespace taldevo.ui
{
    /// <summary>
    /// AboutHelpWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AboutHelpWindow : Window
    {
        //关联页面
        private PageHelpInstruction helpInstruction;
        private PageComProblem comProblem;

        private ConfManager CFM;
        public Boolean isShow;

        /// <summary>
        /// isShow is set true at the end even though the window starts hidden; Window_Closing sets
        /// it false.
        /// </summary>
        public AboutHelpWindow(ConfManager CFM)
        {
            this.CFM = CFM;
            InitializeComponent();

            this.Hide();
            InitTools();

            Closing += Window_Closing;

            isShow = true;
        }

        /// <summary>
        /// This handler lets the close go through and clears isShow, so holders of this instance
        /// can tell it is gone.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = false ;
            isShow = false;
        }

        private void InitTools()
        {
            OnNavigationClick(5);
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        #region 窗口点击事件
        private void BtnClick_AboutHelp(object sender, RoutedEventArgs e)
        {
            string tag = (sender as Button).Tag as string;
            switch (tag)
            {
                case "10": this.Close(); break;
                default: break;
            }
        }

        public void OnTop()
        {
            // Invoke runs Activate on the window's own thread and waits for it to finish, so OnTop
            // can be called from any thread.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate {
                this.Activate();
            }));
        }
        #endregion

        #region 菜单栏点击
        /// <summary>
        /// The tags on the two radio buttons are rewritten after each click to change what the next
        /// click does. With rbt_help2 at "6", clicking it opens page 6 and sets the tags to 7 and
        /// 8. Clicking rbt_help1 (7) then resets them to 5 and 6 and opens page 5. Clicking
        /// rbt_help2 at 8 navigates nothing, so page 6 stays.
        /// </summary>
        private void AboutHpClick_Menu(object sender, RoutedEventArgs e)
        {
            int index = int.Parse((string)((ContentControl)sender).Tag);
            switch(index)
            {
                case 5: rbt_help2.Tag = "6"; break;
                case 6: rbt_help1.Tag = "7"; rbt_help2.Tag = "8"; break;
                case 7: rbt_help1.Tag = "5"; rbt_help2.Tag = "6"; index = 5;break;
                case 8: rbt_help1.Tag = "7"; break;
            }
            OnNavigationClick(index);
        }

        public void OnNavigationClick(int index)
        {
            switch (index)
            {
                case 5:
                    // Each page is kept after it is first created, so returning to it reuses the
                    // same instance and its state.
                    if (helpInstruction == null)
                    {
                        helpInstruction = new PageHelpInstruction(CFM);
                    }
                    this.main_frame.Navigate(helpInstruction);
                    break;
                case 6:
                    if (comProblem == null)
                    {
                        comProblem = new PageComProblem();
                    }
                    this.main_frame.Navigate(comProblem);
                    break;
            }
        }
        #endregion
    }
}
