/*
 * Runs a debug window that shows the app's log and echoes its broadcast events. Lines raised by
 * App.loger.onLog are queued in datablk, and a worker thread appends them to LogPan on the UI
 * dispatcher. Each App.onRadioBroadcast event goes to onEvent, which writes its name and payload
 * to App.Debug. BtnClick turns menu clicks into App.radioEvent calls, file or folder dialogs, or
 * worker threads for a local upgrade and a repeating download probe. The constructor taking a
 * ConfManager starts hidden and echoes events; the parameterless one shows the window and creates
 * a DbugManager, whose presence mutes onEvent and makes closing the window end the process.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace taldevo
{
    /// <summary>
    /// DBUG.xaml 的交互逻辑
    /// </summary>
    public partial class DBUG : Window
    {
        /// <summary>
        /// Static, so one print switch is shared by every DBUG instance. Loger_onLog reads it on
        /// whatever thread raises the log; the constructors set it from PRINT.IsChecked and the
        /// "是否打印" menu item updates it. Lines raised while it is false are dropped, not held for
        /// later.
        /// </summary>
        private static bool isPrint;
        /// <summary>
        /// Queue between Loger_onLog (producer, any thread) and DataHandle (single consumer
        /// thread). It must exist before the consumer thread starts and before the log handler is
        /// subscribed, which both constructors arrange.
        /// </summary>
        private BlockingCollection<string> datablk;
        /// <summary>
        /// Set only by the parameterless constructor. A non-null value switches the window into its
        /// standalone mode: onEvent ignores all events, "保存音频" works, and closing the window kills
        /// the process.
        /// </summary>
        private DbugManager Dbug;

        private ConfManager CFM;
        /// <summary>
        /// Assigned only in the ConfManager constructor. onEvent reads it for CONF_LOW_BATTERY,
        /// which is reached only in that mode because onEvent returns early whenever Dbug is set.
        /// </summary>
        public DeviceManager DM;

        /// <summary>
        /// Toggled by the "ota测试" menu item; startCheck's loop tests it only after each download
        /// and its 180-second sleep, so clearing it stops the loop within about three minutes.
        /// </summary>
        private bool isToaTest;
        /// <summary>
        /// Last OTA progress written for event 211, so a run of identical progress reports is
        /// logged once. It starts at 0, so a first report of progress 0 is not logged.
        /// </summary>
        private int lastProgress;
        /// <summary>
        /// Holds the value returned by ASC_Decoder_Init in initASC.
        /// </summary>
        private short opusSize;

        /// <summary>
        /// Native entry points in asc_lib.dll, using the Cdecl convention. Declarations must match
        /// the native exports exactly; the DLL is resolved on the first call, so a missing DLL or
        /// entry point surfaces as an exception inside initASC, where it is caught.
        /// </summary>
        [DllImport("asc_lib.dll", EntryPoint = "ASC_Decoder_Init", CallingConvention = CallingConvention.Cdecl)]
        private static extern short ASC_Decoder_Init(
          short code);

        /// <summary>
        /// Takes two shorts named agc and ns; initASC passes 0 and 1.
        /// </summary>
        [DllImport("asc_lib.dll", EntryPoint = "ASC_Set_Parameter", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ASC_Set_Parameter(
          short agc,
          short ns);

        /// <summary>
        /// The byte arrays are marshaled as pointers to their first elements, so the native side
        /// learns the data size only from len, not from the arrays themselves.
        /// </summary>
        [DllImport("asc_lib.dll", EntryPoint = "ASC_Decoder", CallingConvention = CallingConvention.Cdecl)]
        private static extern short ASC_Decoder(
          byte[] src,
          byte[] ret,
          short len,
          short code);

        /// <summary>
        /// Constructor for use inside the running app: the window starts hidden and echoes
        /// broadcast events. InitializeComponent must come first because Hide and PRINT need the
        /// XAML-built objects. datablk is created before the consumer thread starts and before the
        /// log handler is attached, so neither sees a null queue.
        /// </summary>
        public DBUG(ConfManager CFM)
        {
            this.CFM = CFM;
            this.DM = DeviceManager.Entity();

            InitializeComponent();

            Hide();

            isPrint = PRINT.IsChecked;
            datablk = new BlockingCollection<string>();
            new Thread(new ThreadStart(this.DataHandle)).Start();

            // Subscribes to broadcasts while Dbug is still null, so onEvent logs every event it
            // recognizes.
            App.onRadioBroadcast += onEvent;
            App.loger.onLog += new Loger.OnLog(Loger_onLog);

            // Enabled turns off the listed debug menu items; here that happens only when the app
            // is not in debug mode and logging is on.
            if (!App.isDebug && App.log)
            {
                Enabled();
            }

            // Native decoder setup runs last; any failure there is swallowed and does not stop
            // construction.
            initASC();
        }

        /// <summary>
        /// Standalone constructor: shows the window at once and creates a DbugManager. Because
        /// debug is fixed to true, Enabled always runs here and the debug menu items are always
        /// disabled. Dbug is assigned before onEvent is subscribed, so every broadcast reaching
        /// this instance returns at once.
        /// </summary>
        public DBUG()
        {
            InitializeComponent();

            Show();

            isPrint = PRINT.IsChecked;
            bool debug = true;
            Dbug = new DbugManager(this,debug);

            if (debug || App.log)
            {
                Enabled();
            }

            datablk = new BlockingCollection<string>();

            new Thread(new ThreadStart(this.DataHandle)).Start();

            App.loger.onLog += new Loger.OnLog(Loger_onLog);
            App.onRadioBroadcast += onEvent;

            // The ASR_TEST control is made visible only in this standalone mode.
            ASR_TEST.Visibility = System.Windows.Visibility.Visible;

            initASC();
        }
        


        /// <summary>
        /// Called on the logging thread for each line; it only queues the line so the caller never
        /// waits on the UI. The empty catch drops a line if the collection no longer accepts
        /// additions, since BlockingCollection.Add throws once adding is marked complete.
        /// </summary>
        private void Loger_onLog(string log)
        {
            if (!isPrint) return;
            try
            {
                datablk.Add(log);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Disables the upgrade, OTA, test, clear-config and MAC menu items; nothing in this class
        /// enables them again.
        /// </summary>
        private void Enabled()
        {
            UPGREAD.IsEnabled = false;
            otaTest.IsEnabled = false;
            BIAODIAN.IsEnabled = false;
            YINPIN.IsEnabled = false;
            CLEARCONF.IsEnabled = false;
            MOUSEBAND.IsEnabled = false;
            VIDEOTEST.IsEnabled = false;
            TESTBTN.IsEnabled = false;
            GETMAC.IsEnabled = false;
        }

        /// <summary>
        /// Single consumer loop for datablk. TryTake with a timeout of -1 blocks until a line
        /// arrives or the collection is completed, in which case str stays null and nothing is
        /// shown. Dispatcher.Invoke is synchronous, so the worker waits while the UI thread runs
        /// the append at SystemIdle priority; at most one line is in flight and the queue grows
        /// while the UI is busy.
        /// </summary>
        private void DataHandle()
        {
            while (!datablk.IsAddingCompleted)
            {
                string str;
                datablk.TryTake(out str, -1);
 
                if (str != null)
                {
                    Dispatcher.Invoke(() =>
                    {
                        // Caps the text box size. With lines starting at 0, calls seeing 0 through
                        // 1000 append (1001 lines); the call seeing 1001 resets the counter and
                        // replaces the whole text with that line, so the pane is cleared about
                        // every 1002 lines. That branch does not scroll.
                        if (lines++ > 1000)
                        {
                            lines = 0;
                            LogPan.Text = str;
                        }
                        else
                        {
                            LogPan.AppendText(str);
                            logscrol.ScrollToBottom();
                        }
                    }, DispatcherPriority.SystemIdle);
                }
            }
        }

        /// <summary>
        /// Marshals the title change to the UI thread, so it can be called from any thread; Invoke
        /// blocks the caller until the UI thread has run it.
        /// </summary>
        public void setTitle(string title)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
           {
               this.Title = title;
           }));
        }

        /// <summary>
        /// Counts lines appended since the last reset; it is only touched inside dispatcher
        /// callbacks, so it is read and written on the UI thread alone.
        /// </summary>
        private uint lines = 0;
        /// <summary>
        /// Handler for every App broadcast; in the hosted mode it only writes the event's name and
        /// payload to App.Debug and changes no state except lastProgress. Events without a matching
        /// case are ignored, as there is no default branch. C# requires every case label to be a
        /// distinct constant, so no EventObject constant used here may equal any of the numeric
        /// literals.
        /// </summary>
        public void onEvent(int evt , object obj)
        {
            // Standalone mode (Dbug set) ignores all broadcasts.
            if (Dbug != null) return;

            switch (evt)
            {
                case EventObject.APP_ASK_CONNECT: //请求连接
                    App.Debug("EVENT:APP_ASK_CONNECT OBJ:" + obj);
                    break;
                case EventObject.APP_EXIT: //退出app
                    App.Debug("EVENT:APP_EXIT OBJ:" + obj);
                    break;
                case EventObject.APP_ASK_AIDEO: //开始语音
                    App.Debug("EVENT:APP_ASK_AIDEO OBJ:" + obj);
                    break;
                case EventObject.APP_CLOSE_AIDEO: //停止语音
                    App.Debug("EVENT:APP_CLOSE_AIDEO OBJ:" + obj);
                    break;
                case EventObject.APP_HARDBEAT_ASK: // 请求心跳
                    App.Debug("EVENT:APP_HARDBEAT_ASK OBJ:" + obj);
                    break;
                case EventObject.APP_DEVICES_INFO: // 获取设备信息
                    App.Debug("EVENT:APP_DEVICES_INFO OBJ:" + obj);
                    break;
                case EventObject.APP_SET_DPI: // 设置dpi
                    App.Debug("EVENT:APP_SET_DPI OBJ:" + obj);
                    break;
                // The 80000–84000 and 90000–90002 labels are raw numbers; the log text supplies
                // the name printed for each.
                case 80000:// 灵敏度提示
                    App.Debug("EVENT:APP_DPI_HINT OBJ:" + obj);
                    break;
                case 80800:
                    App.Debug("EVENT:APP_SET_DPI_800 OBJ:" + obj);
                    break;
                case 81000:
                    App.Debug("EVENT:APP_SET_DPI_1000 OBJ:" + obj);
                    break;
                case 81200:
                    App.Debug("EVENT:APP_SET_DPI_1200 OBJ:" + obj);
                    break;
                case 81400:
                    App.Debug("EVENT:APP_SET_DPI_1400 OBJ:" + obj);
                    break;
                case 81600:
                    App.Debug("EVENT:APP_SET_DPI_1600 OBJ:" + obj);
                    break;
                case 81800:
                    App.Debug("EVENT:APP_SET_DPI_1800 OBJ:" + obj);
                    break;
                case 82000:
                    App.Debug("EVENT:APP_SET_DPI_2000 OBJ:" + obj);
                    break;
                case 82200:
                    App.Debug("EVENT:APP_SET_DPI_2200 OBJ:" + obj);
                    break;
                case 82400:
                    App.Debug("EVENT:APP_SET_DPI_2400 OBJ:" + obj);
                    break;
                case 82600:
                    App.Debug("EVENT:APP_SET_DPI_2600 OBJ:" + obj);
                    break;
                case 82800:
                    App.Debug("EVENT:APP_SET_DPI_2800 OBJ:" + obj);
                    break;
                case 83000:
                    App.Debug("EVENT:APP_SET_DPI_3000 OBJ:" + obj);
                    break;
                case 83200:
                    App.Debug("EVENT:APP_SET_DPI_3200 OBJ:" + obj);
                    break;
                case 83400:
                    App.Debug("EVENT:APP_SET_DPI_3400 OBJ:" + obj);
                    break;
                case 83600:
                    App.Debug("EVENT:APP_SET_DPI_3600 OBJ:" + obj);
                    break;
                case 83800:
                    App.Debug("EVENT:APP_SET_DPI_3800 OBJ:" + obj);
                    break;
                case 84000:
                    App.Debug("EVENT:APP_SET_DPI_4000 OBJ:" + obj);
                    break;
                case 90000:
                    App.Debug("EVENT:APP_DPI_TEST_ON OBJ:" + obj);
                    break;
                case 90001:
                    App.Debug("EVENT:APP_DPI_TEST_OFF OBJ:" + obj);
                    break;
                case 90002:
                    App.Debug("EVENT:APP_DPI_MIC_ON OBJ:" + obj);
                    break;
                case EventObject.APP_OTA_MOUSE: // 升级鼠标
                    App.Debug("EVENT:APP_OTA_MOUSE OBJ:" + obj);
                    break;
                case EventObject.APP_OTA_DONGLE: // 升级接收器
                    App.Debug("EVENT:APP_OTA_DONGLE OBJ:" + obj);
                    break;
                // obj must be a BtEvent here; any other payload type makes the cast throw.
                // Example: progress reports 5, 5, 6 log "升级:5_…" and "升级:6_…" once each, because
                // the repeated 5 matches lastProgress.
                case 211:
                    BtEvent e = (BtEvent)obj;
                     if(e.progress != lastProgress)
                    {
                        lastProgress = e.progress;
                        App.Debug("升级:" + e.progress + "_" + e.status);
                    }
                    break;
                case 210:
                    App.Debug("EVENT:MOUSE_OTA_ERROR OBJ:" + obj);
                    break;
                case EventObject.APP_DONGLE_INFO: // 获取信息
                    App.Debug("EVENT:APP_DONGLE_INFO OBJ:" + obj);
                    break;
                case EventObject.APP_DONGLE_BOND: // 绑定
                    App.Debug("EVENT:APP_DONGLE_BOND OBJ:" + obj);
                    break;
                case EventObject.APP_DONGLE_UNBOND: // 解绑
                    App.Debug("EVENT:APP_DONGLE_UNBOND OBJ:" + obj);
                    break;
                case EventObject.APP_KEY_INFO: // 获取按键信息
                    App.Debug("EVENT:APP_KEY_INFO OBJ:" + obj);
                    break;
                case EventObject.APP_KEY_SET: // 设置按键
                    App.Debug("EVENT:APP_KEY_SET OBJ:" + obj);
                    break;
                case EventObject.APP_MIC_UNENABLE:
                    App.Debug("EVENT:APP_MIC_UNENABLE OBJ:" + obj);
                    break;
                case EventObject.APP_PC_SLEEP:
                    App.Debug("EVENT:APP_PC_SLEEP OBJ:" + obj);
                    break;
                case EventObject.APP_PC_RESUME:
                    App.Debug("EVENT:APP_PC_RESUME OBJ:" + obj);
                    break;
                case EventObject.DBUG_LOG_LEVEL: // 设置log等级
                    App.Debug("EVENT:DBUG_LOG_LEVEL OBJ:" + obj);
                    break;
                case 101:
                    App.Debug("EVENT:MOUSE_START_DONGLE OBJ:" + obj);
                    break;
                case 102:
                    App.Debug("EVENT:MOUSE_START_BLE OBJ:" + obj);
                    break;
                case EventObject.MOUSE_SLEEP: // 进入睡眠
                    App.Debug("EVENT:MOUSE_SLEEP OBJ:" + obj);
                    break;
                case 104: 
                    App.Debug("EVENT:MOUSE_HARDBEAT_ANSWER OBJ:" + obj);
                    break;
                case 105: //语音故障
                    App.Debug("EVENT:MOUSE_AIDEO_ERROR OBJ:" + obj);
                    break;
                case 106: // 语音主包成功
                    App.Debug("EVENT:MOUSE_AIDEO_START OBJ:" + obj);
                    break;
                case 107: // 语音包接收完成
                    App.Debug("EVENT:MOUSE_AIDEO_STOP OBJ:" + obj);
                    break;
                case 108: // 鼠标参数
                    App.Debug("EVENT:MOUSE_INFO_MAC OBJ:" + obj);
                    break;
                case 109: // 鼠标参数
                    App.Debug("EVENT:MOUSE_INFO_SN OBJ:" + obj);
                    break;
                case 110: // 鼠标参数
                    App.Debug("EVENT:MOUSE_INFO_KEYID OBJ:" + obj);
                    break;
                case 113: // 鼠标参数
                    App.Debug("EVENT:MOUSE_INFO_BATTERY OBJ:" + obj);
                    break;
                case EventObject.MOUSE_KEY_TRANSLATE: 
                    App.Debug("EVENT:MOUSE_KEY_TRANSLATE OBJ:" + obj);
                    break;
                case 202:
                    App.Debug("EVENT:MOUSE_KEY_TRANSLATE_L OBJ:" + obj);
                    break;
                case EventObject.MOUSE_KEY_ABLE:
                    App.Debug("EVENT:MOUSE_KEY_ABLE OBJ:" + obj);
                    break;
                case 204:
                    App.Debug("EVENT:MOUSE_KEY_ABLE_L OBJ:" + obj);
                    break;
                case EventObject.MOUSE_KEY_LEFT: // 鼠标左键唤醒语音
                    App.Debug("EVENT:MOUSE_KEY_LEFT OBJ:" + obj);
                    break;
                case EventObject.MOUSE_KEY_RIGHT:
                    App.Debug("EVENT:MOUSE_KEY_RIGHT OBJ:" + obj);
                    break;
                case 212:
                    App.Debug("EVENT:MOUSE_KEY_PAIR OBJ:" + obj);
                    break;
                case 213:
                    App.Debug("EVENT:MOUSE_KEY_PAIR_L OBJ:" + obj);
                    break;
                case 301:
                    App.Debug("EVENT:DONGLE_BOND_STATE OBJ:" + obj);
                    break;
                case EventObject.DEV_UNCONECT:
                    App.Debug("EVENT:DEV_UNCONECT OBJ:" + obj);
                    break;
                case EventObject.DEV_FIND_DEVICE:
                    App.Debug("EVENT:DEV_FIND_DEVICE OBJ:" + obj);
                    break;
                case EventObject.DEV_CONNECT_DONGLE:
                    App.Debug("EVENT:DEV_CONNECT_DONGLE OBJ:" + obj);
                    break;
                case EventObject.DEV_CONNECT_BLE:
                    App.Debug("EVENT:DEV_CONNECT_BLE OBJ:" + obj);
                    break;
                case EventObject.ASR_STRAT_NLPTTS: // 开始语义解析和回答
                    App.Debug("EVENT:ASR_STRAT_NLPTTS OBJ:" + obj);
                    break;
                case EventObject.ASR_VOICE_SKILL: // 技能
                    App.Debug("EVENT:ASR_VOICE_SKILL OBJ:" + obj);
                    break;
                case EventObject.ASR_VOICE_INPUT: // 相应语音内容
                    App.Debug("EVENT:ASR_VOICE_INPUT OBJ:" + obj);
                    break;
                case EventObject.ASR_TRANSLATE_INPUT:
                    App.Debug("EVENT:ASR_TRANSLATE_INPUT OBJ:" + obj);
                    break;
                case EventObject.ASR_ASR_FINISH: //ASR完成
                    App.Debug("EVENT:ASR_ASR_FINISH OBJ:" + obj);
                    break;
                case EventObject.ASR_ASR_LISTEN: //开始聆听
                    App.Debug("EVENT:ASR_ASR_LISTEN OBJ:" + obj);
                    break;
                case EventObject.ASR_ASR_LINKING:// 开始语音连接
                    App.Debug("EVENT:ASR_ASR_LINKING OBJ:" + obj);
                    break;
                case EventObject.ASR_ASR_THINK:// 语音回答中
                    App.Debug("EVENT:ASR_ASR_THINK OBJ:" + obj);
                    break;
                case EventObject.ASR_ASR_READY:// 语音准备完成
                    App.Debug("EVENT:ASR_ASR_READY OBJ:" + obj);
                    break;
                case EventObject.ASR_ASR_OVER:
                    App.Debug("EVENT:ASR_ASR_OVER OBJ:" + obj);
                    break;
                case EventObject.ASR_OAUTH_ERRER:
                    App.Debug("EVENT:ASR_OAUTH_ERRER OBJ:" + obj);
                    break;
                case EventObject.ASR_NLP_ERRER:// 语音解析错误
                    App.Debug("EVENT:ASR_NLP_ERRER OBJ:" + obj);
                    break;
                case EventObject.ASR_INPUT_FINISH:// 输入音频结束
                    App.Debug("EVENT:ASR_INPUT_FINISH OBJ:" + obj);
                    break;
                case EventObject.ASR_INPUT_TIMEOUT: // 输入音频超时
                    App.Debug("EVENT:ASR_INPUT_TIMEOUT OBJ:" + obj);
                    break;
                case EventObject.ASR_USER_LOGIN: // 账户登录
                    App.Debug("EVENT:ASR_USER_LOGIN OBJ:" + obj);
                    break;
                case EventObject.ASR_NOT_LOGIN:// 账户未登录
                    App.Debug("EVENT:ASR_NOT_LOGIN OBJ:" + obj);
                    break;
                case EventObject.ASR_PLAY_URL:
                    App.Debug("EVENT:ASR_PLAY_URL OBJ:" + obj);
                    break;
                case EventObject.ASR_ANSWER: // 技能返回的语句
                    App.Debug("EVENT:ASR_ANSWER OBJ:" + obj);
                    break;
                case EventObject.ASR_PAGEVIEW: // 推送html
                    App.Debug("EVENT:ASR_PAGEVIEW OBJ:" + obj);
                    break;
                case EventObject.ASR_COMMAND: // command
                    App.Debug("EVENT:ASR_COMMAND OBJ:" + obj);
                    break;
                case EventObject.ASR_DISPLAY_TOAST: // 显示toast
                    App.Debug("EVENT:ASR_DISPLAY_TOAST OBJ:" + obj);
                    break;
                case EventObject.ASR_EXPECT_SPEECH:
                    App.Debug("EVENT:ASR_EXPECT_SPEECH OBJ:" + obj);
                    break;
                case EventObject.ASR_SHOW_HELPTEXT:// 显示demo
                    App.Debug("EVENT:ASR_SHOW_HELPTEXT OBJ:" + obj);
                    break;
                case EventObject.ASR_HIDE_TOAST:
                    App.Debug("EVENT:ASR_HIDE_TOAST OBJ:" + obj);
                    break;
                case EventObject.ASR_MIC_TIMEOUT:
                    App.Debug("EVENT:ASR_MIC_TIMEOUT OBJ:" + obj);
                    break;
                case EventObject.ASR_COMMAND_SEARCH:
                    App.Debug("EVENT:ASR_COMMAND_SEARCH OBJ:" + obj);
                    break;
                case EventObject.PLAYER_END:// 语音播报结束
                    App.Debug("EVENT:PLAYER_END OBJ:" + obj);
                    break;
                case EventObject.PLAYER_PLAY:// 语音播报开始播放
                    App.Debug("EVENT:PLAYER_PLAY OBJ:" + obj);
                    break;
                case EventObject.PLAYER_PAUSE:// 暂停
                    App.Debug("EVENT:PLAYER_PAUSE OBJ:" + obj);
                    break;
                case EventObject.PLAYER_STOP://停止
                    App.Debug("EVENT:PLAYER_STOP OBJ:" + obj);
                    break;
                case EventObject.PLAYER_OPERAT: // 操作
                    App.Debug("EVENT:PLAYER_OPERAT OBJ:" + obj);
                    break;
                case EventObject.CONF_NET_CONNECT: // 网络已连接
                    App.Debug("EVENT:CONF_NET_CONNECT OBJ:" + obj);
                    break;
                case EventObject.CONF_NET_UNCONNECT: // 网络断开
                    App.Debug("EVENT:CONF_NET_UNCONNECT OBJ:" + obj);
                    break;
                case EventObject.CONF_INIT_DONE:
                    App.Debug("EVENT:CONF_INIT_DONE OBJ:" + obj);
                    break;
                case EventObject.CONF_NOTE_UPGRADE: // 自动升级提示
                    App.Debug("EVENT:CONF_NOTE_UPGRADE OBJ:" + obj);
                    break;
                case EventObject.CONF_START_UPGRADE: // 开始升级
                    App.Debug("EVENT:CONF_START_UPGRADE OBJ:" + obj);
                    break;
                case EventObject.CONF_HOOK_MOUSE: // 劫持鼠标
                    App.Debug("EVENT:CONF_HOOK_MOUSE OBJ:" + obj);
                    break;
                case EventObject.CONF_HOOK_KEYBOARD: // 劫持键盘
                    App.Debug("EVENT:CONF_HOOK_KEYBOARD OBJ:" + obj);
                    break;
                case EventObject.CONF_CHECK_UPGRADE: // 检查升级
                    App.Debug("EVENT:CONF_CHECK_UPGRADE OBJ:" + obj);
                    break;
                case EventObject.CONF_SHOW_HELP:
                    App.Debug("EVENT:CONF_SHOW_HELP OBJ:" + obj);
                    break;
                case EventObject.CONF_SHOW_FEEDBACK: // 提交反馈
                    App.Debug("EVENT:CONF_SHOW_FEEDBACK OBJ:" + obj);
                    break;
                case EventObject.CONF_SHOW_DESKTOP: // 屏幕快照
                    App.Debug("EVENT:CONF_SHOW_DESKTOP OBJ:" + obj);
                    break;
                case EventObject.CONF_LOW_BATTERY: // 是否低电提示
                    // Logs the mouse's isNote() result instead of obj; DM is non-null here because
                    // only the ConfManager constructor subscribes with Dbug left null.
                    App.Debug("EVENT:CONF_LOW_BATTERY OBJ:" + DM.Mouse.isNote());
                    break;
                case EventObject.OPT_ON_SUPPORT: // 点击通话小助手支持下载
                    App.Debug("EVENT:OPT_ON_SUPPORT OBJ:" + obj);
                    break;
                case EventObject.OPT_CONTROL_ERRER: // 这个电脑不支持help小爱
                    App.Debug("EVENT:OPT_CONTROL_ERRER OBJ:" + obj);
                    break;
                case EventObject.OPT_SHOW_MSG:
                    App.Debug("EVENT:OPT_SHOW_MSG OBJ:" + obj);
                    break;
                case EventObject.OPT_ASR_LISTEN: // 开始语音监听
                    App.Debug("EVENT:OPT_ASR_LISTEN OBJ:" + obj);
                    break;
                case EventObject.OPT_SHOW_KEY: // 显示code字符串
                    App.Debug("EVENT:OPT_SHOW_KEY OBJ:" + obj);
                    break;
                case EventObject.OPT_APPEND_RESULT:
                    App.Debug("EVENT:OPT_APPEND_RESULT OBJ:" + obj);
                    break;
                case EventObject.UI_USER_CODE: //ui界面生成code
                    App.Debug("EVENT:UI_USER_CODE OBJ:" + obj);
                    break;
                case EventObject.UI_USER_LOGOUT: // ui界面注销
                    App.Debug("EVENT:UI_USER_LOGOUT OBJ:" + obj);
                    break;
                case EventObject.UI_SKILL_CLICK: // ui界面技能菜单
                    App.Debug("EVENT:UI_SKILL_CLICK OBJ:" + obj);
                    break;
                case EventObject.UI_INIT_XIAOAI: // 初始化小爱
                    App.Debug("EVENT:UI_INIT_XIAOAI OBJ:" + obj);
                    break;
                case EventObject.UI_UPGREAD_START: // 通知ui界面开始升级
                    App.Debug("EVENT:UI_UPGREAD_START OBJ:" + obj);
                    break;
                case EventObject.UI_HIDE_TOAST: // 隐藏toast
                    App.Debug("EVENT:UI_HIDE_TOAST OBJ:" + obj);
                    break;
                case EventObject.UI_LOGIN_OPEN: // 划开登录窗口
                    App.Debug("EVENT:UI_LOGIN_OPEN OBJ:" + obj);
                    break;
                case EventObject.UI_MAIN_PAGE: // 通知UI打开主页
                    App.Debug("EVENT:UI_MAIN_PAGE OBJ:" + obj);
                    break;
                case EventObject.UI_APP_STATUS: // 应用状态发生变化
                    App.Debug("EVENT:UI.UI_APP_STATUS:" + obj);
                    break;
                case EventObject.HID_MOUSE_KEY_MIDDLE: // 鼠标中键
                    App.Debug("EVENT:HID.MOUSE_KEY_MIDDLE:" + obj);
                    break;
                case EventObject.ASR_FIND_MIC:
                    App.Debug("EVENT:ASR_FIND_MIC OBJ:" + obj);
                    break;
                case EventObject.ASR_CHECK_MIC:
                    App.Debug("EVENT:ASR_CHECK_MIC OBJ:" + obj);
                    break;
                case EventObject.PLAYER_LOADED_ERROR: //loading 错误
                    App.Debug("EVENT:PLAYER_LOADED_ERROR OBJ:" + obj);
                    break;
                case EventObject.PLAYER_LOADING: //loading 完成
                    App.Debug("EVENT:PLAYER_LOADING OBJ:" + obj);
                    break;
                case EventObject.PLAYER_PLAYING:
                    App.Debug("EVENT:PLAYER_PLAYING OBJ:" + obj);
                    break;
                case EventObject.SHORTCUT_DEL_SHORTCUT: // 快捷指令---删除
                    App.Debug("EVENT:SHORTCUT.SHORTCUT_DEL_SHORTCUT OBJ:" + obj);
                    break;
                case EventObject.SHORTCUT_WINDOW_SHOW: // 显示快捷键设置窗口
                    // This case prints the label without the payload.
                    App.Debug("EVENT:SHORTCUT_WINDOW_SHOW OBJ:");
                    break;
                case EventObject.PRTSC_OCR: // 截屏OCR
                    App.Debug("EVENT:SHORTCUT.PRTSC_OCR:" + obj);
                    break;
                case EventObject.PRTSC_SHOW: // 截屏ui
                    App.Debug("EVENT:SHORTCUT.PRTSC_SHOW:" + obj);
                    break;
                // Event 7023 is logged through App.Info rather than App.Debug.
                case 7023:
                    App.Info("Exit....");
                    break;
            }
        }


        /// <summary>
        /// Shared click handler for the debug MenuItems. sender must be a MenuItem and its Header a
        /// string; other types make the casts throw, while a null header is skipped. Actions are
        /// chosen by header text, so renaming a header in the XAML silently detaches it from its
        /// case here.
        /// </summary>
        private void BtnClick(object sender,RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            string itemName = (string)item.Header;


            if (itemName != null)
            {
                switch (itemName)
                {
                    case "本地OTA":
                        // File checks and the upgrade broadcast run on a new thread so the UI
                        // thread is not held while they run.
                        new Thread(new ThreadStart(this.StartUpgread)).Start();
                        break;
                    case "鼠标OTA":
                    case "接收器OTA":
                        // Passes the header on so SearchFill can pick the mouse or dongle OTA
                        // event after a file is chosen.
                        SearchFill((string)item.Header);
                        break;
                    case "LOG_LEVEL_ERROR":
                        // Levels map to 0 = error, 1 = warn, 2 = info, 3 = debug; the ASR_LEVEL
                        // items send the same numbers with event 1056.
                        App.radioEvent(EventObject.DBUG_LOG_LEVEL, 0);
                        break;
                    case "LOG_LEVEL_WARN":
                        App.radioEvent(EventObject.DBUG_LOG_LEVEL, 1);
                        break;
                    case "LOG_LEVEL_INFO":
                        App.radioEvent(EventObject.DBUG_LOG_LEVEL, 2);
                        break;
                    case "LOG_LEVEL_DEBUG":
                        App.radioEvent(EventObject.DBUG_LOG_LEVEL, 3);
                        break;
                    case "ASR_LEVEL_ERROR":
                        App.radioEvent(1056, 0);
                        break;
                    case "ASR_LEVEL_WARN":
                        App.radioEvent(1056, 1);
                        break;
                    case "ASR_LEVEL_INFO":
                        App.radioEvent(1056, 2);
                        break;
                    case "ASR_LEVEL_DEBUG":
                        App.radioEvent(1056, 3);
                        break;
                    case "保存音频":
                        // Audio saving needs the DbugManager, so it does nothing in the hosted
                        // mode. Checking opens a folder dialog; unchecking turns saving off with
                        // no path.
                        if (Dbug != null)
                        {
                            if (item.IsChecked)
                            {
                                SearchDir((string)item.Header);
                            }
                            else
                            {
                                Dbug.setSaveState(false, null);
                            }
                        }
                        break;
                    case "是否打印":
                        // isPrint is static, so this switch affects every DBUG instance at once.
                        isPrint = item.IsChecked;
                        break;
                    case "清除配置":
                        // Deletes the contents of App.dataPath when it exists, then calls
                        // App.release() either way; any exception is swallowed, so a partial
                        // deletion shows no message.
                        try
                        {
                            if(System.IO.Directory.Exists(App.dataPath))
                            {
                                Utils.ClearDir(App.dataPath);
                            }

                            App.release();
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    case "清除":
                        clear();
                        break;
                    case "link":
                        App.radioEvent(EventObject.ASR_ASR_LINKING, null);
                        break;
                    case "ota测试":
                        // Checking starts a new probe thread; unchecking only clears the flag,
                        // which the running loop notices after its current sleep.
                        isToaTest = item.IsChecked;

                        if (isToaTest)
                        {
                            new Thread(new ThreadStart(this.startCheck)).Start();
                        }
                        break;
                    case "绑定":
                        App.radioEvent(EventObject.APP_DONGLE_BOND, null);
                        break;
                    case "解绑":
                        App.radioEvent(EventObject.APP_DONGLE_UNBOND, null);
                        break;
                    case "开启":
                        // Start and stop both pass "open_local" as the payload to the audio
                        // events.
                        App.radioEvent(EventObject.APP_ASK_AIDEO, "open_local");
                        break;
                    case "停止":
                        App.radioEvent(EventObject.APP_CLOSE_AIDEO, "open_local");
                        break;
                    case "测试":
                        App.radioEvent(1212, null);
                        break;
                    case "音频分析":
                        testVersion();
                        break;
                    case "设备号":
                        App.Debug("deviceID:" + Utils.GetMAC());
                        break;
                    case "翻译测试":
                    case "技能测试":
                    case "标点测试":
                    case "ASR测试":
                    case "录音":
                    case "文字转语音":
                        // The header is passed to WordTest, so one constructor serves all six test
                        // items.
                        new WordTest((string)item.Header);
                        break;
                    // The dB items send 91000 to 91015 in the order they are listed, not in order
                    // of their dB values: "15_1DB", "18_1DB" and "21_1DB" follow "21DB" and take
                    // 91008–91010, so "18_1DB" sends 91009.
                    case "0DB":
                        App.radioEvent(91000, null);
                        break;
                    case "3DB":
                        App.radioEvent(91001, null);
                        break;
                    case "6DB":
                        App.radioEvent(91002, null);
                        break;
                    case "9DB":
                        App.radioEvent(91003, null);
                        break;
                    case "12DB":
                        App.radioEvent(91004, null);
                        break;
                    case "15DB":
                        App.radioEvent(91005, null);
                        break;
                    case "18DB":
                        App.radioEvent(91006, null);
                        break;
                    case "21DB":
                        App.radioEvent(91007, null);
                        break;
                    case "15_1DB":
                        App.radioEvent(91008, null);
                        break;
                    case "18_1DB":
                        App.radioEvent(91009, null);
                        break;
                    case "21_1DB":
                        App.radioEvent(91010, null);
                        break;
                    case "24DB":
                        App.radioEvent(91011, null);
                        break;
                    case "27DB":
                        App.radioEvent(91012, null);
                        break;
                    case "30DB":
                        App.radioEvent(91013, null);
                        break;
                    case "33DB":
                        App.radioEvent(91014, null);
                        break;
                    case "36DB":
                        App.radioEvent(91015, null);
                        break;
                    case "SHOW":
                        // SHOW, SHOW_WITE and HIDE send events 7020, 7021 and 7022 with a null
                        // payload.
                        App.radioEvent(7020, null);
                        break;
                    case "SHOW_WITE":
                        App.radioEvent(7021, null);
                        break;
                    case "HIDE":
                        App.radioEvent(7022, null);
                        break;
                }
            }
        }

        private void testVersion()
        {
            OtaMsg msg = HttpHelper.GetOtaPackMsg(AsrManager.Entity().getToken(), "0.0.0.1","dongle_bin", Utils.GetMAC());

            if (msg != null)
            {
                int code = msg.code;
            }
        }

        private void startCheck()
        {
            OtaMsg msg = HttpHelper.GetOtaPackMsg(AsrManager.Entity().getToken(), "0.0.3.11", "mouse_bin", Utils.GetMAC());
            if (msg != null)
            {
                App.Debug("start upgread test.....");
                while (isToaTest)
                {
                    DownLoad(msg.data[0].url);

                    Thread.Sleep(180000);
                }
                App.Debug("stop upgread test.....");
            }
            else
            {
                App.Debug("not have update info...");
            }
        }

        /// <summary>
        /// Probes a download rather than performing one: it opens the response, logs its
        /// ContentLength and closes the stream without reading the body. Connect and read timeouts
        /// are 4000 ms each. For HTTP, a response with no length header logs -1. Any failure,
        /// timeouts included, is logged with its message and not rethrown.
        /// </summary>
        private void DownLoad(string url)
        {
            try
            {
                App.Debug("url:" + url);
                WebRequest httpWebRequest = WebRequest.Create(url);
                httpWebRequest.Timeout = 4000;
                Stream responseStream = httpWebRequest.GetResponse().GetResponseStream();
                responseStream.ReadTimeout = 4000;

                long size = httpWebRequest.GetResponse().ContentLength;
                App.Debug("file size:" + size);

                responseStream.Close();
            }
            catch (Exception ex)
            {
                App.Debug("download error:" + ex.Message);
            }
        }

        /// <summary>
        /// Opens a WinForms file dialog from this WPF window. Cancelling does nothing; a chosen
        /// file is sent only if its name ends with ".bin", a case-sensitive test, so "FW.BIN" is
        /// ignored without a message.
        /// </summary>
        private void SearchFill(string type)
        {
            var dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Multiselect = false;//该值确定是否可以选择多个文件
            dialog.Title = "请选择文件";
            dialog.Filter = "所有文件(*.*)|*.*";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                switch (type)
                {
                    case "鼠标OTA":
                        if (dialog.FileName.EndsWith(".bin"))
                        {
                            App.radioEvent(EventObject.APP_OTA_MOUSE, dialog.FileName);
                        }
                        break;
                    case "接收器OTA":
                        if (dialog.FileName.EndsWith(".bin"))
                        {
                            App.radioEvent(EventObject.APP_OTA_DONGLE, dialog.FileName);
                        }
                        break;
                }

            }
        }

        /// <summary>
        /// Opens a folder dialog; a chosen folder turns audio saving on with that path, and
        /// cancelling turns saving off. Only called from the "保存音频" case, which first makes sure
        /// Dbug is set.
        /// </summary>
        private void SearchDir(string type)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            bool state = dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK;
 
            switch (type)
            {
                case "保存音频":
                    if (state)
                    {
                        Dbug.setSaveState(true, dialog.SelectedPath);
                    }
                    else
                    {
                        Dbug.setSaveState(false, null);
                    }
                    break;
            }

        }


        /// <summary>
        /// Builds the upgrade payload from whichever of three files exist in App.dataPath and
        /// broadcasts it with CONF_START_UPGRADE. The pkres file is appended after a colon and the
        /// bin files after commas: all three give
        /// "upgrade_test:PackSource.pkres,dongle.bin,mouse.bin", while only dongle.bin and
        /// mouse.bin give "upgrade_test,dongle.bin,mouse.bin". upgradeInfo only records whether any
        /// file was found.
        /// </summary>
        private void StartUpgread()
        {
            string path = "upgrade_test";
            string upgradeInfo = "";

            if(File.Exists(App.dataPath + "\\PackSource.pkres"))
            {
                path += ":" +"PackSource.pkres";
                upgradeInfo +=  App.dataPath + "\\PackSource.pkres\n";
            }

            if (File.Exists(App.dataPath + "\\dongle.bin"))
            {
                path += "," + "dongle.bin";
                upgradeInfo += App.dataPath + "\\dongle.bin\n";
            }

            if (File.Exists(App.dataPath + "\\mouse.bin"))
            {
                path += "," + "mouse.bin";
                upgradeInfo += App.dataPath + "\\mouse.bin\n";
            }


            // With no files found, nothing is broadcast; the method logs a note and returns.
            if (upgradeInfo == "")
            {
                path = null;
                App.Debug("not find upgrade files!");
                return;
            }

            App.radioEvent(EventObject.CONF_START_UPGRADE, path);
        }


        /// <summary>
        /// Initializes the native decoder with code 1, keeps the returned value, then sets
        /// parameters 0 and 1. Any exception, including a missing asc_lib.dll, is swallowed, so the
        /// window still works without the native library.
        /// </summary>
        private void initASC()
        {
            try
            {
                opusSize = ASC_Decoder_Init(1);

                ASC_Set_Parameter(0, 1);
            }
            catch
            {

            }
        }



        

        /// <summary>
        /// In standalone mode closing kills the whole process at once, so no further shutdown code
        /// runs. In the hosted mode the close is cancelled and the window only hidden, so the
        /// instance, its subscriptions and its consumer thread stay alive and UIShow can bring it
        /// back.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (Dbug != null)
            {
                Process.GetCurrentProcess().Kill();
            }
            else
            {
                e.Cancel = true;
                UIHide();
            }

            return;
        }

        /// <summary>
        /// Empties the log pane on the UI thread and blocks the caller until it is done. It does
        /// not reset lines, so the next automatic reset still comes when the old count reaches its
        /// limit.
        /// </summary>
        public void clear()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                LogPan.Text = "";
            }));
        }

        /// <summary>
        /// Shows the window on the UI thread; like setTitle, it can be called from any thread and
        /// waits until the UI thread has run it.
        /// </summary>
        public void UIShow()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
           {
               this.Show();
           }));
        }

        /// <summary>
        /// Hides the window on the UI thread; OnClosing uses it in the hosted mode so closing only
        /// hides the window.
        /// </summary>
        public void UIHide()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                this.Hide();
            }));
        }
    }
}
