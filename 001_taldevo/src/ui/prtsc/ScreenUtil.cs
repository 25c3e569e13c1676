using System.Windows;

namespace taldevo.ui.prtsc
{
    /// <summary>
    /// 主屏尺寸（WPF 单位）与缩放比（物理像素 / WPF 单位）
    /// </summary>
    public static class ScreenUtil
    {
        public static double ScreenWidth => SystemParameters.PrimaryScreenWidth;

        public static double ScreenHeight => SystemParameters.PrimaryScreenHeight;

        public static double ScreenScale => System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / ScreenWidth;

        /// <summary>
        /// 给定大小的窗口在主屏居中时的左上角
        /// </summary>
        public static void GetScreenCenter(double width, double height, out double left, out double top)
        {
            left = (ScreenWidth - width) / 2;
            top = (ScreenHeight - height) / 2;
        }
    }
}
