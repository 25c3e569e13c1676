/*
 * Turns numbered application events into usage-tracking records and sends them in the background.
 * AsrEvent and onEvent each build at most one Poster per event, with a widget name, a data type,
 * an Extend payload chosen by a label string and an event Context, and add it to a
 * BlockingCollection. One background thread started in the constructor takes posters in order,
 * waits until the AsrManager reports a connection, and posts the JSON through AsrManager.postTrack
 * only when Utils.IsUserPlan matches UserPlan.TJL. AsrEvent keeps one pending start time and
 * dialog id between calls, so a later end event can report the elapsed time.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows.Ink;
using System.Threading;
using Newtonsoft.Json;
using taldevo.ui;
using taldevo.ui.setting;

namespace taldevo.core
{
    public class TrackManager
    {
        /// <summary>
        /// Producer–consumer queue: the event handlers add and DataHandle takes; it has no bound,
        /// so adding never blocks the caller.
        /// </summary>
        private BlockingCollection<Poster> datablk;
        private UserManager UM;
        private ConfManager CFM;
        private AppState AS;
        private AsrManager AM;
        public DeviceManager DM;
        /// <summary>
        /// Dialog_ID and Start_TimeStamp form a single in-flight timing slot; a second start event
        /// before an end event overwrites the first.
        /// </summary>
        private string  Dialog_ID = "";
        private long Start_TimeStamp;
        private bool isSwitch;
        /// <summary>
        /// Last connection type from events 902/903, read by event 900 to decide whether a
        /// Bluetooth disconnect is reported.
        /// </summary>
        private string connectType;

        /// <summary>
        /// The consumer thread is a background thread, so it does not keep the process alive at
        /// exit.
        /// </summary>
        public TrackManager(AsrManager asrManager)
        {
            UM = UserManager.Entity();
            CFM = ConfManager.Entity();
            datablk = new BlockingCollection<Poster>();
            new Thread(DataHandle) { IsBackground = true }.Start();
            AM = asrManager;
            DM = DeviceManager.Entity();
            AS = AppState.Entity();
        }

        public void AsrEvent(int evt, object obj)
        {
            Poster poster = null;
            switch (evt)
            {
                // obj must be a bool: true records an "auto" login, false a "manual" one; this
                // poster gets no Context.
                case 1018:
                    poster = new Poster("enter", "miai_mouse", "simple_count") ;
                    poster.event_params.extend_json = new Extend("小爱鼠标的登录",  (bool)obj? "auto" : "manual");
                    break;
                // obj is the dialog id; both start codes reset the clock.
                case 9111:
                case 9119:
                    Start_TimeStamp = Utils.TimeStamp();
                    Dialog_ID = (string)obj;
                    break;
                // Restarts the clock but keeps any earlier Dialog_ID.
                case 9117:
                    Start_TimeStamp = Utils.TimeStamp();
                    break;
                // Ends a timed request; with no pending start (zero) nothing is sent. Example: a
                // start stamp of 1000 and a current Utils.TimeStamp() of 1350 give length 350. obj
                // goes in as the sid, and the slot is cleared so that a repeated end event is
                // ignored.
                case 9112:
                    if (Start_TimeStamp == 0)
                        return;
                    poster = new Poster("duration", "miai_mouse_asr", "calculate_count");
                    poster.event_params.extend_json = new Extend("小爱鼠标请求asr功能的耗时", Utils.TimeStamp() - Start_TimeStamp);
                    poster.event_params.SetEventContext(CFM.conf.deviceid, Dialog_ID, UM.user.id, (string)obj, DM.Mouse.mouseVersion, AS.versionInfo.appForm);
                    Start_TimeStamp = 0;
                    Dialog_ID = "";
                    break;
                case 9120:
                    if (Start_TimeStamp == 0)
                        return;
                    poster = new Poster("duration", "miai_mouse_nlp", "calculate_count");
                    poster.event_params.extend_json = new Extend("小爱鼠标请求nlp功能的耗时", Utils.TimeStamp() - Start_TimeStamp);
                    poster.event_params.SetEventContext(CFM.conf.deviceid, Dialog_ID, UM.user.id, (string)obj, DM.Mouse.mouseVersion, AS.versionInfo.appForm);
                    Start_TimeStamp = 0;
                    Dialog_ID = "";
                    break;
                // Unlike the other end events, this context has empty dialog_id and sid, and
                // Dialog_ID is not cleared.
                case 9118:
                    if (Start_TimeStamp == 0)
                        return;
                    poster = new Poster("duration", "miai_mouse_translate", "calculate_count");
                    poster.event_params.extend_json = new Extend("小爱鼠标请求翻译功能的耗时", Utils.TimeStamp() - Start_TimeStamp);
                    poster.event_params.SetEventContext(CFM.conf.deviceid, UM.user.id, DM.Mouse.mouseVersion, AS.versionInfo.appForm);
                    Start_TimeStamp = 0;
                    break;
            }

            // Unmatched codes leave poster null, and nothing is queued.
            if (poster != null)
                datablk.Add(poster);
        }

        public void onEvent(int evt, object obj)
        {
            Poster poster = null;
            string action = null;
            switch (evt)
            {
                // Each case fills the context from the configuration, user and mouse state at the
                // moment the event is handled, not when the record is sent.
                case 4005:
                    poster = new Poster("launch", "miai_mouse", "simple_count");
                    poster.event_params.extend_json = new Extend("小爱鼠标的启动", "manual");
                    poster.event_params.SetEventContext(CFM.conf.deviceid, UM.user.id, DM.Mouse.mouseVersion, AS.versionInfo.appForm);
                    break;
                case 7002:
                    poster = new Poster("exit", "miai_mouse", "simple_count");
                    poster.event_params.SetEventContext(CFM.conf.deviceid, UM.user.id, DM.Mouse.mouseVersion, AS.versionInfo.appForm);
                    break;
                // obj must be a long; it becomes the record's timestamp instead of the current
                // time.
                case 9115:
                    poster = new Poster("state", "miai_mouse", "simple_count", (long)obj);
                    poster.event_params.extend_json = new Extend("小爱鼠标的状态", "abnormity");
                    poster.event_params.SetEventContext(CFM.conf.deviceid, UM.user.id, DM.Mouse.mouseVersion, AS.versionInfo.appForm);
                    break;
                // 902 is recorded as "dongle" and 903 as "bt"; the type is kept for the disconnect
                // check under 900, and the current isSwitch value is sent with it.
                case 902:
                case 903:
                    poster = new Poster("connect", "miai_mouse", "simple_count");
                    connectType = evt == 902 ? "dongle" : "bt";
                    poster.event_params.extend_json = new Extend("小爱鼠标的连接", connectType, isSwitch);
                    poster.event_params.SetEventContext(CFM.conf.deviceid, UM.user.id, DM.Mouse.mouseVersion, AS.versionInfo.appForm);
                    break;
                // A disconnect is reported only after a "bt" connect, and clearing connectType
                // means a second 900 in a row sends nothing.
                case 900:
                    if (connectType == "bt")
                    {
                        connectType = null;
                        poster = new Poster("disconnect", "miai_mouse_bt", "simple_count");
                        poster.event_params.SetEventContext(CFM.conf.deviceid, UM.user.id, DM.Mouse.mouseVersion, AS.versionInfo.appForm);
                    }
                    break;
                // obj must be a bool, sent as the content of the setting state.
                case 9116:
                    poster = new Poster("state", "miai_mouse_setting", "state_count");
                    poster.event_params.extend_json = new Extend("设置项开关开启的状态", "悬浮球开关", (bool)obj);
                    poster.event_params.SetEventContext(CFM.conf.deviceid, UM.user.id, DM.Mouse.mouseVersion, AS.versionInfo.appForm);
                    break;

                // This case checks CFM.conf for null before reading it; without configuration no
                // poster is made.
                case 9102:
                    if (CFM.conf != null)
                    {//打开小爱功能面板时
                        poster = new Poster("expose", "miai_mouse_voice_func", "simple_count");
                        poster.event_params.SetEventContext(CFM.conf.deviceid, UM.user.id, DM.Mouse.mouseVersion, AS.versionInfo.appForm);
                    }
                    break;
                case 9103:
                    poster = new Poster("click", "miai_mouse_bar", "simple_count");
                    poster.event_params.extend_json = new Extend("小爱鼠标导航栏的点击", "train_plan");
                    poster.event_params.SetEventContext(CFM.conf.deviceid, UM.user.id, DM.Mouse.mouseVersion, AS.versionInfo.appForm);
                    break;
                case 9104:
                    poster = new Poster("click", "miai_mouse_train_plan", "simple_count");
                    poster.event_params.extend_json = new Extend("小爱鼠标训练计划页的点击", (bool)obj ? "new_train" : "redact");
                    poster.event_params.SetEventContext(CFM.conf.deviceid, UM.user.id, DM.Mouse.mouseVersion, AS.versionInfo.appForm);
                    break;
                // obj must be a TrainPlanTrack; isPass becomes "success" or "fail", and isShortcut
                // goes into is_true.
                case 9105:
                    PageTrainingPlan.TrainPlanTrack track = (PageTrainingPlan.TrainPlanTrack)obj;
                    poster = new Poster("click", "miai_mouse_train_plan_redact", "simple_count");
                    poster.event_params.extend_json = new Extend("小爱鼠标训练计划编辑页的点击", "save", track.isPass ? "success" : "fail", track.isShortcut);
                    poster.event_params.SetEventContext(CFM.conf.deviceid, UM.user.id, DM.Mouse.mouseVersion, AS.versionInfo.appForm);
                    break;
                case 9106:
                    poster = new Poster("expose", "miai_mouse_shortcut", "simple_count");
                    poster.event_params.SetEventContext(CFM.conf.deviceid, UM.user.id, DM.Mouse.mouseVersion, AS.versionInfo.appForm);
                    break;
                // obj must be one of "app", "web", "folder" or "file"; any other string leaves
                // extend_json null, so the record is sent without that field.
                case 9107:
                    poster = new Poster("click", "miai_mouse_shortcut_panel", "simple_count");
                    poster.event_params.SetEventContext(CFM.conf.deviceid, UM.user.id, DM.Mouse.mouseVersion, AS.versionInfo.appForm);
                    switch ((string)obj)
                    {
                        case "app":
                            poster.event_params.extend_json = new Extend("小爱鼠标小爱捷径_添加面板的点击", "add_app");
                            break;
                        case "web":
                            poster.event_params.extend_json = new Extend("小爱鼠标小爱捷径_添加面板的点击", "add_web");
                            break;
                        case "folder":
                            poster.event_params.extend_json = new Extend("小爱鼠标小爱捷径_添加面板的点击", "add_folder");
                            break;
                        case "file":
                            poster.event_params.extend_json = new Extend("小爱鼠标小爱捷径_添加面板的点击", "add_file");
                            break;
                    }
                    break;
                // Entries of type "Xa" are split by whether their title is listed in
                // SET.ShortcutXa; every other type is classed by icon, with an unknown icon
                // counted as "add_app". The title is sent as name.
                case 9108:
                    ShortcutViewBuild viewBuild = (ShortcutViewBuild)obj;
                    switch (viewBuild.type)
                    {
                        case "Xa":
                            if (SET.ShortcutXa.Contains(viewBuild.title))
                                action = "system_func";
                            else
                                action = "miai_nonstop";
                            break;
                        default:
                            switch (viewBuild.icon)
                            {
                                default:
                                    action = "add_app";
                                    break;
                                case "file":
                                    action = "add_file";
                                    break;
                                case "folder":
                                    action = "add_folder";
                                    break;
                                case "web":
                                    action = "add_web";
                                    break;
                            }
                            break;
                    }
                    if (action != null)
                    {
                        poster = new Poster("click", "miai_mouse_shortcut", "simple_count");
                        poster.event_params.SetEventContext(CFM.conf.deviceid, UM.user.id, DM.Mouse.mouseVersion, AS.versionInfo.appForm);
                        poster.event_params.extend_json = new Extend("小爱鼠标小爱捷径的点击", action, viewBuild.title);
                    }
                    break;
                // Same icon mapping as 9108; isPass decides "success" or "fail" for the confirm
                // action.
                case 9109:
                    ShortcutAddWindow.ShortcutTrack track1 = (ShortcutAddWindow.ShortcutTrack)obj;
                    switch (track1.icon)
                    {
                        default:
                            action = "add_app";
                            break;
                        case "file":
                            action = "add_file";
                            break;
                        case "folder":
                            action = "add_folder";
                            break;
                        case "web":
                            action = "add_web";
                            break;
                    }
                    poster = new Poster("click", "miai_mouse_shortcut_add_page", "simple_count");
                    poster.event_params.SetEventContext(CFM.conf.deviceid, UM.user.id, DM.Mouse.mouseVersion, AS.versionInfo.appForm);
                    poster.event_params.extend_json = new Extend("小爱鼠标小爱捷径_添加页面的点击", action, "affirm", track1.isPass ? "success" : "fail");
                    break;
                // A setting name outside the four listed leaves action null, so the payload
                // carries only content.
                case 9110:
                    PageMouseSetting.SettingForTrack setData = (PageMouseSetting.SettingForTrack)obj;
                    poster = new Poster("state", "miai_mouse_basic_setting", "state_count");
                    switch (setData.name)
                    {
                        case "leftbtn":
                            action = "left_toggle";
                            break;
                        case "rightbtn":
                            action = "right_toggle";
                            break;
                        case "transbtn":
                            action = "translation_key";
                            break;
                        case "middlebtn":
                            action = "short_press_key";
                            break;
                    }
                    poster.event_params.extend_json = new Extend("基础设置页设置的状态", action, setData.content);
                    poster.event_params.SetEventContext(CFM.conf.deviceid, UM.user.id, DM.Mouse.mouseVersion, AS.versionInfo.appForm);
                    break;
            }
            if (poster != null)
                datablk.Add(poster);
        }

        /// <summary>
        /// Runs on the background thread; TryTake with timeout -1 blocks until an item arrives, so
        /// the loop does not spin while the queue is empty.
        /// </summary>
        private void DataHandle()
        {
            while (!datablk.IsAddingCompleted)
            {
                Poster poster = null;
                datablk.TryTake(out poster, -1);

                if (poster != null)
                {
                    // When not connected, the thread polls every 100 ms until AM reports a
                    // connection, then waits a further 30 seconds before sending; every queued
                    // poster waits behind this one meanwhile.
                    if (!AM.isConnected)
                    {
                        while (!AM.isConnected)
                            Thread.Sleep(100);
                        Thread.Sleep(30000);
                    }

                    // Posters taken while the user plan is not TJL are dropped, not kept for
                    // later.
                    if (Utils.IsUserPlan() == (int)Utils.UserPlan.TJL)
                        sendTrack(poster);
                }
            }
        }

        private void sendTrack(Poster poster)
        {
            // Null fields are left out of the JSON, so unset Extend members and a missing context
            // or extend_json do not appear.
            string json = JsonConvert.SerializeObject(poster, Formatting.None, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });
            App.Debug("sendTrack:" + json);
            int res = AM.postTrack(json);
            // Any result other than 1 logs the JSON as an error; the poster is not retried.
            if (res != 1)
                App.Error(json);
        }
    }

    /// <summary>
    /// One tracking record: event_type is the action and event_params carries the rest; the fields
    /// are public, so Json.NET writes them under these names.
    /// </summary>
    public class Poster
    {
        public string event_type;
        public Params event_params;
        public Poster(string type, string widget, string data_type)
        {
            event_type = type;
            event_params = new Params(widget, data_type);
        }

        /// <summary>
        /// Used when the event's own time must be recorded instead of the time of construction.
        /// </summary>
        public Poster(string type, string widget, string data_type, long time)
        {
            event_type = type;
            event_params = new Params(widget, data_type, time);
        }
    }

    /// <summary>
    /// Payload of a record; timestamp comes from Utils.TimeStamp at construction unless given,
    /// while event_context and extend_json stay null until set.
    /// </summary>
    public class Params
    {
        public string widget;
        public string event_data_type;
        public long timestamp;
        public Context event_context;
        public Extend extend_json;

        public Params(string wt, string type)
        {
            widget = wt;
            event_data_type = type;
            timestamp = Utils.TimeStamp();
        }
        public Params(string wt, string type, long time)
        {
            widget = wt;
            event_data_type = type;
            timestamp = time;
        }

        /// <summary>
        /// The six-argument form serves timed requests that carry a dialog id and sid; the
        /// four-argument form fills those two with empty strings.
        /// </summary>
        public void SetEventContext(string device_ID, string dialog_ID, string UID, string SID, string platform_ID, string miai_Version)
        {
            event_context = new Context(device_ID, dialog_ID, UID, SID, platform_ID, miai_Version);
        }
        public void SetEventContext(string device_ID, string UID, string platform_ID, string miai_Version)
        {
            event_context = new Context(device_ID, UID, platform_ID, miai_Version);
        }
    }

    /// <summary>
    /// app_id, device_type and rom_version are fixed values written into every record.
    /// </summary>
    public class Context
    {
        public string device_id;
        public string dialog_id;
        public string uid;
        public string sid;
        public string app_id;
        public string platform_id;
        public string device_type;
        public string rom_version;
        public string miai_version;

        public Context(string device_ID, string dialog_ID, string UID, string SID, string platform_ID, string miai_Version)
        {
            device_id = device_ID;
            dialog_id = dialog_ID;
            uid = UID;
            sid = SID;
            app_id = "YOUR_APP_ID";
            platform_id = platform_ID;
            device_type = "tellerex";
            rom_version = "Windows";
            miai_version = miai_Version;
        }
        /// <summary>
        /// dialog_id and sid are empty strings rather than null, so they are still written to the
        /// JSON.
        /// </summary>
        public Context(string device_ID, string UID, string platform_ID, string miai_Version)
        {
            device_id = device_ID;
            dialog_id = "";
            uid = UID;
            sid = "";
            app_id = "YOUR_APP_ID";
            platform_id = platform_ID;
            device_type = "tellerex";
            rom_version = "Windows";
            miai_version = miai_Version;
        }
    }

    /// <summary>
    /// Every member is object, so it can hold a string, bool or number; each constructor picks the
    /// members to fill from the label in Type and leaves the rest null, and therefore absent from
    /// the JSON.
    /// </summary>
    public class Extend
    {
        public object extend_type;
        public object is_true;
        public object name;
        public object content;
        public object status;
        public object from;
        public object length;

        /// <summary>
        /// A label not matched below fills nothing, giving an empty extend_json object.
        /// </summary>
        public Extend(string Type, object param1)
        {
            switch (Type)
            {
                case "小爱鼠标的启动":
                    extend_type = param1;
                    break;
                case "小爱鼠标导航栏的点击":
                    content = param1;
                    break;
                case "小爱鼠标小爱捷径_添加面板的点击":
                    content = param1;
                    break;
                case "小爱鼠标的登录":
                    extend_type = param1;
                    break;
                case "小爱鼠标请求asr功能的耗时":
                    length = param1;
                    break;
                case "小爱鼠标请求nlp功能的耗时":
                    length = param1;
                    break;
                case "小爱鼠标请求翻译功能的耗时":
                    length = param1;
                    break;
                case "小爱鼠标训练计划页的点击":
                    content = param1;
                    break;
                case "小爱鼠标的状态":
                    status = param1;
                    break;
            }
        }
        /// <summary>
        /// Example: the connection label with "bt" and false sets extend_type to "bt" and is_true
        /// to false.
        /// </summary>
        public Extend(string Type, object param1, object param2)
        {
            switch (Type)
            {
                case "小爱鼠标的连接":
                    extend_type = param1;
                    is_true = param2;
                    break;
                case "设置项开关开启的状态":
                    name = param1;
                    content = param2;
                    break;
                case "基础设置页设置的状态":
                    name = param1;
                    content = param2;
                    break;
                case "小爱鼠标小爱捷径的点击":
                    from = param1;
                    name = param2;
                    break;
            }
        }
        /// <summary>
        /// Argument order differs by label: for the edit-page label the third argument is is_true,
        /// for the add-page label it is status.
        /// </summary>
        public Extend(string Type, object param1, object param2, object param3)
        {
            switch (Type)
            {
                case "小爱鼠标训练计划编辑页的点击":
                    content = param1;
                    status = param2;
                    is_true = param3;
                    break;
                case "小爱鼠标小爱捷径_添加页面的点击":
                    from = param1;
                    content = param2;
                    status = param3;
                    break;
            }
        }
    }
}
