using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace taldevo.ui.prtsc.view
{
    /// <summary>
    /// 截图工具栏：绘图工具（按钮名即 Tool 名）与撤销、设置、保存、取消、完成
    /// </summary>
    public class ToolsBar : Control
    {
        static ToolsBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolsBar), new FrameworkPropertyMetadata(typeof(ToolsBar)));
        }

        public static ToolsBar Self { get; private set; }

        public double ToolBarLeft { get; private set; }
        public double ToolBarTop { get; private set; }

        public ToolsBar()
        {
            Self = this;
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnClick));
        }

        /// <summary>
        /// 工具栏右对齐选区右下角，下方放不下工具栏和属性栏时放到选区上方，再放不下则放在选区内底部；属性栏随之移动。
        /// 位置只取自选区（p 在移动选区时是相对坐标，不可用）
        /// </summary>
        public void UpdateToolBarLoc(Point p)
        {
            FrameworkElement area = DrawArea.Self;
            double areaLeft = Canvas.GetLeft(area), areaTop = Canvas.GetTop(area);
            double areaBottom = areaTop + area.Height;
            double need = Height * 2 + 10;
            double left = areaLeft + area.Width - Width;
            double top = areaBottom + 5;
            if (top + need > ScreenUtil.ScreenHeight) {
                top = areaTop - need >= 0 ? areaTop - need : areaBottom - need;
            }
            ToolBarLeft = Math.Max(0, Math.Min(left, ScreenUtil.ScreenWidth - Width));
            ToolBarTop = Math.Max(0, top);
            Canvas.SetLeft(this, ToolBarLeft);
            Canvas.SetTop(this, ToolBarTop);
            SizeColorBar.Self.UpdateSizeColorBarLoc();
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            PrtscWindow win = PrtscWindow.Entity();
            string name = ((FrameworkElement)e.OriginalSource).Name;
            switch (name) {
            case "Undo":
                win.OnUndo();
                break;
            case "Setting":
                win.OnSetting();
                break;
            case "Save":
                win.OnSave();
                break;
            case "Cancel":
                win.OnCancel();
                break;
            case "OK":
                win.OnOK();
                break;
            default:
                Tool tool;
                if (!Enum.TryParse(name, out tool)) {
                    return;
                }
                // 再点已选的工具即取消，回到移动选区
                if (SizeColorBar.Self.Selected == tool) {
                    tool = Tool.Null;
                }
                AppUI.Self.SelectTool = SizeColorBar.Self.Selected = tool;
                if (tool == Tool.Null) {
                    win.ClearSelectState();
                    AppUI.Self.FrameMode = 3;
                } else {
                    SizeColorBar.Self.UpdateToolBar();
                    AppUI.Self.FrameMode = 5;
                }
                break;
            }
        }
    }
}
