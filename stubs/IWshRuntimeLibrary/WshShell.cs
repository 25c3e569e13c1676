// Stand-in for the "Windows Script Host Object Model" COM interop assembly (IWshRuntimeLibrary, wshom.ocx):
// only the members the programs call, reaching the real WScript.Shell object late-bound by its ProgID.
using System;
using System.Reflection;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string WorkingDirectory { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShell
    {
        private readonly object shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));

        /// <summary>返回的对象实现 IWshShortcut</summary>
        public object CreateShortcut(string pathLink)
        {
            // Wraps the COM shortcut in this class, so a cast to IWshShortcut works as with the
            // interop assembly, although the object returned is the wrapper and not the COM object
            // itself.
            return new WshShortcut(Late.Call(shell, "CreateShortcut", BindingFlags.InvokeMethod, pathLink));
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly object link;

        internal WshShortcut(object link)
        {
            this.link = link;
        }

        public string TargetPath { get => Get("TargetPath"); set => Set("TargetPath", value); }
        public string WorkingDirectory { get => Get("WorkingDirectory"); set => Set("WorkingDirectory", value); }
        public string IconLocation { get => Get("IconLocation"); set => Set("IconLocation", value); }

        public void Save()
        {
            Late.Call(link, "Save", BindingFlags.InvokeMethod);
        }

        private string Get(string name)
        {
            return (string)Late.Call(link, name, BindingFlags.GetProperty);
        }

        private void Set(string name, string value)
        {
            Late.Call(link, name, BindingFlags.SetProperty, value);
        }
    }

    internal static class Late
    {
        // 通过 IDispatch 按成员名调用
        internal static object Call(object target, string name, BindingFlags flags, params object[] args)
        {
            return target.GetType().InvokeMember(name, flags, null, target, args);
        }
    }
}
