namespace taldevo
{
    /// <summary>
    /// GlobalHook 键盘事件(4017)的内容：wParam 为消息(256/260 按下，257/261 抬起)
    /// </summary>
    public class HookEvent
    {
        public int wParam;
        public KeyboardHookStruct keyboard;
    }
}
