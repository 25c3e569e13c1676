namespace taldevo
{
    /// <summary>
    /// 鼠标钩子监听者的返回：UNDO 不处理、RETURN_NEXT 交给下一个、CUT_OUT 拦截该消息
    /// </summary>
    public enum NextType
    {
        UNDO,
        RETURN_NEXT,
        CUT_OUT
    }
}
