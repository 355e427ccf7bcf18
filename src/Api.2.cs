/*
 * Every server call goes through Post, which form-encodes the parameters, sends them over HTTPS
 * with an app-token header and 12-second timeouts, and parses the reply as one JSON object. The
 * public wrappers map that object's "data" part onto plain classes whose lowercase field names
 * match the JSON keys. Most of them also read an "ok" flag first. Exceptions from Post and from
 * reading the reply pass to the caller, and Why converts any such exception into a user-facing
 * explanation.
 */
using System;
using System.Collections.Generic;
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
        public string exam;
        public string exam_logo;
        public List<string> paragraphs = new List<string>();
        public List<QuestionSpec> questions = new List<QuestionSpec>();
        /// <summary>
        /// Excluded from JSON, so this map does not survive the cache round trip through
        /// Licensing.SaveExercises and LoadExercises.
        /// </summary>
        [JsonIgnore]
        internal Dictionary<int, int[]> Origins;
        /// <summary>
        /// Needs both lists non-null and non-empty; an exercise with paragraphs but no questions,
        /// or the reverse, counts as having no content.
        /// </summary>
        public bool HasContent { get { return paragraphs != null && paragraphs.Count > 0 && questions != null && questions.Count > 0; } }
    }

    public class QuestionSpec
    {
        public int q_no;
        public string text;
        public string check_type;
        public int para_no;
        public string phrase;
        public string value1;
    }

    public class ExercisePack
    {
        public List<string> paragraphs = new List<string>();
        public List<QuestionSpec> questions = new List<QuestionSpec>();
    }

    public class LicenseState
    {
        public bool active;
        public string plan;
        public string key;
        public string expires;
        /// <summary>
        /// Set from the local clock when the server answers; Licensing.LocalValid measures its
        /// 7-day offline window from this value.
        /// </summary>
        public DateTime checkedAt;
    }

    public static class Api
    {
        public const string BaseUrl  = "https://trainer-portal.example/office/api";
        public const string AppToken = "APP-TOKEN-PLACEHOLDER"; // must match server config
        public const string BuyUrl   = "https://trainer-portal.example/office/buy.php";
        public const string HelpUrl  = "https://trainer-portal.example/office/help.php";
        public const string GuideUrl = "https://trainer-portal.example/office/guide.php";

        /// <summary>
        /// The flag is set before the assignment, so the protocol change is tried at most once per
        /// process even if it throws.
        /// </summary>
        static bool _tlsSet = false;
        static void EnsureTls()
        {
            if (_tlsSet) return;
            _tlsSet = true;
            // This is a process-wide setting that limits later requests to TLS 1.1 and 1.2; a
            // failure is ignored and the default set stays.
            try { System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12; } catch { }
        }

        static JObject Post(string endpoint, Dictionary<string, string> form)
        {
            EnsureTls();
            var sb = new System.Text.StringBuilder();
            foreach (var kv in form)
            {
                if (sb.Length > 0) sb.Append('&');
                // Keys and values are percent-escaped and a null value is sent as empty, so {
                // product_id: "A1B2-C3D4-E5F6" } becomes "product_id=A1B2-C3D4-E5F6".
                sb.Append(Uri.EscapeDataString(kv.Key)).Append('=').Append(Uri.EscapeDataString(kv.Value ?? ""));
            }
            var data = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
            var req = W7Request.Create(BaseUrl + "/" + endpoint);
            req.Method      = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            // The length is the UTF-8 byte count, not the string length, and it must be set before
            // the request stream is opened.
            req.ContentLength = data.Length;
            req.Timeout     = 12000;
            req.ReadWriteTimeout = 12000;
            req.UserAgent   = "ObdeLor";
            req.Headers.Add("X-App-Token", AppToken);
            // The body has to be written and its stream closed before GetResponse sends the
            // request.
            using (var s = req.GetRequestStream()) s.Write(data, 0, data.Length);
            using (var resp = req.GetResponse())
            using (var sr = new System.IO.StreamReader(resp.GetResponseStream(), System.Text.Encoding.UTF8))
            {
                string body = sr.ReadToEnd();
                // A reply that is not JSON, such as an HTML error page, makes Parse throw a
                // JsonException, which Why reports as a server format fault.
                return JObject.Parse(body);
            }
        }

        // कारण नाम + उपाय, error MessageBox के लिए
        public static string Why(Exception ex)
        {
            // The outer try keeps Why itself from throwing while it builds a message; on any
            // failure it falls back to the raw exception message.
            try
            {
                while (ex is AggregateException && ex.InnerException != null) ex = ex.InnerException;
                if (ex is JsonException)
                    return "Internet ठीक है, पर server का जवाब सही format (JSON) में नहीं आया — server की PHP file में error है।\n(cPanel में office/api folder की error_log देखें।)";
                // These exception types come from reading a parsed reply that lacks expected
                // fields; for example, indexing j["data"]["plan"] when "data" is absent gives a
                // NullReferenceException.
                if (ex is NullReferenceException || ex is InvalidCastException || ex is ArgumentException)
                    return "Internet ठीक है, पर server का जवाब अधूरा था — server की PHP file ठीक से नहीं चली।";
                var w = ex as System.Net.WebException;
                if (w != null)
                {
                    switch (w.Status)
                    {
                        case System.Net.WebExceptionStatus.NameResolutionFailure:
                            return "trainer-portal.example नहीं मिला — internet बंद है या DNS की दिक्कत है।";
                        case System.Net.WebExceptionStatus.Timeout:
                            return "Server ने 12 second में जवाब नहीं दिया — internet बहुत धीमा है या server busy है।";
                        case System.Net.WebExceptionStatus.ConnectFailure:
                            return "Server तक connection नहीं बना — internet, firewall या antivirus इसे रोक रहा है।\n(" + w.Message + ")";
                        case System.Net.WebExceptionStatus.TrustFailure:
                        case System.Net.WebExceptionStatus.SecureChannelFailure:
                            return "Secure (HTTPS) connection नहीं बना — computer की DATE / TIME गलत है, या antivirus HTTPS scan कर रहा है।\nDate-time सही करके दोबारा try करें।";
                        case System.Net.WebExceptionStatus.ProtocolError:
                            string code = "?";
                            // The status code is taken from the message text, so a message
                            // containing "(500)" yields "500"; without three digits in parentheses
                            // the code stays "?".
                            var m = System.Text.RegularExpressions.Regex.Match(w.Message ?? "", @"\((\d{3})\)");
                            if (m.Success) code = m.Groups[1].Value;
                            string body = "";
                            // Reading the error body is best effort, and any failure leaves it
                            // empty so only the cause line is shown.
                            try { if (w.Response != null) using (var sr = new System.IO.StreamReader(w.Response.GetResponseStream(), System.Text.Encoding.UTF8)) body = sr.ReadToEnd(); } catch { }
                            // Tags become spaces and whitespace runs collapse, then the text is
                            // cut to 160 characters plus an ellipsis; a 400-character error page
                            // shows only its first 160.
                            body = System.Text.RegularExpressions.Regex.Replace(body ?? "", @"<[^>]+>", " ");
                            body = System.Text.RegularExpressions.Regex.Replace(body, @"\s+", " ").Trim();
                            if (body.Length > 160) body = body.Substring(0, 160) + "…";
                            // Codes not listed, including "?", fall through to the generic wording
                            // with the code appended.
                            string cause =
                                code == "500" ? "server की PHP file में error (500)" :
                                code == "403" || code == "406" ? "server के firewall (ModSecurity) ने request रोक दी (" + code + ")" :
                                code == "404" ? "server पर file नहीं मिली (404)" :
                                code == "401" ? "App token server से match नहीं हुआ (401)" :
                                code == "503" || code == "508" ? "server busy है / limit पूरी (" + code + ")" :
                                "server ने error " + code + " दिया";
                            return "Internet ठीक है, पर " + cause + "।"
                                 + (body.Length > 0 ? "\nServer: " + body : "");
                        default:
                            return "Network की गलती: " + w.Status + " — " + w.Message;
                    }
                }
                // Anything that is not a known parse, shape or web error is shown as its type name
                // and message.
                return ex.GetType().Name + ": " + ex.Message;
            }
            catch { return ex != null ? ex.Message : ""; }
        }

        public static List<ExerciseInfo> GetExercises(string productId)
        {
            var j = Post("exercises.php", new Dictionary<string, string> { { "product_id", productId } });
            // No "ok" check is made here; a reply without "data" throws a NullReferenceException,
            // which Why reports as an incomplete server reply.
            return j["data"].ToObject<List<ExerciseInfo>>();
        }

        // bulk: पूरा catalog (text सहित) — ONE request
        public static List<ExerciseInfo> Sync(string productId)
        {
            var j = Post("sync.php", new Dictionary<string, string> { { "product_id", productId } });
            // Same reply shape and the same failure behaviour as GetExercises.
            return j["data"].ToObject<List<ExerciseInfo>>();
        }

        public static ExercisePack GetQuestions(int exerciseId, string productId, out string error)
        {
            error = null;
            var j = Post("questions.php", new Dictionary<string, string> { { "exercise_id", exerciseId.ToString() }, { "product_id", productId } });
            // A reply with ok false returns null with the server text in error; exceptions from
            // Post still propagate.
            if (!(bool)j["ok"]) { error = (string)j["msg"]; return null; }
            return j["data"].ToObject<ExercisePack>();
        }

        public static bool Activate(string key, string productId, out string msg, out LicenseState lic)
        {
            lic = null;
            var j = Post("activate.php", new Dictionary<string, string> { { "key", key }, { "product_id", productId } });
            // The message is read before the ok check so that a refusal reason reaches
            // ActivateForm.
            msg = (string)j["msg"];
            if (!(bool)j["ok"]) return false;
            // Only plan and expires come from the server; key is the value that was submitted.
            lic = new LicenseState
            {
                active = true,
                plan = (string)j["data"]["plan"],
                key = key,
                expires = (string)j["data"]["expires"],
                checkedAt = DateTime.Now
            };
            return true;
        }

        // exam catalog (null on failure)
        public static List<ExamInfo> Exams(string productId)
        {
            var j = Post("exams.php", new Dictionary<string, string> { { "product_id", productId } });
            // Every level is checked, so a missing field returns null instead of throwing,
            // although network and parse errors still throw.
            if (j["ok"] == null || !(bool)j["ok"] || j["data"] == null || j["data"]["exams"] == null) return null;
            return j["data"]["exams"].ToObject<List<ExamInfo>>();
        }

        public static LicenseState Status(string productId)
        {
            var j = Post("status.php", new Dictionary<string, string> { { "product_id", productId } });
            // An inactive result still gets checkedAt, while plan, key and expires stay null.
            if (!(bool)j["ok"])
                return new LicenseState { active = false, checkedAt = DateTime.Now };
            // Unlike Activate, the key here comes from the server reply.
            return new LicenseState
            {
                active = true,
                plan = (string)j["data"]["plan"],
                key = (string)j["data"]["key"],
                expires = (string)j["data"]["expires"],
                checkedAt = DateTime.Now
            };
        }
    }
}
