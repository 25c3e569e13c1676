using System.Collections.Generic;
using System.IO;

namespace Uninstall
{
    public static class Utils
    {
        /// <summary>
        /// 清空目录（保留目录本身），返回已删除的路径
        /// </summary>
        public static List<string> ClearDir(string dir)
        {
            var ret = new List<string>();
            if (!Directory.Exists(dir)) return ret;
            foreach (string f in Directory.GetFiles(dir))
            {
                // A read-only file is made normal so that File.Delete accepts it. Failures are
                // skipped and not listed.
                try { File.SetAttributes(f, FileAttributes.Normal); File.Delete(f); ret.Add(f); } catch { }
            }
            foreach (string d in Directory.GetDirectories(dir))
            {
                ret.AddRange(ClearDir(d));
                // This fails, and is skipped, when anything inside was left behind.
                try { Directory.Delete(d); ret.Add(d); } catch { }
            }
            return ret;
        }
    }
}
