using Newtonsoft.Json;

namespace taldevo
{
    /// <summary>
    /// Event codes for speech recognition and assistant replies. They are used as case labels
    /// together with the HID, UI and PLAY codes in PlayerManager.OnEvent, where a repeated value
    /// fails to compile.
    /// </summary>
    public class ASR
    {
        /// <summary>
        /// 小爱返回的json
        /// </summary>
        public const int ASR_XA_MESSAGE = 1500;
        /// <summary>
        /// 小爱返回的tts
        /// </summary>
        public const int ASR_XA_TTS = 1501;
        /// <summary>
        /// 小爱错误返回
        /// </summary>
        public const int ASR_XA_ERROR = 1502;
        /// <summary>
        /// 智能语音输入
        /// </summary>
        public const int ASR_VOICE_SKILL = 1000;
        /// <summary>
        /// 普通语音输入
        /// </summary>
        public const int ASR_VOICE_INPUT = 1001;
        /// <summary>
        /// 翻译语音输入
        /// </summary>
        public const int ASR_TRANSLATE_INPUT = 1002;
        /// <summary>
        /// 语音识别完成
        /// </summary>
        public const int ASR_ASR_FINISH = 1006;
        /// <summary>
        /// 开始监听
        /// </summary>
        public const int ASR_ASR_LISTEN = 1007;
        /// <summary>
        /// 连接中（小爱）
        /// </summary>
        public const int ASR_ASR_LINKING = 1008;
        /// <summary>
        /// 思考中（小爱）
        /// </summary>
        public const int ASR_ASR_THINK = 1009;
        /// <summary>
        /// 语音识别准备（小爱）
        /// </summary>
        public const int ASR_ASR_READY = 1010;
        /// <summary>
        /// 麦克风分配已超时（小爱）
        /// </summary>
        public const int ASR_ASR_OVER = 1011;
        /// <summary>
        /// 鉴权失败
        /// </summary>
        public const int ASR_OAUTH_ERRER = 1014;
        /// <summary>
        /// nlp请求错误
        /// </summary>
        public const int ASR_NLP_ERRER = 1015;
        /// <summary>
        /// 普通输入结束
        /// </summary>
        public const int ASR_INPUT_FINISH = 1016;
        /// <summary>
        /// 语音超时(小爱)
        /// </summary>
        public const int ASR_INPUT_TIMEOUT = 1017;
        /// <summary>
        /// 获取账号信息成功(登录成功)
        /// </summary>
        public const int ASR_USER_LOGIN = 1018;
        /// <summary>
        /// 未登录
        /// </summary>
        public const int ASR_NOT_LOGIN = 1019;
        /// <summary>
        /// 返回播放的URL
        /// </summary>
        public const int ASR_PLAY_URL = 1026;
        /// <summary>
        /// 小爱文字回复
        /// </summary>
        public const int ASR_ANSWER = 1028;
        /// <summary>
        /// 弹出独立窗口
        /// </summary>
        public const int ASR_PAGEVIEW = 1030;
        /// <summary>
        /// 执行系统命令
        /// </summary>
        public const int ASR_COMMAND = 1031;
        /// <summary>
        /// 小爱返回文本
        /// </summary>
        public const int ASR_DISPLAY_TOAST = 1032;
        /// <summary>
        /// 搜索界面
        /// </summary>
        public const int ASR_COMMAND_SEARCH = 1033;
        /// <summary>
        /// 需要继续输入
        /// </summary>
        public const int ASR_EXPECT_SPEECH = 1034;
        /// <summary>
        /// 显示帮助界面
        /// </summary>
        public const int ASR_SHOW_HELPTEXT = 1035;
        /// <summary>
        /// 结束当前语义
        /// </summary>
        public const int ASR_HIDE_TOAST = 1037;
        /// <summary>
        /// 未知不支持的语音请求
        /// </summary>
        public const int ASR_MIC_TIMEOUT = 1039;
        /// <summary>
        /// 麦克风音量
        /// </summary>
        public const int ASR_AUDIO_DB = 1040;
        /// <summary>
        /// 翻译识别出错
        /// </summary>
        public const int ASR_TRANSLATE_ERROR = 1041;
        /// <summary>
        /// 连接语音识别
        /// </summary>
        public const int ASR_CONNECTING = 1042;
        /// <summary>
        /// 语音结果窗口打开失败
        /// </summary>
        public const int ASR_OPEN_ERROR = 1043;
        /// <summary>
        /// 登录重试
        /// </summary>
        public const int ASR_LOGIN_RETRY = 1044;
        /// <summary>
        /// 文字输入内容 参考
        /// </summary>
        public const int FEEDBACK_TEXT = 1045;
        /// <summary>
        /// 自定义按键
        /// </summary>
        public const int CUSTOM_KEY = 1046;
        /// <summary>
        /// 小爱麦克分配错误
        /// </summary>
        public const int ASR_FIND_MIC = 1047;
        /// <summary>
        /// 小爱确认应用在执行
        /// </summary>
        public const int ASR_CHECK_MIC = 1048;
        /// <summary>
        /// nlptts状态
        /// </summary>
        public const int ASR_STRAT_NLPTTS = 1049;
        /// <summary>
        /// Not referenced in the code shown here.
        /// </summary>
        public const int ASR_TEST = 1050;
        /// <summary>
        /// 确认窗口
        /// </summary>
        public const int ASR_CONFIRM_WINDOW = 1051;
        /// <summary>
        /// Not referenced in the code shown here.
        /// </summary>
        public const int ASR_SHOW_SUGGESTION = 1052;
        /// <summary>
        /// Not referenced in the code shown here.
        /// </summary>
        public const int CLOSE_ASR = 1053;
        /// <summary>
        /// 系统异常
        /// </summary>
        public const int ASR_SYSTEM_EXCEPTION = 1054;
        /// <summary>
        /// 切換语音
        /// </summary>
        public const int ASR_SWITCH_TONE = 1055;
        /// <summary>
        /// 日志等级
        /// </summary>
        public const int ASR_LOG_LEVEL = 1056;
    }

