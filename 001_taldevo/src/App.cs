/*
 * Starts the WPF application. The static constructor chooses the service addresses, first picking
 * release or preview and then applying registry overrides, and works out the data and install
 * folders. The instance constructor then runs a fixed sequence of startup steps. It exits under a
 * wrong executable name, beside an installer or uninstaller, or as a second copy; otherwise it
 * creates the logger, hooks both unhandled-exception paths, refreshes a desktop shortcut, applies
 * a staged upgrade from the tmpfile folder, and removes leftover system-named DLLs from the
 * install folder. Static events carry app events and PCM audio between components, and static
 * helpers route logging through the shared logger.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using System.Reflection;
using Microsoft.Win32;

namespace taldevo
{
    public partial class App : Application
    {
        /// <summary>
        /// Shared logger, assigned only in the instance constructor after the startup checks; the
        /// static Error, Info, Debug and Kill helpers dereference it, so they need a constructed
        /// App first.
        /// </summary>
        public static Loger loger;
        public static string moer_sign = "http://sign.example:8081/hyyx/commonController/privateSign?deviceId=";//取签名
        public static string mi_login = "https://account.example/oauth2/auth/code?pt=1&response_type=code";//账号认证(授权码模式) 获取code
        public static string mi_userinfo = "https://open.account.example/user/profile?clientId=";//获取用户头像、昵称;
        public const string callback = "http://callback.example";//鉴权回调地址

        public static string feedbackUrl= "https://commonapi-preview.ai.example/api/feedback/mouse/upload";  //  反馈地址
        public static string otapackUrl = "https://grayconfig-preview.ai.example/api/appCheckFiles";  //OTA安装升级上报地址
        public static string translateOldUrl = "https://translator.api.example/v1/opentranslator:";  //放到鼠标中的翻译域名      
        public static string trainingPlanUrl = "https://i.ai.example/aiauth";  //测试发布文档分析第一期的服务器地址
        public static string proviewDomain = "https://api-preview.open.ai.example/"; //一方服务域名，预设环境（需要做灰度验证才能推发布环境）
        public static string productDomain = "https://api.open.ai.example/";//一方服务域名，产品环境（需要做灰度验证才能推发布环境）
        public static string speechUrl = "https://speech.ai.example/";  //小爱语音服务（识别、语义、合成、埋点）

        /// <summary>
        /// Relative API paths with no scheme or host, unlike the full addresses above.
        /// </summary>
        public static string translateUrl = "nlp/translate/v1/general";
        public static string translateLanguageUrl = "nlp/translate/v1/language-detect";
        public static string punctuateUrl = "nlp/translate/v1/punctuate";
        public static string translateH5WebUrl = "nlp/translate/v1/h5web";
        public static string ocrUrl = "vision/ocr/v1/general";

        /// <summary>
        /// Also the required process name, the main executable's entry in myFile and the name of
        /// the data folder under roaming AppData.
        /// </summary>
        public const string appName = "Mi Smart Mouse";
        public const string appName_ZH= "小爱鼠标";
        public const string Uninstall = "Mi Smart Mouse_uninstall";//卸载程序名
        public const string pack = "Mi Smart Mouse_pack";
        /// <summary>
        /// Folder under the local Temp directory whose file names CheckProcess compares with
        /// running process names.
        /// </summary>
        private const string PackTemp = "Mi Smart MouseTemp";//安装包临时目录名
        public const string regRun = @"Software\Microsoft\Windows\CurrentVersion\Run";
        public const string regApp = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        public const string appid = "YOUR_APP_ID";//一方 鼠标项目-开放文本处理文本翻译appid
        public const string secret = "YOUR_APP_SECRET";  //一方 鼠标项目-开放文本处理密钥

        public static string version;//版本号
        /// <summary>
        /// Names that isMy keeps during upgrade cleanup; each is compared, ignoring case, as a
        /// suffix of a full path.
        /// </summary>
        public static string[] myFile;//安装包文件列表
        public static string dataPath;//数据存取地址
        public static string confPath;//配置信息存取文件地址
        public static string tokenPath;//token信息存取文件地址
        public static string userInfoPath;//用户信息存取文件地址
        public static string appPath;//从注册表中获取
        public static string ApptempPath;//日志目录（log）所在目录，升级清理时保留
        /// <summary>
        /// Both start false; either one enables Debug output, and isDebug also decides between
        /// preview and release addresses in the static constructor.
        /// </summary>
        public static bool log = false;//是否执行调试日志
        public static bool isDebug = false;//是否执行调试环境

        /// <summary>
        /// Shell32 change-notification call, used after a shortcut is recreated so the shell
        /// refreshes icons and associations.
        /// </summary>
        [DllImport("Shell32.dll")]
        public static extern void SHChangeNotify(HChangeNotifyEventID wEventId, HChangeNotifyFlags uFlags, IntPtr dwItem1, IntPtr dwItem2);
        /// <summary>
        /// The event IDs and flags below mirror the Shell32 SHCNE_ and SHCNF_ constants; here only
        /// SHCNE_ASSOCCHANGED with SHCNF_IDLIST is sent, with both item pointers zero.
        /// </summary>
        [Flags]
        public enum HChangeNotifyEventID
        {
            SHCNE_ALLEVENTS = 0x7FFFFFFF,
            SHCNE_ASSOCCHANGED = 0x08000000,
            SHCNE_ATTRIBUTES = 0x00000800,
            SHCNE_CREATE = 0x00000002,
            SHCNE_DELETE = 0x00000004,
            SHCNE_DRIVEADD = 0x00000100,
            SHCNE_DRIVEADDGUI = 0x00010000,
            SHCNE_DRIVEREMOVED = 0x00000080,
            SHCNE_EXTENDED_EVENT = 0x04000000,
            SHCNE_FREESPACE = 0x00040000,
            SHCNE_MEDIAINSERTED = 0x00000020,
            SHCNE_MEDIAREMOVED = 0x00000040,
            SHCNE_MKDIR = 0x00000008,
            SHCNE_NETSHARE = 0x00000200,
            SHCNE_NETUNSHARE = 0x00000400,
            SHCNE_RENAMEFOLDER = 0x00020000,
            SHCNE_RENAMEITEM = 0x00000001,
            SHCNE_RMDIR = 0x00000010,
            SHCNE_SERVERDISCONNECT = 0x00004000,
            SHCNE_UPDATEDIR = 0x00001000,
            SHCNE_UPDATEIMAGE = 0x00008000,
        }
        [Flags]
        public enum HChangeNotifyFlags
        {
            SHCNF_DWORD = 0x0003,
            SHCNF_IDLIST = 0x0000,
            SHCNF_PATHA = 0x0001,
            SHCNF_PATHW = 0x0005,
            SHCNF_PRINTERA = 0x0002,
            SHCNF_PRINTERW = 0x0006,
            SHCNF_FLUSH = 0x1000,
            SHCNF_FLUSHNOWAIT = 0x2000
        }

        /// <summary>
        /// Runs once before App is first used. Each address is set to preview or release before it
        /// is passed as the default to the registry lookup, so a registry value wins over both.
        /// </summary>
        static App()
        {
            version = Assembly.GetExecutingAssembly().GetName().Version.Major.ToString()+"."+ Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString() +"."+
                Assembly.GetExecutingAssembly().GetName().Version.Build.ToString()+"."+ Assembly.GetExecutingAssembly().GetName().Version.Revision.ToString();
            myFile = new string[]{"asc_lib.dll",
                                  "avcodec-58.dll",
                                  "avdevice-58.dll",
                                  "avfilter-7.dll",
                                  "avformat-58.dll",
                                  "avutil-56.dll",
                                  "btdll.dll",
                                  "btwin10.dll",
                                  "libwebp.dll",
                                  "libwebpdecoder.dll",
                                  "libwebpdemux.dll",
                                  "postproc-55.dll",
                                  "swresample-3.dll",
                                  "swscale-5.dll",
                                  "xadll.dll",
                                  "XFPG.dll",//ocr
                                  appName+".exe",
                                  Uninstall+".exe"
            };
            // isDebug is initialized to false before this body runs, so the release addresses
            // replace the preview ones for these three fields; the other addresses keep their
            // initial values.
            if (!isDebug)
            {
                //正式环境
                otapackUrl = "https://grayconfig.ai.example/api/appCheckFiles";  //OTA安装升级上报地址   
                feedbackUrl = "https://commonapi.ai.example/api/feedback/mouse/upload";
                trainingPlanUrl = "https://i.ai.example/aiauth";
            }
            // 服务地址可由注册表中同名的值改写（如指向本机的替身服务）
            feedbackUrl = (string)Utils.getRegValue("feedbackUrl", feedbackUrl);
            otapackUrl = (string)Utils.getRegValue("otapackUrl", otapackUrl);
            translateOldUrl = (string)Utils.getRegValue("translateOldUrl", translateOldUrl);
            trainingPlanUrl = (string)Utils.getRegValue("trainingPlanUrl", trainingPlanUrl);
            proviewDomain = (string)Utils.getRegValue("proviewDomain", proviewDomain);
            productDomain = (string)Utils.getRegValue("productDomain", productDomain);
            speechUrl = (string)Utils.getRegValue("speechUrl", speechUrl);
            moer_sign = (string)Utils.getRegValue("moer_sign", moer_sign);
            mi_login = (string)Utils.getRegValue("mi_login", mi_login);
            mi_userinfo = (string)Utils.getRegValue("mi_userinfo", mi_userinfo);
            // The data folder defaults to roaming AppData plus appName, may be replaced from the
            // registry, and is created if absent before the config, token and user-info paths are
            // built on it.
            dataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            dataPath += @"\" + appName;
            dataPath = (string)Utils.getRegValue("dataPath", dataPath);
            if (!Directory.Exists(dataPath))
            {
                Directory.CreateDirectory(dataPath);
            }
            // These paths are joined with a forward slash, which Windows file APIs accept
            // alongside backslashes.
            confPath = dataPath + "/appconfig.json";
            tokenPath = dataPath + "/token.json";
            userInfoPath = dataPath + "/userinfo";
            
            // The install folder defaults to the running executable's folder; ApptempPath takes
            // the same value, the parent of the log folder that the upgrade keeps.
            appPath = AppDomain.CurrentDomain.BaseDirectory;
            appPath = (string)Utils.getRegValue("InstallLocation", appPath);//旧版本注册表中可能没有该值，返回默认目录
            ApptempPath = appPath;
        }
       
        /// <summary>
        /// The exit checks run before the logger exists, so their exceptions are gathered as stack
        /// traces in eString and written once the logger is created; each later step has its own
        /// try block, so one failure does not skip the rest.
        /// </summary>
        public App()
        {
            string eString = "";
            try
            {
                // ProcessName omits the .exe extension, so the executable must be named exactly
                // appName plus .exe; otherwise the user is told and the process exits.
                if (Process.GetCurrentProcess().ProcessName != appName)
                {
                   MessageBox.Show("请将程序重命名为：“"+ appName + "”");
                    System.Environment.Exit(0);
                    return;
                }
            }
            catch (Exception e)
            {
                eString += e.StackTrace;
            }
            try
            {
                // Exits if an uninstaller or installer process is running.
                AppConflict();
            }
            catch (Exception e)
            {
                eString += e.StackTrace;
            }
            try
            {
                // Exits when another process with the same name, or the uninstaller, is running.
                if (AppInstance())
                {
                    return;
                }
            }
            catch (Exception e)
            {
                eString += e.StackTrace;
            }
            loger = new Loger();
            if (eString !="")
            {
                loger.Exception(eString);
            }
            // Hooked only after the logger exists, because both handlers write to it.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);

            try
            {
                // Only when a desktop shortcut with this fixed name already exists is
                // Utils.CreateShortcut called for the install folder, followed by an
                // association-changed notice so the shell redraws the icon.
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\" + "小米小爱鼠标" + ".lnk"))
                {
                    Utils.CreateShortcut(appPath);
                    SHChangeNotify(HChangeNotifyEventID.SHCNE_ASSOCCHANGED, HChangeNotifyFlags.SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
                }
            }
            catch (Exception e)
            {
                loger.Exception(e.Message);
            }
            try
            {
                // An upgrade is pending only when tmpfile holds every file named in its list (see
                // isUpgread); old files are removed first, then the staged ones are moved in.
                if (isUpgread())
                {//升级
                    loger.Info("APP Upgread...");
                    // Files not recognised by isMy are deleted. Directories are deleted too,
                    // except log, which is kept, and tmpfile, the source of the move below.
                    foreach (string fileorDrictory in Directory.GetFileSystemEntries(appPath))
                    {
                        // Per-entry failures are swallowed, so one locked or in-use entry does not
                        // stop the cleanup of the rest.
                        try
                        {
                            if (File.Exists(fileorDrictory))
                            {
                                if (!isMy(fileorDrictory))
                                {//删除文件
                                    File.Delete(fileorDrictory);
                                    loger.Info("Delete:" + fileorDrictory);
                                }
                            }
                            else
                            {//删除目录
                                DirectoryInfo dir = new DirectoryInfo(fileorDrictory);
                                if (dir.Exists)
                                {
                                    if (dir.Name != "log" && dir.Name != "tmpfile")
                                    {
                                        Utils.DeleteDir(fileorDrictory);
                                        loger.Info("Delete:" + fileorDrictory);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                    // MoveDir yields one message per problem; each is logged and startup
                    // continues.
                    foreach (string err in Utils.MoveDir((appPath + @"\tmpfile"), appPath))
                    {
                        loger.Exception("upgread check error:" + err);
                    }
                }
            }
            catch (Exception e)
            {
                loger.Exception(e.Message);
            }
            try
            {
                //删除原软件可能130版本残留（如果不删除，C:\Windows\system32的dxgi.dll会自动加载原软件路径下的dxgi.dll
                string root = @"C:\Windows\System32\";
                string root2 = @"C:\Windows\SysWOW64\";
                // An entry in the install folder whose name ends with one of these DLL names,
                // compared ignoring case, is deleted only if a file of that name exists in
                // System32 or SysWOW64.
                string[] dlls = { "dxgi.dll", "d3d11.dll", "msvcrt.dll" };
                foreach (string fileorDrictory in Directory.GetFileSystemEntries(appPath))
                {
                    foreach (string dll in dlls)
                    {
                        if (fileorDrictory.ToLower().EndsWith(dll.ToLower()))
                        {
                            try
                            {
                                if (File.Exists(fileorDrictory))
                                {
                                    if (File.Exists(root + dll) || File.Exists(root2 + dll))
                                    {
                                        File.Delete(fileorDrictory);
                                        loger.Info("Delete File:" + fileorDrictory);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                loger.Exception(e.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                loger.Exception(e.Message);
            }
        }
        /// <summary>
        /// Reads tmpfile\ListInfo.log and returns true only if the list has at least one non-empty
        /// line and every non-empty line names an existing file; it stops at the first missing one.
        /// Each line is appended to the tmpfile path with no separator added, so a line \x.dll maps
        /// to tmpfile\x.dll. A missing folder or list, or a list of blank lines, gives false.
        /// </summary>
        private bool isUpgread()
        {
            string path = appPath + @"\tmpfile";
            bool result = false;
            if(Directory.Exists(path) && File.Exists(path+ @"\ListInfo.log"))
            {
                string[] files = File.ReadAllLines(path + @"\ListInfo.log");
                if (files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        if (!string.IsNullOrEmpty(file))
                        {
                            App.loger.Info("get file:" + file);
                            result = File.Exists(path + file);
                            if (!result)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// True when the lower-cased path contains "m_o_e_r" anywhere, or ends with any myFile name
        /// ignoring case. Because this is a suffix test on the whole path, C:\App\XFPG.DLL matches
        /// XFPG.dll.
        /// </summary>
        public static bool isMy(string fileName)
        {
            if (fileName.ToLower().Contains("m_o_e_r"))
            {
                return true;
            }
            for (int i = 0; i < myFile.Length; i++)
            {
                if (fileName.ToLower().EndsWith(myFile[i].ToLower()))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Scans all processes. One with this process's name but another Id is a second copy, and
        /// one named Uninstall is the uninstaller; either shows a message and exits. Returns false
        /// when neither is found.
        /// </summary>
        private bool AppInstance()
        {
            string name = Process.GetCurrentProcess().ProcessName;
            int id = Process.GetCurrentProcess().Id;
            foreach (Process process in Process.GetProcesses())
            {
                if (process.ProcessName==name)
                {
                    if (process.Id != id)
                    {//重复
                        MessageBox.Show("请不要重复打开应用程序！");
                        System.Environment.Exit(0);
                        return true;
                    }
                }
                else if (process.ProcessName == Uninstall)
                {
                    MessageBox.Show("请先关闭解除安装程序！");
                    System.Environment.Exit(0);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Handler for unhandled exceptions outside the UI dispatcher: logs the exception when it
        /// is an Exception, broadcasts Event_App_Exit so subscribers can react, then kills the
        /// process.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                loger.Exception(exception.ToString());
            }
            radioEvent(Const.Event_App_Exit, null);
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Marking Handled stops WPF's default crash handling, but the app still logs, broadcasts
        /// Event_App_Exit and kills itself, so the process ends on any UI-thread exception.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            loger.Exception(e.Exception.ToString());
            radioEvent(Const.Event_App_Exit, null);
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Exits when any process is named Uninstall, or when CheckProcess finds its name among the
        /// installer temp files.
        /// </summary>
        private void AppConflict()
        {
            foreach (Process process in Process.GetProcesses())
            {
                if (process.ProcessName == Uninstall)
                {
                    MessageBox.Show("正在运行小爱鼠标卸载程序，请不要打开同类应用程序！");
                    System.Environment.Exit(0);
                    return;
                }
                if (CheckProcess(process.ProcessName))
                {
                        MessageBox.Show("正在运行小爱鼠标安装程序，请不要打开同类应用程序！");
                        System.Environment.Exit(0);
                        return;
                }
            }
            return;
        }
        /// <summary>
        /// Looks in the local Temp\PackTemp folder and returns true if a file there has a Name,
        /// extension included, exactly equal to ProName, case-sensitively; a missing folder gives
        /// false.
        /// </summary>
        public bool CheckProcess(string ProName)
        {
            string folderName = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Temp\" + PackTemp;
            if (!Directory.Exists(folderName))
            {
                return false;
            }
            DirectoryInfo di = new DirectoryInfo(folderName);
            FileInfo[] fis = di.GetFiles();
            foreach (FileInfo fi in fis)
            {
                if (fi.Name == ProName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// radioEvent passes an event code and an optional payload to the onRadioBroadcast
        /// subscribers, and radioPcm passes raw PCM buffers to the onRadioPcm subscribers.
        /// </summary>
        public static event OnRadioBroadcast onRadioBroadcast;
        public static event OnRadioPcm onRadioPcm;
        public delegate void OnRadioBroadcast(int state,object obj);
        public delegate void OnRadioPcm(byte[] pcm);
        public static void radioEvent(int evt,object obj)
        {
            onRadioBroadcast.Invoke(evt,obj);
        }
        /// <summary>
        /// Sends the code with a null payload.
        /// </summary>
        public static void radioEvent(int evt)
        {
            radioEvent(evt, null);
        }
        public static void radioPcm(byte[] pcm)
        {
            onRadioPcm.Invoke(pcm);
        }

        public static event OnSystemRelease onSystemRelease;
        public delegate void OnSystemRelease();
        /// <summary>
        /// Runs the onSystemRelease handlers and does nothing when none is attached.
        /// </summary>
        public static void release()
        {
            if (onSystemRelease != null)
            {
                onSystemRelease();
            }
        }

        /// <summary>
        /// Releases the logger first, then ends the process at once; no exit event is broadcast on
        /// this path.
        /// </summary>
        public static void Kill()
        {
            loger.Release();
            Process.GetCurrentProcess().Kill();
        }

        public static void Error(string msg)
        {
            loger.Error(msg);
        }
        /// <summary>
        /// Writes only when isDebug or log is set, while Error and Info always write.
        /// </summary>
        public static void Debug(string msg)
        {
            if (isDebug || log)
            {
                loger.Debug(msg);
            }
        }
        public static void Info(string msg)
        {
            loger.Info(msg);
        }
    }
}
