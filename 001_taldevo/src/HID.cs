/*
 * Integer codes for talking to the mouse and its dongle: request codes the application sends
 * (1–20), status and key codes the mouse reports (101–213), a dongle bond state (301) and
 * connection states (900–903). Parameterized settings are packed into larger values: DPI steps
 * from 80000, test switches from 90000 and gain steps from 91000. PlayerManager.OnEvent switches
 * on several of these alongside ASR and UI codes, so values used in one switch must stay distinct,
 * because C# rejects duplicate case labels.
 */
using System.Collections.Concurrent;

namespace taldevo
{
    public class HID
    {
        //常量状态定义
        public const int APP_ASK_CONNECT = 1;// 请求建立连接
        public const int APP_EXIT = 2;// 应用退出
        public const int APP_ASK_AIDEO = 3;// 请求开启监听
        public const int APP_CLOSE_AIDEO = 4;// 请求关闭监听
        public const int APP_HARDBEAT_ASK = 5;// 询问下dongle和鼠标状态
        public const int APP_DEVICES_INFO = 6;// 请求mac地址
        public const int APP_SET_DPI = 8;
        /// <summary>
        /// Each DPI code is 80000 plus the DPI value. For example, 1000 * 81 + 600 is 81600 for
        /// 1600, and 4000 gives 84000. The hint code uses the bare base, 80000.
        /// </summary>
        public const int APP_DPI_HINT = 1000 * 80 + 0;// DPI闪烁
        public const int APP_SET_DPI_0800 = 1000 * 80 + 800;
        public const int APP_SET_DPI_1000 = 1000 * 81 + 000;
        public const int APP_SET_DPI_1200 = 1000 * 81 + 200;
        public const int APP_SET_DPI_1400 = 1000 * 81 + 400;
        public const int APP_SET_DPI_1600 = 1000 * 81 + 600;
        public const int APP_SET_DPI_1800 = 1000 * 81 + 800;
        public const int APP_SET_DPI_2000 = 1000 * 82 + 000;
        public const int APP_SET_DPI_2200 = 1000 * 82 + 200;
        public const int APP_SET_DPI_2400 = 1000 * 82 + 400;
        public const int APP_SET_DPI_2600 = 1000 * 82 + 600;
        public const int APP_SET_DPI_2800 = 1000 * 82 + 800;
        public const int APP_SET_DPI_3000 = 1000 * 83 + 000;
        public const int APP_SET_DPI_3200 = 1000 * 83 + 200;
        public const int APP_SET_DPI_3400 = 1000 * 83 + 400;
        public const int APP_SET_DPI_3600 = 1000 * 83 + 600;
        public const int APP_SET_DPI_3800 = 1000 * 83 + 800;
        public const int APP_SET_DPI_4000 = 1000 * 84 + 000;
        /// <summary>
        /// Test and switch codes are 90000 plus an index from 0 to 5.
        /// </summary>
        public const int APP_DPI_TEST_ON = 1000 * 90 + 0;
        public const int APP_DPI_TEST_OFF = 1000 * 90 + 1;
        public const int APP_DPI_MIC_ON = 1000 * 90 + 2;
        public const int APP_DPI_RF_TEST = 1000 * 90 + 3;
        public const int APP_DPI_MAC_SWITCH_ON = 1000 * 90 + 4;
        public const int APP_DPI_MAC_SWITCH_OFF = 1000 * 90 + 5;
        /// <summary>
        /// Gain codes are 91000 plus an index from 0 to 15. The index follows declaration order,
        /// not the dB in the name, so the _1DB variants at 8–10 sit between 21DB and 24DB.
        /// </summary>
        public const int APP_DPI_0DB = 1000 * 91 + 0;
        public const int APP_DPI_3DB = 1000 * 91 + 1;
        public const int APP_DPI_6DB = 1000 * 91 + 2;
        public const int APP_DPI_9DB = 1000 * 91 + 3;
        public const int APP_DPI_12DB = 1000 * 91 + 4;
        public const int APP_DPI_15DB = 1000 * 91 + 5;
        public const int APP_DPI_18DB = 1000 * 91 + 6;
        public const int APP_DPI_21DB = 1000 * 91 + 7;
        public const int APP_DPI_15_1DB = 1000 * 91 + 8;
        public const int APP_DPI_18_1DB = 1000 * 91 + 9;
        public const int APP_DPI_21_1DB = 1000 * 91 + 10;
        public const int APP_DPI_24DB = 1000 * 91 + 11;
        public const int APP_DPI_27DB = 1000 * 91 + 12;
        public const int APP_DPI_30DB = 1000 * 91 + 13;
        public const int APP_DPI_33DB = 1000 * 91 + 14;
        public const int APP_DPI_36DB = 1000 * 91 + 15;
        public const int APP_OTA_MOUSE = 10;//鼠标OTA
        public const int APP_OTA_DONGLE = 11;//Dongle OTA
        public const int APP_DONGLE_INFO = 12;//获取Dongle绑定的mac
        public const int APP_DONGLE_BOND = 13;//绑定dongle
        public const int APP_DONGLE_UNBOND = 14;//清除dongle
        public const int APP_KEY_INFO = 15;//查询按键信息
        public const int APP_KEY_SET = 16;//设置按键信息
       /// <summary>
       /// 是否启用AIDeo语音
       ///  param1: 启用为0，禁用为1；
       /// </summary>
        public const int APP_MIC_UNENABLE = 17;
        /// <summary>
        /// Request codes run 1–6, then 8, then 10–20.
        /// </summary>
        public const int DBUG_LOG_LEVEL = 18;
        /// <summary>
        /// 通知鼠标进入睡眠模式
        /// </summary>
        public const int APP_PC_SLEEP = 19;
        /// <summary>
        ///  唤醒鼠标
        /// </summary>
        public const int APP_PC_RESUME = 20;
        //鼠标状态常量
        public const int MOUSE_START_DONGLE = 101;
        /// <summary>
        /// Status values the mouse reports run 101–110 and then 113.
        /// </summary>
        public const int MOUSE_START_BLE = 102;
        public const int MOUSE_SLEEP = 103;
        public const int MOUSE_HARDBEAT_ANSWER = 104;
        public const int MOUSE_AIDEO_ERROR = 105;
        public const int MOUSE_AIDEO_START = 106;
        public const int MOUSE_AIDEO_STOP = 107;
        public const int MOUSE_INFO_MAC = 108;
        public const int MOUSE_INFO_SN = 109;
        public const int MOUSE_INFO_KEYID = 110;
        public const int MOUSE_INFO_BATTERY = 113;
        /// <summary>
        /// Several key events come in pairs, a code and its _L counterpart one higher: translate
        /// 201/202, able 203/204, pair 212/213.
        /// </summary>
        public const int MOUSE_KEY_TRANSLATE = 201;
        public const int MOUSE_KEY_TRANSLATE_L = 202;
        public const int MOUSE_KEY_ABLE = 203;
        public const int MOUSE_KEY_ABLE_L = 204;
        public const int MOUSE_KEY_LEFT = 205;
        public const int MOUSE_KEY_RIGHT = 206;
        public const int MOUSE_KEY_MIDDLE = 207;
        public const int MOUSE_KEY_LR = 208; //左右同时按键
        public const int MOUSE_KEY_LEFT_RIGHT = 209;//左键+右键：213121会收到
        public const int MOUSE_OTA_ERROR = 210;
        public const int MOUSE_OTA_EVENT = 211;
        /// <summary>
        /// 进入对码状态
        /// </summary>
        public const int MOUSE_KEY_PAIR = 212; 
        public const int MOUSE_KEY_PAIR_L = 213;
        //Dongle状态常量
        public const int DONGLE_BOND_STATE = 301;
        //鼠标蓝牙常量
        public const int DEV_UNCONNECT = 900;
        /// <summary>
        /// PlayerManager stops playback on DEV_UNCONNECT and DEV_FIND_DEVICE but not on the two
        /// connect codes.
        /// </summary>
        public const int DEV_FIND_DEVICE = 901;
        public const int DEV_CONNECT_DONGLE = 902;
        public const int DEV_CONNECT_BLE = 903;

    }
}
