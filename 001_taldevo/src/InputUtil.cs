using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace taldevo
{
    /// <summary>
    /// 通过 user32 SendInput 向当前焦点窗口输入按键与文字
    /// </summary>
    public static class InputUtil
    {
        const uint INPUT_KEYBOARD = 1;
        const uint KEYEVENTF_KEYUP = 0x0002;
        const uint KEYEVENTF_UNICODE = 0x0004;

        [StructLayout(LayoutKind.Sequential)]
        struct MOUSEINPUT
        {
            public int dx, dy;
            public uint mouseData, dwFlags, time;
            public IntPtr dwExtraInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct KEYBDINPUT
        {
            public ushort wVk, wScan;
            public uint dwFlags, time;
            public IntPtr dwExtraInfo;
        }

        /// <summary>
        /// INPUT 的联合体须含最大的 MOUSEINPUT，SendInput 才认可 cbSize
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        struct InputUnion
        {
            [FieldOffset(0)] public MOUSEINPUT mi;
            [FieldOffset(0)] public KEYBDINPUT ki;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct INPUT
        {
            public uint type;
            public InputUnion u;
        }

        [DllImport("user32.dll", SetLastError = true)]
        static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);

        static INPUT Key(ushort vk, ushort scan, uint flags)
        {
            return new INPUT { type = INPUT_KEYBOARD, u = new InputUnion { ki = new KEYBDINPUT { wVk = vk, wScan = scan, dwFlags = flags } } };
        }

        static void Send(List<INPUT> inputs)
        {
            SendInput((uint)inputs.Count, inputs.ToArray(), Marshal.SizeOf(typeof(INPUT)));
        }

        /// <summary>
        /// 依次按下各键，再按相反顺序抬起，如 SendKeys(Keys.ControlKey, Keys.V) 为 Ctrl+V
        /// </summary>
        public static void SendKeys(params Keys[] keys)
        {
            List<INPUT> inputs = new List<INPUT>();
            foreach (Keys k in keys)
                inputs.Add(Key((ushort)k, 0, 0));
            for (int i = keys.Length - 1; i >= 0; i--)
                inputs.Add(Key((ushort)keys[i], 0, KEYEVENTF_KEYUP));
            Send(inputs);
        }

        /// <summary>
        /// 逐字符输入 Unicode 文字；换行按回车键输入，'\r' 略过
        /// </summary>
        public static void SendUnicode(string text)
        {
            List<INPUT> inputs = new List<INPUT>();
            foreach (char c in text)
            {
                if (c == '\r')
                    continue;
                ushort vk = c == '\n' ? (ushort)Keys.Enter : (ushort)0;
                ushort scan = c == '\n' ? (ushort)0 : c;
                uint flags = c == '\n' ? 0 : KEYEVENTF_UNICODE;
                inputs.Add(Key(vk, scan, flags));
                inputs.Add(Key(vk, scan, flags | KEYEVENTF_KEYUP));
            }
            Send(inputs);
        }
    }
}