    /// <summary>
    /// Player events in the 2000 block. PLAYER_OPERAT and PLAYER_VOICE_SAVE are received by
    /// PlayerManager; the others are broadcast by it.
    /// </summary>
    public class PLAY
    {
        /// <summary>
        /// 播放结束
        /// </summary>
        public const int PLAYER_END = 2001;
        /// <summary>
        /// 播放中
        /// </summary>
        public const int PLAYER_PLAY = 2002;
        /// <summary>
        /// 暂停播放
        /// </summary>
        public const int PLAYER_PAUSE = 2003;
        /// <summary>
        /// 停止播放
        /// </summary>
        public const int PLAYER_STOP = 2004;
        /// <summary>
        /// 歌曲暂停/恢复操作
        /// </summary>
        public const int PLAYER_OPERAT = 2005;
        /// <summary>
        /// 歌曲祥信息
        /// </summary>
        public const int PLAYER_DETAIL = 2006;
        /// <summary>
        /// URL加载错误
        /// </summary>
        public const int PLAYER_LOADED_ERROR = 2007;
        /// <summary>
        /// 播放加载中
        /// </summary>
        public const int PLAYER_LOADING = 2008;
        /// <summary>
        /// 加载播放完成
        /// </summary>
        public const int PLAYER_PLAYING = 2009;
        /// <summary>
        /// 未发现音频设备
        /// </summary>
        public const int PLAYER_NO_DEVICE = 2010;
        /// <summary>
        /// 启动录音
        /// </summary>
        public const int PLAYER_VOICE_SAVE = 2011;
    }
    /// <summary>
    /// Configuration and system events in the 4000 block.
    /// </summary>
    public class CONF
    {
        ///网络连接
        public const int CONF_NET_CONNECT = 4001;
        ///网络断开
        public const int CONF_NET_UNCONNECT = 4002;
        /// <summary>
        /// 配置阅读完成
        /// </summary>
        public const int CONF_INIT_DONE = 4005;
        /// <summary>
        /// 显示升级通知
        /// </summary>
        public const int CONF_NOTE_UPGRADE = 4009;
        /// <summary>
        /// 开始升级
        /// </summary>
        public const int CONF_START_UPGRADE = 4014;
        /// <summary>
        /// 鼠标钩子注册
        /// </summary>
        public const int CONF_HOOK_MOUSE = 4016;
        /// <summary>
        /// 键盘钩子注册
        /// </summary>
        public const int CONF_HOOK_KEYBOARD = 4017;
        /// <summary>
        /// 检查更新
        /// </summary>
        public const int CONF_CHECK_UPGRADE = 4018;
        /// <summary>
        /// 显示帮助
        /// </summary>
        public const int CONF_SHOW_HELP = 4019;
        /// <summary>
        /// 显示反馈
        /// </summary>
        public const int CONF_SHOW_FEEDBACK = 4020;
        /// <summary>
        /// 低电量
        /// </summary>
        public const int CONF_LOW_BATTERY = 4022;
        /// <summary>
        /// 显示主界面
        /// </summary>
        public const int CONF_SHOW_DESKTOP = 4023;
        /// <summary>
        /// 显示换肤
        /// </summary>
        public const int CONF_SHOW_SWITCH_HINT = 4024;
        /// <summary>
        /// 更新小爱密钥
        /// </summary>
        public const int CONF_UPDATE_XIAOAI_KEY = 4025;
        /// <summary>
        /// 获取与使用用的用户
        /// </summary>
        public const int GET_USER_INFO = 4026;
        /// <summary>
        /// 试用小爱token
        /// </summary>
        public const int TRY_USER_INFO = 4027;
        /// <summary>
        /// 切换使用g用户
        /// </summary>
        public const int SWITCH_USER_INFO = 4028;
        /// <summary>
        /// 重新加载技能
        /// </summary>
        public const int INIT_USER_SKILL = 4029;
        /// <summary>
        /// 重新加载快捷键
        /// </summary>
        public const int INIT_USER_SHORTCUT = 4030;
        /// <summary>
        /// 注册成功
        /// </summary>
        public const int CONF_HOOK_INIT_DONE = 4031;
        /// <summary>
        /// 重新浏览
        /// </summary>
        public const int REGET_USER_INFO = 4032;
    }

