using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json.Linq;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Live Test का server वाला हिस्सा: published tests की list, roll number लेना (Register),
    /// result भेजकर rank लेना (Submit) और इस PC के पुराने attempts की ताज़ा rank (Attempts).
    /// Api.Post से ही form POST होता है। List का जवाब (content समेत) live_tests.json में रखा
    /// जाता है, ताकि internet न हो तो भी Register offline start दे सके।
    /// Custom tests ("Create Your Own Test") यहाँ कभी नहीं आते।
    /// </summary>
    internal static class LiveApi
    {
        public class TestInfo
        {
            public int Id;
            public string Title;
            public string Exam;      // title के नीचे दिखने वाला exam का नाम
            public int MinCheck, MinHi, MinEn, MinWord, MinExcel, MinPpt, MinBreak;   // minutes
        }

        public class StartInfo
        {
            public bool Ok;
            public string Message;
            public bool Offline;
            public string Roll;
            public int AttemptId;
            public ExerciseInfo Hi, En, Word, Excel, Ppt;   // null = यह part test में नहीं
            public int MinCheck, MinHi, MinEn, MinWord, MinExcel, MinPpt, MinBreak;
        }

        public class Marks
        {
            public double Hi, En, Word, Excel, Ppt;
            public double WpmHi, WpmEn, AccHi, AccEn;
            public double Total { get { return Hi + En + Word + Excel + Ppt; } }
        }

        public class AttemptInfo
        {
            public int Id;
            public string Roll;
            public int Rank;
        }

        static string CacheFile
        {
            get { return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObdeLor"), "live_tests.json"); }
        }

        /// <summary>Published live tests; server न मिले तो null। कभी throw नहीं।</summary>
        public static List<TestInfo> List()
        {
            try
            {
                var j = Api.Post("live_tests.php", new Dictionary<string, string> { ["product_id"] = Licensing.ProductId });
                if (j["ok"] == null || !(bool)j["ok"]) return new List<TestInfo>();
                JArray tests = (JArray)j["data"]["tests"];
                // content समेत रखो — offline Register इसी से चलेगा
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(CacheFile));
                    File.WriteAllText(CacheFile, tests.ToString());
                }
                catch { }
                var list = new List<TestInfo>();
                foreach (JObject t in tests) list.Add(ToTest(t));
                return list;
            }
            catch (Exception e) { DialogRescue.Log("live: list FAIL " + Api.Why(e)); return null; }
        }

        /// <summary>
        /// Server roll number, attempt id, minutes और content देता है; मना करे तो Ok=false + Message।
        /// Server तक न पहुँचे तो पिछली list के content से offline start (Offline=true), वरना null।
        /// </summary>
        public static StartInfo Register(int testId, string student)
        {
            try
            {
                var j = Api.Post("live_register.php", new Dictionary<string, string>
                {
                    ["product_id"] = Licensing.ProductId,
                    ["test_id"] = testId.ToString(CultureInfo.InvariantCulture),
                    ["name"] = student
                });
                if (j["ok"] == null || !(bool)j["ok"])
                    return new StartInfo { Ok = false, Message = (string)j["msg"] ?? "Server ने यह test शुरू नहीं होने दिया।" };
                JObject d = (JObject)j["data"];
                StartInfo s = ToStart(d);
                s.Ok = true;
                s.Roll = (string)d["roll"];
                s.AttemptId = (int?)d["attempt_id"] ?? 0;
                return s;
            }
            catch (Exception e)
            {
                DialogRescue.Log("live: register FAIL " + Api.Why(e));
                return Offline(testId);
            }
        }

        // पिछली list में यह test हो तो उसी content से; roll इस PC का, attempt id 0
        static StartInfo Offline(int testId)
        {
            try
            {
                if (!File.Exists(CacheFile)) return null;
                foreach (JObject t in JArray.Parse(File.ReadAllText(CacheFile)))
                {
                    if (((int?)t["id"] ?? 0) != testId) continue;
                    StartInfo s = ToStart(t);
                    s.Ok = true;
                    s.Offline = true;
                    s.Roll = "OFF-" + DateTime.Now.ToString("ddHHmmss");
                    return s;
                }
            }
            catch (Exception e) { DialogRescue.Log("live: offline start FAIL " + e.Message); }
            return null;
        }

        /// <summary>Result भेजो; server की दी rank लौटती है, नाकाम हो तो -1 और error में वजह।</summary>
        public static int Submit(int testId, int attemptId, string roll, string student, Marks marks, out string error)
        {
            error = null;
            try
            {
                if (marks == null) marks = new Marks();
                var j = Api.Post("live_submit.php", new Dictionary<string, string>
                {
                    ["product_id"] = Licensing.ProductId,
                    ["test_id"] = testId.ToString(CultureInfo.InvariantCulture),
                    ["attempt_id"] = attemptId.ToString(CultureInfo.InvariantCulture),
                    ["roll"] = roll,
                    ["name"] = student,
                    ["hi"] = N(marks.Hi), ["en"] = N(marks.En), ["word"] = N(marks.Word),
                    ["excel"] = N(marks.Excel), ["ppt"] = N(marks.Ppt),
                    ["wpm_hi"] = N(marks.WpmHi), ["wpm_en"] = N(marks.WpmEn),
                    ["acc_hi"] = N(marks.AccHi), ["acc_en"] = N(marks.AccEn)
                });
                if (j["ok"] == null || !(bool)j["ok"])
                {
                    error = (string)j["msg"] ?? "Server ने result नहीं लिया।";
                    return -1;
                }
                return (int)j["data"]["rank"];
            }
            catch (Exception e)
            {
                error = Api.Why(e);
                DialogRescue.Log("live: submit FAIL " + error);
                return -1;
            }
        }

        /// <summary>इस PC से दिए गए इस test के attempts, अभी की rank के साथ; नाकाम हो तो खाली list।</summary>
        public static List<AttemptInfo> Attempts(int testId)
        {
            var list = new List<AttemptInfo>();
            try
            {
                var j = Api.Post("live_attempts.php", new Dictionary<string, string>
                {
                    ["product_id"] = Licensing.ProductId,
                    ["test_id"] = testId.ToString(CultureInfo.InvariantCulture)
                });
                if (j["ok"] == null || !(bool)j["ok"]) return list;
                foreach (JObject a in (JArray)j["data"]["attempts"])
                    list.Add(new AttemptInfo { Id = (int?)a["id"] ?? 0, Roll = (string)a["roll"], Rank = (int?)a["rank"] ?? 0 });
            }
            catch (Exception e) { DialogRescue.Log("live: attempts FAIL " + Api.Why(e)); }
            return list;
        }

        // ---------------- JSON (server के नाम snake_case) ----------------

        static TestInfo ToTest(JObject t)
        {
            return new TestInfo
            {
                Id = (int?)t["id"] ?? 0, Title = (string)t["title"], Exam = (string)t["exam"],
                MinCheck = M(t, "min_check"), MinHi = M(t, "min_hi"), MinEn = M(t, "min_en"), MinWord = M(t, "min_word"),
                MinExcel = M(t, "min_excel"), MinPpt = M(t, "min_ppt"), MinBreak = M(t, "min_break")
            };
        }

        static StartInfo ToStart(JObject d)
        {
            return new StartInfo
            {
                Hi = Ex(d, "hi"), En = Ex(d, "en"), Word = Ex(d, "word"), Excel = Ex(d, "excel"), Ppt = Ex(d, "ppt"),
                MinCheck = M(d, "min_check"), MinHi = M(d, "min_hi"), MinEn = M(d, "min_en"), MinWord = M(d, "min_word"),
                MinExcel = M(d, "min_excel"), MinPpt = M(d, "min_ppt"), MinBreak = M(d, "min_break")
            };
        }

        static int M(JObject o, string k) { return (int?)o[k] ?? 0; }

        static ExerciseInfo Ex(JObject o, string k)
        {
            JToken t = o[k];
            return t == null || t.Type != JTokenType.Object ? null : t.ToObject<ExerciseInfo>();
        }

        static string N(double v) { return v.ToString("R", CultureInfo.InvariantCulture); }
    }
}
