/*
 * Checks the mouse and dongle side of the app using byte frames. Report builds a frame with
 * DeviceManager.Frame and reads it back with Parse, and Info builds device-information payloads.
 * Open gives a MouseDevice over a fake BtDevice, whose apply takes parsed events and returns the
 * bus events they map to, so the connection tests must feed their reports in order. The other
 * tests call lookups directly: bus routing, battery icons, DPI choices, key combos and function
 * lists, firmware chunks, and the mouse hook's message and struct decoding. Each test builds its
 * own objects, so no state is shared between tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace taldevo.Tests
{
    /// <summary>
    /// 鼠标与接收器（含固件升级）和全局鼠标钩子中 Mono 能走到的部分
    /// </summary>
    public class DeviceTests
    {
        static BtEvent Report(byte type, int code, params byte[] data)
        {
            // Serial 0 and a 64-byte report are fixed here, and the frame goes back through Parse,
            // so every test built on Report exercises Parse as well as the handler it targets.
            byte[] r = DeviceManager.Frame(type, 0, code, data, 64);
            return DeviceManager.Parse(r, r.Length);
        }

        // 设备信息：pid b014、vid 10d6、电量 55、DPI 1600、双机切换开、已绑定、是否连上鼠标，再接鼠标与接收器的版本
        static byte[] Info(bool linked, string mouseVersion, string dongleVersion)
        {
            // The two-byte fields are written low byte first: 0x14,0xb0 reads as pid b014,
            // 0xd6,0x10 as vid 10d6, and 0x40,0x06 as 0x0640 = 1600, which is the "1600" that
            // DongleConnectsTheMouseOnlyWhenItsInfoSaysLinked asserts.
            List<byte> d = new List<byte> { 0x14, 0xb0, 0xd6, 0x10, 55, 0x40, 0x06, 1, 1, (byte)(linked ? 1 : 0), 0 };
            foreach (string s in new[] { mouseVersion, dongleVersion })
            {
                // Each version is a one-byte length followed by its UTF-8 bytes, so "4.12" adds 4
                // then four characters, and an empty dongle version adds only a zero length byte.
                d.Add((byte)s.Length);
                d.AddRange(Encoding.UTF8.GetBytes(s));
            }
            return d.ToArray();
        }

        static MouseDevice Open(string pid_vid, int relay)
        {
            MouseDevice m = new MouseDevice();
            // The pid_vid string picks the model (b014_10d6 is asserted as M1, 501d_2717 as MM34),
            // and relay is 1 for a device behind a dongle and 0 for direct Bluetooth in these
            // tests.
            m.open(new BtDevice { devicePath = "p", haveRelayEquipment = relay }, pid_vid);
            return m;
        }

        // 报告的组帧与解析：发给接收器本身的请求不带转发标记，音频报告原样带出数据
        [Fact]
        public void ReportFrameCarriesTheCodeAndParsesBack()
        {
            BtEvent e = DeviceManager.Parse(DeviceManager.Frame(DeviceManager.REQ, 7, HID.APP_SET_DPI_1600, null, 64), 64);
            // The serial 7 given to Frame comes back as OpcodeSN, and a DPI request parses with
            // RelayHeaderFlag 1.
            Assert.Equal(new[] { DeviceManager.REQ, 7, 1, HID.APP_SET_DPI_1600 }, new[] { e.Type, e.OpcodeSN, e.RelayHeaderFlag, e.Opcode });
            Assert.Equal(0, DeviceManager.Parse(DeviceManager.Frame(DeviceManager.REQ, 0, HID.APP_DONGLE_BOND, null, 64), 64).RelayHeaderFlag);
            Assert.Equal(new byte[] { 5, 6 }, (byte[])Report(DeviceManager.AUDIO, 0, 5, 6).obj);
        }

        [Fact]
        public void ParseRejectsShortOrOverlongReports()
        {
            // The buffer holds 64 bytes but the length passed is 8, so the length argument, not
            // the array size, decides that the report is too short.
            Assert.Null(DeviceManager.Parse(new byte[64], 8));
            byte[] r = DeviceManager.Frame(DeviceManager.EVT, 0, HID.MOUSE_INFO_BATTERY, new byte[] { 1 }, 16);
            // Overwriting byte 8 of a 16-byte frame that carries a one-byte payload gives the
            // overlong case named by the test, and Parse must return null for it.
            r[8] = 8;
            Assert.Null(DeviceManager.Parse(r, r.Length));
        }

        // DPI 档位、双机切换、绑定/解绑、麦克风增益：总线上的这些请求转给设备；设备发来的 80000 提示与非档位值不转
        [Theory]
        [InlineData(HID.APP_SET_DPI_1600, true)]
        [InlineData(81100, false)]
        [InlineData(HID.APP_DPI_HINT, false)]
        [InlineData(HID.APP_DPI_MAC_SWITCH_ON, true)]
        [InlineData(HID.APP_DONGLE_BOND, true)]
        [InlineData(HID.APP_DPI_0DB, true)]
        public void BusRequestsGoToTheDevice(int evt, bool expected)
        {
            // toDevice sees only the event code, so each InlineData row fixes the routing of one
            // code and a newly routed code needs its own row.
            Assert.Equal(expected, DeviceManager.toDevice(evt));
        }

        // 接收器的设备信息说鼠标未连上为 901；902 事件要等设备信息才算连上并带出电量；鼠标断开回到 901，拔出接收器为 900，型号保留
        [Fact]
        public void DongleConnectsTheMouseOnlyWhenItsInfoSaysLinked()
        {
            MouseDevice m = Open("b014_10d6", 1);
            Assert.Equal(HID.DEV_UNCONNECT, m.link());
            // A linked byte of 0 moves the link from DEV_UNCONNECT to DEV_FIND_DEVICE without
            // emitting bus events, and the mouse version in the payload is not kept.
            Assert.Empty(m.apply(Report(DeviceManager.RSP, HID.APP_DEVICES_INFO, Info(false, "4.12", "1.0.3"))));
            Assert.Equal(HID.DEV_FIND_DEVICE, m.link());
            Assert.Null(m.mouseVersion);
            Assert.Empty(m.apply(Report(DeviceManager.EVT, HID.DEV_CONNECT_DONGLE)));
            Assert.Equal(HID.DEV_FIND_DEVICE, m.link());

            var bus = m.apply(Report(DeviceManager.RSP, HID.APP_DEVICES_INFO, Info(true, "4.12", "1.0.3")));
            // Only the second device-info report, with linked set, connects. Its single bus event
            // carries the battery byte 55 from Info.
            Assert.Equal(new[] { new KeyValuePair<int, object>(HID.MOUSE_INFO_BATTERY, 55) }, bus);
            Assert.Equal(HID.DEV_CONNECT_DONGLE, m.link());
            Assert.Equal(new[] { "M1", "b014", "10d6", "4.12", "1.0.3", "1600" }, new[] { m.product, m.pid, m.vid, m.mouseVersion, m.dongleVersion, m.dpi });
            Assert.True(m.isMouse() && m.isDongle() && m.SwitchType);
            Assert.Equal(1, m.bandState);

            // Only the mouse side is dropped here: mouseVersion returns to null while product and
            // the dongle stay until lost is called.
            Assert.Empty(m.apply(Report(DeviceManager.EVT, HID.DEV_FIND_DEVICE)));
            Assert.Equal(HID.DEV_FIND_DEVICE, m.link());
            Assert.False(m.isMouse());
            Assert.Null(m.mouseVersion);

            m.lost();
            Assert.Equal(HID.DEV_UNCONNECT, m.link());
            Assert.False(m.isDongle());
            Assert.Equal("M1", m.product);
        }

        // 蓝牙直连即为 903，没有接收器版本
        [Fact]
        public void BluetoothMouseIs903()
        {
            MouseDevice ble = Open("501d_2717", 0);
            ble.apply(Report(DeviceManager.RSP, HID.APP_DEVICES_INFO, Info(false, "4.15", "")));
            // With relay 0 the link is DEV_CONNECT_BLE even though the linked byte is 0, and the
            // empty dongle version string ends up as null, not "".
            Assert.Equal(HID.DEV_CONNECT_BLE, ble.link());
            Assert.Equal("MM34", ble.product);
            Assert.Equal("4.15", ble.mouseVersion);
            Assert.Null(ble.dongleVersion);
            Assert.False(ble.isDongle());
        }

        // 托盘与主界面的电量图标
        [Theory]
        [InlineData(10, "/res/image/power_10_icon.png")]
        [InlineData(11, "/res/image/power_25_icon.png")]
        [InlineData(50, "/res/image/power_50_icon.png")]
        [InlineData(51, "/res/image/power_75_icon.png")]
        [InlineData(76, "/res/image/power_100_icon.png")]
        public void BatteryIconFollowsTheLevel(int power, string icon)
        {
            // The rows pin the edges 10/11 and 50/51; the top icon is checked only at 76, so
            // values from 76 up must map to the full icon.
            Assert.Equal(icon, Utils.GetpowerLevel(power));
        }

        // 电量、DPI 与 DPI 提示、绑定结果、中键、固件升级进度、双机切换：设备事件记入状态并转成总线事件
        [Fact]
        public void DeviceEventsUpdateTheMouseAndMapToBusCodes()
        {
            MouseDevice m = Open("501d_2717", 1);
            // Single makes each event produce exactly one bus event. The DPI bytes 0x40,0x06 go on
            // the bus as the integer 1600, while dpi stores the string "1600".
            Assert.Equal(20, m.apply(Report(DeviceManager.EVT, HID.MOUSE_INFO_BATTERY, 20)).Single().Value);
            Assert.Equal(20, m.mousePower);
            Assert.Equal(1600, m.apply(Report(DeviceManager.EVT, HID.APP_SET_DPI, 0x40, 0x06)).Single().Value);
            Assert.Equal("1600", m.dpi);
            Assert.Equal(1, m.apply(Report(DeviceManager.EVT, HID.DONGLE_BOND_STATE, 1)).Single().Value);
            Assert.Equal(1, m.bandState);
            Assert.Equal(new KeyValuePair<int, object>(HID.MOUSE_KEY_MIDDLE, 1), m.apply(Report(DeviceManager.EVT, HID.MOUSE_KEY_MIDDLE, 1)).Single());
            Assert.Equal(new KeyValuePair<int, object>(HID.APP_DPI_HINT, 1), m.apply(Report(DeviceManager.EVT, HID.APP_DPI_HINT, 1)).Single());
            // For the firmware-upgrade event the bus value is the parsed BtEvent itself: byte 0xff
            // becomes status 255 and byte 40 becomes progress.
            BtEvent ota = (BtEvent)m.apply(Report(DeviceManager.EVT, HID.MOUSE_OTA_EVENT, 0xff, 40)).Single().Value;
            Assert.Equal(new[] { 0xff, 40 }, new[] { ota.status, ota.progress });
            // The switch-on event is absorbed: it emits nothing but sets SwitchType.
            Assert.Empty(m.apply(Report(DeviceManager.EVT, HID.APP_DPI_MAC_SWITCH_ON)));
            Assert.True(m.SwitchType);
        }

        // 固件 4.12 等用四档列表，其余用 800–4000 的 17 档滑条
        [Fact]
        public void DpiChoicesFollowTheFirmware()
        {
            Assert.Equal(new[] { "1200", "1800", "2400", "4000" }, SET.GetDpi("4.12"));
            string[] slider = SET.GetDpi("4.15");
            Assert.Equal(17, slider.Length);
            Assert.Equal("800", slider[0]);
            // Seventeen values from 800 to 4000 fit a step of 200 (800 + 16 × 200 = 4000), though
            // only the two ends are asserted.
            Assert.Equal("4000", slider[16]);
        }

        // 录下的组合键转成发给鼠标的 8 字节参数（右侧修饰键有自己的码，不支持的键不记入），显示按 Ctrl、Alt、Shift、Win、键 排列
        [Fact]
        public void RecordedComboBecomesDeviceParamsAndItsLabel()
        {
            byte[] paras = KeyUtils.CombKeyParas(new[] { "34", "160", "91", "165", "162", "255" });
            // Page Down (Win32 VK_NEXT, 34) comes first in the input yet ends up in the last byte
            // and at the end of the label, after four modifier bytes and three zeros, so the order
            // of recording does not affect the result.
            Assert.Equal(new byte[] { 0xE0, 0xE6, 0xE1, 0xE3, 0, 0, 0, 0x4E }, paras);
            Assert.Equal("Ctrl+Alt+Shift+Win+Page Down", KeyUtils.CombStrParas(paras));
        }

        // 下拉框里的每项功能都有设备功能码（sendKey 按名取码），设备回报该码时下拉框选回同一项，其中有“自定义快捷键”
        [Fact]
        public void EveryOfferedButtonFunctionHasADeviceCodeThatSelectsItBack()
        {
            MouseDevice m = new MouseDevice { mouseVersion = "4.15" };
            var lists = new Dictionary<string, string[]>
            {
                { "leftbtn", KeyUtils.GetRollerAble(m.mouseVersion) },
                { "middlebtn", KeyUtils.GetRollerAbleMiddle(m.mouseVersion) },
                { "transbtn", KeyUtils.GetRollerAbleTrans(m.mouseVersion) },
            };
            foreach (var list in lists)
            {
                Assert.Contains("自定义快捷键", list.Value);
                for (int i = 0; i < list.Value.Length; i++)
                {
                    // A function's device code is taken as its index in MouseDevice.KeyNames; a
                    // name missing from KeyNames fails with that name as the message.
                    int code = Array.IndexOf(MouseDevice.KeyNames, list.Value[i]);
                    Assert.True(code >= 0, list.Value[i]);
                    // Writing {code, 0} straight into the button's slot bypasses report parsing,
                    // so getIndex must map the code back to position i in the very list offered
                    // for that button.
                    m.keys[m.slot(list.Key)] = new byte[] { (byte)code, 0 };
                    Assert.Equal(i, m.getIndex(list.Key));
                }
            }
        }

        // 设备的按键表按槽记下（M1 的右键是配对键槽），自定义快捷键显示其组合；被截断的一项不记入
        [Fact]
        public void KeyTableGivesListIndexAndCustomKeyBySlot()
        {
            byte[] combo = KeyUtils.CombKeyParas(new[] { "65", "162" });
            // A custom entry is written as CUSTOM, parameter count, parameters, as the combo entry
            // shows. The final entry announces 8 parameter bytes but supplies only 1, so it is the
            // truncated item; with it dropped, middleKey stays null.
            List<byte> d = new List<byte> { 0, 7, 0, 4, 0, 0, 2, MouseDevice.CUSTOM, (byte)combo.Length };
            d.AddRange(combo);
            d.AddRange(new byte[] { 3, MouseDevice.CUSTOM, 8, 1 });
            BtEvent keys = Report(DeviceManager.RSP, HID.APP_KEY_INFO, d.ToArray());
            Assert.Null(keys.Response.middleKey);

            MouseDevice m1 = Open("b014_10d6", 1);
            m1.apply(keys);
            List<string> functions = new List<string>(KeyUtils.GetRollerAble(null));
            Assert.Equal(functions.IndexOf("复制"), m1.getIndex("leftbtn"));
            Assert.Equal(functions.IndexOf("Enter键"), m1.getIndex("rightbtn"));
            // The combo from Win32 keys 65 and 162 is shown as Ctrl+A, and a slot holding no
            // custom key gives "" rather than null.
            Assert.Equal("Ctrl+A", m1.getCustomKey("transbtn"));
            Assert.Equal("", m1.getCustomKey("leftbtn"));
            Assert.Equal(-1, m1.getIndex("middlebtn"));

            MouseDevice mm34 = Open("501d_2717", 1);
            mm34.apply(keys);
            // The same key table read by an MM34 gives -1 for the right button, so the slot M1
            // uses for it is not read as the right button on that model.
            Assert.Equal(-1, mm34.getIndex("rightbtn"));
        }

        // 固件分段发送，每段带阶段、数值和从偏移处取的数据
        [Fact]
        public void FirmwareChunkHoldsPhaseValueAndData()
        {
            // Traced: phase 1, then the value 2 as four bytes low first (2, 0, 0, 0), then two
            // bytes of data starting at offset 2 of {9, 8, 7, 6}, which are 7 and 6.
            Assert.Equal(new byte[] { 1, 2, 0, 0, 0, 7, 6 }, DeviceManager.OtaPart(1, 2, new byte[] { 9, 8, 7, 6 }, 2, 2));
        }

        // 划词、右键手势：钩子消息分出按键与按下/弹起
        [Theory]
        [InlineData(0x204, MouseButtons.Right, GlobalHook.MouseEventType.MouseDown)]
        [InlineData(0x202, MouseButtons.Left, GlobalHook.MouseEventType.MouseUp)]
        [InlineData(GlobalHook.WM_MOUSEMOVE, MouseButtons.None, GlobalHook.MouseEventType.None)]
        public void HookMessagesGiveButtonAndAction(int msg, MouseButtons button, GlobalHook.MouseEventType type)
        {
            // 0x204 and 0x202 are the Win32 right-button-down and left-button-up messages; a move
            // maps to no button and no event type.
            Assert.Equal(button, GlobalHook.GetButton(msg));
            Assert.Equal(type, GlobalHook.GetEventType(msg));
        }

        // 低级鼠标钩子的 lParam 读成 MouseHookStruct，指针位置在最前
        [Fact]
        public void HookStructReadsThePointFromHookMemory()
        {
            // The 32 bytes leave room for the fields after the point, but only the first eight are
            // written (x at offset 0, y at offset 4). The negative y checks that the values are
            // read as signed, and finally frees the memory even when an assert fails.
            IntPtr p = Marshal.AllocHGlobal(32);
            try
            {
                Marshal.WriteInt32(p, 0, 120);
                Marshal.WriteInt32(p, 4, -40);
                MouseHookStruct s = (MouseHookStruct)Marshal.PtrToStructure(p, typeof(MouseHookStruct));
                Assert.Equal(120, s.pt.x);
                Assert.Equal(-40, s.pt.y);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }
    }
}
