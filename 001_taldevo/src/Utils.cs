/*
 * Static helpers for the tray program: registry and configuration lookups, Win32 calls for the
 * cursor, windows and memory, directory moves, AES and hash helpers, network-adapter and
 * screen-geometry queries, clipboard history, launching URLs, apps and searches, text cleanup and
 * validation, weather wording, and OCR requests. The helpers are mostly independent of one
 * another. The screen methods share OffsetRect, which expresses screen rectangles relative to the
 * primary screen's bottom-right corner in device-independent units, the same space the floating
 * ball's offset uses. Many failures are caught and turned into 0, -1, empty strings, false or
 * null, while OpenWebStart and ParseOCR let exceptions through.
 */
using Microsoft.Win32;
using NAudio.Wave;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media.Imaging;
using Screen = System.Windows.Forms.Screen;

namespace taldevo
{
    /// <summary>
    /// 托盘程序用到的工具方法（安装程序共用的部分在 002_taldevo/src/Utils.cs）。
    /// </summary>
    public partial class Utils
    {
        public struct POINT
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// 注册表 UserPlan 的取值
        /// </summary>
        public enum UserPlan
        {
            TJL = 1,//加入用户体验改善计划
        }

        /// <summary>
        /// Thin user32 imports; POINT matches the native two-int layout that GetCursorPos fills and
        /// WindowFromPoint takes by value.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(out POINT p);
        [DllImport("user32.dll")]
        public static extern IntPtr WindowFromPoint(POINT p);
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        public static extern bool LockWorkStation();

        /// <summary>
        /// Sequential layout lets the class be passed to GlobalMemoryStatusEx, which fills it in
        /// place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        class MEMORYSTATUSEX
        {
            /// <summary>
            /// The API requires dwLength to equal the structure size: two uints (8 bytes) plus
            /// seven ulongs (56 bytes) make 64.
            /// </summary>
            public uint dwLength = 64;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile, ullTotalVirtual, ullAvailVirtual, ullAvailExtendedVirtual;
        }
        [DllImport("kernel32.dll")]
        static extern bool GlobalMemoryStatusEx([In, Out] MEMORYSTATUSEX status);

        /// <summary>
        /// 打开应用时用户取消了操作（如拒绝了管理员权限提示）
        /// </summary>
        public static bool isBreak = false;

        #region 注册表
        /// <summary>
        /// 是否开启低电量提示（安装时写入的 isLowPowerHint），1 为开启
        /// </summary>
        public static int getPower()
        {
            // A missing or non-numeric value reads as 0, which means off.
            return RegInt("isLowPowerHint");
        }

        /// <summary>
        /// 用户体验改善计划，与 UserPlan.TJL 比较：关于页改过时以配置为准，否则取安装时写入的 UserPlan
        /// </summary>
        public static int IsUserPlan()
        {
            string plan = ConfManager.Entity().conf?.xiaoAiInfo?.UserPlan;
            // A stored "true" maps to TJL (1), any other stored text to 0, and only an absent
            // setting falls back to the registry.
            return plan == null ? RegInt("UserPlan") : plan == "true" ? (int)UserPlan.TJL : 0;
        }

