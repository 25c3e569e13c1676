/*
 * Gives the uninstaller two file helpers: emptying a directory tree, and hashing a file so a
 * download can be compared with an offer's fileMD5.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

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
            // A missing directory gives an empty list, not an exception.
            if (!Directory.Exists(dir)) return ret;
            foreach (string f in Directory.GetFiles(dir))
            {
                // Clearing the attributes first lets read-only files be deleted. Each failure is
                // swallowed, so the list names only paths that were really removed.
                try { File.SetAttributes(f, FileAttributes.Normal); File.Delete(f); ret.Add(f); } catch { }
            }
            foreach (string d in Directory.GetDirectories(dir))
            {
                // Each subdirectory is emptied first, since Directory.Delete without recursion
                // removes only empty directories.
                ret.AddRange(ClearDir(d));
                try { Directory.Delete(d); ret.Add(d); } catch { }
            }
            return ret;
        }

        /// <summary>
        /// 文件的 MD5，小写十六进制（与 OTA 应答的 fileMD5 同形）
        /// </summary>
        public static string GetFileMd5Hash(string path)
        {
            using (var md5 = MD5.Create())
            using (var fs = File.OpenRead(path))
                return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "").ToLower();
        }
    }
}