    /// <summary>
    /// Input-operation events in the 6000 block.
    /// </summary>
    public class OPT
    {
        /// <summary>
        /// 控制智能语音输入
        /// </summary>
        public const int OPT_ON_SUPPORT = 6002;
        /// <summary>
        /// 播控错误
        /// </summary>
        public const int OPT_CONTROL_ERRER = 6003;
        /// <summary>
        /// 输入操作提示
        /// </summary>
        public const int OPT_SHOW_MSG = 6004;
        /// <summary>
        /// 开始监听
        /// </summary>
        public const int OPT_ASR_LISTEN = 6005;
        /// <summary>
        /// 显示按键输入
        /// </summary>
        public const int OPT_SHOW_KEY = 6006;
        /// <summary>
        /// 追加输入内容
        /// </summary>
        public const int OPT_APPEND_RESULT = 6007;
    }
    /// <summary>
    /// UI events in the 7000 block. UI_USER_LOGOUT, UI_HIDE_TOAST and UI_EXIT_APP stop playback,
    /// and UI_XIAOAI_ISPLAY reapplies the mute setting.
    /// </summary>
    public class UI
    {
        /// <summary>
        /// 展示或隐藏用户二维码
        /// </summary>
        public const int UI_USER_CODE = 7001;
        /// <summary>
        /// 注销登录
        /// </summary>
        public const int UI_USER_LOGOUT = 7002;
        /// <summary>
        /// 技能点击
        /// </summary>
        public const int UI_SKILL_CLICK = 7003;
        /// <summary>
        /// 初始化技能列表
        /// </summary>
        public const int UI_INIT_XIAOAI = 7008;
        /// <summary>
        /// 自定义按键
        /// </summary>
        public const int UI_CUSTOM_KEY = 7009;
        /// <summary>
        /// 升级完成
        /// </summary>
        public const int UI_UPGREAD_DONE = 7010;
        /// <summary>
        /// 开始升级
        /// </summary>
        public const int UI_UPGREAD_START = 7011;
        /// <summary>
        /// 隐藏toast
        /// </summary>
        public const int UI_HIDE_TOAST = 7012;
        /// <summary>
        /// 显示图标
        /// </summary>
        public const int UI_SHOW_ICON = 7013;
        /// <summary>
        /// 显示主界面
        /// </summary>
        public const int UI_MAIN_PAGE = 7014;
        /// <summary>
        /// 小爱播放状态
        /// </summary>
        public const int UI_XIAOAI_ISPLAY = 7015;
        /// <summary>
        /// 显示登录界面
        /// </summary>
        public const int UI_LOGIN_OPEN = 7016;
        /// <summary>
        /// 划词翻译
        /// </summary>
        public const int CALL_TRANSLATE_INPUT = 7017;
        /// <summary>
        /// 设置全屏模式
        /// </summary>
        public const int SYSTEM_FULLSCREEN_CHINGE = 7018;
        /// <summary>
        /// 截屏
        /// </summary>
        public const int UI_XIAOAI_PRTSC_KEY = 7019;
        /// <summary>
        /// 快捷键测试
        /// </summary>
        public const int UI_WARING_TEST_SHOW = 7020;
        /// <summary>
        /// 快捷键测试带延时
        /// </summary>
        public const int UI_WARING_TEST_SHOW_WITE = 7021;
        /// <summary>
        /// 快捷键测试结束
        /// </summary>
        public const int UI_WARING_TEST_HIDE = 7022;
        /// <summary>
        /// 退出程序
        /// </summary>
        public const int UI_EXIT_APP = 7023;
        /// <summary>
        /// 定位窗口
        /// </summary>
        public const int UI_XIAOAI_LOCATION = 7024;
        /// <summary>
        /// 获取应用状态
        /// </summary>
        public const int UI_APP_STATUS = 7025;
    }

