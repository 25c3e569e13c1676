/*
 * Runs a full-screen screenshot overlay: on a broadcast it grabs the whole screen into a bitmap,
 * paints it as the window background, and lets the user pick a region. The region either snaps to
 * the innermost enumerated window under the cursor or is dragged out by hand. Four masks stored on
 * AppUI.Self surround the region, and their widths and heights double as the selection bounds used
 * for hit-testing. After the region is fixed (IsCapture), annotation elements on MainCanvas are
 * tracked in DrawList with their bounds, and every add, move, delete, zoom and size/color change
 * goes through the undo manager. OK, Save and OCR hide the editing chrome, then read the region's
 * pixels on a worker thread. HideMain resets all shared state so the next ShowMain starts clean.
 */
using taldevo.ui.prtsc.view;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace taldevo.ui.prtsc
{
    public partial class PrtscWindow : Window
    {
        /// <summary>
        /// Guards ShowMain against re-entry. It becomes true only after a successful capture and
        /// Show, and becomes false only after the delayed Hide in HideMain has run.
        /// </summary>
        private bool isShow = false;
        /// <summary>
        /// True from a left press (before capture) until the release. While it is set, mouse moves
        /// resize the dragged selection through UpdateDrawLoc instead of snapping to windows.
        /// </summary>
        public bool IsMouseDown;
        /// <summary>
        /// Once set, by mouse-up or by full-screen mode, the selection is locked: mouse down and
        /// move stop reshaping it, and a right-click returns to hover-snapping.
        /// </summary>
        public bool IsCapture;
        /// <summary>
        /// Set by SetSelectedState and cleared by MainInit; only while it is set can DoItemMove
        /// drag a selected annotation.
        /// </summary>
        public bool EnableEditChild;
        private WinForm _winForm;
        private List<WinForm> winFormList;
        /// <summary>
        /// Held in physical pixels, scaled by ScreenUtil.ScreenScale; UpdateArea divides it back
        /// into window units.
        /// </summary>
        private System.Drawing.Rectangle SelectArea;
        public Rect ChildRect;
        /// <summary>
        /// Window position of the last left press. UpdateChildState resets it to (-100,-100) as a
        /// "no press" marker that DoItemMove checks for.
        /// </summary>
        private Point downPoint;
        /// <summary>
        /// Anchor corner of a hand-dragged selection; UpdateDrawLoc measures every resize from it.
        /// </summary>
        private Point oldLoc;
        /// <summary>
        /// Press position relative to DrawAreaView; UpdateChildLoc measures the drag delta from it.
        /// </summary>
        private Point downChild;
        /// <summary>
        /// 0 = no modifier, 1 = Alt, 2 = Ctrl. Only the modifier pressed last is kept, and
        /// releasing any of them resets it to 0.
        /// </summary>
        private int downKey = 0;
        public Operate OpChild;
        private UIElement MoveItem;
        /// <summary>
        /// Full-screen bitmap filled by ShowMain. UpdateMagnifierLoc samples pixel colors from it,
        /// and Clear disposes it.
        /// </summary>
        public System.Drawing.Bitmap bim;
        public bool canEdit = true;
        private UndoManager undoManager;
        /// <summary>
        /// One entry per registered annotation, holding its bounds in canvas units. The union of
        /// these bounds is pushed into DrawAreaView through InitLimit and ResetLimit.
        /// </summary>
        public List<NameAndLimit> DrawList = new List<NameAndLimit>();
        /// <summary>
        /// Suffix for the next automatic name "Draw_n". MainInit resets it to 1, so names repeat
        /// across sessions.
        /// </summary>
        public int num = 1;
        /// <summary>
        /// Factor by which the magnifier image is larger than the screen; InitMagnifier applies it.
        /// </summary>
        public int Magnification = 3;
        private static PrtscWindow self = null;
        /// <summary>
        /// Creates the window on first call and returns that same instance afterwards; other code
        /// reaches the window through this.
        /// </summary>
        public static PrtscWindow Entity()
        {
            if (self == null) {
                self = new PrtscWindow();
            }
            return self;
        }

        /// <summary>
        /// Subscribes to the app broadcast first, so hidden instances still react to show, hide and
        /// close events. The window is then parked far off-screen at zero size, and stays so until
        /// ShowMain resizes it.
        /// </summary>
        public PrtscWindow()
        {
            this.InitializeComponent();
            App.onRadioBroadcast += onEvent;
            this.DataContext = new AppUI();
            this.undoManager = new UndoManager();
            // The side masks span the full screen height; only their widths change with the
            // selection.
            this.MaskLeft.Height = this.MaskRight.Height = ScreenUtil.ScreenHeight;
            this.Background = Brushes.Transparent;//透明度设置
            this.Left = this.Top = 10000000;
            this.Width = this.Height = 0;
        }

        /// <summary>
        /// The handlers are added with handledEventsToo set to true, so they still run when child
        /// elements such as annotations or the toolbar have already marked the routed event
        /// handled.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.AddHandler(MouseRightButtonUpEvent, new MouseButtonEventHandler(OnMouseRightUp), true);
            this.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnMouseDown), true);
            this.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnMouseUp), true);
            this.AddHandler(MouseMoveEvent, new MouseEventHandler(OnMouseMove), true);
            this.AddHandler(KeyDownEvent, new KeyEventHandler(OnKeyDown), true);
            this.AddHandler(KeyUpEvent, new KeyEventHandler(OnKeyUp), true);
        }

        /// <summary>
        /// Dispatches the broadcast codes this window reacts to; all other codes are ignored.
        /// </summary>
        private void onEvent(int evt, object obj)
        {
            switch (evt) {
            case 8004:
                if (isShow) { return; }
                // Show runs on a new thread and ShowMain marshals its work to the dispatcher
                // itself. The isShow check drops repeat requests while the overlay is already up.
                new System.Threading.Thread(() => { ShowMain(evt, obj); }).Start();
                break;
            case 8024:
                HideMain();
                break;
            case 7023:
                CloseMain();
                break;
            }
        }

        #region Override
        #region 截图进入的鼠标、键盘事件（选区）
        /// <summary>
        /// Records both press positions even in capture mode, because UpdateChildState and
        /// DoItemMove need them to tell presses inside the selection from those outside. Before
        /// capture it starts a fresh selection at the press point.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.canEdit) {
                return;
            }
            try {
                downPoint = e.GetPosition(this);
                downChild = Mouse.GetPosition(this.DrawAreaView);
                if (IsCapture) {
                    return;
                }
                this.oldLoc = this.downPoint;
                this.IsMouseDown = true;
                // The new selection starts as a zero-size area at the press point. The left mask
                // ends at X, the top mask is Y tall, and the right mask fills the rest of the
                // width.
                this.DrawAreaView.Width = 0; this.DrawAreaView.Height = 0;
                Canvas.SetLeft(this.DrawAreaView, this.oldLoc.X);
                Canvas.SetTop(this.DrawAreaView, this.oldLoc.Y);
                AppUI.Self.MaskLeftWidth = this.oldLoc.X;
                AppUI.Self.MaskTopWidth = 0;
                AppUI.Self.MaskRightWidth = ScreenUtil.ScreenWidth - oldLoc.X;
                AppUI.Self.MaskTopHeight = oldLoc.Y;
                AppUI.Self.FrameMode = 2;
            } catch (Exception err) {
                App.Debug("[Prtsc down]" + err.Message);
            }
        }

        /// <summary>
        /// Annotation dragging is handled first and works in any mode. Before capture, a move
        /// either resizes the dragged rectangle or snaps to the window under the cursor.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {//鼠标移动
            Point point = e.GetPosition(this);
            try {
                DoItemMove(Mouse.GetPosition(this.DrawAreaView));
                if (IsCapture) {
                    return;
                }
                if (IsMouseDown) {
                    UpdateDrawLoc(point);
                } else {
                    DrawArea.Self.Direction = Direction.UnStart;
                    // Window units are converted to physical pixels to match the enumerated window
                    // rectangles. With ScreenScale 1.5, the point (100,200) becomes (150,300).
                    this.SelectArea = GetSelectRect(new System.Drawing.Point((int)(point.X * ScreenUtil.ScreenScale),
                        (int)(point.Y * ScreenUtil.ScreenScale)));
                    UpdateArea();
                }
                // When editing is disabled, the selection still tracks the cursor, but the
                // magnifier and size label stop updating.
                if (!this.canEdit) {
                    return;
                }
                if (this.DrawAreaView.ZoomThumbVisibility != Visibility.Visible) {
                    this.DrawAreaView.ZoomThumbVisibility = Visibility.Visible;
                }
                UpdateMagnifierLoc(point);
                UpdateSizeInfo();
                if (!this.IsMouseDown) {
                    AppUI.Self.FrameMode = 1;
                }
            } catch (Exception err) {
                App.Debug("[Prtsc Move]" + err.Message);
            }
        }

        /// <summary>
        /// UpdateChildState runs first on every release, even in capture mode. That finishes any
        /// annotation drag, or deselects after a click outside the region.
        /// </summary>
        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {//鼠标左键抬起
            if (!this.canEdit) {
                return;
            }
            try {
                UpdateChildState();
                // Only a release that ends a hand drag, or a click in hover mode, locks the
                // selection; later releases stop here.
                if (!this.IsMouseDown || IsCapture) {
                    return;
                }
                this.IsMouseDown = false;
                this.IsCapture = true;
                DrawArea.Self.Direction = Direction.Move;
                // The toolbar is placed relative to the release point, so it follows where the
                // drag ended.
                ToolsBar.Self.UpdateToolBarLoc(e.GetPosition(this));
                AppUI.Self.FrameMode = 3;
            } catch (Exception err) {
                App.Debug("[Prtsc Up]" + err.Message);
            }
        }

        /// <summary>
        /// With any annotation present the right-click does nothing, so drawings are not lost.
        /// Before capture it cancels the whole screenshot. After capture it unlocks the selection
        /// and goes back to hover-snapping at the cursor.
        /// </summary>
        private void OnMouseRightUp(object sender, MouseButtonEventArgs e)
        {//右键点击
            if (HasChild()) {
                return;
            }
            if (!this.IsCapture) {
                this.OnCancel();
                return;
            }
            Point point = e.GetPosition(this);
            MainInit();
            this.SelectArea = GetSelectRect(new System.Drawing.Point((int)(point.X * ScreenUtil.ScreenScale),
                (int)(point.Y * ScreenUtil.ScreenScale)));
            UpdateArea();
            UpdateMagnifierLoc(point);
            AppUI.Self.FrameMode = 1;
            this.canEdit = true;
        }

        /// <summary>
        /// Alt combinations arrive as Key.System, so the real key is read from SystemKey before
        /// comparing.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == Key.LeftAlt || key == Key.RightAlt) { this.downKey = 1; }
            if (key == Key.LeftCtrl || key == Key.RightCtrl) { this.downKey = 2; }
            // Alt+F4 is caught and turned into HideMain, so the singleton window hides instead of
            // closing.
            if (key == Key.F4 && this.downKey == 1) {//判断是否是ALT+F4
                HideMain(); e.Handled = true;
                return;
            }
            // Undo runs only while no text annotation is being edited.
            if (key == Key.Z && this.downKey == 2 && this.DrawAreaView._Text is null) {//ctrl+z 撤销
                undoManager.OnUndo();
                e.Handled = true;
                return;
            }
            // Back and Delete are left to the text box while text is being edited; otherwise they
            // delete the canvas's selected item.
            if ((e.Key == Key.Back || e.Key == Key.Delete)) {
                if (this.DrawAreaView._Text is not null) {
                    return;
                }
                DoItemDelete(MainCanvas.GetSelected() as FrameworkElement);
                return;
            }
            if (e.Key == Key.Escape) {
                HideMain();
                Hide();
            }
        }

        /// <summary>
        /// Releasing either Alt or Ctrl clears downKey, so a later F4 or Z needs the modifier
        /// pressed again.
        /// </summary>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == Key.LeftAlt || key == Key.RightAlt
                || key == Key.LeftCtrl || key == Key.RightCtrl) {
                this.downKey = 0;
                e.Handled = true;
                return;
            }
        }
        #endregion
        #region 选区内元素的相关事件操作
        /// <summary>
        /// 用于鼠标点选时候更改鼠标是否在子元素上按下左键的标记
        /// 解决子元素点选问题，导致的编辑选区内元素时，点击时选区变化的问题
        /// </summary>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marks that the press landed on an annotation, so the next UpdateChildState does not
            // treat it as a click outside and clear the selection.
            this.OpChild = Operate.Click;
        }

        /// <summary>
        /// Called on every left release. It first commits an annotation drag: it records a Move
        /// undo holding the selection position and the item's start position from ChildRect, then
        /// re-registers the item to refresh its bounds. It then handles a press outside the
        /// selection, unless that press belonged to a child click, a size/color change or a
        /// ZoomFather operation.
        /// </summary>
        private void UpdateChildState()
        {
            if (this.EnableEditChild && this.MoveItem != null && this.OpChild == Operate.Move) {
                this.undoManager.Add(new CmdInfo(((FrameworkElement)this.MoveItem).Name, Cmd.Move, new Point(Canvas.GetLeft(DrawAreaView),
                    Canvas.GetTop(DrawAreaView)), new Point(ChildRect.X, ChildRect.Y)));
                Register(((FrameworkElement)this.MoveItem).Name, this.MoveItem);
                this.MoveItem = null;
                this.OpChild = Operate.Null;
            }
            // The selection bounds come from the masks: with MaskLeftWidth 100 and width 200, X
            // from 100 to 300 counts as inside.
            if (downPoint.X < AppUI.Self.MaskLeftWidth || downPoint.X > AppUI.Self.MaskLeftWidth + this.DrawAreaView.Width
                || downPoint.Y < AppUI.Self.MaskTopHeight || downPoint.Y > AppUI.Self.MaskTopHeight + this.DrawAreaView.Height) {
                if (this.OpChild != Operate.SizeColor && this.OpChild != Operate.Click && this.OpChild != Operate.ZoomFather) {
                    // The active text annotation is finalized: empty text is removed from the
                    // canvas, other text loses focus and selection, and the reference is dropped.
                    if (this.DrawAreaView._Text is not null) {
                        if (string.IsNullOrEmpty(this.DrawAreaView._Text._TextBox.Text)) {
                            PrtscWindow.Entity().RemoveChild(this.DrawAreaView._Text);
                        } else {
                            this.DrawAreaView._Text.Focus();
                            this.DrawAreaView._Text.TextFocus = false; this.DrawAreaView._Text.IsSelected = false;
                        }
                        this.DrawAreaView._Text = null;
                    }
                    ClearSelectState();
                }
                this.OpChild = Operate.Null;
            }
            // Resetting to the marker makes DoItemMove ignore moves until the next press.
            downPoint = new Point(-100, -100);
        }

        /// <summary>
        /// 注册控件
        /// </summary>
        public void Register(string name, Object control)
        {
            // Updates an element that already exists. Empty names and null controls are ignored,
            // the name is registered only if missing, then its bounds are recomputed and the full
            // union is rebuilt.
            if (name == null || "" == name || control == null) {
                return;
            }
            if (!MainCanvas.IsRegister(name)) {
                MainCanvas.RegisterName(name, control);
            }
            UpdateChildLimitList(name);
            UpdateAreaLimit();
        }

        /// <summary>
        /// 注册新控件
        /// </summary>
        public void Register(string name, object control, Limit limit)
        {
            // Adds a new element. An existing name makes the whole call a no-op; otherwise its
            // limit is appended and only extends the current DrawAreaView bounds, without a
            // rebuild.
            if (MainCanvas.IsRegister(name)) {
                return;
            }
            MainCanvas.RegisterName(name, control);
            this.DrawList.Add(new NameAndLimit(name, limit));
            DrawAreaView.ResetLimit(limit.Left, limit.Top, limit.Right, limit.Bottom);
            App.Debug("[PRTSC REGISTER]" + name);
        }

        /// <summary>
        /// 注册新添加的元素
        /// </summary>
        public void RegisterFirst(object control, Limit limit)
        {
            // When "Draw_n" is already registered nothing happens and num is not advanced. A
            // successful add bumps num and records an Add undo with the current selection
            // position.
            string name = "Draw_" + this.num;
            if (MainCanvas.IsRegister(name)) {
                return;
            }
            Register(name, control, limit);
            num++;
            //记录操作栈信息
            UndoManager.Self.Add(new CmdInfo(name, Cmd.Add, new Point(Canvas.GetLeft(this.DrawAreaView),
                Canvas.GetTop(this.DrawAreaView)), null));
            AppUI.Self.UndoState = Cmd.Add;
        }

        public void AddChild(UIElement e)
        {
            this.MainCanvas.Children.Add(e);
        }

        public void RemoveChild(UIElement e)
        {
            this.MainCanvas.Children.Remove(e);
        }

        public void UndoAdd(string name)
        {
            // Removes the element and its name, and drops the last DrawList entry. An element not
            // found by name leaves DrawList untouched.
            Object temp = MainCanvas.FindName(name);
            if (temp is not null) {
                MainCanvas.Children.Remove(temp as UIElement);
                MainCanvas.UnregisterName(name);
                if (this.DrawList.Count >= 1) {
                    this.DrawList.RemoveAt(this.DrawList.Count - 1);
                }
            }
        }

        /// <summary>
        /// 删除选定的子元素
        /// </summary>
        public void DoItemDelete(FrameworkElement ele)
        {
            // Order matters here. The bounds leave DrawList first, and the undo record keeps the
            // element itself so UndoItemDelete can re-add it. The element is then removed from the
            // canvas, its name is unregistered if still present, and the union is rebuilt without
            // it.
            if (ele is null) { return; }
            DeleteChildLimit(ele);
            UndoManager.Self.Add(new CmdInfo(ele.Name, Cmd.Delete, new Point(Canvas.GetLeft(this.DrawAreaView),
                Canvas.GetTop(this.DrawAreaView)), ele));
            ele.Tag = "Delete";
            //从画布移除子元素
            MainCanvas.Children.Remove(ele);
            if (MainCanvas.FindName(ele.Name) is not null) {
                MainCanvas.UnregisterName(ele.Name);
            }
            UpdateAreaLimit();
        }

        /// <summary>
        /// 撤销删除
        /// </summary>
        /// <param name="control">控件</param>
        public void UndoItemDelete(object father, object control)
        {
            // UpdateEleLimit shifts the element by how far the selection moved since the delete
            // and computes its new bounds. The element is then re-added and registered with those
            // bounds.
            FrameworkElement ele;
            Limit limit;
            UpdateEleLimit(father, control, out ele, out limit);
            AddChild(ele);
            Register(ele.Name, control, limit);
        }

        /// <summary>
        /// 点选子元素时，修改子元素的颜色、大小
        /// </summary>
        public void DoItemSizeColor()
        {
            // Setting SizeColor stops UpdateChildLoc from moving items and keeps UpdateChildState
            // from deselecting on release. Each selected item's old values are recorded before the
            // toolbar's current thickness and brush are applied.
            OpChild = Operate.SizeColor;
            DrawCanvas canvas = MainCanvas;
            if (canvas is not null) {
                foreach (ISelectable item in canvas.SelectedItems) {
                    if (item.IsSelected) {
                        if (item is DrawItem) {
                            DrawItem temp = (DrawItem)item;
                            Shape shape = temp.Content as Shape;
                            //记录操作信息
                            UndoManager.Self.AddSizeColor(temp.Name, null, shape.StrokeThickness, "", shape.Stroke);
                            temp.SelectColor = AppUI.Self.SelectColor;
                            shape.StrokeThickness = temp.LineThickness = ToolBase.Self.LineThickness;
                            shape.Stroke = ToolBase.Self.LineBrush;
                        }
                        if (item is DrawPath) {
                            DrawPath temp = (DrawPath)item;
                            Path path = temp.Content as Path;
                            //记录操作信息
                            UndoManager.Self.AddSizeColor(temp.Name, null, path.StrokeThickness, path.Data,
                                temp.Tool == Tool.Arrow ? path.Fill : path.Stroke);
                            temp.SelectColor = AppUI.Self.SelectColor;
                            if (path.StrokeThickness != ToolBase.Self.LineThickness) {
                                Geometry geo = path.Data;
                                var pts = new List<Point>();
                                StreamGeometry g = new StreamGeometry();
                                // The geometry string is turned into "x,y" tokens. For example
                                // "M0,0L10,5 20,8" loses the M and splits on spaces and 'L' into
                                // "0,0", "10,5" and "20,8".
                                string[] all = geo.ToString(CultureInfo.InvariantCulture).Replace("M", "").Split(' ', 'L');
                                if (temp.Tool == Tool.Arrow) {
                                    // For an arrow only the token at index 3 is used: it becomes
                                    // the end point, and CreateArrow regenerates the arrow points
                                    // from the origin to it.
                                    string[] pos = all[3].Split(',');
                                    pts = ToolBase.Self.CreateArrow(new Point(0, 0),
                                        new Point(double.Parse(pos[0], CultureInfo.InvariantCulture), double.Parse(pos[1], CultureInfo.InvariantCulture)));
                                } else {
                                    for (int i = 0; i < all.Length; i++) {
                                        string[] pos = all[i].Split(',');
                                        pts.Add(new Point(double.Parse(pos[0], CultureInfo.InvariantCulture), double.Parse(pos[1], CultureInfo.InvariantCulture)));
                                    }
                                }
                                // The points are rebuilt as one open figure: BeginFigure marks it
                                // filled and not closed, and each later point adds a stroked
                                // LineTo.
                                using (StreamGeometryContext context = g.Open()) {
                                    for (int i = 0; i < pts.Count; i++) {
                                        if (i == 0) {
                                            // first in points
                                            context.BeginFigure(pts[0], true, false);
                                        } else {
                                            context.LineTo(pts[i], true, true);
                                        }
                                    }
                                }
                                // A clone of the geometry is assigned to path.Data.
                                path.Data = g.Clone();
                            }
                            path.StrokeThickness = temp.LineThickness = ToolBase.Self.LineThickness;
                            if (temp.Tool == Tool.Arrow) {
                                path.Fill = ToolBase.Self.LineBrush;
                            } else {
                                path.Stroke = ToolBase.Self.LineBrush;
                            }
                        }
                        if (item is DrawText) {
                            DrawText temp = item as DrawText;
                            //记录操作信息
                            UndoManager.Self.AddSizeColor(temp.Name, null, temp.FontSize, "", temp.Foreground);
                            temp.SelectColor = AppUI.Self.SelectColor;
                            temp._TextBox.Foreground = ToolBase.Self.LineBrush;
                            temp._TextBox.FontSize = ToolBase.Self.FontSize;
                        }
                        // The item's z-order is reset to the value DrawAreaView assigns it.
                        Panel.SetZIndex((item as FrameworkElement), DrawAreaView.GetZIndex(item as FrameworkElement));
                    }
                }
            }
        }

        /// <summary>
        /// 撤销修改子元素的颜色、大小
        /// </summary>
        public void UndoItemSizeColor(string name, Object data)
        {
            // Restores the values AddSizeColor recorded, read from a dictionary with "color",
            // "size" and (for paths) "data" keys. Colors are parsed from their string form, and
            // sizes with the current culture. An unknown name does nothing.
            DrawCanvas canvas = MainCanvas;
            if (canvas is not null) {
                Object ui = canvas.FindName(name);
                if (ui is null) { return; }
                Dictionary<string, Object> info = data as Dictionary<string, Object>;
                if (ui is DrawItem) {
                    Shape shape = (ui as DrawItem).Content as Shape;
                    shape.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(info["color"].ToString()));
                    shape.StrokeThickness = double.Parse(info["size"].ToString());
                }
                if (ui is DrawPath) {
                    DrawPath temp = (ui as DrawPath);
                    Path path = temp.Content as Path;
                    // Mirrors DoItemSizeColor: an arrow's color goes back into Fill, any other
                    // path's into Stroke, and the saved geometry is restored as well.
                    if (temp.Tool == Tool.Arrow) {
                        path.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(info["color"].ToString()));
                    } else {
                        path.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(info["color"].ToString()));
                    }
                    path.StrokeThickness = temp.LineThickness = double.Parse(info["size"].ToString());
                    path.Data = info["data"] as Geometry;
                }
                if (ui is DrawText) {
                    DrawText temp = ui as DrawText;
                    temp._TextBox.FontSize = double.Parse(info["size"].ToString());
                    temp._TextBox.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(info["color"].ToString()));
                }
            }
        }

        /// <summary>
        /// 点选拖动子元素时, 更改子元素位置
        /// </summary>
        /// <param name="point"></param>
        private void DoItemMove(Point point)
        {
            // Ignores moves when no press is recorded, or when the press was outside the
            // selection.
            if ((downPoint.X == -100 && downPoint.Y == -100)
                || (downPoint.X < AppUI.Self.MaskLeftWidth || downPoint.X > AppUI.Self.MaskLeftWidth + this.DrawAreaView.Width
                    || downPoint.Y < AppUI.Self.MaskTopHeight || downPoint.Y > AppUI.Self.MaskTopHeight + this.DrawAreaView.Height)) {
                return;
            }
            if (this.EnableEditChild) {
                // The first move after a press only picks the first selected text, shape or path
                // in canvas child order; actual movement starts on the next move.
                if (this.MoveItem is null) {
                    for (int i = 0; i < MainCanvas.Children.Count; i++) {
                        if ((MainCanvas.Children[i] is DrawText && (MainCanvas.Children[i] as DrawText).IsSelected)
                            || (MainCanvas.Children[i] is DrawItem && (MainCanvas.Children[i] as DrawItem).IsSelected)
                            || (MainCanvas.Children[i] is DrawPath && (MainCanvas.Children[i] as DrawPath).IsSelected)) {
                            this.MoveItem = MainCanvas.Children[i];
                            return;
                        }
                    }
                    return;
                }
                UpdateChildLoc(point, ChildRect);
            }
        }

        /// <summary>
        /// 移动子元素，更改子元素位置到预期位置
        /// </summary>
        private void UpdateChildLoc(Point nowPoint, Rect itemRect)
        {
            // Moves the item by the cursor delta since the press, starting from ChildRect. It then
            // clamps the item inside DrawAreaView, between 0 and ActualWidth-1 and between 0 and
            // ActualHeight-1.
            if (this.OpChild == Operate.Zoom || this.OpChild == Operate.SizeColor) {
                return;
            }
            double incX = nowPoint.X - this.downChild.X, incY = nowPoint.Y - this.downChild.Y;
            double ItemLeft = itemRect.X + incX, ItemTop = itemRect.Y + incY;
            double MinX = 0, MinY = 0;
            double MaxX = MinX + Entity().DrawAreaView.ActualWidth - 1,
                MaxY = MinY + Entity().DrawAreaView.ActualHeight - 1;
            // A click with no movement leaves OpChild unchanged, so no Move undo is recorded on
            // release.
            if (incX == 0 && incY == 0) {
                return;
            }
            Rect rect = new Rect(0, 0, 0, 0);
            if (this.MoveItem is DrawPath) {
                rect = ((this.MoveItem as DrawPath).Content as Path).Data.Bounds;
            }
            // Paths are offset by their geometry bounds, because drawn content may start inside
            // the element box. For example, with ActualWidth 301 MaxX is 300, and an item 50 wide
            // dragged to 260 is pulled back to 300-50-1 = 249.
            if (ItemLeft + rect.X < MinX) {
                ItemLeft = MinX - rect.X + 1;
            }
            if (ItemLeft + itemRect.Width > MaxX) {
                ItemLeft = MaxX - itemRect.Width - 1;
            }
            if (ItemTop + rect.Y < MinY) {
                ItemTop = MinY - rect.Y + 1;
            }
            if (ItemTop + itemRect.Height > MaxY) {
                ItemTop = MaxY - itemRect.Height - 1;
            }
            Canvas.SetLeft(this.MoveItem, ItemLeft);
            Canvas.SetTop(MoveItem, ItemTop);
            OpChild = Operate.Move;
        }

        /// <summary>
        /// 撤销移动
        /// </summary>
        public void UndoItemMove(string name, object father, Point point)
        {
            // Clears the selection and puts back the recorded position. UpdateEle then shifts the
            // element by how far the selection moved since the record, and its bounds are
            // refreshed.
            FrameworkElement ele = MainCanvas.FindName(name) as FrameworkElement;
            if (ele is not null) {
                ClearSelectState();
                Canvas.SetLeft(ele, point.X);
                Canvas.SetTop(ele, point.Y);
                UpdateEle(father, ele);
                UpdateChildLimitList(name);
            }
        }

        /// <summary>
        /// 撤销缩放 
        /// </summary>
        public void UndoItemZoom(string name, object father, object data)
        {
            // Restores size, position and (for paths) geometry from the "rect" and "data" entries.
            // The item is deselected, and for shapes the inner Shape is resized to match the
            // container.
            FrameworkElement ele = MainCanvas.FindName(name) as FrameworkElement;
            if (ele is not null) {
                var info = data as Dictionary<string, Object>;
                Rect rect = (Rect)info["rect"];
                ele.Width = rect.Width;
                ele.Height = rect.Height;
                Canvas.SetLeft(ele, rect.X);
                Canvas.SetTop(ele, rect.Y);
                if (ele is DrawItem) {
                    ((ele as DrawItem).IsSelected) = false;
                    Shape temp = (Shape)(ele as DrawItem).Content;
                    temp.Width = ele.Width;
                    temp.Height = ele.Height;
                }
                if (ele is DrawPath) {
                    ((ele as DrawPath).IsSelected) = false;
                    ((ele as DrawPath).Content as Path).Data = (Geometry)info["data"];
                }
                UpdateEle(father, ele);
                UpdateChildLimitList(name);
            }
        }
        #endregion
        #endregion

        #region service 用于外部调用
        public void ClearSelectState()
        {
            MainCanvas.ClearItem();
        }

        public void SetSelectedState(Rect rect)
        {//选中子元素的状态
            // Called when an annotation becomes selected. Its rect is the origin for the next
            // drag, MoveItem is cleared so DoItemMove picks the item again, and the active text
            // reference is dropped.
            this.EnableEditChild = true;
            ChildRect = rect;
            MoveItem = null;
            OpChild = Operate.Null;
            DrawAreaView._Text = null;
        }

        /// <summary>
        /// 根据名称更新附属控件的数据
        /// </summary>
        public void UpdateChildLimitList(string name)
        {
            // Recomputes the bounds of every DrawList entry with this name; nothing happens if the
            // name no longer resolves.
            FrameworkElement ele = MainCanvas.FindName(name) as FrameworkElement;
            if (ele is null) { return; }
            for (int i = 0; i < this.DrawList.Count; i++) {
                if (this.DrawList[i].Name == name) {
                    SetEleLimit(i, ele);
                }
            }
        }

        /// <summary>
        /// 搜索附属控件的唯一值
        /// </summary>
        public int GetLimitIndex(int index, string name)
        {
            // Uses the given index when its entry already has this name, and otherwise searches by
            // name. A start index outside the list returns -1 even if the name exists; for
            // example, index 5 with 3 entries gives -1.
            if (index >= this.DrawList.Count || index < 0) {
                return -1;
            }
            if (this.DrawList[index].Name != name) {
                index = -1;
                for (int i = 0; i < this.DrawList.Count; i++) {
                    if (this.DrawList[i].Name == name) {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// 设置附属控件的范围
        /// </summary>
        public void SetEleLimit(int index, FrameworkElement ele)
        {
            // Out-of-range indexes, including GetLimitIndex's -1, are ignored.
            if (index >= this.DrawList.Count || index < 0) {
                return;
            }
            if (ele is DrawPath) {
                DrawPath temp = ele as DrawPath;
                // For a path, left and top add the geometry bounds offset, while right and bottom
                // come from the item's own location rectangle.
                Rect rect = (temp.Content as Path).Data.Bounds;
                Rect loc = temp.GetItemLoc();
                this.DrawList[index].Limit = new Limit(loc.Left + rect.X, loc.Top + rect.Y,
                    loc.Left + loc.Width,
                    loc.Top + loc.Height);
            } else {
                // Other elements use their canvas position plus their rendered size.
                this.DrawList[index].Limit = new Limit(Canvas.GetLeft(ele), Canvas.GetTop(ele),
                    Canvas.GetLeft(ele) + ele.ActualWidth,
                    Canvas.GetTop(ele) + ele.ActualHeight);
            }
        }

        public void SetListLimit(int index, FrameworkElement ele)
        {
            // GetLimitIndex is tried at the given index first and falls back to a search by name.
            SetEleLimit(GetLimitIndex(index, ele.Name), ele);
        }

        /// <summary>
        /// 删除元素的范围
        /// </summary>
        public void DeleteChildLimit(FrameworkElement ele)
        {
            if (ele is null) { return; }
            // Removes only the first entry with a matching name.
            for (int i = 0; i < this.DrawList.Count; i++) {
                if (this.DrawList[i].Name == ele.Name) {
                    this.DrawList.RemoveAt(i); return;
                }
            }
        }

        /// <summary>
        /// 忘数组重新添加元素的附属范围，重载选区的范围
        /// </summary>
        public void UpdateAreaLimit()
        {
            // DrawAreaView's limit is reset, then extended by each entry in turn; with an empty
            // DrawList only the reset remains.
            DrawAreaView.InitLimit();
            for (int i = 0; i < DrawList.Count; i++) {
                DrawAreaView.ResetLimit(DrawList[i].Limit.Left, DrawList[i].Limit.Top,
                    DrawList[i].Limit.Right, DrawList[i].Limit.Bottom);
            }
        }

        /// <summary>
        /// 更新元素的位置
        /// </summary>
        public void UpdateEle(object father, FrameworkElement ele)
        {
            // The father argument is the selection position stored with the undo record. The
            // element is shifted by that position minus the current one: recorded (100,50) against
            // current (120,50) gives offx -20, so the element moves 20 left and keeps its top.
            Point point = (Point)father;
            double offx = point.X - Canvas.GetLeft(DrawAreaView);
            double offy = point.Y - Canvas.GetTop(DrawAreaView);
            double left = Canvas.GetLeft(ele) + offx;
            double top = Canvas.GetTop(ele) + offy;
            if (point.X != Canvas.GetLeft(DrawAreaView)) {
                Canvas.SetLeft(ele, left);
            }
            if (point.Y != Canvas.GetTop(DrawAreaView)) {
                Canvas.SetTop(ele, top);
            }
        }

        public void UpdateEleLimit(object father, object control, out FrameworkElement ele, out Limit limit)
        {
            // A null control returns a null element and an empty Limit. Otherwise the element is
            // shifted like in UpdateEle and its bounds are built from the shifted position.
            ele = (FrameworkElement)control;
            limit = new Limit();
            if (ele is null) { return; }
            Point point = (Point)father;
            double offx = point.X - Canvas.GetLeft(DrawAreaView);
            double offy = point.Y - Canvas.GetTop(DrawAreaView);
            double left = Canvas.GetLeft(ele) + offx;
            double top = Canvas.GetTop(ele) + offy;
            double right = left + ele.ActualWidth;
            double bottom = top + ele.ActualHeight;
            if (point.X != Canvas.GetLeft(DrawAreaView)) {
                Canvas.SetLeft(ele, left);
            }
            if (point.Y != Canvas.GetTop(DrawAreaView)) {
                Canvas.SetTop(ele, top);
            }
            // For a path, the bounds are narrowed to the geometry: its offset is added to left and
            // top, and its width and height replace the element size.
            if (ele is DrawPath) {
                Rect rect = ((ele as DrawPath).Content as Path).Data.Bounds;
                left += rect.X;
                top += rect.Y;
                right = left + rect.Width;
                bottom = top + rect.Height;
            }
            limit = new Limit(left, top, right, bottom);
        }
        #endregion

        #region 确认button
        public void OnUndo()
        {
            undoManager.OnUndo();
        }

        public void OnCancel()
        {
            // Hides the overlay; in OCR mode it also broadcasts 8023.
            HideMain();
            if (AppUI.Self.OcrState) {
                App.radioEvent(8023, null);
            }
        }

        public void OnOK()
        {//点击OK按钮
            // Editing is turned off first so stray input cannot change the region. In OCR mode the
            // click goes to OnOcr instead of the clipboard.
            canEdit = false;
            if (AppUI.Self.OcrState) {
                OnOcr(); return;
            }
            Hidden();
            // Region position and size are read on the UI thread before the worker starts, because
            // the worker thread cannot touch WPF elements.
            double x = Canvas.GetLeft(this.DrawAreaView);
            double y = Canvas.GetTop(this.DrawAreaView);
            int width = (int)this.DrawAreaView.ActualWidth, height = (int)this.DrawAreaView.ActualHeight;
            // The worker waits briefly after Hidden before grabbing the region. It then copies the
            // image to the clipboard and hides the overlay even if the grab failed.
            Thread thread = new Thread(() => {
                Thread.Sleep(40);
                try {
                    BitmapSource bit = PrtscUtil.GetBitmapSource(x, y, width, height);
                    if (bit != null) {
                        Clipboard.SetImage(bit);
                    }
                } catch (Exception err) {
                    App.Debug("[PRTSC OK EXCEPTION]" + err.Message);
                }
                HideMain();
            }) { IsBackground = true };
            // The clipboard needs an STA thread, so the worker's apartment is set before Start.
            thread.TrySetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public void OnSave()
        {//点击保存按钮
            canEdit = false;
            // The default file name ends with a timestamp in "yyyyMMddhhmmss" form (12-hour
            // clock), and only PNG is offered.
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog() {
                FileName = "小爱鼠标截图_" + DateTime.Now.ToString("yyyyMMddhhmmss"), Filter = "png|*.png",
                AddExtension = true, RestoreDirectory = true
            };
            // The dialog is modal. If it is cancelled, editing is turned back on and the selection
            // stays as it was.
            if (sfd.ShowDialog() == true) {
                Hidden();
                double x = Canvas.GetLeft(this.DrawAreaView);
                double y = Canvas.GetTop(this.DrawAreaView);
                int width = (int)this.DrawAreaView.ActualWidth, height = (int)this.DrawAreaView.ActualHeight;
                new Thread(() => {
                    Thread.Sleep(50);
                    try {
                        BitmapSource bit = PrtscUtil.GetBitmapSource(x, y, width, height);
                        if (bit != null) {
                            PrtscUtil.SaveToPng(bit, sfd.FileName);
                        }
                    } catch (Exception err) {
                        App.Debug("[PRTSC SAVE EXCEPTION]" + err.Message);
                    }
                    HideMain();
                }) { IsBackground = true }.Start();
            } else {
                canEdit = true;
            }
        }

        public void OnOcr()
        {
            canEdit = false;
            Hidden();
            double x = Canvas.GetLeft(this.DrawAreaView);
            double y = Canvas.GetTop(this.DrawAreaView);
            int width = (int)this.DrawAreaView.ActualWidth, height = (int)this.DrawAreaView.ActualHeight;
            // Broadcasts 8018 with the region as a bitmap from PrtscUtil.GetBitmap, then hides the
            // overlay.
            new Thread(() => {
                Thread.Sleep(40);
                App.radioEvent(8018, PrtscUtil.GetBitmap(x, y, width, height));
                HideMain();
            }) { IsBackground = true }.Start();
        }

        public void OnSetting()
        {
            // Hides the overlay, ensures the PageXiaoAi instance exists, then broadcasts 7024 with
            // 580.
            HideMain();
            PageXiaoAi.Entity();
            App.radioEvent(7024, 580);
        }
        #endregion

        /// <summary>
        /// 根据鼠标移动更新binduingar长宽和各个mask的数据
        /// </summary>
        private void UpdateDrawLoc(Point point)
        {//拖动大小的location已经被锁死在鼠标的左键按下的坐标，所以，
            // The drag is anchored at oldLoc. The region's left and top are the smaller of anchor
            // and cursor, and its size is the absolute delta. With screen width 1920 and anchor
            // 100, a cursor at 300 gives left 100, width 200 and right mask 1620; a cursor at 40
            // gives left 40, width 60 and right mask 1820.
            if (point.X == this.oldLoc.X && point.Y == this.oldLoc.Y) {
                // With the cursor back on the anchor, the last snapped SelectArea is redrawn
                // instead.
                UpdateArea(); return;
            }
            double incX = point.X - this.oldLoc.X;
            double incY = point.Y - this.oldLoc.Y;
            double left = point.X, top = point.Y;
            double right = ScreenUtil.ScreenWidth - left, bottom = ScreenUtil.ScreenHeight - top;
            if (this.DrawAreaView.Visibility == Visibility.Collapsed) {
                this.DrawAreaView.Visibility = Visibility.Visible;
            }
            if (incX < 0) {
                right += incX;
            } else if (incX == 0) {
                incX = 1.0f;
                right -= incX;
            } else {
                left = this.oldLoc.X;
            }
            if (incY < 0) {
                bottom += incY;
            } else if (incY == 0) {
                incY = 1.0f;
                bottom -= incY;
            } else {
                top = this.oldLoc.Y;
            }
            AppUI.Self.MaskBottomHeight = bottom;
            AppUI.Self.MaskRightWidth = right;
            AppUI.Self.MaskLeftWidth = left;
            AppUI.Self.MaskTopHeight = top;
            Canvas.SetLeft(this.DrawAreaView, left);
            Canvas.SetTop(this.DrawAreaView, top);
            AppUI.Self.MaskTopWidth = Math.Abs(incX);
            this.DrawAreaView.Width = Math.Abs(incX);
            this.DrawAreaView.Height = Math.Abs(incY);
            AppUI.Self.MaxHeight = Math.Abs(incY);
        }

        public void UpdateSizeInfo()
        {
            // The size label sits 30 above the region when there are more than 40 units of room,
            // and is pushed left so it does not cross the screen's right edge. Otherwise it sits 5
            // units inside the region's top-left corner.
            double left = Canvas.GetLeft(this.DrawAreaView);
            double top = Canvas.GetTop(this.DrawAreaView);
            left = top > 40 ? (left + this.ShowSize.ActualWidth + 5) > ScreenUtil.ScreenWidth ? ScreenUtil.ScreenWidth - this.ShowSize.ActualWidth - 5 : left
                : left + 5;
            top = top > 40 ? top - 30 : top + 5;
            AppUI.Self.SizeLeft = left;
            AppUI.Self.SizeTop = top;
            // The label shows physical pixels: a 200 by 100 region at scale 1.5 reads "300 * 150".
            ShowSize.Text = ((int)(this.DrawAreaView.Width * ScreenUtil.ScreenScale)).ToString() + " * "
                + ((int)(this.DrawAreaView.Height * ScreenUtil.ScreenScale)).ToString();
        }

        /// <summary>
        /// 初始化放大镜图片的宽高和图片内容
        /// </summary>
        public void InitMagnifier(BitmapSource bit)
        {
            this.MagnifierImg.Source = bit;
            // The magnifier image is the full screenshot scaled up by Magnification.
            this.MagnifierImg.Width = ScreenUtil.ScreenWidth * Magnification;
            this.MagnifierImg.Height = ScreenUtil.ScreenHeight * Magnification;
        }

        /// <summary>
        /// 设置放大镜里的图像的坐标
        /// </summary>
        public void SetMagnifierImgLoc(Point point)
        {
            // Shifts the enlarged image so the area around the cursor shows in the magnifier. With
            // rate 1, the point (100,100) gives left -246 and top -255.
            double rate = this.Magnifier.Width / this.Magnifier.Width;
            double pointX = point.X - 3 * 6;
            double pointY = point.Y - 3 * 5;
            double left = -pointX * rate * 3;
            double top = -pointY * rate * 3;
            MagnifierImg.SetValue(Canvas.LeftProperty, left);
            MagnifierImg.SetValue(Canvas.TopProperty, top);
        }

        /// <summary>
        /// 更新放大镜的数据和ui
        /// </summary>
        public void UpdateMagnifierLoc(Point point)
        {
            // The magnifier sits 20 to the right of the cursor and flips to the left side when it
            // would pass the right edge. Vertically it sits 30 below, or flips 20 above near the
            // bottom.
            if ((point.X + Magnifier.ActualWidth + 20) > ScreenUtil.ScreenWidth) {
                AppUI.Self.MagnifierLeft = point.X - Magnifier.ActualWidth - 20;
            } else {
                AppUI.Self.MagnifierLeft = point.X + 20;
            }
            if ((point.Y + Magnifier.ActualHeight + 20) > ScreenUtil.ScreenHeight) {
                AppUI.Self.MagnifierTop = point.Y - Magnifier.ActualHeight - 20;
            } else {
                AppUI.Self.MagnifierTop = point.Y + 30;
            }
            SetMagnifierImgLoc(point);
            // Size and color are read at the cursor's physical pixel; the color is sampled from
            // bim.
            AppUI.Self.SizeShow = PrtscUtil.GetSize((int)(point.X * ScreenUtil.ScreenScale), (int)(point.Y * ScreenUtil.ScreenScale));
            AppUI.Self.RGB = PrtscUtil.GetHexColor(bim, (int)(point.X * ScreenUtil.ScreenScale),
                (int)(point.Y * ScreenUtil.ScreenScale));
        }

        public void UpdateArea()
        {//MASK的位置
            // Converts SelectArea from physical pixels to window units, truncating left and top to
            // whole numbers. It clamps the region to the screen and sizes the four masks around
            // it. For example, (300,150,600,450) at scale 1.5 on a 1280x720 screen gives left 200,
            // top 100, size 400x300, right mask 680 and bottom mask 320.
            double left = (int)(this.SelectArea.X / ScreenUtil.ScreenScale);
            double top = (int)(this.SelectArea.Y / ScreenUtil.ScreenScale);
            double width = (this.SelectArea.Width / ScreenUtil.ScreenScale);
            double height = (this.SelectArea.Height / ScreenUtil.ScreenScale);
            double ScreenWidth = ScreenUtil.ScreenWidth, ScreenHeight = ScreenUtil.ScreenHeight;
            if (left < 0) {
                left = 0;
            } else if (left > ScreenWidth) {
                left = (int)ScreenWidth;
            }
            if (top < 0) {
                top = 0;
            } else if (top > ScreenHeight) {
                top = (int)ScreenHeight;
            }
            if (width > ScreenWidth - left) {
                width = ScreenWidth - left;
            }
            if (height > ScreenHeight - top) {
                height = ScreenHeight - top;
            }
            AppUI.Self.MaskLeftWidth = left;
            AppUI.Self.MaskRightWidth = ScreenWidth - left - width;
            AppUI.Self.MaskTopHeight = top;
            AppUI.Self.MaskTopWidth = width;
            AppUI.Self.MaskBottomHeight = ScreenHeight - top - height;
            this.DrawAreaView.Width = width;
            this.DrawAreaView.Height = height;
            this.DrawAreaView.Visibility = Visibility.Visible;
            Canvas.SetLeft(this.DrawAreaView, left);
            Canvas.SetTop(this.DrawAreaView, top);
        }

        private System.Drawing.Rectangle GetSelectRect(System.Drawing.Point point)
        {
            // The first window containing the point becomes the candidate. Any later containing
            // window replaces it if it lies fully inside the candidate and shares its top parent,
            // which narrows the choice to the innermost match. When no window contains the point,
            // the previous _winForm's rectangle is returned.
            bool first = true;
            foreach (WinForm win in this.winFormList) {
                if (win.Rect.Contains(point)) {
                    if (first) {
                        first = false;
                        this._winForm = win;
                    }
                    if (this._winForm.Rect.Contains(win.Rect)
                        && this._winForm.ParentHandle == win.ParentHandle) {
                        this._winForm = win;
                    }
                }
            }
            return this._winForm.Rect;
        }

        private void GetWinRectList()
        {
            // The list is rebuilt from scratch. For each visible top-level window, its visible
            // children are added before the window itself.
            this.winFormList = new List<WinForm>();
            Win32Utils.EnumWindows(this.EnumWinProc, 0);
        }

        private bool EnumWinProc(int hWnd, int lParam)
        {
            IntPtr ptr = new IntPtr(hWnd);
            // Invisible and minimized windows and this overlay's own handle are skipped, so the
            // overlay never snaps to itself.
            if (Win32Utils.IsWindowVisible(ptr)
                && !Win32Utils.IsIconic(ptr)
                && ptr != new System.Windows.Interop.WindowInteropHelper(this).Handle) {
                Win32Utils.EnumChildWindows(ptr, this.EnumChildWinProc, IntPtr.Zero);
                RECT rect = new RECT();
                Win32Utils.GetWindowRect(ptr, ref rect);
                IntPtr top = Win32Utils.GetTopParent(ptr);
                this.winFormList.Add(new WinForm(ptr, top, rect.Left, rect.Top, rect.Right, rect.Bottom));
            }
            return true;
        }

        /// <summary>
        /// 获取屏幕内的可视化子窗口位置
        /// </summary>
        private bool EnumChildWinProc(int hWnd, int lParam)
        {
            // Child windows are checked only for visibility. Returning true keeps the enumeration
            // going.
            IntPtr ptr = new IntPtr(hWnd);
            if (Win32Utils.IsWindowVisible(ptr)) {
                RECT rect = new RECT();
                Win32Utils.GetWindowRect(ptr, ref rect);
                IntPtr top = Win32Utils.GetTopParent(ptr);
                this.winFormList.Add(new WinForm(ptr, top, rect.Left, rect.Top, rect.Right, rect.Bottom));
            }
            return true;
        }

        /// <summary>
        /// 综合截图特殊截图方法,后续可增加更多类型
        /// </summary> 
        private void GetWinRectAppoint(string value)
        {
            Win32Utils.EnumWindows(this.EnumAppointWinProc, 0);
        }

        public bool EnumAppointWinProc(int hWnd, int lParam)
        {
            IntPtr ptr = new IntPtr(hWnd);
            // Matches visible windows whose title, read into a 256-character buffer, contains this
            // fixed text. Each match is restored and brought to the foreground, and SelectArea is
            // set to its screen rectangle, so the last match enumerated wins.
            string strText = "微信";
            if (Win32Utils.IsWindowVisible(ptr)
               && ptr != new System.Windows.Interop.WindowInteropHelper(this).Handle) {
                RECT rect = new RECT();
                Win32Utils.GetWindowRect(ptr, ref rect);
                Win32Utils.GetTopParent(ptr);
                System.Text.StringBuilder strWindowText = new System.Text.StringBuilder(256);
                Win32Utils.GetWindowText(ptr, strWindowText, strWindowText.Capacity);
                if (strWindowText != null && strWindowText.ToString().Contains(strText)) {

                    Win32Utils.ShowWindowAsync(ptr, 9);//9 还原并激活窗体
                    Win32Utils.SetForegroundWindow(ptr);
                    this.SelectArea = new System.Drawing.Rectangle(rect.Left, rect.Top,
                       rect.Right- rect.Left, rect.Bottom - rect.Top);
                }
            }
            return true;
        }

        /// <summary>
        /// 判断是否开启附属截图事件（文本样式、绘画样式影响切换逻辑）
        /// </summary>
        public bool HasChild()
        {
            // True once any annotation is registered. OnMouseRightUp uses it to block leaving
            // capture mode while drawings exist.
            return this.DrawList.Count > 0;
        }


        /// <summary>
        /// 更换截图类型
        /// </summary> 
        public void GetWindow(int evt, object obj)
        {
            // A null mode is treated as an empty string. Any value other than "FULL_SCREEN" just
            // enumerates windows for hover-snapping.
            if (obj == null) {
                obj = "";
            }
            switch ((string)obj) {

                case "FULL_SCREEN":
                    // Full-screen mode skips hover selection entirely: the whole screen, in
                    // physical pixels, becomes the locked region. Windows are still enumerated so
                    // a later right-click can return to snapping.
                    this.IsMouseDown = false;
                    this.IsCapture = true;
                    GetWinRectList();//右键回到选窗口时要用
                    this.SelectArea = new System.Drawing.Rectangle(0, 0, (int)(ScreenUtil.ScreenWidth * ScreenUtil.ScreenScale), (int)(ScreenUtil.ScreenHeight * ScreenUtil.ScreenScale));
                    UpdateArea();
                    if (this.DrawAreaView.ZoomThumbVisibility != Visibility.Visible) {
                        this.DrawAreaView.ZoomThumbVisibility = Visibility.Visible;
                    }
                    DrawArea.Self.Direction = Direction.Move;
                    ToolsBar.Self.UpdateToolBarLoc(new Point(ScreenUtil.ScreenWidth, ScreenUtil.ScreenHeight));

                    UpdateSizeInfo();
                    AppUI.Self.FrameMode = 3;
                    break;
                default:
                    GetWinRectList();//综合截图
                    break;
            }
        }

        public void ShowMain(int evt, object obj)
        {
            // Everything runs on the dispatcher. The window list and selection are prepared first,
            // and the full screen is grabbed before the overlay is shown. If the grab fails, 6003
            // is broadcast with a message, and the window stays hidden with isShow still false.
            if (isShow) { return; }

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => {
                GetWindow(evt, obj);
                BitmapSource bit = null;
                PrtscUtil.GetFullBitmapSource(out this.bim, out bit);
                if (this.bim is null || bit is null) {
                    App.radioEvent(6003, "截图服务异常，请稍后再试！");
                    return;
                }
                this.Show();
                isShow = true;
                canEdit = true;
                //生成截屏图片
                this.Background = new ImageBrush(bit);
                // OCR mode is on only when the mode string is exactly "OCR"; OK and Cancel branch
                // on it later.
                AppUI.Self.OcrState = obj is not null && ((string)obj == "OCR");
                InitMagnifier(bit);
                this.Width = ScreenUtil.ScreenWidth;
                this.Height = ScreenUtil.ScreenHeight;
                this.Left = this.Top = 0;
                this.Focus();
                this.Activate();
                App.radioEvent(8022, true);
            }));
        }

        public void HideMain()
        {
            // Does nothing when already hidden. Clear runs right away; the actual Hide happens
            // about 50 ms later on the dispatcher, at Send priority. isShow stays true until then,
            // so ShowMain rejects requests in that gap.
            if (!isShow) { return; }
            canEdit = false;
            Clear();
            new Thread(() => {
                Thread.Sleep(50);
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() => {
                    this.Hide();
                    isShow = false;
                    App.radioEvent(8022, false);
                }));
            }).Start();
        }

        public void CloseMain()
        {
            // Closing is marshalled to the dispatcher so the call works from any thread.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => {
                this.Close();
            }));
        }

        private void Hidden()
        {
            // Removes selection handles and zoom thumbs and sets FrameMode 0 before the region is
            // grabbed.
            this.ClearSelectState();
            this.DrawAreaView.ZoomThumbVisibility = Visibility.Collapsed;
            AppUI.Self.FrameMode = 0;
        }

        public void MainInit()
        {
            // Resets the naming counter, mode flags and DrawList, but leaves the canvas children
            // alone; ClearDraw removes those.
            this.num = 1;
            this.IsMouseDown = false;//拖动大小或者按键监听
            this.IsCapture = false;//截图操作状态
            this.EnableEditChild = false;//是否允许编辑附属控件
            this.DrawList.Clear();
            this.OpChild = Operate.Null;
        }

        private void Clear()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => {
                // Parks the window off-screen at zero size, as in the constructor. It then resets
                // tools, UI state, flags, the draw area, annotations, the window list and undo
                // history, and disposes the screenshot bitmap before forcing a collection.
                this.Left = this.Top = 10000000;
                this.Width = this.Height = 0;
                SizeColorBar.Self.Selected = Tool.Null;
                ToolBase.Self.Clear();
                AppUI.Self.Init();
                MainInit();
                this.DrawAreaView.Init();
                ClearDraw();
                this.winFormList?.Clear();
                this.undoManager.Clear();
                this.bim.Dispose();
                GC.Collect();
            }));
        }

        public void ClearDraw()
        {
            // Every child whose name still resolves is unregistered before the children are
            // cleared. Because num restarts at 1, the same Draw_n names are reused in the next
            // session.
            for (int i = 0; i < this.MainCanvas.Children.Count; i++) {//清空附属控件，画布
                FrameworkElement ui = (FrameworkElement)this.MainCanvas.Children[i];
                if (this.MainCanvas.FindName(ui.Name) is not null) {
                    this.MainCanvas.UnregisterName(ui.Name);
                }
            }
            this.MainCanvas.Children.Clear();
        }
    }
}
