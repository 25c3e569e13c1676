using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Xunit;

namespace taldevo.Tests
{
    public class UtilsTests
    {
        const string Key = "KEY_PREFIX_PLACEHOLDER_A1B2C3D4E5F6_KEY_SALT_PLACEHOLDER";

        [Fact]
        public void AesRoundTripsTheNickname()
        {
            string enc = Utils.EncryptAES("小米用户_Nick", Key);
            Assert.NotEqual("小米用户_Nick", enc);
            Assert.Equal("小米用户_Nick", Utils.DecryptAES(enc, Key));
        }

        [Fact]
        public void AesWithAnotherKeyOrBadTextGivesNoNickname()
        {
            string enc = Utils.EncryptAES("小米用户_Nick", Key);
            Assert.NotEqual("小米用户_Nick", Utils.DecryptAES(enc, Key.Replace("A1B2", "FFFF")));
            Assert.Equal("", Utils.DecryptAES("not base64!", Key));
        }

        [Theory]
        [InlineData("今天天气很好。", "今天天气很好")]
        [InlineData("第一句。第二句", "第一句。第二句")]
        [InlineData("真的吗。。", "真的吗。")]
        public void RemovePeriodDropsOneFinalFullStop(string text, string expected)
        {
            Assert.Equal(expected, Utils.RemovePeriod(text));
        }

        [Theory]
        [InlineData("你好，世界。", "你好 世界")]
        [InlineData("Hello, world!", "Hello world")]
        [InlineData("“引号”里的字……对吧？", "引号 里的字 对吧")]
        public void ReplacePeriodPutsOneSpaceForEachRunOfPunctuation(string text, string expected)
        {
            Assert.Equal(expected, Utils.ReplacePeriod(text));
        }

        [Theory]
        [InlineData("abcd", "abxyz", 2)]
        [InlineData("hello wor", "hello world", 9)]
        [InlineData("abc", "xbc", 0)]
        public void SameSizeIsTheSharedPrefix(string typed, string result, int expected)
        {
            Assert.Equal(expected, Utils.getSameSize(typed, result));
        }

        [Theory]
        [InlineData(10, "/res/image/power_10_icon.png")]
        [InlineData(11, "/res/image/power_25_icon.png")]
        [InlineData(50, "/res/image/power_50_icon.png")]
        [InlineData(51, "/res/image/power_75_icon.png")]
        [InlineData(76, "/res/image/power_100_icon.png")]
        public void BatteryIconFollowsTheLevel(int power, string icon)
        {
            Assert.Equal(icon, Utils.GetpowerLevel(power));
        }

        [Theory]
        [InlineData(0, "")]
        [InlineData(30, "30秒后")]
        [InlineData(600, "10分钟后")]
        [InlineData(3700, "1小时1分钟40秒后")]
        public void DelayTextForTheShutdownPrompt(int delay, string text)
        {
            Assert.Equal(text, Utils.getTime(delay));
        }

        [Fact]
        public void RandomPicksDistinctIndicesInRange()
        {
            int[] six = Utils.getRandom(6, 8);
            Assert.Equal(6, six.Length);
            Assert.Equal(6, new HashSet<int>(six).Count);
            Assert.All(six, i => Assert.InRange(i, 0, 7));
            Assert.Equal(3, Utils.getRandom(6, 3).Length);
        }

        [Fact]
        public void EngineGivesHomePageOrEncodedSearch()
        {
            Assert.Equal("http://www.bing.com/", Utils.GetEngine("必应", null));
            Assert.Equal("http://www.baidu.com/s?wd=%E5%A4%A9%E6%B0%94+today", Utils.GetEngine("百度", "天气 today"));
            Assert.Equal("http://www.baidu.com/", Utils.GetEngine("unknown", null));
        }

        [Fact]
        public void IntentBecomesAWebAddress()
        {
            var intent = new XaIntent { uri = "intent://m.example.com/page?word=x#Intent;scheme=https;end", pkg_name = "com.android.browser" };
            Assert.Equal("https://m.example.com/page/s?wd=x", Utils.DealIntent(intent));
            Assert.Equal("http://www.example.com/a", Utils.DealIntent(new XaIntent { uri = "http://www.example.com/a" }));
        }

        [Fact]
        public void ResultActionValueReadsBackAsWritten()
        {
            var v = JsonConvert.DeserializeObject<Value_in_result_action>(Utils.Value_in_result_action("4", "www.example.com/a?b=\"c\""));
            Assert.Equal("4", v.exectype);
            Assert.Equal("www.example.com/a?b=\"c\"", v.execvalue);
            Assert.Equal(":", v.ShortcutName);
        }

