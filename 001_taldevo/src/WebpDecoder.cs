/*
 * Decodes every frame of a possibly animated WebP into Bitmaps through libwebp's demux API. The
 * input is copied to unmanaged memory, frames are walked from frame 1, each frame's bytes go to
 * SimpleDecoder, and the native objects and buffers are then released.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Imazen.WebP;

namespace taldevo
{
    public class WebpDecoder
    {
	    /// <summary>
	    /// Passed as the ABI version argument of WebPDemuxInternal.
	    /// </summary>
	    private const int Version = 0x0107;
        public static List<Bitmap> DecodeFromWebPDataPointer(byte[] webp)
        {
            WebPData data = new WebPData(webp);
            IntPtr webpDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(data));

            Marshal.StructureToPtr(data, webpDataPtr, true);
            IntPtr demuxer = NativeMethods.WebPDemuxInternal(webpDataPtr, 0, IntPtr.Zero, Version);

            WebPIterator iter = new WebPIterator();
            IntPtr iterPtr = Marshal.AllocHGlobal(Marshal.SizeOf(iter));

            Marshal.StructureToPtr(iter, iterPtr, true);
            List<Bitmap> bmList = new List<Bitmap>();
            // Frame numbers start at 1; a zero return skips decoding and yields an empty list.
            if (NativeMethods.WebPDemuxGetFrame(demuxer, 1, iterPtr) != 0)
            {
                SimpleDecoder decode = new SimpleDecoder();
                do
                {
                    // Each demux call updates the native iterator in place, so it is copied back
                    // before fragment is read.
                    iter = (WebPIterator)Marshal.PtrToStructure(iterPtr, typeof(WebPIterator));
                    bmList.Add(decode.DecodeFromPointer(iter.fragment.bytes, (long)(ulong)iter.fragment.size));
                }
                while (NativeMethods.WebPDemuxNextFrame(iterPtr) != 0);

                NativeMethods.WebPDemuxReleaseIterator(iterPtr);
            }

            NativeMethods.WebPDemuxDelete(demuxer);

            Marshal.FreeHGlobal(iterPtr);
            iterPtr = IntPtr.Zero;

            Marshal.FreeHGlobal(webpDataPtr);
            webpDataPtr = IntPtr.Zero;

            data.Dispose();
            return bmList;
        }
    }
}
