/*
 * Listens to app-wide broadcast events to show or hide a speech-input popup, and types recognized
 * speech into whatever has keyboard focus. Recognizer messages go into a blocking queue, and a
 * background thread started in the constructor drains it. Partial results are typed as a diff
 * against the text already typed. A final result replaces that text, after optional translation
 * and punctuation handling. The flags isShow and isCustomKey, the session counters and tmpText are
 * shared between the dispatcher thread, the worker thread and the hint timer threads.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;
using System.Windows;

namespace taldevo
{
    /// <summary>
    /// ToastViewInputPage.xaml 语音输入
    /// </summary>
    public partial class ToastViewInputPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Owning window; it supplies the configuration and hosts the popup shown and hidden here.
        /// </summary>
        ToastViewMainWindow father;
        ConfManager CFM;
        public bool isShow = false;
        /// <summary>
        /// Holds the event number that last opened the page, 1001 or 1002; 1002 marks voice input,
        /// which is translated before typing.
        /// </summary>
        private int type = 0;
        /// <summary>
        /// Countdown in ticks of min milliseconds for how long an input hint stays before the popup
        /// auto-hides.
        /// </summary>
        private int showTime = 0;
        /// <summary>
        /// Used both as the sleep tick in RunToStop and as the smallest margin in setDB.
        /// </summary>
        private const int min = 10; //刷新频率10ms
        private const int max = 30;
        private const int dbMax = 1000;
        /// <summary>
        /// Queue between the recognizer callback (producer) and DataHandle (single consumer).
        /// </summary>
        private BlockingCollection<XaInput> datablk;
        public bool isCustomKey = false;
        /// <summary>
        /// Partial text already typed for the current utterance, so the next partial result only
        /// needs its difference sent.
        /// </summary>
        private string tmpText = "";
        /// <summary>
        /// Each ShowMain increments showSession; a hint timer records the value via hintSession and
        /// hides the popup only if no new show happened since.
        /// </summary>
        private int showSession = 0;
        private int hintSession = 0;

        public ToastViewInputPage(ToastViewMainWindow father,System.Windows.Controls.Primitives.Popup popup)
        {
            this.father = father;
            this.CFM = father.CFM;
            this.InitializeComponent();
            datablk = new BlockingCollection<XaInput>();
            // The consumer thread must exist before results arrive; it runs until Release
            // completes the queue.
            new Thread(DataHandle).Start();
            App.onRadioBroadcast += new App.OnRadioBroadcast(this.OnEvent);
        }

        private void OnEvent(int evt, object obj)
        {
            switch (evt)
            {
                // Recognizer messages are ignored unless the popup is showing; obj must be an
                // XaMessage.
                case 1500:
                    if(isShow == true)
                    {
                        MsgCallBack((XaMessage)obj);
                    }
                    break;
                case 1001:
                case 1002:
                    type = evt;
                    ShowMain();
                    break;
                case 1016:
                case 1017:
                case 1037:
                case 4022:
                case 7002:
                    HideMain(true);
                    break;
                case 19:
                case 900:
                case 901:
                case 1000:
                    HideMain(false);
                    break;
                case 1015:
                case 1039:
                case 1041:
                    setInputHint(evt);
                    break;
                case 1046:
                    // When set, writeText types nothing, although the queue is still processed.
                    isCustomKey = (bool)obj;
                    break;
                case 1007:
                    setThink("stop");
                    break;
                case 1040:
                    setDB((double)obj);
                    break;
                default:
                    break;
            }
        }

        private void MsgCallBack(XaMessage jsmsg)
        {
            switch (jsmsg.header.ns)
            {
                case "SpeechRecognizer":
                    switch (jsmsg.header.name)
                    {
                        case "RecognizeResult":
                            // Only the first entry in results is used; blank or whitespace-only
                            // texts are dropped.
                            String text = jsmsg.payload.results[0].text;
                            if (!String.IsNullOrEmpty(text) && !String.IsNullOrWhiteSpace(text))
                            {
                                addInput(new XaInput(jsmsg.payload.is_final, text));
                            }
                            break;
                    }
                    break;
            }
        }

        //展示主界面
        public void ShowMain()
        {
            this.Dispatcher.Invoke(
              System.Windows.Threading.DispatcherPriority.Normal,
              new ThreadStart(delegate
              {
                  // Clearing tmpText makes the first partial result of the new session type in
                  // full instead of diffing against old text.
                  tmpText = "";
                  showSession++;
                  // isShow must be true before setTransType, which returns early otherwise.
                  isShow = true;
                  setTransType();
                  setThink("run");
                  father.ShowPopup("input", null);
              })
            );
        }

        //隐藏主界面
        public void HideMain(bool isSend)
        {
            // Makes repeated hides harmless: only the first call after a show sends event 17 and
            // hides the popup.
            if (isShow == false)
            {
                return;
            }
            // Cleared before the dispatcher call so the worker thread stops typing immediately.
            isShow = false;
            
            if (isSend)
            {
                App.radioEvent(17, "input");
            }
            this.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(delegate
                {
                    setThink("stop");
                    father.HidePopup("input", null);
                })
              );
        }

        public void setInputHint(int evt)
        {
            this.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(delegate
                {
                    switch (evt)
                    {
                        case 1015:
                            if (type == 1001)
                            {
                                InputHint.Text = "请检查网络状况或等下再试吧";
                            }
                            else
                            {
                                InputHint.Text = "翻译失败";
                            }
                            break;
                        case 1039:
                            InputHint.Text = "抱歉，我没听清请再说一遍";
                            break;
                        case 1041:
                            InputHint.Text = "翻译失败";
                            break;
                    }
                    // 200 ticks of 10 ms keeps the hint for about 2 seconds before RunToStop hides
                    // the popup.
                    showTime = 200;
                    // Ties this hint timer to the current show session.
                    hintSession = showSession;
                    new Thread(RunToStop).Start();
                })
            );
        }

        private void setTransType()
        {
            if (isShow == false)
            {
                return;
            }
            this.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(delegate
                {
                    InputHint.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    if (type == 1001)
                    {
                        InputHint.Text = "普通话";
                    }
                    else
                    {
                        String[] formLan = SET.formLan;
                        String[] toLan = SET.toLan;
                        // The configured from/to codes are looked up in the short-code arrays, and
                        // the same index selects the display name whose first character is shown.
                        int indexF = SET.GetIndex(SET.formShort, CFM.conf.transConf.tForm);
                        int indexT = SET.GetIndex(SET.toShort, CFM.conf.transConf.tTo);

                        String fromInitial = formLan[indexF].Substring(0, 1);
                        String toInitial = toLan[indexT].Substring(0, 1);
                        // The hint reads as source initial, the character 译, then target initial.
                        InputHint.Text = fromInitial + "译" + toInitial;
                    }
                })
              );
        }

        public void setDB(double db)
        {
            if (isShow == false)
            {
                return;
            }
            this.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(delegate
                {
                    // The level is shifted down by 300 and then mapped to a top margin for VOL
                    // between max and min. For example, 800 becomes 500, giving 30 - 0.5 * 20 =
                    // 20. Levels of 1300 or more give 10, and levels below 300 give more than 30.
                    db = db - 300;                   
                    double space = db >= dbMax ? min : max - (db / dbMax * (max - min));
                    Thickness magin = new Thickness(0, space, 0, min);
                    VOL.Margin = magin;
                })
              );
        }

        private void setThink(string tag)
        {
            this.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new ThreadStart(delegate
                {
                    // The tag value "run" or "stop" is the only state passed to the circle
                    // element.
                    InputColorCircle.Tag = tag;
                })
              );
        }

        private void RunToStop()
        {
            // The session is read when the thread starts, so a later ShowMain changes showSession
            // and stops this timer from hiding the new session.
            int session = hintSession;
            if (isShow == false)
            {
                return;
            }
            // Post-decrement loops exactly showTime times, so 200 gives 200 sleeps of min ms; a
            // new hint that resets showTime extends the wait.
            while (showTime-- > 0)
            {
                Thread.Sleep(min);
            }
            if(showTime <= 0 && session == showSession)
            {
                HideMain(true);
            }
        }

        public void Release()
        {
            try
            {
                if (datablk != null)
                {
                    // Completing the queue makes the blocking take in DataHandle return, so the
                    // worker loop exits and disposes the queue.
                    datablk.CompleteAdding();
                }
            }
            catch (Exception ex)
            {
            }
        }

        public void addInput(XaInput input)
        {
            // After Release the queue is completed or null, and new input is silently dropped.
            if (datablk != null && !datablk.IsAddingCompleted)
            {
                datablk.Add(input);
            }
        }

        public void DataHandle()
        {
            while (!datablk.IsAddingCompleted)
            {
                try
                {
                    XaInput input;
                    // A timeout of -1 waits until an item arrives or adding completes; in the
                    // latter case input stays null and the loop condition ends the thread.
                    datablk.TryTake(out input, -1);
                    if (input != null)
                    {
                        {
                            // A final result replaces everything typed for this utterance: the
                            // text is processed, then tmpText.Length backspaces remove the partial
                            // text before typing it.
                            if (input.isEnd)
                            {
                                String text = input.text;
                                bool isVoice = (type == 1002); //is voice input
                                if (isShow && isVoice)
                                {
                                    //翻译:源语言->目标语言
                                    XaTranslate vR = HttpHelper.HttpTranslate(0, AsrManager.Entity().getToken(), new TranslateQuery(SET.ConvertParam(CFM.conf.transConf.tForm), SET.ConvertParam(CFM.conf.transConf.tTo), text));
                                    // A translation is used only when its status code is "200";
                                    // otherwise the untranslated text is kept.
                                    if (vR != null && vR.status.code == "200")
                                    {
                                        text = vR.data.result;
                                    }
                                }
                                if (isShow)
                                {
                                    //输入框语言->搜索框语言
                                    XaTranslate sR = HttpHelper.HttpTranslate(2, AsrManager.Entity().getToken(), new TranslateQuery(isVoice ? SET.ConvertParam(CFM.conf.transConf.tTo) : SET.ConvertParam(CFM.conf.voiceBtConf.LanInput), text));
                                    if (sR != null && sR.status.code == "200")
                                    {
                                        text = sR.data.result;
                                    }
                                }
                                // Punctuation handling depends on the exact SymbolMode strings and
                                // applies only to non-voice input.
                                if(isShow && !isVoice && CFM.conf.voiceBtConf.SymbolMode == "⾃动省略句末句号")
                                {
                                    text = Utils.RemovePeriod(text);
                                }
                                if (isShow && !isVoice && CFM.conf.voiceBtConf.SymbolMode == "空格代替所有标点")
                                {
                                    text = Utils.ReplacePeriod(text);
                                }
                                if (isShow)
                                {
                                    writeText(text, tmpText.Length);
                                }
                                // Reset even when hidden, so the next utterance starts fresh.
                                tmpText = "";
                                continue;
                            }
                            // Partial results: with no prior text, the whole partial result is
                            // typed.
                            if (string.IsNullOrEmpty(tmpText))
                            {
                                //输入
                                writeText(input.text, 0);//输入当前内容
                            }
                            else if (input.text.StartsWith(tmpText))
                            {
                                //通过右边输入
                                if (input.text.Length > tmpText.Length)
                                {
                                    // Extension case: for tmpText "hel" and input "hello", only
                                    // "lo" is typed.
                                    writeText(input.text.Substring(tmpText.Length), 0); //添加新内容
                                }
                            }
                            else
                            {
                                //修正输入
                                int sameSize = Utils.getSameSize(tmpText, input.text);
                                // Correction case: sameSize from Utils.getSameSize is the number
                                // of characters kept. For tmpText "abc", input "abd" and sameSize
                                // 2, one backspace is sent and "d" is typed.
                                writeText(input.text.Substring(sameSize, input.text.Length - sameSize), tmpText.Length - sameSize); //添加新内容
                            }
                            tmpText = input.text;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and the loop continues with the next item.
                    App.Error("DataHandle err..." + ex);
                }
            }
            try
            {
                // After the loop the queue is disposed and nulled; addInput checks for null before
                // adding.
                datablk.Dispose();
                datablk = null;
                return;
            }
            catch
            {
            }
        }

        //写入文本
        private void writeText(String msg, int delete)
        {
            // Both flags are read on the worker thread, so a hide or a custom-key event stops
            // output at the next call.
            if (isShow == false || isCustomKey == true)
            {
                return;
            }
            try
            {
                // Backspaces are sent first so the text to replace is removed before the new
                // characters are typed at the same caret.
                for (int i = 0; i < delete; i++)
                {
                    InputUtil.SendKeys(System.Windows.Forms.Keys.Back);
                }
                InputUtil.SendUnicode(msg);
            }
            catch
            {
                App.Error("writeText err(" + delete + "):" + msg);
            }
        }
    }
}
