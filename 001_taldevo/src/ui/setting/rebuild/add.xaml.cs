/*
 * Code-behind for a WPF page where a checkbox shows or hides a shortcut name text box. Every edit
 * to that box is checked against three rules, and the result is written to a warning text block
 * and to the box's Tag as "error" or "query". The clear button and the checkbox handlers reset the
 * Tag to "names". Hovering two icons opens their hint popups, and a selection change in a text box
 * is forwarded to App.radioEvent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace taldevo.ui.setting.rebuild
{
    /// <summary>
    /// add.xaml 的交互逻辑
    /// </summary>
    public partial class NewAddPage : Page 
    {
            public NewAddPage()
        {
            InitializeComponent();
            
        }

        private void Random_icon_MouseEnter(object sender, MouseEventArgs e)
        {
            Random_Hint_Hover_Popup.IsOpen = true;

        }
        private void Random_icon_MouseLeave(object sender, MouseEventArgs e)
        {

            Random_Hint_Hover_Popup.IsOpen = false;
        }
        //是否为虾传快传
        private void XAShortcut_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so a null (indeterminate) state falls to the else
            // branch like unchecked.
            if (IsXAShortcut.IsChecked == true)
            {
                ShortcutName_TextBox.Text = "";
                ShortcutName_TextBox.Visibility = Visibility.Visible;
                // If clearing a non-empty box raises TextChanged, that handler sets an
                // empty-content error; these following lines overwrite its warning and Tag, so a
                // fresh box shows no error.
                ShortcutWarning_Textblock.Text = "";
                ShortcutWarning_Textblock.Visibility = Visibility.Visible;
                ShortcutName_TextBox.Tag = "names";
            }
            else
            {
                ShortcutName_TextBox.Visibility = Visibility.Collapsed;
                ShortcutName_TextBox.Text = "";
                ShortcutWarning_Textblock.Visibility = Visibility.Collapsed;
                // The clear button is hidden along with the box so it doesn't float over a
                // collapsed field.
                Shortcut_DelBTN.Visibility = Visibility.Hidden;
            }
        }
        //清除文本
        private void Shortcut_DelBTN_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Same reset as checking the checkbox: the warning and Tag are set after the clear so
            // they override whatever TextChanged produced.
            Shortcut_DelBTN.Visibility = Visibility.Hidden;
            ShortcutName_TextBox.Text = "";
            ShortcutName_TextBox.Visibility = Visibility.Visible;
            ShortcutWarning_Textblock.Text = "";
            ShortcutWarning_Textblock.Visibility = Visibility.Visible;
            ShortcutName_TextBox.Tag = "names";

        }
        private void Add_XaShortcut_Hint_MouseEnter(object sender, MouseEventArgs e)
        {

            Hint_Hover_Popup.IsOpen = true;
        }

        private void Add_XaShortcut_Hint_MouseLeave(object sender, MouseEventArgs e)
        {

            Hint_Hover_Popup.IsOpen = false;
        }

        private void ShortcutName_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The clear button is shown only while there is text to delete.
            if (ShortcutName_TextBox.Text.Length > 0)
            {
                Shortcut_DelBTN.Visibility = Visibility.Visible;
            }
            else
            {
                Shortcut_DelBTN.Visibility = Visibility.Hidden;
            }

            // The checks run in order and the first failing one sets the message, so an empty box
            // never reaches the length or character checks.
            if (ShortcutName_TextBox.Text == "")
            {
                ShortcutWarning_Textblock.Text = "内容不能为空";
                ShortcutWarning_Textblock.Visibility = Visibility.Visible;
                ShortcutName_TextBox.Tag = "error";
            }
            else if (ShortcutName_TextBox.Text.Length >= 11)
            {
                ShortcutWarning_Textblock.Text = "最多输入10个字符";
                ShortcutWarning_Textblock.Visibility = Visibility.Visible;
                ShortcutName_TextBox.Tag = "error";
            }
            else if (!System.Text.RegularExpressions.Regex.IsMatch(ShortcutName_TextBox.Text, "^[a-zA-Z0-9一-龥]+$"))
            {
                ShortcutWarning_Textblock.Text = "内容包含特殊字符";
                ShortcutWarning_Textblock.Visibility = Visibility.Visible;
                ShortcutName_TextBox.Tag = "error";
            }
            else
            {
                ShortcutWarning_Textblock.Visibility = Visibility.Collapsed;
                // Tag "query" marks input that passed every check.
                ShortcutName_TextBox.Tag = "query";
            }
        }

        private void MainSelectionChanged(object sender, RoutedEventArgs e)
        {
            // The sender is cast to TextBox, so this handler must only be attached to TextBox
            // controls.
            App.radioEvent(1045, ((TextBox)sender).SelectedText);
        }
    }
}
