/*
 * Static Windows helpers used around installing and removing the application. They read the
 * console code page, grant Everyone and Users full control on files and folders, and create or
 * delete desktop and Start menu shortcuts. They also write, read and remove an uninstall entry and
 * a Run value under HKEY_CURRENT_USER, and delete directory trees. Other helpers read the screen
 * DPI scale, zoom a WPF WebBrowser and swap the system arrow cursor. AddAppReg creates the per-app
 * uninstall subkey that getRegValue, setPower and AddRun open, so those three do nothing until it
 * has run. Most methods catch their own exceptions and report them through App.Error, often only
 * when App.isDebug is set.
 */
using IWshRuntimeLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Windows.Controls;
using Microsoft.Win32;
using Path = System.IO.Path;
using File = System.IO.File;

namespace taldevo
{
    public partial class Utils
    {

        
        /// <summary>
        /// Returns a cursor handle loaded from a .cur or .ani file; Win32 returns a null handle
        /// when loading fails.
        /// </summary>
        [DllImport("user32", EntryPoint = "LoadCursorFromFile")]
        private static extern IntPtr LoadCursorFromFile(string fileName);

        public const UInt32 OCR_NORMAL = 32512;

        // 系统参数 此值设置自定义光标
        public const UInt32 SPI_SETCURSORS = 0x0057;
        [System.Runtime.InteropServices.DllImport("User32.DLL")]
        public static extern bool SetSystemCursor(// 装载用户指定的系统游标或共享游标。若要确定对系统定义的缺省游标的替换，应用程序可以调用 LoadCursorFromFile 函数装载要替换缺省游标的游标。接着，应用程序可以调用 SetSystemCursor，为相应的系统游标指定新的光标。
          IntPtr hcur, // 游标句柄
          uint id // 系统游标标识符
         );

        /// <summary>
        /// fingerCursor calls this with SPI_SETCURSORS and zero parameters, which reloads the
        /// system cursors from the user's settings and so undoes SetSystemCursor.
        /// </summary>
        [DllImport("User32.DLL")]
        public static extern bool SystemParametersInfo(UInt32 uiAction, UInt32 uiParam, IntPtr pvParam, UInt32 fWinIni);
        //SPIF_SENDWININICHANGE - 通过给当前用户的 HKEY_CURRENT_USER\Control Panel\Desktop 键的 WIN.INI 文件指定一个项，并发送 WM_SETTINGCHANGE 消息让所有的顶层窗口知道设置已被更改，随后将设置写入到用户配置文件中。请避免过多使用这种做法
        public const UInt32 SPIF_SENDWININICHANGE = 0x2;
        /// <summary>
        /// Runs chcp.com hidden with its output redirected and reads only the first output line. It
        /// returns true when that line contains 950. If chcp prints nothing, ReadLine returns null
        /// and Contains throws, so any failure ends in the catch and returns false.
        /// </summary>
        public static bool isBIG5()
        {

            try
            {
                var p = new Process();

                var info = new ProcessStartInfo("chcp.com");
                p.StartInfo = info;
                info.UseShellExecute = false;
                info.RedirectStandardInput = true;

                info.RedirectStandardOutput = true;
                info.RedirectStandardError = true;
                info.CreateNoWindow = true;
                p.Start();
                var r = p.StandardOutput;
                var str = r.ReadLine();
                p.Dispose();
                r.Close();
                return str.Contains("950");
            }
            catch (Exception e)
            {
                if (App.isDebug)
                {
                    App.Error("isBIG5:" + e.Message);
                }


            }
            return false;
        }

