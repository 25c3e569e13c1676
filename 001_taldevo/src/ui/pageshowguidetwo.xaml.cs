/*
 * Second guide step: its buttons either return to step one, or confirm, which raises
 * location-cancel and closes the host window.
 */
using System.Windows;
using System.Windows.Controls;

namespace taldevo.ui
{
    /// <summary>
    /// PageShowGuideTwo.xaml 的交互逻辑
    /// </summary>
    public partial class PageShowGuideTwo : Page
    {
        private GuideWindow father;
        public PageShowGuideTwo(GuideWindow father)
        {
            this.father = father;
            InitializeComponent();
        }

        private void Submit(object sender,RoutedEventArgs e)
        {
            // Same name-based dispatch as step one; confirming here raises the same event as
            // cancelling there.
            switch (((Button)sender).Name)
            {
                case "guidepre":
                    father.SwitchPage("one");
                    break;
                case "guidesure":
                    App.radioEvent(Event.LOCATION_CANCEL);
                    father.UIHide();
                    break;
            }
        }
    }
}
