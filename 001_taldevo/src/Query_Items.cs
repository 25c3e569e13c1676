namespace taldevo
{
    /// <summary>
    /// 训练计划的一条触发语，如 {"type":"text","value":"工作"}
    /// </summary>
    public class Query_Items
    {
        public string type;
        public string value;

        public Query_Items(string type, string value)
        {
            this.type = type;
            this.value = value;
        }
    }
}
