/*
 * Registers system-wide Win32 hot keys against the main WPF window and turns their WM_HOTKEY
 * messages into application broadcasts. A shortcut text such as "Ctrl + Shift + A" is split by
 * ParseShortcut into a KeyModifiers flag set and a virtual key (via stringToKey). RegisterHotKey
 * then moves onto the main window's dispatcher, registers through user32 and, on success, hooks
 * the window's message source so that HotKeyHook sees the presses. The singleton listens on
 * App.onRadioBroadcast and re-registers the print-screen hot key when events 4005 or 4025 arrive.
 * The registration outcome goes out as event 7019, and each press of that key as event 8004.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

using Keys = System.Windows.Forms.Keys;

namespace taldevo
{
    /// <summary>
    /// 热键ID
    /// </summary>
    public enum HOTKEY_ID
    {
        /// <summary>
        /// These values are the ids handed to user32 RegisterHotKey and returned in the wParam of
        /// WM_HOTKEY, which is how HotKeyHook tells the keys apart; each must be unique for the
        /// window.
        /// </summary>
        Open_Prtsc = 102,
        Esc = 103,
        Del = 104,
        Alt_F4 = 105
    }
}

namespace taldevo.core
{
    public class HotKeyHelper
    {
        /// <summary>
        /// Lazily created single instance; the first call to Entity builds it, and that
        /// construction is what subscribes onEvent to the broadcasts.
        /// </summary>
        private static HotKeyHelper self;
        public static HotKeyHelper Entity()
        {
            if (self == null)
                self = new HotKeyHelper();
            return self;
        }

        /// <summary>
        /// Private so all access goes through Entity; broadcasts raised before Entity is first
        /// called never reach onEvent.
        /// </summary>
        private HotKeyHelper()
        {
            App.onRadioBroadcast += new App.OnRadioBroadcast(onEvent);
        }
        /// <summary>
        /// Both event codes lead to the same re-registration, which reads the print-screen shortcut
        /// from configuration each time, so a changed setting takes effect on the next such event.
        /// </summary>
        public void onEvent(int evt, object obj)
        {
            switch (evt)
            {
                case 4005:
                    RegPrtsc();
                    break;
                case 4025:
                    RegPrtsc();
                    break;
            }
        }

        /// <summary>
        /// Win32 message number of WM_HOTKEY, posted to the window that registered a hot key.
        /// </summary>
        static int WM_HOTKEY = 0x0312;

        /// <summary>
        /// 处理热键event
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr HotKeyHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam,
            ref bool handled)
        {
            // Installed through HwndSource.AddHook, so every message of the main window passes
            // here; only WM_HOTKEY is acted on, and any other message returns with handled left
            // false.
            if (msg == WM_HOTKEY)
            {
                int id = wParam.ToInt32();
                switch (id)
                {
                    case (int)HOTKEY_ID.Open_Prtsc:
                        App.radioEvent(8004, "HOT KEY");
                        break;
                }
                // Every WM_HOTKEY is marked handled, including ids with no case above such as
                // Alt_F4, so WPF does no further processing of it.
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// 注册Prtsc
        /// </summary>
        public void RegPrtsc()
        {
            // Example: a configured "Ctrl + Print Screen" splits on " + " into Ctrl and Print
            // Screen, giving KeyModifiers.Ctrl (2) and the print-screen virtual key (0x2C). The
            // array holds boxed values, so the casts below depend on ParseShortcut's order:
            // modifiers first, key second.
            object[] res = ParseShortcut(ConfManager.Entity().conf.xiaoAiInfo.PrtscrKey, " + ");
            // Unregistering first matters because user32 keeps an older registration with the same
            // window and id alongside a new one, so the previous combination would keep firing
            // after the shortcut changes.
            UnRegisterHotKey(MainWindow.main, (int)HOTKEY_ID.Open_Prtsc);
            // The bool from registration is false when, for example, another program already holds
            // the combination; it is broadcast as event 7019 for listeners to act on.
            App.radioEvent(7019, RegisterHotKey(MainWindow.main, (int)HOTKEY_ID.Open_Prtsc, (KeyModifiers)res[0], (Keys)res[1]));
        }

        /// <summary>
        /// 注册AltF4
        /// </summary>
        public void RegAltF4()
        {
            // Fixed combination: "Alt" gives modifier 1 and "F4" parses by name to Key.F4; the
            // registration result is not reported.
            object[] res = ParseShortcut("Alt + F4", " + ");
            RegisterHotKey(MainWindow.main, (int)HOTKEY_ID.Alt_F4, (KeyModifiers)res[0], (Keys)res[1]);
        }

        /**
         * 
         * @param input_window: main window
         * @param hotkey_ID:  热键ID
         * @param keyModifiers : 修饰符
         * @param key : 按键
         * @return
         */
        public bool RegisterHotKey(Window input_window, int hotkey_ID, KeyModifiers keyModifiers, Keys key)
        {
            // Dispatcher.Invoke runs the delegate synchronously on the main window's UI thread, so
            // isCan is written before the return below reads it; WindowInteropHelper and
            // HwndSource are used on that thread.
            var isCan = false;
            MainWindow.main.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                var window_handle = new WindowInteropHelper(input_window).Handle;

                // With an IntPtr as first argument, this call resolves to the user32 import at the
                // end of the class, not to this method; the key goes in as its integer virtual-key
                // code.
                isCan = RegisterHotKey(window_handle, hotkey_ID, keyModifiers, (int)key);

                // The message hook is added only after a successful registration, and only when
                // the handle has a WPF HwndSource.
                if (isCan)
                {
                    var _source = HwndSource.FromHwnd(window_handle);
                    if (_source != null)
                        _source.AddHook(HotKeyHook);
                }
            }));
            return isCan;
        }

        /**
         *  注销热键，因为当应用程序关闭不注销热键,就依然会监听该热键
         *  @param input_window    main window
         *  @param hotkey_ID       旧有的热键ID
         */
        public void UnRegisterHotKey(Window input_window, int hotkey_ID)
        {
            // Runs on the UI thread like RegisterHotKey; the user32 result is discarded, so
            // unregistering an id that was never registered passes silently.
            MainWindow.main.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                var window_handle = new WindowInteropHelper(input_window).Handle;
                UnregisterHotKey(window_handle, hotkey_ID);
            })
           );
        }

        /// <summary>
        /// 解析快捷键
        /// </summary>
        /// <param name="text"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        public object[] ParseShortcut(string text, string separator)
        {
            // Only "Ctrl", "Control", "Alt" and "Shift" set modifiers, compared after trimming and
            // case-sensitively; this parser never produces KeyModifiers.WindowsKey.
            bool isAlt = false, isCtrl = false, isShift = false;
            KeyModifiers keyModifiers = KeyModifiers.None; //初始化修饰符
            Keys key = Keys.None;
            // Empty parts are dropped; the text must leave at least one part, because the last
            // part is always read as the key.
            var array = text.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in array)
            {
                if (item.Trim() == "Ctrl" || item.Trim() == Keys.Control.ToString())
                    isCtrl = true;
                if (item.Trim() == Keys.Alt.ToString())
                    isAlt = true;
                if (item.Trim() == Keys.Shift.ToString())
                    isShift = true;
            }
            
            //设置主修饰符
            if (isCtrl)
                keyModifiers = keyModifiers | KeyModifiers.Ctrl;
            if (isAlt)
                keyModifiers = keyModifiers | KeyModifiers.Alt;
            if (isShift)
                keyModifiers = keyModifiers | KeyModifiers.Shift;

            // The last part is taken as the key even if it is a modifier name. Example: "Ctrl +
            // Shift + A" gives Ctrl|Shift = 2|4 = 6 and Keys.A (0x41).
            key = stringToKey((string)array.GetValue(array.Length - 1));
            return new object[] { keyModifiers, key };
        }

        /// <summary>
        /// Maps display names to WPF Key values, then to Win32 virtual keys; WinForms Keys uses the
        /// same numbers as virtual-key codes, so the final cast keeps the value.
        /// </summary>
        private static Keys stringToKey(string str)
        {
            Key key = Key.None;
            try
            {
                switch (str)
                {
                    // WPF names the digit keys D0 to D9, so "7" is parsed as "D7".
                    case "0":
                    case "1":
                    case "2":
                    case "3":
                    case "4":
                    case "5":
                    case "6":
                    case "7":
                    case "8":
                    case "9":
                        key = (Key)Enum.Parse(typeof(Key), "D" + str);
                        break;
                    case "Caps Lock":
                        key = Key.Capital;
                        break;
                    case "Esc":
                        key = Key.Escape;
                        break;
                    case "`":
                        key = Key.Oem3;
                        break;
                    case "/":
                        key = Key.Oem2;
                        break;
                    case ".":
                        key = Key.OemPeriod;
                        break;
                    case ",":
                        key = Key.OemComma;
                        break;
                    case ";":
                        key = Key.Oem1;
                        break;
                    case "'":
                        key = Key.Oem7;
                        break;
                    case "[":
                        key = Key.Oem4;
                        break;
                    case "]":
                        key = Key.Oem6;
                        break;
                    case @"\":
                        key = Key.Oem5;
                        break;
                    case "=":
                        key = Key.OemPlus;
                        break;
                    case "-":
                        key = Key.OemMinus;
                        break;
                    case "Backspace":
                        key = Key.Back;
                        break;
                    case "Print Screen":
                        key = Key.Snapshot;
                        break;
                    case "Page Up":
                        key = Key.Prior;
                        break;
                    case "Page Down":
                        key = Key.Next;
                        break;
                    case "Scroll Lock":
                        key = Key.Scroll;
                        break;
                    case "NumPad+":
                        key = Key.Add;
                        break;
                    case "NumPad-":
                        key = Key.Subtract;
                        break;
                    case "NumPad/":
                        key = Key.Divide;
                        break;
                    case "NumPad*":
                        key = Key.Multiply;
                        break;
                    case "NumPad.":
                        key = Key.Decimal;
                        break;
                    case "Num Lock":
                        key = Key.NumLock;
                        break;
                    case "Volume Mute":
                        key = Key.VolumeMute;
                        break;
                    case "Volume Down":
                        key = Key.VolumeDown;
                        break;
                    case "Volume Up":
                        key = Key.VolumeUp;
                        break;
                    default:
                        // Any other name must match a Key member exactly, e.g. "F4" or "A";
                        // Enum.Parse is case-sensitive in this form.
                        key = (Key)Enum.Parse(typeof(Key), str);
                        break;
                }
            }
            catch (Exception)
            {

            }
            return (Keys)KeyInterop.VirtualKeyFromKey(key);
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the failure reason after a false
        /// return.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, KeyModifiers fsModifiers, int vk);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}

namespace taldevo
{
    /// <summary>
    /// 修饰符
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [Flags]
    [TypeConverterAttribute(typeof(System.Windows.Forms.KeysConverter))]
    public enum KeyModifiers
    {
        /// <summary>
        /// The values equal the Win32 MOD_ALT, MOD_CONTROL, MOD_SHIFT and MOD_WIN flags, so a
        /// combined value is passed to RegisterHotKey unchanged.
        /// </summary>
        None = 0,
        Alt = 1,
        Ctrl = 2,
        Shift = 4,
        WindowsKey = 8
    }
}
