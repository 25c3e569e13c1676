/*
 * A grid row that edits one execute entry: a combo box picks a type from
 * SET.TrainPlan_execute_type, and CustomInputBox holds the value. The IsFirstEdit flag makes the
 * preset type keep the text passed to the constructor, while later type changes reset the input to
 * empty.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace taldevo.ui.setting.rebuild
{
    /// <summary>
    /// execute.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class execute : Grid
    {
        bool IsFirstEdit;
        public execute(string Type, string text, int index)
        {
            InitializeComponent();
            // True only when initial text was supplied, so a new, empty entry has nothing to
            // protect.
            IsFirstEdit = !String.IsNullOrEmpty(text);
            CustomInputBox.SetIndex(index);
            TypeChose.ItemsSource = SET.TrainPlan_execute_type;
            if (SET.TrainPlan_execute_type.Contains(Type))
            {
                TypeChose.SelectedItem = Type;
            }
            else
            {
                // A type not in the list leaves the combo box with no selection.
                TypeChose.SelectedIndex = -1;
            }
            CustomInputBox.SetType(Type, text);
        }

        private void TypeChoce_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CustomInputBox.AppChose.IsDropDownOpen = false;
            if (TypeChose.SelectedIndex == -1)
            {
                // With no type selected there is nothing to enter, so input is disabled.
                CustomInputBox.InputTextBox.IsEnabled = false;
            }
            else
            {
                CustomInputBox.InputTextBox.IsEnabled = true;
            }
            // Selecting the preset type in the constructor can raise this event; the flag skips
            // that one reset so the supplied text survives, then clears itself.
            if (!IsFirstEdit)
            {
                CustomInputBox.SetType(TypeChose.SelectedValue.ToString(), "");
            }
            else
            {
                IsFirstEdit = false;
            }
        }
    }
}
