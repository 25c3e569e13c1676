/*
 * Pure data rules used by UserManager: interpreting the service's reply to a skill save and
 * keeping a user's shortcut list in step with a skill. Shortcuts are matched to skills through
 * their type field, which holds the skill id, and positions are recomputed from list order after
 * removals.
 */
using System;
using Newtonsoft.Json.Linq;

namespace taldevo
{
    /// <summary>
    /// UserManager 中不碰界面的规则：保存训练计划的应答、捷径格子的增删改。
    /// </summary>
    public partial class UserManager
    {
        /// <summary>
        /// 训练计划服务保存技能的应答：code 为 0 时返回 "success"，sid 为服务给的技能 id（没给时用原 id）；
        /// 没有应答返回 ""（超时）；其余原样返回，调用方按 Err 解析。
        /// </summary>
        public static string SaveResult(string content, string id, out string sid)
        {
            // sid is set first so every return path, including timeout and error, hands back the
            // original id.
            sid = id;
            if (string.IsNullOrEmpty(content))
                return "";
            try
            {
                JObject jo = JObject.Parse(content);
                // Value<int?> yields null when code is absent, so only an explicit 0 counts as
                // success.
                if (jo.Value<int?>("code") == 0)
                {
                    sid = (string)jo.SelectToken("result.id") ?? id;
                    return "success";
                }
            }
            catch (Exception) { }
            return content;
        }

        /// <summary>
        /// 技能的捷径格子：勾了就新建（排在最后，点过之前带新标记）或改名换图标（位置颜色不变），没勾就移除。
        /// </summary>
        public static void SetShortcut(UserInfo user, bool isShortcut, string from, string icon, string title, string id)
        {
            ShortcutViewBuild vb = user.shortcuts.Find(x => x.type == id);
            if (!isShortcut)
            {
                DropShortcuts(user, x => x.type == id);
            }
            else if (vb == null)
            {
                // The new cell's position index is the current count, placing it after all
                // existing cells.
                user.shortcuts.Add(new ShortcutViewBuild(id, from, title, icon, user.shortcuts.Count) { isNew = true });
            }
            else
            {
                vb.form = from;
                vb.title = title;
                vb.icon = icon;
            }
        }

        /// <summary>
        /// 移除符合条件的格子，其余按顺序重新排位（每行 4 个）；返回是否移除了。
        /// </summary>
        public static bool DropShortcuts(UserInfo user, Predicate<ShortcutViewBuild> match)
        {
            if (user.shortcuts.RemoveAll(match) == 0)
                return false;
            for (int i = 0; i < user.shortcuts.Count; i++)
            {
                // Renumbering by list index closes gaps, e.g. removing the second of three cells
                // moves the third from 2 to 1.
                user.shortcuts[i].setXY(i);
            }
            return true;
        }
    }
}
