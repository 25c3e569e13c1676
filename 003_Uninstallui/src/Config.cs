/*
 * Mirrors the part of appconfig.json the uninstaller reads: versionInfo.appTo holds a list of
 * offers, each with a download url, its expected MD5 and a description.
 */
using System.Collections.Generic;

namespace Uninstall
{
    /// <summary>
    /// appconfig.json 中升级程序读取的部分（与托盘程序写入的字段同名）
    /// </summary>
    public class Config
    {
        public VersionInfo versionInfo;

        public void initDef()
        {
            versionInfo = new VersionInfo();
        }
    }

    public class VersionInfo
    {
        public OtaMsg appTo;
    }

    public class OtaMsg
    {
        public List<OtaData> data;
    }

    public class OtaData
    {
        public string url;
        public string fileMD5;
        public string versionDescribe;

        public string getUrlName()
        {
            return url.Substring(url.LastIndexOf('/') + 1);
        }
    }
}
