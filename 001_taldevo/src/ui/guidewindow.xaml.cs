/*
 * Hosts a two-step guide in a draggable window whose frame shows one of two pages; the pages call
 * back into SwitchPage to change step and into UIHide to close. Every close raises the
 * location-cancel event through Closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace taldevo.ui
{
    /// <summary>
    /// GuideWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GuideWindow : Window
    {
        public string page;
        /// <summary>
        /// Each page is created on its first visit and then reused, so revisiting a step keeps its
        /// state.
        /// </summary>
        private PageShowGuideOne ShowGuideOne;
        private PageShowGuideTwo ShowGuideTwo;

        public GuideWindow()
        {
            InitializeComponent();
            this.Show();
            SwitchPage("one");
            Closing += Window_Closing;
        }

        /// <summary>
        /// Never cancels, so the Close inside UIHide also raises this event.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = false;
            App.radioEvent(Event.LOCATION_CANCEL);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        public void UIHide()
        {
            // Runs synchronously on the UI thread, so other threads may call this; the hide event
            // is raised after Close returns.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
            {
                Close();
                App.radioEvent(Event.HOVER_WINDOW_HIDE);
            }));
        }
        public void SwitchPage(string page)
        {
            this.page = page;
            // Inside the delegate, page is the parameter; a value other than "one" or "two"
            // navigates nowhere but is still stored in the field.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
            {
                switch (page)
                {
                    case "one":
                        if (ShowGuideOne == null)
                        {
                            ShowGuideOne = new PageShowGuideOne(this);
                        }
                        main_frame.Navigate(ShowGuideOne);
                        break;
                    case "two":
                        if (ShowGuideTwo == null)
                        {
                            ShowGuideTwo = new PageShowGuideTwo(this);
                        }
                        main_frame.Navigate(ShowGuideTwo);
                        break;

                }
            }));
        }

        /// <summary>
        /// Closes through UIHide, so both the location-cancel and hide events are raised.
        /// </summary>
        private void BntClick(object sender, EventArgs e)
        {
            this.UIHide();
        }
    }
}
