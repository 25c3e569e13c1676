/*
 * Singleton that tracks the current user's local data together with the skill list and
 * smart-device list fetched with the token from AsrManager. It switches users in response to
 * broadcast events, writes the configuration after each change to shortcuts or examples, and
 * announces changes with broadcast codes 4028 (user), 4029 (skill list) and 4030 (shortcuts).
 * reGetSkill pages through the service and replaces skills only once every page has arrived.
 * Network work started from events or from shortcut removal runs on background threads.
 */
using System.Collections.Generic;
using System.Threading;

namespace taldevo
{
    /// <summary>
    /// 当前用户（配置 usrs 里的 UserInfo，未登录时为 "default"，登录后为资料里的 unionId）、训练计划（技能）、
    /// 捷径格子和米家设备。技能和设备经 HttpHelper 取自训练计划服务（App.trainingPlanUrl）。
    /// </summary>
    public partial class UserManager
    {
        const int LIMIT = 100;  //技能列表每页条数
        public UserInfo user;
        public List<Skill> skills = new List<Skill>();  //未取到时为空表
        public XaMiot xaMiot;
        ConfManager CFM;
        static UserManager self;

        private UserManager()
        {
            // The configuration manager and the event subscription are set up here, on the first
            // Entity call.
            CFM = ConfManager.Entity();
            App.onRadioBroadcast += onEvent;
        }

        public static UserManager Entity()
        {
            // Created lazily on the first call, which also subscribes onEvent.
            if (self == null)
            {
                self = new UserManager();
            }
            return self;
        }

        private void onEvent(int evt, object obj)
        {
            switch (evt)
            {
                case 4005://配置读完，先用默认用户
                    Switch("default");
                    break;
                case 4026://登录用户的资料
                    XaUserInfo u = obj as XaUserInfo;
                    // Skills are refetched only when the profile carries a union id and Switch
                    // actually changed the user; the fetch runs on a background thread.
                    if (u != null && u.data != null && !string.IsNullOrEmpty(u.data.unionId) && Switch(u.data.unionId))
                        new Thread(() => reGetSkill(true, null, user)) { IsBackground = true }.Start();
                    break;
                case 7002:
                    // Drops the fetched skills and the device list before falling back to the
                    // default user.
                    skills = new List<Skill>();
                    xaMiot = null;
                    Switch("default");
                    break;
            }
        }

        /// <summary>
        /// 换成 id 的用户（ConfManager.usrid，配置里没有就新建），4028 通知各界面；已是该用户时返回 false。
        /// </summary>
        bool Switch(string id)
        {
            // Switching to the current user does nothing, so no config write or 4028 broadcast
            // happens.
            if (user != null && user.id == id)
                return false;
            CFM.usrid = id;
            user = CFM.GetUserInfo();
            // The configuration is written right after the switch, so the chosen id persists.
            CFM.WriteConf();
            App.radioEvent(4028, user);
            return true;
        }

        public Skill GetSkill(string id)
        {
            return skills.Find(x => x.id == id);
        }

        /// <summary>
        /// 向服务重新取技能。all 或没给 skill 时分页取整个列表，成功后 4029，返回是否取到且 skill（给了的话）仍在；
        /// 否则只查 skill 是否还在：取 id 之后的第一条（lastSkillId = id - 1，limit = 1）。
        /// </summary>
        public bool reGetSkill(bool all, Skill skill, UserInfo user)
        {
            string token = AsrManager.Entity().getToken();
            // Without a token no request is made and false is returned.
            if (token == null)
                return false;
            if (all || skill == null)
            {
                List<Skill> list = new List<Skill>();
                // Each page starts after the numeric id of the previous page's last skill, e.g.
                // with LIMIT 100 a page ending at id 250 makes the next request use 250.
                for (int last = 0, next; ; last = next)
                {
                    List<Skill> page = HttpHelper.request_TrainingPlan_List(0, last, LIMIT, token);
                    // A failed page abandons the whole fetch and leaves skills unchanged.
                    if (page == null)
                        return false;
                    list.AddRange(page);
                    // Stops on a short page, a non-numeric last id, or an id not larger than the
                    // previous cursor, which keeps the loop from repeating the same page forever.
                    if (page.Count < LIMIT || !int.TryParse(page[page.Count - 1].id, out next) || next <= last)
                        break;
                }
                skills = list;
                App.radioEvent(4029, user);
                // skill is non-null here only when all is true.
                return skill == null || GetSkill(skill.id) != null;
            }
            int sid;
            if (!int.TryParse(skill.id, out sid))
                return false;
            // Asking for one item after sid - 1 returns the skill itself if it exists; e.g. for id
            // 57 a result of 58 means 57 is gone.
            List<Skill> one = HttpHelper.request_TrainingPlan_List(0, sid - 1, 1, token);
            return one != null && one.Count > 0 && one[0].id == skill.id;
        }

