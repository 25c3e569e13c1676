using System.Collections.Generic;

namespace taldevo
{
    /// <summary>
    /// 每个用户的本地数据，随 Config.usrs 一起存入配置文件
    /// </summary>
    public class UserInfo
    {
        public string id;
        /// <summary>
        /// 小爱捷径面板上的快捷方式
        /// </summary>
        public List<ShortcutViewBuild> shortcuts = new List<ShortcutViewBuild>();
        /// <summary>
        /// 剪贴板历史的文件路径，前 topSize 条为置顶
        /// </summary>
        public List<string> clipboards = new List<string>();
        public int topSize;
        /// <summary>
        /// 4 个内置训练计划示例是否仍显示
        /// </summary>
        public List<bool> examples = new List<bool> { true, true, true, true };

        public UserInfo(string id)
        {
            this.id = id;
        }
    }
}
