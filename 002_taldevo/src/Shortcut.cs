/*
 * Writes a Windows .lnk file through the shell's COM link object. ShellLink is created by its
 * CLSID, its fields are set through IShellLinkW, and the file is written through IPersistFile.
 * Save sets the target, arguments, working directory and description, saves to lnkPath, and
 * releases the COM object in finally whether or not a call threw.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace taldevo
{
    /// <summary>
    /// 快捷方式（.lnk）：通过 Windows 外壳的 ShellLink 对象（IShellLinkW / IPersistFile）写入
    /// </summary>
    public class Shortcut
    {
        public string Path { get; set; }//目标程序
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
        public string Description { get; set; }

        public void Save(string lnkPath)
        {
            // new on a ComImport class makes the runtime create the COM object registered under
            // that class's GUID; the cast then queries it for IShellLinkW.
            IShellLinkW link = (IShellLinkW)new ShellLink();
            try
            {
                link.SetPath(Path);
                // Null optional fields become empty strings, so an empty string is marshalled
                // instead of a null pointer.
                link.SetArguments(Arguments ?? "");
                link.SetWorkingDirectory(WorkingDirectory ?? "");
                link.SetDescription(Description ?? "");
                ((IPersistFile)link).Save(lnkPath, true);
            }
            finally
            {
                // Drops the COM reference now instead of waiting for garbage collection, and runs
                // on failure too.
                Marshal.ReleaseComObject(link);
            }
        }

        [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
        private class ShellLink
        {
        }

        // 方法顺序即虚表顺序，不可调整
        [ComImport, Guid("000214F9-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellLinkW
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, uint fFlags);
            void GetIDList(out IntPtr ppidl);
            void SetIDList(IntPtr pidl);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cch);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cch);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cch);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
            void GetHotkey(out short pwHotkey);
            void SetHotkey(short wHotkey);
            void GetShowCmd(out int piShowCmd);
            void SetShowCmd(int iShowCmd);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cch, out int piIcon);
            void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
            void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, uint dwReserved);
            void Resolve(IntPtr hwnd, uint fFlags);
            /// <summary>
            /// This is the eighteenth method declared after IUnknown's three, so every member above
            /// must stay listed for this call to reach the right slot.
            /// </summary>
            void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
        }
    }
}