    /// <summary>
    /// Shortcut, clipboard and screenshot events, mostly in the 8000 block. CLIPBOARD_MONITOR_PAUSE
    /// carries true to pause and false to resume.
    /// </summary>
    public class SHORTCUT
    {
        /// <summary>
        /// 编辑能力
        /// </summary>
        public const int SHORTCUT_EDIT_PLAN = 8002;
        /// <summary>
        /// 删除能力
        /// </summary>
        public const int SHORTCUT_DEL_PLAN = 8003;
        /// <summary>
        /// 启动截图工具
        /// </summary>
        public const int PRTSC_SHOW = 8004;
        /// <summary>
        /// 划词翻译
        /// </summary>
        public const int SHORTCUT_TRANSLATE = 8005;
        /// <summary>
        /// 快捷键打开粘贴板
        /// </summary>
        public const int SHORTCUT_OPEN_CLIPBOARD = 8007;
        /// <summary>
        /// 删除快捷键
        /// </summary>
        public const int SHORTCUT_DEL_SHORTCUT = 808;
        /// <summary>
        /// 显示能力结果窗口
        /// </summary>
        public const int SHORTCUT_WINDOW_SHOW = 8009;
        /// <summary>
        /// 粘贴到输入框
        /// </summary>
        public const int CLIPBOARD_PASTE_TO_INPUT = 8010;
        /// <summary>
        /// 改变粘贴板监听状态
        /// </summary>
        public const int CLIPBOARD_MONITOR_PAUSE = 8011;
        /// <summary>
        /// 隐藏左侧按钮
        /// </summary>
        public const int LEFT_BUTTON_HIDE = 8012;
        /// <summary>
        /// 鼠标靠近屏幕边缘显示能力界面
        /// </summary>
        public const int SHORTCUT_WINDOW_SHOW_BY_MOVING = 8013;
        /// <summary>
        /// 显示粘贴板窗口
        /// </summary>
        public const int CLIPBOARD_SHOW = 8014;
        /// <summary>
        /// Not referenced in the code shown here.
        /// </summary>
        public const int END_SHORTCUT_TOAST = 8015;
        /// <summary>
        /// 搜索文本(右键)
        /// </summary>
        public const int SHORTCUT_SEARCH = 8016;
        /// <summary>
        /// ocr识别错误
        /// </summary>
        public const int OCR_ERROR = 8017;
        /// <summary>
        /// 快捷键打开OCR界面
        /// </summary>
        public const int PRTSC_OCR = 8018;
        /// <summary>
        /// 截屏设置快捷键
        /// </summary>
        public const int SCREENSHOT_SET_SHORTCUT_KEY = 8019;
        /// <summary>
        /// 截屏模式下监听Esc
        /// </summary>
        public const int SCREENSHOT_HOTKEY_ESC = 8020;
        /// <summary>
        /// 截屏模式下监听删除
        /// </summary>
        public const int SCREENSHOT_HOTKEY_DEL = 8021;
        /// <summary>
        /// 截屏状态检查
        /// </summary>
        public const int SHORTCUT_PRTSC_STATE = 8022;
        /// <summary>
        /// 显示ocr界面
        /// </summary>
        public const int OCR_SHOW = 8023;
        /// <summary>
        /// 截屏工具隐藏
        /// </summary>
        public const int PRTSC_HIDE = 8024;
    }

}
