/*
 * xUnit tests that run the tray app's account, feedback and upgrade helpers through round trips
 * and edge inputs. Several tests use temporary files and delete them in finally blocks. The OTA
 * test calls setOtaMsg repeatedly on one VersionInfo, so its assertions depend on the order of the
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Xunit;

namespace taldevo.Tests
{
    /// <summary>
    /// 账号、反馈与升级中 Mono 能走到的部分
    /// </summary>
    public class AccountUpgradeTests
    {
        // 昵称用设备 id 做成的密钥加密保存；密钥不对或内容损坏时读不出昵称
        [Fact]
        public void NicknameIsKeptEncrypted()
        {
            const string key = "KEY_PREFIX_PLACEHOLDER_A1B2C3D4E5F6_KEY_SALT_PLACEHOLDER";
            string enc = Utils.EncryptAES("小米用户_Nick", key);
            Assert.NotEqual("小米用户_Nick", enc);
            Assert.Equal("小米用户_Nick", Utils.DecryptAES(enc, key));
            // Changing part of the key must not give the plaintext back.
            Assert.NotEqual("小米用户_Nick", Utils.DecryptAES(enc, key.Replace("A1B2", "FFFF")));
            // Input that is not valid Base64 gives an empty string rather than throwing.
            Assert.Equal("", Utils.DecryptAES("not base64!", key));
        }

        // 换来的 token 存入 token.json，启动时恢复；被拒绝的应答不写文件，损坏的文件不恢复
        [Fact]
        public void TokenIsKeptAndRestored()
        {
            // A GUID in the name keeps each run's token file separate.
            string path = Path.Combine(Path.GetTempPath(), "asr_token_" + Guid.NewGuid().ToString("N") + ".json");
            try
            {
                // With no file yet, reading gives null.
                Assert.Null(AsrManager.ReadToken(path));
                // An answer without a token is refused: KeepToken returns null and, as the next
                // line checks, writes no file.
                Assert.Null(AsrManager.KeepToken(path, "{\"error\":\"invalid_grant\"}"));
                Assert.False(File.Exists(path));
                AsrManager.KeepToken(path, "{\"access_token\":\"abc\",\"app_id\":\"7\",\"scope_data\":\"1\",\"expires_in\":7776000}");
                XaToken t = AsrManager.ReadToken(path);
                Assert.Equal("abc", t.access_token);
                Assert.Equal("7", t.app_id);
                // Overwriting with invalid JSON shows that a damaged file reads as null.
                File.WriteAllText(path, "not json");
                Assert.Null(AsrManager.ReadToken(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        // getToken 的字符串能按 HttpHelper.userInfo / Load_Miot_List 的做法还原成 XaToken
        [Fact]
        public void TokenStringComesBackTheWayHttpHelperRebuildsIt()
        {
            string s = AsrManager.TokenString(new XaToken { app_id = "7", scope_data = "1", access_token = "abc" });
            // Each ':' becomes a key/value boundary, each ',' a field boundary, and a space an
            // empty value followed by a new field, giving a JSON object.
            string json = "{\"" + s.Replace(":", "\":\"").Replace(",", "\",\"").Replace(" ", "\":\"\",\"") + "\"}";
            XaToken t = JsonConvert.DeserializeObject<XaToken>(json);
            Assert.Equal(new[] { "7", "1", "abc" }, new[] { t.app_id, t.scope_data, t.access_token });
        }

        // 联系方式按所选类型（SET.contactType 的下标）校验
        [Theory]
        [InlineData(0, "name@example.com", true)]
        [InlineData(1, "0123456", false)]
        [InlineData(2, "wx_name1", true)]
        [InlineData(3, "1380013800", false)]
        public void ContactIsCheckedByItsType(int type, string contact, bool ok)
        {
            Assert.Equal(ok, Utils.CheckContact(type, contact));
        }

        // 文本经 gzip 压缩成字符串后能原样解回
        [Fact]
        public void GzipTextComesBackWhole()
        {
            string text = "小爱鼠标 log " + new string('a', 300);
            Assert.Equal(text, ZipUtil.DecompressGZipStream(ZipUtil.CompressGZipStream(text)));
        }

        /// <summary>
        /// Builds a one-entry answer; a null url means no new version.
        /// </summary>
        static OtaMsg Offer(string url)
        {
            return new OtaMsg { data = new List<OtaData> { new OtaData { url = url, versionName = "1.0.0.2" } } };
        }

        // 升级检查的应答存为新版本；url 为空即没有新版本，M1 的类型存进同一个鼠标/接收器位置
        [Fact]
        public void OtaAnswersFillTheOfferSlots()
        {
            VersionInfo vi = new VersionInfo();
            // A null-url app answer together with a null mouse answer leaves no offer, but appForm
            // still records the current version.
            vi.setOtaMsg("1.0.0.1", Offer(null), "PCapp_windows");
            vi.setOtaMsg("0.0.3.11", null, "mouse_bin");
            Assert.False(vi.isUpgread());
            Assert.Equal("1.0.0.1", vi.appForm);

            // The M1 mouse type fills the mouse slot, so isUpgread turns true and mouseForm
            // records 0.0.3.11.
            vi.setOtaMsg("0.0.3.11", Offer("http://h/m.bin"), "m1mouse_bin");
            Assert.True(vi.isUpgread());
            Assert.Equal("0.0.3.11", vi.mouseForm);
            vi.setOtaMsg("0.0.0.1", Offer("http://h/d.bin"), "m1dongle_bin");
            Assert.NotNull(vi.dongleTo);

            // Empty answers under the plain mouse and dongle types clear the offers the M1 types
            // stored, so isUpgread is false again.
            vi.setOtaMsg("0.0.3.12", Offer(null), "mouse_bin");
            vi.setOtaMsg("0.0.0.2", null, "dongle_bin");
            Assert.False(vi.isUpgread());
        }

        // 下载的包按地址的文件名存放，与应答里的 fileMD5（小写十六进制）比对
        [Fact]
        public void DownloadedPackageIsNamedFromItsUrlAndCheckedByMd5()
        {
            Assert.Equal("a.bin", new OtaData { url = "http://h/ota/a.bin" }.getUrlName());
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, Encoding.UTF8.GetBytes("abc"));
                // The expected value is the lowercase MD5 of the three bytes written above.
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utils.GetFileMd5Hash(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
