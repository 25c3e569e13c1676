/*
 * Renders a general answer card from a message payload: titles, an optional image, a recipe
 * variant, a key/value abstract list, body text and an optional link. As in the device list, the
 * constructor starts a thread that reads the payload fields and then runs the layout on the UI
 * thread through Dispatcher.Invoke. The layout also computes the url field that the launcher click
 * opens. TextEvent and the focus handlers manage a copy button. The button appears next to a text
 * selection, copies the selection on click and hides when focus leaves.
 */
using taldevo.ui;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;

namespace taldevo
{
    public partial class GeneralView : System.Windows.Controls.Page
    {
        public ToastViewMainWindow father;
        /// <summary>
        /// This is the link target opened by Launcher_MouseLeftButtonUp. initView replaces it only
        /// inside the launcher branch, with either a derived url or an empty string.
        /// </summary>
        private String url = "http://www.baidu.com";
        public GeneralView(ToastViewMainWindow father, XaMessage msg)
        {
            InitializeComponent();
            // Losing keyboard focus anywhere on the page hides the copy button.
            this.LostKeyboardFocus += Main_LostKeyboardFocus;
            this.father = father;
            new System.Threading.Thread(() =>
            {
                initView(msg);
            }).Start();
        }

        private void initView(XaMessage msg)
        {
            // The outer try covers reading payload fields on the worker thread. The inner try
            // covers the UI work. Both end in the same logged apology answer.
            try
            {
                XaPayload payload = msg.payload;
                XaSkillIcon skillIcon = payload.skill_icon;
                List<XaImages> images = payload.images;
                List<XaAbstracts> abstracts = payload.abstracts;
                XaLauncher launcher = payload.launcher;
                XaTitle title = payload.title;
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {
                    try
                    {
                        // Empty titles collapse their text blocks first; later branches test the
                        // same strings again before filling them.
                        if ("".Equals(title.main_title))
                        {
                            MainTitle.Visibility = Visibility.Collapsed;
                        }
                        if ("".Equals(title.sub_title))
                        {
                            SubTitle.Visibility = Visibility.Collapsed;
                        }

                        // The recipe description switches to the food layout. The image is shown
                        // when the first source has a non-empty url; the food titles are filled
                        // only when there is no image.
                        if (skillIcon.description == "菜谱")
                        {
                            GridImages.Visibility = Visibility.Collapsed;
                            GridFoodImage.Visibility = Visibility.Visible;
                            if (images != null && (images.Count > 0 && images[0].sources != null) && images[0].sources.Count > 0 && images[0].sources[0].url.Length > 0)
                            {
                                FoodImage.Url = images[0].sources[0].url;
                                GridImageBorder.Visibility = Visibility.Visible;
                            } else
                            {
                                GridImageBorder.Visibility = Visibility.Collapsed;
                                if (!"".Equals(title.main_title))
                                {
                                    FoodMainTitle.Text = title.main_title;
                                }

                                if (!"".Equals(title.sub_title))
                                {
                                    FoodSubTitle.Text = title.sub_title;
                                }
                            }
                        }
                        else
                        {
                            GridFoodImage.Visibility = Visibility.Collapsed;
                            GridImages.Visibility = Visibility.Visible;
                            if (title != null)
                            {
                                if (!"".Equals(title.main_title))
                                {
                                    // The main title is cut to 8 characters plus "..." only when
                                    // it is longer than 10 and a subtitle is present; a title on
                                    // its own may stay longer.
                                    MainTitle.Text = title.main_title.Length > 10 && !"".Equals(title.sub_title) ? title.main_title.Substring(0, 8) + "..." : title.main_title;
                                }
                                // A subtitle containing a closing font tag is treated as absent. A
                                // shown subtitle is cut to 8 + "..." when it is over 10 characters
                                // and body text is present.
                                if (!"".Equals(title.sub_title) && !title.sub_title.Contains("</font>"))
                                {
                                    SubTitle.Text = title.sub_title.Length > 10 && !"".Equals(payload.text) ? title.sub_title.Substring(0, 8) + "..." : title.sub_title;
                                    Title.Margin = new Thickness(0, 6, 0, 0);
                                }
                                else if (MainTitle.Text.Length > 11)
                                {
                                    // Without a usable subtitle, a title over 11 characters is
                                    // capped at 25 + "...". Its top margin is 15 when more than
                                    // one Latin letter occurs, else 7.
                                    if (MainTitle.Text.Length > 25)
                                    {
                                        MainTitle.Text = MainTitle.Text.Substring(0, 25) + "...";
                                    }

                                    if (System.Text.RegularExpressions.Regex.Matches(MainTitle.Text, "[a-zA-Z]").Count > 1)
                                    {
                                        MainTitle.Margin = new Thickness(0, 15, 0, 0);
                                    }
                                    else
                                    {
                                        MainTitle.Margin = new Thickness(0, 7, 0, 0);
                                    }
                                }
                                else
                                {
                                    // Short titles without a subtitle get a 15-unit top margin.
                                    MainTitle.Margin = new Thickness(0, 15, 0, 0);
                                }
                            }

                            // With an image, the title is narrowed to 150. Without one, the title
                            // block moves to column 0, loses its margin and widens to 210.
                            if (images != null && (images.Count > 0 && images[0].sources != null) && images[0].sources.Count > 0 && images[0].sources[0].url.Length > 0)
                            {
                                Images.Visibility = Visibility.Visible;
                                Images.Url = images[0].sources[0].url;
                                Borders.Visibility = Visibility.Visible;
                                MainTitle.Width = 150;
                            }
                            else
                            {
                                Title.SetValue(Grid.ColumnProperty, 0);
                                Images.Visibility = Visibility.Collapsed;
                                Title.Margin = new Thickness(0, 0, 0, 0);
                                Borders.Visibility = Visibility.Collapsed;
                                MainTitle.Width = 210;
                            }
                        }

                        if (abstracts != null && abstracts.Count > 0)
                        {
                            List<Item> items = new List<Item>();
                            for (int i = 0; i < abstracts.Count; i++)
                            {
                                Item item = new Item();
                                // Each line is the key, a full-width colon and the value. A fixed
                                // suffix is first removed from the key, so a key ending in it
                                // shows only the bare key before the colon.
                                item.V = abstracts[i].k.Replace("：     (点击查看更多)", "") + "：" + abstracts[i].v;
                                items.Add(item);
                            }
                            DataAbstracts.ItemsSource = items;
                        } else
                        {
                            DataAbstracts.Visibility = Visibility.Collapsed;
                        }

                        // Launcher links are considered unless the skill description names one of
                        // the two excluded sources.
                        if (launcher != null && skillIcon.description != "百度百科" && skillIcon.description != "百科名医")
                        {
                            if (launcher.intent != null && !"".Equals(launcher.intent.uri))
                            {
                                if (launcher.intent.uri.Contains("scheme=http") || launcher.intent.uri.Contains("scheme=https"))
                                {
                                    String str = launcher.intent.uri.Contains("https") ? "https" : "http";
                                    url = launcher.intent.uri.Substring(0, launcher.intent.uri.IndexOf("#")).Replace("intent://", str + "://");
                                } else
                                {
                                    url = "";
                                }
                            } else
                            {
                                url = "";
                            }

                            // A non-empty launcher.url clears the link rather than being used.
                            if (launcher.url != null && launcher.url.Length > 0)
                            {
                                url = "";
                            }

                            // Urls on three listed hosts are also cleared.
                            if (url.Contains("baike.baidu.com") || url.Contains("www.baike.com") || url.Contains("mafengwo.cn"))
                            {
                                url = "";
                            }

                            // Only a non-empty url makes the launcher element visible.
                            if (!"".Equals(url) && url.Length > 0)
                            {
                                Launcher.Visibility = Visibility.Visible;
                            }
                        }

                        if (payload.text != null && !"".Equals(payload.text))
                        {
                            // Three fixed phrases are removed from the body text. The result goes
                            // through Utils.formatHtml, and then the regex removes any opening or
                            // closing font tag.
                            Text.Text = System.Text.RegularExpressions.Regex.Replace(Utils.formatHtml(payload.text.Replace("...【点击查看更多】", "").Replace("（概述图片参考资料来源：）","").Replace("\u3000\u3000（基本信息主要参考资料：）", "")), "</?font[^>]*>", "");
                        } else
                        {
                            Text.Visibility = Visibility.Collapsed;
                        }
                        // When no subtitle, image or food layout is shown, the main title loses
                        // its top margin.
                        if ("".Equals(SubTitle.Text) && Images.Visibility == Visibility.Collapsed && GridFoodImage.Visibility == Visibility.Collapsed)
                        {
                            MainTitle.Margin = new Thickness(0, 0, 0, 0);
                        }

                        // The header's dialog id is attached before the 7013 event, which is
                        // raised even when skillIcon is null.
                        if (skillIcon != null)
                        {
                            skillIcon.dialogId = msg.header.dialog_id;
                        }
                        App.radioEvent(7013, skillIcon);
                    }
                    catch (Exception ex)
                    {
                        App.Debug("[GENERAL PAGE E EX] [" + ex.Message + "]");
                        UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
                    }
                }));
            }
            catch (Exception ex)
            {
                App.Debug("[GENERAL PAGE EE EX] [" + ex.Message + "]");
                UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
            }
        }

        private void Launcher_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens whatever url currently holds; failures are only logged.
                Utils.OpenWebStart(url);
            } catch (Exception ex)
            {
                App.Debug("[GENERAL LAUNCHER] [" + ex.Message + "]");
            }
        }

        private void Main_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Reporting CanExecute false and marking the event handled disables the command routed
            // here.
            e.CanExecute = false;
            e.Handled = true;
        }
        

        private void TextEvent(object sender, RoutedEventArgs e)
        {
            // Every routed event hides the copy button first; only a non-empty selection change
            // shows it again.
            CopyGrid.Visibility = Visibility.Collapsed;
            if (e.RoutedEvent == System.Windows.Controls.Primitives.TextBoxBase.SelectionChangedEvent)
            {
                if (this.Text.SelectedText == null || this.Text.SelectedText == "")
                {
                    return;
                }

                int newY = 0;
                if (this.Text.LineCount <= 12)
                {
                    newY = this.Text.GetLineIndexFromCharacterIndex(this.Text.SelectionStart) * 22;
                } else
                {
                    int next = this.Text.GetLineIndexFromCharacterIndex(this.Text.SelectionStart + this.Text.SelectionLength);
                    if ((next - this.Text.GetLineIndexFromCharacterIndex(this.Text.SelectionStart) <= 12))
                    {
                        newY = this.Text.GetLineIndexFromCharacterIndex(this.Text.SelectionStart) * 22;
                    } else
                    {
                        newY = next * 22;
                    }
                }

                // Adding DataAbstracts.ActualHeight measures the offset past the abstract list;
                // the button is then placed 30 units higher.
                this.CopyGrid.Margin = new Thickness(0, newY + this.DataAbstracts.ActualHeight - 30, 0, 0);
                CopyGrid.Visibility = Visibility.Visible;
                // The selected text is also raised as event 1045.
                App.radioEvent(1045, this.Text.SelectedText);
                return;
            }
            
            if (e.RoutedEvent == System.Windows.Controls.Primitives.TextBoxBase.LostFocusEvent)
            {
                CopyGrid.Visibility = Visibility.Collapsed;
                return;
            }

            if (e.RoutedEvent == System.Windows.Controls.Primitives.TextBoxBase.MouseLeftButtonDownEvent)
            {
                // A left click copies the current selection. Utils.CopyClipboard is used when the
                // clipboard text differs; SetText is called again when Utils.GetCBFirstText
                // returns something else. Clipboard exceptions are only logged.
                string text1 = Text.SelectedText;
                App.Debug("[GENERAL COPY TEXT]");
                try
                {
                    if (System.Windows.Clipboard.GetText() != text1)
                    {
                        Utils.CopyClipboard(text1);
                    } else if (Utils.GetCBFirstText() != text1)
                    {
                        System.Windows.Clipboard.SetText(text1);
                    }
                }
                catch (Exception ex)
                {
                    App.Debug("[GENERAL COPY] [" + ex.Message + "]");
                }
                return;
            }

        }
        private void Main_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CopyGrid.Visibility = Visibility.Collapsed;
        }

        private void Text_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse press moves keyboard focus to the text box before the press is handled
            // further.
            Text.Focus();
        }
    }
}