        [Theory]
        [InlineData("www.example.com", true)]
        [InlineData("https://www.example.com:8080/a/b?c=1", true)]
        [InlineData("www.vendor.example/#contact", true)]
        [InlineData("打开网页", false)]
        [InlineData("http://", false)]
        public void UrlCheck(string url, bool ok)
        {
            Assert.Equal(ok, Utils.CheckUrl(url));
        }

        [Theory]
        [InlineData(0, "name@example.com", true)]
        [InlineData(0, "name@example", false)]
        [InlineData(1, "12345", true)]
        [InlineData(1, "0123456", false)]
        [InlineData(2, "wx_name1", true)]
        [InlineData(3, "13800138000", true)]
        [InlineData(3, "1380013800", false)]
        public void ContactCheckByType(int type, string contact, bool ok)
        {
            Assert.Equal(ok, Utils.CheckContact(type, contact));
        }

        [Fact]
        public void FormatHtmlBreaksLinesAndDecodesButKeepsFontTags()
        {
            Assert.Equal("a\nb & <font color=\"red\">c</font>", Utils.formatHtml("a<br/>b &amp; <font color=\"red\">c</font>"));
            Assert.Equal("", Utils.formatHtml(null));
        }

        [Fact]
        public void OcrLinesAreJoinedInOrder()
        {
            var ocr = new XaOcr
            {
                data = new XaOcrData
                {
                    regions = new List<XaOcrRegions>
                    {
                        new XaOcrRegions { lines = new List<XaOcrLines> { new XaOcrLines { text = "一" }, new XaOcrLines { text = "二" } } },
                        new XaOcrRegions(),
                        new XaOcrRegions { lines = new List<XaOcrLines> { new XaOcrLines { text = "三" } } },
                    }
                }
            };
            Assert.Equal("一\n二\n三", Utils.ParseOCR(ocr));
        }

        [Fact]
        public void AudioIndexFindsTheItemById()
        {
            var items = new List<XaAudioItmes>
            {
                new XaAudioItmes { item_id = new XaItmeId { audio_id = "a" } },
                new XaAudioItmes(),
                new XaAudioItmes { item_id = new XaItmeId { audio_id = "b" } },
            };
            Assert.Equal(2, Utils.GetAudioIndex(items, "b"));
            Assert.Equal(-1, Utils.GetAudioIndex(items, "c"));
            Assert.Equal(-1, Utils.GetAudioIndex(null, "a"));
        }

        [Theory]
        [InlineData(1, 30, "空气优")]
        [InlineData(2, 80, "良")]
        [InlineData(1, 120, "轻度污染")]
        [InlineData(2, 250, "重度")]
        [InlineData(2, 400, "严重")]
        [InlineData(2, -1, "")]
        public void AqiText(int mode, int aqi, string text)
        {
            Assert.Equal(text, Utils.getAqi(mode, aqi));
        }

        [Theory]
        [InlineData(0, 0, "0")]
        [InlineData(0, 350, "0")]
        [InlineData(1, 90, "东风")]
        [InlineData(1, 225, "西南风")]
        [InlineData(0, 999, "-1")]
        public void WindDirection(int mode, double direction, string text)
        {
            Assert.Equal(text, Utils.getDirection(mode, direction));
        }

        [Theory]
        [InlineData(0.5, "0级")]
        [InlineData(15, "3级")]
        [InlineData(200, "12级")]
        public void WindSpeedLevel(double speed, string level)
        {
            Assert.Equal(level, Utils.getSpeed(speed));
        }

        [Fact]
        public void HashesAreLowerCaseHex()
        {
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", Utils.sha1("abc"));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utils.GetFileMd5Hash(System.Text.Encoding.UTF8.GetBytes("abc")));
        }

        [Fact]
        public void MoveDirMovesEverythingOverTheOldFilesAndRemovesTheSource()
        {
            string root = Path.Combine(Path.GetTempPath(), "taldevo_movedir_" + System.Guid.NewGuid().ToString("N"));
            string from = Path.Combine(root, "tmpfile"), to = Path.Combine(root, "app");
            Directory.CreateDirectory(Path.Combine(from, "sub"));
            Directory.CreateDirectory(to);
            File.WriteAllText(Path.Combine(from, "a.dll"), "new");
            File.WriteAllText(Path.Combine(from, "sub", "b.txt"), "b");
            File.WriteAllText(Path.Combine(to, "a.dll"), "old");
            try
            {
                Assert.Empty(Utils.MoveDir(from, to));
                Assert.Equal("new", File.ReadAllText(Path.Combine(to, "a.dll")));
                Assert.Equal("b", File.ReadAllText(Path.Combine(to, "sub", "b.txt")));
                Assert.False(Directory.Exists(from));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