        /// <summary>
        /// Adds allow rules granting FullControl to Everyone and Users on this one file, with no
        /// inheritance. Errors, such as a missing file or insufficient rights, are logged only in
        /// debug mode.
        /// </summary>
        public static void AddSecurityControllToFile(string filePath)
        {
            try
            {
                //得到这个文件的对象
                FileInfo fileInfo = new FileInfo(filePath);

                //得到这个文件的访问控制访问规则
                FileSecurity fileSecurity = fileInfo.GetAccessControl();

                //添加 Everyone 用户帐户的“完全控制”的允许访问规则
                fileSecurity.AddAccessRule(new FileSystemAccessRule("Everyone", FileSystemRights.FullControl, AccessControlType.Allow));

                //添加“Users”帐户的“完全控制”的允许访问规则
                fileSecurity.AddAccessRule(new FileSystemAccessRule("Users", FileSystemRights.FullControl, AccessControlType.Allow));

                //设置访问控制
                fileInfo.SetAccessControl(fileSecurity);



            }
            catch (Exception e)
            {
                if (App.isDebug)
                {
                    App.Error("AddSecurityControllToFile:" + e.Message);
                }
            }


          
        }
        public static void AddSecurityControllToDir(string dirPath)
        {
            try
            {
                //得到这个目录的对象
                DirectoryInfo dirInfo = new DirectoryInfo(dirPath);

                //得到这个目录的访问控制访问规则
                DirectorySecurity dirSecurity = dirInfo.GetAccessControl(AccessControlSections.All);

                // Container and object inheritance, together with PropagationFlags.None, make the
                // rules apply to the directory itself and to every subfolder and file below it.
                InheritanceFlags inherits = System.Security.AccessControl.InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;

                //添加 Everyone 和 Users 帐户的“完全控制”的允许访问规则

                var fsAccessRule0 = new FileSystemAccessRule("Everyone", FileSystemRights.FullControl, inherits, PropagationFlags.None, AccessControlType.Allow);
                var fsAccessRule1 = new FileSystemAccessRule("Users", FileSystemRights.FullControl, inherits, PropagationFlags.None, AccessControlType.Allow);
            
                bool bModified;
                // The Add modification merges each rule into any existing rule for the same
                // account instead of replacing it. bModified is overwritten by the second call.
                dirSecurity.ModifyAccessRule(AccessControlModification.Add,fsAccessRule0 , out bModified);
                dirSecurity.ModifyAccessRule(AccessControlModification.Add, fsAccessRule1, out bModified);

                //设置访问控制
                dirInfo.SetAccessControl(dirSecurity);



            }
            catch (Exception e)
            {
                if (App.isDebug)
                {
                    App.Error("AddSecurityControllToDir:" + e.Message);
                }
            }



        }
        /// <summary>
        /// Removes a shortcut saved under a different name in toDir first, then saves one pointing
        /// to the executable in formDir. The File.Delete call sits outside the try, so a failure
        /// there throws to the caller.
        /// </summary>
        public static void CreateShortcut(string formDir, string toDir)
        {

            string shortcutPath = toDir + "\\小爱鼠标.lnk";
            if (File.Exists(toDir + "\\小米小爱鼠标.lnk"))
                File.Delete(toDir + "\\小米小爱鼠标.lnk");
            if (App.isDebug)
                App.Info("shortcutPath:" + shortcutPath);
            try
            {
                Shortcut shortcut = new Shortcut();//设置快捷方式的参数
                shortcut.Path = formDir + "\\Mi Smart Mouse.exe";//快捷方式要指向的应用程序路径
                shortcut.Arguments = "";//设置应用参数
                shortcut.WorkingDirectory = formDir;//设置应用程序所在的目录。
                shortcut.Description = "";//描述属性
                shortcut.Save(shortcutPath);//保存快捷方式
            }
            catch (Exception e)
            {
                if (App.isDebug)
                {
                    App.Error("CreateShortcut:" + e.Message);
                }

            }

        }
        /// <summary>
        /// Builds the same shortcut through the Windows Script Host shell object, and also sets its
        /// icon to logo.ico in formDir.
        /// </summary>
        static void CreateShortcutOne(string formDir,string toDir)
        {
            string shortcutPath = toDir+ "\\小爱鼠标.lnk";
            if (App.isDebug)
                App.Info("shortcutPath:" + shortcutPath);
            try
            {
               WshShell shell= new WshShell();
               
                IWshShortcut shortLink;


                // The WSH CreateShortcut call only prepares the shortcut object; nothing is
                // written to disk until Save is called.
                shortLink = (IWshShortcut)shell.CreateShortcut(shortcutPath);//生成快捷方式
             

               
                shortLink.WorkingDirectory = formDir; //设置快捷方式的工作目录
             

                shortLink.TargetPath = formDir+"\\Mi Smart Mouse.exe";//快捷方式所指向的目标路径
             

                shortLink.IconLocation = formDir+ "\\logo.ico"; //快捷方式的图标路径
               

                shortLink.Save();//保存快捷方式
                


            }catch (Exception e)
            {
                if (App.isDebug)
                {
                    App.Error("CreateShortcut:" + e.Message);
                }

            }
            
        }
        /// <summary>
        /// Creates the shortcut in both the current user's desktop and Start menu folders. These
        /// are the same two paths that DeleteShortcut removes.
        /// </summary>
        public static void CreateShortcut(string formDir)
        {
          var   desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            var startMenu= Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);

