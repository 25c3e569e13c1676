using System.IO;
using Newtonsoft.Json;
using Xunit;

namespace taldevo.Tests
{
    public class UninstallTests
    {
        // appconfig.json as the tray app keeps it: the offered app update under versionInfo.appTo
        const string conf = "{\"mouseConf\":{},\"versionInfo\":{\"appForm\":\"1.0.0.1\",\"appTo\":{\"code\":0,\"data\":[{\"versionName\":\"1.0.0.2\"," +
            "\"url\":\"http://127.0.0.1:1/ota/app_1.0.0.2.pkres\",\"versionDescribe\":\"<p>a</p>\"}]},\"mouseTo\":null,\"isUpgreadReview\":false}}";

        [Fact]
        public void ReadsTheOfferedUpdateFromTheTrayAppsConfig()
        {
            var c = JsonConvert.DeserializeObject<Uninstall.Config>(conf);
            Assert.Equal("app_1.0.0.2.pkres", c.versionInfo.appTo.data[0].getUrlName());
            Assert.Null(JsonConvert.DeserializeObject<Uninstall.Config>("{\"versionInfo\":{\"appTo\":null}}").versionInfo.appTo);
        }

        [Fact]
        public void ClearDirEmptiesTheUnpackFolderButKeepsIt()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "a", "b"));
            File.WriteAllText(Path.Combine(dir, "a", "b", "x.dll"), "x");
            File.WriteAllText(Path.Combine(dir, "y.exe"), "y");
            var removed = Uninstall.Utils.ClearDir(dir);
            Assert.True(Directory.Exists(dir));
            Assert.Empty(Directory.GetFileSystemEntries(dir));
            Assert.Equal(4, removed.Count);
            Directory.Delete(dir);
        }
    }
}
