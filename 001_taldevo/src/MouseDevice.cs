using System;
using System.Collections.Generic;

namespace taldevo
{
    /// <summary>
    /// DeviceManager.Mouse：保存鼠标和USB接收器报告的状态，供各页面读取。
    /// apply把一条报告记入状态，并返回要广播的事件（链路事件由DeviceManager按link()发出）。
    /// </summary>
    public class MouseDevice
    {
        /// <summary>
        /// 已知设备，键为 pid_vid
        /// </summary>
        public static readonly Dictionary<string, string> Products = new Dictionary<string, string>
        {
            { "b014_10d6", "M1" },
            { "501d_2717", "MM34" },
        };
        /// <summary>
        /// 按键功能码即下标（帮助页“支持功能”的顺序）
        /// </summary>
        public static readonly string[] KeyNames = KeyUtils.GetRollerAble(null);
        public static readonly byte CUSTOM = (byte)Array.IndexOf(KeyNames, "自定义快捷键");

        public string product;
        public string pid;
        public string vid;
        public string mouseVersion;
        public string dongleVersion;
        public int mousePower;
        public string dpi;
        public int bandState;
        public bool SwitchType;
        public BtDevice device;
        /// <summary>
        /// 按键槽（0左拨 1右拨 2侧键 3中键 4配对键）→ [功能码][参数长度][自定义参数]
        /// </summary>
        public Dictionary<int, byte[]> keys = new Dictionary<int, byte[]>();

        private bool ready;//已收到设备信息
        private bool linked;//鼠标已连上接收器
        private bool note;

        /// <summary>
        /// 打开了一个HID设备，等设备信息回来后才算连接
        /// </summary>
        public void open(BtDevice device, string pid_vid)
        {
            this.device = device;
            pid = pid_vid.Substring(0, 4);
            vid = pid_vid.Substring(5);
            product = Products[pid_vid];
            ready = false;
        }

        /// <summary>
        /// 设备拔出：型号和ID保留，其余清空
        /// </summary>
        public void lost()
        {
            device = null;
            ready = linked = false;
            mouseVersion = dongleVersion = dpi = null;
            mousePower = 0;
            keys.Clear();
        }

        /// <summary>
        /// 900未连接 901只有接收器 902接收器已连鼠标 903蓝牙
        /// </summary>
        public int link()
        {
            if (!ready) return HID.DEV_UNCONNECT;
            if (device.haveRelayEquipment == 0) return HID.DEV_CONNECT_BLE;
            return linked ? HID.DEV_CONNECT_DONGLE : HID.DEV_FIND_DEVICE;
        }

        public bool isDongle()
        {
            return ready && device.haveRelayEquipment == 1;
        }

        public bool isMouse()
        {
            return link() == HID.DEV_CONNECT_DONGLE || link() == HID.DEV_CONNECT_BLE;
        }

        public bool isNote()
        {
            return note;
        }

        public void seePowerNote(bool seen)
        {
            note = seen;
        }

        /// <summary>
        /// M1的右侧按键是配对键
        /// </summary>
        public int slot(string tag)
        {
            switch (tag)
            {
                case "leftbtn":
                    return 0;
                case "rightbtn":
                    return product == "M1" ? 4 : 1;
                case "transbtn":
                    return 2;
                default:
                    return 3;
            }
        }

        /// <summary>
        /// 当前功能在该按键下拉列表中的位置，未知为-1
        /// </summary>
        public int getIndex(string tag)
        {
            byte[] key;
            if (!keys.TryGetValue(slot(tag), out key) || key[0] >= KeyNames.Length)
            {
                return -1;
            }
            IEnumerable<string> list = tag == "transbtn" ? KeyUtils.GetRollerAbleTrans(mouseVersion)
                : tag == "middlebtn" ? KeyUtils.GetRollerAbleMiddle(mouseVersion) : KeyUtils.GetRollerAble(mouseVersion);
            return new List<string>(list).IndexOf(KeyNames[key[0]]);
        }

        public string getCustomKey(string tag)
        {
            byte[] key;
            if (!keys.TryGetValue(slot(tag), out key) || key[0] != CUSTOM)
            {
                return "";
            }
            byte[] paras = new byte[key.Length - 2];
            Array.Copy(key, 2, paras, 0, paras.Length);
            return KeyUtils.CombStrParas(paras);
        }

        public List<KeyValuePair<int, object>> apply(BtEvent e)
        {
            List<KeyValuePair<int, object>> bus = new List<KeyValuePair<int, object>>();
            if (e.Type == DeviceManager.RSP)
            {
                BtResponse r = e.Response;
                switch (e.Opcode)
                {
                    case HID.APP_DEVICES_INFO:
                        ready = true;
                        linked = device.haveRelayEquipment == 0 || r.dongleConnMouseStatus == 1;
                        dongleVersion = device.haveRelayEquipment == 1 ? r.deviceVersion : null;
                        mouseVersion = linked ? r.versionName : null;
                        mousePower = linked ? r.mouseBattery : 0;
                        dpi = linked ? r.mouseDpi.ToString() : null;
                        SwitchType = r.mouseConnSwitchStatus;
                        bandState = r.dongleBondMouseStatus;
                        if (linked)
                        {
                            bus.Add(new KeyValuePair<int, object>(HID.MOUSE_INFO_BATTERY, mousePower));
                        }
                        break;
                    case HID.APP_KEY_INFO:
                        string[] ks = { r.leftSwingKey, r.rightSwingKey, r.sideKey, r.middleKey, r.pairKey };
                        for (int i = 0; i < ks.Length; i++)
                        {
                            if (ks[i] != null)
                            {
                                keys[i] = Array.ConvertAll(ks[i].Split('-'), x => Convert.ToByte(x, 16));
                            }
                        }
                        break;
                }
            }
            else if (e.Type == DeviceManager.EVT)
            {
                BtParam p = e.Param;
                object obj = p.customOp;
                switch (e.Opcode)
                {
                    case HID.MOUSE_INFO_BATTERY:
                        obj = mousePower = p.quantity;
                        break;
                    case HID.APP_SET_DPI:
                        dpi = p.mouseDPI.ToString();
                        obj = p.mouseDPI;
                        break;
                    case HID.DONGLE_BOND_STATE:
                        obj = bandState = p.bondStatus;
                        break;
                    case HID.MOUSE_OTA_EVENT:
                        obj = e;
                        break;
                    case HID.APP_DPI_MAC_SWITCH_ON:
                    case HID.APP_DPI_MAC_SWITCH_OFF:
                        SwitchType = p.SwitchMacAddress;
                        return bus;
                    case HID.DEV_FIND_DEVICE:
                        linked = false;
                        mouseVersion = dpi = null;
                        mousePower = 0;
                        return bus;
                    case HID.DEV_CONNECT_DONGLE://等设备信息
                        return bus;
                    default:
                        if (p.keyId != 0)
                        {
                            obj = p.clickStatus;
                        }
                        break;
                }
                bus.Add(new KeyValuePair<int, object>(e.Opcode, obj));
            }
            return bus;
        }
    }
}
