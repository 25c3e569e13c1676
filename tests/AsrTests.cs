using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Xunit;

namespace taldevo.Tests
{
    public class AsrAnswerTests
    {
        const string Answer = "{\"code\":0,\"message\":\"ok\",\"messages\":[" +
            "{\"header\":{\"ns\":\"SpeechRecognizer\",\"name\":\"RecognizeResult\",\"dialog_id\":\"d1\"},\"payload\":{\"is_final\":true,\"results\":[{\"text\":\"今天天气\"}]}}," +
            "{\"header\":{\"ns\":\"Template\",\"name\":\"Help\",\"dialog_id\":\"d1\"},\"payload\":{}}," +
            "{\"header\":{\"ns\":\"System\",\"name\":\"Exception\",\"dialog_id\":\"d1\"},\"payload\":{\"code\":50010004}}," +
            "{\"header\":{\"ns\":\"Dialog\",\"name\":\"Finish\",\"dialog_id\":\"d1\"},\"payload\":{}}]}";

        [Fact]
        public void Messages_BecomeBusEventsInTheirOrder()
        {
            bool ok;
            var evts = AsrManager.ToEvents(1000, 200, Answer, out ok);
            Assert.True(ok);
            Assert.Equal(new[] { 1500, 1035, 1054, 1500 }, evts.Select(e => e.Key));
            XaMessage first = (XaMessage)evts[0].Value;
            Assert.True(first.payload.is_final);
            Assert.Equal("今天天气", first.payload.results[0].text);
            // 帮助卡片只带 dialog_id，系统异常带整条消息（界面读 payload.code）
            Assert.Equal("d1", evts[1].Value);
            Assert.Equal(50010004, ((XaMessage)evts[2].Value).payload.code);
            Assert.Equal("Finish", ((XaMessage)evts[3].Value).header.name);
        }

        // 界面按 ';' 前的错误码提示（ToastViewHelper.DealCode）
        [Theory]
        [InlineData(1000, 200, "{\"code\":50010005,\"message\":\"busy\"}", 1015, "50010005;busy")]
        [InlineData(1002, 200, "{\"code\":50010005,\"message\":\"busy\"}", 1041, "50010005;busy")]
        [InlineData(1001, 0, null, 1015, "40010006;网络异常")]
        [InlineData(1000, 429, "", 1043, "429;")]
        [InlineData(1001, 500, "oops", 1015, "500;oops")]
        public void Errors_BecomeOneErrorEvent(int type, int status, string json, int evt, string arg)
        {
            bool ok;
            var evts = AsrManager.ToEvents(type, status, json, out ok);
            Assert.False(ok);
            Assert.Equal(evt, Assert.Single(evts).Key);
            Assert.Equal(arg, evts[0].Value);
        }

        [Fact]
        public void Level_IsTheRootMeanSquareOf16BitSamples()
        {
            Assert.Equal(0, AsrManager.Level(new byte[640]));
            byte[] pcm = new byte[8];
            for (int i = 0; i < 4; i++)
                BitConverter.GetBytes((short)(i % 2 == 0 ? 1000 : -1000)).CopyTo(pcm, i * 2);
            Assert.Equal(1000, AsrManager.Level(pcm), 3);
        }
    }

    public class AsrTokenTests
    {
        [Fact]
        public void KeptToken_IsRestored_RejectedOrBrokenIsNot()
        {
            string path = Path.Combine(Path.GetTempPath(), "asr_token_" + Guid.NewGuid().ToString("N") + ".json");
            try
            {
                Assert.Null(AsrManager.ReadToken(path));
                Assert.Null(AsrManager.KeepToken(path, "{\"error\":\"invalid_grant\"}"));
                Assert.False(File.Exists(path));
                AsrManager.KeepToken(path, "{\"access_token\":\"abc\",\"app_id\":\"7\",\"scope_data\":\"1\",\"expires_in\":7776000}");
                XaToken t = AsrManager.ReadToken(path);
                Assert.Equal("abc", t.access_token);
                Assert.Equal("7", t.app_id);
                File.WriteAllText(path, "not json");
                Assert.Null(AsrManager.ReadToken(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void TokenString_ComesBackTheWayHttpHelperRebuildsIt()
        {
            string s = AsrManager.TokenString(new XaToken { app_id = "7", scope_data = "1", access_token = "abc" });
            // HttpHelper.userInfo / Load_Miot_List 把 "k:v,k:v" 还原成 XaToken 的做法
            string json = "{\"" + s.Replace(":", "\":\"").Replace(",", "\",\"").Replace(" ", "\":\"\",\"") + "\"}";
            XaToken t = JsonConvert.DeserializeObject<XaToken>(json);
            Assert.Equal("7", t.app_id);
            Assert.Equal("1", t.scope_data);
            Assert.Equal("abc", t.access_token);
        }
    }

    public class UserSkillTests
    {
        [Fact]
        public void SaveResult_SuccessGivesTheServiceId_NoAnswerIsEmpty_ErrorsPassThrough()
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

        [Fact]
        public void SetShortcut_AddsAtTheEnd_UpdatesInPlace_RemovesWhenUnticked()
        {
            UserInfo user = new UserInfo("u");
            user.shortcuts.Add(new ShortcutViewBuild("截图", 0));
            UserManager.SetShortcut(user, true, "TrainingPlan", "trainingPlan", "上班", "12");
            ShortcutViewBuild tile = user.shortcuts[1];
            Assert.Equal("12", tile.type);
            Assert.Equal("TrainingPlan", tile.form);
            Assert.Equal("上班", tile.title);
            Assert.Equal(1, tile.x);
            string color = tile.color;
            UserManager.SetShortcut(user, true, "Shortcut", "web", "下班", "12");
            Assert.Same(tile, user.shortcuts[1]);
            Assert.Equal("下班", tile.title);
            Assert.Equal("web", tile.icon);
            Assert.Equal("Shortcut", tile.form);
            Assert.Equal(color, tile.color);
            UserManager.SetShortcut(user, false, "Shortcut", "web", "下班", "12");
            Assert.Equal("截图", Assert.Single(user.shortcuts).title);
        }

        [Fact]
        public void DropShortcuts_ClosesTheGap()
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
    }
}
