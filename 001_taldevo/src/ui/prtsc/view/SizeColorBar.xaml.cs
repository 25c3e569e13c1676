/*
 * Provides the options bar that sits under the screenshot toolbar and shows size, colour or font
 * choices for the active drawing tool. Its look comes from the theme style for this type, which
 * must supply a ToolBase named PART_ToolBase; every Update method writes thickness, brush or bar
 * type into that part, so they only work after OnApplyTemplate has run. The Selected tool decides
 * which bar layout ToolBase shows and which move cursor the draw area uses. The selected colour is
 * kept in two places: the brush on ToolBase and a DefaultColor on AppUI.Self. Shared state lives
 * in statics: the last constructed instance and lazily built colour and font-size tables.
 */
using taldevo.ui.prtsc.view;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Collections.Generic;

namespace taldevo.ui.prtsc.view
{
    /// <summary>
    /// The template must contain a ToolBase with this name; if it is missing or of another type,
    /// _ToolBase stays null and every Update method below throws.
    /// </summary>
    [TemplatePart(Name = "PART_ToolBase", Type = typeof(ToolBase))]
    public class SizeColorBar : Control
    {
        /// <summary>
        /// Set only in OnApplyTemplate, so it is null between construction and template
        /// application.
        /// </summary>
        private ToolBase _ToolBase = null;
        /// <summary>
        /// Holds the most recently constructed instance, because each constructor call overwrites
        /// it; static callers reach the bar through Self.
        /// </summary>
        private static SizeColorBar _Self = null;
        /// <summary>
        /// Built on first read of ColorBars; a null assigned through the setter makes the next read
        /// rebuild the default list.
        /// </summary>
        private static List<SolidColorBrush> _ColorBars = null;

        /// <summary>
        /// Keys equal their values, from 8 to 22 in steps of 2, built on first read of FontSizes.
        /// </summary>
        private static Dictionary<int, int> _FontSizes = null;

        static SizeColorBar()
        {
            _Self = null;
            // Selected defaults to Tool.Null, so OnSelectedValueChanged first runs only when a
            // real tool is assigned.
            ColorBarLeftProperty = DependencyProperty.Register("ColorBarLeft", typeof(double), typeof(SizeColorBar), new PropertyMetadata(0.0, OnCanvasLeftPropertyChanged));

            ColorBarTopProperty = DependencyProperty.Register("ColorBarTop", typeof(double), typeof(SizeColorBar), new PropertyMetadata(0.0, OnCanvasTopPropertyChanged));

            SelectedProperty = DependencyProperty.Register("Selected", typeof(Tool), typeof(SizeColorBar), new PropertyMetadata(Tool.Null, OnSelectedPropertyChanged));

            // Tells WPF to look up the default style keyed by SizeColorBar, which is where the
            // PART_ToolBase template comes from.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SizeColorBar), new FrameworkPropertyMetadata(typeof(SizeColorBar)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _ToolBase = GetTemplateChild("PART_ToolBase") as ToolBase;
        }

        public static SizeColorBar Self
        {
            get { return SizeColorBar._Self; }
            set { SizeColorBar._Self = value; }
        }

        public SizeColorBar()
        {
            _Self = this;
        }

        /// <summary>
        /// Aligns the bar's left edge with the toolbar and places its top five units below the
        /// toolbar top plus this bar's own height. For example, toolbar top 100 and ActualHeight 30
        /// give ColorBarTop 135. This reads ToolsBar.Self, so a toolbar must already exist.
        /// </summary>
        public void UpdateSizeColorBarLoc()
        {
            ColorBarLeft = ToolsBar.Self.ToolBarLeft;
            ColorBarTop = ToolsBar.Self.ToolBarTop + this.ActualHeight + 5;
        }

        /// <summary>
        /// Resets the tool options to thickness 3 and red, then picks the bar layout, moves the bar
        /// and clears the selection state in the screenshot window.
        /// </summary>
        public void UpdateToolBar()
        {
            _ToolBase.LineThickness = 3;
            // Same red as the first ColorBars entry, so the brush and AppUI.Self.SelectColor stay
            // in agreement.
            _ToolBase.LineBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F0212A"));
            AppUI.Self.SelectColor = DefaultColor.Red;

            UpdateBarType();
            UpdateSizeColorBarLoc();
            PrtscWindow.Entity().ClearSelectState();
        }

