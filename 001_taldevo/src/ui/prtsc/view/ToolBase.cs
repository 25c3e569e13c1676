using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace taldevo.ui.prtsc.view
{
    /// <summary>
    /// 属性栏的内容：线宽（按钮名 Size 加宽度）、字号（PART_FontSize）、颜色（按钮名 Color，DataContext 为画刷）
    /// 改动后交给 PrtscWindow.DoItemSizeColor 应用到已选中的元素
    /// </summary>
    [TemplatePart(Name = "PART_FontSize", Type = typeof(ComboBox))]
    public class ToolBase : Control
    {
        private const int DefaultFontSize = 16;
        private ComboBox _FontBox;
        private int fontSize = DefaultFontSize;

        static ToolBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolBase), new FrameworkPropertyMetadata(typeof(ToolBase)));
        }

        public static ToolBase Self { get; private set; }

        public ToolBase()
        {
            Self = this;
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnClick));
            Clear();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _FontBox = GetTemplateChild("PART_FontSize") as ComboBox;
            if (_FontBox != null) {
                _FontBox.SelectedValue = fontSize;
                _FontBox.SelectionChanged += OnFontSizeChanged;
            }
        }

        /// <summary>
        /// 恢复默认：3 像素红色线条，默认字号
        /// </summary>
        public void Clear()
        {
            BarType = Bar.SizeColor;
            LineThickness = 3;
            LineBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F0212A"));
            FontSize = DefaultFontSize;
        }

        /// <summary>
        /// 文字字号（像素），隐藏 Control.FontSize
        /// </summary>
        public new int FontSize
        {
            get { return fontSize; }
            set {
                fontSize = value;
                if (_FontBox != null) {
                    _FontBox.SelectedValue = value;
                }
            }
        }

        /// <summary>
        /// 箭头轮廓：[0] 起点，[1][5] 箭杆在箭头底部的两侧，[2][4] 两翼，[3] 终点。
        /// 起点尖细、向终点渐宽，箭头大小随线宽增加，不超过箭头全长
        /// </summary>
        public List<Point> CreateArrow(Point start, Point end)
        {
            Vector dir = end - start;
            double length = dir.Length;
            if (length == 0) {
                return new List<Point> { start, start, start, start, start, start };
            }
            dir /= length;
            Vector normal = new Vector(-dir.Y, dir.X);
            double head = Math.Min(length, 10 + LineThickness * 3);
            double wing = head * 0.5, shaft = head * 0.2;
            Point root = end - dir * head;
            return new List<Point> {
                start,
                root + normal * shaft,
                root + normal * wing,
                end,
                root - normal * wing,
                root - normal * shaft
            };
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            FrameworkElement source = (FrameworkElement)e.OriginalSource;
            if (source.Name == "Color") {
                SizeColorBar.Self.UpdateColor((SolidColorBrush)source.DataContext);
            } else if (source.Name.StartsWith("Size")) {
                LineThickness = double.Parse(source.Name.Substring(4));
            } else {
                return;
            }
            PrtscWindow.Entity().DoItemSizeColor();
        }

        private void OnFontSizeChanged(object sender, SelectionChangedEventArgs e)
        {
            // 只响应下拉框里的点选；选中文字时由代码同步的字号不再回写
            if (!_FontBox.IsDropDownOpen || _FontBox.SelectedValue is null) {
                return;
            }
            fontSize = (int)_FontBox.SelectedValue;
            PrtscWindow.Entity().DoItemSizeColor();
        }

        public static readonly DependencyProperty BarTypeProperty = DependencyProperty.Register("BarType", typeof(Bar), typeof(ToolBase), new PropertyMetadata(Bar.SizeColor));
        public Bar BarType
        {
            get { return (Bar)GetValue(BarTypeProperty); }
            set { SetValue(BarTypeProperty, value); }
        }

        public static readonly DependencyProperty LineThicknessProperty = DependencyProperty.Register("LineThickness", typeof(double), typeof(ToolBase), new PropertyMetadata(3.0));
        public double LineThickness
        {
            get { return (double)GetValue(LineThicknessProperty); }
            set { SetValue(LineThicknessProperty, value); }
        }

        public static readonly DependencyProperty LineBrushProperty = DependencyProperty.Register("LineBrush", typeof(SolidColorBrush), typeof(ToolBase), new PropertyMetadata(null));
        public SolidColorBrush LineBrush
        {
            get { return (SolidColorBrush)GetValue(LineBrushProperty); }
            set { SetValue(LineBrushProperty, value); }
        }
    }
}
