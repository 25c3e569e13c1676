using System.Collections.Generic;

namespace taldevo
{
    /// <summary>
    /// 训练计划(技能)，技能服务 skillsList 返回的 JSON；类名须保持 "Skill"
    /// </summary>
    public class Skill
    {
        public string id;
        public Train_Trigger trigger;
        public List<result_action> results;
        /// <summary>
        /// "randomPick" 随机回复，"default" 依次执行
        /// </summary>
        public string strategy;
    }
}
