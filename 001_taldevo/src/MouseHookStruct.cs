using System.Runtime.InteropServices;

namespace taldevo
{
    /// <summary>
    /// 低级鼠标钩子 lParam 所指结构(MSLLHOOKSTRUCT)，只读光标位置
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MouseHookStruct
    {
        public POINT pt;
    }
}
