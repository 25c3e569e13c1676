using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using taldevo.core;

namespace taldevo
{
    /// <summary>
    /// 语音与账号：用登录码换 token 并保存、恢复；语音会话把麦克风 PCM 发给语音服务（App.speechUrl），
    /// 应答转成总线事件；文字请求与播报；埋点交给 TrackManager。
    /// </summary>
    public partial class AsrManager
    {
        const int SPEECH = 500;       //音量（均方根）高于此值算在说话
        const int PAUSE = 800;        //说话后静音多久算一句结束（毫秒）
        const int LONGEST = 20000;    //一句最长
        const int FIRST_WAIT = 6000;  //开始后多久没说话算超时
        const int SHORT_WAIT = 2000;  //语音输入一句之后再等多久结束（短等待/长等待）
        const int LONG_WAIT = 5000;
        const int CHUNK = 16000;      //说话中每 0.5 秒的 PCM 发一次
        const int PREROLL = 9600;     //说话前保留 0.3 秒

        public TrackManager TM;
        public bool isLogin;
        public bool isConnected;
        public bool isCustomKey;
        ConfManager CFM;
        string token;
        string mic = "open_mouse";    //上一次小爱会话的麦克风，追问时沿用
        int level = 2;                //ASR 日志等级（1056），为 3 时请求结果显示在主窗口调试栏（1050）
        bool logging;
        volatile Session session;
        static AsrManager self;

        class Session
        {
            public int type;          //1000 小爱 / 1001 语音输入 / 1002 翻译输入
            public string mic;        //open_local / open_mouse，文字请求为 null
            public bool open;         //已开麦（3）未关（4）
            public bool heard;        //已收到音频
            public volatile bool end; //音频结束（107/105/麦克风拔出）
            public BlockingCollection<byte[]> pcm = new BlockingCollection<byte[]>();
        }

        private AsrManager()
        {
            //TrackManager 构造时会取各单例，先登记自己
            self = this;
            CFM = ConfManager.Entity();
            TM = new TrackManager(this);
            App.onRadioBroadcast += onEvent;
            App.onRadioPcm += onPcm;
        }

        public static AsrManager Entity()
        {
            if (self == null)
            {
                self = new AsrManager();
            }
            return self;
        }

        /// <summary>
        /// 语音会话或文字请求进行中
        /// </summary>
        public bool isRun
        {
            get { return session != null; }
        }

        /// <summary>
        /// 有 token 才能请求补标点（AsrHandler）
        /// </summary>
        public bool canSymbol
        {
            get { return token != null; }
        }

        public string getToken()
        {
            return token;
        }

        public void InitAsr()
        {
            if (!isLogin && CFM.conf != null && CFM.conf.accountConf.IsCode)
                new Thread(() => Login(null)) { IsBackground = true }.Start();
        }

        public void OnRelease()
        {
            Cancel();
            App.onRadioBroadcast -= onEvent;
        }

        private void onEvent(int evt, object obj)
        {
            try
            {
                TM.onEvent(evt, obj);
            }
            catch (Exception) { }
            Session s = session;
            switch (evt)
            {
                case 7001://登录码
                    Forget();
                    new Thread(() => Login((string)obj)) { IsBackground = true }.Start();
                    break;
                case 7002://退出登录
                    Forget();
                    break;
                case 4032://重新获取用户信息
                    new Thread(Profile) { IsBackground = true }.Start();
                    break;
                case 203://短按语音键：语音输入
                    if (!isCustomKey) Start(1001, "open_mouse");
                    break;
                case 204://长按语音键：小爱；界面发来的是追问，沿用上次的麦克风
                    if (!isCustomKey) Start(1000, "toast".Equals(obj) || "nlp error".Equals(obj) ? mic : "open_mouse");
                    break;
                case 7017://长按翻译键但没有选中文字：翻译输入
                    if (!isCustomKey) Start(1002, "open_mouse");
                    break;
                case 7003://悬浮球、弹窗里的麦克风
                    Start(1000, (string)obj);
                    break;
                case 1049:
                    Query(obj as string);
                    break;
                case 6004:
                    Say(obj as string);
                    break;
                case 17://弹窗关闭
                    if (s != null && (obj as string) == (s.type == 1000 ? "skill" : "input"))
                        Cancel();
                    break;
                case 19:
                case 7023:
                    Cancel();
                    break;
                case 900:
                case 901:
                    if (s != null && s.mic == "open_mouse")
                        Cancel();
                    break;
                case 107://音频停止
                    if (s != null && s.heard)
                        s.end = true;
                    break;
                case 105://音频出错
                    if (s != null)
                        s.end = true;
                    break;
                case 1047://电脑麦克风拔出
                    if (s != null && s.mic == "open_local" && !(bool)obj)
                        s.end = true;
                    break;
                case 1046:
                    isCustomKey = (bool)obj;
                    break;
                case 1056:
                    level = (int)obj;
                    break;
            }
        }

