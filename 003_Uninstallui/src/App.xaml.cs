/*
 * Resolves the program's paths once in the static constructor. The data folder defaults under
 * AppData, can be overridden by the dataPath registry value, and is created if missing; confPath
 * points at appconfig.json inside it. appPath is the running program's folder unless
 * InstallLocation is set, and both lookups read the per-user key in regApp.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace Uninstall
{
    /// <summary>
    /// 升级程序：路径与托盘程序 App.cs 的计算方式相同
    /// </summary>
    public partial class App : Application
    {
        public const string appName = "Mi Smart Mouse";
        public const string regApp = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\RalteVia";

        public static string dataPath;//数据存取地址
        public static string appPath;//安装目录，从注册表中获取
        public static string confPath;//配置信息存取文件地址

        static App()
        {
            dataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + appName;
            dataPath = (string)getRegValue("dataPath", dataPath);
            if (!Directory.Exists(dataPath)) Directory.CreateDirectory(dataPath);
            confPath = dataPath + "/appconfig.json";
            appPath = AppDomain.CurrentDomain.BaseDirectory;
            appPath = (string)getRegValue("InstallLocation", appPath);
        }

        private static object getRegValue(string name, object def)
        {
            try
            {
                // OpenSubKey opens read-only and gives null for a missing key; GetValue returns
                // def when the value is absent.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regApp))
                    if (key != null) return key.GetValue(name, def);
            }
            catch { }
            // Any registry error also ends here with def.
            return def;
        }
    }
}
