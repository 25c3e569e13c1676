/*
 * Wraps one drawn Shape on the canvas and keeps the tool, colour and line thickness that were
 * active when it was created. When the shape is pressed, it becomes the canvas's single selected
 * item and adds a Select command to the undo manager. It then pushes its stored settings back into
 * AppUI and ToolBase, so the size and colour bar shows the values of this shape. Tool and
 * LineThickness are dependency properties whose change callbacks forward to per-instance hooks.
 */
using taldevo.ui.prtsc;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Linq;

namespace taldevo.ui.prtsc.view
{
    [TemplatePart(Name = "PART_ResizeDecorator", Type = typeof(Control))]
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]

    public class DrawItem : ContentControl, ISelectable
    {
        static DrawItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawItem), new FrameworkPropertyMetadata(typeof(DrawItem)));

        }

        public DrawItem(ui.prtsc.Tool tool)
        {
            // Tool, colour and thickness are snapshots of the global toolbar state taken at
            // construction.
            Tool = AppUI.Self.SelectTool;
            LineThickness = ToolBase.Self.LineThickness;
            SelectColor = AppUI.Self.SelectColor;
            this.PreviewMouseDown += OnPreviewDown;
        }
        public DefaultColor SelectColor;
        private void OnPreviewDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only the direct visual parent is checked. If it is not a DrawCanvas, the selection
            // and undo steps are skipped, but the toolbar is still updated.
            DrawCanvas panel = VisualTreeHelper.GetParent(this) as DrawCanvas;
            if (panel != null)
            {
                // ClearItem deselects every child first, and AddItem then makes this the single
                // selected entry.
                panel.ClearItem();
                panel.AddItem(this);
                UndoManager.Self.Add(new CmdInfo(this.Name, Cmd.Select, null, null));
            }
            this.Focus();
            // Reports the item's canvas position and rendered size as the selected region.
            PrtscWindow.Entity().SetSelectedState(new Rect(Canvas.GetLeft(this), Canvas.GetTop(this), ActualWidth, ActualHeight));
            AppUI.Self.SelectTool = SizeColorBar.Self.Selected = Tool;
            AppUI.Self.SelectColor = SelectColor;
            AppUI.Self.FrameMode = 5;
            //reset底部size class原先item的值
            ToolBase.Self.LineThickness = LineThickness;
            // Content must be a Shape. Its Stroke becomes the toolbar's current line brush.
            ToolBase.Self.LineBrush = (SolidColorBrush)((Shape)Content).Stroke;
            ToolBase.Self.BarType = Bar.SizeColor;
            // Leaves the event unhandled so that it keeps routing to other handlers.
            e.Handled = false;
        }
        /// <summary>
        /// Defaults to false. DrawCanvas changes it through ISelectable when the selection changes.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty
                  = DependencyProperty.Register("IsSelected",
                  typeof(bool), typeof(DrawItem),
                  new FrameworkPropertyMetadata(false));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        /// <summary>
        /// Holds Tool.Null until the constructor assigns it.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ToolProperty = System.Windows.DependencyProperty.Register("Tool", typeof(Tool), typeof(DrawItem), new System.Windows.PropertyMetadata(taldevo.ui.prtsc.Tool.Null, new System.Windows.PropertyChangedCallback(OnToolPropertyChanged)));

        public Tool Tool
        {
            get
            {
                return (Tool)GetValue(taldevo.ui.prtsc.view.DrawItem.ToolProperty);
            }
            set
            {
                SetValue(taldevo.ui.prtsc.view.DrawItem.ToolProperty, value);
            }
        }
        private static void OnToolPropertyChanged(System.Windows.DependencyObject obj, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (obj is DrawItem)
            {
                (obj as DrawItem).OnToolValueChanged();
            }
        }

        protected void OnToolValueChanged()
        {
        }
        /// <summary>
        /// Defaults to 3 until the constructor copies the toolbar thickness.
        /// </summary>
        public static readonly System.Windows.DependencyProperty LineThicknessProperty = System.Windows.DependencyProperty.Register("LineThickness", typeof(double), typeof(DrawItem), new System.Windows.PropertyMetadata((double)3, new System.Windows.PropertyChangedCallback(OnLineThicknessPropertyChanged)));

        public double LineThickness
        {
            get
            {
                return (double)GetValue(taldevo.ui.prtsc.view.DrawItem.LineThicknessProperty);
            }
            set
            {
                SetValue(taldevo.ui.prtsc.view.DrawItem.LineThicknessProperty, value);
            }
        }
        private static void OnLineThicknessPropertyChanged(System.Windows.DependencyObject obj, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (obj is DrawItem)
            {
                (obj as DrawItem).OnLineThicknessValueChanged();
            }
        }

        protected void OnLineThicknessValueChanged()
        {
        }
    }
}
