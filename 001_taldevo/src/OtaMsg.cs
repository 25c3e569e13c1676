using System.Collections.Generic;

namespace taldevo
{
    /// <summary>
    /// 升级检查的返回值；data[0].url 为空表示没有新版本
    /// </summary>
    public class OtaMsg
    {
        public int code;
        public List<OtaData> data;
    }
}