            CreateShortcut(formDir, desktopDir);
            CreateShortcut(formDir, startMenu);
        }
        /// <summary>
        /// Reads a value from the app's uninstall subkey and returns obj when the key or the value
        /// is missing. obj is also returned when reading throws, and that error is logged even
        /// outside debug mode.
        /// </summary>
        public static object getRegValue( string name,object obj)
        {
            try
            {
                RegistryKey hkcu = Registry.CurrentUser;

               var regist=   hkcu.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\RalteVia", true);
                if (regist!=null)
                {
                   var ret= regist.GetValue(name, obj);
                    regist.Close();
                   return ret;
                }
                    
              
            }
            catch (Exception e)
            {
                App.Error("[REGISTER GET "+name+"]"+e.Message);
            }
            return obj;
        }
        /// <summary>
        /// CreateSubKey opens the Uninstall key, or creates it if absent, and then the per-app
        /// subkey. The values written there are what Windows reads to list the program for the
        /// current user, including the uninstaller path built from appPath.
        /// </summary>
        public static void AddAppReg(string appPath,int userPlan)
        {
         
            try
            {
                RegistryKey hkcu = Registry.CurrentUser;
                var uninstallKey = hkcu.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall", true);
                if (uninstallKey != null)
                {
                    var soft = uninstallKey.CreateSubKey("RalteVia");

                    soft.SetValue("dataPath", App.dataPath);
                    soft.SetValue("InstallLocation", appPath);
                    soft.SetValue("UninstallString", appPath + "\\Mi Smart Mouse_uninstall.exe");
                    soft.SetValue("DisplayIcon", appPath + "\\logo.ico");
                    soft.SetValue("DisplayName", "小爱鼠标");
                    soft.SetValue("Publisher", "小米公司");
                    soft.SetValue("DisplayVersion", App.version);
                    // An int argument makes SetValue store a DWORD, so getRegValue returns it
                    // boxed as an int.
                    soft.SetValue("UserPlan", userPlan);

                    soft.Close();
                }
            }
            catch (Exception e)
            {
                if (App.isDebug)
                {
                    App.Error("AddAppReg err:" + e.Message);
                }
            }
           
        }
        /// <summary>
        /// Stores state as the isLowPowerHint value in the app's subkey. It silently does nothing
        /// if AddAppReg has not created that subkey yet.
        /// </summary>
        public static void setPower(int state)
        {
            try
            {
                RegistryKey hkcu = Registry.CurrentUser;

                var regist = hkcu.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\RalteVia", true);
                if (regist != null)
                {
                    regist.SetValue("isLowPowerHint", state);
                    regist.Close();
                }
                    

             }
            catch (Exception e)
            {
                App.Error("setPower:" + e.Message);
            }
        }
        /// <summary>
        /// Registers the installed executable under the Run key so it starts at user logon. The
        /// default "null" string marks a missing InstallLocation value. A non-string value makes
        /// the cast throw, and that error is logged.
        /// </summary>
        public static void AddRun()
        {
            try
            {
                RegistryKey hkcu = Registry.CurrentUser;

                var regist = hkcu.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\RalteVia", true);
                if (regist != null)
                {
                    var path = (string)regist.GetValue("InstallLocation", "null");
                    if (!path.Equals("null"))
                    {
                        // CreateSubKey opens the Run key if it exists, so an existing value with
                        // the same name is overwritten.
                        var add = hkcu.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                        add.SetValue("XiaoAi_More_Mouse", path + "\\Mi Smart Mouse.exe");
                        add.Close();
                    }
                    regist.Close();
                }
            }
            catch (Exception e)
            {
                App.Error("AddRun:" + e.Message);
            }
        }

        /// <summary>
        /// Passing false makes a missing subkey a no-op. DeleteSubKey still throws if the app key
        /// has subkeys of its own, and that error is logged only in debug mode.
        /// </summary>
        public static void DeleteAppReg()
        {
            try
            {
                RegistryKey hkcu = Registry.CurrentUser;
                
                var uninstallKey = hkcu.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall", true);
                if (uninstallKey!=null)
                {
                    uninstallKey.DeleteSubKey("RalteVia", false);
                    uninstallKey.Close();
                }
                
            }catch (Exception e)
            {
                if (App.isDebug)
                {
                    App.Error("DeleteAppReg:" + e.Message);
                }
            }
            
        }

        public static void DeleteRun()
        {
            try
            {
                RegistryKey hkcu = Registry.CurrentUser;
                var runKey = hkcu.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                // Passing false means a missing value is not an error. If the Run key itself is
                // absent, runKey is null and the catch handles the resulting exception.
                runKey.DeleteValue("XiaoAi_More_Mouse", false);
                runKey.Close();
            }
            catch (Exception e)
            {
                if (App.isDebug)
                {
                    App.Error("DeleteRun:" + e.Message);
                }
            }
            
        }
        /// <summary>
        /// File.Delete here is not wrapped in a try, so a locked or protected shortcut throws to
        /// the caller.
        /// </summary>
        public static void DeleteShortcut()
        {
            string shortCut = "\\小爱鼠标.lnk";
            var desktopLink = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            desktopLink += shortCut;
            if (File.Exists(desktopLink))
            {
                File.Delete(desktopLink);
            }
            var startMenuLink = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            startMenuLink += shortCut;
            if (File.Exists(startMenuLink))
            {
                File.Delete(startMenuLink);
            }

           
        }

      

