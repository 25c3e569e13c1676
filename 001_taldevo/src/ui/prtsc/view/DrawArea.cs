/*
 * A screenshot selection region that moves and resizes itself through Thumb drag events. When a
 * drawing tool is chosen, drags inside it draw rectangles, ellipses, arrows, pen strokes or text
 * boxes instead. Drag start records the region's rectangle and the mouse point, and takes a
 * Direction from the ThumbZoom that raised the event. Drag delta then moves the region, moves one
 * or two of its edges, or grows a temporary shape. Drag completion wraps that shape in a DrawItem
 * or DrawPath and resets Direction to Null. Every move or resize rewrites the mask sizes on
 * AppUI.Self, and Limit holds the outer bounds of drawn items so the region cannot cut through
 * them.
 */
using taldevo.ui.prtsc.view;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace taldevo.ui.prtsc.view {
    public class DrawArea    : ContentControl {
        /// <summary>
        /// Mouse position relative to this control, taken at drag start. Shapes, arrows and pen
        /// strokes are anchored here, and DrawText may pull it inward so a new text box fits inside
        /// the control.
        /// </summary>
        public  Point                downPoint;
        /// <summary>
        /// Vertices of the path being drawn. An arrow rebuilds the list on each delta, while the
        /// pen appends one point per delta. It is set to null when the path is committed.
        /// </summary>
        private List<Point>          arrowPoints;
        /// <summary>
        /// Canvas position and size of the region at drag start. Edge resizing measures the new
        /// edge against this snapshot, not against the size changed by earlier delta events.
        /// </summary>
        public  Rect                 oldRect;
        /// <summary>
        /// In-progress shape for the rectangle tool. It exists only between the first delta and
        /// drag completion, which hands it to AddDrawItem and nulls it. The ellipse, pen and arrow
        /// fields below follow the same pattern.
        /// </summary>
        private Rectangle            _Rectangle;
        private Ellipse              _Ellipse;
        private Path                 _Pen;
        private Path                 _Arrow;
        /// <summary>
        /// Text box being edited. While it is non-null, edge-resize deltas are ignored, and the
        /// next Move drag start closes it through DrawText.
        /// </summary>
        public  DrawText             _Text;
        /// <summary>
        /// Canvas position where the current pen or arrow Path was placed. AddDrawPath uses it as
        /// the wrapper's location, because the path geometry is relative to it.
        /// </summary>
        private Point                StartArrow;
        /// <summary>
        /// Z-order given to every new shape. GetZIndex moves it past an item brought to the front,
        /// so later shapes stack above that item.
        /// </summary>
        public  int                  ZIndex = 0;
        /// <summary>
        /// One StreamGeometry reused for every arrow and pen redraw. Each Open replaces its
        /// content, so a Path always receives a clone and never the shared instance.
        /// </summary>
        private StreamGeometry       geometry   = new StreamGeometry();

        #region DependencyProperty
        // 鼠标移动到这个控件上时显示的鼠标光标
        public static readonly DependencyProperty MoveCursorProperty = DependencyProperty.Register("MoveCursor", typeof(Cursor), typeof(DrawArea), new PropertyMetadata(Cursors.SizeAll, new PropertyChangedCallback(OnMoveCursorPropertyChanged)));
        /// <summary>
        /// Cursor shown over the control, SizeAll by default. A Move drag with an unrecognised tool
        /// sets it to Arrow.
        /// </summary>
        public Cursor MoveCursor
        {
            get { return (Cursor)GetValue(MoveCursorProperty); }
            set { SetValue(MoveCursorProperty, value); }
        }

        /// <summary>
        /// Forwards the change to the instance hook, which does nothing.
        /// </summary>
        private static void OnMoveCursorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is DrawArea)
            {
                (obj as DrawArea).OnMoveCursorValueChanged();
            }
        }

        protected void OnMoveCursorValueChanged()
        {
        }
        #endregion

        /// <summary>
        /// Backing field for Self. It holds the most recently constructed DrawArea, because the
        /// constructor overwrites it.
        /// </summary>
        private static DrawArea _Self = null;

        public static DrawArea Self
        {
            get { return _Self; }
            set { _Self = value; }
        }

        /// <summary>
        /// Overrides the default style key so the template is looked up by the DrawArea type. It
        /// also registers the Limit, Direction and ZoomThumbVisibility properties, with defaults
        /// null, Direction.Null and Visible, before any instance exists.
        /// </summary>
        static DrawArea()
        {   
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawArea), new FrameworkPropertyMetadata(typeof(DrawArea)));

            // 设置移动控件的调节区
            LimitProperty = DependencyProperty.Register("Limit", typeof(Limit), typeof(DrawArea), new PropertyMetadata(null, new PropertyChangedCallback(OnLimitPropertyChanged)));
            DirectionProperty = DependencyProperty.Register("Direction", typeof(Direction), typeof(DrawArea), new PropertyMetadata(Direction.Null, new PropertyChangedCallback(OnDirectionPropertyChanged)));
            ZoomThumbVisibilityProperty = DependencyProperty.Register("ZoomThumbVisibility", typeof(Visibility), typeof(DrawArea), new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnZoomThumbVisibilityPropertyChanged)));
        }

        /// <summary>
        /// Gives the instance a fresh Limit and registers the three Thumb drag handlers with
        /// handledEventsToo set to true. Drags from thumbs inside the template therefore reach this
        /// control even when an inner handler has already marked them handled.
        /// </summary>
        public DrawArea()
        {
            _Self = this;

            Limit = new Limit();

            AddHandler(Thumb.DragStartedEvent,   new DragStartedEventHandler(OnDragStart), true);
            AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(OnDragCompleted), true);
            AddHandler(Thumb.DragDeltaEvent,     new DragDeltaEventHandler(OnDragDelta), true);
        }

        /// <summary>
        /// Resets the control between captures: zero size and z-order, a fresh Limit, and hidden
        /// zoom thumbs. Shape references are dropped without removing anything from the window's
        /// canvas.
        /// </summary>
        public void Init() {
            Limit    = new Limit();
            ZIndex   = 0;
            Width    = 0;
            Height   = 0;

            _Rectangle      = null;
            _Ellipse        = null;
            _Pen            = null;
            _Arrow          = null;
            _Text           = null;
            ZoomThumbVisibility = Visibility.Collapsed;
        }

        // 开始拖动
        private void OnDragStart(object sender, DragStartedEventArgs e) {
            // Logs the starting Direction and the previous downPoint. The new downPoint has not
            // been read yet at this point.
            App.Debug("Drag Start " + Direction.ToString() + "-" + downPoint.ToString());
            try {
                // Turns EnableEditChild off before any early return. The delta and completion
                // handlers return immediately while this flag is set.
                PrtscWindow.Entity().EnableEditChild = false;
                // 不开始？
                if (Direction == Direction.UnStart) {
                    return;
                }
                // 对元素的控制点进行拖动操作，可修改元素的大小（宽和高）。
                Direction = (e.OriginalSource as ThumbZoom).Direction;

                // Snapshot of the region that Left, Right, Top and Bottom measure against during
                // this drag.
                oldRect     = new Rect(Canvas.GetLeft(this), Canvas.GetTop(this), Width, Height);
                downPoint   = Mouse.GetPosition(this);

                // Any Direction other than Move comes from a resize handle, so the window's child
                // operation is set to ZoomFather.
                if (Direction != Direction.Move) {
                    PrtscWindow.Entity().OpChild = Operate.ZoomFather;
                }

                // 缩放模式 点击 双击鼠标左键
                if (SizeColorBar.Self.Selected != Tool.Text) {
                    PrtscWindow.Entity().ClearSelectState();
                }
                // 鼠标没有停留在矩形区 存在文本框时需要执行这个方法
                if (SizeColorBar.Self.Selected != Tool.None && SizeColorBar.Self.Selected == Tool.Text && Direction == Direction.Move) {
                    DrawText();
                }
            } catch (Exception ex) {
                App.Debug("[Draw Start]" + ex.Message);
            }
        }

        // 拖动中
        private void OnDragDelta(object sender, DragDeltaEventArgs e) {
            // 不开始或者任意区域激活中
            if (Direction == Direction.UnStart || PrtscWindow.Entity().EnableEditChild) {
                return;
            }
            try {
                // X偏移
                double X = e.HorizontalChange;
                // Y偏移
                double Y = e.VerticalChange;

                switch (Direction) {
                    case Direction.Null:
                        break;
                    case Direction.Move: 
                        
                        // 矩形移动区 不选中图形工具
                        if (SizeColorBar.Self.Selected == Tool.None) {
                            // FrameMode is 4 while the region moves, 2 while it is resized, and 3
                            // or 5 after completion.
                            AppUI.Self.FrameMode = 4;
                            OnMove(X, Y);
                            PrtscWindow.Entity().UpdateSizeInfo();

                            // The toolbar follows the mouse position relative to the element that
                            // raised the event.
                            ToolsBar.Self.UpdateToolBarLoc(Mouse.GetPosition(e.Source as FrameworkElement));
                        } else {
                            switch (SizeColorBar.Self.Selected) {
                                // Text needs no work during the drag, because its box was created
                                // at drag start.
                                case Tool.Text:
                                    break;
                                case Tool.Rectangle:
                                    DrawRectangle(X, Y);
                                    break;
                                case Tool.Ellipse:
                                    DrawEllipse(X, Y);
                                    break;
                                case Tool.Arrow:
                                    DrawArrow(X, Y);
                                    break;
                                case Tool.Pen:
                                    DrawPen(X, Y);
                                    break;
                                default :
                                    MoveCursor = Cursors.Arrow;
                                    break;
                            }
                            
                        }
                        break;
                    default:
                        // 已经选中了文本工具
                        if (_Text != null) {
                            return;
                        }

                        try {
                            // Edges are chosen by substrings of the Direction name. A corner whose
                            // name contains two edge words adjusts both edges in one event.
                            string name = Direction.ToString();
                            AppUI.Self.FrameMode = 2;

                            // 绘制需要摆放的位置
                            Point loc = (e.Source as FrameworkElement).PointToScreen(Mouse.GetPosition(e.Source as FrameworkElement));
                            loc = new Point(loc.X / ScreenUtil.ScreenScale, loc.Y / ScreenUtil.ScreenScale);

                            // An edge is updated only when its axis changed, so a purely vertical
                            // delta on a corner leaves the horizontal edge alone.
                            if (X != 0) {
                                if (name.Contains("Left")) {
                                    Left(loc);
                                }
                                if (name.Contains("Right")) {
                                    Right(loc);
                                }
                            }

                            if (Y != 0) {
                                if (name.Contains("Top")) {
                                    Top(loc);
                                }
                                if (name.Contains("Bottom")) {
                                    Bottom(loc);
                                }
                            }
                            // The magnifier, size readout and both toolbars follow the dragged
                            // edge.
                            PrtscWindow.Entity().UpdateMagnifierLoc(loc);
                            PrtscWindow.Entity().UpdateSizeInfo();

                            ToolsBar.Self.UpdateToolBarLoc(loc);
                            // 移动属性工具栏
                            SizeColorBar.Self.UpdateSizeColorBarLoc();

                        } catch (Exception ex) {
                            App.Debug("[Draw Delta Change]" + ex.Message);
                        }
                        break;
                }
            } catch (Exception ex) {
                App.Debug("[Draw Delta]" + ex.Message);
            }
        }

        // 拖动完成
        private void OnDragCompleted(object sender, DragCompletedEventArgs e) { 
            // 不开始或者正在编辑图形中
            if (Direction == Direction.UnStart || PrtscWindow.Entity().EnableEditChild) {
                return;
            }
            try {
                // 在Mask中
                if (Direction == Direction.Move && SizeColorBar.Self.Selected != Tool.None) {
                    switch (SizeColorBar.Self.Selected) {
                        case Tool.Text:
                            break;
                        case Tool.Rectangle:
                            if (_Rectangle != null) {
                                AddDrawItem(Tool.Rectangle, _Rectangle);
                                _Rectangle = null;
                            }
                            break;
                        case Tool.Ellipse:
                            if (_Ellipse != null) {
                                AddDrawItem(Tool.Ellipse, _Ellipse);
                                _Ellipse = null;
                            }
                            break;
                        case Tool.Arrow:
                            if (_Arrow != null) {
                                // The shared geometry and point list are emptied so the next
                                // stroke starts clean. The Path keeps its own clone.
                                geometry.Clear();
                                arrowPoints = null;
                                AddDrawPath(Tool.Arrow, _Arrow);
                                _Arrow = null;
                            }
                            break;
                        case Tool.Pen:
                            if (_Pen != null) {
                                geometry.Clear();
                                arrowPoints = null;
                                AddDrawPath(Tool.Pen, _Pen);
                                _Pen = null;
                            }
                            break;
                    }
                }
            } catch (Exception ex) {
                App.Debug("[Draw Completed]" + ex.Message);
            }
            // Runs whether or not a shape was committed. Direction goes back to Null, so the next
            // drag start reads a fresh Direction.
            AppUI.Self.FrameMode = SizeColorBar.Self.Selected == Tool.None ? 3 : 5;
            Direction = Direction.Null;
        }

        // 创建矩形、椭圆
        public void AddDrawItem(Tool tool, object obj) {
            DrawItem item   = new DrawItem(tool);
            Shape    shape  = (Shape)obj;
            item.Content    = obj;
            item.Name       = "Draw_" + PrtscWindow.Entity().num;
            item.Width      = shape.Width;
            item.Height     = shape.Height;
            Canvas.SetLeft(item, Canvas.GetLeft(shape));
            Canvas.SetTop(item, Canvas.GetTop(shape));

            Panel.SetZIndex(item, ZIndex);

            PrtscWindow.Entity().RemoveChild(shape);
            PrtscWindow.Entity().AddChild(item);

            PrtscWindow.Entity().RegisterFirst(item, new Limit(Canvas.GetLeft(item), Canvas.GetTop(item), Canvas.GetLeft(item) + item.Width, Canvas.GetTop(item) + item.Height));
        }

        // 创建曲线
        public void AddDrawPath(Tool tool, object obj) {
            DrawPath item   = new DrawPath(tool);
            Path     path   = (Path)obj;
            var      bounds = path.Data.Bounds;
            item.Name = "Draw_" + PrtscWindow.Entity().num;
            double X = StartArrow.X;
            double Y = StartArrow.Y;
            item.Content = path;
            Canvas.SetLeft(item, X);
            Canvas.SetTop(item, Y);

            Panel.SetZIndex(item, ZIndex);
            PrtscWindow.Entity().RemoveChild(path);
            PrtscWindow.Entity().AddChild(item);

            PrtscWindow.Entity().RegisterFirst(item, new Limit(X + bounds.X, Y + bounds.Y, X + bounds.X + bounds.Width, Y + bounds.Y + bounds.Height));
        }

        // 绘制矩形框
        private void DrawRectangle(double X, double Y) {
            if (_Rectangle == null) {
                _Rectangle = new Rectangle {
                    Fill                = new SolidColorBrush(Colors.Transparent),
                    Stroke              = ToolBase.Self.LineBrush,
                    StrokeThickness     = ToolBase.Self.LineThickness,
                    IsHitTestVisible    = false
                };
                Panel.SetZIndex(_Rectangle, ZIndex);
                PrtscWindow.Entity().AddChild(_Rectangle);
            }

            if (X > 0) {
                // X正向
                Canvas.SetLeft(_Rectangle, downPoint.X);
                _Rectangle.Width = X < this.Width - downPoint.X ? X : this.Width - downPoint.X;
            } else {
                // X反向
                Canvas.SetLeft(_Rectangle, -X < downPoint.X ? downPoint.X + X : 0);
                _Rectangle.Width = -X < downPoint.X ? -X : downPoint.X;
            }

            if (Y > 0) {
                // Y正向
                Canvas.SetTop(_Rectangle, downPoint.Y);
                _Rectangle.Height = Y < this.Height - downPoint.Y ? Y : this.Height - downPoint.Y;
            } else {
                // Y反向
                Canvas.SetTop(_Rectangle, -Y < downPoint.Y ? downPoint.Y + Y : 0);
                _Rectangle.Height = -Y < downPoint.Y ? -Y : downPoint.Y;
            }
        }

        // 绘制椭圆
        private void DrawEllipse(double X, double Y) {
            if (_Ellipse == null) {
                _Ellipse = new Ellipse {
                    Fill                = new SolidColorBrush(Colors.Transparent),
                    Stroke              = ToolBase.Self.LineBrush,
                    StrokeThickness     = ToolBase.Self.LineThickness,
                    IsHitTestVisible    = false
                };
                Panel.SetZIndex(_Ellipse, ZIndex);
                PrtscWindow.Entity().AddChild(_Ellipse);
            }

            if (X > 0) {
                // X正向
                Canvas.SetLeft(_Ellipse, downPoint.X);
                _Ellipse.Width = X < this.Width - downPoint.X ? X : this.Width - downPoint.X;
            } else {
                // X反向
                Canvas.SetLeft(_Ellipse, -X < downPoint.X ? downPoint.X + X : 0);
                _Ellipse.Width = -X < downPoint.X ? -X : downPoint.X;
            }

            if (Y > 0) {
                // Y正向
                Canvas.SetTop(_Ellipse, downPoint.Y);
                _Ellipse.Height = Y < this.Height - downPoint.Y ? Y : this.Height - downPoint.Y;
            } else {
                // Y反向
                Canvas.SetTop(_Ellipse, -Y < downPoint.Y ? downPoint.Y + Y : 0);
                _Ellipse.Height = -Y < downPoint.Y ? -Y : downPoint.Y;
            }
        }

        // 绘制箭头
        private void DrawArrow(double X, double Y) {
            Point origin = new Point(0, 0);

            if (_Arrow == null) {
                _Arrow = new Path {
                    Fill                = ToolBase.Self.LineBrush,
                    StrokeThickness     = ToolBase.Self.LineThickness,
                    Cursor              = Cursors.SizeAll
                };
                Panel.SetZIndex(_Arrow, ZIndex);
                PrtscWindow.Entity().AddChild(_Arrow);

                StartArrow = new Point(downPoint.X, downPoint.Y);

                Canvas.SetLeft(_Arrow, StartArrow.X);
                Canvas.SetTop(_Arrow, StartArrow.Y);
            }

            // The endpoint is clamped to stay 3 units inside the control on every side. With Width
            // 300, downPoint.X 250 and X 80, the maximum is 300 − 250 − 3 = 47, so newPoint.X
            // becomes 47.
            Point newPoint = new Point(origin.X + X, origin.Y + Y);
            // 不超过最小XY
            newPoint.X = newPoint.X < -downPoint.X + 3 ? -downPoint.X + 3 : newPoint.X > this.Width - downPoint.X - 3 ? this.Width - downPoint.X - 3 : newPoint.X;
            newPoint.Y = newPoint.Y < -downPoint.Y + 3 ? -downPoint.Y + 3 : newPoint.Y > this.Height - downPoint.Y - 3 ? this.Height - downPoint.Y - 3 : newPoint.Y;

            // The whole arrow outline is rebuilt on each delta, from the origin to the current
            // endpoint. It is drawn as a filled, unclosed figure using the Fill brush.
            arrowPoints = ToolBase.Self.CreateArrow(origin, newPoint);

            using (StreamGeometryContext ctx = geometry.Open()) {
                for (int i = 0; i < arrowPoints.Count; i++) {
                    if (i == 0) {
                        ctx.BeginFigure(arrowPoints[0], true, false);
                    } else {
                        ctx.LineTo(arrowPoints[i], true, true);
                    }
                }
            }

            // A clone is assigned because the shared geometry is reopened on the next delta.
            _Arrow.Data = geometry.Clone();
        }

        // 绘制画笔
        private void DrawPen(double X, double Y) {
            Point origin = new Point(0, 0);

            if (_Pen == null) {
                _Pen = new Path {
                    Stroke = ToolBase.Self.LineBrush,
                    StrokeThickness = ToolBase.Self.LineThickness,
                    Cursor = Cursors.SizeAll
                };
                arrowPoints = new List<Point> { origin };
                Panel.SetZIndex(_Pen, ZIndex);
                PrtscWindow.Entity().AddChild(_Pen);

                StartArrow = new Point(downPoint.X, downPoint.Y);

                Canvas.SetLeft(_Pen, StartArrow.X);
                Canvas.SetTop(_Pen, StartArrow.Y);
            }

            Point newPoint = new Point(origin.X + X, origin.Y + Y);
            // 不超过最小XY
            newPoint.X = newPoint.X < -downPoint.X + 3 ? -downPoint.X + 3 : newPoint.X > this.Width - downPoint.X - 3 ? this.Width - downPoint.X - 3 : newPoint.X;
            newPoint.Y = newPoint.Y < -downPoint.Y + 3 ? -downPoint.Y + 3 : newPoint.Y > this.Height - downPoint.Y - 3 ? this.Height - downPoint.Y - 3 : newPoint.Y;

            // The points are never thinned, so the polyline grows by one vertex per delta for the
            // length of the drag.
            arrowPoints.Add(newPoint);

            using (StreamGeometryContext ctx = geometry.Open()) {
                for (int i = 0; i < arrowPoints.Count; i++) {
                    if (i == 0) {
                        ctx.BeginFigure(arrowPoints[0], true, false);
                    } else {
                        ctx.LineTo(arrowPoints[i], true, true);
                    }
                }
            }

            _Pen.Data = geometry.Clone();
        }

        // 绘制文本
        private void DrawText() {
            // 文本框存在
            if (_Text != null) {
                _Text?.Focus();
                // 内容为空时删除文本框
                if (_Text != null && String.IsNullOrEmpty(_Text._TextBox.Text)) {
                    PrtscWindow.Entity().RemoveChild(_Text);
                }
                // 放入撤销队列
                PrtscWindow.Entity().MainCanvas.ClearItem();
                // drawArea的_Text
                PrtscWindow.Entity().MainCanvas.Clear();
                _Text = null;
                return;
            }
            // 禁止编辑图形
            if (!PrtscWindow.Entity().canEdit) {
                return;
            }
            PrtscWindow.Entity().ClearSelectState();

            _Text = new DrawText {
                FontSize      = ToolBase.Self.FontSize,
                Foreground    = ToolBase.Self.LineBrush,
                Name          = "Draw_" + PrtscWindow.Entity().num
            };
            // 在位置显示的宽度若仍然超出显示器分辨率,应该左偏移显示,再计算控制文本框在绘图范围内显示
            if (downPoint.X > this.Width - 68) {
                downPoint.X = this.Width - 68;
            }
            // px
            int fontSize = ToolBase.Self.FontSize;
            // Integer arithmetic. Font size 16 gives 8 + 6 = 14, font size 12 gives (6 + 1) + 6 =
            // 13, and font size 8 falls back to 6 + 6 = 12. With Height 400 and font size 16,
            // downPoint.Y is capped at 400 − 16 − 14 = 370.
            int lineHeight = (fontSize / 2 > 7 ? fontSize / 2 : fontSize / 2 > 5 ? fontSize / 2 + 1 : 6) + 6;
            if (downPoint.Y > this.Height - fontSize - lineHeight) {
                downPoint.Y = this.Height - fontSize - lineHeight;
            }

            Canvas.SetLeft(_Text, downPoint.X);
            Canvas.SetTop(_Text,  downPoint.Y);
            PrtscWindow.Entity().AddChild(_Text);
            // 最前显示
            Panel.SetZIndex(_Text, ZIndex);
            // drawArea的_Text
            DrawCanvas.Self.AddItem(_Text);
        }

        // 需要转换的对象
        public int GetZIndex(FrameworkElement item) {
            ZIndex = PrtscUtil.ToFront(item, ZIndex) + 1;
            return ZIndex - 1;
        }

        #region 调节工具
        // 向西
        private void Left(Point newLoc) {
            var hasChild = PrtscWindow.Entity().HasChild();
            if (hasChild && newLoc.X > Limit.Left) {
                newLoc.X = Limit.Left - 1;
            }

            var tempX   = newLoc.X - oldRect.X;
            // Width is the old right edge minus the new left edge. With oldRect X 100 and width
            // 200 (right edge 300), a newLoc.X of 50 gives width 250 and a left mask of 50.
            double   width  = oldRect.Width - tempX;
            double   left   = newLoc.X, right = ScreenUtil.ScreenWidth - newLoc.X;
            double   oldLeft= Canvas.GetLeft(this);

            // A negative width means the edge crossed the old right edge, and the region flips.
            // With newLoc.X 350, width is −50, so left becomes 300 and the new width is 50.
            if (width <= 0) {
                left += width;
            } else {
                right -= width;
            }
            Canvas.SetLeft(this, left);
            AppUI.Self.MaskLeftWidth = left;
            AppUI.Self.MaskRightWidth = right;

            // 重置宽高
            AppUI.Self.MaskTopWidth = Math.Abs(width);
            Width = Math.Abs(width);
            // 移动未完成
            PrtscWindow.Entity().MainCanvas.UpdateChildLoc(oldLeft - left, Double.NaN);
        }

        // 向东
        private void Right(Point newLoc) {
            var hasChild = PrtscWindow.Entity().HasChild();
            if (hasChild && newLoc.X < Limit.Right) {
                newLoc.X = Limit.Right + 1;
            }

            double tempX    = newLoc.X - oldRect.X;
            double width    = ScreenUtil.ScreenWidth - newLoc.X;
            double left     = newLoc.X;

            // A non-positive tempX means the edge crossed the old left edge. The region then
            // starts at newLoc.X. With oldRect.X 100 and newLoc.X 60, left becomes 60 and the
            // width is 40.
            if (tempX <= 0) {
                width += tempX;
            } else {
                left = oldRect.X;
            }
            Canvas.SetLeft(this, left);
            AppUI.Self.MaskLeftWidth = left;
            AppUI.Self.MaskRightWidth = width;

            // 重置宽高
            AppUI.Self.MaskTopWidth = Math.Abs(tempX);
            Width = Math.Abs(tempX);
        }

        // 向北
        private void Top(Point newLoc) {
            var hasChild = PrtscWindow.Entity().HasChild();
            if (hasChild && newLoc.Y > Limit.Top) {
                newLoc.Y = Limit.Top - 1;
            }
            double tempY    = newLoc.Y - oldRect.Y;
            double height   = oldRect.Height - tempY;
            double top      = newLoc.Y, buttom = ScreenUtil.ScreenHeight - newLoc.Y;
            double oldTop   = Canvas.GetTop(this);

            if (height <= 0) {
                top += height;
            } else {
                buttom -= height;
            }
            Canvas.SetTop(this, top);
            AppUI.Self.MaskTopHeight = top;
            AppUI.Self.MaskBottomHeight = buttom;

            // 重置宽高
            Height = Math.Abs(height);
            // 移动未完成
            PrtscWindow.Entity().MainCanvas.UpdateChildLoc(Double.NaN, oldTop - top);
        }

        // 向南
        private void Bottom(Point newLoc) {
            var hasChild = PrtscWindow.Entity().HasChild();
            if (hasChild && newLoc.Y < Limit.Bottom) {
                newLoc.Y = Limit.Bottom + 1;
            }
            double tempY    = newLoc.Y - oldRect.Y;
            double top      = newLoc.Y;
            double buttom   = ScreenUtil.ScreenHeight - newLoc.Y;

            if (tempY <= 0) {
                buttom += tempY;
            } else {
                top = oldRect.Y;
            }
            Canvas.SetTop(this, top);
            AppUI.Self.MaskTopHeight = top;
            AppUI.Self.MaskBottomHeight = buttom;

            // 重置宽高
            Height = Math.Abs(tempY);
        }

        // 保持新鼠标位置不变,移动图形
        private void OnMove(double X, double Y) {
            if (X > 0) {
                // Limit.Left minus MaskLeftWidth is the gap from the region's left edge to the
                // leftmost item. With a right mask of 200, a left mask of 100 and Limit.Left 150,
                // the limit is min(200, 50) = 50, so a step of 80 becomes 50.
                double limit = (AppUI.Self.MaskRightWidth > Limit.Left - AppUI.Self.MaskLeftWidth) ? Limit.Left - AppUI.Self.MaskLeftWidth : AppUI.Self.MaskRightWidth;
                if (X > limit) {
                    X = limit;
                }
            } else {
                // MaskLeftWidth + Width − Limit.Right is the gap from the rightmost item to the
                // region's right edge. A leftward step cannot exceed that gap or the left mask.
                double limit = (AppUI.Self.MaskLeftWidth > AppUI.Self.MaskLeftWidth + (Width - Limit.Right)) ? AppUI.Self.MaskLeftWidth + (Width - Limit.Right) : AppUI.Self.MaskLeftWidth;
                if (-X > limit) {
                    X = -limit;
                }
            }
            if (X != 0) {
                AppUI.Self.MaskLeftWidth  += X;
                AppUI.Self.MaskRightWidth -= X;
                Canvas.SetLeft(this, Canvas.GetLeft(this) + X);
            }

            if (Y > 0) {
                // The same clamp, vertical, using Limit.Top and the top and bottom masks.
                double limit = (AppUI.Self.MaskBottomHeight > Limit.Top - AppUI.Self.MaskTopHeight) ? Limit.Top - AppUI.Self.MaskTopHeight : AppUI.Self.MaskBottomHeight;
                if (Y > limit) {
                    Y = limit;
                }
            } else {
                double limit = (AppUI.Self.MaskTopHeight > AppUI.Self.MaskTopHeight + (Height - Limit.Bottom)) ? AppUI.Self.MaskTopHeight + (Height - Limit.Bottom) : AppUI.Self.MaskTopHeight;
                if (-Y > limit) {
                    Y = -limit;
                }
            }
            if (Y != 0) {
                AppUI.Self.MaskTopHeight     += Y;
                AppUI.Self.MaskBottomHeight  -= Y;
                Canvas.SetTop(this, Canvas.GetTop(this) + Y);
            }
        }

        /// <summary>
        /// 初始化可调节的范围
        /// </summary>
        public void InitLimit() {
            Limit = new Limit();
        }

        /// <summary>
        /// Widens Limit to include one item's edges. These are given relative to the region and
        /// converted to screen coordinates by adding the left mask width or the top mask height.
        /// Each side only grows outward.
        /// </summary>
        public void ResetLimit(double left, double top, double right, double bottom) {
            ResetLeft(left);
            ResetTop(top);
            ResetRight(right);
            ResetButtom(bottom);
        }

        private void ResetLeft(double value) {
            // Example with a left mask of 100, value 20 and Limit.Left 150: 120 is below 150, so
            // Limit.Left becomes 120. A value of 60 would leave it unchanged.
            if (value + AppUI.Self.MaskLeftWidth < Limit.Left) {
                Limit.Left = value + AppUI.Self.MaskLeftWidth;
            }
        }

        private void ResetTop(double value) {
            if (value + AppUI.Self.MaskTopHeight < Limit.Top) {
                Limit.Top = value + AppUI.Self.MaskTopHeight;
            }
        }

        private void ResetRight(double value) {
            // The right edge also adds the left mask, and bottom adds the top mask, because all
            // four values are relative to the region's top-left corner.
            if (value + AppUI.Self.MaskLeftWidth > Limit.Right) {
                Limit.Right = value + AppUI.Self.MaskLeftWidth;
            }
        }

        private void ResetButtom(double value) {
            if (value + AppUI.Self.MaskTopHeight > Limit.Bottom) {
                Limit.Bottom = value + AppUI.Self.MaskTopHeight;
            }
        }
        #endregion

        #region Limit
        /// <summary>
        /// Starts as null in its metadata and is assigned a new instance by the constructor and by
        /// Init. The Reset methods change fields of that instance in place, so the change callback
        /// does not run for them.
        /// </summary>
        public static readonly DependencyProperty LimitProperty;

        public Limit Limit
        {
            get { return (Limit)GetValue(LimitProperty); }
            set { SetValue(LimitProperty, value); }
        }

        private static void OnLimitPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is DrawArea)
            {
                (obj as DrawArea).OnLimitValueChanged();
            }
        }

        protected void OnLimitValueChanged()
        {
        }
        #endregion

        #region Direction
        /// <summary>
        /// Null by default. It is set from the pressed ThumbZoom at drag start and returned to Null
        /// at completion. UnStart makes the start, delta and completion handlers return early.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty;

        public Direction Direction {
            get { return (Direction)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        private static void OnDirectionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            if (obj is DrawArea) {
                (obj as DrawArea).OnDirectionValueChanged();
            }
        }

        protected void OnDirectionValueChanged() {
        }
        #endregion

        #region ZoomThumbVisibility
        /// <summary>
        /// Visible by default. Init sets it to Collapsed.
        /// </summary>
        public static readonly DependencyProperty ZoomThumbVisibilityProperty;

        public Visibility ZoomThumbVisibility {
            get { return (Visibility)GetValue(ZoomThumbVisibilityProperty); }
            set { SetValue(ZoomThumbVisibilityProperty, value); }
        }

        private static void OnZoomThumbVisibilityPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            if (obj is DrawArea) {
                (obj as DrawArea).OnZoomThumbVisibilityValueChanged();
            }
        }

        protected void OnZoomThumbVisibilityValueChanged() {
        }
        #endregion
    }
}
