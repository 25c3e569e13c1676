/*
 * Shows whether a newer application version is pending and, on request, installs it. The
 * constructor loads a JSON config into conf; if it holds a pending version, the change notes are
 * listed, otherwise an up-to-date notice appears. Upgrading runs on a worker thread: it downloads
 * the package, checks its MD5, and unpacks a length-prefixed archive into a tmp folder under
 * App.appPath, which dealPath records. UI updates go through Dispatcher.Invoke. The final step,
 * runClose, needs dealPath from a successful unpack: it starts a hidden shell that copies tmp over
 * the app folder, then ends this process.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Uninstall.ui;

namespace Uninstall.ui
{
    /// <summary>
    /// PagePromptUpgrade.xaml 的交互逻辑
    /// </summary>
    public partial class PagePromptUpgrade : Page
    {
        /// <summary>
        /// Owning window, used only to hide or show its win_close button while an upgrade is
        /// running.
        /// </summary>
        MainWindow father;
        public Config conf;
        /// <summary>
        /// Staging folder, set by upgreadApp before unpacking and read later by runClose. It stays
        /// null if no download succeeded.
        /// </summary>
        string dealPath;
        public PagePromptUpgrade(MainWindow father)
        {
            this.father = father;
            InitializeComponent();
            // Runs synchronously during construction, so the config file is read on the UI thread
            // before the page is shown.
            PromptRunStatus();
        }

        /********************************提示是否升级*********************************************/
        private void initDetili()
        {
            string info = "";
            info = conf.versionInfo.appTo.data[0].versionDescribe;
            // The notes arrive as HTML paragraphs. Section headers and the outer wrapper are
            // removed, and each remaining paragraph boundary becomes "-" so the text can be split.
            info = info.Replace("<p>【新增】</p>", "").Replace("<p>【优化】</p>", "").Replace("<html><body><p>", "").Replace("</p></body></html>", "");
            string[] strArry = info.Replace("</p><p>", "-").Split('-');
            info = "";
            // Example: "<html><body><p>A</p><p>B</p></body></html>" becomes "A-B", then {"A","B"},
            // then "· A；\n· B；\n".
            foreach (string item in strArry) info = info + "· " + item + "；\n";
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                checkUpdate.Text = info;
            }));
        }

        private void PromptRunStatus()
        {
            ReadConf();
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                // A pending upgrade is signalled only by a non-null appTo. A missing or unreadable
                // config leaves conf null and falls into the up-to-date branch.
                if (conf != null && conf.versionInfo != null && conf.versionInfo.appTo != null)
                {
                    initDetili();
                    PromptView.Visibility = Visibility.Visible;
                }
                else
                {
                    showlab1.Content = "当前已是最新版本！";
                    NewHint.Visibility = Visibility.Visible;
                }
            }));
        }

        private void BtnClick_Prompt(object sender, RoutedEventArgs e)
        {
            // Button tags drive a small state machine: "4" starts an upgrade, "8" retries after a
            // download failure, "5"/"6" apply the unpacked files, and "7" or any other tag ends
            // the process.
            object tag = ((Button)sender).Tag;
            if (tag as string != null)
                switch (tag as string)
                {
                    case "4":       //升级
                        initUpgrade();
                        break;
                    case "5":
                    case "6":
                        runClose();
                        break;
                    case "8":
                        // A retry skips initUpgrade's UI setup, because upgreadApp hides the
                        // button and shows the progress bar itself through set_Upgrade.
                        Thread t = new Thread(upgreadApp);
                        t.Start();
                        break;
                    default:
                        Process.GetCurrentProcess().Kill();
                        break;
                }
            else
                Process.GetCurrentProcess().Kill();
        }

        /********************************升级操作*********************************************/
        public void initUpgrade()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                btn_import.Visibility = Visibility.Hidden;
                Progress.Visibility = Visibility.Visible;
                TipBar.Visibility = Visibility.Visible;
                // The window's close button stays hidden until setFail or setSuccess shows it
                // again.
                father.win_close.Visibility = Visibility.Hidden;
            }));
            // The download and unpack block, so they run off the UI thread. Progress reaches the
            // UI only through the Invoke-based helpers.
            Thread t = new Thread(upgreadApp);
            t.Start();
        }

        /// <summary>
        /// 更新App
        /// </summary>
        private void upgreadApp()
        {
            set_Upgrade("升级中，请不要关机");
            //下载安装包
            OtaData ota = conf.versionInfo.appTo.data[0];
            string url = ota.url;
            // The package is saved in App.dataPath under the name taken from its URL, and it is
            // deleted at the end whatever the outcome.
            string file = App.dataPath + "\\" + ota.getUrlName();

            Console.WriteLine("url:" + ota.url);
            Console.WriteLine("file:" + file);
            string downloadResult = "";
            // DownLoad and UnPack both return the literal "true" on success and a user-facing
            // message otherwise. That message is shown unchanged by setFail.
            if ((downloadResult = DownLoad(url, file, ota.fileMD5)) == "true")
            {
                dealPath = App.appPath + "\\tmp";
                if (!Directory.Exists(dealPath)) Directory.CreateDirectory(dealPath);
                else Utils.ClearDir(dealPath);
                string str = UnPack(file, dealPath);
                if (str.Equals("true"))
                {
                    // Downloading fills the bar only to 90, so it is pushed to 100 here once
                    // unpacking has finished.
                    setValue(100);
                    Thread.Sleep(1000);
                    setSuccess();
                    // Clears the pending version only in memory. The code in this page never
                    // writes it back to the config file.
                    conf.versionInfo.appTo = null;
                }
                else
                    setFail(false, str);
            }
            else setFail(true, downloadResult);

            try
            {
                // Runs on every path, so the package never remains in the data folder. Errors such
                // as a file that was never created are ignored.
                File.Delete(file);
            }
            catch { }
        }

        private string DownLoad(string url, string filePath, string md5)
        {
            FileStream fs = null;

            try
            {
                fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite);
                if (fs == null)
                    return "创建下载文件失败，请重试！";

            }
            catch
            {
                return "创建下载文件失败，请重试！";
            }

            try
            {
                System.Net.WebRequest webRequest = System.Net.WebRequest.Create(url);
                // Both the request and each stream read give up after 4000 ms. A timeout throws
                // and is reported through the catch below.
                webRequest.Timeout = 4000;  //超时设置

                var webResponse = webRequest.GetResponse();
                var httpResponseStream = webResponse.GetResponseStream();
                httpResponseStream.ReadTimeout = 4000;  //流超时设置
                long length = webResponse.ContentLength;
                long index = 0;
                int getLen;

                byte[] buffer = new byte[1024 * 10];

                while ((getLen = httpResponseStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    fs.Write(buffer, 0, getLen);
                    index += getLen;
                    // Download progress fills 0–90 of the bar. Example: 5 MB of 10 MB gives 0.5 ×
                    // 90 = 45.
                    setValue((int)((double)index / length * 90.0));
                }
                httpResponseStream.Close();
                // The file is closed before hashing so that Utils.GetFileMd5Hash reads the
                // complete, flushed content.
                fs.Dispose();
                // The hash must match the configured fileMD5 string exactly, or the whole download
                // counts as a failure.
                if (Utils.GetFileMd5Hash(filePath) != md5)
                    return "文件校验失败，请重试！";
                return "true";
            }
            catch (Exception e)
            {
                fs.Dispose();
                Console.WriteLine("##download err: " + e.Message);
                return "下载失败，请重试！";
            }
        }

        public void setFail(bool reTry, string hint)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                showimg.Source = initImgSource("/res/image/update_icon_error.png");
                TipBar.Visibility = Visibility.Visible;
                TipBar.Tag = "fail";
                TipBar.Content = hint;
                Progress.Visibility = Visibility.Hidden;

                father.win_close.Visibility = Visibility.Visible;
                // A download failure sets tag "8", which lets the button retry. An unpack failure
                // sets tag "7", which BtnClick_Prompt sends to its default branch, ending the
                // process.
                if (reTry)
                {
                    btn_import.Visibility = Visibility.Visible;
                    btn_import.Tag = "8";
                }
                else
                {
                    btn_import.Visibility = Visibility.Visible;
                    btn_import.Tag = "7";
                }

            }));
        }

        /// <summary>
        /// 升级中
        /// </summary>
        /// <param name="hint"></param>
        private void set_Upgrade(string hint)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                showimg.Source = initImgSource("/res/image/update_icon.png");
                // setValue and setHint call Invoke again from inside this Invoke, which is already
                // on the UI thread, so they run immediately.
                setValue(0);
                setHint(hint);
                btn_import.Visibility = Visibility.Hidden;
                Progress.Visibility = Visibility.Visible;
                father.win_close.Visibility = Visibility.Hidden;
            }));
        }

        private void setHint(string hint)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                TipBar.Content = hint;
                // TipBar.Tag carries the state ("ing" or "fail"), presumably for styling in XAML.
                TipBar.Tag = "ing";
            }));
        }

        public void setValue(int p)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                Progress.Value = p;
            }));
        }

        private void setSuccess()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)(() =>
            {
                showimg.Source = initImgSource("/res/image/update_icon_success.png");
                TipBar.Visibility = Visibility.Hidden;
                Progress.Visibility = Visibility.Hidden;

                father.win_close.Visibility = Visibility.Visible;
                NewTitle.Content = "恭喜你，升级成功！";

                btn_import.Visibility = Visibility.Visible;
                // Tag "5" makes the next click run runClose, which applies the staged files.
                btn_import.Tag = "5";
            }));
        }
        private string UnPack(string fromFile, string toFolder)
        {
            if (toFolder == null || !Directory.Exists(toFolder) ||
                fromFile == null || !File.Exists(fromFile))
            {
                return "路径未正确配置";
            }
            using (FileStream file = new FileStream(fromFile, FileMode.Open, FileAccess.ReadWrite))
            {
                try
                {
                    byte[] buf = new byte[4];
                    // Each archive record is a 4-byte big-endian name length, the name bytes, a
                    // 4-byte big-endian data length, then the data. The loop stops when fewer than
                    // 4 bytes remain for the next header.
                    while (file.Read(buf, 0, buf.Length) == buf.Length)
                    {
                        // A first length byte of 0x80 or more makes getLen negative, so the
                        // allocation throws and the catch reports an unknown error.
                        byte[] buf_name = new byte[getLen(buf)];
                        if (file.Read(buf_name, 0, buf_name.Length) != getLen(buf))
                        {
                            return "获取名称长度失败...";
                        }
                        if (file.Read(buf, 0, buf.Length) != buf.Length)
                        {
                            return "获取名称失败...";
                        }
                        string entryName = Encoding.Default.GetString(buf_name, 0, buf_name.Length);
                        // No separator is inserted, so entry names must begin with one. Example:
                        // "\bin\a.dll" gives "<tmp>\bin\a.dll", while "a.dll" gives "<tmp>a.dll",
                        // which IsInsideFolder rejects.
                        string target = toFolder + entryName;
                        if (!IsInsideFolder(toFolder, target))
                        {
                            return "获取文件失败:" + entryName;
                        }
                        // Reads exactly the data length from the shared stream, which leaves the
                        // position at the next record's header.
                        if (!ReadFile(file, target, getLen(buf)))
                        {
                            return "获取文件失败:" + entryName;
                        }
                    }
                }
                catch
                {
                    return "未知错误...";
                }
                return "true";
            }
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // A trailing separator is forced so that a sibling such as "tmp2" does not pass as
            // inside "tmp". GetFullPath resolves "..", so "\..\x" ends up outside and fails the
            // check.
            string baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        private bool ReadFile(Stream file, string pathFile, int len)
        {

            try
            {
                FileInfo fi = new FileInfo(pathFile);
                // Creates the entry's parent folders, so nested archive paths need no separate
                // directory records.
                if (!Directory.Exists(fi.Directory.FullName)) Directory.CreateDirectory(fi.Directory.FullName);
                FileStream fs = new FileStream(pathFile, FileMode.Create, FileAccess.ReadWrite);
                byte[] buf = new byte[1024];
                int index = 0;
                while (index < len)
                {
                    // Copies in chunks of at most 1024 bytes. Example: len 2500 reads 1024, 1024,
                    // then 452.
                    int needDeal = len - index > buf.Length ? buf.Length : len - index;
                    // Any short read, such as a truncated archive, fails the entry and so fails
                    // the whole unpack.
                    if (file.Read(buf, 0, needDeal) == needDeal)
                    {
                        fs.Write(buf, 0, needDeal);
                        index += needDeal;
                    }
                    else
                    {
                        try { fs.Dispose(); } catch { }
                        System.Console.WriteLine("读写失败！");
                        return false;
                    }
                }
                fs.Dispose();
                // An exception from changing permissions is caught below, which makes the entry
                // count as failed.
                AddSecurityControllToFile(pathFile);
                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("###ReadFile err: " + e.Message);
            }
            return false;
        }

        public int getLen(byte[] lens)
        {
            int len = 0;
            // Big-endian decode. Example: bytes 00 00 01 02 give 256 + 2 = 258.
            len |= lens[0] << 24;
            len |= lens[1] << 16;
            len |= lens[2] << 8;
            len |= lens[3];
            return len;
        }

        public void AddSecurityControllToFile(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            FileSecurity fileSecurity = fileInfo.GetAccessControl();
            // Adds Allow FullControl entries for the Everyone and Users groups on top of the
            // file's existing rules.
            fileSecurity.AddAccessRule(new FileSystemAccessRule("Everyone", FileSystemRights.FullControl, AccessControlType.Allow));
            fileSecurity.AddAccessRule(new FileSystemAccessRule("Users", FileSystemRights.FullControl, AccessControlType.Allow));

            fileInfo.SetAccessControl(fileSecurity); ;
        }

        public void runClose()
        {
            StringBuilder sb = new StringBuilder();
            // The commands are joined with "&", so each runs even if an earlier one fails. The
            // ping acts only as a pause of about a second, long enough for the Kill below to end
            // this process first.
            sb.Append(" /C ping 1.1.1.1 -n 1 -w 1000 > Nul");
            // Force-ends another running process by image name, so that its files can be
            // overwritten.
            sb.Append(" & taskkill /f /im \"Mi Smart Mouse.exe\"");
            // Uses xcopy by full path from System32 or SysWOW64 if present, and otherwise relies
            // on PATH lookup. /E copies subfolders, and /Y overwrites without prompting.
            if (File.Exists("c:\\windows\\system32\\xcopy.exe"))
            {
                sb.Append(" & c:\\windows\\system32\\xcopy.exe /Y /E " + QuotePath(dealPath) + " " + QuotePath(App.appPath));
            }
            else if (File.Exists("c:\\windows\\SysWOW64\\xcopy.exe"))
            {
                sb.Append(" & c:\\windows\\SysWOW64\\xcopy.exe /Y /E " + QuotePath(dealPath) + " " + QuotePath(App.appPath));
            }
            else
            {
                sb.Append(" & xcopy /Y /E " + QuotePath(dealPath) + " " + QuotePath(App.appPath));
            }
            // Deletes the staging folder after copying, quietly and with all its contents.
            sb.Append(" & rd /s /q " + QuotePath(dealPath));
            ProcessStartInfo psi = new ProcessStartInfo("cmd.exe", sb.ToString());
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.CreateNoWindow = true;
            Process.Start(psi);
            // This process ends right after launching the shell, and the copy then runs without
            // it.
            Process.GetCurrentProcess().Kill();
        }

        private static string QuotePath(string path)
        {
            // Embedded quotes are removed so the value stays one quoted argument. A null path
            // becomes "", which is an empty quoted argument.
            return "\"" + (path ?? "").Replace("\"", "") + "\"";
        }

        public void ReadConf()
        {
            FileStream fs = null;
            try
            {
                fs = new FileStream(App.confPath, FileMode.Open, FileAccess.ReadWrite);
                byte[] buf = new byte[1024 * 1024];
                // A single read of at most 1 MiB. A larger file would be cut short, fail to parse,
                // and leave conf as it was.
                int len = fs.Read(buf, 0, buf.Length);
                string json = UTF8Encoding.UTF8.GetString(buf, 0, len);
                // On any failure, such as a missing file or bad JSON, conf is left unchanged,
                // which is null when called from the constructor.
                conf = Newtonsoft.Json.JsonConvert.DeserializeObject<Config>(json);
                fs.Dispose();
            }
            catch
            {
                try { fs.Dispose(); } catch { };
            }
        }

        public void WriteConf()
        {
            FileStream fs = null;
            try
            {
                fs = new FileStream(App.confPath, FileMode.Create, FileAccess.ReadWrite);
                JObject o = JObject.FromObject(conf);
                byte[] buf = UTF8Encoding.UTF8.GetBytes(o.ToString());
                fs.Write(buf, 0, buf.Length);
                fs.Dispose();
            }
            catch (Exception)
            {
                try { fs.Dispose(); } catch { };
                // If saving fails, the config is replaced by defaults and rewritten, so the
                // in-memory values are lost.
                initDefConf();
            }
        }

        public void initDefConf()
        {
            FileStream fs = null;
            try
            {
                // conf is replaced by defaults before the write is attempted, so it holds defaults
                // even when the write fails.
                conf = new Config();
                conf.initDef();
                fs = new FileStream(App.confPath, FileMode.Create, FileAccess.ReadWrite);
                JObject o = JObject.FromObject(conf);
                byte[] buf = UTF8Encoding.UTF8.GetBytes(o.ToString());
                fs.Write(buf, 0, buf.Length);
                fs.Dispose();
            }
            catch (Exception)
            {
                try { fs.Dispose(); } catch { };
            }
        }

        public ImageSource initImgSource(string path)
        {
            // Builds a pack URI to an application resource, so path must start with "/".
            return new BitmapImage(new Uri("pack://application:,,," + path));
        }
    }
}
