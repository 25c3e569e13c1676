/*
 * Builds a page that shows the items of one message payload as a text list, an icon grid or a
 * single-item card. The constructor starts a thread that immediately hands initView's work to the
 * UI dispatcher, so the layout runs on the UI thread after the constructor returns. The chosen
 * list layout fills the shared items list and binds it to its list control. Afterwards the
 * payload's skill icon is tagged with the dialog id and passed to App.radioEvent. Clicking a row
 * sends its 1-based position as text, and wheel events scroll the parent window instead of the
 * page.
 */
using taldevo.ui;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace taldevo
{
    public partial class DeviceList : System.Windows.Controls.Page
    {
        /// <summary>
        /// Owning window; only its Scroll viewer is used, to forward mouse-wheel scrolling in
        /// MainPreviewMouseWheel.
        /// </summary>
        private ToastViewMainWindow father;
        /// <summary>
        /// Row models for whichever list layout initView picks; it is filled once and bound as
        /// ItemsSource.
        /// </summary>
        private List<Item> items = new List<Item>();
        /// <summary>
        /// father is stored before InitializeComponent, and the message is rendered later by
        /// initView.
        /// </summary>
        public DeviceList(ToastViewMainWindow father, XaMessage msg)
        {
            this.father = father;
            InitializeComponent();
            // The thread does no layout itself: Dispatcher.Invoke blocks it until the UI-thread
            // delegate finishes, so the constructor returns without waiting for the layout.
            new System.Threading.Thread(() =>
            {
                initView(msg);
            }).Start();
        }
        private void initView(XaMessage msg)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                try
                {
                    XaPayload xa = msg.payload;
                    // More than one item selects a list layout; zero items, one item or a null
                    // list go to the single-card branch.
                    if (xa.items != null && xa.items.Count > 1)
                    {
                        Single.Visibility = Visibility.Collapsed;
                        // The first item alone decides the layout. If it has no images, or its
                        // first image has no sources or an empty first url, every item is shown as
                        // text; otherwise every item is read as having an image url for the icon
                        // grid.
                        if (xa.items[0].images == null || (xa.items[0].images[0].sources == null || "".Equals(xa.items[0].images[0].sources[0].url)))
                        {                   
                            Multi.Visibility = Visibility.Visible;
                            for (int i = 0; i < xa.items.Count; i++)
                            {
                                Item item = new Item();
                                // Tag keeps the 0-based index that MainClick reads back; Index is
                                // the 1-based number shown in the row.
                                item.Tag = i;
                                item.Index = i + 1;
                                // Titles longer than 7 characters hide the room subtitle. Those
                                // over 13 are cut to 10 characters plus "...", so a 15-character
                                // title becomes 10 + "..." while an 11-character one is shown
                                // whole.
                                if (xa.items[i].title.main_title.Length > 7)
                                {
                                    item.MainTitle = xa.items[i].title.main_title.Length > 13 ? xa.items[i].title.main_title.Substring(0, 10) + "..." : xa.items[i].title.main_title;
                                    item.Visibility2 = Visibility.Collapsed;
                                }
                                else
                                {
                                    item.MainTitle = xa.items[i].title.main_title;
                                    // A short title shows the room as its subtitle only when the
                                    // room has 5 characters or fewer.
                                    if (xa.items[i].info != null && (xa.items[i].info.room != null && xa.items[i].info.room.Length <= 5))
                                    {
                                        item.SubTitle = xa.items[i].info.room;
                                        item.Visibility2 = Visibility.Visible;
                                    }
                                    else
                                    {
                                        item.Visibility2 = Visibility.Collapsed;
                                    }
                                }
                                items.Add(item);
                            }
                            DataDevices.ItemsSource = items;
                        } else
                        {
                            MultiIcon.Visibility = Visibility.Visible;
                            for (int i = 0; i < xa.items.Count; i++)
                            {
                                Item item = new Item();
                                item.Tag = i;
                                item.Icons = xa.items[i].images[0].sources[0].url;
                                // A room label shrinks the title space: a room over 6 characters
                                // is cut to 5 + "..." and a title over 8 to 6 + "...". Without a
                                // room, the title limit is 12, cut to 10.
                                if (xa.items[i].info.room != null && "" != xa.items[i].info.room)
                                {
                                    item.V = xa.items[i].info.room.Length > 6 ? xa.items[i].info.room.Substring(0, 5) + "..." : xa.items[i].info.room;
                                    item.Visibility2 = Visibility.Visible;
                                    item.MainTitle = xa.items[i].title.main_title.Length > 8 ? xa.items[i].title.main_title.Substring(0, 6) + "..." : xa.items[i].title.main_title;
                                } else
                                {
                                    item.Visibility2 = Visibility.Collapsed;
                                    item.MainTitle = xa.items[i].title.main_title.Length > 12 ? xa.items[i].title.main_title.Substring(0, 10) + "..." : xa.items[i].title.main_title;
                                }
                                
                                if (xa.items[i].title.sub_title != null && !"".Equals(xa.items[i].title.sub_title))
                                {
                                    // The title's top margin is 6 when a subtitle is shown and 18
                                    // when it is not, so a lone title sits lower. Subtitles over
                                    // 12 characters keep 12 plus "...".
                                    item.M2 = new Thickness(10, 6, 0, 0);
                                    item.SubTitle = xa.items[i].title.sub_title.Length > 12 ? xa.items[i].title.sub_title.Substring(0, 12) + "..." : xa.items[i].title.sub_title;
                                } else
                                {
                                    item.M2 = new Thickness(10, 18, 0, 0);
                                }

                                items.Add(item);
                            }
                            DataDevicesIcon.ItemsSource = items;
                        }
                    } else
                    {
                        Multi.Visibility = Visibility.Collapsed;
                        // Each missing field becomes an empty string, so the checks below compare
                        // with "" instead of null.
                        string room = xa.items != null && xa.items.Count > 0 && xa.items[0].info.room != null ? xa.items[0].info.room : "";
                        string main = xa.items != null && xa.items.Count > 0 && xa.items[0].title.main_title != null ? xa.items[0].title.main_title : "";
                        string sub = xa.items != null && xa.items.Count > 0 && xa.items[0].title.sub_title != null ? xa.items[0].title.sub_title : "";
                        // This uses the same cuts as the icon grid: with a room the title limit is
                        // 8 (cut to 6), without one it is 12 (cut to 10). The room badge is made
                        // visible only here.
                        if (!"".Equals(room))
                        {
                            MainTitle.Text = main.Length > 8 ? main.Substring(0,6) + "..." : main;
                            RoomBorder.Visibility = Visibility.Visible;
                            Room.Text = room.Length > 6 ? room.Substring(0, 5) + "..." : room;
                        } else
                        {
                            MainTitle.Text = main.Length > 12 ? main.Substring(0, 10) + "..." : main;
                        }

                        // With no subtitle, the subtitle line is collapsed and the title gets a
                        // 5-unit top margin to make up for it.
                        if ("".Equals(sub))
                        {
                            SubTitle.Visibility = Visibility.Collapsed;
                            MainTitle.Margin = new Thickness(0, 5, 0, 0);
                        }
                        else
                        {
                            SubTitle.Text = sub;
                        }

                        // The image is set only when the whole chain of first item, image and
                        // source exists.
                        if (xa.items != null && xa.items.Count > 0 && xa.items[0].images != null && xa.items[0].images.Count > 0 && xa.items[0].images[0].sources != null && xa.items[0].images[0].sources.Count > 0)
                        {
                            Img.Url = xa.items[0].images[0].sources[0].url;
                        }
                    }

                    // This step runs after every layout branch. The header's dialog id is copied
                    // onto the icon, and the 7013 event fires even when skill_icon is null.
                    if (xa.skill_icon != null)
                    {
                        xa.skill_icon.dialogId = msg.header.dialog_id;
                    }
                    App.radioEvent(7013, xa.skill_icon);
                }
                catch (Exception ex)
                {
                    // Any exception in the layout, such as a NullReferenceException from an item
                    // without info or title, is logged and replaced by a fixed apology answer
                    // through UIHelper. The skill-icon event is then not raised.
                    App.Debug("[DEVICELIST PAGE E EX] [" + ex.Message + "]");
                    UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
                    return;
                }
            }));
        }

        private void MainClick(object sender, MouseButtonEventArgs e)
        {
            // Tag holds the 0-based index stored per row. The text sent with 1049 uses tag + 1, so
            // the row with Tag 2 sends position 3.
            int tag = (int)((Grid)sender).Tag;
            App.radioEvent(1034, false);
            App.radioEvent(1049, ("第" + (tag + 1) + "个"));
        }

        private void MainPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Delta is positive when the wheel rolls away from the user, so subtracting it from
            // the current offset scrolls the parent window's viewer up.
            this.father.Scroll.ScrollToVerticalOffset(father.Scroll.ContentVerticalOffset - (double)e.Delta);
           
        }
    }
}
