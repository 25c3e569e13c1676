using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xunit;

namespace taldevo.Tests
{
    public class JobsJ32J36Tests
    {
        // J34/J35：保存后新加的捷径格子带新标记（点过才清除），修改已有格子不改它的标记
        [Fact]
        public void SavedPlanTile_IsNewOnlyWhenAdded()
        {
            UserInfo user = new UserInfo("u");
            UserManager.SetShortcut(user, true, "Shortcut", "web", "网页", "3");
            Assert.True(user.shortcuts[0].isNew);
            user.shortcuts[0].isNew = false;
            UserManager.SetShortcut(user, true, "Shortcut", "web", "主页", "3");
            Assert.False(user.shortcuts[0].isNew);
        }

        // J35/J36：“输入文本”的内容转义存放，编辑页、计划卡片和执行处 Regex.Unescape 后原样还原（反斜杠、换行）
        [Fact]
        public void TypedTextAction_ReadsBackWholeAfterUnescape()
        {
            string text = "C:\\docs\\new\r\n第二行 #1";
            var v = JsonConvert.DeserializeObject<Value_in_result_action>(Utils.Value_in_result_action("1", text));
            Assert.Equal("1", v.exectype);
            Assert.Equal(text, Regex.Unescape(v.execvalue));
        }

        // J36：云端对触发语的 Execute 应答作为 1500 交给弹窗，cmds 里是计划的本地动作
        [Fact]
        public void PlanExecuteAnswer_CarriesTheLocalActions()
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