        void onPcm(byte[] pcm)
        {
            Session s = session;
            if (s != null && s.open)
                s.pcm.Add(pcm);
        }

        #region 账号
        /// <summary>
        /// 登录：code 为空时先恢复保存的 token，没有再用保存的登录码换。
        /// 连不上或服务异常 1042（保留登录码下次再试）；登录码被拒 1014，回到登录页。
        /// </summary>
        void Login(string code)
        {
            lock (this)
            {
                if (isLogin || logging)
                    return;
                logging = true;
            }
            bool auto = code == null;
            try
            {
                XaToken t = auto ? ReadToken(App.tokenPath) : null;
                if (t == null)
                {
                    int status;
                    string url = App.mi_login.Substring(0, App.mi_login.IndexOf("/oauth2/")) + "/oauth2/token";
                    byte[] r = Post(url, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes("grant_type=authorization_code&client_id=" + App.appid
                        + "&client_secret=" + App.secret + "&code=" + Uri.EscapeDataString(code ?? CFM.conf.accountConf.code ?? "")), out status);
                    if (r == null || status >= 500)
                    {
                        App.radioEvent(1042, null);
                        return;
                    }
                    t = KeepToken(App.tokenPath, Encoding.UTF8.GetString(r));
                    if (t == null)
                    {
                        CFM.conf.accountConf.IsCode = false;
                        CFM.WriteConf();
                        App.radioEvent(1014, null);
                        App.radioEvent(1019, null);
                        return;
                    }
                }
                token = TokenString(t);
                isLogin = true;
            }
            catch (Exception e)
            {
                App.Error("[LOGIN] " + e.Message);
                return;
            }
            finally
            {
                logging = false;
            }
            App.radioEvent(1018, auto);
            TM.AsrEvent(1018, auto);
            Profile();
        }

        /// <summary>
        /// 取昵称头像（4026，取不到时为 null）；服务回答没有 data 说明 token 已失效。
        /// </summary>
        void Profile()
        {
            string t = token;
            if (t == null)
                return;
            XaUserInfo u = HttpHelper.userInfo(t);
            isConnected = u != null;
            if (u != null && u.data == null)
                Expired();
            else
                App.radioEvent(4026, u);
        }

        /// <summary>
        /// 服务不再认这个 token：提示后退出登录，打开账号页。
        /// </summary>
        void Expired()
        {
            App.radioEvent(1044, null);
            App.radioEvent(7002, null);
            App.radioEvent(1019, null);
        }

        void Forget()
        {
            token = null;
            isLogin = false;
            isConnected = false;
            Cancel();
        }

        /// <summary>
        /// 未登录时：有登录码就重新登录，否则去账号页（1019）。
        /// </summary>
        bool Gate()
        {
            if (isLogin)
                return true;
            if (CFM.conf.accountConf.IsCode)
                InitAsr();
            else
                App.radioEvent(1019, null);
            return false;
        }
        #endregion

        #region 语音
        void Start(int type, string mic)
        {
            if (!Gate())
                return;
            Session s = Begin(type, mic);
            if (type == 1000)
                this.mic = mic;
            new Thread(() => Listen(s)) { IsBackground = true }.Start();
        }

        Session Begin(int type, string mic)
        {
            Cancel();
            Session s = new Session { type = type, mic = mic };
            session = s;
            return s;
        }

