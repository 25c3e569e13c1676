/*
 * Plain data holders: one carries a shortcut name with an execution type and value, the other
 * bundles an id, type, trigger, result list, strategy and scope, all assigned by its constructor.
 */
using RestSharp;
using RestSharp.Authenticators;
using System.Collections.Generic;
using System.Windows.Forms;

namespace taldevo
{
    /// <summary>
    /// 用户发送数据的结构
    /// </summary>
    public class Value_in_result_action
    {
        /// <summary>
        /// The shortcut name starts as a single colon until it is assigned.
        /// </summary>
        public string ShortcutName = ":";
        public string exectype;
        public string execvalue;
    }
    public class Build_Request_JSON
    {
        public string id;
        public string type;
        public Train_Trigger trigger;
        public List<result_action> results;
        public string strategy;
        public int scope;

        /// <summary>
        /// Each argument is stored as given, so the results list is shared with the caller rather
        /// than copied.
        /// </summary>
        public Build_Request_JSON(string id, string type, Train_Trigger trigger, List<result_action> results, string strategy, int scope)
        {

            this.id = id;
            this.type = type;
            this.trigger = trigger;
            this.results = results;
            this.strategy = strategy;
            this.scope = scope;



        }
    }
}
