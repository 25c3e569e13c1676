/*
 * Shows a popup with a title, subtitle and body text taken from an OperatData's items, positioned
 * from the parent window's popup offsets and the screen data that Utils returns. The constructor
 * stores the parent, fills the view and shows it, then moves it. Selecting body text reveals a
 * copy panel beside the selected lines and raises event 1045 with the selection. A left-button
 * press routed here copies the selection to the clipboard, and closing clears ToastViewHelper.pw
 * and raises event 1045 with null.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using taldevo.Properties;

namespace taldevo
{
    /// <summary>
    /// PlayWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PlayWindow : Window
    {
        ToastViewMainWindow father;
        XaItems items;
        #region 初始化
        /// <summary>
        /// initView calls Show before updateLoc sets Left and Top, so the window is already visible
        /// when it is moved.
        /// </summary>
        public PlayWindow(ToastViewMainWindow father, OperatData od)
        {
            this.father = father;
            this.items = od.items;
            InitializeComponent();
            initView(od);
            updateLoc();
        }
        private void updateLoc ()
        {
            Point offset = new System.Windows.Point(father.MainPopup.HorizontalOffset, father.MainPopup.VerticalOffset);
            Point fatherSize = new System.Windows.Point((int)father.Main.Width, (int)father.Main.ActualHeight);
            int xOffset = 20;
            // These defaults hold with one screen; with two or more, the loop makes the primary
            // screen MS and the last non-primary screen BS.
            ScreenData BS = Utils.GetScreen(1);
            ScreenData MS = Utils.GetScreen(0);
            double es = Utils.GetScreenScale();
            if (Utils.GetScreenCount() >= 2)
            {
                for (int i = 0; i < Screen.AllScreens.Length; i++)
                {
                    if (Screen.AllScreens[i].Primary)
                    {
                        MS = Utils.GetScreen(i);
                    }
                    else
                    {
                        BS = Utils.GetScreen(i);
                    }
                }
                // The two range checks are independent: if the offset matches neither, Left and
                // Top are not set here.
                if (offset.X >= BS.bounds.X - MS.bounds.Width && offset.X <= BS.bounds.Width - (MS.bounds.Width - BS.bounds.X) + xOffset &&
                offset.Y >= BS.bounds.Y - MS.bounds.Height && offset.Y <= BS.bounds.Y - MS.bounds.Height + BS.bounds.Height)
                {
                    MinorLocation(offset, fatherSize, MS, BS);
                }
                // Offsets are treated as measured back from the primary screen's right and bottom
                // edges, from minus its size up to about zero.
                if (offset.X <= 1 && offset.X >= -MS.bounds.Width && offset.Y <= 0 && offset.Y >= -MS.bounds.Height)
                {
                    MainLocation(offset, fatherSize, MS);
                }
            }
            else
            {
                MainLocation(offset, fatherSize, MS);
            }
            App.Debug("[Detail] ["+Left.ToString()+"，"+Top.ToString()+ "] [" + offset.ToString() + "] [" + fatherSize.ToString() + "] [" + MS.bounds.ToString() + "] [" + MS.workingArea.ToString() + "] [" + BS.bounds.ToString() + "] [" + BS.workingArea.ToString() + "]");
        }
        public void MainLocation (System.Windows.Point offset, System.Windows.Point fatherSize, ScreenData MS)
        {
            int xOffset = 20;
            // The first branch allows extra room for the gap between bounds and working area, but
            // both branches compute the same Left.
            int taskbarWidth = MS.bounds.Width - MS.workingArea.Width;
            if (MS.bounds.Width != MS.workingArea.Width && offset.X >= -fatherSize.X - Width - taskbarWidth - xOffset)
            {
                // Example: MS width 1920, offset.X -300, Width 400 gives Left = 1920 - 300 - 400 -
                // 20 = 1200, left of the parent.
                Left = MS.bounds.Width + offset.X - Width - xOffset;
            }
            else if (offset.X >= -fatherSize.X - Width - xOffset)
            {
                Left = MS.bounds.Width + offset.X - Width - xOffset;
            }
            else
            {
                // Too little room on the left, so the window goes right of the parent; this uses
                // father.Width rather than fatherSize.X.
                Left = MS.bounds.Width + offset.X + father.Width + xOffset;
            }

            // Example: height 1080, fatherSize.Y 500, offset.Y -200 gives 1080 - 700 = 380, which
            // is positive, so Top is 380.
            if (MS.bounds.Height - (fatherSize.Y - offset.Y) <= 0)
            {
                Top = MS.bounds.Height + offset.Y + 42;
            }
            else
            {
                Top = MS.bounds.Height - (fatherSize.Y - offset.Y);
            }
        }
        public void MinorLocation (System.Windows.Point offset, System.Windows.Point fatherSize, ScreenData MS, ScreenData BS)
        {
            // The parameters are ignored; the window is pinned near the top-left corner.
            Left = 20;
            Top = 20;
        }
        public void initView (OperatData od)
        {
            // Invoke is synchronous, so the texts are set and the window is shown before the
            // constructor continues.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                PFT.Text = od.items.title.main_title;
                PFST.Text = od.items.title.sub_title;
                Text.Text = od.items.text;
                Show();
            }));
        }
        #endregion
        #region event panel
        private void DragWindow(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            // The shared reference is cleared before closing so nothing else uses this closed
            // window.
            ToastViewHelper.pw = null;
            App.radioEvent(1045, null);
            Close();
        }

        private void TextEvent(object sender, RoutedEventArgs e)
        {
            // Every handled event hides the copy panel first; only a non-empty selection shows it
            // again.
            CopyGrid.Visibility = Visibility.Hidden;
            if (e.RoutedEvent == System.Windows.Controls.Primitives.TextBoxBase.SelectionChangedEvent)
            {
                // An empty selection returns here, which also skips the copy branch below.
                if(Text.SelectedText == null || Text.SelectedText == "")
                {
                    return;
                }
                int startY = 0;
                if (Text.LineCount <= 12)
                {
                    startY = (Text.GetLineIndexFromCharacterIndex(Text.SelectionStart) > 2 ? Text.GetLineIndexFromCharacterIndex(Text.SelectionStart) * 22 - 35 : 0);
                }
                else {
                    int endIndex = Text.GetLineIndexFromCharacterIndex(Text.SelectionStart + Text.SelectionLength);
                    if((endIndex - Text.GetLineIndexFromCharacterIndex(Text.SelectionStart)) <= 12)
                    {
                        startY = (Text.GetLineIndexFromCharacterIndex(Text.SelectionStart) > 2 ? Text.GetLineIndexFromCharacterIndex(Text.SelectionStart) * 22 - 35 : 0);
                    }
                    else
                    {
                        // Past 12 lines of text, a selection spanning more than 12 lines anchors
                        // the panel at its last line instead.
                        startY = endIndex * 22;
                    }
                }
                CopyGrid.Margin = new Thickness(0, startY, 28, 0);
                CopyGrid.Visibility = Visibility.Visible;
                App.radioEvent(1045, Text.SelectedText);
            }else if(e.RoutedEvent == TextBlock.LostFocusEvent)
            {
                CopyGrid.Visibility = Visibility.Hidden;
            }

            // This check is separate from the branches above, so it runs for any routed event that
            // reaches it.
            if(e.RoutedEvent == Grid.MouseLeftButtonDownEvent)
            {
                String copyStr = Text.SelectedText;
                App.Debug("[PLAYINFO COPY TEXT]");
                try
                {
                    // If both the clipboard text and Utils.GetCBFirstText already equal the
                    // selection, nothing is written.
                    if (System.Windows.Clipboard.GetText() != copyStr)
                    {
                        Utils.CopyClipboard(copyStr);
                    }
                    else if (Utils.GetCBFirstText() != copyStr)
                    {
                        System.Windows.Clipboard.SetText(copyStr);
                    }
                }
                catch (Exception ev)
                {
                    // Clipboard failures are only logged, so a failed copy does not throw out of
                    // the handler.
                    App.Debug("[PLAYINFO COPY] [" + ev.Message + "]");
                }
            }
        }

        private void Text_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The box gets focus on any mouse press, so selection and its later LostFocus event
            // reach TextEvent.
            Text.Focus();
        }
        #endregion
    }
}
