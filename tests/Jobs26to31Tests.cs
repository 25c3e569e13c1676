using Newtonsoft.Json;
using Xunit;

namespace taldevo.Tests
{
    /// <summary>
    /// 文字与屏幕工具（J26–J31）里 Mono 能走到的部分；其余都在窗口里
    /// </summary>
    public class Jobs26to31Tests
    {
        // J30：识别服务的回答读成 XaOcr，状态码按文字比较；每行一段只用 "\n" 分开（“去除换行”只删 "\n"）
        [Fact]
        public void OcrAnswerGivesOneLinePerRecognisedLine()
        {
            XaOcr ocr = JsonConvert.DeserializeObject<XaOcr>(
                "{\"status\":{\"code\":\"200\",\"message\":\"ok\",\"trace\":{\"trace_id\":\"t\",\"duration\":0.1}}," +
                "\"data\":{\"orientation\":\"0\",\"regions\":[{\"region_box\":[{\"x\":1,\"y\":2}]," +
                "\"lines\":[{\"text\":\"第一行\",\"box\":[{\"x\":1,\"y\":2}],\"rect\":[{\"x\":3,\"y\":4}]},{\"text\":\"second\"}]}]}}");
            Assert.Equal("200", ocr.status.code);
            Assert.Equal("第一行\nsecond", Utils.ParseOCR(ocr));
        }
    }
}
