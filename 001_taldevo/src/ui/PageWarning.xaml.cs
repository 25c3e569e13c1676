/*
 * Warning page shown before an upgrade. One button hides the owning window. The other broadcasts
 * event 1037, turns on OTA mode and switches the owning window to the upgrade page. A checkbox
 * stores whether the upgrade hint should appear again.
 */
using System;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;
using System.Windows;

namespace taldevo.ui
{
    /// <summary>
    /// PageWarning.xaml 的交互逻辑
    /// </summary>
    public partial class PageWarning : Page
    {
        private PromptUpgradeWindow father;

        private ConfManager CFM;

        public PageWarning(PromptUpgradeWindow father)
        {
            this.father = father;
            this.CFM = father.CFM;
            InitializeComponent();
        }

        private void BtnClick(object sender, RoutedEventArgs e)
        {
            // Buttons here are told apart by Name, whereas the upgrade page uses Tag.
            switch((sender as Button).Name)
            {
                case "QuBtn":
                    father.UIHide();
                    break;
                case "JuBtn":
                    App.radioEvent(1037, null);
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        DeviceManager.Entity().setOta(true, 0);
                        father.SwitchPage("upgrade");
                    })); 
                    break;
            }
        }

        private void OnCheckBoxClick(Object sender, RoutedEventArgs e)
        {
            CheckBox c = (CheckBox)sender;
            // A checked box turns isUpgradeHint off, and the config is written to storage at once.
            CFM.conf.isUpgradeHint = !((bool)c.IsChecked);
            CFM.WriteConf();
        }
    }
}
