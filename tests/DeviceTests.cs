using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using taldevo;
using Xunit;

public class DeviceTests
{
    static BtEvent Report(byte type, int code, params byte[] data)
    {
        byte[] r = DeviceManager.Frame(type, 0, code, data, 64);
        return DeviceManager.Parse(r, r.Length);
    }

    static byte[] Info(bool linked, string mouseVersion, string dongleVersion)
    {
        List<byte> d = new List<byte> { 0x14, 0xb0, 0xd6, 0x10, 55, 0x40, 0x06, 1, 1, (byte)(linked ? 1 : 0), 0 };
        foreach (string s in new[] { mouseVersion, dongleVersion })
        {
            d.Add((byte)s.Length);
            d.AddRange(Encoding.UTF8.GetBytes(s));
        }
        return d.ToArray();
    }

    static MouseDevice Open(string pid_vid, int relay)
    {
        MouseDevice m = new MouseDevice();
        m.open(new BtDevice { devicePath = "p", haveRelayEquipment = relay }, pid_vid);
        return m;
    }

    [Fact]
    public void Request_FrameCarriesTheCodeAndParsesBack()
    {
        byte[] r = DeviceManager.Frame(DeviceManager.REQ, 7, HID.APP_SET_DPI_1600, null, 64);
        Assert.Equal(64, r.Length);
        BtEvent e = DeviceManager.Parse(r, r.Length);
        Assert.Equal(new[] { DeviceManager.REQ, 7, 1, HID.APP_SET_DPI_1600 }, new[] { e.Type, e.OpcodeSN, e.RelayHeaderFlag, e.Opcode });
        Assert.Equal(0, DeviceManager.Parse(DeviceManager.Frame(DeviceManager.REQ, 0, HID.APP_DONGLE_BOND, null, 64), 64).RelayHeaderFlag);
        Assert.Equal(new byte[] { 5, 6 }, (byte[])Report(DeviceManager.AUDIO, 0, 5, 6).obj);
    }

    [Fact]
    public void Parse_RejectsShortOrOverlongReports()
    {
        Assert.Null(DeviceManager.Parse(new byte[64], 8));
        byte[] r = DeviceManager.Frame(DeviceManager.EVT, 0, HID.MOUSE_INFO_BATTERY, new byte[] { 1 }, 16);
        r[8] = 8;
        Assert.Null(DeviceManager.Parse(r, r.Length));
    }

    [Theory]
    [InlineData(HID.APP_SET_DPI_0800, true)]
    [InlineData(HID.APP_SET_DPI_4000, true)]
    [InlineData(HID.APP_DPI_MAC_SWITCH_ON, true)]
    [InlineData(HID.APP_DPI_MAC_SWITCH_OFF, true)]
    [InlineData(HID.APP_DPI_0DB, true)]
    [InlineData(HID.APP_DPI_36DB, true)]
    [InlineData(HID.APP_EXIT, true)]
    [InlineData(HID.APP_DPI_HINT, false)]
    [InlineData(81100, false)]
    [InlineData(HID.APP_SET_DPI, false)]
    [InlineData(HID.MOUSE_INFO_BATTERY, false)]
    [InlineData(91016, false)]
    public void ToDevice_ForwardsOnlyTheDeviceRequests(int evt, bool expected)
    {
        Assert.Equal(expected, DeviceManager.toDevice(evt));
    }

    [Fact]
    public void DongleInfo_ConnectsTheMouse_AndLinkLossClearsIt()
    {
        MouseDevice m = Open("b014_10d6", 1);
        Assert.Equal(HID.DEV_UNCONNECT, m.link());

        var bus = m.apply(Report(DeviceManager.RSP, HID.APP_DEVICES_INFO, Info(true, "4.12", "1.0.3")));
        Assert.Equal(new[] { new KeyValuePair<int, object>(HID.MOUSE_INFO_BATTERY, 55) }, bus);
        Assert.Equal(HID.DEV_CONNECT_DONGLE, m.link());
        Assert.Equal(new[] { "M1", "b014", "10d6", "4.12", "1.0.3", "1600" }, new[] { m.product, m.pid, m.vid, m.mouseVersion, m.dongleVersion, m.dpi });
        Assert.True(m.isMouse() && m.isDongle() && m.SwitchType);
        Assert.Equal(1, m.bandState);

        Assert.Empty(m.apply(Report(DeviceManager.EVT, HID.DEV_FIND_DEVICE)));
        Assert.Equal(HID.DEV_FIND_DEVICE, m.link());
        Assert.False(m.isMouse());
        Assert.True(m.isDongle());
        Assert.Null(m.mouseVersion);

        m.lost();
        Assert.Equal(HID.DEV_UNCONNECT, m.link());
        Assert.False(m.isDongle());
        Assert.Equal("M1", m.product);
    }

