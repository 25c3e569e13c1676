/*
 * Gives windows their own names for event codes by aliasing constants held in HID, ASR, CONF, OPT,
 * PLAY, SHORTCUT and UI, so each alias equals its source value. Several names in different classes
 * share one code, so a sender and a listener using different aliases still meet on the same
 * integer. Every member is a const or an enum value, so its number is copied into the code that
 * uses it at compile time, and that code has to be rebuilt after a source value changes.
 */
namespace taldevo
{
    /// <summary>
    /// DBUG 窗口用的事件码别名，每个名字指向 HID.cs / CARTS.cs 中含义相同的常量。
    /// </summary>
    public static class EventObject
    {
        /// <summary>
        /// The APP_ group comes from HID, and most aliases repeat the source constant's name, so
        /// searching for either name finds both ends of the pair.
        /// </summary>
        public const int APP_ASK_AIDEO = HID.APP_ASK_AIDEO;
        public const int APP_ASK_CONNECT = HID.APP_ASK_CONNECT;
        public const int APP_CLOSE_AIDEO = HID.APP_CLOSE_AIDEO;
        public const int APP_DEVICES_INFO = HID.APP_DEVICES_INFO;
        public const int APP_DONGLE_BOND = HID.APP_DONGLE_BOND;
        public const int APP_DONGLE_INFO = HID.APP_DONGLE_INFO;
        public const int APP_DONGLE_UNBOND = HID.APP_DONGLE_UNBOND;
        public const int APP_EXIT = HID.APP_EXIT;
        public const int APP_HARDBEAT_ASK = HID.APP_HARDBEAT_ASK;
        public const int APP_KEY_INFO = HID.APP_KEY_INFO;
        public const int APP_KEY_SET = HID.APP_KEY_SET;
        public const int APP_MIC_UNENABLE = HID.APP_MIC_UNENABLE;
        public const int APP_OTA_DONGLE = HID.APP_OTA_DONGLE;
        public const int APP_OTA_MOUSE = HID.APP_OTA_MOUSE;
        public const int APP_PC_RESUME = HID.APP_PC_RESUME;
        public const int APP_PC_SLEEP = HID.APP_PC_SLEEP;
        public const int APP_SET_DPI = HID.APP_SET_DPI;
        /// <summary>
        /// The ASR_ names copy the ASR class one to one; spellings such as ERRER and STRAT must
        /// match the source names exactly or the build fails.
        /// </summary>
        public const int ASR_ANSWER = ASR.ASR_ANSWER;
        public const int ASR_ASR_FINISH = ASR.ASR_ASR_FINISH;
        public const int ASR_ASR_LINKING = ASR.ASR_ASR_LINKING;
        public const int ASR_ASR_LISTEN = ASR.ASR_ASR_LISTEN;
        public const int ASR_ASR_OVER = ASR.ASR_ASR_OVER;
        public const int ASR_ASR_READY = ASR.ASR_ASR_READY;
        public const int ASR_ASR_THINK = ASR.ASR_ASR_THINK;
        public const int ASR_CHECK_MIC = ASR.ASR_CHECK_MIC;
        public const int ASR_COMMAND = ASR.ASR_COMMAND;
        public const int ASR_COMMAND_SEARCH = ASR.ASR_COMMAND_SEARCH;
        public const int ASR_DISPLAY_TOAST = ASR.ASR_DISPLAY_TOAST;
        public const int ASR_EXPECT_SPEECH = ASR.ASR_EXPECT_SPEECH;
        public const int ASR_FIND_MIC = ASR.ASR_FIND_MIC;
        public const int ASR_HIDE_TOAST = ASR.ASR_HIDE_TOAST;
        public const int ASR_INPUT_FINISH = ASR.ASR_INPUT_FINISH;
        public const int ASR_INPUT_TIMEOUT = ASR.ASR_INPUT_TIMEOUT;
        public const int ASR_MIC_TIMEOUT = ASR.ASR_MIC_TIMEOUT;
        public const int ASR_NLP_ERRER = ASR.ASR_NLP_ERRER;
        public const int ASR_NOT_LOGIN = ASR.ASR_NOT_LOGIN;
        public const int ASR_OAUTH_ERRER = ASR.ASR_OAUTH_ERRER;
        public const int ASR_PAGEVIEW = ASR.ASR_PAGEVIEW;
        public const int ASR_PLAY_URL = ASR.ASR_PLAY_URL;
        public const int ASR_SHOW_HELPTEXT = ASR.ASR_SHOW_HELPTEXT;
        public const int ASR_STRAT_NLPTTS = ASR.ASR_STRAT_NLPTTS;
        public const int ASR_TRANSLATE_INPUT = ASR.ASR_TRANSLATE_INPUT;
        public const int ASR_USER_LOGIN = ASR.ASR_USER_LOGIN;
        public const int ASR_VOICE_INPUT = ASR.ASR_VOICE_INPUT;
        public const int ASR_VOICE_SKILL = ASR.ASR_VOICE_SKILL;
        /// <summary>
        /// CONF_SHOW_DESKTOP has the same value as Event.LOCATION_CANCEL, Event.HOVER_WINDOW_HIDE
        /// and Param.SET_XIAOAI_CHANGE, so a listener for any one of these also receives the
        /// others.
        /// </summary>
        public const int CONF_CHECK_UPGRADE = CONF.CONF_CHECK_UPGRADE;
        public const int CONF_HOOK_KEYBOARD = CONF.CONF_HOOK_KEYBOARD;
        public const int CONF_HOOK_MOUSE = CONF.CONF_HOOK_MOUSE;
        public const int CONF_INIT_DONE = CONF.CONF_INIT_DONE;
        public const int CONF_LOW_BATTERY = CONF.CONF_LOW_BATTERY;
        public const int CONF_NET_CONNECT = CONF.CONF_NET_CONNECT;
        public const int CONF_NET_UNCONNECT = CONF.CONF_NET_UNCONNECT;
        public const int CONF_NOTE_UPGRADE = CONF.CONF_NOTE_UPGRADE;
        public const int CONF_SHOW_DESKTOP = CONF.CONF_SHOW_DESKTOP;
        public const int CONF_SHOW_FEEDBACK = CONF.CONF_SHOW_FEEDBACK;
        public const int CONF_SHOW_HELP = CONF.CONF_SHOW_HELP;
        public const int CONF_START_UPGRADE = CONF.CONF_START_UPGRADE;
        /// <summary>
        /// DBUG_LOG_LEVEL and the DEV_ and MOUSE_ codes below also come from HID, not from a
        /// separate debug table.
        /// </summary>
        public const int DBUG_LOG_LEVEL = HID.DBUG_LOG_LEVEL;
        public const int DEV_CONNECT_BLE = HID.DEV_CONNECT_BLE;
        public const int DEV_CONNECT_DONGLE = HID.DEV_CONNECT_DONGLE;
        public const int DEV_FIND_DEVICE = HID.DEV_FIND_DEVICE;
        /// <summary>
        /// The alias is spelled DEV_UNCONECT while its source is HID.DEV_UNCONNECT, so search for
        /// both spellings when tracing it.
        /// </summary>
        public const int DEV_UNCONECT = HID.DEV_UNCONNECT;
        /// <summary>
        /// This is the only alias here with an HID_ prefix its source name MOUSE_KEY_MIDDLE lacks;
        /// its MOUSE_KEY_ neighbours keep the source names.
        /// </summary>
        public const int HID_MOUSE_KEY_MIDDLE = HID.MOUSE_KEY_MIDDLE;
        public const int MOUSE_KEY_ABLE = HID.MOUSE_KEY_ABLE;
        public const int MOUSE_KEY_LEFT = HID.MOUSE_KEY_LEFT;
        public const int MOUSE_KEY_RIGHT = HID.MOUSE_KEY_RIGHT;
        public const int MOUSE_KEY_TRANSLATE = HID.MOUSE_KEY_TRANSLATE;
        public const int MOUSE_SLEEP = HID.MOUSE_SLEEP;
        public const int OPT_APPEND_RESULT = OPT.OPT_APPEND_RESULT;
        public const int OPT_ASR_LISTEN = OPT.OPT_ASR_LISTEN;
        public const int OPT_CONTROL_ERRER = OPT.OPT_CONTROL_ERRER;
        public const int OPT_ON_SUPPORT = OPT.OPT_ON_SUPPORT;
        public const int OPT_SHOW_KEY = OPT.OPT_SHOW_KEY;
        public const int OPT_SHOW_MSG = OPT.OPT_SHOW_MSG;
        public const int PLAYER_END = PLAY.PLAYER_END;
        public const int PLAYER_LOADED_ERROR = PLAY.PLAYER_LOADED_ERROR;
        public const int PLAYER_LOADING = PLAY.PLAYER_LOADING;
        public const int PLAYER_OPERAT = PLAY.PLAYER_OPERAT;
        public const int PLAYER_PAUSE = PLAY.PLAYER_PAUSE;
        public const int PLAYER_PLAY = PLAY.PLAYER_PLAY;
        public const int PLAYER_PLAYING = PLAY.PLAYER_PLAYING;
        public const int PLAYER_STOP = PLAY.PLAYER_STOP;
        /// <summary>
        /// The PRTSC_ codes live in the SHORTCUT class next to the shortcut-window codes.
        /// </summary>
        public const int PRTSC_OCR = SHORTCUT.PRTSC_OCR;
        public const int PRTSC_SHOW = SHORTCUT.PRTSC_SHOW;
        public const int SHORTCUT_DEL_SHORTCUT = SHORTCUT.SHORTCUT_DEL_SHORTCUT;
        public const int SHORTCUT_WINDOW_SHOW = SHORTCUT.SHORTCUT_WINDOW_SHOW;
        public const int UI_APP_STATUS = UI.UI_APP_STATUS;
        public const int UI_HIDE_TOAST = UI.UI_HIDE_TOAST;
        public const int UI_INIT_XIAOAI = UI.UI_INIT_XIAOAI;
        public const int UI_LOGIN_OPEN = UI.UI_LOGIN_OPEN;
        public const int UI_MAIN_PAGE = UI.UI_MAIN_PAGE;
        public const int UI_SKILL_CLICK = UI.UI_SKILL_CLICK;
        public const int UI_UPGREAD_START = UI.UI_UPGREAD_START;
        public const int UI_USER_CODE = UI.UI_USER_CODE;
        public const int UI_USER_LOGOUT = UI.UI_USER_LOGOUT;
    }

