using System.Collections.Generic;
using Xunit;

namespace taldevo.Tests
{
    // J37–J46：账号、设置页、关于、帮助、反馈、升级中 Mono 能走到的部分
    public class JobsJ37J46Tests
    {
        static OtaMsg Offer(string url)
        {
            return new OtaMsg { data = new List<OtaData> { new OtaData { url = url, versionName = "1.0.0.2" } } };
        }

        // J45：升级检查的应答存为新版本；url 为空即没有新版本，M1 的类型存进同一个鼠标/接收器位置
        [Fact]
        public void OtaAnswers_FillTheOfferSlots_NoUrlMeansNoUpdate()
        {
            VersionInfo vi = new VersionInfo();
            vi.setOtaMsg("1.0.0.1", Offer(null), "PCapp_windows");
            vi.setOtaMsg("0.0.3.11", null, "mouse_bin");
            Assert.False(vi.isUpgread());
            Assert.Equal("1.0.0.1", vi.appForm);

            vi.setOtaMsg("0.0.3.11", Offer("http://h/m.bin"), "m1mouse_bin");
            Assert.True(vi.isUpgread());
            Assert.Equal("0.0.3.11", vi.mouseForm);
            vi.setOtaMsg("0.0.0.1", Offer("http://h/d.bin"), "m1dongle_bin");
            Assert.NotNull(vi.dongleTo);

            vi.setOtaMsg("0.0.3.12", Offer(null), "mouse_bin");
            vi.setOtaMsg("0.0.0.2", null, "dongle_bin");
            Assert.False(vi.isUpgread());
        }
    }
}
