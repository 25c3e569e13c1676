/*
 * Holds the installer's shared state as statics: the data folder, the previous install location
 * and a temp folder, all resolved in the static constructor. The instance constructor creates the
 * temp folder, writes an empty marker file named after the current process into it, and starts the
 * Loger. On exit, release stops the logger thread. Info and Error drop messages while no logger
 * exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace taldevo
{
    public partial class App : Application
    {
        public static Loger loger;
        public static bool isDebug = false;//是否执行调试环境
        public static string version;//安装后由程序文件的版本号写入
        public static string dataPath;//数据存取地址（与小爱鼠标相同）
        public static string beforPath;//上次安装目录（注册表 InstallLocation）
        public static string ApptempPath;//安装包临时目录，小爱鼠标据此判断安装程序是否运行

        static App()
        {
            dataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Mi Smart Mouse";
            // The AppData path above is passed as the fallback for the registry lookup.
            dataPath = (string)Utils.getRegValue("dataPath", dataPath);
            beforPath = (string)Utils.getRegValue("InstallLocation", "");
            ApptempPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Temp\Mi Smart MouseTemp";
        }

        public App()
        {
            // CreateDirectory does nothing when the folder already exists, so repeated runs don't
            // fail here.
            Directory.CreateDirectory(ApptempPath);
            // 以进程名标记安装程序正在运行（见小爱鼠标 App.CheckProcess）
            File.WriteAllText(ApptempPath + @"\" + Process.GetCurrentProcess().ProcessName, "");
            loger = new Loger();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            release();
            base.OnExit(e);
        }

        /// <summary>
        /// 被占用时不能跳过的程序文件
        /// </summary>
        public static bool isMy(string fileName)
        {
            // Only the file name is compared, case-insensitively: "D:\x\MI SMART MOUSE.EXE"
            // matches, while "Mi Smart Mouse.dll" does not.
            string name = Path.GetFileName(fileName);
            return name.Equals("Mi Smart Mouse.exe", StringComparison.OrdinalIgnoreCase)
                || name.Equals("Mi Smart Mouse_uninstall.exe", StringComparison.OrdinalIgnoreCase);
        }

        public static void Info(string msg)
        {
            // Null-safe, so calls made before the constructor creates loger are dropped instead of
            // throwing.
            loger?.Info(msg);
        }

        public static void Error(string msg)
        {
            loger?.Error(msg);
        }

        /// <summary>
        /// 结束日志线程（其为前台线程），之后进程即被结束
        /// </summary>
        public static void release()
        {
            loger?.Release();
        }
    }
}
