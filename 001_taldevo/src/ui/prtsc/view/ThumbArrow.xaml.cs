/*
 * Drags one end of an arrow shape. The thumb's DataContext is a DrawPath whose Content is a Path
 * holding the arrow geometry. On drag start it marks the window operation as Zoom and snapshots
 * the path's bounds and geometry. Each delta parses the current geometry to recover the arrow's
 * end points, moves the chosen end, rebuilds the shape through ToolBase.Self.CreateArrow and
 * repositions the DrawPath. On completion it records the snapshot with UndoManager, re-registers
 * the path and refreshes the area limits. Only a selected DrawPath is changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using taldevo.ui.prtsc;

namespace taldevo.ui.prtsc.view
{
    public class ThumbArrow : Thumb
    {
        /// <summary>
        /// Reused on every update; Open replaces its previous figures, and a clone is handed to the
        /// Path so the shape does not share this mutable instance.
        /// </summary>
        private StreamGeometry geometry = new StreamGeometry();
        /// <summary>
        /// Pointer position relative to this thumb, captured when a drag starts.
        /// </summary>
        public Point downPoint;
        private List<Point> arrowPoints;
        /// <summary>
        /// Bounds and geometry captured at drag start, so the completed drag can record an undo
        /// step with the values from before the drag.
        /// </summary>
        private Rect oldRect;
        private Geometry oldData;


        public ThumbArrow()
        {
            this.DragStarted += new DragStartedEventHandler(this.OnDragStarted);
            this.DragDelta += new DragDeltaEventHandler(this.OnDragDelta);
            this.DragCompleted += new DragCompletedEventHandler(this.OnDragCompleted);
        }


        static ThumbArrow()
        {
            ArrowProperty = DependencyProperty.Register("Arrow", typeof(Arrow), typeof(ThumbArrow), new PropertyMetadata(Arrow.Start, OnArrowPropertyChanged));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(ThumbArrow), new FrameworkPropertyMetadata(typeof(ThumbArrow)));
        }

        /// <summary>
        /// The undo entry carries the draw area's canvas position together with the pre-drag
        /// snapshot, so it must be recorded before the path is re-registered and the limits are
        /// updated.
        /// </summary>
        private void OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            DrawPath movePath = this.DataContext as DrawPath;
            if (movePath != null)
            {
                if (movePath.IsSelected)
                {
                    UndoManager.Self.AddZoom(movePath.Name, new Point(Canvas.GetLeft(PrtscWindow.Entity().DrawAreaView), Canvas.GetTop(PrtscWindow.Entity().DrawAreaView)), oldRect, oldData);
                    PrtscWindow.Entity().Register(movePath.Name, movePath);

                    PrtscWindow.Entity().UpdateAreaLimit();
                }
            }

        }

        private void OnDragStarted(object sender, DragStartedEventArgs e)
        {
            // Set before the selection check, so even a drag on an unselected path switches the
            // window's operation mode.
            PrtscWindow.Entity().OpChild = Operate.Zoom;
            this.downPoint = Mouse.GetPosition(this);

            DrawPath movePath = this.DataContext as DrawPath;
            if (movePath != null)
            {
                if (movePath.IsSelected)
                {
                    // Uses ActualWidth/ActualHeight, so the snapshot reflects the last layout pass
                    // rather than requested sizes.
                    oldRect = new Rect(Canvas.GetLeft(movePath), Canvas.GetTop(movePath), movePath.ActualWidth, movePath.ActualHeight);
                    oldData = (movePath.Content as System.Windows.Shapes.Path).Data;
                }
            }
        }

        private void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            DrawPath movePath = this.DataContext as DrawPath;
            if (movePath != null)
            {
                if (movePath.IsSelected)
                {
                    // Copied into locals so the Start case can zero one axis without touching the
                    // event args.
                    double horizontalChange = e.HorizontalChange;
                    double verticalChange = e.VerticalChange;
                    double outLeft = double.NaN;
                    double outTop = double.NaN;

                    Point startPoint;
                    Point endPoint;
                    GetArrowPoint(out startPoint, out endPoint);
                    switch (this.Arrow)
                    {
                        case Arrow.Start:
                            //如果箭头不在图层范围内，则没有拖动效果
                            Point loc = ((FrameworkElement)e.Source).PointToScreen(Mouse.GetPosition((FrameworkElement)e.Source));
                            // PointToScreen returns device pixels, so dividing by ScreenScale
                            // converts them back to the units the mask and draw-area sizes use.
                            loc = new Point(loc.X / ScreenUtil.ScreenScale, loc.Y / ScreenUtil.ScreenScale);
                            // Movement on an axis is dropped when the pointer is within 3 units of
                            // the draw area's edge or beyond it. For example, MaskLeftWidth 200
                            // and width 800 allow x from 203 to 997.
                            if (loc.X < AppUI.Self.MaskLeftWidth + 3 || loc.X > AppUI.Self.MaskLeftWidth + PrtscWindow.Entity().DrawAreaView.Width - 3)
                            {
                                horizontalChange = 0;
                            }
                            if (loc.Y < AppUI.Self.MaskTopHeight + 3 || loc.Y > AppUI.Self.MaskTopHeight + PrtscWindow.Entity().DrawAreaView.Height - 3)
                            {
                                verticalChange = 0;
                            }

                            // The whole DrawPath shifts by the change while the end point shifts
                            // by the opposite amount. The end therefore stays put on the canvas
                            // and only the start, fixed in local coordinates, moves.
                            outLeft = Canvas.GetLeft(movePath) + horizontalChange;
                            outTop = Canvas.GetTop(movePath) + verticalChange;

                            //移动图形左上角（修改起始点位置）
                            endPoint.X -= horizontalChange;
                            endPoint.Y -= verticalChange;
                            break;
                        case Arrow.End:
                            // Limits are in the path's local coordinates: local x equal to xMin
                            // lies at canvas x 0. For example, left 50 and width 400 give xMin -50
                            // and xMax 350, so an end at 360 is clamped to 349.
                            double xMin = -Canvas.GetLeft(movePath);
                            double xMax = xMin + PrtscWindow.Entity().DrawAreaView.Width;
                            double yMin = -Canvas.GetTop(movePath);
                            double yMax = yMin + PrtscWindow.Entity().DrawAreaView.Height;

                            //移动线条的尾端
                            endPoint.X += horizontalChange;
                            endPoint.Y += verticalChange;

                            if (endPoint.X > xMax)
                            {
                                endPoint.X = xMax - 1;
                            }
                            if (endPoint.X < xMin)
                            {
                                endPoint.X = xMin + 1;
                            }

                            if (endPoint.Y > yMax)
                            {
                                endPoint.Y = yMax - 1;
                            }
                            if (endPoint.Y < yMin)
                            {
                                endPoint.Y = yMin + 1;
                            }

                            break;
                        default:
                            break;
                    }
                    // The geometry is rebuilt first, then SetMargin runs on the DrawPath, then the
                    // new canvas position is applied.
                    UpdateArrow(startPoint, endPoint);
                    movePath.SetMargin();

                    // These stay NaN in the End case and for any other Arrow value, so the
                    // DrawPath keeps its position.
                    if (!double.IsNaN(outLeft))
                        Canvas.SetLeft(movePath, outLeft);
                    if (!double.IsNaN(outTop))
                        Canvas.SetTop(movePath, outTop);


                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Recovers the end points from the geometry's invariant-culture text: after the M markers
        /// are stripped and the text is split on spaces and L, the first token is taken as the
        /// start and the fourth as the end. Fewer than four tokens throw an index exception, and
        /// non-numeric parts throw a format exception. A null DataContext yields (0,0) for both
        /// points.
        /// </summary>
        private void GetArrowPoint(out Point start, out Point end)
        {
            DrawPath movePath = this.DataContext as DrawPath;
            start = new Point(0, 0);
            end = new Point(0, 0);

            if (movePath == null)
                return;

            string line = (movePath.Content as System.Windows.Shapes.Path).Data.ToString(CultureInfo.InvariantCulture);

            line = line.Replace("M", "");

            string[] strs = line.Split(' ', 'L');
            string[] startStr = strs[0].Split(',');
            string[] endStr = strs[3].Split(',');

            start = new Point(double.Parse(startStr[0], CultureInfo.InvariantCulture), double.Parse(startStr[1], CultureInfo.InvariantCulture));
            end = new Point(double.Parse(endStr[0], CultureInfo.InvariantCulture), double.Parse(endStr[1], CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The first point returned by CreateArrow opens a filled, unclosed figure and each later
        /// point adds a stroked line, so an empty list leaves an empty geometry. This assumes the
        /// DataContext is a DrawPath holding a Path.
        /// </summary>
        private void UpdateArrow(Point start, Point end)
        {
            arrowPoints = ToolBase.Self.CreateArrow(start, end);
            using (StreamGeometryContext context = geometry.Open())
            {
                for (int i = 0; i < arrowPoints.Count; i++)
                {
                    if (i == 0)
                    {
                        context.BeginFigure(arrowPoints[0], true /* is filled */, false /* is closed */);
                    }
                    else
                    {
                        context.LineTo(arrowPoints[i], true /* is stroked */, true /* is smooth join */);
                    }
                }
            }

            ((this.DataContext as DrawPath).Content as System.Windows.Shapes.Path).Data = geometry.Clone();
        }


        // 箭头附件的属性
        public static readonly DependencyProperty ArrowProperty;
        /// <summary>
        /// Chooses which end this thumb drags. The default is Start, and changing it runs a hook
        /// that does nothing.
        /// </summary>
        public Arrow Arrow
        {
            get { return (Arrow)GetValue(ArrowProperty); }
            set { SetValue(ArrowProperty, value); }
        }
        private static void OnArrowPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is ThumbArrow)
            {
                (obj as ThumbArrow).OnArrowValueChanged();
            }
        }

        protected void OnArrowValueChanged()
        {
        }

    }
}
