namespace taldevo
{
    /// <summary>
    /// HttpHelper.HttpTranslate 的类型：1 为语种识别(中英互译先识别语种)
    /// </summary>
    public enum ImeType
    {
        ENGLISH_CHINESE = 1
    }
}
