using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace taldevo.Tests
{
    // 安装包的内嵌资源 taldevo.PackSource.pkres（由 002 的构建步骤生成）
    public class InstallerPackTests
    {
        // 按 PageInstalling.UnPack 的布局读取：[4字节大端 名称长度][名称][4字节大端 数据长度][数据]，依次重复
        private static Dictionary<string, byte[]> ReadPack(Stream stream)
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

        private static int ReadLen(BinaryReader reader)
        {
            byte[] b = reader.ReadBytes(4);
            return b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3];
        }

        [Fact]
        public void Payload_carries_the_tray_app_and_the_uninstaller_as_built()
        {
            string dir = Path.GetDirectoryName(typeof(InstallerPackTests).Assembly.Location);
            using (Stream pack = Assembly.LoadFile(Path.Combine(dir, "Mi Smart Mouse_pack.exe")).GetManifestResourceStream("taldevo.PackSource.pkres"))
            {
                Dictionary<string, byte[]> files = ReadPack(pack);
                Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "Mi Smart Mouse_uninstall.exe")), files["\\Mi Smart Mouse_uninstall.exe"]);
                Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "Mi Smart Mouse.exe")), files["\\Mi Smart Mouse.exe"]);
                Assert.True(files.ContainsKey("\\logo.ico"));
            }
        }
    }
}
