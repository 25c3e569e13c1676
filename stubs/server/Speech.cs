// Stand-in for the speech service (App.speechUrl): recognition, text query, synthesis.
// Plain: every utterance that carried audio is recognised as one fixed text, an answer repeats the query,
// a stored training plan's trigger phrase gets that plan's replies and local actions (Execute),
// and synthesis returns silent MP3 frames whose length follows the text.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace StubServer
{
    public static partial class Program
    {
        const string heard = "今天天气怎么样";
        static readonly Dictionary<string, long> dialogs = new Dictionary<string, long>();

        static bool Speech(HttpListenerContext ctx, string path, NameValueCollection q, byte[] raw, string auth)
        {
            bool asr = path.EndsWith("/asr"), nlp = path.EndsWith("/nlp"), tts = path.EndsWith("/tts");
            if (!asr && !nlp && !tts) return false;
            if (!Known(auth)) { Json(ctx, 401, new JsonObject { ["code"] = 401, ["message"] = "unauthorized" }); return true; }
            if (tts)
            {
                string text = (string)JsonNode.Parse(Encoding.UTF8.GetString(raw))["text"] ?? "";
                Send(ctx, 200, "audio/mpeg", Silence(text.Length * 8 + 4));
                return true;
            }
            var messages = new JsonArray();
            if (nlp)
            {
                var query = JsonNode.Parse(Encoding.UTF8.GetString(raw));
                Answer(messages, (string)query["dialog_id"], (string)query["query"], auth);
            }
            else
            {
                string id = q["dialog_id"] ?? "";
                long total;
                lock (gate)
                {
                    dialogs.TryGetValue(id, out total);
                    total += raw.Length;
                    if (q["end"] == "1") dialogs.Remove(id); else dialogs[id] = total;
                }
                if (q["end"] != "1")
                {
                    if (raw.Length > 0) messages.Add(Recognized(id, false));
                }
                else if (total == 0)
                {
                    Json(ctx, 200, new JsonObject { ["code"] = 50010004, ["message"] = "no speech heard", ["messages"] = new JsonArray() });
                    return true;
                }
                else
                {
                    messages.Add(Recognized(id, true));
                    // The query answered in skill mode is always the fixed heard text, so a stored
                    // plan fires only when one of its trigger phrases equals that text, ignoring
                    // case. A real recognizer would pass on what was actually said.
                    if (q["mode"] == "skill") Answer(messages, id, heard, auth);
                }
            }
            Json(ctx, 200, new JsonObject { ["code"] = 0, ["message"] = "ok", ["messages"] = messages });
            return true;
        }

        static JsonObject Recognized(string dialog, bool final)
        {
            return Message(dialog, "SpeechRecognizer", "RecognizeResult",
                new JsonObject { ["is_final"] = final, ["results"] = new JsonArray(new JsonObject { ["text"] = heard }) });
        }

        // 训练计划的触发语：回复文字，本地动作以 Personalize.Execute 的 cmds 交给应用（智能家居由云端执行，这里没有设备）
        static void Answer(JsonArray messages, string dialog, string query, string auth)
        {
            messages.Add(Message(dialog, "Nlp", "StartAnswer", new JsonObject()));
            var plan = Plan(auth, query);
            var cmds = new JsonArray();
            foreach (var r in plan ?? new List<JsonNode> { new JsonObject { ["type"] = "text", ["value"] = query } })
            {
                if ((string)r["type"] == "localexec")
                    cmds.Add(new JsonObject { ["cmd"] = (string)r["value"], ["type"] = "localexec" });
                else if ((string)r["type"] == "text")
                {
                    messages.Add(Message(dialog, "Template", "Toast", new JsonObject { ["text"] = (string)r["value"] }));
                    messages.Add(Message(dialog, "SpeechSynthesizer", "Speak", new JsonObject { ["text"] = (string)r["value"] }));
                }
            }
            if (cmds.Count > 0)
                messages.Add(Message(dialog, "Personalize", "Execute", new JsonObject { ["cmds"] = cmds }));
            messages.Add(Message(dialog, "Dialog", "Finish", new JsonObject()));
        }

        static JsonObject Message(string dialog, string ns, string name, JsonObject payload)
        {
            return new JsonObject
            {
                ["header"] = new JsonObject { ["ns"] = ns, ["name"] = name, ["dialog_id"] = dialog, ["id"] = NewId() },
                ["payload"] = payload,
            };
        }

        // MPEG-1 Layer III, 128 kbit/s, 44.1 kHz, mono: 417-byte frames whose zero side info decodes as silence
        static byte[] Silence(int frames)
        {
            byte[] b = new byte[frames * 417];
            for (int i = 0; i < b.Length; i += 417)
            {
                b[i] = 0xFF; b[i + 1] = 0xFB; b[i + 2] = 0x90; b[i + 3] = 0xC0;
            }
            return b;
        }
    }
}
