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

    public class OperatorManager
    {
        private ConfManager CFM;
        public DeviceManager DM;
        private BlockingCollection<XaMessage> datablk;
        private List<Xacmd_Personal_Training> cmds;
        private static OperatorManager self;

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
            new Thread(new ThreadStart(this.DataHandle)).Start();
            App.onRadioBroadcast += new App.OnRadioBroadcast(this.onEvent);
        }

        public static OperatorManager Entity()
        {
            if (self == null)
            {
                self = new OperatorManager();
            }
            return self;
        }

        public void onEvent(int evt, object obj)
        {
            switch (evt)
            {
                case 0x407:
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
                            Utils.OpenWebStart(Utils.GetEngine(this.CFM.conf.xiaoAiInfo.SearchEngine, ClipboardHelper.GetText()));
                        }
                        catch (Exception exception)
                        {
                            App.Debug("[SHORTCUT SEARCH] [" + exception.Message + "]");
                        }
                    }
                    break;

                case 0x409:
                    new Thread(() => this.webSearch((string) obj)).Start();
                    break;
            }
        }

        private void DataHandle()
        {
            while (!this.datablk.IsAddingCompleted)
            {
                XaMessage item;
                this.datablk.TryTake(out item, -1);
                if (item != null)
                {
                    try
                    {
                        string var = item.header.name;
                        if (var == "Execute")
                        {
                            this.cmds = item.payload.cmds;
                            Thread thread = new Thread(new ThreadStart(this.OperateTrainingPlan));
                            thread.SetApartmentState(ApartmentState.STA);
                            thread.Start();
                        }
                        else if (var == "Screenshot")
                        {
                            App.radioEvent(0x1f44, item.payload.type);
                        }
                        else
                        {
                            string str;
                            if (var == "Select")
                            {
                                this.OperateSimulator(item.header.name, item.payload.index);
                            }
                            else if (var == "Navigate")
                            {
                                this.OperateKeyboardQuick(item.payload.operation);
                            }
                            else if (var == "CommonEdit")
                            {
                                this.OperateKeyboardQuick(item.payload.cmd);
                            }
                            else if (((var == "StartScreenProjection") || (var == "Next")) || ((var == "Prev") || (var == "Play") || (var == "Pause")) || (((var == "StartOver") || (var == "ContinuePlaying"))))
                            {
                                this.OperateKeyboardQuick(item.header.name);
                            }
                            else if (var == "LaunchApp")
                            {
                                this.LaunchApp(item);
                            }
                            else if (var == "AdjustVolume")
                            {
                                this.OperateVolume(1, item.payload.volume_delta, false);
                            }
                            else if (var == "SetVolume")
                            {
                                this.OperateVolume(3, item.payload.volume, false);
                            }
                            else if (var == "SetMute")
                            {
                                this.OperateVolume(item.payload.mute ? 5 : 6, 0, true);
                            }
                            else if (var == "SetProperty")
                            {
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
                            else if (var == "QueryClientStatus")
                            {
                                string status = item.payload.item;
                                if (status == "REMAINING_BATTERY")
                                {
                                    App.radioEvent(0x1b66, 1);
                                    App.radioEvent(0x1774, "好的");
                                }
                                else if (status == "MEDIA_VOLUME")
                                {
                                    this.OperateVolume(7, 0, true);
                                }
                                else
                                {
                                    App.radioEvent(0x1774, "抱歉，小爱不支持该功能");
                                }
                            }
                            else if (var == "Operate")
                            {
                                if (item.payload.operation == "OPEN")
                                {
                                    if ((item.payload.apps != null) && (item.payload.apps.Count > 0))
                                    {
                                        string pkg_name;
                                        str = "好";
                                        if ((pkg_name = item.payload.apps[0].pkg_name) == "XiaotaldeVo")
                                        {
                                            App.radioEvent(0x1b66, 1);
                                        }
                                        else if (Utils.OpenApp(pkg_name, this.CFM.conf.xiaoAiInfo.SearchEngine))
                                        {
                                            App.Debug("isBreak:" + Utils.isBreak.ToString());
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
                                    foreach (Process process in Process.GetProcessesByName(processName))
                                    {
                                        if (!process.CloseMainWindow())
                                        {
                                            process.Kill();
                                        }
                                    }
                                }
                            }
                            else if (var == "Power")
                            {
                                string operation = item.payload.operation;
                                this.OperatePc(operation, item.payload.delay);
                            }
                            else if (var == "ExecuteDeviceSkill")
                            {
                                string str9 = item.payload.directive.intent;
                                if (str9 != null)
                                {
                                    if (((str9 == "PC_shutdown") || (str9 == "PC_sleep")) || (str9 == "PC_dormancy"))
                                    {
                                        this.OperatePc(item.payload.directive.intent, 0);
                                    }
                                    else if (str9 == "PC_mute")
                                    {
                                        if (item.payload.directive.name == "MUTE_MODE")
                                        {
                                            this.OperateVolume((item.payload.directive.value == "ON") ? 5 : 6, 0, false);
                                        }
                                    }
                                    else if (str9 == "mouse_battery")
                                    {
                                        if (this.DM.Mouse.isMouse())
                                        {
                                            App.radioEvent(0x1774, "当前鼠标电量" + this.DM.Mouse.mousePower.ToString());
                                        }
                                        else
                                        {
                                            App.radioEvent(0x1774, "请先连接鼠标");
                                        }
                                    }
                                    else if (str9 == "PC_open_shopping")
                                    {
                                        Utils.OpenWebStart(item.payload.directive.website.pkg_name);
                                    }
                                    else if (str9 == "PC_Browser")
                                    {
                                        Utils.OpenWebStart(Utils.GetEngine(this.CFM.conf.xiaoAiInfo.SearchEngine, null));
                                    }
                                    else if (str9 == "shortcut")
                                    {
                                        App.radioEvent(0x1f49, null);
                                    }
                                    else if (str9 == "APP_setting")
                                    {
                                        App.radioEvent(0x1b66, 5);
                                    }
                                    else if (str9 == "APP_training")
                                    {
                                        App.radioEvent(0x1b66, 4);
                                    }
                                    else if (str9 == "clipboard")
                                    {
                                        new Thread(() => App.radioEvent(0x1f4e, null)).Start();
                                    }
                                }
                            }
                            else
                            {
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

                        var = item.header.ns;
                        if (var != null && var == "Network")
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
            try
            {
                this.datablk.Dispose();
                this.datablk = null;
            }
            catch
            {
            }
        }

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

        private void LaunchApp(XaMessage jsmsg)
        {
            string pkg_name = null;
            string[] split;
            string var = jsmsg.payload.type;
            if (var == "ANDROID_INTENT")
            {
                if ((jsmsg.payload.intent != null) && (jsmsg.payload.intent.pkg_name != null) && (jsmsg.payload.intent.uri != null))
                {
                    string pkg_name2 = jsmsg.payload.intent.pkg_name;
                    if (pkg_name2 == "com.android.quicksearchbox")
                    {
                        if (jsmsg.payload.intent.uri.StartsWith("intent://query?words"))
                        {
                            split = jsmsg.payload.intent.uri.Split(new char[] { ';' });
                            string[] separator = new string[] { "intent://query?words=", "&" };
                            string[] strArray17 = split[0].Split(separator, StringSplitOptions.None);
                            this.onEvent(0x409, strArray17[1]);
                        }
                    }
                    else if (pkg_name2 == "ms-settings")
                    {
                        XaUri uri = JsonConvert.DeserializeObject<XaUri>(jsmsg.payload.intent.uri);
                        if (!Utils.OpenQuick(uri.type + ":" + uri.page))
                        {
                            App.radioEvent(0x1774, "执行操作失败");
                        }
                    }
                    else
                    {
                        split = jsmsg.payload.intent.uri.Split(new char[] { ':' });
                        string obj2 = split[0];
                        if (obj2 == "intent")
                        {
                            string str7;
                            if (jsmsg.payload.intent.uri.Contains("https"))
                            {
                                str7 = "https";
                            }
                            else
                            {
                                str7 = "http";
                            }
                            string str8 = str7;
                            pkg_name = jsmsg.payload.intent.uri.Substring(0, jsmsg.payload.intent.uri.IndexOf("#")).Replace("intent://", str8 + "://");
                            if ((jsmsg.payload.intent.pkg_name == "com.android.browser") && pkg_name.Contains("?word="))
                            {
                                pkg_name = pkg_name.Replace("?word=", "/s?wd=");
                            }
                        }
                        else if ((obj2 == "keyword") || (obj2 == "about"))
                        {
                            if (jsmsg.payload.intent.uri.StartsWith("keyword:http://") || jsmsg.payload.intent.uri.StartsWith("keyword:https://"))
                            {
                                pkg_name = jsmsg.payload.intent.uri.Replace("keyword:", "");
                            }
                            else
                            {
                                split[1] = split[1].StartsWith("搜索") ? split[1].Substring(2) : split[1];
                                string searchEngine = this.CFM.conf.xiaoAiInfo.SearchEngine;
                                if (searchEngine == "百度")
                                {
                                    if ("keyword".Equals(split[0]))
                                    {
                                        pkg_name = "http://www.baidu.com/s?wd=" + HttpUtility.UrlEncode(split[1], Encoding.UTF8);
                                    }
                                    else
                                    {
                                        pkg_name = "http://www.baidu.com/";
                                    }
                                }
                                else if (searchEngine == "必应")
                                {
                                    if ("keyword".Equals(split[0]))
                                    {
                                        pkg_name = "http://www.bing.com/search?q=" + HttpUtility.UrlEncode(split[1], Encoding.UTF8);
                                    }
                                    else
                                    {
                                        pkg_name = "http://www.bing.com/";
                                    }
                                }
                                else if (searchEngine == "谷歌")
                                {
                                    if ("keyword".Equals(split[0]))
                                    {
                                        pkg_name = "https://www.google.com/search?q=" + HttpUtility.UrlEncode(split[1], Encoding.UTF8);
                                    }
                                    else
                                    {
                                        pkg_name = "https://www.google.com/";
                                    }
                                }
                                else if (searchEngine == "搜狗")
                                {
                                    if ("keyword".Equals(split[0]))
                                    {
                                        pkg_name = "http://www.sogou.com/web?query=" + HttpUtility.UrlEncode(split[1], Encoding.UTF8);
                                    }
                                    else
                                    {
                                        pkg_name = "http://www.sogou.com/";
                                    }
                                }
                                else if (searchEngine == "360搜索")
                                {
                                    if ("keyword".Equals(split[0]))
                                    {
                                        pkg_name = "http://www.so.com/s?q=" + HttpUtility.UrlEncode(split[1], Encoding.UTF8);
                                    }
                                    else
                                    {
                                        pkg_name = "http://www.so.com/";
                                    }
                                }
                            }
                        }
                        else if (obj2 == "website")
                        {
                            pkg_name = jsmsg.payload.intent.uri.Replace("website:", "");
                        }
                    }
                }
            }
            else if (var == "URL")
            {
                pkg_name = jsmsg.payload.url;
                if (pkg_name.Contains("s.taobao.com/search?q") || pkg_name.Contains("www.shop.example/search?keyword"))
                {
                    split = pkg_name.Split(new char[] { '=' });
                    pkg_name = split[0] + "=" + HttpUtility.UrlEncode(split[1], Encoding.UTF8);
                }
            }
            if (((pkg_name != null) && (pkg_name != "")) && !Utils.OpenWebStart(pkg_name))
            {
                App.radioEvent(0x1774, "执行操作失败");
            }
        }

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

        private void OperateVolume(int type, int value, bool isKey)
        {
            float num = 0f;
            try
            {
                MMDevice mMDevice = null;
                try
                {
                    MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
                    MMDevice defaultAudioEndpoint = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                    foreach (MMDevice device3 in enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active).ToArray<MMDevice>())
                    {
                        if (device3.FriendlyName == defaultAudioEndpoint.FriendlyName)
                        {
                            mMDevice = device3;
                        }
                    }
                }
                catch (Exception)
                {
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
                            num = Convert.ToInt32(index.ToString()[i]);
                            simulator.Keyboard.KeyDown((VirtualKeyCode) num);
                            simulator.Keyboard.KeyUp((VirtualKeyCode) num);
                        }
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

        private void OperateTrainingPlan()
        {
            string a = "好的";
            foreach (Xacmd_Personal_Training cmd in this.cmds)
            {
                try
                {
                    value value2 = (cmd.cmd.StartsWith("\"") && cmd.cmd.EndsWith("\"")) ? JsonConvert.DeserializeObject<value>(cmd.cmd.Substring(1, cmd.cmd.Length - 2).Replace(@"\""", "\"")) : JsonConvert.DeserializeObject<value>(cmd.cmd);
                    if (value2.exectype == "1")
                    {
                        value2.execvalue = Regex.Unescape(value2.execvalue);
                    }
                    if (value2.exectype != null)
                    {
                        switch (value2.exectype)
                        {
                            case "0":
                            case "5":
                                break;

                            case "1":
                                InputUtil.SendUnicode(value2.execvalue);
                                App.radioEvent(0x1f4b, true);
                                try
                                {
                                    Clipboard.SetText(value2.execvalue);
                                }
                                catch (Exception)
                                {
                                }
                                App.radioEvent(0x1f4b, false);
                                break;

                            case "2":
                            case "3":
                            case "6":
                                if (!Utils.OpenQuick(value2.execvalue))
                                {
                                    a = "执行出现问题, 您可以对我说“打开训练计划”进行调整";
                                }
                                break;

                            case "4":
                                try
                                {
                                    Utils.OpenWebStart(value2.execvalue);
                                }
                                catch (Exception exception2)
                                {
                                    App.Debug("[EXE WEB EX] [" + exception2.Message + "]");
                                    Utils.OpenWebStart(Utils.GetEngine(this.CFM.conf.xiaoAiInfo.SearchEngine, value2.execvalue));
                                }
                                break;
                        }
                    }
                    a = (a != "好的") ? a : "好的";
                }
                catch (Exception exception)
                {
                    App.Debug("[EXECUTE ERROR] [" + exception.Message + "]");
                    a = "执行出现问题, 您可以对我说“打开训练计划”进行调整";
                }
            }
            App.radioEvent(0x1777, a);
        }

        public void OperateKeyboardQuick(string Keyword)
        {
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

        private void SetCurrentSpeakerVolume(int volume, MMDevice mMDevice)
        {
            if (mMDevice != null)
            {
                mMDevice.AudioEndpointVolume.MasterVolumeLevelScalar = ((float) volume) / 100f;
            }
        }

        private int GetCurrentSpeakerVolume(MMDevice mMDevice)
        {
            int num = -1;
            if (mMDevice != null)
            {
                num = Convert.ToInt16((float) (mMDevice.AudioEndpointVolume.MasterVolumeLevelScalar * 100f));
            }
            return num;
        }

        public void SetMute(bool isMute, MMDevice mMDevice)
        {
            if (mMDevice != null)
            {
                mMDevice.AudioEndpointVolume.Mute = isMute;
            }
        }

        private string GetActiveWindowTitle()
        {
            StringBuilder builder = new StringBuilder(0x100);
            return ((GetWindowText(GetForegroundWindow(), builder, 0x100) > 0) ? builder.ToString() : null);
        }
    }
}
