namespace taldevo
{
    /// <summary>
    /// 训练计划的一条执行动作：type 为 "text"、"miotV2" 或 "localexec"；localexec 的 value 是 Value_in_result_action 的 JSON
    /// </summary>
    public class result_action
    {
        public string type;
        public string value;
    }
}