    /// <summary>
    /// Event_App_Exit and Param.PAGE_DESCRIPT_CLOSE both equal UI.UI_EXIT_APP, so a window
    /// listening for one also reacts to the other.
    /// </summary>
    public static class Const
    {
        /// <summary>
        /// 程序异常退出时通知所有界面退出
        /// </summary>
        public const int Event_App_Exit = UI.UI_EXIT_APP;
    }

    /// <summary>
    /// 升级窗口的事件码
    /// </summary>
    public enum TaldevoEvt
    {
        /// <summary>
        /// Enum members convert to int only through an explicit cast, so comparing one with an
        /// incoming int event code needs (int)TaldevoEvt.EvtCheckUpgdstate or a cast of the code.
        /// </summary>
        EvtCheckUpgdstate = CONF.CONF_START_UPGRADE,
        EvtUpgradeInit = UI.UI_UPGREAD_START,
    }

    /// <summary>
    /// bypassUpgread carries the value of ASR.ASR_HIDE_TOAST, the same number as
    /// EventObject.ASR_HIDE_TOAST.
    /// </summary>
    public enum UIevent
    {
        /// <summary>
        /// 立即升级：结束当前对话并隐藏弹窗（同 PageWarning 的升级按钮）
        /// </summary>
        bypassUpgread = ASR.ASR_HIDE_TOAST,
    }
}

