using System.Runtime.InteropServices;

namespace taldevo
{
    /// <summary>
    /// 低级键盘钩子 lParam 所指结构(KBDLLHOOKSTRUCT)，只读虚拟键码
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KeyboardHookStruct
    {
        public int vkCode;
    }
}
