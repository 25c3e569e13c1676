/*
 * Builds one row of the clipboard history as a WPF Grid: column 0 holds a preview of the stored
 * file, and column 1 holds a pin checkbox and a delete button, with a grey bottom border across
 * both. The constructor takes the row's file path from user.clipboards at the given index and
 * ticks the pin box when that index is below user.topSize, so pinned entries are the first topSize
 * items. Each action is handed back to the owning Clipboard_MKII window: pin changes, deletion,
 * pasting on a left click, and hover state. Preview runs inside the constructor, so isBroken is
 * already decided before any click can reach Paste.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace taldevo.ui.shortcut
{
    /// <summary>
    /// 剪贴板历史的一行：预览(图片、RTF 或文字)、置顶勾选与删除；点击即粘贴该条
    /// </summary>
    public class Clipboard_List_Item : Grid
    {
        public string path;
        public CheckBox SetTop = new CheckBox { ToolTip = "置顶", Margin = new Thickness(0, 0, 6, 0) };
        /// <summary>
        /// 文件已丢失或无法读取，点击时不粘贴
        /// </summary>
        bool isBroken;

        public Clipboard_List_Item(UserInfo user, int index, Clipboard_MKII window)
        {
            path = user.clipboards[index];
            // With topSize 2, rows at index 0 and 1 start checked and rows from index 2 on start
            // unchecked.
            SetTop.IsChecked = index < user.topSize;
            Background = Brushes.White;
            Width = 300;
            ColumnDefinitions.Add(new ColumnDefinition());
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Border line = new Border { BorderBrush = new SolidColorBrush(Color.FromRgb(0xE5, 0xE5, 0xE5)), BorderThickness = new Thickness(0, 0, 0, 1) };
            SetColumnSpan(line, 2);
            Children.Add(line);
            // Added without SetColumn, so the preview sits in the first, star-sized column while
            // the buttons take only the width they need.
            Children.Add(Preview());

            Button del = new Button { Content = "删除", Margin = new Thickness(0, 8, 8, 0), VerticalAlignment = VerticalAlignment.Top };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0), VerticalAlignment = VerticalAlignment.Top };
            buttons.Children.Add(SetTop);
            buttons.Children.Add(del);
            SetColumn(buttons, 1);
            Children.Add(buttons);

            // Reads IsChecked after WPF has toggled it, so the window receives the new state.
            SetTop.Click += (s, e) => window.SetTop(this, SetTop.IsChecked == true);
            del.Click += (s, e) => window.DelItem(this);
            // Fires for clicks anywhere on the row that reach the Grid, which is why the text
            // preview turns hit testing off.
            MouseLeftButtonUp += (s, e) => window.Paste(path, isBroken);
            // Each row sets this window flag on enter and clears it on leave.
            MouseEnter += (s, e) => window.isMouseOnListItem = true;
            MouseLeave += (s, e) => window.isMouseOnListItem = false;
        }

        /// <summary>
        /// .png/.jpg 显示图片，.rtf 显示富文本，.txt 显示 Unicode 文字；读取失败显示损坏图标
        /// </summary>
        FrameworkElement Preview()
        {
            Thickness margin = new Thickness(12, 8, 8, 8);
            try
            {
                // EndsWith is case-sensitive here, so a file ending in ".TXT" falls through to the
                // image branch, where decoding fails and the broken icon is shown.
                if (path.EndsWith(".rtf") || path.EndsWith(".txt"))
                {
                    // With hit testing off, clicks and hovering pass through the read-only box to
                    // the row underneath.
                    RichTextBox text = new RichTextBox { IsReadOnly = true, BorderThickness = new Thickness(0), Background = Brushes.Transparent, MaxHeight = 120, Margin = margin, IsHitTestVisible = false };
                    // FileShare.ReadWrite lets the preview open a file that another handle still
                    // has open for writing.
                    using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        TextRange range = new TextRange(text.Document.ContentStart, text.Document.ContentEnd);
                        if (path.EndsWith(".rtf"))
                            range.Load(fs, DataFormats.Rtf);
                        else
                            range.Text = new StreamReader(fs, Encoding.Unicode).ReadToEnd();
                    }
                    return text;
                }
                BitmapImage img = new BitmapImage();
                img.BeginInit();
                // OnLoad decodes the whole image at EndInit and does not keep the file open, so a
                // missing or bad file throws inside this try.
                img.CacheOption = BitmapCacheOption.OnLoad;
                // Decodes at 280 pixels wide, with the height scaled to keep the aspect ratio, to
                // fit the 300-wide row with little memory.
                img.DecodePixelWidth = 280;
                // Uri needs an absolute path; a relative one throws UriFormatException and ends in
                // the catch.
                img.UriSource = new Uri(path);
                img.EndInit();
                return new Image { Source = img, Stretch = Stretch.Uniform, MaxHeight = 120, Margin = margin, HorizontalAlignment = HorizontalAlignment.Left };
            }
            catch (Exception e)
            {
                App.Debug("[CLIPBOARD ITEM] [" + path + "] [" + e.Message + "]");
                // Any failure, whether opening, parsing RTF or decoding, marks the row broken and
                // shows the placeholder image instead.
                isBroken = true;
                return new Image { Source = UIHelper.initImgSource("/res/image/file_broke.png"), Height = 100, Margin = margin, HorizontalAlignment = HorizontalAlignment.Left };
            }
        }
    }
}
