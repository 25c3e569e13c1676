using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using taldevo.core;
using Xunit;

namespace taldevo.Tests
{
    /// <summary>
    /// 启动与退出和使用统计中 Mono 能走到的部分
    /// </summary>
    public class LifecycleTests
    {
        // 应用暂存的升级：安装目录里不属于程序的文件夹整个删掉，tmpfile 的内容覆盖旧文件移入安装目录，tmpfile 随后删除
        [Fact]
        public void StagedUpgradeReplacesTheInstallFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string app = Path.Combine(root, "app"), tmp = Path.Combine(app, "tmpfile"), foreign = Path.Combine(app, "old");
            Directory.CreateDirectory(Path.Combine(tmp, "sub"));
            Directory.CreateDirectory(Path.Combine(foreign, "sub"));
            File.WriteAllText(Path.Combine(foreign, "a.dll"), "a");
            File.WriteAllText(Path.Combine(foreign, "sub", "b.dll"), "b");
            File.WriteAllText(Path.Combine(app, "x.dll"), "old");
            File.WriteAllText(Path.Combine(tmp, "x.dll"), "new");
            File.WriteAllText(Path.Combine(tmp, "sub", "y.txt"), "y");
            try
            {
                Assert.Equal(2, Utils.DeleteDir(foreign).Count);
                Assert.False(Directory.Exists(foreign));
                Assert.Empty(Utils.MoveDir(tmp, app));
                Assert.Equal("new", File.ReadAllText(Path.Combine(app, "x.dll")));
                Assert.Equal("y", File.ReadAllText(Path.Combine(app, "sub", "y.txt")));
                Assert.False(Directory.Exists(tmp));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        // 引导结束显示悬浮球（ToastViewMainWindow 听 4023），崩溃时各窗口按 7023 退出
        [Fact]
        public void SymbolicCodesAreTheCodesTheirHandlersListenFor()
        {
            Assert.Equal(7023, Const.Event_App_Exit);
            Assert.Equal(4023, ui.Event.LOCATION_CANCEL);
            Assert.Equal(4023, ui.Event.HOVER_WINDOW_HIDE);
        }

        // 埋点带固定的上下文，extend_json 只有该事件设置的字段（按 TrackManager.sendTrack 的方式序列化）
        [Fact]
        public void PosterCarriesTheFixedContextAndOnlyItsOwnExtendFields()
        {
            Poster p = new Poster("connect", "miai_mouse", "simple_count");
            p.event_params.extend_json = new Extend("小爱鼠标的连接", "bt", false);
            p.event_params.SetEventContext("dev", "uid", "4.13", "1.0.0.1");
            JObject j = JObject.Parse(JsonConvert.SerializeObject(p, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            Assert.Equal("connect", (string)j["event_type"]);
            JObject ps = (JObject)j["event_params"];
            Assert.Equal("miai_mouse", (string)ps["widget"]);
            Assert.True((long)ps["timestamp"] > 0);
            JObject c = (JObject)ps["event_context"];
            Assert.Equal(new[] { "dev", "", "uid", "", "YOUR_APP_ID", "4.13", "tellerex", "Windows", "1.0.0.1" },
                new[] { "device_id", "dialog_id", "uid", "sid", "app_id", "platform_id", "device_type", "rom_version", "miai_version" }.Select(k => (string)c[k]));
            Assert.Equal("{\"extend_type\":\"bt\",\"is_true\":false}", ps["extend_json"].ToString(Formatting.None));
        }
    }
}
