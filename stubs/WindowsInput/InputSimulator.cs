// Stand-in for InputSimulator (namespace WindowsInput), which no registry here serves:
// the keyboard and mouse calls the tray app makes, sent through user32 SendInput.
using System;
using System.Runtime.InteropServices;
using WindowsInput.Native;

namespace WindowsInput.Native
{
    /// <summary>Win32 虚拟键码（整数可直接强转，如 '0'..'9'、13 回车）</summary>
    public enum VirtualKeyCode : ushort
    {
        RCONTROL = 0xA3,
    }
}

namespace WindowsInput
{
    public interface IKeyboardSimulator
    {
        IKeyboardSimulator KeyDown(VirtualKeyCode keyCode);
        IKeyboardSimulator KeyUp(VirtualKeyCode keyCode);
    }

    public interface IMouseSimulator
    {
        IMouseSimulator RightButtonClick();
        IMouseSimulator VerticalScroll(int scrollAmountInClicks);
    }

    public class InputSimulator
    {
        public IKeyboardSimulator Keyboard { get; } = new KeyboardSimulator();
        public IMouseSimulator Mouse { get; } = new MouseSimulator();
    }

    internal class KeyboardSimulator : IKeyboardSimulator
    {
        private const uint KEYEVENTF_EXTENDEDKEY = 0x1, KEYEVENTF_KEYUP = 0x2;

        public IKeyboardSimulator KeyDown(VirtualKeyCode keyCode) => Send(keyCode, 0);

        public IKeyboardSimulator KeyUp(VirtualKeyCode keyCode) => Send(keyCode, KEYEVENTF_KEYUP);

        private IKeyboardSimulator Send(VirtualKeyCode keyCode, uint flags)
        {
            // 右 Ctrl 属于扩展键
            if (keyCode == VirtualKeyCode.RCONTROL) flags |= KEYEVENTF_EXTENDEDKEY;
            // Only right Ctrl gets KEYEVENTF_EXTENDEDKEY here, whereas InputSimulator also flags
            // the other extended keys, such as the arrows, Insert, Delete, Home, End and Page
            // Up/Down.
            Input.Send(new Input.INPUT { type = Input.KEYBOARD, u = new Input.UNION { ki = new Input.KEYBDINPUT { wVk = (ushort)keyCode, dwFlags = flags } } });
            return this;
        }
    }

    internal class MouseSimulator : IMouseSimulator
    {
        private const uint RIGHTDOWN = 0x8, RIGHTUP = 0x10, WHEEL = 0x800;
        private const int WHEEL_DELTA = 120;

        public IMouseSimulator RightButtonClick()
        {
            Input.Send(Mouse(RIGHTDOWN, 0), Mouse(RIGHTUP, 0));
            return this;
        }

        public IMouseSimulator VerticalScroll(int scrollAmountInClicks)
        {
            Input.Send(Mouse(WHEEL, scrollAmountInClicks * WHEEL_DELTA));
            return this;
        }

        private static Input.INPUT Mouse(uint flags, int data) =>
            new Input.INPUT { type = Input.MOUSE, u = new Input.UNION { mi = new Input.MOUSEINPUT { dwFlags = flags, mouseData = data } } };
    }

    internal static class Input
    {
        public const uint MOUSE = 0, KEYBOARD = 1;

        [StructLayout(LayoutKind.Sequential)]
        public struct MOUSEINPUT { public int dx, dy, mouseData; public uint dwFlags, time; public IntPtr dwExtraInfo; }

        [StructLayout(LayoutKind.Sequential)]
        public struct KEYBDINPUT { public ushort wVk, wScan; public uint dwFlags, time; public IntPtr dwExtraInfo; }

        [StructLayout(LayoutKind.Explicit)]
        public struct UNION { [FieldOffset(0)] public MOUSEINPUT mi; [FieldOffset(0)] public KEYBDINPUT ki; }

        [StructLayout(LayoutKind.Sequential)]
        public struct INPUT { public uint type; public UNION u; }

        [DllImport("user32.dll")]
        private static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);

        /// <summary>
        /// The count that SendInput returns is dropped, so undelivered inputs pass silently, unlike
        /// InputSimulator, which throws when fewer inputs are sent than were given.
        /// </summary>
        public static void Send(params INPUT[] inputs) => SendInput((uint)inputs.Length, inputs, Marshal.SizeOf(typeof(INPUT)));
    }
}
