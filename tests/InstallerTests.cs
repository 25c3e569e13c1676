using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace taldevo.Tests
{
    /// <summary>
    /// 安装程序（002）的安装中 Mono 能走到的部分：内嵌的安装包与目录清理（卸载程序升级时的清理同此）
    /// </summary>
    public class InstallerTests
    {
        // 按 PageInstalling.UnPack 的布局读取：[4字节大端 名称长度][名称][4字节大端 数据长度][数据]，依次重复
        static Dictionary<string, byte[]> ReadPack(Stream stream)
        {
            var files = new Dictionary<string, byte[]>();
            var reader = new BinaryReader(stream);
            while (stream.Position < stream.Length)
            {
                string name = Encoding.Default.GetString(reader.ReadBytes(ReadLen(reader)));
                files[name] = reader.ReadBytes(ReadLen(reader));
            }
            return files;
        }

        static int ReadLen(BinaryReader reader)
        {
            byte[] b = reader.ReadBytes(4);
            return b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3];
        }

        // 安装第 3 步：内嵌资源 taldevo.PackSource.pkres 带着构建出的托盘程序和卸载程序
        [Fact]
        public void Install_PayloadCarriesTheTrayAppAndTheUninstallerAsBuilt()
        {
            string dir = Path.GetDirectoryName(typeof(InstallerTests).Assembly.Location);
            using (Stream pack = Assembly.LoadFile(Path.Combine(dir, "Mi Smart Mouse_pack.exe")).GetManifestResourceStream("taldevo.PackSource.pkres"))
            {
                Dictionary<string, byte[]> files = ReadPack(pack);
                Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "Mi Smart Mouse_uninstall.exe")), files["\\Mi Smart Mouse_uninstall.exe"]);
                Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "Mi Smart Mouse.exe")), files["\\Mi Smart Mouse.exe"]);
                Assert.True(files.ContainsKey("\\logo.ico"));
            }
        }

        // 安装第 1 步（appCheck）、托盘程序升级与卸载程序升级第 3 步的解包目录：ClearDir 清空目录（子目录整个删掉）但保留目录本身
        [Fact]
        public void ClearDirEmptiesTheFolderButKeepsIt()
        {
            foreach (Func<string, List<string>> clear in new Func<string, List<string>>[] { Utils.ClearDir, Uninstall.Utils.ClearDir })
            {
                string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(Path.Combine(dir, "a", "b"));
                File.WriteAllText(Path.Combine(dir, "a", "b", "x.dll"), "x");
                File.WriteAllText(Path.Combine(dir, "y.json"), "y");
                try
                {
                    clear(dir);
                    Assert.True(Directory.Exists(dir));
                    Assert.Empty(Directory.GetFileSystemEntries(dir));
                }
                finally
                {
                    Directory.Delete(dir, true);
                }
            }
        }
    }
}
