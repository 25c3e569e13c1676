/*
 * Receives command messages through a broadcast event, queues them, and carries each one out on a
 * single worker thread. Each command becomes keystrokes, an app or web launch, a power action or
 * an audio endpoint change, and answers go out through App.radioEvent. Entity runs the constructor
 * once, which starts the DataHandle loop and subscribes onEvent; event 0x407 puts an XaMessage
 * into the blocking queue that DataHandle drains. DataHandle dispatches on header.name to
 * LaunchApp, OperateVolume, OperateKeyboardQuick, OperatePc, OperateSimulator or a training-plan
 * thread, and then checks header.ns separately. Training plans reach OperateTrainingPlan through
 * the shared cmds field, which DataHandle sets before starting that method on its own STA thread.
 */
namespace taldevo
{
    using Newtonsoft.Json;
    using NAudio.CoreAudioApi;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Web;
    using System.Windows.Forms;
    using WindowsInput;
    using WindowsInput.Native;

    /// <summary>
    /// Single shared instance obtained through Entity; the private constructor keeps other code
    /// from creating a second worker thread and a second subscription.
    /// </summary>
    public class OperatorManager
    {
        /// <summary>
        /// Configuration holder. Several commands choose their site from
        /// conf.xiaoAiInfo.SearchEngine, and SwitchTone writes VoiceSelection back through it.
        /// </summary>
        private ConfManager CFM;
        /// <summary>
        /// Device access; only its Mouse member is read here, for the mouse battery reply.
        /// </summary>
        public DeviceManager DM;
        /// <summary>
        /// Queue between onEvent, the producer on the broadcasting thread, and DataHandle, its sole
        /// consumer. DataHandle disposes it and sets it to null once adding is completed, which is
        /// why onEvent checks for null before adding.
        /// </summary>
        private BlockingCollection<XaMessage> datablk;
        /// <summary>
        /// Commands of the latest Execute message. DataHandle replaces the whole list before each
        /// OperateTrainingPlan thread starts, and only that thread reads it.
        /// </summary>
        private List<Xacmd_Personal_Training> cmds;
        /// <summary>
        /// Lazily created instance returned by Entity.
        /// </summary>
        private static OperatorManager self;

        /// <summary>
        /// Win32 imports used by GetActiveWindowTitle to read the foreground window's caption.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);
        private OperatorManager()
        {
            this.CFM = ConfManager.Entity();
            this.DM = DeviceManager.Entity();
            this.datablk = new BlockingCollection<XaMessage>();
            this.cmds = new List<Xacmd_Personal_Training>();
            // The worker thread starts before the subscription, so the queue is already being
            // drained when the first 0x407 event arrives. It is a foreground thread and blocks on
            // the queue.
            new Thread(new ThreadStart(this.DataHandle)).Start();
            App.onRadioBroadcast += new App.OnRadioBroadcast(this.onEvent);
        }

        /// <summary>
        /// Creates the instance on the first call, which also starts the worker thread and
        /// subscribes to broadcasts; later calls return the same object.
        /// </summary>
        public static OperatorManager Entity()
        {
            if (self == null)
            {
                self = new OperatorManager();
            }
            return self;
        }

        /// <summary>
        /// Handles broadcast events. 0x407 queues a message for DataHandle, 0x1f4a pastes without a
        /// spoken reply, 0x1f50 searches the clipboard text when AppState.IsNet returns true, and
        /// 0x409 runs a web search for the given text. Other codes are ignored. obj must be an
        /// XaMessage for 0x407 and a string for 0x409, or the cast throws on the broadcasting
        /// thread.
        /// </summary>
        public void onEvent(int evt, object obj)
        {
            switch (evt)
            {
                case 0x407:
                    // Messages that arrive after the queue was completed or disposed are dropped
                    // instead of throwing.
                    if ((this.datablk != null) && !this.datablk.IsAddingCompleted)
                    {
                        this.datablk.Add((XaMessage) obj);
                    }
                    break;

                case 0x1f4a:
                    this.OperateKeyboardQuick("PASTE_No_Answer");
                    break;

                case 0x1f50:
                    if (AppState.IsNet())
                    {
                        try
                        {
                            // The clipboard text becomes the search term for the configured
                            // engine; exceptions from reading the clipboard or launching are only
                            // logged.
                            Utils.OpenWebStart(Utils.GetEngine(this.CFM.conf.xiaoAiInfo.SearchEngine, ClipboardHelper.GetText()));
                        }
                        catch (Exception exception)
                        {
                            App.Debug("[SHORTCUT SEARCH] [" + exception.Message + "]");
                        }
                    }
                    break;

                case 0x409:
                    // Runs on its own thread so the caller does not wait for the browser launch;
                    // LaunchApp also reaches webSearch through this case.
                    new Thread(() => this.webSearch((string) obj)).Start();
                    break;
            }
        }

