/*
 * A WPF Grid that draws one shortcut tile inside a ShortcutWindow, called father, and turns the
 * mouse into click, drag-to-reorder and context-menu actions. The constructor reads a
 * ShortcutViewBuild to set the title, tooltip, background colour, icon and the right-click
 * Edit_Popup menu. A left press captures the mouse and sets isDrag. The first move publishes this
 * tile as father.moveView and makes it follow the cursor. Entering another tile while moveView is
 * set calls father.ChangeLocation. On release the tile sends "cmd" to father when nothing was
 * moved, or snaps back when it was moved. The tile titled "添加" never drags and opens the add popup
 * instead.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace taldevo
{
    /// <summary>
    /// ShortcutView.xaml 的交互逻辑
    /// </summary>
    public partial class ShortcutView : Grid
    {
        /// <summary>
        /// Owning window; the handlers share its popups, moveView and isChildPopup through it.
        /// </summary>
        ShortcutWindow father;
        /// <summary>
        /// Cursor position at mouse down, relative to the window root; Main_MouseMove subtracts it
        /// to get the drag offset.
        /// </summary>
        Point start;
        public ShortcutViewBuild viewBuild;
        /// <summary>
        /// True only for the tile titled "添加", which skips dragging and the context menu.
        /// </summary>
        public bool isAdd;
        /// <summary>
        /// Public backing field; writing it directly does not update the badge, while isNew does.
        /// </summary>
        public bool _isNew;
        /// <summary>
        /// Set while a left press that began on this tile is in progress, even before any movement.
        /// </summary>
        bool isDrag;

        public bool isNew
        {
            get
            {
                return _isNew;
            }
            set
            {
                _isNew = value;
                New_icon_Border.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 快捷键控件
        /// </summary>
        /// <param name="viewBuild"></param>
        /// <param name="father"></param>
        public ShortcutView(ShortcutViewBuild viewBuild, ShortcutWindow father)
        {
            InitializeComponent();
            this.viewBuild = viewBuild;
            this.father = father;
            father.onWindowEvent += Father_onWindowEvent;
            isAdd = viewBuild.title == "添加";
            // Titles of up to 4 characters are shown whole; a 5-character title "ABCDE" shows as
            // "ABCD...". The tooltip keeps the full text.
            if (viewBuild.title.Length > 4)
            {
                Title.Content = viewBuild.title.Substring(0, 4) + "...";
            }
            else
            {
                Title.Content = viewBuild.title;
            }
            IconGrid.ToolTip = GetHint(viewBuild.title);
            // A colour string that ColorConverter cannot parse makes it throw, which aborts the
            // constructor.
            Color defaultColor = (Color)ColorConverter.ConvertFromString(viewBuild.color);
            BorderBackground.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(viewBuild.color));
            // For type "Xa" the icon value names a bundled image. For other types, the five known
            // names map to bundled images, and any other value goes to
            // UIHelper.setPathIconToImage, with a fixed fallback image if that throws.
            if (viewBuild.type == "Xa")
            {
                Img.Source = UIHelper.initImgSource("/res/image/shortcut/shortcut_main_" + viewBuild.icon + ".png");
            }
            else
            {
                if (viewBuild.icon == "file")
                {
                    Img.Source = UIHelper.initImgSource("/res/image/shortcut/shortcut_main_file.png");
                }
                else if (viewBuild.icon == "web")
                {
                    Img.Source = UIHelper.initImgSource("/res/image/shortcut/shortcut_main_web.png");
                }
                else if (viewBuild.icon == "trainingPlan")
                {
                    Img.Source = UIHelper.initImgSource("/res/image/shortcut/shortcut_main_trainingPlan.png");
                }
                else if (viewBuild.icon == "icon")
                {
                    Img.Source = UIHelper.initImgSource("/res/image/shortcut/shortcut_main_icon.png");
                }
                else if (viewBuild.icon == "folder")
                {
                    Img.Source = UIHelper.initImgSource("/res/image/shortcut/shortcut_main_folder.png");
                }
                else
                {
                    try
                    {
                        UIHelper.setPathIconToImage(viewBuild.icon, Img);
                    }
                    catch
                    {
                        Img.Source = UIHelper.initImgSource("/res/image/TrainingPlan_NoExe_Icon_White.png");
                    }

                }


            }
            // Rows 0 and 1 of Edit_Grid are the menu slots used by the SetRow calls below.
            Edit_Grid = UIHelper.AddGridRow(Edit_Grid, 2, GridLength.Auto);
            Label Delete_Label = UIHelper.SetLabel("#333333", "移除");
            Delete_Label.MouseLeftButtonUp += Delete_MouseLeftButtonUp;
            Delete_Label.MouseEnter += Sub_MouseEvent;
            Delete_Label.MouseLeave += Sub_MouseEvent;
            Edit_Grid.Children.Add(Delete_Label);
            // Non-"Xa" tiles get Edit at row 0 and Remove at row 1; "Xa" tiles get only Remove at
            // row 0.
            if (viewBuild.type != "Xa")
            {
                Label Edit_Label = UIHelper.SetLabel("#333333", "编辑");
                Edit_Grid.Children.Add(Edit_Label);
                Edit_Label.MouseLeftButtonUp += Edit_MouseLeftButtonUp;
                Edit_Label.MouseEnter += Sub_MouseEvent;
                Edit_Label.MouseLeave += Sub_MouseEvent;
                Grid.SetRow(Edit_Label, 0);
                Grid.SetRow(Delete_Label, 1);
            }
            else
            {
                Grid.SetRow(Delete_Label, 0);
            }
            // Assigned through the property so the badge visibility matches the build data.
            isNew = viewBuild.isNew;
        }

        /// <summary>
        /// Closes this tile's context menu whenever the window raises "onDrag"; other events are
        /// ignored.
        /// </summary>
        private void Father_onWindowEvent(string evt, object obj)
        {
            switch (evt)
            {
                case "onDrag":
                    Edit_Popup.IsOpen = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 快捷键右键事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Closes the window's main and sub popups even when the menu will not open.
            father.MainPopup.IsOpen = false;
            father.SubPopup.IsOpen = false;
            // The menu opens only for non-add tiles and only while father.SAW is Hidden.
            if (!isAdd && father.SAW.Visibility == Visibility.Hidden)
            {
                father.OnShortcutViewClick("clearPopup", null);
                Edit_Popup.IsOpen = true;
                // For the first 200 ms the menu ignores outside clicks. After that, StaysOpen
                // false lets an outside click close it. The reset goes through Dispatcher.Invoke
                // because the timer runs on a separate thread, and WPF properties may only be set
                // on the UI thread.
                Edit_Popup.StaysOpen = true;
                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    System.Threading.Thread.Sleep(200);
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                    {
                        this.Edit_Popup.StaysOpen = false;
                    }));
                })).Start();
            }
        }

        /// <summary>
        /// 移除事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Delete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The menu is closed before father handles the request, so it is not left open over a
            // removed tile.
            Edit_Popup.IsOpen = false;
            father.OnShortcutViewClick("del", viewBuild);
        }

        /// <summary>
        /// 编辑事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Edit_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Edit_Popup.IsOpen = false;
            father.OnShortcutViewClick("edit", viewBuild);
        }

        /// <summary>
        /// 子菜单事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Sub_MouseEvent(object sender, MouseEventArgs e)
        {
            // Shared by MouseEnter and MouseLeave: blue on hover, back to the #333333 the labels
            // were created with otherwise.
            Label label = sender as Label;
            if (e.RoutedEvent == Mouse.MouseEnterEvent)
            {
                label.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#2B8DFF");
            }
            else
            {
                label.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#333333");
            }
        }

        /// <summary>
        /// 主要UI鼠标交互
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Main_MouseEvent(object sender, MouseEventArgs e)
        {
            // On enter the tile grows from 50 to 56 and the icon from 30 to 34, or from 20 to 22
            // for the add tile, with a shadow. On leave all of this reverts.
            if (e.RoutedEvent == Mouse.MouseEnterEvent)
            {
                IconGrid.Width = IconGrid.Height = 56;
                if (Title.Content == "添加")
                {
                    Img.Width = Img.Height = 22;
                }
                else
                {
                    Img.Width = Img.Height = 34;
                }
                BorderBackground.Effect = UIHelper.SetShadow(14, 5, 0.2, 270);
                // A non-add tile entered while a different tile is being dragged asks father to
                // move the dragged tile here. moveView is then reset to null on every enter,
                // whether or not a swap happened.
                if (!isAdd && father.moveView != null && father.moveView != this)
                {
                    father.ChangeLocation(this);
                }
                father.moveView = null;
            }
            else
            {
                IconGrid.Width = IconGrid.Height = 50;
                if (Title.Content == "添加")
                {
                    Img.Width = Img.Height = 20;
                }
                else
                {
                    Img.Width = Img.Height = 30;
                }
                BorderBackground.Effect = null;
            }
        }

        /// <summary>
        /// 鼠标主要UI点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Main_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A drag can start only when this tile's menu is closed and it is not the add tile.
            // Mouse capture keeps move and up events coming to Main after the cursor leaves it.
            if (!this.Edit_Popup.IsOpen && !isAdd)
            {
                Main.CaptureMouse();
                e.Handled = true;
                start = e.GetPosition(null);
                Layer.Visibility = System.Windows.Visibility.Visible;
                isDrag = true;
                father.MainPopup.IsOpen = false;
                father.SubPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// 鼠标主要UI松开事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Main_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // When isDrag is set, a null moveView means no movement happened, so the release
            // counts as a click.
            if (isDrag)
            {
                isDrag = false;
                Layer.Visibility = System.Windows.Visibility.Hidden;
                if (father.moveView == null)
                {
                    //single click
                    father.OnShortcutViewClick("cmd", viewBuild);
                    if (isNew)
                    {
                        isNew = false;
                        // The flag is also cleared on the first stored shortcut with the same
                        // title and written to config, so the badge stays off after a restart.
                        UserManager.Entity().user.shortcuts.Find((x) => x.title == viewBuild.title).isNew = false;
                        father.CFM.WriteConf();
                    }
                }
                else
                {
                    // After a drag the tile snaps back to its layout slot and drops below its
                    // siblings. moveView stays set for 30 ms after release and is cleared by a
                    // worker thread; during that interval, a tile's Main_MouseEvent enter still
                    // sees it.
                    this.RenderTransform = new TranslateTransform(0, 0);
                    Panel.SetZIndex(this, -1); //Panel添加ZIndex
                    new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                    {
                        System.Threading.Thread.Sleep(30);
                        father.moveView = null;
                    })).Start();
                }
            }
            else if (isAdd)
            {
                // The add tile never sets isDrag because Main_MouseDown skips it, so its release
                // always opens the add popup.
                father.showAddPopup();
            }
            // Capture is released on every mouse up, including when none was taken.
            Main.ReleaseMouseCapture();
            e.Handled = true;
        }

        /// <summary>
        /// 鼠标主要UI移动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Main_MouseMove(object sender, MouseEventArgs e)
        {
            if (isAdd || !isDrag)
            {
                return;
            }
            // The first move of a press registers this tile as the dragged one and raises it above
            // the other tiles.
            if (father.moveView == null)
            {
                father.moveView = this;
                Panel.SetZIndex(this, 999999);
            }
            Point tmp = e.GetPosition(null);
            // Offset is current minus start: a press at (100,40) and a cursor at (130,25)
            // translate the tile by (30,-15).
            this.RenderTransform = new TranslateTransform(tmp.X - start.X, tmp.Y - start.Y);
        }

        /// <summary>
        /// 快捷键名转快捷键描述
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        private string GetHint(string title)
        {
            // Listed tools with a usage note get it on a second line; every other title, listed or
            // not, is returned unchanged.
            switch (title)
            {
                case "天气":
                case "限行":
                case "睡眠":
                case "便笺":
                case "关机":
                case "记事本":
                case "我的电脑":
                case "计算器":
                case "控制面板":
                    return title;
                case "截图":
                    return title + "\n点击后进行截图";
                case "划词翻译":
                    return title + "\n选中文字后点击进行翻译";
                case "划词搜索":
                    return title + "\n选中文字后点击进行搜索";
                case "剪贴板":
                    return title + "\n复制过的内容都在这里";
                default:
                    return title;
            }
        }

        /// <summary>
        /// Tells father the pointer is inside this tile's menu; Edit_Popup_MouseLeave clears it
        /// again.
        /// </summary>
        private void Edit_Popup_MouseEnter(object sender, MouseEventArgs e)
        {
            father.isChildPopup = true;
        }

        private void Edit_Popup_MouseLeave(object sender, MouseEventArgs e)
        {
            father.isChildPopup = false;
        }
    }
}