        static int RegInt(string name)
        {
            try
            {
                // Any failure to turn the registry value into an int is caught and reported as 0.
                return Convert.ToInt32(getRegValue(name, 0));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 开机自启：1 已开启，0 未开启，-1 注册表中没有安装位置（AddRun 无法设置）
        /// </summary>
        public static int isRun()
        {
            try
            {
                // Compared with the same "null" text passed as the fallback, which stands for no
                // recorded install location.
                if ((string)getRegValue("InstallLocation", "null") == "null")
                {
                    return -1;
                }
                using (var run = Registry.CurrentUser.OpenSubKey(App.regRun))
                {
                    // Only the presence of the run-key value is checked, not its content; a
                    // missing run key counts as 0.
                    return run?.GetValue("XiaoAi_More_Mouse") != null ? 1 : 0;
                }
            }
            catch (Exception e)
            {
                App.Error("isRun:" + e.Message);
                // Registry errors are logged and reported like a missing install location.
                return -1;
            }
        }
        #endregion

        /// <summary>
        /// 把 from 下的文件和目录移到 to（覆盖同名文件），全部移完后删除 from；返回出错的信息
        /// </summary>
        public static List<string> MoveDir(string from, string to)
        {
            var ret = new List<string>();
            try
            {
                // Creates the destination, including missing parents; an existing directory is
                // accepted.
                Directory.CreateDirectory(to);
                foreach (string file in Directory.GetFiles(from))
                {
                    string dest = Path.Combine(to, Path.GetFileName(file));
                    try
                    {
                        if (File.Exists(dest))
                        {
                            // A read-only destination file would make Delete fail, so its
                            // attributes are reset first.
                            File.SetAttributes(dest, FileAttributes.Normal);
                            File.Delete(dest);
                        }
                        File.Move(file, dest);
                    }
                    catch (Exception e)
                    {
                        // A failure on one file is recorded and the remaining files keep moving.
                        ret.Add(file + ":" + e.Message);
                    }
                }
                foreach (string dir in Directory.GetDirectories(from))
                {
                    // Subdirectories are moved recursively, and their errors count toward this
                    // level too.
                    ret.AddRange(MoveDir(dir, Path.Combine(to, Path.GetFileName(dir))));
                }
                if (ret.Count == 0)
                {
                    // The source tree is deleted only when nothing failed at this level or below,
                    // so files that could not be moved are not lost.
                    Directory.Delete(from, true);
                }
            }
            catch (Exception e)
            {
                // Errors while listing or creating directories end this level with a single
                // message for from.
                ret.Add(from + ":" + e.Message);
            }
            return ret;
        }

        #region 加密
        /// <summary>
        /// AES-256-CBC：密钥取 key 的 SHA256，向量取 key 的 MD5，结果为 Base64
        /// </summary>
        public static string EncryptAES(string text, string key)
        {
            using (var aes = CreateAes(key))
            using (var enc = aes.CreateEncryptor())
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                // Even empty text yields one padded block, so the Base64 result is never empty.
                return Convert.ToBase64String(enc.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// 密钥不对或内容损坏时返回空串
        /// </summary>
        public static string DecryptAES(string text, string key)
        {
            try
            {
                using (var aes = CreateAes(key))
                using (var dec = aes.CreateDecryptor())
                {
                    byte[] data = Convert.FromBase64String(text);
                    // A wrong key usually shows up as a padding error here, and bad Base64 throws
                    // as well; both end in the catch.
                    return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 0, data.Length));
                }
            }
            catch
            {
                return "";
            }
        }

        static Aes CreateAes(string key)
        {
            // Aes.Create defaults to CBC mode with PKCS7 padding.
            var aes = Aes.Create();
            byte[] k = Encoding.UTF8.GetBytes(key);
            using (var sha = SHA256.Create())
                aes.Key = sha.ComputeHash(k);
            using (var md5 = MD5.Create())
                aes.IV = md5.ComputeHash(k);
            return aes;
        }

        public static string sha1(string s)
        {
            using (var sha = SHA1.Create())
                return Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(s)));
        }

        /// <summary>
        /// 32 位小写十六进制
        /// </summary>
        public static string GetFileMd5Hash(byte[] data)
        {
            using (var md5 = MD5.Create())
                return Hex(md5.ComputeHash(data));
        }

        public static string GetFileMd5Hash(string path)
        {
            using (var md5 = MD5.Create())
            using (var fs = File.OpenRead(path))
                return Hex(md5.ComputeHash(fs));
        }

        static string Hex(byte[] hash)
        {
            // BitConverter gives dash-separated uppercase pairs such as "0A-FF"; this turns them
            // into "0aff".
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }
        #endregion

