using System.Windows;
using System.Windows.Controls.Primitives;

namespace taldevo.ui.prtsc.view
{
    /// <summary>
    /// 选区的拖动块：Move 为整个选区，其余为边、角上的控制点；拖动事件由 DrawArea 处理
    /// </summary>
    public class ThumbZoom : Thumb
    {
        static ThumbZoom()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ThumbZoom), new FrameworkPropertyMetadata(typeof(ThumbZoom)));
        }

        public Direction Direction { get; set; }
    }
}
