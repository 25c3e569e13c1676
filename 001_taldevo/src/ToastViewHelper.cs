/*
 * Drives a floating reply panel for a voice assistant. It listens to App's radio broadcasts and
 * turns recognition, speech, template and device messages into text, cards, help pages and
 * forwarded commands, then decides when the panel opens and closes. OnEvent is the main entry
 * point: it routes message event 1500 into MsgCallBack and end-of-dialog event 2001 into the
 * closing logic. Control changes are made inside Dispatcher calls, while timed work (auto-close
 * countdown, try-hint timer, icon download) runs on new threads. Shared flags such as isShow,
 * isGetContent, isCmd, playToast and isClosing carry one dialog's state, and most of them are
 * reset by ShowMain.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
namespace taldevo
{
    public class ToastViewHelper
    {
        /// <summary>
        /// Configuration whose first-ask and first-help flags decide whether the try hint is shown
        /// once, in SetPage and SetHelp.
        /// </summary>
        public ConfManager CFM;
        public ToastViewMainWindow window;
        /// <summary>
        /// Animation bound to the window's AsrState element; SetAsrState picks which named clip
        /// runs and HideMain pauses it.
        /// </summary>
        public WebPAnimation AsrAnimation;
        /// <summary>
        /// Queue of toast texts for the current dialog. When it holds more than one, event 2001
        /// pages through it by advancing index, and SetMsg shows the current Text.
        /// </summary>
        public ToastData toastData;
        /// <summary>
        /// Screenshot message held back until event 2001, which hides the panel first and then
        /// broadcasts the message as event 1031.
        /// </summary>
        private XaMessage OpData;
        /// <summary>
        /// A PlayInfo card parked by DealPlayData while the player has no info yet; the next Play
        /// template picks it up.
        /// </summary>
        private XaMessage playInfo;
        /// <summary>
        /// True while the panel is open, and most handlers return early when it is false. It is set
        /// inside ShowMain's dispatcher call and cleared inside HideMain's.
        /// </summary>
        public bool isShow = false;
        // 是否获取修改过回答
        public bool isGetContent = false;
        /// <summary>
        /// Remaining auto-close ticks of about 10 ms each. CloseView(7) sets 700, roughly seven
        /// seconds, and the countdown thread decrements it.
        /// </summary>
        private int showTime = 700;
        /// <summary>
        /// Set when the reply is a command rather than text (setCmd, ShowWindow). It makes
        /// SubmitMain show the hint instead of the help page and changes the fallback path of event
        /// 2001.
        /// </summary>
        private bool isCmd = false;
        /// <summary>
        /// True when the last accepted skill icon had an empty description. It keeps the icon in
        /// SetMsg and stops the fallback reply of event 2001 and the SubmitMain path of
        /// Dialog/Finish.
        /// </summary>
        public bool isPersonalize = false;
        /// <summary>
        /// True while a CloseView countdown runs. Setting it false (SetSpeak, ShowMain, and the
        /// 2002, 2003, 2005, 2008 and 2009 events) cancels that countdown before it hides the
        /// panel.
        /// </summary>
        public bool isClosing = false;
        /// <summary>
        /// When true, event 2001 does not start the auto-close countdown after content arrived.
        /// </summary>
        public bool isEnter = false;
        /// <summary>
        /// Becomes "open_mouse" on event 204 and returns to "open_local" when the panel hides.
        /// </summary>
        public string focusMIC = "open_local";
        /// <summary>
        /// Shared play window, created on the first SetPlayWindow call and reused afterwards;
        /// CloseMain closes it.
        /// </summary>
        public static PlayWindow pw;
        /// <summary>
        /// Whether spoken replies are written to the panel. setCmd sets it from its arguments and
        /// SetMsg turns it back on.
        /// </summary>
        private bool playToast = true;
        #region 实例化
        private static ToastViewHelper self;
        /// <summary>
        /// Caches the window's configuration, binds the ASR animation to its AsrState element and
        /// subscribes OnEvent to App's broadcast, so from here on every radio event reaches this
        /// instance.
        /// </summary>
        private ToastViewHelper(ToastViewMainWindow window)
        {
            this.window = window;
            CFM = window.CFM;
            AsrAnimation = new WebPAnimation(window.AsrState);
            toastData = new ToastData();
            App.onRadioBroadcast += OnEvent;
        }
        /// <summary>
        /// Lazy singleton: the first call builds the instance around the given window, and later
        /// calls return that instance and ignore their argument.
        /// </summary>
        public static ToastViewHelper Entity(ToastViewMainWindow window)
        {
            if (self == null)
            {
                self = new ToastViewHelper(window);
            }
            return self;
        }
        /// <summary>
        /// Creates the play window against the main window on first use; afterwards it only
        /// re-initialises the existing window with the new operation data.
        /// </summary>
        public static void SetPlayWindow(OperatData op)
        {
            if (pw == null)
            {
                pw = new PlayWindow(ToastViewMainWindow.Entity(),op);
                return;
            }
            pw.initView(op);
        }
        #endregion

        #region 接口回调 
        // 接收广播调用
        public void OnEvent(int evt, object obj)
        {
            switch (evt)
            {
                // Assistant messages are handled only while the panel is open; others are dropped.
                case 1500:
                    if (isShow)
                        MsgCallBack((XaMessage)obj);
                    break;
                // Toast text. If the panel is closed, it is opened with an empty icon and the text
                // is rebroadcast as 6004. If the panel is open with no queued toast, the text is
                // only rebroadcast; otherwise it is queued for paging by event 2001.
                case 6007:
                    if (!isShow)
                    {
                        App.radioEvent(6004, obj);
                        SetIcon(new XaSkillIcon("", "", null));
                        ShowMain();
                        return;
                    }
                    if (toastData.Count == 0)
                    {
                        App.radioEvent(6004, obj);
                        return;
                    }
                    toastData.Add((string)obj);
                    break;
                // obj is not read here; SetMsg builds the view from toastData and the speech
                // buffers.
                case 6004:
                    SetMsg();
                    break;
                // End of a dialog or playback. Branch order matters: a held screenshot wins, then
                // remaining queued toasts, then the obj flag, then the missing-content fallback,
                // and only last the auto-close.
                case 2001:
                    if (!isShow)
                        return;
                    App.Debug("[END] [" + (OpData != null ? OpData.ToString() : null) + "] [" + toastData.Count.ToString() + "] [" + (obj != null ? obj.ToString() : null) + "] [" + isGetContent.ToString() + "] [" + isCmd.ToString() + "] [" + isEnter.ToString() + "]");
                    if (OpData != null)
                    {
                        HideMain(false);
                        App.radioEvent(1031, OpData);
                        OpData = null;
                        return;
                    }
                    // With three queued toasts and index 0, the next two 2001 events show items 1
                    // and 2; the third falls through to the checks below.
                    if (toastData.Count > 1 && toastData.index < toastData.Count - 1)
                    {
                        toastData.index++;
                        App.radioEvent(6004, toastData.Text);
                        return;
                    }
                    // obj must be a boxed bool here. True hands the dialog on with event 204
                    // instead of closing the panel.
                    if ((bool)obj)
                    {
                        App.radioEvent(204, "toast");
                        return;
                    }
                    // No reply arrived. A plain query searches the recognised text on a new
                    // thread, and a personalised command ends silently.
                    if (!isGetContent)
                    {
                        if (!isCmd)
                        {
                            new Thread(new ThreadStart(() =>
                            {
                                SetContent();
                            })).Start();
                            return;
                        }
                        if (isPersonalize)
                            return;
                        // After a 100 ms pause on the calling thread, the flags are read again. A
                        // reply that set isGetContent in the meantime, or a command that turned
                        // playToast off, suppresses the fallback acknowledgement.
                        Thread.Sleep(100);
                        if (isGetContent || !playToast)
                            return;
                        setCmd(6004, true, "好的");
                        return;
                    }
                    // Content was shown, so the panel closes after the CloseView(7) countdown of
                    // about seven seconds, unless isEnter is set.
                    if (isEnter)
                        return;
                    CloseView(7);
                    break;
                case 7013:
                    SetIcon((XaSkillIcon)obj);
                    break;
                // These events close the panel without broadcasting event 17.
                case 19:
                case 900:
                case 901:
                case 1001:
                case 1002:
                    HideMain(false);
                    break;
                case 1000:
                    ShowMain();
                    break;
                // These events close the panel and broadcast event 17 first.
                case 1037:
                case 4022:
                case 7002:
                case 8005:
                    App.Debug("[HIDE MAIN]" + evt.ToString());
                    HideMain(true);
                    break;
                // Raw ASR state codes, mapped to animation clips by SetAsrState.
                case 1007:
                case 1008:
                case 1009:
                case 1010:
                case 1011:
                    SetAsrState(evt);
                    break;
                case 1049:
                    SetSpeak("nlptts", (string)obj);
                    break;
                // Error string: only the part before the first ';' is passed to DealCode as the
                // code, so "50010004;x" yields "50010004".
                case 1015:
                    DealClose("code", ((string)obj).Split(';')[0]);
                    break;
                case 1043:
                    DealClose("answer", "访问量过多，请等下再试吧");
                    break;
                case 1054:
                    DealClose("code", ((XaMessage)obj).payload.code.ToString() ?? "");
                    break;
                // 发起识别
                case 1039:
                    // A local microphone request is refused when RecordManager reports no
                    // microphone: the panel hides and event 1048 carries "warning".
                    if((string)obj=="open_local")
                    {
                        if (!RecordManager.Entity().isMic)
                        {
                            HideMain(true);
                            App.radioEvent(1048, "warning");
                            return;
                        }
                        else
                        {
                            App.radioEvent(1048, "main");
                        }

                    }
                    // Every path that gets here shows the not-heard answer and starts the
                    // auto-close. DealClose does nothing when the panel is closed.
                    DealClose("answer", "对不起，我没有听清");
                    SetMsg();

                    break;
                case 1035:
                    if (!isShow)
                        return;
                    // The help page loads on a new thread, and obj becomes the page's dialog id.
                    new Thread(new ThreadStart(() =>
                    {
                        SetHelp(0, (string)obj);
                    })).Start();
                    break;
                case 204:
                    focusMIC = "open_mouse";
                    break;
                case 2002:
                case 2003:
                case 2005:
                case 2008:
                case 2009:
                    // Clearing isClosing cancels a pending auto-close; the countdown thread sees
                    // it within about 10 ms.
                    isClosing = false;
                    break;
                case 7023:
                    CloseMain();
                    break;
            }
        }
        /// <summary>
        /// Unsubscribes from broadcasts on the UI thread and closes the play window; the singleton
        /// instance itself remains.
        /// </summary>
        public void CloseMain()
        {
            window.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                App.onRadioBroadcast -= OnEvent;
                
                if (pw != null)
                    pw.Close();
            }));
        }
        #endregion

        #region 核心处理方法
        // 消息回调
        private void MsgCallBack(XaMessage jsmsg)
        {
            string ns = jsmsg.header.ns;
            switch (ns)
            {
                case "SpeechRecognizer":
                    switch (jsmsg.header.name)
                    {
                        case "RecognizeResult":
                            // Only the first recognition result is shown, tagged "main".
                            SetSpeak("main", jsmsg.payload.results[0].text);
                            break;
                    }
                    break;
                case "SpeechSynthesizer":
                    switch (jsmsg.header.name)
                    {
                        case "Speak":
                            // Spoken text reaches the panel only while playToast is on. The
                            // special no-output-device text below still closes the panel when
                            // replies are muted.
                            if (playToast)
                            {
                                SetSpeech(jsmsg.header.dialog_id, jsmsg.payload.text);
                            }

                            if (jsmsg.payload.text == "未搜索到声音输出设备")
                            {
                                CloseView(7);
                            }
                            App.Debug("[TOAST REQUESTID AND ANSWER] [" + jsmsg.header.dialog_id+ "] [" + jsmsg.payload.text + "] [" + playToast.ToString() + "] [" + isGetContent.ToString() + "]");
                            break;
                        case "FinishSpeakStream":
                            // When replies are muted, the end of the stream clears the ASR
                            // playback in PlayerManager.
                            if (!playToast)
                            {
                                PlayerManager.Entity().clearAsrTts();
                            }
                            break;
                    }
                    break;
                case "Template":
                    switch (jsmsg.header.name)
                    {
                        case "Toast":
                            // This particular query result is turned into a not-supported reply
                            // instead of being shown.
                            if (jsmsg.payload.text == "未查询到现在的屏幕亮度")
                            {
                                setCmd(6004, false, "抱歉，小爱不支持该功能");
                                return;
                            }
                            // The text is shown as the answer and also queued, so toastData.Count
                            // tells Dialog/Finish whether paging is needed.
                            SetAnswer(jsmsg.header.dialog_id, jsmsg.payload.text);
                            toastData.Add(jsmsg.payload.text);
                            break;
                        default:
                            // Other templates are cards. DealPlayData may rename a PlayInfo card
                            // to Play, which SetPage then ignores.
                            SetPage(DealPlayData(jsmsg));
                            break;
                    }
                    break;
                case "Suggestion":
                    SetSuggestion(jsmsg);
                    break;
                case "Launcher":
                case "CustomDirective":
                case "TVController":
                case "Selector":
                case "General":
                case "Application":
                case "Personalize":
                    
                    // ExecuteDeviceSkill and Launcher return inside this switch; any other name
                    // falls through to the generic forward below, with replies left on.
                    switch (jsmsg.header.name)
                    {
                        case "ExecuteDeviceSkill":
                            if (jsmsg.payload.directive.intent == null)
                                return;
                            // PC_shutdown asks for confirmation first, mouse_battery is forwarded
                            // with replies muted, and other intents are forwarded with replies
                            // shown.
                            if (jsmsg.payload.directive.intent == "PC_shutdown")
                            {
                                ShowWindow(jsmsg);
                                return;
                            }
                            else if (jsmsg.payload.directive.intent == "mouse_battery")
                            {
                                setCmd(1031, false, jsmsg);
                                return;
                            }
                            else
                            {
                                setCmd(1031, true, jsmsg);
                                return;
                            }
                        case "Launcher":
                            setCmd(1031, false, jsmsg);
                            return;
                    }
                   
                    // An Execute directive clears the skill icon before it is forwarded.
                    if (jsmsg.header.name == "Execute")
                        SetIcon(new XaSkillIcon("", "", null));
                    setCmd(1031, true, jsmsg);
                    break;
                case "Network":
                case "Speaker":
                case "UIController":
                case "PlaybackController":

                    switch (jsmsg.header.name)
                    {
                        // SetProperty is ignored. A screenshot is acknowledged now and its message
                        // is kept in OpData, so event 2001 can hide the panel before broadcasting
                        // it.
                        case "SetProperty":
                            break;
                        case "Screenshot":
                            setCmd(6004, false, "好的");
                            OpData = jsmsg;
                            return;
                        default:
                            setCmd(1031, false, jsmsg);
                            break;
                    }
                    break;
                // These device namespaces are answered with the not-supported reply.
                case "GPS":
                case "Bluetooth":
                case "BrightnessController":
                    setCmd(6004, false, "抱歉，小爱不支持该功能");
                    break;
                case "System":
                    switch (jsmsg.header.name)
                    {
                        case "SetProperty":
                        case "UpgradeRom":
                        case "UnlockScreen":

                            // Decided by payload.name: LOOP_MODE is ignored, MUTE_MODE is
                            // forwarded, and anything else gets the not-supported reply.
                            switch (jsmsg.payload.name)
                            {
                                case "LOOP_MODE":                            
                                    break;
                                case "MUTE_MODE":
                                    setCmd(1031, false, jsmsg);
                                    break;
                                default:
                                    setCmd(6004, false, "抱歉，小爱不支持该功能");
                                    break;
                            }
                            break;
                        case "LockScreen":
                            setCmd(1031, false, jsmsg);
                            break;
                        case "Power":
                            // Shutdown and reboot need confirmation through ShowWindow, while
                            // sleep and hibernate are forwarded directly. Other operations do
                            // nothing.
                            switch (jsmsg.payload.operation)
                            {
                                case "SHUTDOWN":
                                case "REBOOT":
                                    ShowWindow(jsmsg);
                                    break;
                                case "SLEEP":
                                case "HIBERNATE":
                                    setCmd(1031, true, jsmsg);
                                    break;
                            }
                            break;
                    }
                    break;
                // 对话结束接收
                case "Dialog":
                    switch (jsmsg.header.name)
                    {
                        case "Finish":

                            App.Debug("[TOAST SHOW ANSWER] [" + jsmsg.header.dialog_id + "] [" + isGetContent.ToString() + "] [" + playToast.ToString()+ "] [" + toastData.Count.ToString()+ "]");
                            // Dialog end: the animation moves to its over clip, and a muted dialog
                            // only shows the hint.
                            SetAsrState("over");
                            if (!playToast)
                            {
                                SetHint();
                                return;
                            }
                            // A single toast without a personalised icon goes through SubmitMain,
                            // which reveals the parts tagged with this dialog. Several toasts, or
                            // a personalised one, are shown by SetMsg.
                            if (toastData.Count <= 1 && !isPersonalize)
                            {
                                SubmitMain(jsmsg.header.dialog_id);
                            }
                            else
                            {
                                SetMsg();
                            }
                            break;
                    }
                    break;
            }
        }
        /// <summary>
        /// Marks the dialog as a command and opens the warning popup with the message and a
        /// confirmation prompt. For Power messages the prompt embeds Utils.getTime(delay) before
        /// the verb; an operation other than shutdown or reboot leaves only that time text.
        /// </summary>
        private void ShowWindow(object obj)
        {
            XaMessage json = (XaMessage)obj;
            isCmd = true;
            string prompt = "";
            switch (json.header.name)
            {
                case "ExecuteDeviceSkill":
                    prompt = "请确认是否关机";                    
                    break;
                case "Power":
                    prompt = Utils.getTime(json.payload.delay);
                    switch (json.payload.operation)
                    {
                        case "SHUTDOWN":
                            prompt = "请确认是否" + prompt + "关机";
                            break;
                        case "REBOOT":
                            prompt = "请确认是否" + prompt + "重启";
                            break;
                    }
                    break;
            }
            window.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                window.popupWindow.InitView("warning", new object[] { obj, prompt });
            }));
        }
        // 显示主窗体
        public void ShowMain()
        {

            isCmd = false;
            isClosing = false;
            // 回答是否修改过
            isGetContent = false;
            isPersonalize = false;
            showTime = 700;
            OpData = null;
            toastData.Clear();
            window.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                
                window.UpdateLocation("main");
                // 清空guider
                window.Guide.Visibility = Visibility.Collapsed;
                // 清空speech
                window.SecondSpeech.Text = "";
                // 清空answer
                window.SecondAnswer.Text = "";
                window.OtherPopup.IsOpen =false;
                // The placeholder is written only when the Speak tag is already "main". Otherwise
                // only the tag changes, and the current text stays until the next recognition
                // result.
                if (window.Speak.Tag.ToString() == "main")
                {
                    window.Speak.Text = "倾听中...";
                }
                else
                {
                    window.Speak.Tag = "main";
                }
               
                window.Speak.Opacity = 0.6;
                window.Speak.Visibility = Visibility.Visible;
                if (isShow)
                {
                    // 判断父容器高度
                    if (window.Scroll.ActualHeight > 480)
                    {
                        window.Scroll.MaxHeight = 480;
                    }
                    if (window.TryGrid.Visibility == Visibility.Visible)
                    {
                        // 清空体验
                        window.TryGrid.Visibility = Visibility.Collapsed;
                    }
                    //提问后下翻
                    window.Scroll.ScrollToBottom();

                    return;
                }
                // Set inside the synchronous Invoke, so isShow is already true when ShowMain
                // returns, even when the fullscreen check below skips opening the popup.
                isShow = true;
                window.Hint.Text = "";
                window.Answer.Text = "";
                window.Speech.Text = "";
                // 清空scrollviewer
                window.Scroll.Visibility = Visibility.Collapsed;
                window.Hint.Visibility = Visibility.Collapsed;
                window.Answer.Visibility = Visibility.Collapsed;
                window.PageView.Visibility = Visibility.Collapsed;
                SetAsrState("ready");
                window.Scroll.ScrollToTop();
                // 清空体验
                window.TryGrid.Visibility = Visibility.Collapsed;
                window.Icon.Visibility = Visibility.Collapsed;
                window.FormIcon.Url = "";
                if (AppState.IsSystemFullscreen)
                    return;
                window.ShowPopup("main", "");
            }));
        }
        /// <summary>
        /// Queued with BeginInvoke, so it runs after UI work that is already waiting. Each section
        /// is shown only if its Tag equals dialogId, which pairs sections with the dialog that
        /// produced them. For Answer and Speech, the Second* buffer replaces the text when it
        /// carries the same id, and Answer wins over Speech.
        /// </summary>
        public void SubmitMain(string dialogId)
        {
            App.Debug("SUBMIT MAIN:" + dialogId+"-"+isCmd.ToString());
            window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                window.Speak.Visibility = Visibility.Collapsed;
                if (window.Answer.Tag.ToString() == dialogId)
                {
                    if (window.SecondAnswer.Tag.ToString() == dialogId)
                    {
                        window.Answer.Text = window.SecondAnswer.Text;
                    }
                    window.Speech.Visibility = Visibility.Collapsed;
                    window.Answer.Visibility = Visibility.Visible;
                }
                else if (window.Speech.Tag.ToString() == dialogId)
                {
                    if (window.SecondSpeech.Tag.ToString() == dialogId)
                    {
                        window.Speech.Text = window.SecondSpeech.Text;
                    }
                   
                    window.Answer.Visibility = Visibility.Collapsed;
                    window.Speech.Visibility = Visibility.Visible;
                }
                else
                {
                    window.Answer.Visibility = Visibility.Collapsed;
                    window.Speech.Visibility = Visibility.Collapsed;
                }
                if (window.PageView.Tag.ToString() == dialogId)
                {
                    window.PageView.Visibility = Visibility.Visible;
                }
                else
                {
                    window.PageView.Visibility = Visibility.Collapsed;
                }
                if (window.Guide.Tag.ToString() == dialogId)
                {
                    window.Guide.Visibility = Visibility.Visible;
                }
                else
                {
                    window.Guide.Visibility = Visibility.Collapsed;
                }
                if (window.Icon.Tag.ToString() == dialogId)
                {
                    window.Icon.Visibility = Visibility.Visible;
                }
                else
                {
                    window.Icon.Visibility = Visibility.Collapsed;
                }
                if (window.Guide.Visibility == Visibility.Visible)
                {
                    // The scroll area and the guide share 524 pixels; a 100-pixel guide leaves a
                    // MaxHeight of 424.
                    window.Scroll.MaxHeight = 524 - window.Guide.ActualHeight;
                }
                else
                {
                    window.Scroll.MaxHeight = 524;
                }
                // When nothing matched and no command ran, the help page is shown instead of an
                // empty panel.
                if (window.Answer.Visibility == Visibility.Visible || window.Speech.Visibility == Visibility.Visible || window.PageView.Visibility == Visibility.Visible || isCmd)
                {
                    SetHint();
                    window.Scroll.ScrollToTop();
                }
                else
                {
                    SetHelp(0, dialogId);
                    window.Scroll.ScrollToTop();
                }
                window.Scroll.Visibility = Visibility.Visible;
            }));
        }
        /// <summary>
        /// Does nothing when the panel is closed. With isSend, event 17 is broadcast before hiding.
        /// On the UI thread the popup closes and the animation pauses, events 7012 (carrying
        /// isSend) and 1045 follow, and the toast queue and microphone focus are reset.
        /// </summary>
        public void HideMain(bool isSend)
        {
            
            Console.WriteLine("[CLOSE MAIN]"+ showTime.ToString()+"-"+isClosing.ToString());
            if (!isShow)
                return;
            if(isSend)
                App.radioEvent(17, "skill");
            window.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                isShow = false;
                window.HidePopup("main", null);
                AsrAnimation.Pause();
                window.Speak.Visibility = Visibility.Collapsed;
                App.radioEvent(7012, isSend);
                App.radioEvent(1045, null);
                toastData.Clear();
                focusMIC = "open_local";
            }));
        }
        // 设置识别文本
        public void SetSpeak(string type, string str)
        {
            window.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                window.Speak.Tag = type;
                window.Speak.Text = str;
                isClosing = false;
                window.Speak.Opacity = 1;
                // When less than 145 pixels of the 524-pixel area remain beside the scroll area,
                // the scroll area shrinks to leave room for MainBottom. For example, an
                // ActualHeight of 400 leaves 124, so MaxHeight becomes 524 minus MainBottom's
                // height.
                if (524 - window.Scroll.ActualHeight < 145)
                {
                    window.Scroll.MaxHeight = 524 - window.MainBottom.ActualHeight;
                }
            }));
        }

        /// <summary>
        /// Copies the recognised text into Hint. While the text is still the listening placeholder,
        /// Hint is hidden and emptied instead.
        /// </summary>
        public void SetHint()
        {
            window.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                
                window.Hint.Visibility = window.Speak.Text.Trim() != "倾听中..." ? Visibility.Visible : Visibility.Collapsed;
                window.Hint.Text = window.Speak.Text.Trim() != "倾听中..." ? window.Speak.Text : "";
            }));
        }

        /// <summary>
        /// Shows the text view of a dialog: the hint, then either the current queued toast or, for
        /// a single toast, a cleared icon unless it is personalised. Speech is shown, the other
        /// sections are hidden, and playToast is turned back on for the next dialog.
        /// </summary>
        public void SetMsg()
        {
            window.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                Console.WriteLine("[SET MSG]"+toastData.Count.ToString()+"-"+isPersonalize.ToString()+"-"+window.SecondSpeech.Text);
                SetHint();
              

                if (toastData.Count > 1)
                {
                    window.Speech.Text = toastData.Text;
                }
                else
                {
                    if (!isPersonalize)
                    {
                        window.Icon.Visibility = Visibility.Collapsed;
                        window.FormIcon.Url = "";
                    }
                }
                if (window.SecondSpeech.Text.Trim() != "")
                {
                    // SecondSpeech replaces Speech when Speech is empty, or when both carry the
                    // same tag and SecondSpeech's tag is not the "dialogId" placeholder that
                    // DealCode uses.
                    if (window.Speech.Text.Trim() == "" || (window.SecondSpeech.Tag != (object)"dialogId" && window.Speech.Tag.ToString() == window.SecondSpeech.Tag.ToString()))
                        window.Speech.Text = window.SecondSpeech.Text.Trim();
                }
                window.Speech.Visibility = Visibility.Visible;
                window.Scroll.Visibility = Visibility.Visible;
                window.Answer.Visibility = Visibility.Collapsed;
                window.Speak.Visibility = Visibility.Collapsed;
                window.Guide.Visibility = Visibility.Collapsed;
                window.PageView.Visibility = Visibility.Collapsed;
                playToast = true;
            }));
        }


        // 获取回复
        public void SetSpeech(string dialogId,string text)
        {
            window.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                isGetContent = true;
                window.Speech.Tag = dialogId;
                window.SecondSpeech.Text = "";
                if (window.Speech.Visibility == Visibility.Visible)
                {
                    window.SecondSpeech.Text = text;
                    window.SecondSpeech.Tag = dialogId;
                }
                else
                {
                    window.Speech.Text = text;
                }
            }));
        }
        // requestID和answer是两个事件，需通过dialogID合拍
        public void SetAnswer(string dialogId, object obj)
        {
            if (!isShow || obj == null)
                return;
            string str = "";
            try
            {
                // A non-string obj throws an InvalidCastException here and is dropped.
                str = (string)obj;
            }
            catch
            {
                return;
            }
            isGetContent = true;
            if (str.Contains("我可以为你控制设备"))
            {
                SetHelp(1, dialogId);
                return;
            }
            window.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                window.Answer.Tag = dialogId;
                if (window.Answer.Visibility == Visibility.Visible)
                {
                    window.SecondAnswer.Text = str;
                    window.SecondAnswer.Tag = dialogId;
                }
                else
                {
                    window.Answer.Text = str;
                }
               
            }));
        }
        // 无回复时搜索识别文本
        public void SetContent()
        {
            window.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                string text = window.Speak.Text;
                if (text == "" || text == "倾听中...")
                {
                    SetHelp(0, "");
                }
                else
                {
                    App.radioEvent(1033, text);
                    App.radioEvent(6004, "正在搜索");
                    CloseView(7);
                    window.Answer.Visibility =Visibility.Visible;
                    
                }
            }));
        }
        public void SetPage(XaMessage msg)
        {
            // Play is the parked form produced by DealPlayData and is not rendered.
            if (msg.header.name == "Play")
            {
                return;
            }
            window.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                window.PageView.Tag = msg.header.dialog_id;
                isGetContent = true;
                switch (msg.header.name)
                {
                    case "Weather":
                        window.PageView.Navigate(new WeatherView(msg));
                        break;
                    case "WeatherV2":
                        window.PageView.Navigate(new WeatherV2View(msg));
                        break;
                    case "PlayInfo":
                        window.PageView.Navigate(new PlayInfoView(window, msg));
                        break;                    
                    case "General":
                        window.PageView.Navigate(new GeneralView(window,msg));
                        break;
                    case "General2":
                        window.PageView.Navigate(new General2View(msg));
                        break;
                    case "DeviceList":
                        window.PageView.Navigate(new DeviceList(window,msg));
                        break;
                    case "Application":
                        window.PageView.Navigate(new ApplicationView(msg));
                        break;
                    case "MatchUp":
                        window.PageView.Navigate(new MatchUpView(msg));
                        break;
                    case "Table":
                        window.PageView.Navigate(new TableView(msg));
                        break;
                    case "Lists":
                        window.PageView.Navigate(new ListsView(window, msg));
                        break;
                    case "H5Page":
                        window.PageView.Navigate(new H5PageView(msg));
                        break;
                    default:
                        // Unknown card names render nothing. isGetContent is reset unless the name
                        // is SetDisplayProperty, and the tag becomes "dialogId" so SubmitMain's id
                        // check fails for PageView.
                        if (msg.header.name != "SetDisplayProperty")
                        {
                            isGetContent = false;
                        }
                        window.PageView.Tag = "dialogId";
                        return;
                }
                // On the first card ever, the first-ask flag is cleared and the try hint appears
                // after 200 ms; RunOrHideTry's timer then hides it.
                if (CFM.conf.isFristASK)
                {
                    CFM.clearFirst("ask");
                    new Thread(new ThreadStart(() =>
                    {
                        Thread.Sleep(200);
                        RunOrHideTry(1);
                    })).Start();
                }
            }));
        }
        
        // 功能指引页
        public void SetHelp(int index, string dialogId)
        {

            if (!isShow)
                return;
            isGetContent = true;
            window.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {

                window.PageView.Navigate(new HelpView(index));
                window.PageView.Tag = dialogId;
                if (index == 0)
                {
                    window.Scroll.Visibility = Visibility.Visible;
                    window.PageView.Visibility = Visibility.Visible;
                    window.Hint.Visibility = Visibility.Collapsed;
                    window.Answer.Visibility = Visibility.Collapsed;
                    window.Speech.Visibility = Visibility.Collapsed;
                    window.Speak.Visibility = Visibility.Collapsed;
                    window.Icon.Visibility = Visibility.Collapsed;
                    window.Guide.Visibility = Visibility.Collapsed;
                    window.FormIcon.Url = "";
                    SetAsrState("over");
                    CloseView(7);
                }
            }));
            if (CFM.conf.isFristHelp)
            {
                CFM.clearFirst("help");
                new Thread(new ThreadStart(() => {
                    Thread.Sleep(200);
                    RunOrHideTry(0);
                })).Start();
            }
        }
        // 技能
        public void SetIcon(XaSkillIcon skillIcon)
        {
            if (!isShow)
                return;
            if (skillIcon == null || skillIcon.description == "百度百科" || skillIcon.description == "百科名医" || skillIcon.description == "百科医生" ||
                (skillIcon.description != "" && (skillIcon.sources == null || skillIcon.sources.Count == 0)) ||
                (skillIcon.sources != null && skillIcon.sources.Count > 0 && (skillIcon.sources[0].url.Contains("baidu.png") ||
                skillIcon.sources[0].url.Contains("baike.png") || skillIcon.sources[0].url == "")))
            {
                return;
            }
            isPersonalize = skillIcon.description == "";
            // Only reads sources[0] when the description is non-empty. A null or empty sources
            // list in that case has already returned above.
            string imgUrl = isPersonalize ? "" : skillIcon.sources[0].url;
            window.Icon.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                window.Icon.Tag = skillIcon.dialogId;
                if (isPersonalize)
                    window.Icon.Visibility = Visibility.Visible;
            }));
            new Thread(new ThreadStart(() =>
            {
                var imgS = imgUrl != "" ? UIHelper.initNetworkImg(imgUrl) : null;
                window.FormIcon.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    window.FormIcon.Source = imgS != null ? imgS : UIHelper.initImgSource("/res/image/training_plan_icon.png");
                    window.Form.Content = skillIcon.description != "" ? skillIcon.description : "训练计划";
                }));
            })).Start();
        }
        
        // ASR状态响应事件
        public void SetAsrState(object state)
        {
            if (!isShow)
                return;
            window.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                switch (state.GetType().ToString())
                {
                    case "System.Int32":
                        switch ((int)state)
                        {
                            case 1008:
                                AsrAnimation.run("link");
                                break;
                            case 1007:
                                AsrAnimation.run("listen");
                                break;
                            case 1009:
                                AsrAnimation.run("think");
                                break;
                            case 1011:
                                AsrAnimation.run("over");
                                break;
                            case 1010:
                                AsrAnimation.run("ready");
                                break;
                        }
                        break;
                    default:
                        AsrAnimation.run((string)state);
                        break;
                }
            }));
        }
        // 引导
        public void SetSuggestion(XaMessage msg)
        {
            if (!isShow)
                return;
            if (msg == null || msg.payload == null || msg.payload.suggestions == null || msg.payload.suggestions.Count <= 0 || msg.header.name != "ShowContextSuggestions")
                return;
            window.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                window.Guide.Tag = msg.header.dialog_id;
                for (int i = 0; i < 3; i++)
                {
                    Border item = (Border)window.GuideWrap.Children[i];
                    if (i < msg.payload.suggestions.Count)
                    {
                        TextBlock t = (TextBlock)item.Child;
                        t.Text = msg.payload.suggestions[i].query;
                        t.Tag = msg.payload.suggestions[i].send_query;
                        item.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
                }
            }));
        }
        // 对话结束回调
        public void DealClose(string type, object obj)
        {
            if (!isShow)
                return;
            App.Debug("[DEAL CLOSE]"+type+"-"+(obj!=null?obj.ToString():null));
            SetAsrState("over");
            switch (type)
            {
                case "code":
                    DealCode((string)obj);
                    SetMsg();
                    CloseView(7);
                    break;
                case "answer":
                    SetSpeech("dialogid", obj.ToString());
                    SetMsg();
                    CloseView(7);
                    break;
                case "msg":
                    isCmd = false;
                    break;
            }
        }
        // 处理numview和listview播放
        public XaMessage DealPlayData(XaMessage toast)
        {
            XaMessage ja = PlayerManager.Entity().getPlayInfo();
            if (toast.header.name == "Play" && playInfo != null)
            {
                toast = playInfo;
                toast.header.name = "PlayInfo";
            }
            if (toast.header.name == "PlayInfo" && ja == null)
            {
                playInfo = toast;
                toast.header.name = "Play";
            }
            // Parking returns here, before playInfo is cleared at the end, so the cache survives
            // until a later Play call consumes it.
            if (toast.header.name != "PlayInfo")
                return toast;
            List<XaAudioItmes> audioItems = ja != null && ja.payload != null ? ja.payload.audio_items : null;
            if (audioItems != null && audioItems.Count > 0)
            {
                // cardIndex walks toast items while k walks audio items. Card entries are kept
                // only in the order they match audio, and each audio_id is kept at most once.
                int cardIndex = 0;
                List<XaItems> items = new List<XaItems>();
                List<XaItems> items1 = toast.payload.items;

                List<XaAudioItmes> audioItems1 = new List<XaAudioItmes>();
                Dictionary<string, int> Ids = new Dictionary<string, int>();
                bool isReset = false;
                for (int k = 0; k < audioItems.Count; k++)
                {
                    try
                    {
                        XaAudioItmes item = audioItems[k];
                        var url = item.stream.url;
                        int index1 = -2;
                        if (isReset)
                        {
                            // After a reset, placeholder audio ids are skipped. In normal flow
                            // they pass straight into audioItems1 without touching any card.
                            if (item.item_id.audio_id == "0" || item.item_id.audio_id == "" || item.item_id.audio_id == "audio_id")
                                continue;
                        }
                        if (item.item_id.audio_id != "0" && item.item_id.audio_id != "" && item.item_id.audio_id != "audio_id")
                        {
                            if (cardIndex > items1.Count - 1)
                                break;
                            isReset = false;
                            // A card matches an audio entry by audio_id or by the audio's cp.id. A
                            // repeated audio_id sets isReset instead of adding a second card.
                            if (toast.payload.items[cardIndex].audio_id == item.item_id.audio_id || (item.item_id.cp != null && toast.payload.items[cardIndex].audio_id == item.item_id.cp.id))
                            {
                                if (!Ids.ContainsKey(toast.payload.items[cardIndex].audio_id))
                                {
                                    items.Add(toast.payload.items[cardIndex]);
                                    Ids.Add(toast.payload.items[cardIndex].audio_id, k);
                                }
                                else
                                {
                                    isReset = true;
                                }
                            }
                            else
                            {
                                // Example: cards [A, B] and audio [A, X, B]. At k=0, A matches and
                                // cardIndex becomes 1. At k=1, X is compared with card B; if
                                // GetAudioIndex reports B at 2, item becomes audio[2], B is kept
                                // and cardIndex becomes 2. At k=2, cardIndex is past the last
                                // card, so the loop stops with audio [A, B].
                                index1 = Utils.GetAudioIndex(audioItems, toast.payload.items[cardIndex].audio_id);
                                if (index1 >= 0)
                                {
                                    if (!Ids.ContainsKey(toast.payload.items[cardIndex].audio_id))
                                    {
                                        var url1 = audioItems[index1].stream.url;
                                        // 对应歌单顺序不一致
                                        item = audioItems[index1];
                                        items.Add(toast.payload.items[cardIndex]);
                                        Ids.Add(toast.payload.items[cardIndex].audio_id, k);
                                    }
                                    else
                                    {
                                        isReset = true;
                                    }
                                }
                                else
                                {
                                    isReset = true;
                                }
                            }
                            if (isReset)
                            {
                                // The unmatched or duplicate card item is removed from the card's
                                // own list, so cardIndex now points at the next item without being
                                // advanced. This changes toast.payload.items while the loop still
                                // reads it.
                                items1.Remove(items1[cardIndex]);
                                continue;
                            }
                            else
                            {
                                cardIndex++;
                            }
                        }
                        //音频
                        audioItems1.Add(item);
                    }
                    catch { }
                }
                // Writes back the matched cards, a type taken from the audio data when the card
                // has none, and the filtered audio list into ja.payload.
                toast.payload.items = items;
                toast.payload.type = (toast.payload.type == null) ? ja.payload.audio_type : toast.payload.type;
                ja.payload.audio_items = audioItems1;
                App.Debug("[START LOAD DATA] [" + items1.Count.ToString() + "] [" + items.Count.ToString() + "] [" + audioItems.Count.ToString() + "] [" + audioItems1.Count.ToString()+"]");
            }


            playInfo = null;

            return toast;
        }
        #endregion
        #region 设置工具函数
        /// <summary>
        /// Broadcasts evt with msg and marks the dialog as a command. The isShow parameter is not
        /// the field: it only sets playToast, and 6004 always keeps replies on. Speech is hidden
        /// synchronously on the UI thread.
        /// </summary>
        private void setCmd(int evt, bool isShow, object msg)
        {
            App.radioEvent(evt, msg);
            isCmd = true;
            playToast = evt == 6004 ? true : isShow;
            window.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                window.Speech.Visibility = Visibility.Collapsed;
            }));

        }
        /// <summary>
        /// Maps a service code to a spoken message tagged "dialogId". The three network codes get
        /// the network notice, and 50010004 asks the user to repeat and broadcasts 204. Code 121
        /// and any unlisted code fall through to the busy message.
        /// </summary>
        public void DealCode(string code)
        {
            if (code == null || !isShow)
                return;
            switch (code)
            {
                case "121":
                    break;
                case "40010006":
                case "40010007":
                case "40010008":
                    SetSpeech("dialogId", "请检查网络状况或等下再试吧");
                    return;
                case "50010004":
                    SetSpeech("dialogId", "抱歉，我没听清楚，请再说一遍吧");
                    App.radioEvent(204, "nlp error");
                    return;
                case "50010005":
                    SetSpeech("dialogId", "当前访问量过多，请等下再试吧");
                    return;
            }
            SetSpeech("dialogId", "当前访问量过多，请等下再试吧");
        } 
        // 0关闭 1开启
        private void ShowOrHideTry(int type) {
            window.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                if (type == 0)
                {
                    window.TryGrid.Visibility = Visibility.Collapsed;
                }
                else
                {
                    window.TryGrid.Visibility = Visibility.Visible;
                }
            }));
        }
        /// <summary>
        /// Shows the try grid now, then hides it from a new thread after 600 sleeps of 10 ms, about
        /// six seconds.
        /// </summary>
        public void RunOrHideTry(int type) { 
            ShowOrHideTry(1);
            new Thread(new ThreadStart(() => {
	            int time = 6 * 100;
                while (time-- > 0) {
                    Thread.Sleep(10);
                }
               if (time <= 0) {
                   ShowOrHideTry(0);
               }
            })).Start();
        }
        /// <summary>
        /// Sets the countdown to time × 100 ticks of about 10 ms, so 7 gives roughly seven seconds.
        /// A thread starts only when no countdown is running; a second call just refills the shared
        /// counter. The panel hides with event 17 only if isClosing stays true until the counter
        /// runs out.
        /// </summary>
        public void CloseView(int time) { 
            this.showTime = time * 100;
            if (!isClosing) {
                new Thread(new ThreadStart(() => { 
                    isClosing = true;
	                while (isClosing && showTime-- > 0) {
	                    Thread.Sleep(10);
	                }
                    if (showTime <= 0 && isClosing)
                    {
                        HideMain(true);
                    }
                })).Start();
            }
        }
        #endregion
    }
}
