/*
 * Defines the data shapes exchanged with the practice server and the static client that calls it.
 * Every call goes through Post, which form-encodes the fields, adds the app token header, sends a
 * POST with 12-second timeouts and parses the reply as a JSON object. The public methods then read
 * that object's ok, msg and data fields, each with its own handling of a missing or false ok.
 * Licence endpoints always use the fixed portal address, while the others follow BaseUrl, which a
 * settings value can override. Why turns whatever these calls throw into a user-facing
 * explanation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObdeLor.OfficeTrainer
{
    public class ExerciseInfo
    {
        public int id;
        public string type;
        public string title;
        public bool is_free;
        public string exam;       // exam/syllabus (code@version)
        public string exam_logo;  // exam logo (png URL)
        public List<string> paragraphs = new List<string>();
        public List<QuestionSpec> questions = new List<QuestionSpec>();

        // Server se nahi aata (JSON me ignore hota hai).
        [Newtonsoft.Json.JsonIgnore]
        internal Dictionary<int, int[]> Origins;

        // null/khaali paragraphs ya questions = content abhi nahi aaya.
        public bool HasContent {
            // Both lists must be non-null and non-empty; an exercise with paragraphs but zero
            // questions still counts as having no content.
            get { return paragraphs != null && paragraphs.Count > 0 && questions != null && questions.Count > 0; }
        }
    }

    /// <summary>
    /// Field names must match the server's JSON keys, because Json.NET binds them by name in
    /// ToObject.
    /// </summary>
    public class QuestionSpec
    {
        public int q_no;
        public string text;
        public string check_type;
        public int para_no;
        public string phrase;
        public string value1;
        public string solution;
    }

    /// <summary>
    /// Shape of the data field returned by questions.php, holding the same paragraph and question
    /// lists as ExerciseInfo without the listing details.
    /// </summary>
    public class ExercisePack
    {
        public List<string> paragraphs = new List<string>();
        public List<QuestionSpec> questions = new List<QuestionSpec>();
    }

    /// <summary>
    /// Serialised as-is into the signed local licence file. expires stays a string and is parsed
    /// later. checkedAt records when the server last confirmed the licence and drives the seven-day
    /// offline window in Licensing.LocalValid.
    /// </summary>
    public class LicenseState
    {
        public bool active;
        public string plan;
        public string key;
        public string expires;
        public DateTime checkedAt;
    }

    public static class Api
    {
        // portal का अपना पता; licence (status.php, activate.php) हमेशा यहीं जाता है
        const string PortalUrl = "https://practice-portal.example/office/api";
        // settings.txt की "server=" line हो तो वही, नहीं तो portal का अपना पता
        public static string BaseUrl { get { return AppSettings.Server ?? PortalUrl; } }
        /// <summary>
        /// Sent as the X-App-Token header on every request made through Post.
        /// </summary>
        public const string AppToken = "<APP-TOKEN>";
        public const string BuyUrl = "https://practice-portal.example/office/buy.php";
        public const string HelpUrl = "https://practice-portal.example/office/help.php";
        public const string GuideUrl = "https://practice-portal.example/office/guide.php";

        // TLS 1.1 + 1.2 force — ek hi baar set hota hai.
        static bool _tlsSet;
        /// <summary>
        /// The flag is set before the assignment, so if the platform rejects these protocol values
        /// the attempt is not repeated on later calls.
        /// </summary>
        static void EnsureTls()
        {
            if (_tlsSet) return; _tlsSet = true;
            // Replaces the process-wide protocol set rather than adding to it, so it affects every
            // ServicePointManager-based connection in the process.
            try { ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12; } catch { }
        }

        internal static JObject Post(string endpoint, Dictionary<string, string> form)
        {
            EnsureTls();
            // Builds the urlencoded body, escaping each key and value and sending null values as
            // empty, e.g. key='AB CD' becomes 'key=AB%20CD'.
            var sb = new StringBuilder();
            foreach (var kv in form)
            {
                if (sb.Length > 0) sb.Append('&');
                sb.Append(Uri.EscapeDataString(kv.Key)).Append('=').Append(Uri.EscapeDataString(kv.Value ?? ""));
            }
            byte[] data = Encoding.UTF8.GetBytes(sb.ToString());
            // Licence endpoints ignore the configurable server, so a settings entry cannot
            // redirect activation or status checks.
            bool licence = endpoint == "status.php" || endpoint == "activate.php";   // setting licence तय न करे
            var req = W7Request.Create((licence ? PortalUrl : Api.BaseUrl) + "/" + endpoint);
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            // Uses the UTF-8 byte count, which is larger than the character count when values
            // contain non-ASCII text.
            req.ContentLength = data.Length;
            // Timeout limits waiting for the response and ReadWriteTimeout limits stream reads and
            // writes. The 12 seconds here is the figure Why quotes in its timeout message.
            req.Timeout = 12000;
            req.ReadWriteTimeout = 12000;
            req.UserAgent = "ObdeLor";
            req.Headers.Add("X-App-Token", AppToken);
            // The body is written and its stream closed before the response is requested.
            using (var rs = req.GetRequestStream()) rs.Write(data, 0, data.Length);
            using (var resp = (HttpWebResponse)req.GetResponse())
            using (var sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
            {
                string json = sr.ReadToEnd();
                // A non-JSON reply such as an HTML error page makes Parse throw a
                // JsonReaderException, a JsonException that Why reports as a server-side fault.
                return JObject.Parse(json);
            }
        }

        // Hindi/English error dikhane ke liye (user ko asli wajah pata chale ki internet kahan ruka hai)
        public static string Why(Exception ex)
        {
            // The whole method is wrapped so building the message cannot throw; if it does, the
            // bare exception message is returned instead.
            try
            {
                while (ex is AggregateException && ex.InnerException != null) ex = ex.InnerException;
                // Internet/server theek hai par jawab galat format ka — JSON me parse nahi hua.
                // Ye server-side wajah hai, "internet nahi hai" nahi.
                if (ex is Newtonsoft.Json.JsonException)
                    return "Internet ठीक है, पर server का जवाब सही format (JSON) में नहीं आया — server की PHP file में error है।\n(cPanel में office/api folder की error_log देखें।)";
                // These come from replies that parsed but lack expected fields. For example, a
                // missing data token is null and the next access throws NullReferenceException,
                // and casting a missing ok token to bool ends in an ArgumentException.
                if (ex is NullReferenceException || ex is InvalidCastException || ex is ArgumentException)
                    return "Internet ठीक है, पर server का जवाब अधूरा था — server की PHP file ठीक से नहीं चली।";
                var wex = ex as WebException;
                if (wex != null)
                {
                    switch (wex.Status)
                    {
                        case WebExceptionStatus.NameResolutionFailure:
                            return "practice-portal.example नहीं मिला — internet बंद है या DNS की दिक्कत है।";
                        case WebExceptionStatus.Timeout:
                            return "Server ने 12 second में जवाब नहीं दिया — internet बहुत धीमा है या server busy है।";
                        case WebExceptionStatus.ConnectFailure:
                            return "Server तक connection नहीं बना — internet, firewall या antivirus इसे रोक रहा है।\n(" + wex.Message + ")";
                        case WebExceptionStatus.TrustFailure:
                        case WebExceptionStatus.SecureChannelFailure:
                            return "Secure (HTTPS) connection नहीं बना — computer की DATE / TIME गलत है, या antivirus HTTPS scan कर रहा है।\nDate-time सही करके दोबारा try करें।";
                        case WebExceptionStatus.ProtocolError: {
                            // (403) Forbidden → server ka ModSecurity WAF; (500) → PHP ka apna error.
                            // Dono alag hain. Body me server ka "Error:..." hota hai → vahi dikhao.
                            var m = System.Text.RegularExpressions.Regex.Match(wex.Message ?? "", @"\((\d{3})\)");
                            // The status number is taken from the exception message, where it
                            // appears in parentheses, e.g. '(403) Forbidden' gives 403; with no
                            // match the code is '?'.
                            string code = m.Success ? m.Groups[1].Value : "?";
                            string body = "";
                            // Reading the error body is best effort; any failure leaves it empty
                            // and only the code is reported.
                            try {
                                if (wex.Response != null) {
                                    using (var sr = new StreamReader(wex.Response.GetResponseStream(), Encoding.UTF8))
                                        body = sr.ReadToEnd();
                                }
                            } catch {}
                            // Tags become spaces and whitespace runs collapse, turning an HTML
                            // error page into one line, e.g. '<h1>Error: db</h1>' becomes 'Error:
                            // db'; text over 160 characters is cut and ends with an ellipsis.
                            body = System.Text.RegularExpressions.Regex.Replace(body ?? "", "<[^>]+>", " ");
                            body = System.Text.RegularExpressions.Regex.Replace(body, @"\s+", " ").Trim();
                            if (body.Length > 160) body = body.Substring(0, 160) + "…";
                            // Known codes map to specific causes; any other code, including '?',
                            // gets a generic line that still shows it.
                            string what = code == "500" ? "server की PHP file में error (500)"
                                        : (code == "403" || code == "406") ? "server के firewall (ModSecurity) ने request रोक दी (" + code + ")"
                                        : code == "404" ? "server पर file नहीं मिली (404)"
                                        : code == "401" ? "App token server से match नहीं हुआ (401)"
                                        : (code == "503" || code == "508") ? "server busy है / limit पूरी (" + code + ")"
                                        : "server ने error " + code + " दिया";
                            return "Internet ठीक है, पर " + what + "।" + (body.Length > 0 ? "\nServer: " + body : "");
                        }
                        default:
                            return "Network की गलती: " + wex.Status + " — " + wex.Message;
                    }
                }
                // Exceptions not recognised above are shown with their type name so the kind of
                // failure stays visible.
                return ex.GetType().Name + ": " + ex.Message;
            }
            catch { return ex != null ? ex.Message : ""; }
        }

        /// <summary>
        /// The ok flag is not checked here. If a reply has no data, the ToObject call on the
        /// missing token throws NullReferenceException, which Why reports as an incomplete reply.
        /// </summary>
        public static List<ExerciseInfo> GetExercises(string productId)
        {
            var j = Post("exercises.php", new Dictionary<string, string> { ["product_id"] = productId });
            return j["data"].ToObject<List<ExerciseInfo>>();
        }

        /// <summary>
        /// Same result shape as GetExercises, but posts to sync.php with the extra ppt=1 field.
        /// </summary>
        public static List<ExerciseInfo> Sync(string productId)
        {
            var j = Post("sync.php", new Dictionary<string, string> { ["product_id"] = productId, ["ppt"] = "1" });
            return j["data"].ToObject<List<ExerciseInfo>>();
        }

        public static ExercisePack GetQuestions(int exerciseId, string productId, out string error)
        {
            error = null;
            var j = Post("questions.php", new Dictionary<string, string>
            {
                ["exercise_id"] = exerciseId.ToString(),
                ["product_id"] = productId
            });
            // A false ok returns null with the server's message in error; exceptions from Post are
            // not caught and reach the caller.
            if (!(bool)j["ok"]) { error = (string)j["msg"]; return null; }
            return j["data"].ToObject<ExercisePack>();
        }

        public static bool Activate(string key, string productId, out string msg, out LicenseState lic)
        {
            lic = null;
            var j = Post("activate.php", new Dictionary<string, string> { ["key"] = key, ["product_id"] = productId });
            // msg is read before ok is checked, so the server's text reaches the caller on both
            // success and failure.
            msg = (string)j["msg"];
            if (!(bool)j["ok"]) return false;
            // The licence takes plan and expires from data, the key the user entered, and
            // checkedAt from the local clock.
            lic = new LicenseState {
                active = true,
                plan = (string)j["data"]["plan"],
                key = key,
                expires = (string)j["data"]["expires"],
                checkedAt = DateTime.Now
            };
            return true;
        }

        // Exam list — product ke exams. ok false ya data/exams na ho to null.
        public static List<ExamInfo> Exams(string productId)
        {
            var j = Post("exams.php", new Dictionary<string, string> { ["product_id"] = productId, ["ppt"] = "1" });
            // A missing ok is treated as failure and returns null instead of throwing, unlike the
            // other calls.
            if (j["ok"] == null || !(bool)j["ok"]) return null;
            var list = j["data"] == null ? null : j["data"]["exams"];
            return list == null ? null : list.ToObject<List<ExamInfo>>();
        }

        public static LicenseState Status(string productId)
        {
            var j = Post("status.php", new Dictionary<string, string> { ["product_id"] = productId });
            // A false ok gives an inactive state stamped with the current time rather than null;
            // network and parse errors still propagate from Post.
            if (!(bool)j["ok"]) return new LicenseState { active = false, checkedAt = DateTime.Now };
            return new LicenseState {
                active = true,
                plan = (string)j["data"]["plan"],
                key = (string)j["data"]["key"],
                expires = (string)j["data"]["expires"],
                checkedAt = DateTime.Now
            };
        }
    }
}
