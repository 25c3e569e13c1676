/*
 * Shows one audio item in one of two layouts, a poem layout or a second layout for jokes, news and
 * provider-branded items, and keeps two play checkboxes in step with player events. The
 * constructor builds the view, subscribes onEvent to App.onRadioBroadcast and sets the item's
 * play_index to -1. Clicks send event 2005 (toggle play) or 2006 (open item) through
 * App.radioEvent. Incoming broadcast codes then set the checkboxes' checked, enabled and Tag
 * state. Every control update goes through Dispatcher.Invoke, so these methods can be called off
 * the UI thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace taldevo
{
    public partial class PlayView : Grid
    {
        string type = null;
        XaItems item = null;
        /// <summary>
        /// True while this view's item is the one the player reported as playing; PlayClick reads
        /// it to decide whether to mark the checkbox as loading, and MainClick sends it with event
        /// 2006.
        /// </summary>
        bool isPlay = false;
        public PlayView(string type, XaItems item)
        {
            this.type = type;
            this.item = item;
            this.InitializeComponent();
            this.InitView();
            App.onRadioBroadcast += onEvent;
            // The item keeps -1 until event 2008, or 2002 for jokes, copies the player's index
            // into it.
            item.play_index = -1;
        }
        #region 1.LogicEvent
        /// <summary>
        /// Codes 1000 and 2004 are accepted but do nothing; unknown codes are ignored.
        /// </summary>
        public void onEvent(int evt, object obj)
        {
            switch (evt)
            {
                case 1000:
                    break;
                #region Event
                case 2004:
                    break;
                case 2001:

                    // Only unchecks; enabled state, loading Tag and isPlay are left as they were.
                    CheckedPlay(false);
                    break;
                // Every view first resets to enabled, unchecked, stopped and not playing, then
                // only a view whose item matches the played item by audio_id or by cp.id switches
                // back to checked, loading and playing.
                case 2008:
                    EnabledPlay(true);
                    CheckedPlay(false);
                    Loading("stop");
                    isPlay = false;
                    // obj must be an OperatData whose audioItems is set, otherwise this line or
                    // the next throws.
                    var played = (obj as OperatData).audioItems;
                    if (played.item_id != null && (played.item_id.audio_id == item.audio_id || (played.item_id.cp != null && played.item_id.cp.id == item.audio_id)))
                    {
                        CheckedPlay(true);
                        Loading("run");
                        item.play_index = played.play_index;
                        isPlay = true;
                    }
                    break;
                // Loading is cleared in every view, but only JOKE views re-enable, and only when
                // the paused index is 0, marking the matching item as playing.
                case 2002:
                    Loading("stop");
                    if (type == "JOKE")
                    {
                        var paused = (obj as OperatData).audioItems;
                        if (paused.play_index == 0)
                        {
                            EnabledPlay(true);
                            if (paused.item_id != null && (paused.item_id.audio_id == item.audio_id || (paused.item_id.cp != null && paused.item_id.cp.id == item.audio_id)))
                            {
                                CheckedPlay(true);
                                item.play_index = paused.play_index;
                                isPlay = true;
                            }
                        }
                    }
                    break;
                case 2005:
                    // PlayClick also raises 2005, so toggling one view unchecks all views showing
                    // a different audio_id, while the clicked view keeps its own state.
                    if ((obj as OperatData).items.audio_id != item.audio_id)
                    {
                        CheckedPlay(false);
                    }
                    break;
                // Buttons stay disabled until a later 2008, or a JOKE 2002, enables them again.
                case 2010:
                    isPlay = false;
                    Loading("stop");
                    EnabledPlay(false);
                    break;
                // After this the view no longer receives broadcasts.
                case 7012:
                    EnabledPlay(false);
                    App.onRadioBroadcast -= onEvent;
                    break;
                    #endregion
            }
        }
        #endregion
        /// <summary>
        /// 状态
        /// </summary>
        /// <param name="state"></param>
        public void Loading(string state)
        {
            // Sets "run" or "stop" on both checkboxes; PlayClick reads "run" as loading and
            // ignores the click.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                FirstPlay.Tag = state;
                SecondPlay.Tag = state;
            }));
        }
        /// <summary>
        /// 选中
        /// </summary>
        /// <param name="isChecked"></param>
        public void CheckedPlay(bool isChecked)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                FirstPlay.IsChecked = isChecked;
                SecondPlay.IsChecked = isChecked;
            }));
        }
        /// <summary>
        /// 启用
        /// </summary>
        /// <param name="isEnabled"></param>
        public void EnabledPlay(bool isEnabled)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                FirstPlay.IsEnabled = isEnabled;
                SecondPlay.IsEnabled = isEnabled;
            }));
        }
        #region Init
        /// <summary>
        /// Hides both layouts and shows one: type "POEM" uses First, and any other type, including
        /// null, uses Second.
        /// </summary>
        public void InitView()
        {
            this.First.Visibility = Visibility.Hidden;
            this.Second.Visibility = Visibility.Hidden;
            if (type == "POEM")
            {
                this.InitFirst();
            }
            else
            {
                this.InitSecond();
            }
        }
        /// <summary>
        /// 初始化ui
        /// </summary>
        public void InitFirst()
        {
            // Expects item.title to be non-null.
            FT.Text = item.title.main_title;
            FST.Text = item.title.sub_title;
            FTS.Text = item.text;

            this.First.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// 初始化ui
        /// </summary>
        public void InitSecond()
        {
            // Null strings become "" so the text blocks never receive null.
            string mainTitle = item.title.main_title != null ? item.title.main_title : "";
            string subTitle = item.title.sub_title != null ? item.title.sub_title : "";
            string text = item.text != null ? item.text : "";

            this.Second.Visibility = Visibility.Visible;
            this.SecondImg.Visibility = Visibility.Hidden;
            this.SS.Visibility = Visibility.Hidden;
            try
            {
                // The match ignores case and accepts substrings, but STM shows the body text only
                // for type exactly "JOKE" and the main title otherwise; SS stays hidden here.
                if (type != null && (type.ToUpper().Contains("JOKE") || type.ToUpper().Contains("NEWS")))
                {
                    STM.Text = type == "JOKE" ? text : mainTitle;
                }
                else
                {
                    string imgUrl = "";
                    string markString = "";
                    if (item.provider != null)
                    {
                        // Uses the first logo source. A colon is added only when a logo exists, so
                        // a provider named X gives "X:" with a logo and "X" without one.
                        imgUrl = item.provider.logo != null && item.provider.logo.sources != null && item.provider.logo.sources.Count > 0 ? item.provider.logo.sources[0].url : "";
                        markString = item.provider.logo != null && item.provider.logo.sources != null && item.provider.logo.sources.Count > 0 ? ":" : "";
                        SSC.Text = item.provider.name != null ? item.provider.name + markString : "";
                        if (imgUrl != "" && markString == ":")
                        {
                            // The logo is loaded on a background thread, and Icon is assigned back
                            // on the UI thread.
                            new System.Threading.Thread(new ThreadStart(delegate
                            {
                                ImageSource imgS = UIHelper.initNetworkImg(imgUrl);
                                this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    Icon.Source = imgS;
                                }));
                            })).Start();
                        }
                    }
                    ST.Text = mainTitle;
                    this.SS.Visibility = Visibility.Visible;
                    // With no provider name, the sub-title fills the caption instead.
                    if (SSC.Text == "")
                    {
                        SSC.Text = subTitle;
                    }
                }
            }
            catch { }
        }
        #endregion
        #region Render
        private void PlayClick(object sender, RoutedEventArgs e)
        {
            App.Debug("[PLAY VIEW] [" + PlayerManager.Entity().isPreparing.ToString() + "] [" + (sender as CheckBox).Tag?.ToString() + "] [" + (sender as CheckBox).IsChecked.ToString() + "]");
            // A "run" Tag means a load is in progress, so the click is ignored.
            if ((string)(sender as CheckBox).Tag == "run")
            {
                return;// 加载中禁止操作
            }
            // While the player is preparing, the click is undone by unchecking the box.
            if (PlayerManager.Entity().isPreparing)
            {
                (sender as CheckBox).IsChecked = false;
                return; //纸控制时禁止操作
            }
            // Only a click that starts playback marks the box as loading, which blocks more clicks
            // until Loading("stop").
            if (!isPlay)
                (sender as CheckBox).Tag = "run";// 加载中禁止操作
            // Sends the checkbox's new checked state with the item; the bool cast needs IsChecked
            // to be non-null.
            App.radioEvent(2005, new OperatData((bool)(sender as CheckBox).IsChecked,item));
        }
        private void MainClick(object sender, MouseButtonEventArgs e)
        {
            // Sends the item together with whether it is currently playing.
            App.radioEvent(2006, new OperatData(isPlay, item));
        }
        #endregion
    }
}
