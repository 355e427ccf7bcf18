// Stand-in for the ObdeLor portal (the office/api/*.php server the program talks to), for machines
// where the real portal cannot be reached. A small HttpListener program on 127.0.0.1 that answers
// every endpoint the program calls, from the JSON files in data/ and its own stored state
// (state.json): content (sync, exams, exercises, questions, selftest), live tests (list, register
// with a roll it allots, submit with the rank it computes, past attempts) and the update offer with
// its installer file. It answers no licence endpoint (status.php, activate.php: the program sends
// those to the real portal only), makes no key and unlocks nothing: paid exercises stay
// placeholders without content.
//
//   mono PortalStandIn.exe <port> [state folder]      (default state folder: state/ beside the exe)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObdeLor.PortalStandIn
{
    public sealed class Portal : IDisposable
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: mono PortalStandIn.exe <port> [state folder]");
                return 2;
            }
            string here = Path.GetDirectoryName(typeof(Portal).Assembly.Location);
            using (var p = new Portal(port, Path.Combine(here, "data"), args.Length > 1 ? args[1] : Path.Combine(here, "state")))
            {
                p.Start();
                Console.WriteLine("portal stand-in on http://127.0.0.1:" + port + "/office/api (Ctrl+C to stop)");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        readonly int _port;
        readonly string _data, _stateFile;
        readonly object _lk = new object();
        HttpListener _http;
        JObject _state;

        public Portal(int port, string dataDir, string stateDir)
        {
            _port = port;
            _data = dataDir;
            Directory.CreateDirectory(stateDir);
            _stateFile = Path.Combine(stateDir, "state.json");
        }

        public void Start()
        {
            lock (_lk)
                _state = File.Exists(_stateFile) ? JObject.Parse(File.ReadAllText(_stateFile)) : new JObject();
            _http = new HttpListener();
            _http.Prefixes.Add("http://127.0.0.1:" + _port + "/");
            _http.Start();
            var l = _http;
            new Thread(() => Loop(l)) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            try { if (_http != null) _http.Close(); } catch { }
            _http = null;
        }

        void Loop(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext c;
                try { c = l.GetContext(); } catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(c));
            }
        }

        void Serve(HttpListenerContext c)
        {
            try
            {
                string ep = c.Request.Url.AbsolutePath;
                ep = ep.Substring(ep.LastIndexOf('/') + 1);
                if (ep == "update_file.php") { UpdateFile(c); return; }
                string body;
                using (var sr = new StreamReader(c.Request.InputStream, Encoding.UTF8)) body = sr.ReadToEnd();
                var form = Form(body + "&" + c.Request.Url.Query.TrimStart('?'));
                JObject reply = Reply(ep, form, c.Request.Url);
                if (reply == null) { Send(c, 404, "text/plain", Encoding.UTF8.GetBytes("Not Found: " + ep)); return; }
                Send(c, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(reply.ToString(Formatting.None)));
            }
            catch (Exception e)
            {
                try { Send(c, 500, "text/plain", Encoding.UTF8.GetBytes("Error: " + e.Message)); } catch { }
            }
        }

        static void Send(HttpListenerContext c, int status, string type, byte[] b)
        {
            c.Response.StatusCode = status;
            c.Response.ContentType = type;
            c.Response.ContentLength64 = b.Length;
            c.Response.OutputStream.Write(b, 0, b.Length);
            c.Response.OutputStream.Close();
        }

        static Dictionary<string, string> Form(string s)
        {
            var d = new Dictionary<string, string>();
            foreach (string kv in s.Split('&'))
            {
                if (kv == "") continue;
                int eq = kv.IndexOf('=');
                string k = Uri.UnescapeDataString((eq < 0 ? kv : kv.Substring(0, eq)).Replace('+', ' '));
                if (!d.ContainsKey(k)) d[k] = eq < 0 ? "" : Uri.UnescapeDataString(kv.Substring(eq + 1).Replace('+', ' '));
            }
            return d;
        }

        static string Get(Dictionary<string, string> f, string k) { string v; return f.TryGetValue(k, out v) ? v : ""; }
        static int Int(Dictionary<string, string> f, string k) { int v; int.TryParse(Get(f, k), out v); return v; }
        static double Num(Dictionary<string, string> f, string k)
        { double v; double.TryParse(Get(f, k), NumberStyles.Float, CultureInfo.InvariantCulture, out v); return v; }

        static JObject Ok(JToken data) { return new JObject { ["ok"] = true, ["msg"] = "", ["data"] = data }; }
        static JObject No(string msg) { return new JObject { ["ok"] = false, ["msg"] = msg }; }

        JArray Data(string name) { return JArray.Parse(File.ReadAllText(Path.Combine(_data, name))); }
        JObject DataObj(string name) { return JObject.Parse(File.ReadAllText(Path.Combine(_data, name))); }

        // Paid exercises are placeholders: content only for free ones (nothing here unlocks them).
        static JObject Public(JObject ex)
        {
            var o = (JObject)ex.DeepClone();
            if (!(bool?)o["is_free"] ?? true) { o["paragraphs"] = new JArray(); o["questions"] = new JArray(); }
            return o;
        }

        JObject Reply(string ep, Dictionary<string, string> f, Uri url)
        {
            switch (ep)
            {
                case "sync.php":
                case "exercises.php":
                {
                    bool ppt = Get(f, "ppt") == "1";
                    var list = new JArray();
                    foreach (JObject ex in Data("exercises.json"))
                        if (ppt || (string)ex["type"] != "ppt") list.Add(Public(ex));
                    return Ok(list);
                }
                case "questions.php":
                {
                    JObject ex = Exercise(Int(f, "exercise_id"));
                    if (ex == null) return No("exercise नहीं मिली");
                    if (!((bool?)ex["is_free"] ?? false)) return No("यह exercise paid है — पहले Activate करें।");
                    return Ok(new JObject { ["paragraphs"] = ex["paragraphs"], ["questions"] = ex["questions"] });
                }
                case "exams.php":
                    return Ok(new JObject { ["exams"] = Exams(Get(f, "ppt") == "1") });
                case "selftest.php":
                    return SelfTest(f);
                case "live_tests.php":
                {
                    var tests = new JArray();
                    foreach (JObject t in Data("live_tests.json"))
                        if ((bool?)t["published"] ?? false) tests.Add(WithParts(t));
                    return Ok(new JObject { ["tests"] = tests });
                }
                case "live_register.php": return Register(f);
                case "live_submit.php": return Submit(f);
                case "live_attempts.php": return Attempts(f);
                case "update.php": return Update(f, url);
            }
            return null;
        }

        JObject Exercise(int id)
        {
            foreach (JObject ex in Data("exercises.json")) if ((int)ex["id"] == id) return ex;
            return null;
        }

        // counts per type come from each exam's ids; without ppt=1 the PowerPoint rules are left out
        JArray Exams(bool ppt)
        {
            var types = Data("exercises.json").ToDictionary(e => (int)e["id"], e => (string)e["type"]);
            var exams = Data("exams.json");
            foreach (JObject e in exams)
            {
                var counts = new JObject();
                foreach (int id in e["ids"].Values<int>())
                {
                    string t;
                    if (types.TryGetValue(id, out t)) counts[t] = ((int?)counts[t] ?? 0) + 1;
                }
                e["counts"] = counts;
                if (!ppt) e["ppt"] = null;
            }
            return exams;
        }

        // q = "102-111" (id range), "105" (one id) or words of the title; empty = all of that type
        JObject SelfTest(Dictionary<string, string> f)
        {
            if (Get(f, "password") != (string)DataObj("selftest.json")["password"]) return No("Password गलत है।");
            string type = Get(f, "type"), q = Get(f, "q").Trim();
            Match m = Regex.Match(q, @"^(\d+)\s*(?:-\s*(\d+))?$");
            int lo = m.Success ? int.Parse(m.Groups[1].Value) : 0;
            int hi = m.Success && m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : lo;
            var list = new JArray();
            foreach (JObject ex in Data("exercises.json"))
            {
                if ((string)ex["type"] != type) continue;
                int id = (int)ex["id"];
                bool hit = q == "" || (m.Success ? id >= lo && id <= hi
                    : ((string)ex["title"] ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0);
                if (hit) list.Add(Public(ex));
            }
            if (list.Count == 0) return No("\"" + q + "\" से कोई " + type + " exercise नहीं मिली।");
            return Ok(list);
        }

        // a live test with the content of its parts (the program keeps it for an offline start)
        JObject WithParts(JObject t)
        {
            var o = new JObject();
            foreach (var p in t.Properties())
                if (p.Name != "parts" && p.Name != "published") o[p.Name] = p.Value.DeepClone();
            var parts = t["parts"] as JObject;
            if (parts != null)
                foreach (var p in parts.Properties())
                {
                    JObject ex = Exercise((int)p.Value);
                    if (ex != null && ((bool?)ex["is_free"] ?? false)) o[p.Name] = Public(ex);
                }
            return o;
        }

        JObject LiveTest(int id)
        {
            foreach (JObject t in Data("live_tests.json"))
                if ((int)t["id"] == id && ((bool?)t["published"] ?? false)) return t;
            return null;
        }

        JArray AttemptList()
        {
            if (_state["attempts"] == null) _state["attempts"] = new JArray();
            return (JArray)_state["attempts"];
        }

        int Next(string key)
        {
            int n = ((int?)_state[key] ?? 0) + 1;
            _state[key] = n;
            return n;
        }

        void Save() { File.WriteAllText(_stateFile, _state.ToString()); }

        JObject Register(Dictionary<string, string> f)
        {
            int testId = Int(f, "test_id");
            JObject t = LiveTest(testId);
            if (t == null) return No("यह Live Test अभी खुला नहीं है।");
            string name = Get(f, "name").Trim();
            if (name.Length < 2) return No("नाम कम से कम 2 अक्षर का हो।");
            lock (_lk)
            {
                int id = Next("next_attempt");
                string roll = "L" + testId.ToString("00") + Next("roll_" + testId).ToString("0000");
                AttemptList().Add(new JObject
                {
                    ["id"] = id, ["test"] = testId, ["roll"] = roll, ["name"] = name,
                    ["product_id"] = Get(f, "product_id"), ["submitted"] = false
                });
                Save();
                JObject d = WithParts(t);
                d["roll"] = roll;
                d["attempt_id"] = id;
                return Ok(d);
            }
        }

        JObject Submit(Dictionary<string, string> f)
        {
            int testId = Int(f, "test_id"), attemptId = Int(f, "attempt_id");
            string roll = Get(f, "roll").Trim();
            if (LiveTest(testId) == null) return No("यह Live Test नहीं मिला।");
            lock (_lk)
            {
                JObject a;
                if (attemptId > 0)
                {
                    a = AttemptList().OfType<JObject>().FirstOrDefault(x => (int)x["id"] == attemptId && (int)x["test"] == testId);
                    if (a == null || !string.Equals((string)a["roll"], roll, StringComparison.OrdinalIgnoreCase))
                        return No("यह attempt / roll number server पर नहीं मिला।");
                    if ((bool)a["submitted"]) return Ok(new JObject { ["rank"] = Rank(a), ["attempt_id"] = attemptId });
                }
                else
                {
                    // an offline start: the attempt id is allotted now, the roll stays the PC's own
                    if (roll == "") return No("Roll number नहीं है।");
                    a = new JObject { ["id"] = Next("next_attempt"), ["test"] = testId, ["roll"] = roll, ["product_id"] = Get(f, "product_id") };
                    AttemptList().Add(a);
                }
                double total = 0;
                foreach (string k in new[] { "hi", "en", "word", "excel", "ppt" }) { a[k] = Num(f, k); total += Num(f, k); }
                foreach (string k in new[] { "wpm_hi", "wpm_en", "acc_hi", "acc_en" }) a[k] = Num(f, k);
                a["name"] = Get(f, "name");
                a["total"] = total;
                a["submitted"] = true;
                a["at"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                Save();
                return Ok(new JObject { ["rank"] = Rank(a), ["attempt_id"] = (int)a["id"], ["total"] = total });
            }
        }

        // 1 + the submitted attempts of the same test with a higher total (equal totals share a rank)
        int Rank(JObject a)
        {
            double mine = (double)a["total"];
            return 1 + AttemptList().OfType<JObject>().Count(x => (int)x["test"] == (int)a["test"]
                && ((bool?)x["submitted"] ?? false) && (double)x["total"] > mine);
        }

        JObject Attempts(Dictionary<string, string> f)
        {
            int testId = Int(f, "test_id");
            string pid = Get(f, "product_id");
            lock (_lk)
            {
                var list = new JArray();
                foreach (JObject a in AttemptList().OfType<JObject>())
                    if ((int)a["test"] == testId && (bool)a["submitted"] && (string)a["product_id"] == pid)
                        list.Add(new JObject { ["id"] = a["id"], ["roll"] = a["roll"], ["rank"] = Rank(a) });
                return Ok(new JObject { ["attempts"] = list });
            }
        }

        // the offer from update.json; mandatory when the caller's version is below min_version
        JObject Update(Dictionary<string, string> f, Uri url)
        {
            JObject u = DataObj("update.json");
            byte[] file = File.ReadAllBytes(Path.Combine(_data, (string)u["file"]));
            string hash;
            using (var sha = SHA256.Create()) hash = BitConverter.ToString(sha.ComputeHash(file)).Replace("-", "").ToLowerInvariant();
            string path = url.AbsolutePath;
            return Ok(new JObject
            {
                ["version"] = u["version"],
                ["mandatory"] = Older(Get(f, "version"), (string)u["min_version"]),
                ["notes"] = u["notes"],
                ["size"] = file.Length,
                ["url"] = url.GetLeftPart(UriPartial.Authority) + path.Substring(0, path.LastIndexOf('/') + 1) + "update_file.php",
                ["sha256"] = hash
            });
        }

        static bool Older(string a, string b)
        {
            string[] x = (a ?? "").Split('.'), y = (b ?? "").Split('.');
            for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
            {
                int p, q;
                int.TryParse(i < x.Length ? x[i] : "0", out p);
                int.TryParse(i < y.Length ? y[i] : "0", out q);
                if (p != q) return p < q;
            }
            return false;
        }

        void UpdateFile(HttpListenerContext c)
        {
            JObject u = DataObj("update.json");
            Send(c, 200, "application/octet-stream", File.ReadAllBytes(Path.Combine(_data, (string)u["file"])));
        }
    }
}
