/*
 * Owns the single in-memory Config and keeps it in step with the JSON file at App.confPath.
 * Entity() creates the instance lazily, and creating it subscribes onEvent to App's broadcasts.
 * InitConf loads the file on a background thread, falls back to defaults when the file is missing
 * or unreadable, patches gaps with Config.Check, then broadcasts event 4005. Event handlers and
 * clearFirst change fields of conf and call WriteConf, which rewrites the whole file. conf is null
 * until Runer has read or created it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using System.Windows;
using taldevo;
using System.IO;
using System.Threading;
using RestSharp;

namespace taldevo
{
    public class ConfManager
    {

        public Config conf;

        private static ConfManager self;
        public bool isFastCont = true;
        public string usrid = "default"; // 当前用户在 conf.usrs 中的 id
        private ConfManager()
        {

            // Event handling starts only once Entity() has been called; nothing reaches onEvent
            // before that.
            App.onRadioBroadcast += onEvent;

        }

        public static ConfManager Entity()
        {
            if (self == null)
            {
                self = new ConfManager();
            }
            return self;
        }

        public void InitConf()
        {
            // InitConf returns before conf is loaded; listeners learn that loading finished
            // through event 4005.
            new Thread(() => { Runer(); }).Start();
        }
        public void Runer()
        {
            // ReadConf already calls initDefConf on any failure, so conf can still be null here
            // only when the file held nothing or a JSON null.
            ReadConf();
            if (this.conf == null)
            {
                initDefConf();
            }
            // Check returns true only when it had to fill a missing section, such as a file
            // without usrs, so the file is rewritten only in that case.
            if (this.conf.Check())
            {
                WriteConf();
            }
            // A logging flag already turned on in App wins; otherwise the saved isLog decides.
            if (!App.log)
            {
                App.log = this.conf.isLog;
            }
            Thread.Sleep(200);
            App.radioEvent(4005, null);
           
        }

        // 当前用户的本地数据；没有则新建并加入 conf.usrs
        public UserInfo GetUserInfo()
        {
            UserInfo user = conf.usrs.Find(u => u.id == usrid);
            if (user == null)
            {
                user = new UserInfo(usrid);
                // The new user is added in memory only and reaches disk on the next WriteConf.
                conf.usrs.Add(user);
            }
            return user;
        }

        public string token()
        {
            return AsrManager.Entity().getToken();
        }

        public void clearFirst(String type)
        {
            switch (type)
            {
                case "start":
                    conf.isFristStart = false;
                    break;
                case "ask":
                    conf.isFristASK = false;
                    break;
                case "help":
                    conf.isFristHelp = false;
                    break;
                default:
                    break;
            }
            WriteConf();
        }

        public void onEvent(int evt, object obj)
        {
            switch (evt)
            {
                case 113:
                    DeviceManager device = DeviceManager.Entity();
                    // obj is cast to int. At or below 10, with Utils.getPower() returning 1 and no
                    // note showing, event 4022 is broadcast. Above 10 with a note showing, the
                    // note is hidden. For example obj 8 gives 4022, and obj 15 clears a shown
                    // note.
                    if (Utils.getPower() == 1 && !device.Mouse.isNote() && (int)obj <= 10)
                    {
                        App.radioEvent(4022, null);
                        break;
                    }
                    else if ((int)obj > 10 && device.Mouse.isNote())
                    {
                        device.Mouse.seePowerNote(false);
                    }
                    break;
                case 901:
                case 902:
                case 903:

                    // Stores the mouse ids as "pid_vid" and saves them, then runs
                    // netUpgread(false) on a new thread so the handler does not wait for it.
                    conf.pid_vid = DeviceManager.Entity().Mouse.pid + "_" + DeviceManager.Entity().Mouse.vid;
                    WriteConf();

                    Thread worker = new Thread(new ThreadStart(() => {
                        AppState.Entity().netUpgread(false);
                    }));
                    worker.Start();
                    break;
                case 7001:
                    try
                    {
                        // The token file is removed before the new code is saved; a failed delete
                        // is ignored, and the config is written anyway.
                        if (System.IO.File.Exists(App.tokenPath))
                            System.IO.File.Delete(App.tokenPath);
                    }
                    catch (Exception) { }
                    this.conf.accountConf.code = (String)obj;
                    this.conf.accountConf.IsCode = true;
                    WriteConf();
                    break;
                case 7002:
                    this.conf.accountConf.IsCode = false;

                    try
                    {
                        if (System.IO.File.Exists(App.tokenPath))
                            System.IO.File.Delete(App.tokenPath);
                    }
                    catch { }
                    WriteConf();
                    break;
            }

        }




        public void ReadConf()
        {
            FileStream fs = null;
            try
            {
               
                // Opening fails when the file is missing, which lands in the catch and recreates
                // defaults.
                fs = new FileStream(App.confPath, FileMode.Open, FileAccess.ReadWrite);
                byte[] data = new byte[1024*1024];
                int sum = fs.Read(data, 0, data.Length);
                String res = Encoding.UTF8.GetString(data, 0, sum);
                this.conf = JsonConvert.DeserializeObject<Config>(res);
                fs.Dispose();
            }
            catch (Exception )
            {
                try
                {
                    if (fs != null)
                    {
                        fs.Dispose();
                    }
                }
                catch { }
                // Any failure, including malformed JSON, replaces conf with fresh defaults and
                // overwrites the file with them.
                initDefConf();

            }
        }

        public void WriteConf()
        {
            FileStream fs = null;
            try
            {
                // FileMode.Create truncates the existing file, so the serialized conf replaces its
                // whole content.
                fs = new FileStream(App.confPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                JObject jsonObj = JObject.FromObject(this.conf);
                
                byte[] data = Encoding.UTF8.GetBytes(jsonObj.ToString());
                fs.Write(data, 0, data.Length);
                fs.Dispose();
          
            }
            catch (Exception e)
            {
                try
                {
                    fs.Dispose();
                }
                catch { }
                // If the write fails, the in-memory conf is kept; defaults are used only when
                // there is no conf at all.
                if (this.conf == null)
                {
                    initDefConf();
                }
                App.Debug("[WHITE]" + e.Message + "\n" + e.StackTrace + "\n");
            }
        }

        public void initDefConf()
        {
            FileStream fs = null;
            try
            {
                // conf is replaced before the file is touched, so the in-memory defaults remain
                // even when writing fails.
                this.conf = new Config();
                this.conf.initDef();
                fs = new FileStream(App.confPath, FileMode.Create, FileAccess.ReadWrite);
                JObject jsonObj = JObject.FromObject(this.conf);
                byte[] data = Encoding.UTF8.GetBytes(jsonObj.ToString());
                fs.Write(data, 0, data.Length);
                fs.Dispose();
            }
            catch (Exception)
            {
                try
                {
                    fs.Dispose();
                }
                catch { }
            }

        }



    }
}
