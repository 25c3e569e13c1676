/*
 * Shared WPF helpers that build frozen images from pack resources, downloaded bytes, embedded
 * resource bitmaps and local files, all through one private Load routine, plus small factories for
 * grid rows, labels and drop shadows. Failures while downloading or reading local images are
 * logged through App.Debug and reported as null or -1 instead of thrown, while icon extraction
 * lets its exception escape. UpdateAnswer writes the reply into the singleton toast window on that
 * window's UI thread, so it can be called from background threads.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace taldevo
{
    /// <summary>
    /// 界面公用方法：图片加载、文件图标、标签、行、阴影与卡片失败时的回复
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// 读完即冻结，可在任意线程创建后交给界面线程使用
        /// </summary>
        static BitmapImage Load(Uri uri, Stream stream)
        {
            // Exactly one of uri and stream is given by the callers below; the other stays null.
            BitmapImage img = new BitmapImage();
            img.BeginInit();
            // OnLoad decodes the whole image during EndInit, so the stream or file is no longer
            // needed once this method returns.
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.UriSource = uri;
            img.StreamSource = stream;
            img.EndInit();
            img.Freeze();
            return img;
        }

        /// <summary>
        /// 程序内的图片，path 如 "/res/image/menu_up.png"
        /// </summary>
        public static ImageSource initImgSource(string path)
        {
            return Load(new Uri("pack://application:,,," + path), null);
        }

        /// <summary>
        /// 网络图片，下载或解码失败时为 null
        /// </summary>
        public static ImageSource initNetworkImg(string url)
        {
            try
            {
                // The full download is wrapped in a MemoryStream; any network or decode exception
                // falls to the catch and yields null.
                return Load(null, new MemoryStream(HttpHelper.GetStream(url)));
            }
            catch (Exception e)
            {
                App.Debug("[NETWORK IMAGE] [" + url + "] [" + e.Message + "]");
                return null;
            }
        }

        /// <summary>
        /// Properties.Resources 中按名称取的位图，如 "weather_0"；没有该名称时为 null
        /// </summary>
        public static ImageSource getSource(string name)
        {
            System.Drawing.Bitmap bitmap = (System.Drawing.Bitmap)Properties.Resources.ResourceManager.GetObject(name);
            if (bitmap == null)
                return null;
            MemoryStream stream = new MemoryStream();
            // Re-encoded as PNG into memory because BitmapImage cannot take a System.Drawing
            // bitmap directly.
            bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            // Rewind after Save, otherwise decoding would start at the end of the stream and find
            // no data.
            stream.Position = 0;
            return Load(null, stream);
        }

        /// <summary>
        /// 把文件、程序或快捷方式的图标放进 image；文件不存在时抛出异常
        /// </summary>
        public static void setPathIconToImage(string path, Image image)
        {
            using (System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(path))
            {
                image.Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }

        /// <summary>
        /// 本地图片按 area 等比缩放后放进 image：1 成功，2 超过 maxSize 字节，-1 读取失败
        /// </summary>
        public static int SetPathToImage(string path, double maxSize, Point area, Image image)
        {
            try
            {
                // maxSize is compared in bytes; a missing file throws here and ends in -1 rather
                // than 2.
                if (new FileInfo(path).Length > maxSize)
                    return 2;
                BitmapImage img = Load(new Uri(path), null);
                // The display size is capped to area without enlarging small images; see
                // CompareBitmapImage for the scaling.
                Point size = Utils.CompareBitmapImage(img, area);
                image.Width = size.X;
                image.Height = size.Y;
                image.Source = img;
                return 1;
            }
            catch (Exception e)
            {
                App.Debug("[PATH IMAGE] [" + path + "] [" + e.Message + "]");
                return -1;
            }
        }

        /// <summary>
        /// Appends count rows of the same height and returns the same grid so calls can be chained;
        /// count 0 or less adds nothing.
        /// </summary>
        public static Grid AddGridRow(Grid grid, int count, GridLength height)
        {
            for (int i = 0; i < count; i++)
                grid.RowDefinitions.Add(new RowDefinition { Height = height });
            return grid;
        }

        /// <summary>
        /// 文字标签，背景透明以便整块可点
        /// </summary>
        public static Label SetLabel(string color, string text)
        {
            // The color string goes through BrushConverter, so forms like "#FF0000" or named
            // colors work and an unknown name throws.
            return new Label
            {
                Content = text,
                Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString(color),
                Background = Brushes.Transparent,
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
        }

        public static Effect SetShadow(int blur, int depth, double opacity, int direction)
        {
            return new DropShadowEffect { BlurRadius = blur, ShadowDepth = depth, Opacity = opacity, Direction = direction, Color = Colors.Black };
        }

        /// <summary>
        /// 在小爱弹窗中显示回复文字；ok 为 false(卡片无法显示)时收起卡片，文字随本轮对话提交显示
        /// </summary>
        public static void UpdateAnswer(bool ok, string text)
        {
            ToastViewMainWindow window = ToastViewMainWindow.Entity();
            // Invoke blocks until the UI thread has run the update.
            window.Dispatcher.Invoke(() =>
            {
                window.Answer.Text = text;
                // The card's Tag is copied to Answer before it may be cleared below, so the order
                // of these two steps matters.
                window.Answer.Tag = window.PageView.Tag;
                window.Answer.Visibility = Visibility.Visible;
                if (!ok)
                {
                    window.PageView.Tag = "";
                    window.PageView.Visibility = Visibility.Collapsed;
                }
            });
        }
    }
}
