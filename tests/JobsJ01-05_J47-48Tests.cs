using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using taldevo.core;
using Xunit;

namespace taldevo.Tests
{
    public class JobsLifecycleTests
    {
        // J01：应用暂存的升级前，App() 用 DeleteDir 删掉安装目录里不属于程序的文件夹
        [Fact]
        public void UpgradeCleanup_RemovesAForeignFolderWithEverythingInIt()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "a.dll"), "a");
            File.WriteAllText(Path.Combine(dir, "sub", "b.dll"), "b");
            Assert.Equal(2, Utils.DeleteDir(dir).Count);
            Assert.False(Directory.Exists(dir));
        }

        // J04 引导结束显示悬浮球（ToastViewMainWindow 4023），J05 崩溃时各窗口按 7023 退出
        [Fact]
        public void SymbolicCodes_AreTheCodesTheirHandlersListenFor()
        {
            Assert.Equal(7023, Const.Event_App_Exit);
            Assert.Equal(4023, ui.Event.LOCATION_CANCEL);
            Assert.Equal(4023, ui.Event.HOVER_WINDOW_HIDE);
        }
    }

    public class JobsAnalyticsTests
    {
        static JObject Json(Poster p)
        {
            // TrackManager.sendTrack 的序列化方式
            return JObject.Parse(JsonConvert.SerializeObject(p, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
        }

        // J47：埋点带固定的上下文，extend_json 只有该事件设置的字段
        [Fact]
        public void Poster_CarriesTheFixedContextAndOnlyItsOwnExtendFields()
        {
            Poster p = new Poster("connect", "miai_mouse", "simple_count");
            p.event_params.extend_json = new Extend("小爱鼠标的连接", "bt", false);
            p.event_params.SetEventContext("dev", "uid", "4.13", "1.0.0.1");
            JObject j = Json(p);
            Assert.Equal("connect", (string)j["event_type"]);
            JObject ps = (JObject)j["event_params"];
            Assert.Equal("miai_mouse", (string)ps["widget"]);
            Assert.True((long)ps["timestamp"] > 0);
            JObject c = (JObject)ps["event_context"];
            Assert.Equal(new[] { "dev", "", "uid", "", "YOUR_APP_ID", "4.13", "tellerex", "Windows", "1.0.0.1" },
                new[] { "device_id", "dialog_id", "uid", "sid", "app_id", "platform_id", "device_type", "rom_version", "miai_version" }.Select(k => (string)c[k]));
            Assert.Equal("{\"extend_type\":\"bt\",\"is_true\":false}", ps["extend_json"].ToString(Formatting.None));
        }

        // 未识别的类型不设任何字段；没有上下文的事件（登录）不带 event_context
        [Fact]
        public void UnknownExtendIsEmpty_AndNoContextIsLeftOut()
        {
            Poster p = new Poster("state", "miai_mouse", "simple_count", 42);
            p.event_params.extend_json = new Extend("未知", "x");
            JObject ps = (JObject)Json(p)["event_params"];
            Assert.Equal(42, (long)ps["timestamp"]);
            Assert.Null(ps["event_context"]);
            Assert.Empty((JObject)ps["extend_json"]);
        }
    }
}
