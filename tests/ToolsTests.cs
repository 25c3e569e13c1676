using System.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using taldevo.ui.prtsc;
using Xunit;

namespace taldevo.Tests
{
    /// <summary>
    /// 划词翻译、截图、OCR 与剪贴板中 Mono 能走到的部分；其余都在窗口里
    /// </summary>
    public class ToolsTests
    {
        // 语种识别的应答里只有中文和英文可以智能互译；没有识别结果也不支持
        [Fact]
        public void OnlyChineseOrEnglishTextIsTranslated()
        {
            string answer = "{\"status\":{\"code\":\"200\",\"message\":\"ok\"},\"data\":{\"result\":\"\",\"language\":\"LANG\",\"prob\":0.98}}";
            Assert.True(SET.IsSupport(JsonConvert.DeserializeObject<XaTranslate>(answer.Replace("LANG", "en"))));
            Assert.False(SET.IsSupport(JsonConvert.DeserializeObject<XaTranslate>(answer.Replace("LANG", "ja"))));
            Assert.False(SET.IsSupport(JsonConvert.DeserializeObject<XaTranslate>("{\"status\":{\"code\":\"401\"}}")));
        }

        // 放大镜显示指针下像素的颜色（坐标越界取边缘像素），文字光标按底色明暗换色
        [Fact]
        public void MagnifierColourAndCaretContrast()
        {
            using (Bitmap bmp = new Bitmap(2, 1))
            {
                bmp.SetPixel(0, 0, Color.FromArgb(0, 255, 0));
                bmp.SetPixel(1, 0, Color.FromArgb(255, 0, 0));
                Assert.Equal("#00FF00", PrtscUtil.GetHexColor(bmp, 0, 0));
                Assert.Equal("#FF0000", PrtscUtil.GetHexColor(bmp, 5, -3));
                Assert.True(PrtscUtil.IsLightColor(bmp, 0, 0));
                Assert.False(PrtscUtil.IsLightColor(bmp, 1, 0));
            }
        }

        // 识别服务的应答按区域、行的顺序每行一段，只用 "\n" 分开（“去除换行”只删 "\n"）；没有行的区域跳过
        [Fact]
        public void OcrAnswerGivesOneLinePerRecognisedLine()
        {
            XaOcr ocr = JsonConvert.DeserializeObject<XaOcr>(
                "{\"status\":{\"code\":\"200\",\"message\":\"ok\",\"trace\":{\"trace_id\":\"t\",\"duration\":0.1}}," +
                "\"data\":{\"orientation\":\"0\",\"regions\":[{\"region_box\":[{\"x\":1,\"y\":2}]," +
                "\"lines\":[{\"text\":\"第一行\",\"box\":[{\"x\":1,\"y\":2}],\"rect\":[{\"x\":3,\"y\":4}]},{\"text\":\"second\"}]}," +
                "{\"region_box\":[]},{\"lines\":[{\"text\":\"三\"}]}]}}");
            Assert.Equal("200", ocr.status.code);
            Assert.Equal("第一行\nsecond\n三", Utils.ParseOCR(ocr));
        }

        // 用户数据随配置存取后，剪贴板历史、置顶数与训练计划示例不变（示例列表不因默认值而加倍）
        [Fact]
        public void UserDataSurvivesSaveAndLoad()
        {
            UserInfo user = new UserInfo("u1") { topSize = 1 };
            user.clipboards.Add("a.png");
            user.examples[2] = false;
            UserInfo back = JsonConvert.DeserializeObject<UserInfo>(JObject.FromObject(user).ToString());
            Assert.Equal("u1", back.id);
            Assert.Equal(1, back.topSize);
            Assert.Equal(new[] { "a.png" }, back.clipboards);
            Assert.Equal(new[] { true, true, false, true }, back.examples);
        }
    }
}
