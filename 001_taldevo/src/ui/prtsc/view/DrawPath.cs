/*
 * Wraps a Path on the canvas for line-style tools and adds extra placement logic for arrows.
 * Pressing the path selects it in the same way as the other drawn items. The difference is that
 * the selected region comes from GetItemLoc and the line brush is rebuilt from the stored colour.
 * Once the template is applied, SetMargin works out EndMargin for arrows. It uses the geometry's
 * bounds and, when the arrow is narrow or short, point tokens that GetPoint parses from the
 * geometry's text form.
 */
using taldevo.ui.prtsc;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Linq;

namespace taldevo.ui.prtsc.view
{
    [TemplatePart(Name = "PART_Start", Type = typeof(ThumbArrow))]
    [TemplatePart(Name = "PART_End", Type = typeof(ThumbArrow))]
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]

    public class DrawPath : ContentControl, ISelectable
    {
        static DrawPath()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawPath), new FrameworkPropertyMetadata(typeof(DrawPath)));

        }

        public DrawPath(Tool tool)
        {
            // Unlike DrawItem, the tool comes from the argument. Thickness and colour are
            // snapshots of the current toolbar state.
            this.Tool = tool;
            LineThickness = ToolBase.Self.LineThickness;
            SelectColor = AppUI.Self.SelectColor;
            this.PreviewMouseDown += OnPreviewDown;
        }
        public DefaultColor SelectColor;
        private void OnPreviewDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Selection and the undo entry happen only when the direct visual parent is a
            // DrawCanvas.
            DrawCanvas panel = VisualTreeHelper.GetParent(this) as DrawCanvas;
            if (panel != null)
            {
                panel.ClearItem();
                panel.AddItem(this);
                UndoManager.Self.Add(new CmdInfo(this.Name, Cmd.Select, null, null));
            }
            this.Focus();
            PrtscWindow.Entity().SetSelectedState(GetItemLoc());
            ToolBase.Self.BarType = Bar.SizeColor;
            AppUI.Self.SelectTool = SizeColorBar.Self.Selected = Tool;
            AppUI.Self.SelectColor = SelectColor;
            AppUI.Self.FrameMode = 5;
            //reset底部size class原先item的值
            ToolBase.Self.LineThickness = LineThickness;
            // Turns the colour string that SizeColorBar gives for the stored colour into a brush.
            // ColorConverter throws if the string is not a valid colour.
            ToolBase.Self.LineBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(SizeColorBar.Self.GetColor(SelectColor)));
            ToolBase.Self.BarType = Bar.SizeColor;
            e.Handled = false;
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // EndMargin is computed here, once the template is in place. Later changes to the
            // geometry are not picked up by this call.
            SetMargin();
        }
        public Rect GetItemLoc()
        {
            // Content must be a Path. Its Data.Bounds are in the path's own coordinates and can
            // start at a negative X or Y.
            var rectBounds = (Content as Path).Data.Bounds;
            double left = Canvas.GetLeft(this);
            double top = Canvas.GetTop(this);
            double right = rectBounds.X + rectBounds.Width;
            double bottom = rectBounds.Y + rectBounds.Height;
            // The width and height arguments receive the right and bottom edges of the bounds, not
            // their size. For example, bounds at X -10 with width 50 give a width argument of 40.
            return new Rect(left, top, right, bottom);
        }
        /// <summary>
        /// 为箭头已设好的末尾指针添加Margin
        /// </summary>
        public void SetMargin()
        {
            // EndMargin is left unchanged for tools other than Arrow.
            if (Tool != Tool.Arrow)
                return;
            Rect rectBounds = ((Path)Content).Data.Bounds;
            double k = 3;
            double leftMargin = rectBounds.Width - k;
            double topMargin = rectBounds.Height - k;
            // When the bounds start left of or above the origin, the size-based margin is replaced
            // by that negative offset minus k.
            if (rectBounds.X < 0)
            {
                leftMargin = rectBounds.X - k;
            }
            if (rectBounds.Y < 0)
            {
                topMargin = rectBounds.Y - k;
            }
            Point startPoint;
            Point endPoint;
            // Arrows narrower than 60 get a corrected left margin from tokens 4 and 3. When the
            // bounds start at the origin or beyond, the X gap between the two points is added;
            // otherwise the end point's X minus k is used.
            if (rectBounds.Width < 60)
            {
                GetPoint(4, 3, out startPoint, out endPoint);
                if (rectBounds.X >= 0 && rectBounds.Y >= 0)
                    leftMargin += endPoint.X - startPoint.X;
                else
                    leftMargin = endPoint.X - k;

            }
            // Applies the same vertical correction with tokens 2 and 3. Example: bounds 0,0 with
            // width 100 and height 40 give a top of 37; if token 2 is 90,30 and token 3 is 100,40,
            // top becomes 37 + 10 = 47.
            if (rectBounds.Height < 60)
            {
                GetPoint(2, 3, out startPoint, out endPoint);
                if (rectBounds.X >= 0 && rectBounds.Y >= 0)
                    topMargin += endPoint.Y - startPoint.Y;
                else
                    topMargin = endPoint.Y - k;
            }
            // Only the left and top offsets are used; right and bottom stay 0.
            EndMargin = new Thickness(
                leftMargin,
                topMargin,
                0,
                0);
        }
        public void GetPoint(int startIndex, int endIndex, out Point start, out Point end)
        {
            // For tools other than Arrow, both outputs stay at the origin.
            start = new Point(0, 0);
            end = new Point(0, 0);
            if (Tool != Tool.Arrow)
                return;
            // Removes every M, then splits on spaces and L. The tokens at the requested indexes
            // are split on commas into x and y and parsed with the invariant culture, the same
            // culture used to write the string. An index past the end of the token list throws
            // IndexOutOfRangeException, and a non-numeric part throws FormatException.
            var strs = ((Path)Content).Data.ToString(CultureInfo.InvariantCulture).Replace("M", "").Split(new char[] { ' ', 'L' });
            var startStr = strs[startIndex].Split(',');
            var endStr = strs[endIndex].Split(',');
            start = new Point(double.Parse(startStr[0], CultureInfo.InvariantCulture), double.Parse(startStr[1], CultureInfo.InvariantCulture));
            end = new Point(double.Parse(endStr[0], CultureInfo.InvariantCulture), double.Parse(endStr[1], CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Defaults to false. DrawCanvas changes it through ISelectable.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty
                  = DependencyProperty.Register("IsSelected",
                  typeof(bool), typeof(DrawPath),
                  new FrameworkPropertyMetadata(false));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        /// <summary>
        /// SetMargin and GetPoint act only when this is Tool.Arrow.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ToolProperty = System.Windows.DependencyProperty.Register("Tool", typeof(Tool), typeof(DrawPath), new System.Windows.PropertyMetadata(taldevo.ui.prtsc.Tool.Null, new System.Windows.PropertyChangedCallback(OnToolPropertyChanged)));

        public Tool Tool
        {
            get
            {
                return (Tool)GetValue(taldevo.ui.prtsc.view.DrawPath.ToolProperty);
            }
            set
            {
                SetValue(taldevo.ui.prtsc.view.DrawPath.ToolProperty, value);
            }
        }
        private static void OnToolPropertyChanged(System.Windows.DependencyObject obj, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (obj is DrawPath)
            {
                (obj as DrawPath).OnToolValueChanged();
            }
        }

        protected void OnToolValueChanged()
        {
        }
        /// <summary>
        /// Defaults to 3 until the constructor copies the toolbar thickness.
        /// </summary>
        public static readonly System.Windows.DependencyProperty LineThicknessProperty = System.Windows.DependencyProperty.Register("LineThickness", typeof(double), typeof(DrawPath), new System.Windows.PropertyMetadata((double)3, new System.Windows.PropertyChangedCallback(OnLineThicknessPropertyChanged)));

        public double LineThickness
        {
            get
            {
                return (double)GetValue(taldevo.ui.prtsc.view.DrawPath.LineThicknessProperty);
            }
            set
            {
                SetValue(taldevo.ui.prtsc.view.DrawPath.LineThicknessProperty, value);
            }
        }
        private static void OnLineThicknessPropertyChanged(System.Windows.DependencyObject obj, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (obj is DrawPath)
            {
                (obj as DrawPath).OnLineThicknessValueChanged();
            }
        }

        protected void OnLineThicknessValueChanged()
        {
        }
        /// <summary>
        /// Defaults to -3 on the left and top. Nothing in this class assigns it.
        /// </summary>
        public static readonly System.Windows.DependencyProperty StartMarginProperty = System.Windows.DependencyProperty.Register("StartMargin", typeof(System.Windows.Thickness), typeof(DrawPath), new System.Windows.PropertyMetadata(new System.Windows.Thickness(-3, -3, 0, 0), new System.Windows.PropertyChangedCallback(OnStartMarginPropertyChanged)));

        public System.Windows.Thickness StartMargin
        {
            get
            {
                return (System.Windows.Thickness)GetValue(taldevo.ui.prtsc.view.DrawPath.StartMarginProperty);
            }
            set
            {
                SetValue(taldevo.ui.prtsc.view.DrawPath.StartMarginProperty, value);
            }
        }
        private static void OnStartMarginPropertyChanged(System.Windows.DependencyObject obj, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (obj is DrawPath)
            {
                (obj as DrawPath).OnStartMarginValueChanged();
            }
        }

        protected void OnStartMarginValueChanged()
        {
        }
        /// <summary>
        /// Defaults to zero. Only SetMargin writes it, and only for arrows.
        /// </summary>
        public static readonly System.Windows.DependencyProperty EndMarginProperty = System.Windows.DependencyProperty.Register("EndMargin", typeof(System.Windows.Thickness), typeof(DrawPath), new System.Windows.PropertyMetadata(new System.Windows.Thickness(0, 0, 0, 0), new System.Windows.PropertyChangedCallback(OnEndMarginPropertyChanged)));

        public System.Windows.Thickness EndMargin
        {
            get
            {
                return (System.Windows.Thickness)GetValue(taldevo.ui.prtsc.view.DrawPath.EndMarginProperty);
            }
            set
            {
                SetValue(taldevo.ui.prtsc.view.DrawPath.EndMarginProperty, value);
            }
        }
        private static void OnEndMarginPropertyChanged(System.Windows.DependencyObject obj, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (obj is DrawPath)
            {
                (obj as DrawPath).OnEndMarginValueChanged();
            }
        }

        protected void OnEndMarginValueChanged()
        {
        }
    }
}
