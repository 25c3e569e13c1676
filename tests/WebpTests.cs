using System.Drawing;
using System.IO;
using System.Linq;
using taldevo;
using Xunit;

namespace taldevo.Tests
{
    // still.webp: 4x3 lossless red. anim.webp (img2webp): 4x4 frames red (lossless), green at alpha 128 (lossy + ALPH), blue (lossless).
    public class WebpTests
    {
        static byte[] Load(string name)
        {
            using (Stream s = typeof(WebpTests).Assembly.GetManifestResourceStream("taldevo.Tests.data." + name))
            using (MemoryStream m = new MemoryStream())
            {
                s.CopyTo(m);
                return m.ToArray();
            }
        }

        [Fact]
        public void StillImageGivesOneFrame()
        {
            var frames = WebpDecoder.DecodeFromWebPDataPointer(Load("still.webp"));
            Assert.Single(frames);
            Assert.Equal(new Size(4, 3), frames[0].Size);
            Assert.Equal(Color.FromArgb(255, 255, 0, 0), frames[0].GetPixel(3, 2));
        }

        [Fact]
        public void AnimationGivesEveryFrameInOrder()
        {
            var frames = WebpDecoder.DecodeFromWebPDataPointer(Load("anim.webp"));
            Assert.Equal(3, frames.Count);
            Assert.All(frames, f => Assert.Equal(new Size(4, 4), f.Size));
            Color[] c = frames.Select(f => f.GetPixel(1, 1)).ToArray();
            Assert.Equal(Color.FromArgb(255, 255, 0, 0), c[0]);
            Assert.True(c[1].G > 200 && c[1].R < 50 && c[1].B < 50 && c[1].A > 100 && c[1].A < 160, c[1].ToString());
            Assert.Equal(Color.FromArgb(255, 0, 0, 255), c[2]);
        }

        [Fact]
        public void DataThatIsNotWebpGivesNoFrames()
        {
            Assert.Empty(WebpDecoder.DecodeFromWebPDataPointer(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 }));
        }
    }
}