        /// <summary>
        /// Tools not listed, including Tool.Null, leave the current BarType unchanged.
        /// </summary>
        public void UpdateBarType()
        {
            switch (Selected)
            {
                case ui.prtsc.Tool.Rectangle:
                case ui.prtsc.Tool.Ellipse:
                case ui.prtsc.Tool.Arrow:
                case ui.prtsc.Tool.Pen:
                    _ToolBase.BarType = Bar.SizeColor;
                    break;
                case ui.prtsc.Tool.Text:
                    _ToolBase.BarType = Bar.FontColor;
                    break;
                case ui.prtsc.Tool.Mosaic:
                    _ToolBase.BarType = Bar.Size;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The brush is always applied, but the DefaultColor is found by matching the brush's
        /// #AARRGGBB text. A known colour with an alpha other than FF, or any colour outside the
        /// seven, still keeps its brush but records Red.
        /// </summary>
        public void UpdateColor(SolidColorBrush brush)
        {
            _ToolBase.LineBrush = brush;

            switch (brush.ToString())
            {
                case "#FFF0212A":
                    AppUI.Self.SelectColor = DefaultColor.Red;
                    break;
                case "#FFF8E63F":
                    AppUI.Self.SelectColor = DefaultColor.Yellow;
                    break;
                case "#FF5CA4E5":
                    AppUI.Self.SelectColor = DefaultColor.Blue;
                    break;
                case "#FF8FD53B":
                    AppUI.Self.SelectColor = DefaultColor.Green;
                    break;
                case "#FF000000":
                    AppUI.Self.SelectColor = DefaultColor.Black;
                    break;
                case "#FFABABAB":
                    AppUI.Self.SelectColor = DefaultColor.Gray;
                    break;
                case "#FFFFFFFF":
                    AppUI.Self.SelectColor = DefaultColor.White;
                    break;
                default:
                    AppUI.Self.SelectColor = DefaultColor.Red;
                    break;
            }
        }

        /// <summary>
        /// Inverse of the mapping in UpdateColor, giving the same #AARRGGBB text; any unlisted
        /// value returns the red string.
        /// </summary>
        public string GetColor(DefaultColor color)
        {
            switch (color)
            {
                case DefaultColor.Red:
                    return "#FFF0212A";
                case DefaultColor.Yellow:
                    return "#FFF8E63F";
                case DefaultColor.Blue:
                    return "#FF5CA4E5";
                case DefaultColor.Green:
                    return "#FF8FD53B";
                case DefaultColor.Black:
                    return "#FF000000";
                case DefaultColor.Gray:
                    return "#FFABABAB";
                case DefaultColor.White:
                    return "#FFFFFFFF";
                default:
                    return "#FFF0212A";
            }
        }

        /// <summary>
        /// The seven brushes are in the same order as the cases in UpdateColor and GetColor.
        /// Six-digit codes parse with full alpha, so their ToString matches those cases.
        /// </summary>
        public static List<SolidColorBrush> ColorBars
        {
            get
            {
                if (_ColorBars == null)
                {
                    _ColorBars = new List<SolidColorBrush>
                {
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F0212A")),
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F8E63F")),
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5CA4E5")),
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString("#8FD53B")),
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000")),
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ABABAB")),
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"))
                };
                }

                return _ColorBars;
            }
            set
            {
                _ColorBars = value;
            }
        }

        /// <summary>
        /// Same lazy pattern as ColorBars; a dictionary assigned through the setter replaces the
        /// defaults until null is assigned again.
        /// </summary>
        public static Dictionary<int, int> FontSizes
        {
            get
            {
                if (_FontSizes == null)
                {
                    _FontSizes = new Dictionary<int, int>();
                    _FontSizes[8] = 8;
                    _FontSizes[10] = 10;
                    _FontSizes[12] = 12;
                    _FontSizes[14] = 14;
                    _FontSizes[16] = 16;
                    _FontSizes[18] = 18;
                    _FontSizes[20] = 20;
                    _FontSizes[22] = 22;
                }

                return _FontSizes;
            }
            set
            {
                _FontSizes = value;
            }
        }

        public static readonly DependencyProperty ColorBarLeftProperty;
        public double ColorBarLeft
        {
            get { return (double)GetValue(ColorBarLeftProperty); }
            set { SetValue(ColorBarLeftProperty, value); }
        }
        /// <summary>
        /// Forwards to an instance hook that does nothing, so a change only stores the new value.
        /// </summary>
        private static void OnCanvasLeftPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is SizeColorBar)
            {
                (obj as SizeColorBar).OnCanvasLeftValueChanged();
            }
        }

        protected void OnCanvasLeftValueChanged()
        {
        }

        public static readonly DependencyProperty ColorBarTopProperty;
        public double ColorBarTop
        {
            get { return (double)GetValue(ColorBarTopProperty); }
            set { SetValue(ColorBarTopProperty, value); }
        }
        private static void OnCanvasTopPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is SizeColorBar)
            {
                (obj as SizeColorBar).OnCanvasTopValueChanged();
            }
        }

        protected void OnCanvasTopValueChanged()
        {
        }

        public static readonly DependencyProperty SelectedProperty;
        public Tool Selected
        {
            get { return (Tool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }
        private static void OnSelectedPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is SizeColorBar)
            {
                (obj as SizeColorBar).OnSelectedValueChanged();
            }
        }

        /// <summary>
        /// With no drawing tool selected, the draw area gets the four-way move cursor; any tool
        /// switches it to the arrow cursor. This needs PrtscWindow.Entity() and its DrawAreaView to
        /// exist whenever Selected changes.
        /// </summary>
        protected void OnSelectedValueChanged()
        {
            if (Selected == Tool.Null)
            {
                PrtscWindow.Entity().DrawAreaView.MoveCursor = System.Windows.Input.Cursors.SizeAll;
            }
            else
            {
                PrtscWindow.Entity().DrawAreaView.MoveCursor = System.Windows.Input.Cursors.Arrow;
            }
        }
    }
}
