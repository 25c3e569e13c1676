using System.Drawing;
using taldevo.ui.prtsc;
using Xunit;

namespace taldevo.Tests
{
    /// <summary>
    /// 截图：放大镜读色与文字光标的明暗判断（读截图像素，坐标越界取边缘像素）
    /// </summary>
    public class PrtscTests
    {
        [Fact]
        public void HexColorIsThePixelUnderThePointClampedToTheImage()
        {
            using (Bitmap bmp = new Bitmap(2, 1)) {
                bmp.SetPixel(0, 0, Color.FromArgb(0xF0, 0x21, 0x2A));
                bmp.SetPixel(1, 0, Color.FromArgb(0xFA, 0xFA, 0xF0));
                Assert.Equal("#F0212A", PrtscUtil.GetHexColor(bmp, 0, 0));
                Assert.Equal("#FAFAF0", PrtscUtil.GetHexColor(bmp, 5, -3));
            }
        }

        [Theory]
        [InlineData(128, 128, 128, true)]
        [InlineData(127, 127, 127, false)]
        [InlineData(0, 255, 0, true)]
        [InlineData(255, 0, 0, false)]
        public void LightColourFollowsWeightedBrightness(int r, int g, int b, bool light)
        {
            using (Bitmap bmp = new Bitmap(1, 1)) {
                bmp.SetPixel(0, 0, Color.FromArgb(r, g, b));
                Assert.Equal(light, PrtscUtil.IsLightColor(bmp, 0, 0));
            }
        }
    }
}
