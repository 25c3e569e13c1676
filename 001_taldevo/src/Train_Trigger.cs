/*
 * Holds a training plan's trigger condition: the relation string op and the list of trigger
 * queries, stored as passed to the constructor.
 */
using System.Collections.Generic;

namespace taldevo
{
    /// <summary>
    /// 训练计划的触发条件：op 为各触发语之间的关系(目前总是 "or")
    /// </summary>
    public class Train_Trigger
    {
        public string op;
        public List<Query_Items> items;

        public Train_Trigger(string op, List<Query_Items> items)
        {
            this.op = op;
            this.items = items;
        }
    }
}
