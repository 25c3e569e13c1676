using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace taldevo.Tests
{
    /// <summary>
    /// 小爱捷径与训练计划中 Mono 能走到的部分
    /// </summary>
    public class ShortcutPlanTests
    {
        // 保存技能的应答：成功给出服务的 id（没给时用原 id），没有应答为 ""（超时），错误原样交给调用方按 Err 解析
        [Fact]
        public void SaveAnswerGivesSuccessTimeoutOrTheError()
        {
            string sid;
            Assert.Equal("success", UserManager.SaveResult("{\"code\":0,\"message\":\"success\",\"result\":{\"id\":\"12\"}}", "", out sid));
            Assert.Equal("12", sid);
            Assert.Equal("success", UserManager.SaveResult("{\"code\":0}", "5", out sid));
            Assert.Equal("5", sid);
            Assert.Equal("", UserManager.SaveResult(null, "5", out sid));
            string err = "{\"error\":{\"code\":404,\"msg\":\"{\\\"message\\\":\\\"skill not found\\\"}\"}}";
            Assert.Equal(err, UserManager.SaveResult(err, "5", out sid));
        }

        // 勾选“添加为捷径”时新格子排在最后并带新标记；再保存只改名称和图标（位置、颜色、标记不变）；不勾则移除
        [Fact]
        public void SavedSkillAddsUpdatesOrRemovesItsTile()
        {
            UserInfo user = new UserInfo("u");
            user.shortcuts.Add(new ShortcutViewBuild("截图", 0));
            UserManager.SetShortcut(user, true, "TrainingPlan", "trainingPlan", "上班", "12");
            ShortcutViewBuild tile = user.shortcuts[1];
            Assert.Equal(new[] { "12", "TrainingPlan", "上班" }, new[] { tile.type, tile.form, tile.title });
            Assert.Equal(1, tile.x);
            Assert.True(tile.isNew);
            tile.isNew = false;
            string color = tile.color;
            UserManager.SetShortcut(user, true, "Shortcut", "web", "下班", "12");
            Assert.Same(tile, user.shortcuts[1]);
            Assert.Equal(new[] { "Shortcut", "web", "下班", color }, new[] { tile.form, tile.icon, tile.title, tile.color });
            Assert.False(tile.isNew);
            UserManager.SetShortcut(user, false, "Shortcut", "web", "下班", "12");
            Assert.Equal("截图", Assert.Single(user.shortcuts).title);
        }

        // 删除格子后其余的按顺序补位（每行 4 个）；没有可删的返回 false
        [Fact]
        public void DeletingATileClosesTheGap()
        {
            UserInfo user = new UserInfo("u");
            for (int i = 0; i < 6; i++)
                user.shortcuts.Add(new ShortcutViewBuild("id" + i, "Shortcut", "t" + i, "web", i));
            Assert.True(UserManager.DropShortcuts(user, x => x.type == "id1"));
            Assert.Equal(new[] { "id0", "id2", "id3", "id4", "id5" }, user.shortcuts.Select(x => x.type));
            Assert.Equal(new[] { 0, 1, 2, 3, 0 }, user.shortcuts.Select(x => x.x));
            Assert.Equal(new[] { 0, 0, 0, 0, 1 }, user.shortcuts.Select(x => x.y));
            Assert.False(UserManager.DropShortcuts(user, x => x.type == "id1"));
        }

        // 网址捷径只收网址
        [Fact]
        public void WebShortcutTakesOnlyAnAddress()
        {
            Assert.True(Utils.CheckUrl("https://www.example.com:8080/a/b?c=1"));
            Assert.False(Utils.CheckUrl("打开网页"));
        }

        // 计划列表的应答读出触发语、回复与策略；保存请求写出同样的结构
        [Fact]
        public void PlanListIsReadAndSaveRequestWritten()
        {
            PersonalPlans plans = JsonConvert.DeserializeObject<PersonalPlans>(
                "{\"code\":0,\"result\":{\"count\":1,\"skills\":[{\"id\":\"7\",\"trigger\":{\"op\":\"or\",\"items\":[{\"type\":\"text\",\"value\":\"工作\"}]}," +
                "\"results\":[{\"type\":\"text\",\"value\":\"好的\"}],\"strategy\":\"randomPick\"}]}}");
            Skill skill = plans.result.skills[0];
            Assert.Equal("7", skill.id);
            Assert.Equal("工作", skill.trigger.items[0].value);
            Assert.Equal("text", skill.results[0].type);
            Assert.Equal("randomPick", skill.strategy);

            JObject o = JObject.Parse(JsonConvert.SerializeObject(new Build_Request_JSON("", "private",
                new Train_Trigger("or", new List<Query_Items> { new Query_Items("text", "工作") }),
                new List<result_action> { new result_action { type = "localexec", value = "{}" } }, "default", 1)));
            Assert.Equal("or", (string)o["trigger"]["op"]);
            Assert.Equal("工作", (string)o["trigger"]["items"][0]["value"]);
            Assert.Equal("localexec", (string)o["results"][0]["type"]);
        }

        // “输入文本”的内容转义存放，编辑页、计划卡片和执行处 Regex.Unescape 后原样还原（反斜杠、换行）
        [Fact]
        public void TypedTextActionReadsBackWholeAfterUnescape()
        {
            string text = "C:\\docs\\new\r\n第二行 #1";
            var v = JsonConvert.DeserializeObject<Value_in_result_action>(Utils.Value_in_result_action("1", text));
            Assert.Equal("1", v.exectype);
            Assert.Equal(text, Regex.Unescape(v.execvalue));
        }

        // 云端对触发语的 Execute 应答作为 1500 交给弹窗，cmds 里是 OperatorManager 按 value 读的本地动作
        [Fact]
        public void PlanExecuteAnswerCarriesTheLocalActions()
        {
            string cmd = Utils.Value_in_result_action("3", "D:\\plan\\a.mp4");
            string json = JsonConvert.SerializeObject(new
            {
                code = 0,
                message = "ok",
                messages = new[] { new { header = new { ns = "Personalize", name = "Execute", dialog_id = "d" }, payload = new { cmds = new[] { new { cmd, type = "localexec" } } } } },
            });
            bool ok;
            var e = Assert.Single(AsrManager.ToEvents(1000, 200, json, out ok));
            Assert.True(ok);
            Assert.Equal(1500, e.Key);
            XaMessage m = (XaMessage)e.Value;
            Assert.Equal("Execute", m.header.name);
            value v = JsonConvert.DeserializeObject<value>(m.payload.cmds[0].cmd);
            Assert.Equal("3", v.exectype);
            Assert.Equal("D:\\plan\\a.mp4", v.execvalue);
        }
    }
}