        #region 设备
        /// <summary>
        /// 第一块物理网卡（优先在用的）的 MAC，12 位大写十六进制；没有时返回空串
        /// </summary>
        public static string GetMAC()
        {
            try
            {
                // Only adapters with a 6-byte address that are neither loopback nor tunnel
                // qualify; ordering on the Up flag puts running adapters first while keeping
                // enumeration order among equals.
                var nic = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                        && n.GetPhysicalAddress().GetAddressBytes().Length == 6)
                    .OrderByDescending(n => n.OperationalStatus == OperationalStatus.Up)
                    .FirstOrDefault();
                // PhysicalAddress.ToString gives the bytes as hex with no separators.
                return nic == null ? "" : nic.GetPhysicalAddress().ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 电量图标：10 及以下为低电，其余按 25/50/75/100 分档
        /// </summary>
        public static string GetpowerLevel(int power)
        {
            // Each value maps to the smallest band at or above it, e.g. 30 gives 50 and 80 gives
            // 100; values above 100 also give 100.
            int level = power <= 10 ? 10 : power <= 25 ? 25 : power <= 50 ? 50 : power <= 75 ? 75 : 100;
            return "/res/image/power_" + level + "_icon.png";
        }

        public static bool IsFindMic()
        {
            // Counts NAudio wave-in devices; zero means no microphone.
            return WaveIn.DeviceCount > 0;
        }

        /// <summary>
        /// 可用物理内存，isByte 为 true 时单位为字节，否则为 MB
        /// </summary>
        public static long GetAvailMemory(bool isByte)
        {
            var status = new MEMORYSTATUSEX();
            GlobalMemoryStatusEx(status);
            // MB uses integer division, e.g. 3.5 GB available gives 3584.
            return isByte ? (long)status.ullAvailPhys : (long)(status.ullAvailPhys / 1024 / 1024);
        }

        /// <summary>
        /// 毫秒时间戳
        /// </summary>
        public static long TimeStamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
        #endregion

        #region 屏幕
        public static POINT GetMouseLoc()
        {
            GetCursorPos(out POINT p);
            return p;
        }

        public static int GetScreenCount()
        {
            return Screen.AllScreens.Length;
        }

        /// <summary>
        /// 第 index 块屏幕（像素），超出范围时取最后一块
        /// </summary>
        public static ScreenData GetScreen(int index)
        {
            var all = Screen.AllScreens;
            // The index is clamped to the valid range, e.g. -1 gives the first screen and 5 with
            // two screens gives the second.
            var s = all[Math.Max(0, Math.Min(index, all.Length - 1))];
            return new ScreenData(s.Primary, s.Bounds, s.WorkingArea);
        }

        /// <summary>
        /// 悬浮球位置 p（相对主屏右下角的偏移）所在的屏幕，边缘放宽 margin；都不在时取主屏
        /// </summary>
        public static ScreenData IsMainScreen(Point p, int margin)
        {
            Screen found = Screen.PrimaryScreen;
            foreach (var s in Screen.AllScreens)
            {
                // Screens are compared in the floating ball's coordinate space; see OffsetRect.
                Rect r = OffsetRect(s.Bounds);
                // Inflate widens each side by margin, so a point slightly outside a screen's edge
                // still counts for it; the first matching screen wins.
                r.Inflate(margin, margin);
                if (r.Contains(p))
                {
                    found = s;
                    break;
                }
            }
            return new ScreenData(found.Primary, found.Bounds, found.WorkingArea);
        }

        /// <summary>
        /// 拖动后的悬浮球偏移 p 限制在所在屏幕的工作区内（球宽高均为 width），不需调整时原样返回
        /// </summary>
        public static Point CountMoreOffset(Point p, int width)
        {
            // Falls back to the primary screen when p lies on no screen.
            Screen screen = Screen.AllScreens.FirstOrDefault(s => OffsetRect(s.Bounds).Contains(p)) ?? Screen.PrimaryScreen;
            Rect area = OffsetRect(screen.WorkingArea);
            // Keeps the whole ball inside the work area, e.g. with the area's right edge at 0 and
            // width 60, X = -20 becomes -60.
            return new Point(Math.Max(area.Left, Math.Min(p.X, area.Right - width)), Math.Max(area.Top, Math.Min(p.Y, area.Bottom - width)));
        }

        /// <summary>
        /// 主屏右侧任务栏的宽度（X），任务栏不在右侧时为 0
        /// </summary>
        public static Point GetRightTaskbar()
        {
            var s = Screen.PrimaryScreen;
            // Bounds minus working area on the right gives pixels, which are divided by the scale
            // to get DIP.
            return new Point((s.Bounds.Right - s.WorkingArea.Right) / GetScreenScale(), 0);
        }

        /// <summary>
        /// 屏幕区域换算成相对主屏右下角的 DIP 坐标（悬浮球偏移所用的坐标）
        /// </summary>
        static Rect OffsetRect(System.Drawing.Rectangle r)
        {
            // One scale factor from GetScreenScale is applied to every screen.
            double scale = GetScreenScale();
            var main = Screen.PrimaryScreen.Bounds;
            // For example, a 1920x1080 primary at scale 1 becomes (-1920, -1080, 1920, 1080),
            // placing its bottom-right corner at (0, 0).
            return new Rect((r.X - main.Right) / scale, (r.Y - main.Bottom) / scale, r.Width / scale, r.Height / scale);
        }

        /// <summary>
        /// 按比例缩小图片使其放进 size 区域，小图保持原尺寸
        /// </summary>
        public static Point CompareBitmapImage(BitmapImage img, Point size)
        {
            double w = img.PixelWidth, h = img.PixelHeight;
            // rate never exceeds 1, so images are never enlarged; e.g. 800x400 into 200x200 gives
            // rate 0.25 and size 200x100.
            double rate = Math.Min(1, Math.Min(size.X / w, size.Y / h));
            return new Point(w * rate, h * rate);
        }
        #endregion

        #region 剪贴板
        /// <summary>
        /// 剪贴板被占用时重试
        /// </summary>
        public static void CopyClipboard(string text)
        {
            // copy set to true keeps the text after the program exits; up to 10 attempts are made,
            // 50 ms apart.
            System.Windows.Forms.Clipboard.SetDataObject(text, true, 10, 50);
        }

        /// <summary>
        /// 剪贴板历史中最新一条（置顶之后的第一条）文字记录的内容；不是文字时返回 null
        /// </summary>
        public static string GetCBFirstText()
        {
            try
            {
                var user = UserManager.Entity().user;
                // Entries before topSize are pinned, so index topSize is the newest unpinned one.
                if (user.clipboards.Count <= user.topSize)
                {
                    return null;
                }
                string path = user.clipboards[user.topSize];
                // Only .txt entries count as text, and they are read as UTF-16.
                return path.EndsWith(".txt") && File.Exists(path) ? File.ReadAllText(path, Encoding.Unicode) : null;
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region 打开网页和应用
        /// <summary>
        /// 用默认浏览器打开网址（没有 http/https 前缀时补 http://），不是网址时返回 false，启动失败抛出异常
        /// </summary>
        public static bool OpenWebStart(string url)
        {
            if (url == null)
            {
                return false;
            }
            url = url.Trim();
            if (!Regex.IsMatch(url, "^https?://", RegexOptions.IgnoreCase))
            {
                if (!CheckUrl(url))
                {
                    return false;
                }
                url = "http://" + url;
            }
            // Process.Start with a URL opens it through the shell's default handler.
            Process.Start(url);
            return true;
        }

        /// <summary>
        /// 用系统关联的程序打开（ms-settings: 等协议、文件、文件夹、程序），失败返回 false
        /// </summary>
        public static bool OpenQuick(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                return false;
            }
            try
            {
                // Shell execution means registered protocols, documents and folder paths work, not
                // only executables.
                Process.Start(uri);
                return true;
            }
            catch (Exception e)
            {
                App.Debug("[OPEN QUICK] [" + e.Message + "]");
                return false;
            }
        }

        /// <summary>
        /// 按名称打开系统应用，"PC_Browser" 打开 engine 的首页；用户取消时置 isBreak 并返回 true
        /// </summary>
        public static bool OpenApp(string name, string engine = null)
        {
            // By default name itself is the file to start with no arguments; the cases below
            // replace the file, the arguments or both.
            string file = name, args = "";
            switch (name)
            {
                case null:
                case "":
                    return false;
                case "PC_Browser":
                    // Opens the engine's home page, since GetEngine is given no query.
                    return OpenWebStart(GetEngine(engine, null));
                case "stickies":
                    // Win7/8 自带便笺程序，Win10 起为应用商店版
                    file = "StikyNot.exe";
                    // The older built-in program is used if it exists in the system directory;
                    // otherwise the packaged app is started through explorer.
                    if (!File.Exists(Path.Combine(Environment.SystemDirectory, file)))
                    {
                        file = "explorer.exe";
                        args = @"shell:AppsFolder\Microsoft.MicrosoftStickyNotes_8wekyb3d8bbwe!App";
                    }
                    break;
                case "explorer":
                    args = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";//此电脑
                    break;
                case "Recyclebin":
                    file = "explorer.exe";
                    args = "shell:RecycleBinFolder";
                    break;
                case "Bluetooth":
                    // Settings pages are URIs, so they are started through the shell with no
                    // arguments.
                    file = "ms-settings:bluetooth";
                    break;
                case "SystemSettings":
                    file = "ms-settings:appsfeatures";
                    break;
            }
            try
            {
                // Process.Start with a file name goes through the shell, which lets ms-settings
                // URIs start as well.
                Process.Start(file, args);
                return true;
            }
            catch (Win32Exception e) when (e.NativeErrorCode == 1223)//ERROR_CANCELLED
            {
                // Cancelling an elevation prompt counts as handled: true is returned with isBreak
                // set so callers can tell it apart from a real launch.
                isBreak = true;
                return true;
            }
            catch (Exception e)
            {
                App.Debug("[OPEN APP] [" + e.Message + "]");
                return false;
            }
        }

        /// <summary>
        /// 搜索引擎地址：query 为 null 时为首页，否则带上 UTF-8 编码的搜索词；未知的引擎按百度
        /// </summary>
        public static string GetEngine(string engine, string query)
        {
            string home, search;
            switch (engine)
            {
                case "必应":
                    home = "http://www.bing.com/";
                    search = "search?q=";
                    break;
                case "谷歌":
                    home = "https://www.google.com/";
                    search = "search?q=";
                    break;
                case "搜狗":
                    home = "http://www.sogou.com/";
                    search = "web?query=";
                    break;
                case "360搜索":
                    home = "http://www.so.com/";
                    search = "s?q=";
                    break;
                default:
                    home = "http://www.baidu.com/";
                    search = "s?wd=";
                    break;
            }
            // WebUtility.UrlEncode turns the query into UTF-8 percent escapes with spaces as '+';
            // an empty query still gives a search URL, and only null gives the home page.
            return query == null ? home : home + search + WebUtility.UrlEncode(query);
        }

        /// <summary>
        /// 用设置的搜索引擎搜索 text
        /// </summary>
        public static bool webSearch(string text)
        {
            // Expects the configuration and its xiaoAiInfo to be loaded; a null engine setting
            // falls to the default case.
            return OpenWebStart(GetEngine(ConfManager.Entity().conf.xiaoAiInfo.SearchEngine, text));
        }

        /// <summary>
        /// 把 intent://…#Intent;… 形式的地址换成网页地址
        /// </summary>
        public static string DealIntent(XaIntent intent)
        {
            string uri = intent.uri;
            // Everything from the first '#' on, including the Intent parameters, is dropped.
            int end = uri.IndexOf('#');
            if (end >= 0)
            {
                uri = uri.Substring(0, end);
            }
            if (uri.StartsWith("intent://"))
            {
                uri = (intent.uri.Contains("https") ? "https" : "http") + "://" + uri.Substring("intent://".Length);
            }
            if (intent.pkg_name == "com.android.browser" && uri.Contains("?word="))
            {
                // For that package the query form is rewritten to the s?wd= form used by
                // GetEngine's default engine.
                uri = uri.Replace("?word=", "/s?wd=");
            }
            return uri;
        }
        #endregion

        #region 文字
        /// <summary>
        /// 两段文字相同前缀的长度
        /// </summary>
        public static int getSameSize(string a, string b)
        {
            int n = Math.Min(a.Length, b.Length), i = 0;
            // For example, "hello" and "help" give 3, and an empty string gives 0.
            while (i < n && a[i] == b[i])
            {
                i++;
            }
            return i;
        }

        /// <summary>
        /// 自动省略句末句号：去掉末尾的一个句号
        /// </summary>
        public static string RemovePeriod(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            // Only one trailing mark is removed, e.g. "好。。" becomes "好。".
            return s.EndsWith("。") || s.EndsWith(".") ? s.Substring(0, s.Length - 1) : s;
        }

        /// <summary>
        /// 空格代替所有标点：每段连续的标点（连同两侧空白）换成一个空格，首尾不留空格
        /// </summary>
        public static string ReplacePeriod(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            // For example, "a , b!" becomes "a b " before Trim and "a b" after; \p{P} covers both
            // Chinese and ASCII punctuation.
            return Regex.Replace(s, @"\s*\p{P}[\p{P}\s]*", " ").Trim();
        }

        /// <summary>
        /// 卡片文字：&lt;br&gt; 换行，HTML 实体解码，其余标记（如 font）保留
        /// </summary>
        public static string formatHtml(string html)
        {
            if (html == null)
            {
                return "";
            }
            // <br>, <br/> and <BR /> all become newlines before entity decoding, so an encoded
            // "&lt;br&gt;" stays as literal text instead of breaking the line.
            return WebUtility.HtmlDecode(Regex.Replace(html, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase));
        }

        /// <summary>
        /// 网址：可带 http/https 前缀的域名，可跟端口和路径
        /// </summary>
        public static bool CheckUrl(string url)
        {
            // At least one dot is required, so "localhost" fails while "a.b:8080/x" passes.
            return url != null && Regex.IsMatch(url.Trim(), @"^(https?://)?([\w-]+\.)+[\w-]+(:\d+)?([/?#]\S*)?$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// 联系方式校验，type 为 SET.contactType 的序号
        /// </summary>
        static readonly string[] contactRules =
        {
            @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$",//邮箱
            @"^[1-9]\d{4,10}$",//QQ
            @"^[a-zA-Z][\w-]{5,19}$",//微信号
            @"^1\d{10}$",//手机号
        };
        public static bool CheckContact(int type, string contact)
        {
            // An unknown type has no rule and is accepted.
            if (type < 0 || type >= contactRules.Length)
            {
                return true;
            }
            // Input is trimmed before matching, and null fails.
            return contact != null && Regex.IsMatch(contact.Trim(), contactRules[type]);
        }

        /// <summary>
        /// 延时秒数的提示文字，如 3700 为“1小时1分钟40秒后”，0 为空串
        /// </summary>
        public static string getTime(int delay)
        {
            if (delay <= 0)
            {
                return "";
            }
            // For example, 90 gives m 1 and s 30, so the text reads 1分钟30秒后; zero parts are left
            // out.
            int h = delay / 3600, m = delay % 3600 / 60, s = delay % 60;
            return (h > 0 ? h + "小时" : "") + (m > 0 ? m + "分钟" : "") + (s > 0 ? s + "秒" : "") + "后";
        }

        static readonly Random random = new Random();
        /// <summary>
        /// 从 0 到 max-1 中随机取 count 个不重复的数（不足时取 max 个）
        /// </summary>
        public static int[] getRandom(int count, int max)
        {
            // A negative max gives an empty range.
            int[] all = Enumerable.Range(0, Math.Max(max, 0)).ToArray();
            int n = Math.Max(0, Math.Min(count, all.Length));
            // Partial Fisher-Yates shuffle: each of the first n slots swaps with a random slot at
            // or after it, so the first n values are distinct.
            for (int i = 0; i < n; i++)
            {
                int j;
                // Random is not thread-safe, so the shared instance is locked.
                lock (random)
                    j = random.Next(i, all.Length);
                int t = all[i];
                all[i] = all[j];
                all[j] = t;
            }
            // For example, count 5 with max 3 returns all three values in random order.
            return all.Take(n).ToArray();
        }

        public static string GetSuffix(string path)
        {
            // Includes the leading dot, e.g. ".txt", and is empty when there is no extension.
            return Path.GetExtension(path);
        }

        /// <summary>
        /// 训练计划本地执行动作的 value；输入文本（exectype 1）转义后存放，读出的各处用 Regex.Unescape 还原
        /// </summary>
        public static string Value_in_result_action(string type, string value)
        {
            // For example, exectype "1" with "a.b" stores "a\.b"; other types keep value as is.
            return JsonConvert.SerializeObject(new Value_in_result_action { exectype = type, execvalue = type == "1" ? Regex.Escape(value) : value });
        }

        public static int GetAudioIndex(List<XaAudioItmes> items, string audioId)
        {
            // Null entries and entries without item_id are skipped; a match on either audio_id or
            // the cp id counts, and -1 means no match or a null list.
            return items == null ? -1 : items.FindIndex(i => i?.item_id != null && (i.item_id.audio_id == audioId || (i.item_id.cp != null && i.item_id.cp.id == audioId)));
        }
        #endregion

        #region 天气
        static readonly string[] aqiLevel = { "优", "良", "轻度污染", "中度污染", "重度污染", "严重污染" };
        /// <summary>
        /// 空气质量：mode 1 为标题用（如“空气优”“轻度污染”），mode 2 为角标用（如“优”“轻度”）；负数为空串
        /// </summary>
        public static string getAqi(int mode, int aqi)
        {
            if (aqi < 0)
            {
                return "";
            }
            // For example, 120 gives index 2, so mode 1 yields 轻度污染 and mode 2 yields 轻度; anything
            // above 300 gives the last level.
            int i = aqi <= 50 ? 0 : aqi <= 100 ? 1 : aqi <= 150 ? 2 : aqi <= 200 ? 3 : aqi <= 300 ? 4 : 5;
            if (mode == 1)
            {
                // Only the two best levels get the 空气 prefix.
                return i < 2 ? "空气" + aqiLevel[i] : aqiLevel[i];
            }
            return aqiLevel[i].Replace("污染", "");
        }

        static readonly string[] directions = { "北风", "东北风", "东风", "东南风", "南风", "西南风", "西风", "西北风" };
        /// <summary>
        /// 风向角度（0 为北，顺时针）分 8 个方位：mode 0 为图标序号（wind_direction_N，无效角度为 "-1"），mode 1 为文字
        /// </summary>
        public static string getDirection(int mode, double direction)
        {
            // Written as a negated range test so that NaN is rejected as well.
            if (!(direction >= 0 && direction <= 360))
            {
                return mode == 0 ? "-1" : "";
            }
            // Rounding to the nearest 45° step and taking mod 8 maps both 350 and 360 to 0
            // (north); 100 gives 2.
            int i = (int)Math.Round(direction / 45) % 8;
            return mode == 0 ? i.ToString() : directions[i];
        }

        static readonly double[] beaufort = { 1, 6, 12, 20, 29, 39, 50, 62, 75, 89, 103, 118 };
        /// <summary>
        /// 风速（km/h）换成风力等级，如 15 为“3级”
        /// </summary>
        public static string getSpeed(double speed)
        {
            int level = 0;
            // Counts thresholds at or below speed, e.g. 15 passes 1, 6 and 12 but not 20, giving
            // 3; 118 and above gives 12.
            while (level < beaufort.Length && speed >= beaufort[level])
            {
                level++;
            }
            return level + "级";
        }
        #endregion

        #region OCR
        /// <summary>
        /// 图片文字识别：type 为 "file" 时 source 是图片路径，"stream" 时是 MemoryStream；失败返回 null
        /// </summary>
        public static XaOcr getOcr(string type, object source)
        {
            try
            {
                // Any type other than "file" is treated as a MemoryStream; a source of the wrong
                // type throws and ends in null.
                byte[] data = type == "file" ? File.ReadAllBytes((string)source) : ((MemoryStream)source).ToArray();
                // When App.isDebug is set the preview domain is used, otherwise the production
                // domain.
                var client = new RestClient((App.isDebug ? App.proviewDomain : App.productDomain) + App.ocrUrl);
                // Dots are removed from the version, e.g. 1.2.3 becomes 123.
                client.UserAgent = "mouse_1/" + App.version.Replace(".", "");
                var request = new RestRequest(Method.POST);
                request.AddHeader("Authorization", AsrManager.Entity().getToken());
                // The image is sent as Base64 in a JSON body under the key image, with the token
                // as the Authorization header.
                request.AddParameter("application/json; charset=utf-8", JsonConvert.SerializeObject(new { image = Convert.ToBase64String(data) }), ParameterType.RequestBody);
                return JsonConvert.DeserializeObject<XaOcr>(client.Execute(request).Content);
            }
            catch (Exception e)
            {
                App.Debug("[OCR] [" + e.Message + "]");
                return null;
            }
        }

        /// <summary>
        /// 识别结果按区域、行的顺序每行一段
        /// </summary>
        public static string ParseOCR(XaOcr ocr)
        {
            // Requires ocr and ocr.data to be non-null; regions without lines are skipped.
            return string.Join("\n", ocr.data.regions.Where(r => r.lines != null).SelectMany(r => r.lines).Select(l => l.text));
        }
        #endregion
    }
}
