// Stand-in for Imazen.WebP and the libwebpdemux entry points it is used with (libwebp can't be had here):
// the demux calls walk the RIFF container in managed code, and SimpleDecoder hands each frame on to SixLabors.ImageSharp.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace Imazen.WebP
{
    /// <summary>libwebp 的 WebPData：bytes 指向非托管内存里的一份数据拷贝</summary>
    public struct WebPData : IDisposable
    {
        public IntPtr bytes;
        public UIntPtr size;

        public WebPData(byte[] data)
        {
            bytes = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, bytes, data.Length);
            size = (UIntPtr)data.Length;
        }

        public void Dispose()
        {
            if (bytes != IntPtr.Zero) Marshal.FreeHGlobal(bytes);
            bytes = IntPtr.Zero;
            size = UIntPtr.Zero;
        }
    }

    /// <summary>帧迭代器：fragment 是当前帧单独成图的 WebP 文件，归迭代器所有</summary>
    public struct WebPIterator
    {
        internal int frame_num;
        internal int num_frames;
        public WebPData fragment;
        internal IntPtr demux;
    }

    public static unsafe class NativeMethods
    {
        private const int DemuxAbiVersion = 0x0107;
        private static readonly uint RIFF = Tag("RIFF"), WEBP = Tag("WEBP"), ANMF = Tag("ANMF"), ALPH = Tag("ALPH");

        private static uint Tag(string s) => (uint)(s[0] | s[1] << 8 | s[2] << 16 | s[3] << 24);

        private static int U24(byte* p) => p[0] | p[1] << 8 | p[2] << 16;

        /// <summary>数据是 WebP 容器时返回 data 本身（解复用器直接读调用方的 WebPData），否则返回 0</summary>
        public static IntPtr WebPDemuxInternal(IntPtr data, int allowPartial, IntPtr state, int version)
        {
            // allowPartial and state are ignored and nothing is written through state, unlike
            // libwebp, which accepts partial data and reports its parse state there.
            if (data == IntPtr.Zero || version >> 8 != DemuxAbiVersion >> 8) return IntPtr.Zero;
            WebPData d = *(WebPData*)data;
            uint* p = (uint*)d.bytes;
            // Only the 12-byte RIFF/WEBP header is checked. libwebp parses the chunks at this
            // point and returns NULL for a malformed file, whereas here chunk problems surface
            // only in WebPDemuxGetFrame.
            return (ulong)d.size >= 12 && p[0] == RIFF && p[2] == WEBP ? data : IntPtr.Zero;
        }

        /// <summary>把第 frame 帧（从 1 起）写入 iter；没有该帧返回 0。静态图只有 1 帧，即整个文件</summary>
        public static int WebPDemuxGetFrame(IntPtr dmux, int frame, IntPtr iter)
        {
            // Frame 0 gives 0 here, unlike libwebp, where frame number 0 returns the last frame.
            if (dmux == IntPtr.Zero || frame < 1) return 0;
            WebPData d = *(WebPData*)dmux;
            byte* start = (byte*)d.bytes, end = start + (long)(ulong)d.size, found = null;
            uint foundSize = 0;
            int count = 0;
            for (byte* c = start + 12; c + 8 <= end;)
            {
                uint size = *(uint*)(c + 4);
                if (size > end - c - 8) break;
                if (*(uint*)c == ANMF && size >= 24 && ++count == frame)
                {
                    found = c + 8;
                    foundSize = size;
                }
                c += 8 + ((size + 1) & ~1u);
            }
            if (frame > Math.Max(count, 1)) return 0;

            byte[] still;
            if (count == 0)
            {
                still = new byte[end - start];
                Marshal.Copy(d.bytes, still, 0, still.Length);
            }
            else
            {
                // ANMF 载荷：16 字节帧头（X、Y、宽-1、高-1、时长各 3 字节 + 标志）后跟 ALPH?/VP8/VP8L 块，
                // 前面补上 RIFF 头和 VP8X 块（画布即帧大小）
                int inner = (int)foundSize - 16;
                still = new byte[30 + inner];
                fixed (byte* s = still)
                {
                    uint* h = (uint*)s;
                    h[0] = RIFF; h[1] = (uint)(22 + inner); h[2] = WEBP; h[3] = Tag("VP8X"); h[4] = 10;
                    s[20] = (byte)(*(uint*)(found + 16) == ALPH ? 0x10 : 0);
                    for (int i = 0; i < 6; i++) s[24 + i] = found[6 + i];
                }
                Marshal.Copy((IntPtr)(found + 16), still, 30, inner);
            }
            *(WebPIterator*)iter = new WebPIterator { frame_num = frame, num_frames = Math.Max(count, 1), fragment = new WebPData(still), demux = dmux };
            return 1;
        }

        public static int WebPDemuxNextFrame(IntPtr iter)
        {
            WebPIterator* it = (WebPIterator*)iter;
            if (it->frame_num >= it->num_frames) return 0;
            it->fragment.Dispose();
            return WebPDemuxGetFrame(it->demux, it->frame_num + 1, iter);
        }

        public static void WebPDemuxReleaseIterator(IntPtr iter)
        {
            ((WebPIterator*)iter)->fragment.Dispose();
        }

        /// <summary>解复用器就是调用方的 WebPData，本身不占内存，这里无可释放；WebPData 由调用方释放</summary>
        public static void WebPDemuxDelete(IntPtr dmux)
        {
        }
    }

    public class SimpleDecoder
    {
        /// <summary>解码内存中的一个 WebP 文件，返回 32 位 ARGB 位图</summary>
        public unsafe Bitmap DecodeFromPointer(IntPtr data, long length)
        {
            using (Image<Bgra32> img = SixLabors.ImageSharp.Image.Load<Bgra32>(new ReadOnlySpan<byte>((void*)data, checked((int)length))))
            {
                Bitmap bmp = new Bitmap(img.Width, img.Height, PixelFormat.Format32bppArgb);
                BitmapData bd = bmp.LockBits(new System.Drawing.Rectangle(0, 0, img.Width, img.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                img.CopyPixelDataTo(new Span<byte>((void*)bd.Scan0, bd.Stride * img.Height));
                bmp.UnlockBits(bd);
                return bmp;
            }
        }
    }
}
