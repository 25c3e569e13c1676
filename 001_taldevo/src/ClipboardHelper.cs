/*
 * Copies the current selection out of the foreground application and returns it as text, using the
 * Win32 clipboard functions directly. GetText empties the clipboard through Clear, sends the copy
 * keystroke, then polls for Unicode text. While it runs it broadcasts CLIPBOARD_MONITOR_PAUSE, so
 * listeners can tell that these clipboard changes come from here.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace taldevo
{
    class ClipboardHelper
    {
        [DllImport("User32")]
        internal static extern bool OpenClipboard(IntPtr hWndNewOwner);
        [DllImport("User32")]
        internal static extern bool CloseClipboard();
        [DllImport("User32")]
        internal static extern bool EmptyClipboard();
        [DllImport("User32")]
        internal static extern bool IsClipboardFormatAvailable(int format);
        [DllImport("User32")]
        internal static extern IntPtr GetClipboardData(int uFormat);
        [DllImport("User32", CharSet = CharSet.Unicode)]
        internal static extern IntPtr SetClipboardData(int uFormat, IntPtr hMem);

        public static String GetText()
        {
            App.radioEvent(SHORTCUT.CLIPBOARD_MONITOR_PAUSE, true);
            // Emptying first means any text found afterwards came from the keystroke below, not
            // from an older copy.
            Clear();
            String text = string.Empty;
            // Up to three rounds, each waiting 80 ms before sending the keystroke again. The loop
            // stops at the first non-empty string; otherwise the result is whatever the last read
            // gave, possibly empty.
            for (int i = 0; i < 3; i++)
            {
                Thread.Sleep(80);
                InputUtil.SendKeys(Keys.ControlKey, Keys.C);
                OpenClipboard(IntPtr.Zero);

                if (IsClipboardFormatAvailable(13))
                {
                    IntPtr handle = GetClipboardData(13);

                    if (handle != IntPtr.Zero)
                    {
                        text = Marshal.PtrToStringUni(handle);
                        if (!String.IsNullOrEmpty(text)) { CloseClipboard(); break; }
                    }
                }
                CloseClipboard();
            }
            // The resume event goes out 200 ms later on a separate thread, so the clipboard update
            // lands while the pause is still on and the caller gets the text without waiting.
            new Thread(() =>
            {
                Thread.Sleep(200);
                App.radioEvent(SHORTCUT.CLIPBOARD_MONITOR_PAUSE, false);
            }).Start();
            return text;
        }
        public static void Clear()
        {
            // Retries up to three times, 80 ms apart, until the clipboard can be opened.
            int attempts = 0;
            while (!OpenClipboard(IntPtr.Zero))
            {
                if (++attempts >= 3) return;
                Thread.Sleep(80);
            }
            EmptyClipboard();
            CloseClipboard();
        }
    }
}
