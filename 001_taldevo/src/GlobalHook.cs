/*
 * Installs a desktop-wide low-level mouse hook and, on demand, a low-level keyboard hook, and
 * decides for each input message whether it reaches other programs. A mouse message first raises
 * app events (8012 on a left press, 8013 when the pointer reaches the left screen edge). It then
 * passes through the listeners in ascending level until one stops the pass or swallows the
 * message. Keyboard messages are raised through onHookEvent as 4017. Listeners get nothing until
 * isInitDone is set, and Entity must first run on a thread with a message loop, because Windows
 * calls a low-level hook on the thread that installed it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace taldevo
{
    /// <summary>
    /// 全局低级鼠标/键盘钩子。鼠标消息按level从小到大交给各GlobalHookListener：
    /// UNDO交给下一个，RETURN_NEXT不再往下交，CUT_OUT拦截。键盘钩子只在录制快捷键时打开。
    /// </summary>
    public class GlobalHook
    {
        /// <summary>
        /// Returned by GetEventType, where double-clicks and wheel messages map to None.
        /// </summary>
        public enum MouseEventType
        {
            None,
            MouseDown,
            MouseUp
        }

        public const int WM_MOUSEMOVE = 0x200;

        private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc proc, IntPtr hMod, int threadId);
        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hook);
        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hook, int nCode, IntPtr wParam, IntPtr lParam);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetModuleHandle(string name);

        /// <summary>
        /// Created lazily by Entity with no locking, so the thread of the first call owns the mouse
        /// hook.
        /// </summary>
        private static GlobalHook self;
        /// <summary>
        /// 配置和DM、AM、AS初始化完后才把鼠标消息交给监听者
        /// </summary>
        public bool isInitDone;
        /// <summary>
        /// Raised on the hook thread for every keyboard message while keyHook is installed, with
        /// 4017 and a HookEvent.
        /// </summary>
        public event Action<int, object> onHookEvent;

        /// <summary>
        /// Kept sorted by ascending level and locked both here on insert and in MouseProc while it
        /// is copied.
        /// </summary>
        private readonly List<GlobalHookListener> listeners = new List<GlobalHookListener>();
        /// <summary>
        /// The delegates are held in fields so the garbage collector keeps them alive while Windows
        /// holds the native callback pointers.
        /// </summary>
        private readonly HookProc mouseProc;
        private readonly HookProc keyProc;
        private readonly IntPtr mouseHook;
        /// <summary>
        /// Zero means the keyboard hook is not installed; StartKeyboard and StopKeyboard test it so
        /// the hook is neither installed twice nor removed twice.
        /// </summary>
        private IntPtr keyHook;
        private bool isCut;
        /// <summary>
        /// Holds the edge state of the previous move, so 8013 is posted once per arrival at the
        /// edge rather than on every move there.
        /// </summary>
        private bool atEdge;

        /// <summary>
        /// 须在有消息循环的UI线程创建
        /// </summary>
        private GlobalHook()
        {
            mouseProc = MouseProc;
            keyProc = KeyProc;
            // threadId 0 together with the module handle of the running executable hooks mouse
            // input from all threads on the desktop.
            mouseHook = SetWindowsHookEx(14, mouseProc, GetModuleHandle(null), 0);//WH_MOUSE_LL
        }

        public static GlobalHook Entity()
        {
            if (self == null)
            {
                self = new GlobalHook();
            }
            return self;
        }

        /// <summary>
        /// Inserts before the first listener with a higher level, so equal levels run in the order
        /// they were added: with levels 1,3,5 a new level-3 listener lands at index 2, after the
        /// existing 3. The passed level overwrites the listener's own, and adding one listener
        /// twice makes it run twice.
        /// </summary>
        public void AddListener(int level, GlobalHookListener listener)
        {
            listener.level = level;
            lock (listeners)
            {
                int i = listeners.FindIndex(l => l.level > level);
                listeners.Insert(i < 0 ? listeners.Count : i, listener);
            }
        }

        public static MouseButtons GetButton(int wParam)
        {
            switch (wParam)
            {
                // 0x201 to 0x203 are WM_LBUTTONDOWN, WM_LBUTTONUP and WM_LBUTTONDBLCLK; the right
                // and middle groups follow the same order.
                case 0x201:
                case 0x202:
                case 0x203:
                    return MouseButtons.Left;
                case 0x204:
                case 0x205:
                case 0x206:
                    return MouseButtons.Right;
                case 0x207:
                case 0x208:
                case 0x209:
                    return MouseButtons.Middle;
                default:
                    return MouseButtons.None;
            }
        }

        public static MouseEventType GetEventType(int wParam)
        {
            switch (wParam)
            {
                case 0x201:
                case 0x204:
                case 0x207:
                // 0x20B and 0x20C are the X-button down and up, for which GetButton returns None;
                // the wheel message 0x20A is None in both methods.
                case 0x20B:
                    return MouseEventType.MouseDown;
                case 0x202:
                case 0x205:
                case 0x208:
                case 0x20C:
                    return MouseEventType.MouseUp;
                default:
                    return MouseEventType.None;
            }
        }

        /// <summary>
        /// 录制按键：b为true时按键不再传给其它程序
        /// </summary>
        public void StartKeyboard(bool b)
        {
            // A repeat call only changes isCut, because the hook itself is installed once.
            isCut = b;
            if (keyHook == IntPtr.Zero)
            {
                keyHook = SetWindowsHookEx(13, keyProc, GetModuleHandle(null), 0);//WH_KEYBOARD_LL
            }
        }

        public void StopKeyboard()
        {
            if (keyHook != IntPtr.Zero)
            {
                UnhookWindowsHookEx(keyHook);
                keyHook = IntPtr.Zero;
            }
        }

        private IntPtr MouseProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // A negative nCode, and every message before init, skips the listeners and goes
            // straight to CallNextHookEx.
            if (nCode >= 0 && isInitDone)
            {
                int msg = (int)wParam;
                if (GetEventType(msg) == MouseEventType.MouseDown && GetButton(msg) == MouseButtons.Left)
                {
                    App.radioEvent(8012, null);//点击别处隐藏面板：各面板要在界面线程（钩子所在线程）查看指针位置
                }
                else if (msg == WM_MOUSEMOVE)
                {
                    // 不按键时指针碰到屏幕最左边缘，显示能力面板
                    bool at = Marshal.ReadInt32(lParam) <= SystemInformation.VirtualScreen.Left && Control.MouseButtons == MouseButtons.None;
                    if (at && !atEdge)
                    {
                        post(8013);
                    }
                    atEdge = at;
                }
                GlobalHookListener[] ls;
                // Copying under the lock lets listeners be added from another thread while this
                // pass runs.
                lock (listeners)
                {
                    ls = listeners.ToArray();
                }
                foreach (GlobalHookListener listener in ls)
                {
                    NextType next = listener.MouseListen(nCode, msg, lParam);
                    if (next == NextType.CUT_OUT)
                    {
                        // Returning non-zero without calling CallNextHookEx stops the message from
                        // reaching other hooks and windows.
                        return (IntPtr)1;
                    }
                    if (next == NextType.RETURN_NEXT)
                    {
                        // RETURN_NEXT ends the listener pass, but the message still goes on to
                        // CallNextHookEx below.
                        break;
                    }
                }
            }
            return CallNextHookEx(mouseHook, nCode, wParam, lParam);
        }

        private IntPtr KeyProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                // Marshal.PtrToStructure copies the native key data into a managed struct before
                // the callback returns.
                onHookEvent?.Invoke(4017, new HookEvent { wParam = (int)wParam, keyboard = (KeyboardHookStruct)Marshal.PtrToStructure(lParam, typeof(KeyboardHookStruct)) });
                if (isCut)
                {
                    return (IntPtr)1;
                }
            }
            return CallNextHookEx(keyHook, nCode, wParam, lParam);
        }

        /// <summary>
        /// 钩子回调要尽快返回，事件排到UI线程稍后广播（处理者要读窗口状态）
        /// </summary>
        private static void post(int evt)
        {
            // BeginInvoke queues the broadcast and returns at once, so the hook callback is not
            // held up.
            App.Current.Dispatcher.BeginInvoke(new Action(() => App.radioEvent(evt, null)));
        }
    }
}