namespace taldevo.ui
{
    /// <summary>
    /// 引导窗口的事件码
    /// </summary>
    public static class Event
    {
        /// <summary>
        /// 首次启动时引导窗口代替了悬浮球的启动，引导结束后显示悬浮球
        /// </summary>
        public const int LOCATION_CANCEL = CONF.CONF_SHOW_DESKTOP;
        /// <summary>
        /// LOCATION_CANCEL and HOVER_WINDOW_HIDE share one value, so a C# switch cannot list both
        /// as case labels, and one label has to handle both meanings.
        /// </summary>
        public const int HOVER_WINDOW_HIDE = CONF.CONF_SHOW_DESKTOP;
    }

    /// <summary>
    /// 小爱设置页（PageXiaoAi）收发的事件码
    /// </summary>
    public static class Param
    {
        /// <summary>
        /// OPNE_PAGE reuses the ASR find-microphone code, and SPHERE_UPDATE and PAGE_XIAOAI_INIT
        /// reuse UI status and init codes, so each carries the same number as its source event.
        /// </summary>
        public const int OPNE_PAGE = ASR.ASR_FIND_MIC;
        public const int SPHERE_UPDATE = UI.UI_APP_STATUS;
        public const int PAGE_XIAOAI_INIT = UI.UI_INIT_XIAOAI;
        /// <summary>
        /// XIAOAI_TTS_SELECT reuses ASR_SWITCH_TONE, a source constant that has no alias in
        /// EventObject.
        /// </summary>
        public const int XIAOAI_TTS_SELECT = ASR.ASR_SWITCH_TONE;
        /// <summary>
        /// 鼠标连接后按产品型号更换图片
        /// </summary>
        public const int SPACE_ADD = HID.DEV_CONNECT_DONGLE;
        /// <summary>
        /// SPACE_DEL equals HID.DEV_CONNECT_BLE, the value EventObject names DEV_CONNECT_BLE, while
        /// SPACE_ADD equals DEV_CONNECT_DONGLE.
        /// </summary>
        public const int SPACE_DEL = HID.DEV_CONNECT_BLE;
        /// <summary>
        /// UI_XIAOAI_PRTSC_KEY and UI_XIAOAI_LOCATION, like UI_XIAOAI_ISPLAY below, have no alias
        /// in EventObject, so these Param names are the only aliases for them in this document.
        /// </summary>
        public const int SET_PAGE_PRINTKEY = UI.UI_XIAOAI_PRTSC_KEY;
        public const int PAGE_SCROLLVIEW_OFFSET = UI.UI_XIAOAI_LOCATION;
        public const int PAGE_DESCRIPT_CLOSE = UI.UI_EXIT_APP;
        /// <summary>
        /// 提示刷新后重新检查麦克风
        /// </summary>
        public const int SPHERE_NOTICE = ASR.ASR_CHECK_MIC;
        /// <summary>
        /// This is a third name for CONF_SHOW_DESKTOP, so SET_XIAOAI_CHANGE and the guide-window
        /// codes share one event number.
        /// </summary>
        public const int SET_XIAOAI_CHANGE = CONF.CONF_SHOW_DESKTOP;
        /// <summary>
        /// 悬浮球开关埋点（TrackManager 9116）
        /// </summary>
        public const int SET_CONTROL_SPHERE = 9116;
        public const int XIAOAI_TTS_CHANGED = UI.UI_XIAOAI_ISPLAY;
    }
}
