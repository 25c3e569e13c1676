using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace taldevo.ui.prtsc
{
    /// <summary>
    /// 屏幕截取与像素读取；截取失败时返回 null，由调用方提示
    /// </summary>
    public static class PrtscUtil
    {
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// 截取整个主屏（物理像素）
        /// </summary>
        public static void GetFullBitmapSource(out Bitmap bmp, out BitmapSource source)
        {
            bmp = null;
            source = null;
            try {
                System.Drawing.Rectangle bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
                bmp = Capture(bounds.X, bounds.Y, bounds.Width, bounds.Height);
                source = ToBitmapSource(bmp);
            } catch (Exception e) {
                App.Debug("[PRTSC FULL]" + e.Message);
                bmp?.Dispose();
                bmp = null;
                source = null;
            }
        }

        /// <summary>
        /// 截取屏幕区域，参数为 WPF 单位
        /// </summary>
        public static Bitmap GetBitmap(double x, double y, int width, int height)
        {
            try {
                double scale = ScreenUtil.ScreenScale;
                return Capture((int)(x * scale), (int)(y * scale), (int)(width * scale), (int)(height * scale));
            } catch (Exception e) {
                App.Debug("[PRTSC AREA]" + e.Message);
                return null;
            }
        }

        public static BitmapSource GetBitmapSource(double x, double y, int width, int height)
        {
            using (Bitmap bmp = GetBitmap(x, y, width, height)) {
                return bmp is null ? null : ToBitmapSource(bmp);
            }
        }

        public static void SaveToPng(BitmapSource source, string file)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            using (FileStream stream = new FileStream(file, FileMode.Create)) {
                encoder.Save(stream);
            }
        }

        /// <summary>
        /// 放大镜里显示的像素坐标
        /// </summary>
        public static string GetSize(int width, int height)
        {
            return width + " * " + height;
        }

        /// <summary>
        /// 像素颜色 #RRGGBB，坐标超出图片时取最近的边缘像素
        /// </summary>
        public static string GetHexColor(Bitmap bmp, int x, int y)
        {
            System.Drawing.Color c = GetPixel(bmp, x, y);
            return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        /// <summary>
        /// 像素亮度（0.299R + 0.587G + 0.114B）不低于 128 即为浅色
        /// </summary>
        public static bool IsLightColor(Bitmap bmp, int x, int y)
        {
            System.Drawing.Color c = GetPixel(bmp, x, y);
            return c.R * 299 + c.G * 587 + c.B * 114 >= 128000;
        }

        /// <summary>
        /// 把元素放到 zIndex 层，返回它的新层级
        /// </summary>
        public static int ToFront(FrameworkElement element, int zIndex)
        {
            Panel.SetZIndex(element, zIndex);
            return zIndex;
        }

        private static System.Drawing.Color GetPixel(Bitmap bmp, int x, int y)
        {
            return bmp.GetPixel(Math.Max(0, Math.Min(x, bmp.Width - 1)), Math.Max(0, Math.Min(y, bmp.Height - 1)));
        }

        private static Bitmap Capture(int x, int y, int width, int height)
        {
            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            try {
                using (Graphics g = Graphics.FromImage(bmp)) {
                    // CaptureBlt 连同分层窗口（截图窗口本身的标注）一起截取
                    g.CopyFromScreen(x, y, 0, 0, bmp.Size, CopyPixelOperation.SourceCopy | CopyPixelOperation.CaptureBlt);
                }
                return bmp;
            } catch {
                bmp.Dispose();
                throw;
            }
        }

        internal static BitmapSource ToBitmapSource(Bitmap bmp)
        {
            IntPtr hBitmap = bmp.GetHbitmap();
            try {
                BitmapSource source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                source.Freeze();
                return source;
            } finally {
                DeleteObject(hBitmap);
            }
        }
    }
}
