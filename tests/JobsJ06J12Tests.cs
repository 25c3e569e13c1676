using System;
using System.Collections.Generic;
using Xunit;

namespace taldevo.Tests
{
    /// <summary>
    /// 鼠标设备的工作（J06–J12）在 Mono 下够得着的部分
    /// </summary>
    public class JobsJ06J12Tests
    {
        static BtEvent Report(byte type, int code, params byte[] data)
        {
            byte[] r = DeviceManager.Frame(type, 0, code, data, 64);
            return DeviceManager.Parse(r, r.Length);
        }

        // J06：接收器先报鼠标连上(902事件)，等设备信息回来才算连接并带出电量
        [Fact]
        public void MouseLinkingToTheDongle_WaitsForTheInfo_ThenConnectsWithBattery()
        {
            MouseDevice m = new MouseDevice();
            m.open(new BtDevice { devicePath = "p", haveRelayEquipment = 1 }, "501d_2717");
            byte[] info = { 0x1d, 0x50, 0x17, 0x27, 8, 0xb0, 0x04, 0, 0, 0, 0, 4, (byte)'4', (byte)'.', (byte)'1', (byte)'5', 0 };
            m.apply(Report(DeviceManager.RSP, HID.APP_DEVICES_INFO, info));
            Assert.Equal(HID.DEV_FIND_DEVICE, m.link());

            Assert.Empty(m.apply(Report(DeviceManager.EVT, HID.DEV_CONNECT_DONGLE)));
            Assert.Equal(HID.DEV_FIND_DEVICE, m.link());

            info[9] = 1;
            Assert.Equal(new[] { new KeyValuePair<int, object>(HID.MOUSE_INFO_BATTERY, 8) }, m.apply(Report(DeviceManager.RSP, HID.APP_DEVICES_INFO, info)));
            Assert.Equal(HID.DEV_CONNECT_DONGLE, m.link());
        }

        // J09：下拉框里的每项功能都有设备功能码(sendKey)，设备回报该码时下拉框选回同一项(getIndex)
        [Fact]
        public void EveryOfferedButtonFunction_HasADeviceCodeThatSelectsItBack()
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
                for (int i = 0; i < list.Value.Length; i++)
                {
                    int code = Array.IndexOf(MouseDevice.KeyNames, list.Value[i]);
                    Assert.True(code >= 0, list.Value[i]);
                    m.keys[m.slot(list.Key)] = new byte[] { (byte)code, 0 };
                    Assert.Equal(i, m.getIndex(list.Key));
                }
            }
        }

        // J09：按键表报告里被截断的一项不记入，前面完整的照记
        [Fact]
        public void KeyInfo_DropsAnEntryCutShort()
        {
            BtEvent e = Report(DeviceManager.RSP, HID.APP_KEY_INFO, 0, 7, 0, 2, MouseDevice.CUSTOM, 8, 1);
            Assert.Equal("07-00", e.Response.leftSwingKey);
            Assert.Null(e.Response.sideKey);
        }
    }
}