        /// <summary>
        /// 新建（id 为空）或修改技能；成功后按 isShortcut 增删改捷径格子（from 为格子来源 "TrainingPlan"/"Shortcut"），
        /// 再取列表（4030、4029）。返回 "success"、""（超时）或服务的错误 JSON。
        /// </summary>
        public string addSkill(bool isShortcut, string from, string icon, string title, string id, List<Query_Items> queries, List<result_action> results, bool randomReply)
        {
            string sid;
            string res = SaveResult(HttpHelper.request_TrainingPlan_Build(id, queries, results, randomReply, AsrManager.Entity().getToken()), id, out sid);
            if (res != "success")
                return res;
            // sid is the id the service gave, so a new skill's shortcut is keyed by its real id.
            SetShortcut(user, isShortcut, from, icon, title, sid);
            CFM.WriteConf();
            App.radioEvent(4030, user);
            // If the refetch fails, 4029 is still sent so views redraw with the current list.
            if (!reGetSkill(true, null, user))
                App.radioEvent(4029, user);
            return res;
        }

        public bool removeSkill(string id)
        {
            // The local list and shortcuts change only after the service confirms the delete.
            if (!HttpHelper.request_TrainingPlan_Delete(id, AsrManager.Entity().getToken()))
                return false;
            skills.RemoveAll(x => x.id == id);
            // The configuration is written and 4030 sent only when a shortcut was actually
            // removed.
            if (DropShortcuts(user, x => x.type == id))
            {
                CFM.WriteConf();
                App.radioEvent(4030, user);
            }
            App.radioEvent(4029, user);
            return true;
        }

        public void removeExamples(int index)
        {
            // index must lie within examples (four entries by default), otherwise the list indexer
            // throws.
            user.examples[index] = false;
            CFM.WriteConf();
            App.radioEvent(4029, user);
        }

        public void addShortcut(string title)
        {
            user.shortcuts.Add(new ShortcutViewBuild(title, user.shortcuts.Count) { isNew = true });
            CFM.WriteConf();
            App.radioEvent(4030, user);
        }

        /// <summary>
        /// 移除捷径格子；应用、文件、文件夹、网址捷径（来源 "Shortcut"，不是内置的 "Xa"）本身是服务上的技能，一并删除。
        /// </summary>
        public void removeShortcut(ShortcutViewBuild viewBuild)
        {
            // Matches the given cell by reference and also any cell with the same type and title.
            DropShortcuts(user, x => x == viewBuild || x.type == viewBuild.type && x.title == viewBuild.title);
            CFM.WriteConf();
            App.radioEvent(4030, user);
            // Skill deletion is a network call, so it runs on a background thread after the local
            // removal is already saved.
            if (viewBuild.form == "Shortcut" && viewBuild.type != "Xa")
                new Thread(() => removeSkill(viewBuild.type)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 重新取米家设备；取不到时保留上次的 xaMiot，返回 null。
        /// </summary>
        public XaMiot reGetMiot()
        {
            XaMiot m = HttpHelper.Load_Miot_List(AsrManager.Entity().getToken());
            // A null result leaves the previous device list in place.
            if (m != null)
                xaMiot = m;
            return m;
        }
    }
}
