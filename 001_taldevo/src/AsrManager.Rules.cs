using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace taldevo
{
    /// <summary>
    /// AsrManager 中不碰界面的规则：语音服务应答转总线事件、token 的保存与恢复、PCM 音量。
    /// </summary>
    public partial class AsrManager
    {
        /// <summary>
        /// 语音服务的应答：{"code":0,"message":"ok","messages":[XaMessage…]}，code 非 0 为服务错误。
        /// </summary>
        class Reply
        {
            public long code;
            public string message;
            public List<XaMessage> messages;
        }

        /// <summary>
        /// 把一次应答按顺序转成 (事件, 参数)。status 0 表示没有应答（网络）；429 访问量过多。
        /// 出错时只有一个错误事件且 ok 为 false：小爱 1015/1043，语音输入 1015，翻译输入 1041，参数为 "code;message"。
        /// System.Exception 转 1054，Template.Help 转 1035（参数 dialog_id），其余消息都是 1500。
        /// </summary>
        public static List<KeyValuePair<int, object>> ToEvents(int type, int status, string json, out bool ok)
        {
            List<KeyValuePair<int, object>> evts = new List<KeyValuePair<int, object>>();
            Reply a = null;
            try
            {
                a = JsonConvert.DeserializeObject<Reply>(json ?? "");
            }
            catch (Exception) { }
            string err = null;
            if (status == 0)
                err = "40010006;网络异常";
            else if (a == null || a.code == 0 && status != 200)
                err = status + ";" + (a == null ? json : a.message);
            else if (a.code != 0)
                err = a.code + ";" + a.message;
            ok = err == null;
            if (!ok)
            {
                evts.Add(new KeyValuePair<int, object>(type == 1002 ? 1041 : type == 1000 && status == 429 ? 1043 : 1015, err));
                return evts;
            }
            foreach (XaMessage m in a.messages ?? new List<XaMessage>())
            {
                if (m.header.ns == "System" && m.header.name == "Exception")
                    evts.Add(new KeyValuePair<int, object>(1054, m));
                else if (m.header.ns == "Template" && m.header.name == "Help")
                    evts.Add(new KeyValuePair<int, object>(1035, m.header.dialog_id));
                else
                    evts.Add(new KeyValuePair<int, object>(1500, m));
            }
            return evts;
        }

        /// <summary>
        /// 账号服务换 token 的应答：带 access_token 时原样存到 path 并返回，否则（拒绝、非 JSON）返回 null 且不写文件。
        /// </summary>
        public static XaToken KeepToken(string path, string answer)
        {
            XaToken t = ParseToken(answer);
            if (t != null)
                File.WriteAllText(path, answer);
            return t;
        }

        /// <summary>
        /// 启动时恢复上次保存的 token；没有文件或内容不可用时返回 null。
        /// </summary>
        public static XaToken ReadToken(string path)
        {
            return File.Exists(path) ? ParseToken(File.ReadAllText(path)) : null;
        }

        static XaToken ParseToken(string json)
        {
            try
            {
                XaToken t = JsonConvert.DeserializeObject<XaToken>(json);
                return t != null && !string.IsNullOrEmpty(t.access_token) ? t : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// getToken 的形式 "app_id:…,scope_data:…,access_token:…"，HttpHelper.userInfo/Load_Miot_List 按此拆回 XaToken，
        /// 各服务把整串当作 Authorization。
        /// </summary>
        public static string TokenString(XaToken t)
        {
            return "app_id:" + t.app_id + ",scope_data:" + t.scope_data + ",access_token:" + t.access_token;
        }

        /// <summary>
        /// 16 位单声道 PCM 的均方根幅度（1040 音量、判断是否在说话）。
        /// </summary>
        public static double Level(byte[] pcm)
        {
            int n = pcm.Length / 2;
            if (n == 0)
                return 0;
            double sum = 0;
            for (int i = 0; i < n; i++)
            {
                short v = BitConverter.ToInt16(pcm, i * 2);
                sum += (double)v * v;
            }
            return Math.Sqrt(sum / n);
        }
    }
}
