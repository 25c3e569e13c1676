/*
 * Shows one playable item with title, subtitle and selectable text, or stacks one PlayView per
 * item when the payload has several. The constructor picks the layout on a background thread, tags
 * the skill icon with the dialog id and raises it, then subscribes onEvent to
 * App.onRadioBroadcast. Loaded and Unloaded attach and detach that handler, so the page reacts to
 * broadcasts while it is shown. onEvent updates the IsPlay toggle for play-state events, and
 * BtnClick sends the toggle state together with the first item. Selecting text in the Text box
 * positions a copy button, and clicking copies the selection to the clipboard.
 */
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;

namespace taldevo {
    public partial class PlayInfoView : Page {
        public ToastViewMainWindow father;
        /// <summary>
        /// Its item count decides the layout and also gates which broadcasts onEvent handles.
        /// </summary>
        private XaPayload payload;
        public PlayInfoView(ToastViewMainWindow father, XaMessage msg) {
            this.father = father;
            this.payload = msg.payload;
            this.InitializeComponent();
            // With no item list the page stays blank: no thread runs, no skill icon event is
            // raised and no handlers are attached.
            if (payload.items == null) {
                return;
            }
            new Thread(delegate () {
                // More than one item switches to the stacked PlayView layout; a single item or an
                // empty list goes to initView.
                if (this.payload.items.Count > 1) {
                    this.initMoreView();
                } else {
                    this.initView();
                }
                if (payload.skill_icon != null) {
                    this.payload.skill_icon.dialogId = msg.header.dialog_id;
                }
                // Raised even when skill_icon is null; the dialog id is set only when it exists.
                App.radioEvent(7013, this.payload.skill_icon);
            }).Start();
            this.Unloaded += PlayInfoView_Unloaded;
            this.Loaded += PlayInfoView_Loaded;
            this.LostKeyboardFocus += Main_LostKeyboardFocus;
            // The handler is attached here and again in Loaded, which detaches it first, so it
            // stays registered once until Unloaded detaches it.
            App.onRadioBroadcast += onEvent;
        }

