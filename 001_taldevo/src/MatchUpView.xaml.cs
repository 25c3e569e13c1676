/*
 * Shows up to four match schedules from the payload's data list and adds four more each time More
 * is clicked. The constructor starts a thread that builds Item rows from title and schedule fields
 * into the shared items collection. That thread then invokes the dispatcher to bind DataMatch, set
 * More's visibility and raise the skill icon event. The index field counts the pages of four
 * already shown; each More click advances it and appends that page's rows to the same collection.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

namespace taldevo {
    public partial class MatchUpView : Page {
        private XaPayload payload;
        /// <summary>
        /// Shared by initView and the More handler; rows are only appended, so earlier pages stay
        /// visible.
        /// </summary>
        private ObservableCollection<Item> items = new ObservableCollection<Item>();
        /// <summary>
        /// Count of four-row pages already shown; starts at 1 because initView fills the first
        /// page.
        /// </summary>
        private int index = 1;
        public MatchUpView(XaMessage msg) {
            this.payload = msg.payload;
            this.InitializeComponent();
            new Thread(delegate () {
                this.initView(msg);
            }).Start();
        }

        private void initView(XaMessage msg) {
            try {
                // A null data list stops here, so DataMatch stays unbound and no skill icon event
                // is raised.
                if(payload.data == null) {
                    return;
                }
                // Caps the first page at four rows, e.g. 10 entries give 4 rows now and 3 entries
                // give 3.
                int counts = this.payload.data.Count > 4 ? 4 : this.payload.data.Count;
                if (counts > 0) {
                    // Rows are built on the worker thread; items is bound to DataMatch only
                    // afterwards on the UI thread.
                    for (int i = 0; i < counts; i++) {
                        Item it = new Item();
                        it.MainTitle = this.payload.data[i].title.main_title;
                        it.SubTitle = this.payload.data[i].title.sub_title;
                        // Team logo is the first source URL, or an empty string when the logo has
                        // no sources; a null logo or schedule throws and lands in the outer
                        // handler.
                        it.Icons = this.payload.data[i].schedule.team1.logo.sources != null&&this.payload.data[i].schedule.team1.logo.sources.Count>0? this.payload.data[i].schedule.team1.logo.sources[0].url:"";
                        it.V = this.payload.data[i].schedule.team1.name;
                        it.Score = this.payload.data[i].schedule.score;
                        it.Status = this.payload.data[i].schedule.status;
                        it.Icons2 = this.payload.data[i].schedule.team2.logo.sources !=null && this.payload.data[i].schedule.team2.logo.sources.Count > 0? this.payload.data[i].schedule.team2.logo.sources[0].url : "";
                        it.V2 = this.payload.data[i].schedule.team2.name;
                        this.items.Add(it);
                    }
                    
                }
                
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate {
                    try {
                        // More is shown only when entries remain beyond the first four.
                        if (this.payload.data.Count > 4) {
                            this.More.Visibility = System.Windows.Visibility.Visible;
                        } else {
                            this.More.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        if (counts > 0) {
                            this.DataMatch.ItemsSource = items;
                        }
                        if (this.payload.skill_icon != null) {
                            this.payload.skill_icon.dialogId = msg.header.dialog_id;
                        }
                        // Raised even when skill_icon is null; the dialog id is attached only when
                        // the icon exists.
                        App.radioEvent(7013, this.payload.skill_icon);
                    } catch (Exception e) {
                        App.Debug("[MatchUp PAGE E EX] [" + e.Message + "]");
                        UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
                    }
                });
            } catch (Exception e1) {
                // Failures while building rows log and show the same maintenance answer as UI-side
                // failures.
                App.Debug("[MatchUp PAGE EE EX] [" + e1.Message + "]");
                UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
            }
            
        }

        private void More_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                // The page count is data.Count / 4 rounded up, e.g. 10 entries give 3 pages; index
                // stops growing at that value.
                if (this.index < Math.Ceiling(this.payload.data.Count / 4.0)) {
                    this.index++;
                }
                // The end row is data.Count on the last page and index * 4 otherwise: with 10
                // entries the first click adds rows 4 to 7 and the second rows 8 and 9.
                int count = this.index == Math.Ceiling(this.payload.data.Count / 4.0) ? this.payload.data.Count : this.index * 4;
                int j = (this.index - 1) * 4;
                for (int i = j; i < count; i++) {
                    Item it = new Item();
                    it.MainTitle = this.payload.data[i].title.main_title;
                    it.SubTitle = this.payload.data[i].title.sub_title;
                    it.Icons = this.payload.data[i].schedule.team1.logo.sources != null && this.payload.data[i].schedule.team1.logo.sources.Count > 0 ? this.payload.data[i].schedule.team1.logo.sources[0].url : "";
                    it.V = this.payload.data[i].schedule.team1.name;
                    it.Score = this.payload.data[i].schedule.score;
                    it.Status = this.payload.data[i].schedule.status;
                    it.Icons2 = this.payload.data[i].schedule.team2.logo.sources != null && this.payload.data[i].schedule.team2.logo.sources.Count > 0 ? this.payload.data[i].schedule.team2.logo.sources[0].url : "";
                    it.V2 = this.payload.data[i].schedule.team2.name;
                    this.items.Add(it);
                }
                // ItemsSource is set again to the same collection, and More hides once the last
                // page is reached.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate {
                    this.DataMatch.ItemsSource = items;
                    if (this.index == Math.Ceiling(this.payload.data.Count / 4.0)) {
                        More.Visibility = System.Windows.Visibility.Collapsed;
                    } else {
                        More.Visibility = System.Windows.Visibility.Visible;
                    }
                });
            } catch {
                // Any failure here, such as a null data list, raises the failure event with the
                // maintenance text.
                App.radioEvent(6004, "抱歉，该功能正在维护中，暂不支持查询～");
            }
            

        }
    }
}