    [Fact]
    public void Info_WithoutLinkedMouse_Is901_AndBluetoothIs903()
    {
        MouseDevice dongle = Open("501d_2717", 1);
        Assert.Empty(dongle.apply(Report(DeviceManager.RSP, HID.APP_DEVICES_INFO, Info(false, "4.12", "1.0.3"))));
        Assert.Equal(HID.DEV_FIND_DEVICE, dongle.link());
        Assert.Null(dongle.mouseVersion);

        MouseDevice ble = Open("501d_2717", 0);
        ble.apply(Report(DeviceManager.RSP, HID.APP_DEVICES_INFO, Info(false, "4.15", "")));
        Assert.Equal(HID.DEV_CONNECT_BLE, ble.link());
        Assert.Equal("MM34", ble.product);
        Assert.Equal("4.15", ble.mouseVersion);
        Assert.Null(ble.dongleVersion);
        Assert.False(ble.isDongle());
    }

    [Fact]
    public void DeviceEvents_UpdateTheMouseAndMapToBusCodes()
    {
        MouseDevice m = Open("501d_2717", 1);
        Assert.Equal(20, m.apply(Report(DeviceManager.EVT, HID.MOUSE_INFO_BATTERY, 20)).Single().Value);
        Assert.Equal(20, m.mousePower);
        Assert.Equal(1600, m.apply(Report(DeviceManager.EVT, HID.APP_SET_DPI, 0x40, 0x06)).Single().Value);
        Assert.Equal("1600", m.dpi);
        Assert.Equal(1, m.apply(Report(DeviceManager.EVT, HID.DONGLE_BOND_STATE, 1)).Single().Value);
        Assert.Equal(1, m.bandState);
        Assert.Equal(new KeyValuePair<int, object>(HID.MOUSE_KEY_MIDDLE, 1), m.apply(Report(DeviceManager.EVT, HID.MOUSE_KEY_MIDDLE, 1)).Single());
        Assert.Equal(new KeyValuePair<int, object>(HID.APP_DPI_HINT, 1), m.apply(Report(DeviceManager.EVT, HID.APP_DPI_HINT, 1)).Single());
        BtEvent ota = (BtEvent)m.apply(Report(DeviceManager.EVT, HID.MOUSE_OTA_EVENT, 0xff, 40)).Single().Value;
        Assert.Equal(new[] { 0xff, 40 }, new[] { ota.status, ota.progress });
        Assert.Empty(m.apply(Report(DeviceManager.EVT, HID.APP_DPI_MAC_SWITCH_ON)));
        Assert.True(m.SwitchType);
    }

    [Fact]
    public void KeyInfo_GivesListIndexAndCustomKey_ByButtonSlot()
    {
        byte[] paras = { 1, 0, 0, 0, 0, 0, 0, 4 };
        List<byte> d = new List<byte> { 0, 7, 0, 4, 0, 0, 2, MouseDevice.CUSTOM, (byte)paras.Length };
        d.AddRange(paras);
        BtEvent keys = Report(DeviceManager.RSP, HID.APP_KEY_INFO, d.ToArray());

        MouseDevice m1 = Open("b014_10d6", 1);
        m1.apply(Report(DeviceManager.RSP, HID.APP_DEVICES_INFO, Info(true, "4.12", "1.0.3")));
        m1.apply(keys);
        Assert.Equal(new List<string>(KeyUtils.GetRollerAble(m1.mouseVersion)).IndexOf("复制"), m1.getIndex("leftbtn"));
        Assert.Equal(new List<string>(KeyUtils.GetRollerAble(m1.mouseVersion)).IndexOf("Enter键"), m1.getIndex("rightbtn"));
        Assert.Equal(KeyUtils.CombStrParas(paras), m1.getCustomKey("transbtn"));
        Assert.Equal("", m1.getCustomKey("leftbtn"));

        MouseDevice mm34 = Open("501d_2717", 1);
        mm34.apply(keys);
        Assert.Equal(-1, mm34.getIndex("rightbtn"));
        Assert.Equal(-1, mm34.getIndex("middlebtn"));
    }

    [Fact]
    public void OtaPart_HoldsPhaseValueAndChunk()
    {
        byte[] bin = { 9, 8, 7, 6 };
        Assert.Equal(new byte[] { 1, 2, 0, 0, 0, 7, 6 }, DeviceManager.OtaPart(1, 2, bin, 2, 2));
        Assert.Equal(new byte[] { 0, 4, 0, 0, 0 }, DeviceManager.OtaPart(0, bin.Length, bin, 0, 0));
    }

    [Theory]
    [InlineData(0x201, MouseButtons.Left, GlobalHook.MouseEventType.MouseDown)]
    [InlineData(0x202, MouseButtons.Left, GlobalHook.MouseEventType.MouseUp)]
    [InlineData(0x204, MouseButtons.Right, GlobalHook.MouseEventType.MouseDown)]
    [InlineData(0x205, MouseButtons.Right, GlobalHook.MouseEventType.MouseUp)]
    [InlineData(0x208, MouseButtons.Middle, GlobalHook.MouseEventType.MouseUp)]
    [InlineData(GlobalHook.WM_MOUSEMOVE, MouseButtons.None, GlobalHook.MouseEventType.None)]
    public void GlobalHook_MapsMouseMessages(int msg, MouseButtons button, GlobalHook.MouseEventType type)
    {
        Assert.Equal(button, GlobalHook.GetButton(msg));
        Assert.Equal(type, GlobalHook.GetEventType(msg));
    }
}
