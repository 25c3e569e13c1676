/*
 * Packs directories into ZIP archives and extracts them, converts data to and from GZip (strings
 * via UTF-8 and Base64), and plays frame-by-frame animations on a WPF Image. Both ZipPack
 * overloads open a ZipOutputStream and hand it to the recursive WriteZipFile, which adds an entry
 * for each folder and a CRC-stamped entry for each file, named relative to the parent of the
 * packed folder. UnZipPack extracts entries into the current working directory. WebPAnimation
 * shares the current animation type and frame index between run and the timer's OnTick, which
 * loads each frame from embedded resources through a per-instance cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using System.IO.Compression;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using taldevo;

namespace taldevo
{
    /// <summary>
    /// Static helpers for ZIP and GZip; ZIP failures are logged through App and reported as a false
    /// return or a silent return, not thrown.
    /// </summary>
    public class ZipUtil
    {
        /// <summary>
        /// Packs one directory so that every entry name starts with that directory's own name;
        /// returns false if the directory is missing or any step throws.
        /// </summary>
        public static bool ZipPack(string srcDirPath, string zipFilePath)
        {
            try
            {
                if (!Directory.Exists(srcDirPath))
                {
                    //源目录不存在！
                    return false;
                }

                // Keeps the source path without a trailing separator, so the parent-name
                // arithmetic in WriteZipFile finds the separator before the folder name rather
                // than after it.
                var fileNmae = srcDirPath;

                // Normalises both forms: "C:\data\logs" gains a separator for enumeration, and
                // "C:\data\logs\" is trimmed for the parent path, so both give the same entry
                // names.
                if (srcDirPath[srcDirPath.Length - 1] != Path.DirectorySeparatorChar)
                {
                    srcDirPath += Path.DirectorySeparatorChar;
                }
                else
                {
                    fileNmae = fileNmae.Substring(0, fileNmae.Length - 1);
                }

                //构建输出文件流
                var ZipStream = new ZipOutputStream(File.Create(zipFilePath));
                // Level 9 is SharpZipLib's strongest and slowest deflate setting.
                ZipStream.SetLevel(9); //设置zip压缩级别！

                // With srcDirPath "C:\data\logs", the parent path's last separator is at index 7,
                // so "C:\data\logs\a.txt" is stored as "logs\a.txt".
                WriteZipFile(srcDirPath, ZipStream, fileNmae);

                //复制完成后，指针移致结尾！
                ZipStream.Finish();
                // Finish writes the archive's central directory; the archive cannot be read until
                // it has run.
                ZipStream.Close();
            }
            catch (Exception ex)
            {
                App.Error("ZipPack报错：" + ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Packs several directories into one archive, each under its own top-level folder entry;
        /// the first missing directory closes the stream and returns false.
        /// </summary>
        public static bool ZipPack(string[] fileInfos, string zipFilePath)
        {
            try
            {
                var ZipStream = new ZipOutputStream(File.Create(zipFilePath));
                ZipStream.SetLevel(9);
                foreach (var fileInfo in fileInfos)
                {
                    if (!Directory.Exists(fileInfo))
                    {
                        //源目录不存在
                        ZipStream.Close();
                        return false;
                    }

                    // As in the single-directory overload, path gets a trailing separator for
                    // enumeration and fileName loses it for name calculation.
                    var path = fileInfo;
                    var fileName = path;
                    //zip entity 总是以分隔符结尾
                    if (path[path.Length - 1] != Path.DirectorySeparatorChar)
                    {
                        path += Path.DirectorySeparatorChar;
                    }
                    else
                    {
                        fileName = fileName.Substring(0, fileName.Length - 1);
                    }

                    // Takes the last path segment: "D:\out\cache" gives "cache".
                    var entryName = fileName.Substring(fileName.LastIndexOf(Path.DirectorySeparatorChar) + 1);

                    // An explicit directory entry lets the folder appear in the archive even when
                    // it has no files.
                    var ZipEntity = new ZipEntry(entryName + Path.DirectorySeparatorChar); //zip的目录以分隔符结尾
                    ZipEntity.DateTime = DateTime.Now;

                    ZipStream.PutNextEntry(ZipEntity);

                    // Each directory passes its own full path as the parent, so its files are
                    // named "cache\x.bin" and never include the higher-level folders.
                    WriteZipFile(path, ZipStream, fileName);
                }

                //复制完成后，指针移致结尾！
                ZipStream.Finish();
                ZipStream.Close();
            }
            catch (Exception e)
            {
                App.Debug("ZipPack报错" + e);
                return false;
            }

            return true;
        }

        public static string CompressGZipStream(string gzipText)
        {
            // Compressed bytes are not text, so they are carried as Base64, which
            // DecompressGZipStream decodes back.
            return Convert.ToBase64String(CompressGZipStream(Encoding.UTF8.GetBytes(gzipText)));
        }

        /// <summary>
        /// Close must come before ToArray, because closing the GZipStream flushes the last
        /// compressed block and writes the GZip trailer; without it the output is truncated.
        /// </summary>
        public static byte[] CompressGZipStream(byte[] zipData)
        {
            var zip = new MemoryStream();

            var zipStream = new GZipStream(zip, CompressionMode.Compress);
            zipStream.Write(zipData, 0, zipData.Length);
            zipStream.Close();

            return zip.ToArray();
        }

        /// <summary>
        /// Inverse of the string CompressGZipStream: Base64-decodes, decompresses, then reads the
        /// bytes as UTF-8.
        /// </summary>
        public static string DecompressGZipStream(string unGzipText)
        {
            return Encoding.UTF8.GetString(DecompressGZipStream(Convert.FromBase64String(unGzipText)));
        }

        public static byte[] DecompressGZipStream(byte[] unGzipData)
        {
            var unGZip = new MemoryStream();

            var zipStream = new GZipStream(new MemoryStream(unGzipData), CompressionMode.Decompress);
            // Decompressed size is not known in advance, so the data is copied in 40960-byte
            // chunks until Read returns 0.
            var tempData = new byte[40960];
            int length;
            while ((length = zipStream.Read(tempData, 0, tempData.Length)) != 0)
            {
                unGZip.Write(tempData, 0, length);
            }

            zipStream.Close();

            return unGZip.ToArray();
        }

        /// <summary>
        ///     递归压缩文件夹内的文件
        /// </summary>
        /// <param name="fileSourcePath"></param>
        /// <param name="zipStream"></param>
        /// <param name="parentPath"></param>
        private static void WriteZipFile(string fileSourcePath, ZipOutputStream zipStream, string parentPath)
        {
            // Recursively adds every file and subfolder under fileSourcePath; parentPath stays
            // fixed across recursion so all names are measured from the same folder.
            var crc = new Crc32();

            var fileSystemEntries = Directory.GetFileSystemEntries(fileSourcePath);

            foreach (var file in fileSystemEntries)
            {
                // Files ending in ".zip" are left out of the archive.
                if (file.EndsWith(".zip"))
                {
                    continue;
                }

                // Entries that are not existing files are treated as directories and recursed
                // into.
                if (File.Exists(file)) //判断是否为文件列表
                {
                    try
                    {
                        using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            // The whole file is read into memory so its CRC and size can be set on
                            // the entry before any data is written.
                            var buffer = new byte[fs.Length];
                            fs.Read(buffer, 0, buffer.Length);

                            // Cutting at the parent path's last separator keeps the packed
                            // folder's name as the first path segment.
                            var ZipEntity = new ZipEntry(file.Substring(parentPath.LastIndexOf(Path.DirectorySeparatorChar) + 1));
                            ZipEntity.DateTime = DateTime.Now;
                            ZipEntity.Size = fs.Length;
                            fs.Close();
                            // One Crc32 instance is reused for every file in this call, so it must
                            // be reset before each update.
                            crc.Reset();
                            crc.Update(buffer);
                            ZipEntity.Crc = crc.Value;

                            zipStream.PutNextEntry(ZipEntity);
                            zipStream.Write(buffer, 0, buffer.Length);
                        }
                    }
                    catch (Exception e)
                    {
                        // A file that cannot be read is logged and skipped; packing continues with
                        // the next entry.
                        App.Debug("WriteZipFile读取文件错误:" + e);
                    }
                }
                else
                {
                    //file is Directory
                    var ZipEntity = new ZipEntry(file.Substring(parentPath.LastIndexOf(Path.DirectorySeparatorChar) + 1) +
                                                 Path.DirectorySeparatorChar);
                    // Directory entries carry only a name ending in a separator and a timestamp,
                    // no data.
                    ZipEntity.DateTime = DateTime.Now;
                    zipStream.PutNextEntry(ZipEntity);

                    // Recursion passes the same parentPath, so nested entries read like
                    // "logs\sub\b.txt".
                    WriteZipFile(file, zipStream, parentPath); //递归文件夹
                }
            }
        }

        /// <summary>
        ///     ZIP 解压
        /// </summary>
        /// <param name="zipFilePath"></param>
        public static void UnZipPack(string zipFilePath)
        {
            // A missing archive is ignored silently and nothing is extracted.
            if (!File.Exists(zipFilePath))
            {
                return;
            }

            try
            {
                using (var unzipStream = new ZipInputStream(File.OpenRead(zipFilePath)))
                {
                    // Entry names are relative paths, so they resolve against the current working
                    // directory, which becomes the extraction root.
                    var baseDir = Path.GetFullPath(Directory.GetCurrentDirectory());
                    // The trailing separator stops a sibling such as "C:\app2" from passing a
                    // prefix check against "C:\app".
                    if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        baseDir += Path.DirectorySeparatorChar;
                    }

                    ZipEntry theEntry;
                    while ((theEntry = unzipStream.GetNextEntry()) != null)
                    {
                        // Resolving the entry name collapses ".." segments; anything that lands
                        // outside baseDir is logged and skipped.
                        var entryFullPath = Path.GetFullPath(theEntry.Name);
                        if (!entryFullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                        {
                            App.Debug("UnZipPack跳过目录外的条目：" + theEntry.Name);
                            continue;
                        }

                        // For an entry like "logs\sub\b.txt" this gives "logs\sub" and "b.txt"; a
                        // directory entry "logs\" gives an empty file name.
                        var directoryName = Path.GetDirectoryName(theEntry.Name);
                        var fileName = Path.GetFileName(theEntry.Name);

                        if (directoryName.Length > 0)
                        {
                            Directory.CreateDirectory(directoryName);
                        }

                        // Directory-only entries create their folder and nothing else.
                        if (fileName != String.Empty)
                        {
                            using (var streamWriter = File.Create(theEntry.Name))
                            {
                                var size = 2048;
                                var data = new byte[2048];

                                // ZipInputStream.Read returns only the current entry's data and 0
                                // at its end, so this loop copies exactly one file.
                                while (true)
                                {
                                    size = unzipStream.Read(data, 0, data.Length);
                                    if (size > 0)
                                    {
                                        streamWriter.Write(data, 0, size);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                App.Debug("UnZipPack报错：" + e);
            }
        }
    }

    /// <summary>
    /// Plays named frame sequences on an Image by swapping its Source on a timer; some sequences
    /// hand over to another when they end.
    /// </summary>
    public class WebPAnimation {

        private System.Windows.Forms.Timer timer;
        /// <summary>
        /// One-based number of the next frame to show; reset to 1 when a sequence starts or wraps.
        /// </summary>
        private int Index;
        private Image image;//显示图片的UI―image控件
        /// <summary>
        /// Milliseconds between frames, roughly 30 frames per second.
        /// </summary>
        private const int Duration = 33;  //每张图片的间隔时间
        /// <summary>
        /// Name of the sequence playing; it prefixes each frame's resource name and selects the
        /// frame count in getSize.
        /// </summary>
        private String type = "";
        /// <summary>
        /// Set when "listen" is requested during "link", so "listen" starts once "link" finishes
        /// instead of cutting it short.
        /// </summary>
        private Boolean isListen = false;

        // 设置字典缓存已经decode过的图片
        private Dictionary<string, BitmapImage> devs;
        // 构造函数
        // 初始化UI_Image，timer触发OnTick事件更新图片
        public WebPAnimation(Image img)
        {
            image = img;
            timer = new System.Windows.Forms.Timer();
            timer.Tick += new EventHandler(OnTick);
            // Decoded frames are kept for the life of the instance and never removed.
            devs = new Dictionary<String, BitmapImage>();
        }
        // 运行函数，根据type更新Image中的图片
        public void run(String type) {
            // While "ready" is the current type, requests for "over" or "ready" are ignored, even
            // if the timer is stopped.
            if (type.Equals("over") || type.Equals("ready")) {
                if (this.type.Equals("ready")) {
                    return;
                }
            }
            // A stopped animation starts the requested sequence from frame 1; a running one with
            // the same type keeps playing uninterrupted.
            if (!timer.Enabled)
            {
                isListen = false;
                this.type = type;
                Index = 1;
                timer.Interval = Duration;
                Play();
            }
            else if (timer.Enabled && !this.type.Equals(type)) {
                // "listen" does not interrupt "link"; it is queued and OnTick switches over after
                // the last "link" frame.
                if (this.type.Equals("link") && type.Equals("listen")) {
                    isListen = true;
                    return;
                }
                // Any other change while running switches at once and restarts at frame 1 on the
                // next tick.
                isListen = false;
                    this.type = type;
                    Index = 1;
            }
        }
        // 图片切换函数，更新image里的UI_image，取出预先放好的bitmap图片
        private void OnTick(System.Object sender, EventArgs e)
        {
            // Past the last frame, the sequence wraps; "link" and "over" end differently, and the
            // rest loop.
            if (Index > getSize())
            {
                Index = 1;
                // After 11 "link" frames (about 363 ms) playback either continues as "listen" or
                // stops.
                if (type.Equals("link")) {
                    if (isListen)
                    {
                        type = "listen";
                    }
                    else
                    {
                        Pause();
                        return;
                    }
                }else if (type.Equals("over"))
                {
                    // "over" plays its 64 frames once and then loops "ready".
                    type = "ready";
                }
            }
            // For "think" and frame 7 this requests the resource named "think__7_".
            image.Source = getSource(type + "__" + Index.ToString()+"_");
            timer.Interval = Duration;
            Index++;
        }

        // 将bitmap转制为bitmapimage设置为image的source
        public BitmapImage getSource(String name)
        {
            BitmapImage value;
            // Each frame resource is converted only once; later ticks reuse the cached image.
            if (devs.TryGetValue(name, out value))
            {
                return value;
            }
            // Frames are stored as System.Drawing bitmaps in the project resources and re-encoded
            // as PNG so WPF can decode them.
            System.Drawing.Bitmap icon = (System.Drawing.Bitmap)taldevo.Properties.Resources.ResourceManager.GetObject(name);
            using (var stream = new MemoryStream())
            {
                icon.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                value = new BitmapImage();
                value.BeginInit();
                // OnLoad decodes the whole image during EndInit, so the MemoryStream can be
                // disposed when the using block ends.
                value.CacheOption = BitmapCacheOption.OnLoad;
                value.StreamSource = stream;
                value.EndInit();
                // A frozen BitmapImage cannot be modified and can be shared and cached.
                value.Freeze(); // 表示只读权限

                devs.Add(name, value);
                return value;
            }
        }
        // 获取每个动图切换的帧数，type决定图片动作
        private int getSize() {
            // Frame counts for each sequence; they must match the number of "type__N_" resources.
            switch (type) {
                case "link":
                    return 11;
                case "listen":
                    return 38;
                case "think":
                    return 90;
                case "over":
                    return 64;
                case "ready":
                    return 300;
                case "standby":
                    return 125;
            }
            // For an unknown type the size is 0, so every tick wraps to frame 1 and only that
            // frame is requested.
            return 0;
        }
        // 开启动图
        public void Play()
        {
            timer.Enabled = true;
            timer.Start();
        }
        // 关闭动图
        public void Pause()
        {
            // Index is left as is; run resets it to 1 when it starts playback again.
            timer.Stop();
            timer.Enabled = false;
        }
    }
}
