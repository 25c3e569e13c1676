/*
 * A WPF page that shows a title over a collapsible block made of a first text, an optional image
 * and a second text that can embed a clickable link. The constructor fills and sizes the controls
 * once. The checkbox handler then shows or hides the block and swaps the arrow icon, and it shows
 * First and Img again only if they have content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace taldevo
{
    public partial class SpinnerView: Page
    {
        public SpinnerView(string title, string first, string second, int width, int lineWidth, string path, string url)
        {
            this.InitializeComponent();
            this.Title.Content = title;
            this.First.Text = first;

            CheckGrid.Width = width;
            First.Width = lineWidth;
            Line.Width = lineWidth;
            Second.Width = lineWidth;

            // An empty path collapses the image and leaves its Source null, so Check_Click will
            // not show it again later.
            if (path != "")
            {
                Img.Source = UIHelper.initImgSource(path);
            }
            else
            {
                Img.Visibility = Visibility.Collapsed;
            }
 
            if (!"".Equals(url))
            {
                // The "@_URL" marker splits second around the link: "See @_URL now" puts "See " in
                // S1 and " now" in S2, and text without the marker leaves S2 empty.
                string[] ss = System.Text.RegularExpressions.Regex.Split(second, "@_URL");

                S1.Text = ss[0];
                Url.Text = url;
                S2.Text = ss.Length > 1 ? ss[1] : "";
            }
            else
            {
                Second.Text = second;
            }
        }

        private void Check_Click(object sender, RoutedEventArgs e)
        {
            if (Check.IsChecked.Value)
            {
                Second.Visibility = Visibility.Visible;
                Menu.Source = UIHelper.initImgSource("/res/image/menu_up.png");

                if (First.Text != "")
                {
                    First.Visibility = Visibility.Visible;
                }

                if (Img.Source != null)
                {
                    Img.Visibility = Visibility.Visible;
                }
            }
            else
            {
                Second.Visibility = Visibility.Collapsed;
                Menu.Source = UIHelper.initImgSource("/res/image/menu_down.png");
                Img.Visibility = Visibility.Collapsed;
                First.Visibility = Visibility.Collapsed;
            }
        }

        private void Url_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string url = Url.Text;
            Utils.OpenWebStart(url.Contains("http") || url.Contains("https") ? Url.Text : "http://" + Url.Text);
        }
    }
}