        /// <summary>
        /// Deletes the tree under file and returns the paths of the files actually deleted. For
        /// example, a folder holding a.txt and sub\b.txt yields both paths, in enumeration order. A
        /// file that cannot be deleted is skipped, and the later Directory.Delete on the still
        /// non-empty folder throws. That exception is swallowed, the folder stays, and the list
        /// built so far is still returned.
        /// </summary>
        public static List<string> DeleteDir(string file)
        {
            var ret = new List<string>();
            try
            {
                if (Directory.Exists(file))
                {
                    DirectoryInfo directory = new DirectoryInfo(file);
                    directory.Attributes = FileAttributes.Normal & FileAttributes.Directory;
                    File.SetAttributes(file, FileAttributes.Normal);

                    string[] filesystementries = Directory.GetFileSystemEntries(file);

                    foreach (string filestr in filesystementries)
                    {
                        if (File.Exists(filestr))
                        {
                            try
                            {
                                File.Delete(filestr);
                                ret.Add(filestr);
                            }catch
                            {
                                continue;
                            }
                            
                        }
                        else
                        {
                            // Subfolders are removed through DeleteDir, and their deleted file
                            // paths are merged into ret.
                            ret.AddRange(DeleteDir(filestr));
                        }
                    }
                    Directory.Delete(file);
                }
            }catch
            {

            }
            return ret;
        }
        /// <summary>
        /// Same walk as DeleteDir, but the folder passed in is kept. Files directly inside it and
        /// all of its subfolders are removed.
        /// </summary>
        public static List<string> ClearDir(string file)
        {
            var ret = new List<string>();
            try
            {
                if (Directory.Exists(file))
                {
                    DirectoryInfo directory = new DirectoryInfo(file);
                    directory.Attributes = FileAttributes.Normal & FileAttributes.Directory;
                    File.SetAttributes(file, FileAttributes.Normal);

                    string[] filesystementries = Directory.GetFileSystemEntries(file);

                    foreach (string filestr in filesystementries)
                    {
                        if (File.Exists(filestr))
                        {
                            try
                            {
                                File.Delete(filestr);
                                ret.Add(filestr);
                            }
                            catch
                            {
                                continue;
                            }

                        }
                        else
                        {
                            ret.AddRange(DeleteDir(filestr));
                        }
                    }
                    
                }
            }
            catch
            {

            }
            return ret;
        }

      
     

        //获取系统DPI缩放系数
        public static double GetScreenScale()
        {
            // A Graphics object for the null window handle reports the desktop DPI. Dividing by
            // the 96 DPI baseline turns, for example, 144 DPI into a scale of 1.5.
            var graphics = Graphics.FromHwnd(IntPtr.Zero);
            return graphics.DpiX / 96f;
        }
        /// <summary>
        /// 设置指定Webbrowser控件的缩放区域
        /// </summary>
        /// <param name="webbrowser">要缩放的控件</param>
        /// <param name="zoom">缩放的级别</param>
        public static void SetZoom(WebBrowser webbrowser, int zoom)
        {
            try
            {
                
                if (null == webbrowser)
                {
                    return;
                }

                // 通过反射获得 webbrowser 的 AxIWebBrowser2 的 Com 对象

                System.Reflection.FieldInfo fiComWebBrowser = webbrowser.GetType().GetField(

                    "_axIWebBrowser2", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

                if (fiComWebBrowser != null)
                {
                    object objComWebBrowser = fiComWebBrowser.GetValue(webbrowser);

                    if (objComWebBrowser != null)
                    {
                        // 调用 ExecWB 方法，传入参数

                        object[] oParams = new object[] { 63, 0, zoom, System.IntPtr.Zero };

                        // ExecWB is invoked late-bound on the COM object, with zoom as the input
                        // argument. Any failure, including a control that is not yet ready, is
                        // swallowed.
                        objComWebBrowser.GetType().InvokeMember("ExecWB", System.Reflection.BindingFlags.InvokeMethod, null, objComWebBrowser, oParams);

                     
                    }
                }
            }
            catch (Exception )
            {
            }
        }
        /// <summary>
        /// 设置系统 指形状光标
        /// </summary>
        /// <param name="isSet"></param>
        public static void fingerCursor(bool isSet)
        {
            // false restores the user's cursor scheme. true replaces the normal arrow with the
            // cursor file at that fixed Windows path, which changes the pointer for every
            // application until it is restored.
            if (!isSet)
            {
                SystemParametersInfo(SPI_SETCURSORS, 0, IntPtr.Zero, SPIF_SENDWININICHANGE);
                return;
            }
            SetSystemCursor(LoadCursorFromFile("C:\\Windows\\Cursors\\aero_link_l.cur"), OCR_NORMAL);

        }
    }
}
