/*
 * Base listener whose mouse callback returns NextType.UNDO unless a subclass overrides it.
 */
using System;

namespace taldevo
{
    public class GlobalHookListener
    {
        public int level;
        public virtual NextType MouseListen(int nCode, int wParam, IntPtr lParam)
        {
            return NextType.UNDO;
        }
    }
}
