/*
 * A popup page that offers an upgrade and sends the choice back to its owning window. Closing it
 * hides the popup, marks the upgrade prompt as reviewed and saves the configuration. The upgrade
 * button and the radio button tagged "10" also hide the popup, then raise events 4014 and 4018.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace taldevo {
  public partial class ToastViewUpgradePage : Page {
    #region  变量
    ConfManager CFM;
    private ToastViewMainWindow father;
    public bool isShow;
    #endregion
    public ToastViewUpgradePage(ToastViewMainWindow father, Popup popup) {
      this.CFM = father.CFM;
      this.father = father;
      InitializeComponent();
      this.MainView.Visibility = Visibility.Visible;
      this.PromtView.Visibility = Visibility.Collapsed;

    }
  
    /// <summary>
    /// The flag is cleared first, so the page already reads as hidden when the owner closes the
    /// "upgrade" popup.
    /// </summary>
    public void HideMain() {
      this.isShow = false;
      father.HidePopup("upgrade", null);
    }

    private void BtnClick_Upgrade(object sender, RoutedEventArgs e) {
      Button button = (Button)sender;
      String name = ((Control)sender).Name;

      switch (name) {
        case "winClose":
          HideMain();
          // The flag is set before WriteConf, so the saved configuration includes it.
          AppState.Entity().versionInfo.isUpgreadReview = true;
          CFM.WriteConf();
          break;
        case "btn_Upgrade":
          HideMain();
          // PageAboutOption handles 4014 and 4018; it is built here when the About page was never opened.
          ui.PageAboutOption.Entity();
        App.radioEvent(4014, null);
          break;
        default:
          break;
      }
    }

    private void RtbClick_Upgrade(object sender, RoutedEventArgs e) {
      // A Tag that is not a string gives null here and falls to the default case.
      String tagName = ((RadioButton)sender).Tag as String;
      switch (tagName) {
        case "10":
          HideMain();
          ui.PageAboutOption.Entity();
          App.radioEvent(4018, null);
          break;
        default:
          break;
      }
    }
 
  }
}
