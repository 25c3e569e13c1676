/*
 * Fills a WPF page from an XaMessage payload: the constructor starts a thread whose only work is
 * handed back to the page's dispatcher, which sets the title, subtitles and two coloured text
 * labels. It then passes the skill icon, tagged with the dialog id, to event 7013. Any exception
 * is logged and replaced by a maintenance answer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using taldevo.ui;
using taldevo;
using System.Windows.Controls.Primitives;
using System.Threading;
using System.Windows.Threading;


namespace taldevo
{
    /// <summary>
    /// general2view.xaml 的交互逻辑
    /// </summary>
    public partial class General2View : Page
    {
        public General2View(XaMessage msg)
        {
            InitializeComponent();
            // The constructor returns before the page is filled, but all control updates still run
            // on the UI thread through Dispatcher.Invoke.
            Thread t = new Thread(() =>
            {
                this.initView(msg);
            });
            t.Start();
        }
        private void initView(XaMessage msg)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    XaPayload payload = msg.payload;
                    XaSkillIcon skillIcon = payload.skill_icon;
                    this.MainTitle.Text = (payload.main_title != null && payload.main_title.text != null) ? payload.main_title.text : "";

                    List<XaSubTitles> sub_titles = payload.sub_titles;
                    // The first subtitle goes to SubTitles and the second to SubTitlesCode, and
                    // each falls back to an empty string.
                    this.SubTitles.Text = (sub_titles != null && sub_titles.Count > 0) ? sub_titles[0].text : "";
                    this.SubTitlesCode.Text = (sub_titles != null && sub_titles.Count > 1) ? sub_titles[1].text : "";
                    if (payload.texts != null && payload.texts.Count > 0)
                    {
                        // Texts longer than ten characters are cut, so a 12-character text shows
                        // its first 10 characters plus "...". A null text throws here and ends in
                        // the catch block.
                        this.Text.Content = payload.texts[0].text.Length > 10 ?payload.texts[0].text.Substring(0,10)+"...":payload.texts[0].text;
                    }
                    this.Test.Content = payload.texts != null && payload.texts.Count > 1 ? payload.texts[1].text : "";
                    // "#FFF" is used only when the entry is missing. A null or unparsable colour
                    // string throws and ends in the catch block.
                    Color color = (Color)ColorConverter.ConvertFromString(payload.texts != null && payload.texts.Count > 0 ? payload.texts[0].color : "#FFF");
                    this.Text.Foreground = new SolidColorBrush(color);
                    color = (Color)ColorConverter.ConvertFromString(payload.texts != null && payload.texts.Count > 1 ? payload.texts[1].color : "#FFF");
                    this.Test.Foreground = new SolidColorBrush(color);
                    // When the first label's content is the empty literal, the second label moves
                    // into column 0 and is left-aligned.
                    if ((object)"" == this.Text.Content)
                    {
                        this.Test.SetValue(Grid.ColumnProperty, 0);
                        this.Test.HorizontalAlignment = HorizontalAlignment.Left;
                        this.Test.Margin = new Thickness(3, 0, 0, 0);
                    }
                    if (skillIcon != null)
                    {
                        skillIcon.dialogId = msg.header.dialog_id;
                    }
                    // The event is raised even when skillIcon is null.
                    App.radioEvent(7013, skillIcon);
                }
                catch (Exception ex)
                {
                    App.Debug("[GENERAL2 PAGE E EX] [" + ex.Message + "]");
                    UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
                }
            }));
        }
    }
}
