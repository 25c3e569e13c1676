using System;
using System.Runtime.InteropServices;
using System.Text;

namespace taldevo.ui.prtsc
{
    /// <summary>
    /// 枚举窗口、取窗口位置等 user32 调用（截图时吸附窗口用）
    /// </summary>
    public static class Win32Utils
    {
        public delegate bool EnumWindowsProc(int hWnd, int lParam);

        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowsProc proc, int lParam);

        [DllImport("user32.dll")]
        public static extern bool EnumChildWindows(IntPtr parent, EnumWindowsProc proc, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT rect);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int cmd);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool GetCaretPos(out System.Drawing.Point p);

        [DllImport("user32.dll")]
        private static extern IntPtr GetAncestor(IntPtr hWnd, uint flags);

        /// <summary>
        /// 顶层父窗口（顶层窗口返回自身）
        /// </summary>
        public static IntPtr GetTopParent(IntPtr hWnd)
        {
            return GetAncestor(hWnd, 2); // GA_ROOT
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// 可吸附的窗口：顶层父窗口和物理像素位置
    /// </summary>
    public class WinForm
    {
        public IntPtr ParentHandle { get; }
        public System.Drawing.Rectangle Rect { get; }

        public WinForm(IntPtr handle, IntPtr parentHandle, int left, int top, int right, int bottom)
        {
            ParentHandle = parentHandle;
            Rect = System.Drawing.Rectangle.FromLTRB(left, top, right, bottom);
        }
    }
}
