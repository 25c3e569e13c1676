/*
 * Builds one expandable help entry. The constructor sets the title and widths, picks a default
 * image row height from imgType, and then lays out text and images in MainGrid according to the
 * numeric type listed below. Content may carry url and font markers, which DealStyleText turns
 * into links and bold runs. For multi-part content, AddContent splits it into segments and passes
 * each one to AddRow, which creates grid rows and sizes images through SetImgStyle. RowHeight and
 * imgHeights are shared state: SetImgStyle may overwrite RowHeight, and rows built later read the
 * new value. Main_Click either opens a link target or shows and hides MainGrid.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace taldevo
{
    /// <summary>
    /// ModelView.xaml 的交互逻辑
    /// </summary>
    public partial class ModelView : Page
    {
        //type:0:文字,非可折叠信息，1:图片
        //type:2:图片+文字，
        //type:3:文字＋底部图片，4扩展文字,定制的五期
        //type:5:扩展文字底部图片，6文字+全局图，
        //type:7:扩展文字中间图片则将图片地址标记符
        int ut = 0;
        /// <summary>
        /// Default image row height including 10 pixels of spacing; images are drawn at RowHeight -
        /// 10. The constructor resets it from imgType, and SetImgStyle may change it between rows.
        /// </summary>
        private int RowHeight = 190;
        private double dpiX = Utils.GetScreenScale();
        /// <summary>
        /// Set only when imgType contains a pipe; entries after the first are pixel heights read by
        /// SetImgStyle and by case 8.
        /// </summary>
        string[] imgHeights;
        public ModelView(int type, string imgType, int urlType, int width, int lineWidth, String title, String content, String imgSrc) //构造函数
        {
            InitializeComponent();
            Title.Content = title;
            CheckGrid.Width = width;
            Line.Width = lineWidth;
            MainGrid.Width = lineWidth;
            // This table runs before the pipe check, so a pipe-separated imgType falls to the
            // default of 190 before being rewritten to "6".
            switch (imgType)
            {
                case "1":
                    RowHeight = 70;
                    break;
                case "3":
                    RowHeight = 410;
                    break;
                case "5":
                    RowHeight = 310;
                    break;
                default:
                    RowHeight = 190;
                    break;
            }
            // Example: "0|120" gives imgHeights of "0" and "120", and later images get height 120
            // with RowHeight 130.
            if (imgType.Contains("|"))
            {
                imgHeights = imgType.Split('|');
                imgType = "6";
            }
            ut = urlType;
            switch (type)
            {
                case 0: //折叠，只有文字
                    Img.Visibility = Visibility.Hidden;
                    // Plain text is assigned directly; markup parsing only runs when a marker is
                    // present.
                    if (content.Contains("<url>") || content.Contains("<font>"))
                    {
                        DealStyleText(Main, content);
                    }
                    else
                    {
                        Main.Text = content;
                    }
                    break;
                case 1: //无折叠目录，且只有图片
                    Main.Visibility = Visibility.Hidden;
                    String[] spldImgType = { "@Img" };
                    // Several images are separated by "@Img"; each one gets its own new row and
                    // size from SetImgStyle.
                    String[] images = imgSrc.Split(spldImgType, StringSplitOptions.None);
                    if (images.Length > 1)
                    {
                        for (int i = 0; i < images.Length; i++)
                        {
                            RowDefinition row = new RowDefinition();
                            MainGrid.RowDefinitions.Add(row);
                            Image img = new Image();
                            if (dpiX > 1)
                            {
                                images[i] = images[i].Replace("@1x", "");
                            }
                            // "_@BC" is removed before "_@B"; in the other order, "_@B" would
                            // match inside "_@BC" and leave a stray "C" in the path.
                            img.Source = UIHelper.initImgSource(images[i].Replace("_@BC", "").Replace("_@B", "").Replace("_@S", ""));
                            SetImgStyle(img, i, imgType, images[i]);
                            Grid.SetRow(img, MainGrid.RowDefinitions.Count - 2);
                            MainGrid.Children.Add(img);
                        }
                    }
                    else
                    {
                        Img.Height = RowHeight - 10;
                        if (dpiX > 1)
                        {
                            imgSrc = imgSrc.Replace("@1x", "");
                        }
                        Img.Source = UIHelper.initImgSource(imgSrc.Replace("_@BC", "").Replace("_@B", "").Replace("_@S", ""));
                    }
                    break;
                case 2:
                case 3:
                case 4:
                case 5:
                case 7:
                    AddContent(type, imgType, content, imgSrc);
                    break;
                case 6: //带全局图
                    // Puts the single image above the text by swapping their grid rows.
                    Img.SetValue(Grid.RowProperty, 0);
                    Main.SetValue(Grid.RowProperty, 1);
                    Main.Text = content;
                    Img.Height = RowHeight - 10;
                    if (dpiX > 1)
                    {
                        imgSrc = imgSrc.Replace("@1x", "");
                    }
                    Img.Source = UIHelper.initImgSource(imgSrc.Replace("_@BC", "").Replace("_@B", "").Replace("_@S", ""));
                    break;
                case 8:
                    Img.SetValue(Grid.RowProperty, 0);
                    Main.SetValue(Grid.RowProperty, 1);
                    DealStyleText(Main, content);
                    // With a pipe-separated imgType, the image height is taken from imgHeights
                    // only when there are exactly two entries; with any other count, Img keeps its
                    // existing height.
                    if (imgType == "6")
                    {
                        if (imgHeights.Length == 2)
                        {
                            Img.Height = int.Parse(imgHeights[1]);
                        }
                    }
                    else
                    {
                        Img.Height = RowHeight - 10;
                    }
                    if (dpiX > 1)
                    {
                        imgSrc = imgSrc.Replace("@1x", "");
                    }
                    Img.Source = UIHelper.initImgSource(imgSrc.Replace("_@BC", "").Replace("_@B", "").Replace("_@S", ""));
                    break;
            }
        }

        /// <summary>
        /// Splits content on the four tags so each tagged span becomes its own segment, then adds
        /// one inline per segment. Example: "see &lt;url&gt;abc&lt;/url&gt; now" gives "see ",
        /// "abc" and " now", and "abc" becomes the link. A segment is compared only with the inner
        /// text of the first url match and the first font match. Any segment with equal text is
        /// styled, including untagged text.
        /// </summary>
        private void DealStyleText(TextBlock tb, String content)
        {
            String[] split = { "<url>", "</url>", "<font>", "</font>" };
            String[] datas = content.Split(split, StringSplitOptions.None);
            MatchCollection url = Regex.Matches(content, "<url>.*?</url>");
            MatchCollection font = Regex.Matches(content, "<font>.*?</font>");
            for (int j = 0; j < datas.Length; j++)
            {
                Run run = new Run(datas[j]);
                if (url.Count > 0 && datas[j].Equals(url[0].Value.Replace("<url>", "").Replace("</url>", "")))
                {
                    Hyperlink link = new Hyperlink(run);
                    Color color = (Color)ColorConverter.ConvertFromString("#2B8DFF");
                    // The visible text is stored as the link target and read back by Main_Click.
                    link.Tag = datas[j];
                    link.Click += Main_Click;
                    link.MouseEnter += Link_Mouse;
                    link.MouseLeave += Link_Mouse;
                    link.Foreground = new SolidColorBrush(color);
                    link.TextDecorations = null;
                    tb.Inlines.Add(link);
                }
                else if (font.Count > 0 && datas[j].Equals(font[0].Value.Replace("<font>", "").Replace("</font>", "")))
                {
                    run.FontWeight = FontWeights.Bold;
                    tb.Inlines.Add(run);
                }
                else
                {
                    tb.Inlines.Add(run);
                }
            }
        }

        private void AddContent(int type, String imgType, string content, String imgSrc)
        {
            String[] spldImgType = { "@Img", "@NoI" };
            String[] text = content.Split(spldImgType, StringSplitOptions.None);
            RowDefinitionCollection rdc = MainGrid.RowDefinitions;
            // Removes the first two existing row definitions so the rows built here start at index
            // 0; MainGrid must hold at least two rows at this point.
            rdc.RemoveAt(0);
            rdc.RemoveAt(0);
            String[] images = imgSrc.Split(spldImgType, StringSplitOptions.None);
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i].StartsWith("_@T"))
                {
                    RowDefinition rd = new RowDefinition();
                    MainGrid.RowDefinitions.Add(rd);
                    TextBlock t = new TextBlock();
                    SetTextStyle(t);
                    // Types 4 and 5 allow url and font markup in text rows; the other types show
                    // text as is.
                    if (type == 4|| type == 5)
                    {
                        DealStyleText(t, text[i].Replace("_@T", ""));
                    }
                    else
                    {
                        t.Text = text[i].Replace("_@T", "");
                    }
                    MainGrid.Children.Add(t);
                    Grid.SetRow(t, MainGrid.RowDefinitions.Count - 1);
                }
                else
                {
                    AddRow(type, i, imgType, text[i], images[i]);
                }
            }
        }

        /// <summary>
        /// Appends an image row and a text row, then places the image and text according to type.
        /// SetImgStyle runs first because it may change RowHeight, and that value is then used as
        /// the row height.
        /// </summary>
        private void AddRow(int type, int index, string imgType, String text, String src)
        {
            RowDefinition rd_img = new RowDefinition();
            RowDefinition rd_text = new RowDefinition();
            MainGrid.RowDefinitions.Add(rd_img);
            MainGrid.RowDefinitions.Add(rd_text);
            TextBlock t = new TextBlock();
            Image img = new Image();
            SetTextStyle(t);
            SetImgStyle(img, index, imgType, src);
            switch (type)
            {
                case 2: //图文
                case 4:
                    if(type == 2)
                    {
                        t.Text = text;
                    }
                    else
                    {
                        DealStyleText(t, text);
                    }
                    if (dpiX > 1)
                    {
                        src = src.Replace("@1x", "");
                    }
                    img.Source = UIHelper.initImgSource(src.Replace("_@BC", "").Replace("_@B", "").Replace("_@S", ""));
                    // Image goes in the first of the two new rows and text in the second, so the
                    // image sits above its caption.
                    Grid.SetRow(img, MainGrid.RowDefinitions.Count - 2);
                    Grid.SetRow(t, MainGrid.RowDefinitions.Count - 1);
                    MainGrid.RowDefinitions[MainGrid.RowDefinitions.Count - 2].Height = new GridLength(RowHeight);
                    break;
                case 3://文字+图片(底部)
                case 5:
                case 7:
                    if (type == 3)
                    {
                        t.Text = text;
                    }
                    else
                    {
                        DealStyleText(t, text);
                    }
                    // Several images in one segment are separated by '#'; count is the number of
                    // extra images beyond the first.
                    String[] arr_img = src.Split('#');
                    int count = arr_img.Length - 1;
                    // Type 7 adds count more rows. Image i goes in row Count - i - 1, so the
                    // images fill from the bottom upward. Example: with n rows before AddRow and
                    // three images, the total is n + 4; the images land in rows n+3, n+2 and n+1,
                    // and the text in row n.
                    if (type == 7)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            RowDefinition row = new RowDefinition();
                            MainGrid.RowDefinitions.Add(row);
                        }
                        for(int i = 0; i < arr_img.Length; i++)
                        {
                            Image image = new Image();
                            if (dpiX > 1)
                            {
                                arr_img[i] = arr_img[i].Replace("@1x", "");
                            }
                            image.Source = UIHelper.initImgSource(arr_img[i].Replace("_@BC", "").Replace("_@B", "").Replace("_@S", ""));
                            SetImgStyle(image, i, imgType, arr_img[i]);
                            Grid.SetRow(image, MainGrid.RowDefinitions.Count - i - 1);
                            MainGrid.RowDefinitions[MainGrid.RowDefinitions.Count - i - 1].Height = new GridLength(RowHeight);
                            MainGrid.Children.Add(image);
                        }
                    }
                    else
                    {
                        if (dpiX > 1)
                        {
                            src = src.Replace("@1x", "");
                        }
                        img.Source = UIHelper.initImgSource(src.Replace("_@BC", "").Replace("_@B", "").Replace("_@S", ""));
                        // With no '#' in src, count is 0, so the image is in the last row and the
                        // text is in the row above it.
                        Grid.SetRow(img, MainGrid.RowDefinitions.Count - 1 - count);
                        MainGrid.RowDefinitions[MainGrid.RowDefinitions.Count - 1 - count].Height = new GridLength(RowHeight);
                    }
                    Grid.SetRow(t, MainGrid.RowDefinitions.Count - 2 - count);
                    break;
                default:
                    break;
            }
            MainGrid.Children.Add(t);
            MainGrid.Children.Add(img);
        }

        private void SetTextStyle(TextBlock text)
        {
            Color color = (Color)ColorConverter.ConvertFromString("#999999");
            text.Margin = new Thickness(-7, 10, 2, 0);
            text.Foreground = new SolidColorBrush(color);
            text.LineHeight = 20;
            text.FontSize = 12;
            text.TextWrapping = TextWrapping.Wrap;
        }

        /// <summary>
        /// Fixes the width at 400 and sets the height from imgType. For "4" the height comes from a
        /// size marker in src, and for "6" it comes from imgHeights; both write RowHeight back as
        /// height + 10. Any other imgType keeps the constructor's RowHeight.
        /// </summary>
        private void SetImgStyle(Image img, int index, string imgType, String src)
        {
            img.Width = 400;
            switch (imgType)
            {
                case "4":
                    // "_@BC" is tested before "_@B" because a path with "_@BC" also contains
                    // "_@B".
                    if(src.Contains("_@BC"))
                    {
                        img.Height = 300;
                    }
                    else
                    {
                        if (src.Contains("_@S"))
                        {
                            img.Height = 60;
                        }
                        else if (src.Contains("_@B"))
                        {
                            img.Height = 400;
                        }
                        else
                        {
                            img.Height = 180;
                        }
                    }
                    RowHeight = (int)img.Height + 10;
                    break;
                case "6":
                    // With more than two entries, image index i reads entry i + 1, so the first
                    // entry is never used as a height. With exactly two entries, every image gets
                    // the second one.
                    if (imgHeights.Length > 2)
                    {
                        img.Height = int.Parse(imgHeights[index + 1]);
                        RowHeight = int.Parse(imgHeights[index + 1]) + 10;
                    }
                    else
                    {
                        img.Height = int.Parse(imgHeights[1]);
                        RowHeight = int.Parse(imgHeights[1]) + 10;
                    }
                    break;
                default:
                    img.Height = RowHeight - 10;
                    break;
            }
            img.HorizontalAlignment = HorizontalAlignment.Left;
            img.Margin = new Thickness(-7, 4, 0, 4);
        }

        /// <summary>
        /// 鼠标经过超链接文字变色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Link_Mouse(object sender, MouseEventArgs e)
        {
            // Handles both enter and leave. Leaving removes only the underline, and the blue set
            // on entry stays.
            if (e.RoutedEvent == Mouse.MouseLeaveEvent)
            {
                ((Hyperlink)sender).TextDecorations = null;
                return;
            }
            Color color = (Color)ColorConverter.ConvertFromString("#2B8DFF");
            ((Hyperlink)sender).Foreground = new SolidColorBrush(color);
            ((Hyperlink)sender).TextDecorations = TextDecorations.Baseline;
        }

        /// <summary>
        /// 点击超链接打开浏览器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Main_Click(object sender, RoutedEventArgs e)
        {
            if (sender.GetType().Equals(typeof(Hyperlink)))
            {
                String url = (String)((Hyperlink)sender).Tag;
                var urlLink = (url.Contains("http") || url.Contains("https")) ? url : "http://" + url;
                if (ut == 1)
                {
                    urlLink = urlLink.Replace("http://", "https://");
                }
                Utils.OpenWebStart(urlLink);
                return;
            }
            // When the sender is not a Hyperlink, this shows or hides MainGrid to match Check and
            // swaps the arrow icon.
            if (Check.IsChecked.Value)
            {
                MainGrid.Visibility = Visibility.Visible;
                Menu.Source = UIHelper.initImgSource("/res/image/menu_up.png");
            }
            else
            {
                MainGrid.Visibility = Visibility.Hidden;
                Menu.Source = UIHelper.initImgSource("/res/image/menu_down.png");
            }
        }
    }
}
