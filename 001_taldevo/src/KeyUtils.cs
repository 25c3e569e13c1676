using System.Collections.Generic;

namespace taldevo
{
    /// <summary>
    /// 鼠标可编程按键的功能表与自定义快捷键的参数。
    /// 发给鼠标的按键参数为 8 字节：0 Ctrl、1 Alt、2 Shift、3 Win 放该修饰键的 HID 用法码(左右键码不同)，7 放普通键的 HID 用法码，其余为 0
    /// </summary>
    public static class KeyUtils
    {
        /// <summary>
        /// 每行：虚拟键码、参数中的位置、显示名、HID 用法码
        /// </summary>
        static readonly List<string[]> keys = BuildTable();

        static List<string[]> BuildTable()
        {
            List<string[]> t = new List<string[]>();
            void Add(int vk, int slot, string name, int hid) => t.Add(new[] { vk.ToString(), slot.ToString(), name, hid.ToString() });
            Add(0xA2, 0, "Ctrl", 0xE0); Add(0xA3, 0, "Ctrl", 0xE4);
            Add(0xA4, 1, "Alt", 0xE2); Add(0xA5, 1, "Alt", 0xE6);
            Add(0xA0, 2, "Shift", 0xE1); Add(0xA1, 2, "Shift", 0xE5);
            Add(0x5B, 3, "Win", 0xE3); Add(0x5C, 3, "Win", 0xE7);
            for (int i = 0; i < 26; i++) Add(0x41 + i, 7, ((char)('A' + i)).ToString(), 0x04 + i);
            for (int i = 1; i <= 9; i++) Add(0x30 + i, 7, i.ToString(), 0x1D + i);
            Add(0x30, 7, "0", 0x27);
            for (int i = 1; i <= 12; i++) Add(0x6F + i, 7, "F" + i, 0x39 + i);
            for (int i = 1; i <= 9; i++) Add(0x60 + i, 7, "NumPad" + i, 0x58 + i);
            Add(0x60, 7, "NumPad0", 0x62);
            int[] vks = { 0x0D, 0x1B, 0x08, 0x09, 0x20, 0xBD, 0xBB, 0xDB, 0xDD, 0xDC, 0xBA, 0xDE, 0xC0, 0xBC, 0xBE, 0xBF, 0x14, 0x2C, 0x91, 0x13,
                0x2D, 0x24, 0x21, 0x2E, 0x23, 0x22, 0x27, 0x25, 0x28, 0x26, 0x90, 0x6F, 0x6A, 0x6D, 0x6B, 0x6E, 0x5D };
            int[] hids = { 0x28, 0x29, 0x2A, 0x2B, 0x2C, 0x2D, 0x2E, 0x2F, 0x30, 0x31, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x46, 0x47, 0x48,
                0x49, 0x4A, 0x4B, 0x4C, 0x4D, 0x4E, 0x4F, 0x50, 0x51, 0x52, 0x53, 0x54, 0x55, 0x56, 0x57, 0x63, 0x65 };
            string[] names = { "Enter", "Esc", "Backspace", "Tab", "Space", "-", "=", "[", "]", "\\", ";", "'", "`", ",", ".", "/", "CapsLock", "Print Screen", "Scroll Lock", "Pause",
                "Insert", "Home", "Page Up", "Delete", "End", "Page Down", "Right", "Left", "Down", "Up", "NumLock", "NumPad/", "NumPad*", "NumPad-", "NumPad+", "NumPad.", "Apps" };
            for (int i = 0; i < vks.Length; i++) Add(vks[i], 7, names[i], hids[i]);
            return t;
        }

        /// <summary>
        /// 查虚拟键码 vkCode 在参数位置 from 到 to 之间的一行，不支持的键为 null
        /// </summary>
        public static string[] KeyTable(string vkCode, int from, int to)
        {
            return keys.Find(k => k[0] == vkCode && int.Parse(k[1]) >= from && int.Parse(k[1]) <= to);
        }

        /// <summary>
        /// 把按下的键(虚拟键码)组合成发给鼠标的 8 字节参数；同一位置后来的键覆盖先前的
        /// </summary>
        public static byte[] CombKeyParas(IEnumerable<string> vkCodes)
        {
            byte[] paras = new byte[8];
            foreach (string vk in vkCodes)
            {
                string[] key = KeyTable(vk, 0, 7);
                if (key != null)
                    paras[int.Parse(key[1])] = byte.Parse(key[3]);
            }
            return paras;
        }

        /// <summary>
        /// 按键参数的显示文字，如 "Ctrl+Alt+Shift+Page Down"
        /// </summary>
        public static string CombStrParas(byte[] paras)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < paras.Length; i++)
            {
                string[] key = keys.Find(k => k[1] == i.ToString() && k[3] == paras[i].ToString());
                if (key != null)
                    names.Add(key[2]);
            }
            return string.Join("+", names);
        }

        #region 按键功能
        /// <summary>
        /// 滚轮左右拨动、短按滚轮中键与短按翻译键可选的功能，各固件相同；下标即功能序号
        /// </summary>
        static readonly string[] functions = { "Enter键", "滚轮中键", "向左滚动", "向右滚动", "无功能", "前进", "后退", "复制", "粘贴", "放大", "缩小",
            "静音", "提高音量", "降低音量", "提高DPI", "降低DPI", "剪切", "撤销", "搜索", "新建浏览器标签页", "关闭当前标签页", "任务视图",
            "窗口向左贴靠", "窗口向右贴靠", "关闭当前窗口", "显示桌面", "此电脑", "Windows设置", "自定义快捷键" };

        public static string[] GetRollerAble(string mouseVersion)
        {
            return functions;
        }

        public static string[] GetRollerAbleMiddle(string mouseVersion)
        {
            return functions;
        }

        public static string[] GetRollerAbleTrans(string mouseVersion)
        {
            return functions;
        }
        #endregion
    }
}