        public void onEvent(int evt, object obj) {
            // In the multi-item layout only event 2006 gets through; every other code returns
            // early.
            if(payload !=null && payload.items != null && payload.items.Count > 1 && evt != 2006) {
                return;
            }
            switch (evt) {
                // Codes 1000 and 2004 disable the toggle; 2002 later re-enables and checks it.
                case 1000:
                case 2004:
                    // Each UI change goes through Dispatcher.Invoke because broadcasts can be
                    // raised from worker threads, as this page's own constructor thread does.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate {
                        this.IsPlay.IsEnabled = false;
                    });
                    break;
                case 2001:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate {
                        this.IsPlay.IsChecked = false;
                    });
                    break;
                case 2008:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate {
                        // Tag holds a state string for the toggle: 2008 sets "run" and 2002 sets
                        // "stop".
                        this.IsPlay.Tag = "run";
                    });
                    break;
                case 2002:
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate {
                        this.IsPlay.Tag = "stop";
                        this.IsPlay.IsEnabled = true;
                        this.IsPlay.IsChecked = true;
                    });
                    break;
                case 2006:
                    // Runs on the calling thread without the dispatcher; a non-null obj that is
                    // not an OperatData makes the cast throw.
                    ToastViewHelper.SetPlayWindow((OperatData)obj);
                    break;

            }
        }

        private void PlayInfoView_Loaded(object sender, RoutedEventArgs e) {
            // Removing before adding keeps exactly one subscription, whether the constructor
            // already subscribed or the page is loaded again.
            App.onRadioBroadcast -= onEvent;
            App.onRadioBroadcast += onEvent;
        }

        private void PlayInfoView_Unloaded(object sender, RoutedEventArgs e) {
            // Detaching on Unloaded stops a hidden page from reacting; a later Loaded attaches it
            // again.
            App.onRadioBroadcast -= onEvent;
        }

        public void initMoreView() {
            // The whole stacked layout is built on the UI thread, since it creates PlayView
            // controls.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate {
                this.MorePlay.Visibility = System.Windows.Visibility.Visible;
                this.PlayContent.Visibility = System.Windows.Visibility.Collapsed;
                try {
                    for (int i = 0; i < this.payload.items.Count; i++) {
                        // One auto-height row per item, with each PlayView placed in row i, so
                        // items stack in payload order.
                        this.MorePlay.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        PlayView view = new PlayView(this.payload.type, this.payload.items[i]);
                        this.MorePlay.Children.Add(view);
                        Grid.SetRow(view, i);
                    }
                } catch(Exception e) {
                    App.Debug("[PLAYINFO PAGE MORE E EX] [" + e.Message + "]");
                    UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
                }
                
            });
        }

        public void initView() {
            try {
                // Only the first item is shown; its fields are read on the worker thread before
                // the switch to the dispatcher.
                XaItems item = (this.payload.items != null && this.payload.items.Count > 0) ? this.payload.items[0] : null;
                if (item == null) {
                    return;
                }
                XaTitle title = item.title;
                // A missing title gives empty main title and subtitle strings.
                string mainTitle = title != null ? title.main_title : "";
                string subTitle = title != null ? title.sub_title : "";
                this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate {
                    try {
                        this.PlayContent.Visibility = System.Windows.Visibility.Visible;
                        this.MorePlay.Visibility = System.Windows.Visibility.Collapsed;

                        // An item whose audio_id is "translation_id" gets a fixed heading, and its
                        // title moves into the body above item.text.
                        this.MainTitle.Text = (item.audio_id == "translation_id") ? "翻译" : mainTitle;
                        // Without a subtitle, the subtitle is hidden and the main title gets a top
                        // margin of 5.
                        if (subTitle == null || "".Equals(subTitle)) {
                            this.SubTitle.Visibility = System.Windows.Visibility.Collapsed;
                            this.MainTitle.Margin = new Thickness() { Top = 5 };
                        } else {
                            this.SubTitle.Text = subTitle;
                        }
                        if (item.text != null) {
                            this.Text.Text = (item.audio_id == "translation_id") ? mainTitle + "\n" + item.text : item.text;
                        } else {
                            this.Text.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        // For NEWS payloads the subtitle text is cleared after being set, which
                        // also skips the truncation below.
                        if (this.payload.type == "NEWS") {
                            this.SubTitle.Text = "";
                        }

                        // The main title is cut only when a subtitle is shown beside it: a
                        // 14-character title becomes 10 characters plus "...".
                        if (!"".Equals(this.MainTitle.Text) && !"".Equals(this.SubTitle.Text) && this.MainTitle.Text.Length > 10) {
                            this.MainTitle.Text = this.MainTitle.Text.Substring(0, 10) + "...";
                        }

                    } catch (Exception e) {
                        App.Debug("[PLAYINFO PAGE E EX] [" + e.Message + "]");
                        UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
                    }
                    
                });
            } catch(Exception e1) {
                App.Debug("[PLAYINFO PAGE EE EX] [" + e1.Message + "]");
                UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
            }
        }

        private void BtnClick(object sender, RoutedEventArgs e) {
            // Sends the toggle's checked state paired with the first item as event 2005.
            App.radioEvent(2005, new OperatData((sender as CheckBox).IsChecked.Value, this.payload.items[0]));
        }

        private void Main_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // Commands routed to this handler are refused and stop propagating.
            e.CanExecute = false;
            e.Handled = true;
        }
        //复制相关
        private void TextEvent(object sender, RoutedEventArgs e) {
            // Each routed event first hides the copy button; only a non-empty selection shows it
            // again.
            this.CopyGrid.Visibility = System.Windows.Visibility.Collapsed;
            if (e.RoutedEvent == TextBox.SelectionChangedEvent) {
                if (this.Text.SelectedText == null || this.Text.SelectedText == "") {
                    return;
                }
                int height = 0;
                if (this.Text.LineCount <= 12) {
                    height = this.Text.GetLineIndexFromCharacterIndex(this.Text.SelectionStart) > 2 ? this.Text.GetLineIndexFromCharacterIndex(this.Text.SelectionStart) * 22 - 35 : 0;
                } else {
                    int m = this.Text.GetLineIndexFromCharacterIndex(this.Text.SelectionStart + this.Text.SelectionLength);
                    if ((m - this.Text.GetLineIndexFromCharacterIndex(this.Text.SelectionStart)) <= 12) {
                        height = this.Text.GetLineIndexFromCharacterIndex(this.Text.SelectionStart) > 2 ? this.Text.GetLineIndexFromCharacterIndex(this.Text.SelectionStart) * 22 - 35 : 0;

                    } else {
                        height = m * 22;
                    }
                }

                this.CopyGrid.Margin = new Thickness(0, height, 28, 0);
                this.CopyGrid.Visibility = System.Windows.Visibility.Visible;
                // The selected text is broadcast as event 1045 each time the selection changes.
                App.radioEvent(1045, this.Text.SelectedText);
            } else if (e.RoutedEvent == Control.LostFocusEvent) {
                this.CopyGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
            // A separate check rather than else-if, so a left button press copies whatever is
            // currently selected.
            if (e.RoutedEvent == Control.MouseLeftButtonDownEvent) {
                string copyStr = this.Text.SelectedText;
                App.Debug("[PLAYINFO COPY TEXT]");
                try {
                    // Copies via Utils.CopyClipboard when the clipboard text differs; if it
                    // matches but Utils.GetCBFirstText returns something else, it is set directly;
                    // otherwise the clipboard is left untouched.
                    if (System.Windows.Clipboard.GetText() != copyStr) {
                        Utils.CopyClipboard(copyStr);
                    } else if (Utils.GetCBFirstText() != copyStr) {
                        System.Windows.Clipboard.SetText(copyStr);
                    }
                } catch(Exception e1) {
                    // Clipboard calls can throw when another process holds the clipboard open;
                    // such failures are only logged.
                    App.Debug("[PLAYINFO COPY] [" + e1.Message + "]");
                }
            }
        }

        private void Main_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            // Losing keyboard focus anywhere in the page hides the copy button.
            this.CopyGrid.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void Text_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            // Focusing the box on any press lets it keep a selection and later raise LostFocus,
            // which hides the copy button.
            this.Text.Focus();
        }
    }
}
