/*
 * Provides an editable text box on the capture canvas. A new box starts focused and selected, and
 * a double-click puts it back into editing. Each text change refreshes the caret colour from the
 * pixels under the caret. It then keeps the box inside the drawing area, either by moving the box
 * up or by capping its length and line count once it no longer fits. Losing focus clears
 * TextFocus, whose handler then refreshes the limits of a registered box, removes an empty one or
 * registers a new one.
 */
using taldevo.ui.prtsc;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;

namespace taldevo.ui.prtsc.view
{
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]

    public class DrawText : ContentControl, ISelectable
    {
        static DrawText()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawText), new FrameworkPropertyMetadata(typeof(DrawText)));

        }

        public DrawText()
        {
            SelectColor = AppUI.Self.SelectColor;
            // Every loss of focus goes through TextFocus, so the TextFocus change handler does the
            // follow-up work.
            this.AddHandler(DrawText.LostFocusEvent, new RoutedEventHandler((sender, e) =>
            {
                TextFocus = false;
                return;
            }));
            this.MouseDoubleClick += OnDoubleClick;
            this.PreviewMouseDown += OnPreviewDown;
        }
        public DefaultColor SelectColor;
        private void OnPreviewDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DrawCanvas panel = VisualTreeHelper.GetParent(this) as DrawCanvas;
            if (panel != null)
            {
                panel.ClearItem();
                panel.AddItem(this);
                UndoManager.Self.Add(new CmdInfo(this.Name, Cmd.Select, null, null));
            }
            this.Focus();
            PrtscWindow.Entity().SetSelectedState(new Rect(Canvas.GetLeft(this), Canvas.GetTop(this), ActualWidth, ActualHeight));
            AppUI.Self.SelectTool = SizeColorBar.Self.Selected = ui.prtsc.Tool.Text;
            AppUI.Self.SelectColor = SelectColor;
            AppUI.Self.FrameMode = 5;
            //reset底部size/color class原先item的值
            ToolBase.Self.LineBrush = (SolidColorBrush)_TextBox.Foreground;
            ToolBase.Self.FontSize = (int)_TextBox.FontSize;
            ToolBase.Self.BarType = Bar.FontColor;
            e.Handled = false;
        }
        private void OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SetCaretBrush();
            _TextBox.Focus();
            _TextBox.Cursor = Cursors.IBeam;
            TextFocus = true;
            PrtscWindow.Entity().DrawAreaView._Text = this;
            // Caps the width at the space to the right of the box's left edge, minus 7. For
            // example, an area width of 800 and a left of 300 give 493.
            _TextBox.MaxWidth = PrtscWindow.Entity().DrawAreaView.Width - Canvas.GetLeft(this) - 7;
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // PART_TextBox must exist in the template, because _TextBox is used without a null
            // check here and in every handler.
            _TextBox = this.GetTemplateChild("PART_TextBox") as TextBox;
            _TextBox.Focus();
            _TextBox.TextChanged += OnTextChanged;
            //设置最大宽度
            _TextBox.MaxWidth = PrtscWindow.Entity().DrawAreaView.Width - PrtscWindow.Entity().DrawAreaView.downPoint.X - 7;
            SetCaretBrush();
        }
        public System.Windows.Controls.TextBox _TextBox;

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Refreshes CaretPoint first, because the overflow test below reads it.
            SetCaretBrush();
            //判断大小及位置是否超过framearea
            if ((CaretPoint.Y / ScreenUtil.ScreenScale + _TextBox.FontSize) > (AppUI.Self.MaskTopHeight + PrtscWindow.Entity().DrawAreaView.Height))
            {
                // The box is at least as tall as the area minus 2, so moving it cannot help and
                // the text is capped instead.
                if (PrtscWindow.Entity().DrawAreaView.Height - this.ActualHeight - 2 <= 0)
                {
                    // A MaxLength of 0 means no cap has been set yet, so the cap is computed only
                    // once until it is lifted again.
                    if (_TextBox.MaxLength == 0)
                    {
                        int numberOfLines = _TextBox.LineCount;
                        int maxNumber = 0;
                        //最大行数大于获取画布的框(最大行数为1时不会出现内容不可见)/超出画框的最小一行，如果已有完全显示的行是不用减去内容
                        if (numberOfLines > 1 && (this.ActualHeight - PrtscWindow.Entity().DrawAreaView.Height) > _TextBox.FontSize - 3)
                            numberOfLines--;
                        for (int i = 0; i < numberOfLines; i++)
                        {
                            maxNumber += _TextBox.GetLineLength(i);
                        }

                        // A line count of 0 or less falls back to a line cap of 10000000.
                        SetLengthAndLine(maxNumber, numberOfLines <= 0 ? 10000000 : numberOfLines);
                    }
                    Canvas.SetTop(this, 2);
                }
                else
                {
                    // Moves the box up so that its bottom sits 2 units above the bottom of the
                    // area, and lifts any cap set earlier.
                    Canvas.SetTop(this, PrtscWindow.Entity().DrawAreaView.Height - this.ActualHeight - 2);
                    if (_TextBox.MaxLength != 0)
                        SetLengthAndLine(0, 10000000);
                }
            }
            else
            {
                if (PrtscWindow.Entity().DrawAreaView.Height > this.ActualHeight && _TextBox.MaxLength != 0)
                    SetLengthAndLine(0, 10000000);
            }
        }
        private void SetLengthAndLine(int maxLength, int maxLine)
        {
            _TextBox.MaxLength = maxLength;
            _TextBox.MaxLines = maxLine;
        }
        private System.Drawing.Point CaretPoint;
        private void SetCaretBrush()
        {
            Win32Utils.GetCaretPos(out CaretPoint);
            // Picks a black caret over light pixels of bim and a white one otherwise, so the caret
            // stays visible against the image.
            if (PrtscUtil.IsLightColor(PrtscWindow.Entity().bim, CaretPoint.X, CaretPoint.Y))
            {
                _TextBox.CaretBrush = Brushes.Black;
            }
            else
                _TextBox.CaretBrush = Brushes.White;
        }

        public static readonly DependencyProperty IsSelectedProperty
                  = DependencyProperty.Register("IsSelected",
                  typeof(bool), typeof(DrawText),
                  new PropertyMetadata(true, new PropertyChangedCallback(OnIsSelectedPropertyChanged)));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        private static void OnIsSelectedPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is DrawText)
            {
                (obj as DrawText).OnIsSelectedValueChanged();
            }
        }

        protected void OnIsSelectedValueChanged()
        {
        }
        /// <summary>
        /// Defaults to true. The handler runs only when the value actually changes, so the first
        /// loss of focus triggers it.
        /// </summary>
        public static readonly DependencyProperty TextFocusProperty
                 = DependencyProperty.Register("TextFocus",
                 typeof(bool), typeof(DrawText),
                 new PropertyMetadata(true, new PropertyChangedCallback(OnTextFocusPropertyChanged)));


        public bool TextFocus
        {
            get { return (bool)GetValue(TextFocusProperty); }
            set { SetValue(TextFocusProperty, value); }
        }
        private static void OnTextFocusPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is DrawText)
            {
                (obj as DrawText).OnTextFocusValueChanged();
            }
        }
        protected void OnTextFocusValueChanged()
        {
            if (this.Tag == (object)"Delete")
                return;
            // A named box that is already in the canvas's name scope only refreshes its limit
            // entry and the area limit, whether it gains or loses focus.
            if (this.Name != null && "" != this.Name && DrawCanvas.Self.IsRegister(this.Name))
            {
                PrtscWindow.Entity().UpdateChildLimitList(this.Name);
                PrtscWindow.Entity().UpdateAreaLimit();
            }
            else
            {
                if (!TextFocus)
                {
                    // An empty box is removed when DrawArea's direction is Move or None. For any
                    // other direction it stays and is marked selected again.
                    if (string.IsNullOrEmpty(_TextBox.Text))
                    {
                        if (DrawArea.Self.Direction == Direction.Move || DrawArea.Self.Direction == Direction.None)
                        {
                            PrtscWindow.Entity().RemoveChild(this);
                            PrtscWindow.Entity().DrawAreaView._Text = null;
                        }
                        else
                            IsSelected = true;
                    }
                    else
                    {
                        if (!DrawCanvas.Self.IsRegister(this.Name))
                        {
                            // A non-empty box is registered with its left, top, right and bottom
                            // edges, taken from its canvas position plus its rendered size.
                            PrtscWindow.Entity().RegisterFirst(this, new Limit(Canvas.GetLeft(this), Canvas.GetTop(this), Canvas.GetLeft(this) + this.ActualWidth, Canvas.GetTop(this) + this.ActualHeight));
                        }
                    }
                }
            }
        }
    }
}