        /// <summary>
        /// Worker loop: it blocks on TryTake with an infinite timeout (-1), dispatches each message
        /// by header.name, then checks header.ns. An exception while handling one message is caught
        /// and answered with a failure reply, so the loop goes on to the next one. Once adding is
        /// completed the loop ends, and the queue is disposed and cleared.
        /// </summary>
        private void DataHandle()
        {
            while (!this.datablk.IsAddingCompleted)
            {
                XaMessage item;
                // TryTake returns with item null when adding is completed while it waits, hence
                // the null check.
                this.datablk.TryTake(out item, -1);
                if (item != null)
                {
                    try
                    {
                        string name = item.header.name;
                        if (name == "Execute")
                        {
                            // The list is stored before the thread starts because
                            // OperateTrainingPlan reads the field rather than taking a parameter.
                            this.cmds = item.payload.cmds;
                            Thread thread = new Thread(new ThreadStart(this.OperateTrainingPlan));
                            // STA is required because OperateTrainingPlan calls Clipboard.SetText,
                            // which Windows Forms only allows on a single-threaded apartment
                            // thread.
                            thread.SetApartmentState(ApartmentState.STA);
                            thread.Start();
                        }
                        else if (name == "Screenshot")
                        {
                            App.radioEvent(0x1f44, item.payload.type);
                        }
                        else
                        {
                            string str;
                            if (name == "Select")
                            {
                                // The header name is always Select here, so OperateSimulator types
                                // the payload index followed by Enter.
                                this.OperateSimulator(item.header.name, item.payload.index);
                            }
                            else if (name == "Navigate")
                            {
                                // Navigate and CommonEdit both reuse OperateKeyboardQuick, with
                                // the payload's operation or cmd text as the keyword, e.g.
                                // NEXT_PAGE or COPY.
                                this.OperateKeyboardQuick(item.payload.operation);
                            }
                            else if (name == "CommonEdit")
                            {
                                this.OperateKeyboardQuick(item.payload.cmd);
                            }
                            else if (((name == "StartScreenProjection") || (name == "Next")) || ((name == "Prev") || (name == "Play") || (name == "Pause")) || (((name == "StartOver") || (name == "ContinuePlaying"))))
                            {
                                // These media and projection names match OperateKeyboardQuick
                                // cases directly, so the header name itself serves as the keyword.
                                this.OperateKeyboardQuick(item.header.name);
                            }
                            else if (name == "LaunchApp")
                            {
                                this.LaunchApp(item);
                            }
                            else if (name == "AdjustVolume")
                            {
                                // The first argument selects the OperateVolume mode: 1 adds the
                                // signed delta, 3 sets an absolute level, 5 mutes and 6 unmutes.
                                // Mute requests pass isKey true so a short reply is spoken; modes
                                // 1 and 3 reply whatever isKey is.
                                this.OperateVolume(1, item.payload.volume_delta, false);
                            }
                            else if (name == "SetVolume")
                            {
                                this.OperateVolume(3, item.payload.volume, false);
                            }
                            else if (name == "SetMute")
                            {
                                this.OperateVolume(item.payload.mute ? 5 : 6, 0, true);
                            }
                            else if (name == "SetProperty")
                            {
                                // Only the MUTE_MODE property is handled. ON and SWITCH both mute
                                // and any other value unmutes, so SWITCH does not toggle.
                                if (item.payload.name == "MUTE_MODE")
                                {
                                    if ((item.payload.value == "ON") || (item.payload.value == "SWITCH"))
                                    {
                                        this.OperateVolume(5, 0, true);
                                    }
                                    else
                                    {
                                        this.OperateVolume(6, 0, true);
                                    }
                                }
                            }
                            else if (name == "QueryClientStatus")
                            {
                                string status = item.payload.item;
                                if (status == "REMAINING_BATTERY")
                                {
                                    // A battery query raises 0x1b66 with 1 plus an acknowledgement
                                    // rather than reading a battery value.
                                    App.radioEvent(0x1b66, 1);
                                    App.radioEvent(0x1774, "好的");
                                }
                                else if (status == "MEDIA_VOLUME")
                                {
                                    // Mode 7 reads the current level and, with isKey true, speaks
                                    // it.
                                    this.OperateVolume(7, 0, true);
                                }
                                else
                                {
                                    // Every other status item gets the unsupported-feature reply.
                                    App.radioEvent(0x1774, "抱歉，小爱不支持该功能");
                                }
                            }
                            else if (name == "Operate")
                            {
                                if (item.payload.operation == "OPEN")
                                {
                                    // Only the first listed app is used; an empty or missing list
                                    // sends no reply at all.
                                    if ((item.payload.apps != null) && (item.payload.apps.Count > 0))
                                    {
                                        string pkg_name;
                                        // The reply starts as an acknowledgement and is
                                        // overwritten when the launch is cancelled or the app is
                                        // not found; it is sent in all three outcomes.
                                        str = "好";
                                        if ((pkg_name = item.payload.apps[0].pkg_name) == "XiaotaldeVo")
                                        {
                                            App.radioEvent(0x1b66, 1);
                                        }
                                        else if (Utils.OpenApp(pkg_name, this.CFM.conf.xiaoAiInfo.SearchEngine))
                                        {
                                            App.Debug("isBreak:" + Utils.isBreak.ToString());
                                            // Utils.isBreak is a shared flag. It is reset here
                                            // after being reported, so the next launch starts
                                            // clear.
                                            if (Utils.isBreak)
                                            {
                                                str = "操作已被用户取消";
                                                Utils.isBreak = false;
                                            }
                                        }
                                        else
                                        {
                                            str = "没有找到该应用";
                                        }
                                        App.radioEvent(0x1774, str);
                                    }
                                }
                                else if ((item.payload.operation == "CLOSE") && ((item.payload.apps != null) && (item.payload.apps.Count > 0)))
                                {
                                    // Maps the package name to a process name. calc becomes
                                    // Calculator, PC_Browser becomes whatever GetEngine returns
                                    // for the configured engine with no query, and any other name
                                    // is used unchanged.
                                    string s = item.payload.apps[0].pkg_name;
                                    string processName = s;
                                    if (s == "calc")
                                    {
                                        processName = "Calculator";
                                    }
                                    else if (s == "PC_Browser")
                                    {
                                        processName = Utils.GetEngine(this.CFM.conf.xiaoAiInfo.SearchEngine, null);
                                    }
                                    // Each matching process is first asked to close its main
                                    // window and is killed when CloseMainWindow returns false,
                                    // e.g. when it has no main window. CLOSE sends no reply, and
                                    // when no process matches nothing happens.
                                    foreach (Process process in Process.GetProcessesByName(processName))
                                    {
                                        if (!process.CloseMainWindow())
                                        {
                                            process.Kill();
                                        }
                                    }
                                }
                            }
                            else if (name == "Power")
                            {
                                // Power operations pass the payload delay, which only the shutdown
                                // and reboot cases use, as seconds for shutdown.exe.
                                this.OperatePc(item.payload.operation, item.payload.delay);
                            }
                            else if (name == "ExecuteDeviceSkill")
                            {
                                string intent = item.payload.directive.intent;
                                if (intent != null)
                                {
                                    // Device-skill power intents reuse OperatePc with zero delay;
                                    // OperatePc accepts these PC_ names alongside the SHUTDOWN,
                                    // SLEEP and HIBERNATE forms.
                                    if (((intent == "PC_shutdown") || (intent == "PC_sleep")) || (intent == "PC_dormancy"))
                                    {
                                        this.OperatePc(item.payload.directive.intent, 0);
                                    }
                                    else if (intent == "PC_mute")
                                    {
                                        if (item.payload.directive.name == "MUTE_MODE")
                                        {
                                            // isKey is false here, so the mute change makes no
                                            // reply.
                                            this.OperateVolume((item.payload.directive.value == "ON") ? 5 : 6, 0, false);
                                        }
                                    }
                                    else if (intent == "mouse_battery")
                                    {
                                        // Replies with the mouse power reading when a mouse is
                                        // connected, otherwise asks for one to be connected.
                                        if (this.DM.Mouse.isMouse())
                                        {
                                            App.radioEvent(0x1774, "当前鼠标电量" + this.DM.Mouse.mousePower.ToString());
                                        }
                                        else
                                        {
                                            App.radioEvent(0x1774, "请先连接鼠标");
                                        }
                                    }
                                    else if (intent == "PC_open_shopping")
                                    {
                                        // website.pkg_name is handed straight to OpenWebStart as
                                        // the address to open.
                                        Utils.OpenWebStart(item.payload.directive.website.pkg_name);
                                    }
                                    else if (intent == "PC_Browser")
                                    {
                                        Utils.OpenWebStart(Utils.GetEngine(this.CFM.conf.xiaoAiInfo.SearchEngine, null));
                                    }
                                    else if (intent == "shortcut")
                                    {
                                        App.radioEvent(0x1f49, null);
                                    }
                                    else if (intent == "APP_setting")
                                    {
                                        App.radioEvent(0x1b66, 5);
                                    }
                                    else if (intent == "APP_training")
                                    {
                                        App.radioEvent(0x1b66, 4);
                                    }
                                    else if (intent == "clipboard")
                                    {
                                        new Thread(() => App.radioEvent(0x1f4e, null)).Start();
                                    }
                                }
                            }
                            else
                            {
                                // The remaining names go through a switch with no default, so
                                // unknown commands are ignored without a reply. An exception in
                                // these cases gets the unsupported-feature reply instead of the
                                // outer failure reply.
                                try
                                {
                                    switch (item.header.name)
                                    {
                                        case "Stop":
                                            this.OperateKeyboardQuick(item.header.name);
                                            break;

                                        case "LockScreen":
                                            Utils.LockWorkStation();
                                            App.radioEvent(0x1774, "好");
                                            break;

                                        case "CheckApps":
                                            Utils.OpenWebStart(Utils.GetEngine(this.CFM.conf.xiaoAiInfo.SearchEngine, null));
                                            App.radioEvent(0x1774, "好");
                                            break;

                                        case "SwitchTone":
                                            // Stores the tone id in the configuration, saves it
                                            // with WriteConf, then broadcasts 0x41f with the id; a
                                            // missing payload or id changes nothing.
                                            if ((item.payload != null) && (item.payload.tone_id != null))
                                            {
                                                this.CFM.conf.xiaoAiInfo.VoiceSelection = item.payload.tone_id;
                                                this.CFM.WriteConf();
                                                App.radioEvent(0x41f, item.payload.tone_id);
                                            }
                                            break;
                                    }
                                }
                                catch
                                {
                                    App.radioEvent(0x1774, "抱歉，小爱不支持该功能");
                                }
                            }
                        }

                        // This check runs after the name dispatch for every message. A message in
                        // the Network namespace therefore also opens the Wi-Fi settings page,
                        // replying with success or failure, in addition to any name-based handling
                        // above.
                        string ns = item.header.ns;
                        if (ns != null && ns == "Network")
                        {
                            if (!Utils.OpenQuick("ms-settings:network-wifi"))
                            {
                                App.radioEvent(0x1774, "执行操作失败！");
                            }
                            else
                            {
                                App.radioEvent(0x1774, "好的");
                            }
                        }
                    }
                    catch
                    {
                        App.radioEvent(0x1774, "执行操作失败！");
                    }
                }
            }
            // Reached only after adding is completed; disposal errors are swallowed, and the field
            // is set to null so onEvent stops adding.
            try
            {
                this.datablk.Dispose();
                this.datablk = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Strips up to two spoken search prefixes, first a four-character one and then a
        /// two-character one, and opens the configured engine with the rest. Example: a
        /// six-character input with the long prefix is left with two characters; the second check
        /// then fails (2 &gt; 2 is false), so they are kept. A null keyword is ignored, and launch
        /// errors are swallowed.
        /// </summary>
        private void webSearch(string keyword)
        {
            if (keyword != null)
            {
                if ((keyword.Length > 4) && ((keyword.StartsWith("搜索一下") || keyword.StartsWith("查询一下"))))
                {
                    keyword = keyword.Substring(4);
                }
                if ((keyword.Length > 2) && ((keyword.StartsWith("搜索") || keyword.StartsWith("查询"))))
                {
                    keyword = keyword.Substring(2);
                }
                try
                {
                    Utils.OpenWebStart(Utils.GetEngine(this.CFM.conf.xiaoAiInfo.SearchEngine, keyword));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Turns a LaunchApp message into an address and opens it. ANDROID_INTENT payloads need
        /// pkg_name and uri and are decoded by package and URI scheme; URL payloads carry the
        /// address directly. A null or empty result opens nothing and sends no reply, and a failed
        /// open sends a failure reply. Exceptions, e.g. an intent uri without '#', propagate to
        /// DataHandle, which replies with failure.
        /// </summary>
        private void LaunchApp(XaMessage jsmsg)
        {
            string url = null;
            string[] split;
            string type = jsmsg.payload.type;
            if (type == "ANDROID_INTENT")
            {
                if ((jsmsg.payload.intent != null) && (jsmsg.payload.intent.pkg_name != null) && (jsmsg.payload.intent.uri != null))
                {
                    string package = jsmsg.payload.intent.pkg_name;
                    if (package == "com.android.quicksearchbox")
                    {
                        if (jsmsg.payload.intent.uri.StartsWith("intent://query?words"))
                        {
                            split = jsmsg.payload.intent.uri.Split(new char[] { ';' });
                            string[] separator = new string[] { "intent://query?words=", "&" };
                            string[] queryParts = split[0].Split(separator, StringSplitOptions.None);
                            this.onEvent(0x409, queryParts[1]);
                        }
                    }
                    else if (package == "ms-settings")
                    {
                        // For settings, the uri field holds JSON for an XaUri, whose type and page
                        // are joined as type:page for OpenQuick.
                        XaUri uri = JsonConvert.DeserializeObject<XaUri>(jsmsg.payload.intent.uri);
                        if (!Utils.OpenQuick(uri.type + ":" + uri.page))
                        {
                            App.radioEvent(0x1774, "执行操作失败");
                        }
                    }
                    else
                    {
                        // Splits on every ':', so split[0] is the scheme and split[1] holds only
                        // the text up to the next colon.
                        split = jsmsg.payload.intent.uri.Split(new char[] { ':' });
                        string scheme = split[0];
                        if (scheme == "intent")
                        {
                            string protocol;
                            // https is chosen when the string contains https anywhere, not only as
                            // its scheme.
                            if (jsmsg.payload.intent.uri.Contains("https"))
                            {
                                protocol = "https";
                            }
                            else
                            {
                                protocol = "http";
                            }
                            url = jsmsg.payload.intent.uri.Substring(0, jsmsg.payload.intent.uri.IndexOf("#")).Replace("intent://", protocol + "://");
                            if ((jsmsg.payload.intent.pkg_name == "com.android.browser") && url.Contains("?word="))
                            {
                                url = url.Replace("?word=", "/s?wd=");
                            }
                        }
                        else if ((scheme == "keyword") || (scheme == "about"))
                        {
                            // A keyword that is already a full http or https address is opened as
                            // is, once the keyword: prefix is removed.
                            if (jsmsg.payload.intent.uri.StartsWith("keyword:http://") || jsmsg.payload.intent.uri.StartsWith("keyword:https://"))
                            {
                                url = jsmsg.payload.intent.uri.Replace("keyword:", "");
                            }
                            else
                            {
                                // Otherwise the text after the scheme, minus a leading
                                // two-character search prefix, is the query. A keyword scheme
                                // builds a search URL for the configured engine with the query
                                // UTF-8 URL-encoded, and an about scheme opens that engine's home
                                // page. An engine name outside the five listed leaves url null, so
                                // nothing opens and no reply is sent.
                                split[1] = split[1].StartsWith("搜索") ? split[1].Substring(2) : split[1];
                                string searchEngine = this.CFM.conf.xiaoAiInfo.SearchEngine;
                                if (searchEngine == "百度")
                                {
                                    if ("keyword".Equals(split[0]))
                                    {
                                        url = "http://www.baidu.com/s?wd=" + HttpUtility.UrlEncode(split[1], Encoding.UTF8);
                                    }
                                    else
                                    {
                                        url = "http://www.baidu.com/";
                                    }
                                }
                                else if (searchEngine == "必应")
                                {
                                    if ("keyword".Equals(split[0]))
                                    {
                                        url = "http://www.bing.com/search?q=" + HttpUtility.UrlEncode(split[1], Encoding.UTF8);
                                    }
                                    else
                                    {
                                        url = "http://www.bing.com/";
                                    }
                                }
                                else if (searchEngine == "谷歌")
                                {
                                    if ("keyword".Equals(split[0]))
                                    {
                                        url = "https://www.google.com/search?q=" + HttpUtility.UrlEncode(split[1], Encoding.UTF8);
                                    }
                                    else
                                    {
                                        url = "https://www.google.com/";
                                    }
                                }
                                else if (searchEngine == "搜狗")
                                {
                                    if ("keyword".Equals(split[0]))
                                    {
                                        url = "http://www.sogou.com/web?query=" + HttpUtility.UrlEncode(split[1], Encoding.UTF8);
                                    }
                                    else
                                    {
                                        url = "http://www.sogou.com/";
                                    }
                                }
                                else if (searchEngine == "360搜索")
                                {
                                    if ("keyword".Equals(split[0]))
                                    {
                                        url = "http://www.so.com/s?q=" + HttpUtility.UrlEncode(split[1], Encoding.UTF8);
                                    }
                                    else
                                    {
                                        url = "http://www.so.com/";
                                    }
                                }
                            }
                        }
                        else if (scheme == "website")
                        {
                            // A website: URI carries the address right after its prefix.
                            url = jsmsg.payload.intent.uri.Replace("website:", "");
                        }
                    }
                }
            }
            else if (type == "URL")
            {
                // A null url throws on Contains, and DataHandle answers with its failure reply.
                url = jsmsg.payload.url;
                // For two shop search URL patterns the query value is re-encoded. Splitting on '='
                // gives the address up to the parameter name and then the value, so
                // ...search?q=phone case becomes ...search?q=phone+case. Any text after a second
                // '=' is dropped.
                if (url.Contains("s.taobao.com/search?q") || url.Contains("www.shop.example/search?keyword"))
                {
                    split = url.Split(new char[] { '=' });
                    url = split[0] + "=" + HttpUtility.UrlEncode(split[1], Encoding.UTF8);
                }
            }
            if (((url != null) && (url != "")) && !Utils.OpenWebStart(url))
            {
                App.radioEvent(0x1774, "执行操作失败");
            }
        }

        /// <summary>
        /// Maps command-style names (SHUTDOWN, REBOOT, SLEEP, HIBERNATE) and intent-style names
        /// (PC_shutdown, PC_sleep, PC_dormancy) to power actions; null or unknown names do nothing.
        /// Shutdown and reboot run shutdown.exe with -t set to delay, e.g. delay 60 gives -s -t 60.
        /// REBOOT has no intent-style name.
        /// </summary>
        private void OperatePc(string type, int delay)
        {
            if (type != null)
            {
                switch (type)
                {
                    case "SHUTDOWN":
                    case "PC_shutdown":
                        Process.Start("shutdown.exe", "-s -t " + delay.ToString());
                        break;

                    case "REBOOT":
                        Process.Start("shutdown.exe", "-r -t " + delay.ToString());
                        break;

                    case "SLEEP":
                    case "PC_sleep":
                        // With force false, Windows sends a suspend request to applications
                        // instead of suspending at once, and wake events stay enabled; 0x40d is
                        // broadcast afterwards.
                        Application.SetSuspendState(PowerState.Suspend, false, false);
                        App.radioEvent(0x40d, null);
                        break;

                    case "HIBERNATE":
                    case "PC_dormancy":
                        Application.SetSuspendState(PowerState.Hibernate, false, false);
                        App.radioEvent(0x40d, null);
                        break;
                }
            }
        }

        /// <summary>
        /// Applies a volume action to the default playback endpoint. type selects it: 1 adjusts by
        /// value, 3 sets to value, 4 sets maximum, 5 mutes, 6 unmutes, 7 reads, and any other type
        /// does nothing. isKey only controls whether 5, 6 and 7 speak a reply. Levels are 0–100 and
        /// are stored as a 0–1 scalar. An exception after the device lookup gets a failure reply
        /// and is logged.
        /// </summary>
        private void OperateVolume(int type, int value, bool isKey)
        {
            float num = 0f;
            try
            {
                MMDevice mMDevice = null;
                try
                {
                    MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
                    // The device used is the active render endpoint whose FriendlyName equals that
                    // of the default multimedia endpoint. If several share the name, the last one
                    // wins; if none matches, mMDevice stays null, the setters do nothing and
                    // GetCurrentSpeakerVolume returns -1.
                    MMDevice defaultAudioEndpoint = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                    foreach (MMDevice device in enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active).ToArray<MMDevice>())
                    {
                        if (device.FriendlyName == defaultAudioEndpoint.FriendlyName)
                        {
                            mMDevice = device;
                        }
                    }
                }
                catch (Exception)
                {
                    // An enumeration failure, such as having no default endpoint, ends the call
                    // with a no-device reply.
                    App.radioEvent(0x1774, "未搜索到声音输出设备");
                    return;
                }
                switch (type)
                {
                    case 1:
                        int currentSpeakerVolume = this.GetCurrentSpeakerVolume(mMDevice);
                        if (currentSpeakerVolume == -1)
                        {
                            App.radioEvent(0x1774, "未搜索到声音输出设备");
                        }
                        else
                        {
                            // Example: level 95 with delta +10 gives 105, clamped to 100; level 5
                            // with delta -10 gives -5, clamped to 0. Unmuting afterwards makes the
                            // new level audible.
                            currentSpeakerVolume += value;
                            if (currentSpeakerVolume > 100)
                            {
                                currentSpeakerVolume = 100;
                            }
                            if (currentSpeakerVolume < 0)
                            {
                                currentSpeakerVolume = 0;
                            }
                            this.SetCurrentSpeakerVolume(currentSpeakerVolume, mMDevice);
                            this.SetMute(false, mMDevice);
                            App.radioEvent(0x1776, currentSpeakerVolume);
                            App.radioEvent(0x1774, "好的，音量已调到" + currentSpeakerVolume.ToString());
                        }
                        return;

                    case 3:
                        // Absolute levels are clamped the same way, e.g. 120 becomes 100 and -3
                        // becomes 0.
                        if (value > 100)
                        {
                            value = 100;
                        }
                        if (value < 0)
                        {
                            value = 0;
                        }
                        this.SetCurrentSpeakerVolume(value, mMDevice);
                        this.SetMute(false, mMDevice);
                        App.radioEvent(0x1774, "好的，音量已调到" + value.ToString());
                        App.radioEvent(0x1776, value);
                        return;

                    case 4:
                        this.SetCurrentSpeakerVolume(100, mMDevice);
                        this.SetMute(false, mMDevice);
                        App.radioEvent(0x1776, 100);
                        App.radioEvent(0x1774, "好的，音量已经调到最大");
                        return;

                    case 5:
                        this.SetMute(true, mMDevice);
                        if (isKey)
                        {
                            App.radioEvent(0x1774, "好");
                        }
                        return;

                    case 6:
                        this.SetMute(false, mMDevice);
                        if (isKey)
                        {
                            App.radioEvent(0x1774, "好");
                        }
                        return;

                    case 7:
                        // With no device this reports -1, both in the event and in the spoken
                        // reply.
                        num = this.GetCurrentSpeakerVolume(mMDevice);
                        App.radioEvent(0x1776, (int) num);
                        if (isKey)
                        {
                            App.radioEvent(0x1774, "好的，当前音量" + ((int) num).ToString());
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (Exception exception)
            {
                App.radioEvent(0x1774, "执行操作失败");
                App.Debug("OP volume:" + exception.Message);
            }
        }

        /// <summary>
        /// Types the index as digits followed by Enter, e.g. index 12 sends the keys 1, 2 and
        /// Enter. An index of -1 becomes 9999, and zero or any other negative sends nothing. Only
        /// the keyword Select does anything.
        /// </summary>
        private void OperateSimulator(string Keyword, int index)
        {
            InputSimulator simulator = new InputSimulator();
            if ((Keyword != null) && (Keyword == "Select"))
            {
                try
                {
                    int num;
                    if (index == -1)
                    {
                        index = 0x270f;
                    }
                    if (index > 0)
                    {
                        for (int i = 0; i < index.ToString().Length; i++)
                        {
                            // Convert.ToInt32 on a char gives its character code, and the codes of
                            // '0' to '9' equal the virtual-key codes of the digit keys, so no
                            // lookup table is needed.
                            num = Convert.ToInt32(index.ToString()[i]);
                            simulator.Keyboard.KeyDown((VirtualKeyCode) num);
                            simulator.Keyboard.KeyUp((VirtualKeyCode) num);
                        }
                        // 13 is the virtual-key code for Enter, which confirms the typed number.
                        num = 13;
                        simulator.Keyboard.KeyDown((VirtualKeyCode) num);
                        simulator.Keyboard.KeyUp((VirtualKeyCode) num);
                    }
                }
                catch
                {
                    App.Debug("Not Open And Play " + index.ToString());
                }
            }
        }

        /// <summary>
        /// Runs each stored training command in order and sends one combined reply through 0x1777
        /// at the end. Each cmd is JSON for a value object with exectype and execvalue. Once any
        /// command fails, the reply stays as the error text for the rest of the run, but a failure
        /// in one command does not stop the later ones.
        /// </summary>
        private void OperateTrainingPlan()
        {
            string reply = "好的";
            foreach (Xacmd_Personal_Training cmd in this.cmds)
            {
                try
                {
                    // A cmd wrapped in quotes is JSON that was itself serialized as a string: the
                    // outer quotes are cut and each \" becomes ", so "{\"exectype\":\"4\"}"
                    // becomes {"exectype":"4"}.
                    value action = (cmd.cmd.StartsWith("\"") && cmd.cmd.EndsWith("\"")) ? JsonConvert.DeserializeObject<value>(cmd.cmd.Substring(1, cmd.cmd.Length - 2).Replace(@"\""", "\"")) : JsonConvert.DeserializeObject<value>(cmd.cmd);
                    if (action.exectype == "1")
                    {
                        // Text to type may contain escape sequences such as \n, which
                        // Regex.Unescape turns into real characters before sending.
                        action.execvalue = Regex.Unescape(action.execvalue);
                    }
                    if (action.exectype != null)
                    {
                        switch (action.exectype)
                        {
                            // Types 0 and 5 take no action here, and an unlisted exectype is
                            // ignored the same way.
                            case "0":
                            case "5":
                                break;

                            case "1":
                                // Types the text as Unicode input, then also puts it on the
                                // clipboard. 0x1f4b is broadcast with true before the clipboard
                                // write and false after it, and clipboard errors are ignored.
                                InputUtil.SendUnicode(action.execvalue);
                                App.radioEvent(0x1f4b, true);
                                try
                                {
                                    Clipboard.SetText(action.execvalue);
                                }
                                catch (Exception)
                                {
                                }
                                App.radioEvent(0x1f4b, false);
                                break;

                            case "2":
                            case "3":
                            case "6":
                                // Types 2, 3 and 6 hand execvalue to OpenQuick; a false result
                                // sets the error reply, but the run continues.
                                if (!Utils.OpenQuick(action.execvalue))
                                {
                                    reply = "执行出现问题, 您可以对我说“打开训练计划”进行调整";
                                }
                                break;

                            case "4":
                                try
                                {
                                    // Type 4 opens execvalue as a web address; if that throws,
                                    // execvalue is searched with the configured engine instead.
                                    Utils.OpenWebStart(action.execvalue);
                                }
                                catch (Exception exception2)
                                {
                                    App.Debug("[EXE WEB EX] [" + exception2.Message + "]");
                                    Utils.OpenWebStart(Utils.GetEngine(this.CFM.conf.xiaoAiInfo.SearchEngine, action.execvalue));
                                }
                                break;
                        }
                    }
                    reply = (reply != "好的") ? reply : "好的";
                }
                catch (Exception exception)
                {
                    // A parse or execution error in one command is logged and sets the error
                    // reply.
                    App.Debug("[EXECUTE ERROR] [" + exception.Message + "]");
                    reply = "执行出现问题, 您可以对我说“打开训练计划”进行调整";
                }
            }
            App.radioEvent(0x1777, reply);
        }

        /// <summary>
        /// Sends the key combination named by Keyword through InputUtil.SendKeys and, for most
        /// names, replies with the keys used. Names ending in _No_Answer and the search shortcut
        /// send no reply. A null or unrecognised keyword only gets the generic acknowledgement, and
        /// exceptions get a failure reply and are logged.
        /// </summary>
        public void OperateKeyboardQuick(string Keyword)
        {
            // Only the two scroll-based zoom cases use this simulator; every other case goes
            // through InputUtil.
            InputSimulator simulator = new InputSimulator();
            try
            {
                if (Keyword != null)
                {
                    switch (Keyword)
                    {
                        case "搜索":
                            InputUtil.SendKeys(new Keys[] { Keys.LWin, Keys.S });
                            break;

                        case "StartOver":
                            InputUtil.SendKeys(new Keys[] { Keys.F5 });
                            App.radioEvent(0x1774, "好的（F5）");
                            break;

                        case "ContinuePlaying":
                            InputUtil.SendKeys(new Keys[] { Keys.ShiftKey, Keys.F5 });
                            App.radioEvent(0x1774, "好的（SHIFT+F5）");
                            break;

                        case "StartScreenProjection":
                            InputUtil.SendKeys(new Keys[] { Keys.LWin, Keys.P });
                            App.radioEvent(0x1774, "好的（WIN+P）");
                            break;

                        case "FULL_SCREEN":
                            InputUtil.SendKeys(new Keys[] { Keys.F11 });
                            App.radioEvent(0x1774, "好的（F11）");
                            break;

                        case "QUIT_FULL_SCREEN":
                            InputUtil.SendKeys(new Keys[] { Keys.Escape });
                            App.radioEvent(0x1774, "好的（ESC）");
                            break;

                        case "PREV_PAGE":
                            InputUtil.SendKeys(new Keys[] { Keys.Prior });
                            App.radioEvent(0x1774, "好的（PageUp）");
                            break;

                        case "NEXT_PAGE":
                            InputUtil.SendKeys(new Keys[] { Keys.Next });
                            App.radioEvent(0x1774, "好的（PageDown）");
                            break;

                        case "Prev":
                            InputUtil.SendKeys(new Keys[] { Keys.MediaPreviousTrack });
                            App.radioEvent(0x1774, "好的（MEDIA_PREV_TRACK）");
                            break;

                        case "Next":
                            InputUtil.SendKeys(new Keys[] { Keys.MediaNextTrack });
                            App.radioEvent(0x1774, "好的（MEDIA_NEXT_TRACK）");
                            break;

                        case "Play":
                        case "Pause":
                            InputUtil.SendKeys(new Keys[] { Keys.MediaPlayPause });
                            App.radioEvent(0x1774, "好的（PLAY/PAUSE）");
                            break;

                        case "Stop":
                            InputUtil.SendKeys(new Keys[] { Keys.MediaStop });
                            App.radioEvent(0x1774, "好的（MEDIA_STOP）");
                            break;

                        case "HOME":
                        case "MINIMIZE":
                            InputUtil.SendKeys(new Keys[] { Keys.LWin, Keys.D });
                            App.radioEvent(0x1774, "好的（WIN+D）");
                            break;

                        case "PRINT":
                            InputUtil.SendKeys(new Keys[] { Keys.ControlKey, Keys.P });
                            App.radioEvent(0x1774, "好的（CTRL+P）");
                            break;

                        case "SELECT_ALL":
                            InputUtil.SendKeys(new Keys[] { Keys.ControlKey, Keys.A });
                            App.radioEvent(0x1774, "好的（CTRL+A）");
                            break;

                        case "COPY":
                            InputUtil.SendKeys(new Keys[] { Keys.ControlKey, Keys.C });
                            App.radioEvent(0x1774, "好的（CTRL+C）");
                            break;

                        case "PASTE":
                            InputUtil.SendKeys(new Keys[] { Keys.ControlKey, Keys.V });
                            App.radioEvent(0x1774, "好的（CTRL+V）");
                            break;

                        case "PASTE_No_Answer":
                            InputUtil.SendKeys(new Keys[] { Keys.ControlKey, Keys.V });
                            break;

                        case "CURREN_WINDOW_No_Answer":
                            InputUtil.SendKeys(new Keys[] { Keys.LWin, Keys.ShiftKey, Keys.S });
                            break;

                        case "CUT":
                            InputUtil.SendKeys(new Keys[] { Keys.ControlKey, Keys.X });
                            App.radioEvent(0x1774, "好的（CTRL+X）");
                            break;

                        case "DELETE":
                            InputUtil.SendKeys(new Keys[] { Keys.Delete });
                            App.radioEvent(0x1774, "好的（DEL）");
                            break;

                        case "COMPLETE_DELETE":
                            InputUtil.SendKeys(new Keys[] { Keys.ShiftKey, Keys.Delete });
                            App.radioEvent(0x1774, "好的（SHIFT+DEL）");
                            break;

                        case "SAVE":
                            InputUtil.SendKeys(new Keys[] { Keys.ControlKey, Keys.S });
                            App.radioEvent(0x1774, "好的（CTRL+S）");
                            break;

                        case "SAVE_AS":
                            InputUtil.SendKeys(new Keys[] { Keys.ControlKey, Keys.ShiftKey, Keys.S });
                            App.radioEvent(0x1774, "好的（CTRL+SHIFT+S）");
                            break;

                        case "FIND":
                            InputUtil.SendKeys(new Keys[] { Keys.ControlKey, Keys.F });
                            App.radioEvent(0x1774, "好的（CTRL+F）");
                            break;

                        case "UNDO":
                            InputUtil.SendKeys(new Keys[] { Keys.ControlKey, Keys.Z });
                            App.radioEvent(0x1774, "好的（CTRL+Z）");
                            break;

                        case "CLOSE":
                        case "EXIT":
                            InputUtil.SendKeys(new Keys[] { Keys.Menu, Keys.F4 });
                            App.radioEvent(0x1774, "好的（ALT+F4）");
                            break;

                        case "ZOOM_IN":
                            // Zoom holds right Ctrl, pauses 100 ms, scrolls two clicks (up here,
                            // down for ZOOM_OUT), then releases Ctrl, so the scroll arrives while
                            // Ctrl is down.
                            simulator.Keyboard.KeyDown(VirtualKeyCode.RCONTROL);
                            Thread.Sleep(100);
                            simulator.Mouse.VerticalScroll(2);
                            simulator.Keyboard.KeyUp(VirtualKeyCode.RCONTROL);
                            App.radioEvent(0x1774, "好的（CTRL+滚轮↑）");
                            break;

                        case "ZOOM_OUT":
                            simulator.Keyboard.KeyDown(VirtualKeyCode.RCONTROL);
                            Thread.Sleep(100);
                            simulator.Mouse.VerticalScroll(-2);
                            simulator.Keyboard.KeyUp(VirtualKeyCode.RCONTROL);
                            App.radioEvent(0x1774, "好的（CTRL+滚轮↓）");
                            break;

                        case "RESUME_ZOOM":
                            InputUtil.SendKeys(new Keys[] { Keys.ControlKey, Keys.D0 });
                            App.radioEvent(0x1774, "好的（CTRL+0）");
                            break;

                        // Unrecognised keywords, including routed header names with no case here,
                        // get the generic acknowledgement.
                        default:
                            App.radioEvent(0x1774, "好的");
                            break;
                    }
                }
                else
                {
                    App.radioEvent(0x1774, "好的");
                }
            }
            catch (Exception exception)
            {
                App.radioEvent(0x1774, "执行操作失败！");
                App.Debug("ERROR MESSAGE = " + exception?.ToString());
            }
        }

        /// <summary>
        /// Converts 0–100 to the endpoint's 0–1 scalar, e.g. 37 becomes 0.37; a null device is
        /// ignored.
        /// </summary>
        private void SetCurrentSpeakerVolume(int volume, MMDevice mMDevice)
        {
            if (mMDevice != null)
            {
                mMDevice.AudioEndpointVolume.MasterVolumeLevelScalar = ((float) volume) / 100f;
            }
        }

        /// <summary>
        /// Returns the level as 0–100 rounded to the nearest integer (scalar 0.372 gives 37), or -1
        /// when there is no device; callers treat -1 as having no output device.
        /// </summary>
        private int GetCurrentSpeakerVolume(MMDevice mMDevice)
        {
            int num = -1;
            if (mMDevice != null)
            {
                num = Convert.ToInt16(mMDevice.AudioEndpointVolume.MasterVolumeLevelScalar * 100f);
            }
            return num;
        }

        /// <summary>
        /// Sets the endpoint's mute flag; a null device is ignored.
        /// </summary>
        public void SetMute(bool isMute, MMDevice mMDevice)
        {
            if (mMDevice != null)
            {
                mMDevice.AudioEndpointVolume.Mute = isMute;
            }
        }

        /// <summary>
        /// Reads the foreground window's caption into a 256-character buffer and returns null when
        /// GetWindowText returns 0, as it does for an untitled window.
        /// </summary>
        private string GetActiveWindowTitle()
        {
            StringBuilder builder = new StringBuilder(0x100);
            return ((GetWindowText(GetForegroundWindow(), builder, 0x100) > 0) ? builder.ToString() : null);
        }
    }
}
