/*
 * Implements a reusable popup whose layout is chosen by a type key. InitView picks a 13-slot
 * parameter array for that key and applies its size, visibilities, texts and right-button tag. It
 * centres the window over its owner, then shows it without blocking for "progress", spinning an
 * icon on a worker thread, or through ShowDialog for every other key. A button click hides the
 * window and raises onPopupWindowClick with the button's Tag and the object from InitView. Closing
 * is turned into hiding, so the same instance can be shown again. The isRun flag is shared between
 * the spinner thread and HideMain.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace taldevo
{
    public partial class PopupWindow : Window
    {
        /// <summary>
        /// Receives the clicked button's Tag, such as the "21" or "19" set by InitView, and the
        /// first InitView argument.
        /// </summary>
        public delegate void OnPopupWindowClick(object btn,object obj);
        public event OnPopupWindowClick onPopupWindowClick;
        private string type;
        private object obj;
        public Window father;
        public const Visibility HIDE = Visibility.Collapsed;
        public const Visibility SHOW = Visibility.Visible;
        /// <summary>
        /// Read by the spinner loop on its worker thread. HideMain clears it, and the loop exits on
        /// its next check.
        /// </summary>
        public bool isRun = false;
        /// <summary>
        /// Only changed inside dispatcher callbacks, so it is touched only on the UI thread.
        /// </summary>
        private int angle;

        public PopupWindow(Window father)
        {
            Hide();//先隐藏 topmost 否则弹出会抢焦点
            InitializeComponent();
            this.father = father;
        }
        
        public void InitView(string type, params object[] ps)
        {
            this.type = type;
            // The first extra argument is kept for the click event. For "progress" it also becomes
            // the circle text, so there it must be a string.
            this.obj = ps[0];
            this.Topmost = true;//置于最顶层

            // The owner is assigned only once, so a later InitView call does not replace an
            // existing owner.
            if (father != null && Owner == null)
            {
                Owner = father;
            }
            object[] uiParam = null;//width,height,mainVisibility,animateVisibility,switchVisi,btnleftVisi,cbVisi,text,title,content,rightbtnTag,hintVisi,pasue
            switch (type)
            {
                case "delete_chortcut":
                    uiParam = new object[] { 280, 160, SHOW, HIDE, HIDE, SHOW, HIDE, "", "", "你确认移除此功能吗?", "21", SHOW, false };
                    break;
                case "delete_training":
                    uiParam = new object[] { 280, 160, SHOW, HIDE, HIDE, SHOW, HIDE, "", "", "你确认删除此训练计划吗？", "20", SHOW, false };
                    break;
                case "failed_training":
                    uiParam = new object[] { 280, 160, SHOW, HIDE, HIDE, HIDE, HIDE, "", "", "此训练计划已失效，不可编辑！", "16" , SHOW, false };
                    break;
                case "failed_shortcut":
                    uiParam = new object[] { 280, 160, SHOW, HIDE, HIDE, HIDE, HIDE, "", "", "此捷径已失效，不可编辑！", "16" , SHOW, false };
                    break;
                case "failed_shortcut_click":
                    uiParam = new object[] { 280, 160, SHOW, HIDE, HIDE, HIDE, HIDE, "", "", "此捷径已失效，不可点击！", "16", SHOW, false };
                    break;
                case "switch_hint":
                    // This is the only layout that drops Topmost. It is larger, with a title and a
                    // visible checkbox, and hides the hint label.
                    this.Topmost = false;
                    uiParam = new object[] { 450, 258, SHOW, HIDE, SHOW, HIDE, SHOW, "", "两台电脑间切换的注意事项", "", "16", HIDE, false };
                    break;
                case "warning":
                    // The message comes from the last argument. With a single argument, that same
                    // value is both the message and the click payload.
                    uiParam = new object[] { 280, 160, SHOW, HIDE, HIDE, SHOW, HIDE, "", "", (string)ps[ps.Length - 1], "19", SHOW, false };
                    break;
                case "progress":
                    // The last slot is true only here, which selects the non-blocking show below.
                    // The spinner thread starts before the window appears.
                    uiParam = new object[] { 320, 50, HIDE, SHOW, HIDE, HIDE, HIDE, obj, "", "", "19", HIDE, true };
                    AngleRunderSwitch();
                    break;
                case "planLoad_Fail":
                    uiParam = new object[] { 280, 160, SHOW, HIDE, HIDE, SHOW, HIDE, "", "", "加载训练计划失败，要重新加载吗?", "22", SHOW, false };
                    break;
                case "xaLoad_Fail":
                    uiParam = new object[] { 280, 160, SHOW, HIDE, HIDE, HIDE, HIDE, "", "", "您的账号小爱认证失败，请重新登录：", "19", SHOW, false };
                    break;
            }

            // The slots hold boxed ints, so they are unboxed as int before being widened to
            // double.
            changeGrid.Width = (int)uiParam[0];
            changeGrid.Height = (int)uiParam[1];
            changeGrid.Visibility = (Visibility)uiParam[2];
            animateGrid.Visibility = (Visibility)uiParam[3];
            SwitchHint.Visibility = (Visibility)uiParam[4];
            BtnLeft.Visibility = (Visibility)uiParam[5];
            NextNote.Visibility = (Visibility)uiParam[6];
            CircleTextBlock.Text = (string)uiParam[7];
            WinTitle.Content = (string)uiParam[8];
            Hint.Content = (string)uiParam[9];
            BtnRight.Tag = (string)uiParam[10];
            Hint.Visibility = (Visibility)uiParam[11];
            this.Width = (int)uiParam[0];
            this.Height = (int)uiParam[1];
            if (father != null)
            {
                // Centres on the owner. For example, Left 100 and Width 800 with a 280-wide popup
                // give 100 + 400 − 140 = 360.
                this.Left = Owner.Left + 0.5 * Owner.Width - 0.5 * (int)uiParam[0];
                this.Top = Owner.Top + 0.5 * Owner.Height - 0.5 * (int)uiParam[1];
            }
            // The progress popup is shown without blocking and captures the mouse, so mouse input
            // goes to it. Other layouts block the caller in ShowDialog.
            if ((bool)uiParam[12])
            {
                this.Show();
                this.Activate();
                this.CaptureMouse();
            }
            else this.ShowDialog();
        }

        private void AngleRunderSwitch()//开启线程旋转
        {
            isRun = true;
            // Each tick adds 4 degrees and then sleeps 10 ms, so one full turn takes 90 ticks plus
            // the dispatch time.
            new System.Threading.Thread(() =>
            {
                while (isRun)
                {
                    UIAngleSwitch();
                    System.Threading.Thread.Sleep(10);
                }
            }).Start();
        }

        private void UIAngleSwitch()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                angle += 4;
                // Wraps at a full turn: 356 + 4 reaches 360 and resets to 0.
                if (angle >= 360) angle = 0;
                System.Windows.Media.RotateTransform rotateTransform = new System.Windows.Media.RotateTransform();
                // A new transform pivots at (12.5, 12.5) in CircleBar's coordinates and replaces
                // the previous one each tick.
                rotateTransform.CenterX = 12.5;
                rotateTransform.CenterY = 12.5;
                rotateTransform.Angle = angle;
                CircleBar.RenderTransform = rotateTransform;
            }
            ));
        }

        private void Link_Mouse(object sender, MouseEventArgs e)
        {
            // Leaving only removes the underline. The blue colour set on enter remains.
            if (e.RoutedEvent == Mouse.MouseLeaveEvent)
            {
                ((Hyperlink)sender).TextDecorations = null;
            }
            else
            {
                Color color = (Color)ColorConverter.ConvertFromString("#2B8DFF");
                ((Hyperlink)sender).Foreground = new SolidColorBrush(color);
                ((Hyperlink)sender).TextDecorations = TextDecorations.Baseline;
            }
        }

        public void HideMain()
        {
            this.isRun = false;
            Hide();
        }

        private void MainClick(object sender, RoutedEventArgs e)
        {
            // Hiding first also stops any spinner before handlers run.
            HideMain();
            if (onPopupWindowClick != null)
                onPopupWindowClick(((Button)sender).Tag, obj);
        }

        private void CheckBoxClick(object sender, RoutedEventArgs e)
        {
            // Sends the negated checkbox state, so checked sends false and an undetermined state
            // sends null.
            App.radioEvent(4024, ((CheckBox)sender).IsChecked == null ? null : !((CheckBox)sender).IsChecked);
        }

        private void Hyperlink_Click(object sender, RequestNavigateEventArgs e)
        {
            Utils.OpenWebStart(e.Uri.AbsoluteUri);
            // Marking the event handled keeps the default navigation from running after the link
            // is opened.
            e.Handled = true;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A left-button press anywhere on the window starts a drag that moves it.
            DragMove();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The close is cancelled and the window is hidden instead, so it is never closed and
            // can be reused.
            e.Cancel = true;
            HideMain();
        }
    }
}
