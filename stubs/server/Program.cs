// Stand-in server for the remote services the programs call: translation, punctuation, language detection and OCR,
// OAuth sign-in, token and profile, speech, OTA check and package download, feedback upload, training plans, skills and
// smart-home devices, analytics. It listens on 127.0.0.1 and answers in the JSON shapes the programs read.
// Bookkeeping is real (issued codes and tokens, one account per signing-in device, stored skills, feedback files, analytics log,
// OTA answers from the packages in <data>/ota); what no package can do is plain: the text is its own translation, its language is
// zh-Hans when it holds a CJK character and en otherwise, no OCR lines, a fixed recognition text.
// Usage: server <port> <data folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;

namespace StubServer
{
    public static partial class Program
    {
        static string data;
        static string root;
        static readonly object gate = new object();
        static readonly Dictionary<string, string> codes = new Dictionary<string, string>();   //授权码 → 登录设备

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            data = Path.GetFullPath(args.Length > 1 ? args[1] : "server-data");
            Directory.CreateDirectory(Path.Combine(data, "ota"));
            Directory.CreateDirectory(Path.Combine(data, "feedback"));
            root = "http://127.0.0.1:" + port;
            var listener = new HttpListener();
            listener.Prefixes.Add(root + "/");
            listener.Start();
            Console.WriteLine("stand-in server on " + root + ", data in " + data);
            while (true)
            {
                var ctx = listener.GetContext();
                System.Threading.ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        static void Serve(HttpListenerContext ctx)
        {
            try
            {
                Handle(ctx);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                try { Send(ctx, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); } catch { }
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string path = req.Url.AbsolutePath;
            var q = req.QueryString;
            byte[] raw;
            using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); raw = ms.ToArray(); }
            string body = Encoding.UTF8.GetString(raw);
            string auth = req.Headers["Authorization"] ?? q["Authorization"];
            Console.WriteLine(req.HttpMethod + " " + req.Url.PathAndQuery);

            if (path.EndsWith("/oauth2/auth/code"))
            {
                // 登录页：立即签发授权码并重定向到应用的回调地址；同一设备登录即同一帐号
                string code = NewId();
                lock (gate) codes.Add(code, q["device_id"] ?? "");
                ctx.Response.Redirect(q["redirect_uri"].TrimEnd('/') + "/?code=" + code + "&state=" + q["state"]);
                ctx.Response.Close();
            }
            else if (path.EndsWith("/oauth2/token"))
            {
                string code = Field(q, body, "code"), device = null, token = NewId();
                lock (gate)
                    if (code != null && codes.Remove(code, out device))
                        File.AppendAllLines(Path.Combine(data, "tokens.txt"), new[] { token + " " + Md5(Encoding.UTF8.GetBytes(device)) });
                if (device == null) { Json(ctx, 400, new JsonObject { ["error"] = "invalid_grant" }); return; }
                Json(ctx, 200, new JsonObject
                {
                    ["access_token"] = token,
                    ["app_id"] = Field(q, body, "client_id") ?? "",
                    ["scope_data"] = "1",
                    ["expires_in"] = 7776000,
                });
            }
            else if (path.EndsWith("/user/profile"))
            {
                string user = User(q["token"]);
                bool ok = user != null;
                Json(ctx, 200, new JsonObject
                {
                    ["result"] = ok ? "ok" : "error",
                    ["code"] = ok ? "0" : "401",
                    ["description"] = ok ? "" : "invalid token",
                    ["data"] = ok ? new JsonObject { ["miliaoNick"] = "用户" + user.Substring(0, 4), ["miliaoIcon"] = root + "/icon.png", ["unionId"] = user } : null,
                });
            }
            else if (path.EndsWith("/icon.png"))
                Send(ctx, 200, "image/png", Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
            else if (path.EndsWith("/nlp/translate/v1/h5web"))
            {
                string text = HttpUtility.HtmlEncode(q["text"] ?? "");
                Send(ctx, Known(auth) ? 200 : 401, "text/html; charset=utf-8",
                    Encoding.UTF8.GetBytes("<html><body><div id=\"root\"><div><p>" + text + "</p><span class=\"toTextCopy___2bkPn\"></span></div></div></body></html>"));
            }
            else if (path.EndsWith("/nlp/translate/v1/general") || path.EndsWith("/nlp/translate/v1/punctuate") || path.EndsWith("/nlp/translate/v1/language-detect"))
            {
                if (!Known(auth)) { Json(ctx, 200, Status("401", "unauthorized")); return; }
                string text = (string)JsonNode.Parse(body)?["text"] ?? "";
                var res = Status("200", "ok");
                res["data"] = new JsonObject { ["result"] = text, ["language"] = text.Any(c => c >= '\u2e80' && c <= '\u9fff') ? "zh-Hans" : "en", ["prob"] = 1.0 };
                Json(ctx, 200, res);
            }
            else if (path.EndsWith("/vision/ocr/v1/general"))
            {
                if (!Known(auth)) { Json(ctx, 200, Status("401", "unauthorized")); return; }
                var res = Status("200", "ok");
                res["data"] = new JsonObject { ["orientation"] = "0", ["regions"] = new JsonArray() };
                Json(ctx, 200, res);
            }
            else if (path.EndsWith("/api/appCheckFiles"))
                Json(ctx, 200, Ota(JsonNode.Parse(body)));
            else if (path.StartsWith("/ota/"))
            {
                string file = Path.Combine(data, "ota", Path.GetFileName(HttpUtility.UrlDecode(path.Substring(5))));
                if (File.Exists(file)) Send(ctx, 200, "application/octet-stream", File.ReadAllBytes(file));
                else Send(ctx, 404, "text/plain", new byte[0]);
            }
            else if (path.EndsWith("/api/feedback/mouse/upload"))
            {
                File.WriteAllBytes(Path.Combine(data, "feedback", DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + NewId().Substring(0, 6) + ".txt"), raw);
                Json(ctx, 200, new JsonObject { ["code"] = 10000, ["status"] = 1, ["result"] = "ok" });
            }
            else if (path.EndsWith("/skillsList") || path.Contains("/skills/") || path.EndsWith("/skills"))
                Skills(ctx, req.HttpMethod, path, q, body, auth);
            else if (path.EndsWith("/deviceList"))
                Json(ctx, 200, new JsonObject { ["status"] = new JsonObject { ["code"] = 0, ["name"] = "ok", ["type"] = "" }, ["devices"] = new JsonArray() });
            else if (path.EndsWith("/smartmiot/intention/device"))
            {
                // 一条意图（XaMiot_Device_Intention），应用补上 device_alias_name 等后存为 miotV2 动作
                var detail = JsonNode.Parse(q["contentDetail"] ?? "{}");
                Json(ctx, 200, new JsonObject { ["query"] = (string)detail["content"] ?? "", ["domain"] = "smartMiot", ["to_operate_alias_devices"] = new JsonArray(JsonNode.Parse(q["device"] ?? "{}")) });
            }
            else if (path.EndsWith("/track"))
            {
                string line = JsonNode.Parse(body).ToJsonString();
                lock (gate) File.AppendAllLines(Path.Combine(data, "track.log"), new[] { line });
                Json(ctx, 200, new JsonObject { ["code"] = 1 });
            }
            else if (!Speech(ctx, path, q, raw, auth))
                Send(ctx, 404, "text/plain", new byte[0]);
        }

        // ---------------- OTA ----------------
        // <data>/ota/<fileName>_<a.b.c.d>.<ext> (fileName as the app asks, e.g. Xiaoai_Mouse_PCapp_windows), and beside it an
        // optional <fileName>_<a.b.c.d>.html with the description.
        static JsonObject Ota(JsonNode query)
        {
            string name = (string)query["fileNames"]?[0] ?? "";
            string package = (string)query["appPackage"] ?? "";
            int have = (int?)query["appVersion"] ?? 0;
            bool app = package.EndsWith(".pcapp");
            var best = Directory.GetFiles(Path.Combine(data, "ota"), name + "_*")
                .Where(f => !f.EndsWith(".html"))
                .Select(f => new { f, v = Path.GetFileNameWithoutExtension(f).Substring(name.Length + 1) })
                .Where(x => Version(x.v, app) > have)
                .OrderByDescending(x => Version(x.v, app)).FirstOrDefault();
            var entry = new JsonObject();
            if (best != null)
            {
                string file = Path.GetFileName(best.f);
                string html = Path.ChangeExtension(best.f, ".html");
                entry["versionName"] = best.v;
                entry["url"] = root + "/ota/" + Uri.EscapeDataString(file);
                entry["fileMD5"] = Md5(File.ReadAllBytes(best.f));
                entry["fileName"] = file;
                entry["fileVersion"] = best.v;
                entry["filterReason"] = "";
                entry["versionDescribe"] = File.Exists(html) ? File.ReadAllText(html).Trim() : "<html><body><p>" + best.v + "</p></body></html>";
                entry["filterCode"] = "";
            }
            else
                entry["url"] = null;
            return new JsonObject { ["code"] = 0, ["data"] = new JsonArray(entry) };
        }

        // The app compares the 4th part for itself, and a*4096+b*256+c*16+d for the mouse and dongle (OtaQuery).
        static int Version(string v, bool app)
        {
            int[] p = v.Split('.').Select(int.Parse).ToArray();
            return app ? p[3] : p[0] * 4096 + p[1] * 256 + p[2] * 16 + p[3];
        }

        // ---------------- training plans ----------------
        static void Skills(HttpListenerContext ctx, string method, string path, System.Collections.Specialized.NameValueCollection q, string body, string auth)
        {
            // 保存读 Err{error{code,msg}}（msg 本身是 JSON），列表读 code，删除找 "code":0
            if (!Known(auth)) { Json(ctx, 200, new JsonObject { ["code"] = 401, ["message"] = "unauthorized", ["error"] = new JsonObject { ["code"] = 401, ["msg"] = "{\"message\":\"unauthorized\"}" } }); return; }
            string file = SkillsFile(User(auth));
            lock (gate)
            {
                var skills = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsArray() : new JsonArray();
                if (method == "GET")
                {
                    int last = int.TryParse(q["lastSkillId"], out int l) ? l : 0;
                    int limit = int.TryParse(q["limit"], out int m) && m > 0 ? m : int.MaxValue;
                    var page = skills.Where(s => int.Parse((string)s["id"]) > last).Take(limit).Select(s => s.DeepClone()).ToArray();
                    Json(ctx, 200, new JsonObject { ["code"] = 0, ["message"] = "ok", ["result"] = new JsonObject { ["count"] = page.Length, ["skills"] = new JsonArray(page) } });
                    return;
                }
                if (method == "DELETE")
                {
                    var ids = (q["sidList"] ?? "").Split(',');
                    foreach (var s in skills.Where(s => ids.Contains((string)s["id"])).ToList()) skills.Remove(s);
                    File.WriteAllText(file, skills.ToJsonString());
                    Send(ctx, 200, "application/json", Encoding.UTF8.GetBytes("{\"code\":0,\"message\":\"ok\"}"));
                    return;
                }
                // POST /skills/<sid>: data=<skill json>; an empty sid creates the skill
                var skill = JsonNode.Parse(HttpUtility.ParseQueryString(body)["data"]).AsObject();
                string sid = path.Substring(path.LastIndexOf('/') + 1);
                if (sid == "" || sid == "skills")
                {
                    sid = (skills.Select(s => int.Parse((string)s["id"])).DefaultIfEmpty(0).Max() + 1).ToString();
                    skills.Add(skill);
                }
                else
                {
                    var old = skills.FirstOrDefault(s => (string)s["id"] == sid);
                    if (old == null) { Json(ctx, 200, new JsonObject { ["error"] = new JsonObject { ["code"] = 404, ["msg"] = "{\"message\":\"skill not found\"}" } }); return; }
                    skills[skills.IndexOf(old)] = skill;
                }
                skill["id"] = sid;
                File.WriteAllText(file, skills.ToJsonString());
                Json(ctx, 200, new JsonObject { ["code"] = 0, ["message"] = "success", ["result"] = new JsonObject { ["id"] = sid } });
            }
        }

        static string SkillsFile(string user) => Path.Combine(data, "skills_" + user + ".json");

        // 问法是某条训练计划的触发语时，该计划要执行的动作（randomPick 时随机取一条），否则 null
        static List<JsonNode> Plan(string auth, string query)
        {
            string user = User(auth);
            if (user == null || query == null) return null;
            string file = SkillsFile(user);
            JsonNode skill;
            lock (gate)
                skill = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsArray().FirstOrDefault(s => s["trigger"]["items"].AsArray()
                    .Any(i => string.Equals((string)i["value"], query.Trim(), StringComparison.OrdinalIgnoreCase))) : null;
            if (skill == null) return null;
            var results = skill["results"].AsArray().ToList();
            return (string)skill["strategy"] == "randomPick" && results.Count > 1 ? new List<JsonNode> { results[new Random().Next(results.Count)] } : results;
        }

        // ---------------- helpers ----------------
        static bool Known(string auth) => User(auth) != null;

        // tokens.txt 每行 "token 帐号"；auth 含某个已签发的 token 时返回其帐号，否则 null
        static string User(string auth)
        {
            string file = Path.Combine(data, "tokens.txt");
            if (string.IsNullOrEmpty(auth)) return null;
            lock (gate)
                return File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split(' ')).FirstOrDefault(t => t.Length == 2 && auth.Contains(t[0]))?[1] : null;
        }

        static string Field(System.Collections.Specialized.NameValueCollection q, string body, string name)
        {
            if (q[name] != null) return q[name];
            if (body.TrimStart().StartsWith("{")) return (string)JsonNode.Parse(body)[name];
            return HttpUtility.ParseQueryString(body)[name];
        }

        static JsonObject Status(string code, string message)
        {
            return new JsonObject { ["status"] = new JsonObject { ["code"] = code, ["message"] = message, ["trace"] = new JsonObject { ["trace_id"] = NewId(), ["duration"] = 0 } } };
        }

        static string NewId() => Guid.NewGuid().ToString("N");

        static string Md5(byte[] b) => string.Concat(MD5.HashData(b).Select(x => x.ToString("x2")));

        static void Json(HttpListenerContext ctx, int status, JsonNode o) => Send(ctx, status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(o.ToJsonString()));

        static void Send(HttpListenerContext ctx, int status, string type, byte[] b)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = b.Length;
            ctx.Response.OutputStream.Write(b, 0, b.Length);
            ctx.Response.Close();
        }
    }
}
