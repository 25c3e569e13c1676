/*
 * Shows a translation result page built from a message payload. The constructor keeps the
 * destination-text audio URL and passes it to the shared player. A background thread then fills
 * the title and language labels through the dispatcher and raises app event 7013 with the skill
 * icon, after tagging the icon with the message's dialog id. Clicking the "Sound" border replays
 * the audio, and any other border copies the main title to the clipboard. GetLanguage turns a
 * language code into a Chinese display name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

namespace taldevo
{
    /// <summary>
    /// H5PageView.xaml 的交互逻辑
    /// </summary>
    public partial class H5PageView : Page
    {
        /// <summary>
        /// Stored so TransEvent can hand the URL back to the player before each replay.
        /// </summary>
        string audioUrl;
        public H5PageView(XaMessage msg)
        {
            InitializeComponent();
            XaPayload payload = msg.payload;
            // With no param the constructor stops here: audioUrl stays null, the labels stay empty
            // and no event is raised.
            if (payload.param == null)
                return;

            audioUrl = payload.param.dest_text_audio_url;
            PlayerManager.Entity().InitAudioUrl(audioUrl);
            // Dispatcher.Invoke inside initView is synchronous, so this thread waits until the
            // labels are set before it raises event 7013.
            new System.Threading.Thread(() =>
            {
                initView(payload);
                if (payload.skill_icon != null)
                {
                    // The icon is tagged with the message header's dialog id before it is passed
                    // along with the event.
                    payload.skill_icon.dialogId = msg.header.dialog_id;
                }
                App.radioEvent(7013, payload.skill_icon);
            }).Start();
        }

        public void initView(XaPayload payload)
        {
            string langage = null;
            try
            {
                // The language mapping runs on the background thread; only the label writes need
                // the UI thread.
                langage = GetLanguage(payload.param.dest_language);
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {
                    // Catches failures inside the UI delegate. The outer catch covers GetLanguage
                    // and the Invoke call. Both paths log and show the same maintenance answer.
                    try
                    {
                        MainTitle.Text = (payload.param.dest_text);
                        SubTitle.Text = (payload.param.src_text);
                        Lan.Text = langage;
                    }
                    catch (Exception e)
                    {
                        App.Debug("[H5Page PAGE E EX] [" + e.Message + "]");
                        UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
                    }
                }
                ));
            }
            catch (Exception ex)
            {
                App.Debug("[H5Page PAGE EE EX] [" + ex.Message + "]");
                UIHelper.UpdateAnswer(false, "抱歉，该功能正在维护中，暂不支持查询～");
            }
        }

        private void TransEvent(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            // Only the border named "Sound" replays audio; every other border that routes here
            // copies the text.
            if (border.Name == "Sound")
            {
                PlayerManager.Entity().InitAudioUrl(audioUrl);
                PlayerManager.Entity().Play();
            }
            else
            {
                string v = MainTitle.Text;
                try
                {
                    // Writes only when the clipboard differs from the title. Clipboard access can
                    // throw, and that is logged rather than shown to the user.
                    if (Clipboard.GetText() != v)
                    {
                        Clipboard.SetText(v);
                    }
                }
                catch (Exception ex)
                {
                    App.Debug("[TRANS COPY] [" + ex.Message + "]");
                }
            }
        }

        /// <summary>
        /// Unknown codes are returned unchanged ("xx" gives "xx", null gives null). Both "zh-chs"
        /// and "zh-Hans" map to the same name.
        /// </summary>
        public string GetLanguage(string type)
        {
            switch ((type))
            {
                case "zh-chs":
                case "zh-Hans": type = "中文"; break;
                case "en": type = "英语"; break;
                case "fr": type = "法语"; break;
                case "de": type = "德语"; break;
                case "es": type = "西班牙语"; break;
                case "id": type = "印尼语"; break;
                case "pt": type = "葡萄牙语"; break;
                case "ja": type = "日语"; break;
                case "ko": type = "韩语"; break;
                case "ru": type = "俄语"; break;
                case "hi": type = "印地语"; break;
                case "bn": type = "孟加拉语"; break;
                case "ta": type = "泰米尔语"; break;
                case "te": type = "泰卢固语"; break;
                case "pa": type = "旁遮普语"; break;
                case "ml": type = "马拉雅拉姆语"; break;
                case "oy": type = "奥里亚语"; break;
                case "gu": type = "古吉拉特语"; break;
                case "kn": type = "卡纳达语"; break;
                case "it": type = "意大利语"; break;
                case "th": type = "泰语"; break;
                case "yue": type = "粤语"; break;
                case "fi": type = "芬兰语"; break;
                case "nl": type = "荷兰语"; break;
                case "sv": type = "瑞典语"; break;
                case "da": type = "丹麦语"; break;
                case "pl": type = "波兰语"; break;
                case "ar": type = "阿拉伯语"; break;
            }
            return type;
        }
    }
}
