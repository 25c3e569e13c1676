/*
 * Builds a clickable list page from a message payload. The constructor keeps the payload and
 * starts a background thread. That thread's initView runs all of its work on the UI dispatcher,
 * turning each payload item into an Item bound to DataLists. First, when the payload's skill icon
 * is complete, it is tagged with the message's dialog id and raised through App.radioEvent. A row
 * click reads the row index from the clicked Grid's Tag and, on a new thread, opens the item's
 * launcher URL, forwards its next query, opens its intent, or falls back to a web search on the
 * title.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

namespace taldevo {
    public partial class ListsView : Page {
        /// <summary>
        /// Owning window; only its Scroll viewer is used here, to forward mouse-wheel scrolling.
        /// </summary>
        private ToastViewMainWindow father;
        /// <summary>
        /// Kept for the click handler, which indexes payload.items by the row's Tag, so it must
        /// stay the same list initView built rows from.
        /// </summary>
        private XaPayload payload;

        public ListsView(ToastViewMainWindow father, XaMessage msg) {
            this.father = father;
            this.payload = msg.payload;
            this.InitializeComponent();
            // The constructor returns right after InitializeComponent, and the rows appear once
            // the dispatcher runs initView's delegate.
            new Thread(delegate() {
                this.initView(msg);
            }).Start();
        }

        private void initView(XaMessage msg) {
            bool hasSkill = false;
            // The whole body runs synchronously on the UI thread because it builds bound items and
            // sets ItemsSource; hasSkill is set and read inside this one delegate.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate {
                try {
                    // The skill icon counts only with a non-empty description and a first source
                    // whose URL is not the empty string; a null URL passes this test.
                    if (payload.skill_icon != null
                         && !String.IsNullOrEmpty(payload.skill_icon.description)
                         && payload.skill_icon.sources != null && payload.skill_icon.sources.Count > 0
                         && !"".Equals(payload.skill_icon.sources[0].url)) {
                        hasSkill=true;
                        this.payload.skill_icon.dialogId = msg.header.dialog_id;
                        App.radioEvent(7013, this.payload.skill_icon);
                    }
                    List<Item> its = new List<Item>();
                    if (this.payload.items == null || this.payload.items.Count < 1) {
                        // This return leaves only the dispatcher delegate, so with no items
                        // DataLists is never given a source and no error answer is shown.
                        return;
                    } 
                    for (int i = 0; i < this.payload.items.Count; i++) {
                        Item it = new Item();
                        // Position in payload.items; MouseLeftButtonDown expects the clicked
                        // Grid's Tag to hold this value.
                        it.Index = i;
                        bool hasImage = false;
                        if (this.payload.items[i].images != null 
                            && this.payload.items[i].images.Count > 0) {
                            hasImage = true;
                            // Only the first image's first source is used; an image without
                            // sources yields an empty URL but still sets hasImage, so the title
                            // and text below are still truncated.
                            string url=this.payload.items[i].images[0].sources!=null&&payload.items[i].images[0].sources.Count>0? this.payload.items[i].images[0].sources[0].url:"";
                            // When the page-level skill description contains this marker, the
                            // image goes to the alternate slot (Icons2, Visibility4) and the
                            // normal slot is hidden; otherwise the reverse.
                            if (hasSkill && payload.skill_icon.description.Contains("人物·视频")) {
                                it.Icons2 = url;
                                it.Visibility4 = System.Windows.Visibility.Visible;
                                it.Visibility = System.Windows.Visibility.Collapsed;
                            } else {
                               it.Icons = url;
                            it.Visibility = System.Windows.Visibility.Visible;
                            it.Visibility4 = System.Windows.Visibility.Collapsed;
                            }
                            
                        } else {
                            it.Visibility = System.Windows.Visibility.Collapsed;
                            it.Visibility4 = System.Windows.Visibility.Collapsed;
                        }
                        if (this.payload.items[i].title.main_title != null 
                            && !String.IsNullOrWhiteSpace(this.payload.items[i].title.main_title)) {
                            // Only opening and closing font tags are stripped from
                            // Utils.formatHtml's output, e.g. "<font color=red>Hi</font>" becomes
                            // "Hi"; other markup stays.
                            string main = Regex.Replace(Utils.formatHtml(this.payload.items[i].title.main_title), "</?font[^>]*>", "");
                            // Titles are cut only when an image shares the row: a 15-character
                            // title becomes its first 12 characters plus "...", while without an
                            // image it stays whole.
                            it.MainTitle = main.Length > 12 && hasImage ? main.Substring(0, 12) + "..." : main;
                            it.Visibility3 = System.Windows.Visibility.Visible;
                        } else  {
                            it.Visibility3 = System.Windows.Visibility.Collapsed;
                        }
                        string text = Regex.Replace(Utils.formatHtml(this.payload.items[i].text), "</?font[^>]*>", "");
                        // Same rule as the title with a 30-character limit: a 40-character text
                        // beside an image shows 30 characters and "...".
                        it.V = text.Length > 30 && hasImage ? text.Substring(0, 30) + "..." : text;
                        if (this.payload.items[i].skill_icon != null 
                            && !String.IsNullOrEmpty(this.payload.items[i].skill_icon.description)) {
                            // Every "[]" pair is removed from the item's own skill description
                            // before display.
                            it.V2 = this.payload.items[i].skill_icon.description.Replace("[]","");
                            it.Visibility2 = System.Windows.Visibility.Visible;
                        } else {
                            it.Visibility2 = System.Windows.Visibility.Collapsed;
                        }

                        its.Add(it);
                    }
                    // Assigned once after the loop, so all rows render together.
                    this.DataLists.ItemsSource = its;
                } catch (Exception e) {
                    // Any failure while building, such as an item with a null title, logs the
                    // message and shows the maintenance answer instead of the list.
                    App.Debug("[Lists PAGE E EX] [" + e.Message + "]");
                    UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
                }
            });
        }

        private void Grid_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            // Wheel input scrolls the owning window's viewer; e.g. offset 300 with Delta 120
            // (wheel up) moves to 180.
            this.father.Scroll.ScrollToVerticalOffset(this.father.Scroll.ContentVerticalOffset - e.Delta);
        }

        private void MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            int index = (int)(sender as Grid).Tag;
            // Out-of-range indices and a missing item list make the click do nothing.
            if (this.payload.items == null|| index> this.payload.items.Count-1) {
                return;
            }
            // Launching runs off the UI thread so the page stays responsive while a browser or
            // search starts.
            new Thread(delegate() {
                try {
                    XaLauncher launcher = this.payload.items[index].launcher;
                    bool result = true;

                    // Precedence is launcher URL, then next_request query sent as event 1033, then
                    // an intent converted by Utils.DealIntent; a launcher with none of these
                    // leaves result true and does nothing.
                    if (launcher != null) {
                        if (launcher.url != null) {
                            result = Utils.OpenWebStart(launcher.url);
                        } else if (launcher.next_request != null && launcher.next_request.query != null) {
                            App.radioEvent(1033, launcher.next_request.query);
                        } else {
                            if (launcher.intent != null && launcher.intent.uri != null) {
                                result = Utils.OpenWebStart(Utils.DealIntent(launcher.intent));
                            }
                        }

                    } else {
                        // Without a launcher, the item's main title is searched on the web.
                        result = Utils.webSearch(this.payload.items[index].title.main_title);
                    }

                    // A false result and an exception raise the same failure event.
                    if (!result) {
                        App.radioEvent(6004, "执行操作失败");
                    }
                } catch (Exception e1) {
                    App.Debug("[OPEN LIST WEB]" + e1.Message);
                    App.radioEvent(6004, "执行操作失败");
                }                
            }).Start();            
        }
    }
}
