/*
 * Checks that the upgrade offer the tray app saves in its config reaches the uninstaller. The tray
 * Config is converted to JSON and read back as Uninstall.Config, so only fields with the same
 * names in both classes get across.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace taldevo.Tests
{
    /// <summary>
    /// 卸载程序（003）的升级提示中 Mono 能走到的部分（升级时的目录清理见 InstallerTests）
    /// </summary>
    public class UninstallTests
    {
        /// <summary>
        /// Keys with no matching field in Uninstall.Config are dropped on the way through.
        /// </summary>
        static Uninstall.Config Read(Config conf)
        {
            // 托盘程序按 ConfManager.WriteConf 写出 appconfig.json，卸载程序按 ReadConf 读
            return JsonConvert.DeserializeObject<Uninstall.Config>(JObject.FromObject(conf).ToString());
        }

        // 提示：托盘程序存进配置的新版本（连同 fileMD5）就是卸载程序读到的 appTo；早于 versionInfo 的配置启动时补上，没有新版本时 appTo 为空
        [Fact]
        public void Prompt_ReadsTheOfferTheTrayAppSaved()
        {
            Config conf = JsonConvert.DeserializeObject<Config>("{\"deviceid\":\"d\"}");
            // Check must fill in versionInfo for a config that lacks it. Otherwise the calls below
            // would dereference null.
            Assert.True(conf.Check());
            // No offer has been stored yet, so appTo reads back as null.
            Assert.Null(Read(conf).versionInfo.appTo);
            string package = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(package, Encoding.UTF8.GetBytes("abc"));
                conf.versionInfo.setOtaMsg("1.0.0.1", new OtaMsg { data = new List<OtaData> { new OtaData { url = "http://h/ota/app_1.0.0.2.pkres", fileMD5 = "900150983cd24fb0d6963f7d28e17f72", versionDescribe = "<p>a</p>" } } }, "PCapp_windows");
                // Reading back after setOtaMsg shows that url, fileMD5 and versionDescribe all get
                // across.
                Uninstall.OtaData offer = Read(conf).versionInfo.appTo.data[0];
                Assert.Equal("app_1.0.0.2.pkres", offer.getUrlName());
                Assert.Equal("<p>a</p>", offer.versionDescribe);
                // 下载的包与应答里的 fileMD5 比对后才解包
                Assert.Equal(offer.fileMD5, Uninstall.Utils.GetFileMd5Hash(package));
            }
            finally
            {
                File.Delete(package);
            }
        }
    }
}