        void Cancel()
        {
            Session s = session;
            session = null;
            if (s != null)
                Open(s, false);
        }

        void End(Session s)
        {
            if (session == s)
                session = null;
            Open(s, false);
        }

        void Open(Session s, bool on)
        {
            if (s.mic == null || s.open == on)
                return;
            s.open = on;
            App.radioEvent(on ? 3 : 4, s.mic);
        }

        /// <summary>
        /// 一次会话：开麦后按音量分句，说话中的 PCM 分段发给语音服务，一句说完再发结束段。
        /// 小爱说完一句就关麦等回答；语音输入继续听下一句，静音超时后结束（1016），一直没说话 1017；小爱没说话 1011+1039。
        /// </summary>
        void Listen(Session s)
        {
            try
            {
                App.radioEvent(s.type, null);
                if (s.type == 1000)
                    App.radioEvent(1010, null);
                App.radioEvent(1008, null);
                Open(s, true);
                bool input = s.type != 1000;
                bool said = false;
                int wait = FIRST_WAIT;
                string did = null;
                List<byte> buf = new List<byte>();
                DateTime quiet = DateTime.Now, begin = quiet;
                while (session == s)
                {
                    byte[] pcm;
                    if (s.pcm.TryTake(out pcm, 100))
                    {
                        if (!s.heard)
                        {
                            s.heard = true;
                            App.radioEvent(1007, null);
                        }
                        double lv = Level(pcm);
                        App.radioEvent(1040, lv);
                        buf.AddRange(pcm);
                        if (lv >= SPEECH)
                        {
                            quiet = DateTime.Now;
                            if (did == null)
                            {
                                did = Guid.NewGuid().ToString("N");
                                begin = quiet;
                                TM.AsrEvent(9111, did);
                            }
                        }
                        if (did == null && buf.Count > PREROLL)
                            buf.RemoveRange(0, buf.Count - PREROLL);
                        else if (did != null && buf.Count >= CHUNK && !Send(s, did, buf, false))
                            break;
                    }
                    DateTime now = DateTime.Now;
                    if (did != null && ((now - quiet).TotalMilliseconds >= PAUSE || (now - begin).TotalMilliseconds >= LONGEST || s.end))
                    {
                        if (!input)
                        {
                            Open(s, false);
                            App.radioEvent(1009, null);
                        }
                        if (!Send(s, did, buf, true) || !input)
                            break;
                        did = null;
                        said = true;
                        quiet = now;
                        wait = (s.type == 1001 ? CFM.conf.voiceBtConf.IsShortWait : CFM.conf.transConf.IsShortWait) ? SHORT_WAIT : LONG_WAIT;
                    }
                    else if (did == null && ((now - quiet).TotalMilliseconds >= wait || s.end))
                    {
                        if (input)
                        {
                            App.radioEvent(said ? 1016 : 1017, null);
                        }
                        else
                        {
                            App.radioEvent(1011, null);
                            App.radioEvent(1039, s.mic);
                        }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                App.Error("[ASR] " + e.Message);
            }
            End(s);
        }

        bool Send(Session s, string did, List<byte> buf, bool end)
        {
            string lang = (s.type == 1001 ? CFM.conf.voiceBtConf.LanInput : s.type == 1002 ? CFM.conf.transConf.tForm : null) ?? "";
            string url = App.speechUrl + "asr?dialog_id=" + did + "&mode=" + (s.type == 1000 ? "skill" : s.type == 1001 ? "input" : "translate")
                + "&lang=" + Uri.EscapeDataString(lang) + "&end=" + (end ? "1" : "0");
            int status;
            byte[] r = Post(url, "audio/L16; rate=16000; channels=1", buf.ToArray(), out status);
            buf.Clear();
            if (end)
                TM.AsrEvent(9112, did);
            return Answer(s, status, r);
        }

        /// <summary>
        /// 文字请求（建议、捷径、卡片里的选择）：先打开小爱弹窗，再把文字发给语义服务。
        /// </summary>
        void Query(string text)
        {
            if (string.IsNullOrEmpty(text) || !Gate())
                return;
            Session s = Begin(1000, null);
            App.radioEvent(1000, null);
            new Thread(() =>
            {
                try
                {
                    string did = Guid.NewGuid().ToString("N");
                    App.radioEvent(1009, null);
                    TM.AsrEvent(9119, did);
                    int status;
                    byte[] r = Post(App.speechUrl + "nlp", "application/json", Json(new { dialog_id = did, query = text }), out status);
                    TM.AsrEvent(9120, did);
                    Answer(s, status, r);
                }
                catch (Exception e)
                {
                    App.Error("[NLP] " + e.Message);
                }
                End(s);
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// 按顺序发出应答的事件，每条 SpeechSynthesizer.Speak 之后取回它的语音（1501）；会话已取消就丢弃。
        /// </summary>
        bool Answer(Session s, int status, byte[] r)
        {
            isConnected = r != null;
            if (status == 401)
            {
                Expired();
                return false;
            }
            string json = r == null ? null : Encoding.UTF8.GetString(r);
            if (level >= 3)
                App.radioEvent(1050, status + " " + json);
            bool ok;
            List<KeyValuePair<int, object>> evts = ToEvents(s.type, status, json, out ok);
            if (!ok && session == s)
                App.radioEvent(9115, Utils.TimeStamp());
            foreach (KeyValuePair<int, object> e in evts)
            {
                if (session != s)
                    return false;
                App.radioEvent(e.Key, e.Value);
                XaMessage m = e.Value as XaMessage;
                if (m != null && m.header.ns == "SpeechSynthesizer" && m.header.name == "Speak")
                    Tts(m.payload.text);
            }
            return ok;
        }

        /// <summary>
        /// 6004 的文字：弹窗处理完 6004 后，像服务的应答一样合成并发出 SpeechSynthesizer.Speak 与 Dialog.Finish（显示并播放）。
        /// </summary>
        void Say(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            new Thread(() =>
            {
                string did = Guid.NewGuid().ToString("N");
                Tts(text);
                App.radioEvent(1500, new XaMessage { header = new XaHeader { ns = "SpeechSynthesizer", name = "Speak", dialog_id = did }, payload = new XaPayload { text = text } });
                App.radioEvent(1500, new XaMessage { header = new XaHeader { ns = "Dialog", name = "Finish", dialog_id = did }, payload = new XaPayload() });
            }) { IsBackground = true }.Start();
        }

        void Tts(string text)
        {
            if (token == null || string.IsNullOrEmpty(text))
                return;
            int status;
            byte[] r = Post(App.speechUrl + "tts", "application/json", Json(new { text = text, tone = CFM.conf.xiaoAiInfo.VoiceSelection }), out status);
            if (status == 200)
                App.radioEvent(1501, r);
        }
        #endregion

        /// <summary>
        /// 埋点上报，返回应答的 code（1 为成功）。
        /// </summary>
        public int postTrack(string json)
        {
            int status;
            byte[] r = Post(App.speechUrl + "track", "application/json", Encoding.UTF8.GetBytes(json), out status);
            try
            {
                return JObject.Parse(Encoding.UTF8.GetString(r)).Value<int>("code");
            }
            catch (Exception)
            {
                return -1;
            }
        }

        static byte[] Json(object o)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(o));
        }

        /// <summary>
        /// POST，已登录时带 Authorization；连不上时返回 null、status 为 0，HTTP 错误也返回应答体。
        /// </summary>
        byte[] Post(string url, string type, byte[] body, out int status)
        {
            status = 0;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";
                req.ContentType = type;
                req.Timeout = 10000;
                if (token != null)
                    req.Headers.Add("Authorization", token);
                using (Stream st = req.GetRequestStream())
                    st.Write(body, 0, body.Length);
                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                    return Read(res, out status);
            }
            catch (WebException e) when (e.Response != null)
            {
                return Read((HttpWebResponse)e.Response, out status);
            }
            catch (Exception e)
            {
                App.Debug("[ASR POST] " + url + " " + e.Message);
            }
            return null;
        }

        static byte[] Read(HttpWebResponse res, out int status)
        {
            status = (int)res.StatusCode;
            using (Stream st = res.GetResponseStream())
            using (MemoryStream ms = new MemoryStream())
            {
                st.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
