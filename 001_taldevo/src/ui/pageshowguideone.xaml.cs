/*
 * First guide step: its buttons either cancel the guide, which raises location-cancel and closes
 * the host window, or advance the guide to step two.
 */
using System.Windows;
using System.Windows.Controls;

namespace taldevo.ui
{
    /// <summary>
    /// PageShowGuideOne.xaml 的交互逻辑
    /// </summary>
    public partial class PageShowGuideOne : Page
    {
        private GuideWindow father;
        public PageShowGuideOne(GuideWindow father)
        {
            this.father = father;
            InitializeComponent();
        }

        private void Submit(object sender, RoutedEventArgs e)
        {
            // Dispatches on the clicked button's Name; other names do nothing, and the sender must
            // be a Button.
            switch (((Button)sender).Name)
            {
                case "guidecancel":
                    App.radioEvent(Event.LOCATION_CANCEL);
                    father.UIHide();
                    break;
                case "guidenext":
                    father.SwitchPage("two");
                    break;
            }
        }
    }
}
