/*
 * Holds the per-question and per-exercise self-test results, the Excel and Word runners that fill
 * them, the server fetch of exercises and the HTML report. Each runner builds a fresh document
 * from the exercise text and grades all questions before any change. It then applies one question
 * at a time with its solver, regrades everything, and sets free, broken and auto-passed flags by
 * comparing consecutive readings. StQuestion.Status turns those flags into a single label, which
 * StExercise.Count and Report both use. Fetch returns the ExerciseInfo items the runners take.
 * Report renders a list of StExercise results from any runner, the PowerPoint one included.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Windows.Forms;
using System.Text;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Result of one question in a self-test run; the runners set its flags, and Status derives its
    /// label from them.
    /// </summary>
    internal sealed class StQuestion
    {
        public int No;
        public string Text;
        public bool FreeAtStart;          // correct before doing anything
        /// <summary>
        /// Taken from the grading right after this question's own solve, before any later question
        /// runs.
        /// </summary>
        public bool PassedOwnTurn;
        public bool FinalPass;
        /// <summary>
        /// Solver note, or the exception text when Apply threw; a leading "✗" marks a fault in the
        /// question itself.
        /// </summary>
        public string Skip;
        public string ApplyNote;
        /// <summary>
        /// Zero means no other question made it pass.
        /// </summary>
        public int AutoBy;                // which Q made it correct (overlap)
        /// <summary>
        /// Failed checks, filled only when the question failed its own turn.
        /// </summary>
        public List<CheckOutcome> FailOuts;
        public double Marks;
        public double Got;
        /// <summary>
        /// One "Qn" entry each time a later question turned this one from passing to failing.
        /// </summary>
        public List<string> BrokenBy = new List<string>();
        /// <summary>
        /// Order decides the label. FREE beats everything. A question that failed its own turn with
        /// no note, or a note starting with "✗", is FAIL. Breakage comes next, then a plain skip
        /// note, then auto-pass. Example: PassedOwnTurn false, Skip "COMException: …" and no
        /// BrokenBy gives SKIP, because exception notes don't start with "✗".
        /// </summary>
        public string Status
        {
            get
            {
                if (FreeAtStart) return "FREE";
                if (!PassedOwnTurn && (Skip == null || Skip.StartsWith("✗"))) return "FAIL";
                if (BrokenBy.Count > 0) return "BROKE";
                if (!PassedOwnTurn) return "SKIP";
                if (AutoBy > 0) return "AUTO";
                return "OK";
            }
        }
    }

    internal sealed class StExercise
    {
        public int Id;
        public string Title;
        public string Error;
        /// <summary>
        /// Whether the Word passage really ended up in KrutiDev; the report shows it only for Word
        /// runs.
        /// </summary>
        public bool Kruti;
        /// <summary>
        /// Got and Max are sums of the per-question Got and Marks, filled by the final tally.
        /// </summary>
        public double Got;
        public double Max;
        public List<StQuestion> Qs = new List<StQuestion>();
        /// <summary>
        /// Compares the Status label of every question, so Status is recomputed on each call.
        /// </summary>
        public int Count(string st) { int c = 0; foreach (var q in Qs) if (q.Status == st) c++; return c; }
        /// <summary>
        /// An exercise with no questions and no Error also counts as clean, since zero OK equals
        /// zero questions.
        /// </summary>
        public bool Clean { get { return Error == null && Count("OK") == Qs.Count; } }
    }

    internal static class SelfTestRunner
    {
        /// <summary>
        /// Maps each status label to text colour, background colour and legend text. Report looks
        /// it up with q.Status, so every label Status can return needs a key here.
        /// </summary>
        static readonly Dictionary<string, string[]> ST = new Dictionary<string, string[]> {
            { "OK",   new[] { "#1e7b34", "#e3f4e7", "सही — खुद करने पर सही आया, किसी और को नहीं छेड़ा" } },
            { "FAIL", new[] { "#b42318", "#fde8e6", "सही करने पर भी गलत — question या software में गड़बड़" } },
            { "FREE", new[] { "#b42318", "#fde8e6", "बिना कुछ किए ही सही — मुफ़्त अंक, question बदलें" } },
            { "BROKE",new[] { "#b42318", "#fde8e6", "बाद वाले question को करने से ये गलत हो गया — overlap" } },
            { "AUTO", new[] { "#9a5b00", "#fff4dc", "किसी दूसरे question को करते ही अपने-आप सही — overlap (मुफ़्त अंक)" } },
            { "SKIP", new[] { "#6b5d00", "#fbf6d9", "Self-Test इसे खुद नहीं कर पाया — हाथ से जाँचें" } }
        };

        /// <summary>
        /// Posts password, type and query as a form body and parses a JSON envelope. When ok is
        /// false it returns null with the server's msg in error, and any exception returns null
        /// with Api.Why's text. A null password or query is sent as empty.
        /// </summary>
        public static List<ExerciseInfo> Fetch(string password, string type, string query, out string error)
        {
            error = null;
            try
            {
                // Sets TLS 1.2 and 1.1 process-wide before the request; a failure to set it is
                // ignored.
                try { ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11; } catch { }
                string body = "password=" + Uri.EscapeDataString(password ?? "")
                            + "&type=" + Uri.EscapeDataString(type)
                            + "&q=" + Uri.EscapeDataString(query ?? "");
                byte[] data = Encoding.UTF8.GetBytes(body);
                var req = (HttpWebRequest)WebRequest.Create(Api.BaseUrl + "/selftest.php");
                req.Method = "POST"; req.ContentType = "application/x-www-form-urlencoded"; req.ContentLength = data.Length;
                // Both the connect and the read/write timeouts are 30 seconds.
                req.Timeout = 30000; req.ReadWriteTimeout = 30000;
                req.UserAgent = "ObdeLor";
                req.Headers.Add("X-App-Token", "YOUR_APP_TOKEN");
                using (var s = req.GetRequestStream()) s.Write(data, 0, data.Length);
                string resp;
                using (var r = (HttpWebResponse)req.GetResponse())
                using (var sr = new System.IO.StreamReader(r.GetResponseStream(), Encoding.UTF8))
                    resp = sr.ReadToEnd();
                var env = JObject.Parse(resp);
                // A missing or non-boolean "ok" throws, and the catch below turns that into an
                // error.
                if (!(bool)env["ok"]) { error = (string)env["msg"]; return null; }
                return env["data"].ToObject<List<ExerciseInfo>>();
            }
            catch (Exception e) { error = Api.Why(e); return null; }
        }

        /// <summary>
        /// Same solve-and-regrade flow as the PowerPoint runner, but the questions are graded
        /// against the single worksheet that Setup prepares.
        /// </summary>
        public static StExercise RunExcel(object app, ExerciseInfo ex,
                                          Action<string> say, Func<bool> cancelled)
        {
            var res = new StExercise { Id = ex.id, Title = ex.title };
            object wb = null;
            try
            {
                if (ex.paragraphs == null || ex.paragraphs.Count == 0 ||
                    ex.questions == null || ex.questions.Count == 0)
                { res.Error = "exercise me data / questions nahi"; return res; }
                var qs = ExcelDynamicGrader.Build(ex.questions);
                object ws;
                // wb is an out parameter, so it is set here as soon as Setup creates the workbook;
                // if a later setup step throws, finally can still close it.
                Setup(app, ex.paragraphs, out wb, out ws);
                int n = qs.Count;
                foreach (var q in qs) res.Qs.Add(new StQuestion { No = q.Specs[0].q_no, Text = q.Specs[0].text ?? "" });

                say("bina kuch kiye jaanch…");
                var before = Grade(qs, ws);
                for (int i = 0; i < n; i++) res.Qs[i].FreeAtStart = before[i];

                for (int i = 0; i < n; i++)
                {
                    if (cancelled()) { res.Error = "beech me roka gaya"; break; }
                    say("Q" + res.Qs[i].No + " kar raha hoon…");
                    string skip;
                    // Unlike the PowerPoint and Word solvers, ExcelSolver gets the whole question
                    // object and the workbook as well as the sheet.
                    try { skip = ExcelSolver.Apply(app, wb, ws, qs[i]); }
                    catch (Exception e) { skip = e.GetType().Name + ": " + e.Message; }
                    res.Qs[i].Skip = skip;
                    Application.DoEvents();
                    var after = Grade(qs, ws);
                    res.Qs[i].PassedOwnTurn = after[i];
                    if (!after[i])
                    {
                        var fails = new List<CheckOutcome>();
                        if (qs[i].Outcomes != null) foreach (var o in qs[i].Outcomes) if (!o.Ok) fails.Add(o);
                        res.Qs[i].FailOuts = fails;
                    }
                    for (int j = 0; j < n; j++)
                    {
                        if (j == i) continue;
                        if (before[j] && !after[j] && (j < i || res.Qs[j].FreeAtStart || res.Qs[j].AutoBy > 0))
                            res.Qs[j].BrokenBy.Add("Q" + res.Qs[i].No);
                        if (j > i && !before[j] && after[j] && !res.Qs[j].FreeAtStart && res.Qs[j].AutoBy == 0)
                            res.Qs[j].AutoBy = res.Qs[i].No;
                    }
                    before = after;
                }
                for (int i = 0; i < n; i++)
                {
                    var sq = res.Qs[i];
                    sq.FinalPass = before[i];
                    sq.Marks = ResultForm.MarksFor(i + 1);
                    sq.Got = before[i] ? sq.Marks : 0;
                    res.Max += sq.Marks; res.Got += sq.Got;
                }
            }
            catch (Exception e) { res.Error = e.GetType().Name + ": " + e.Message; }
            finally
            {
                try
                {
                    if (wb != null)
                    {
                        // Saved set to true plus Close(false) closes the workbook without saving
                        // and without a prompt.
                        OfficeLate.Set(wb, "Saved", true);
                        OfficeLate.Call(wb, "Close", false);
                    }
                }
                catch { }
            }
            return res;
        }

        /// <summary>
        /// The caller's KrutiDev wish goes to SetupWord, but the solver, grader and report use
        /// whether the conversion actually succeeded.
        /// </summary>
        public static StExercise RunWord(object app, ExerciseInfo ex, bool krutiWanted,
                                         Action<string> say, Func<bool> cancelled)
        {
            var res = new StExercise { Id = ex.id, Title = ex.title };
            object doc = null;
            try
            {
                if (ex.paragraphs == null || ex.paragraphs.Count == 0 ||
                    ex.questions == null || ex.questions.Count == 0)
                { res.Error = "exercise me passage / questions nahi"; return res; }

                var qs = DynamicGrader.Build(ex.questions);
                bool kruti;
                doc = SetupWord(app, ex.paragraphs, krutiWanted, out kruti);
                res.Kruti = kruti;

                int n = qs.Count;
                var allSpecs = new List<List<QuestionSpec>>();
                foreach (var q in qs)
                {
                    // A null spec list is treated as empty, which gives question number 0 and
                    // falls back to the question's own Text.
                    var sp = DynamicGrader.SpecsOf(q) ?? new List<QuestionSpec>();
                    allSpecs.Add(sp);
                    res.Qs.Add(new StQuestion { No = sp.Count > 0 ? sp[0].q_no : 0,
                                                Text = sp.Count > 0 ? (sp[0].text ?? "") : (q.Text ?? "") });
                }

                say("bina kuch kiye jaanch…");
                var before = GradeW(qs, doc, kruti);
                for (int i = 0; i < n; i++) res.Qs[i].FreeAtStart = before[i];

                for (int i = 0; i < n; i++)
                {
                    if (cancelled()) { res.Error = "beech me roka gaya"; break; }
                    say("Q" + res.Qs[i].No + " kar raha hoon…");
                    string skip; string apply = null;
                    // WordSolver also returns a caution through apply, which the report shows even
                    // when the question passes.
                    try { skip = WordSolver.Apply(app, doc, kruti, allSpecs[i], out apply); }
                    catch (Exception e) { skip = e.GetType().Name + ": " + e.Message; }
                    res.Qs[i].Skip = skip;
                    res.Qs[i].ApplyNote = apply;
                    Application.DoEvents();
                    var after = GradeW(qs, doc, kruti);
                    res.Qs[i].PassedOwnTurn = after[i];
                    if (!after[i])
                    {
                        var fails = new List<CheckOutcome>();
                        var oo = DynamicGrader.OutcomesOf(qs[i]);
                        if (oo != null) foreach (var o in oo) if (!o.Ok) fails.Add(o);
                        res.Qs[i].FailOuts = fails;
                    }
                    for (int j = 0; j < n; j++)
                    {
                        if (j == i) continue;
                        if (before[j] && !after[j] && (j < i || res.Qs[j].FreeAtStart || res.Qs[j].AutoBy > 0))
                            res.Qs[j].BrokenBy.Add("Q" + res.Qs[i].No);
                        if (j > i && !before[j] && after[j] && !res.Qs[j].FreeAtStart && res.Qs[j].AutoBy == 0)
                            res.Qs[j].AutoBy = res.Qs[i].No;
                    }
                    before = after;
                }
                for (int i = 0; i < n; i++)
                {
                    var sq = res.Qs[i];
                    sq.FinalPass = before[i];
                    sq.Marks = ResultForm.MarksFor(i + 1);
                    sq.Got = before[i] ? sq.Marks : 0;
                    res.Max += sq.Marks; res.Got += sq.Got;
                }
            }
            catch (Exception e) { res.Error = e.GetType().Name + ": " + e.Message; }
            finally
            {
                try
                {
                    if (doc != null)
                    {
                        OfficeLate.Set(doc, "Saved", true);
                        // Close with 0 tells Word not to save changes.
                        OfficeLate.Call(doc, "Close", new object[] { 0 });
                    }
                }
                catch { }
            }
            return res;
        }

        // grader is told first whether the document was written in KrutiDev
        private static bool[] GradeW(List<Question> qs, object doc, bool kruti)
        {
            // KrutiDoc is a static flag shared by every grading call, so it is set again on each
            // pass rather than left to SetupWord's earlier setting.
            DynamicGrader.KrutiDoc = kruti;
            var r = new bool[qs.Count];
            for (int i = 0; i < qs.Count; i++)
            {
                try { r[i] = DynamicGrader.GradeLate(qs[i], doc); }
                catch { r[i] = false; }
            }
            return r;
        }

        // New blank document + the passage (same formatting as a student's start).
        // Krutidev only if wanted.
        private static object SetupWord(object app, List<string> paragraphs, bool krutiWanted,
                                        out bool kruti)
        {
            // Joining with "\r" and adding a trailing "\r" makes each entry its own paragraph:
            // ["A","B"] becomes "A\rB\r".
            object docs = OfficeLate.Get(app, "Documents");
            object doc = OfficeLate.Call(docs, "Add");
            if (doc == null) throw new Exception("Word me naya document nahi bana");
            OfficeStarter.SetText(doc, string.Join("\r", paragraphs.ToArray()) + "\r");
            object r = OfficeLate.Get(doc, "Content");
            object f = OfficeLate.Get(r, "Font");
            OfficeLate.Set(f, "Name", "Calibri");
            OfficeLate.Set(f, "Size", 14f);
            object pf = OfficeLate.Get(r, "ParagraphFormat");
            // Left alignment, single line spacing and portrait; the page is 612×792 points, which
            // is 8.5×11 inches at 72 points per inch, with 1-inch margins.
            OfficeLate.Set(pf, "Alignment", 0);
            OfficeLate.Set(pf, "SpaceAfter", 10f);
            OfficeLate.Set(pf, "SpaceBefore", 0f);
            OfficeLate.Set(pf, "LineSpacingRule", 0);
            object ps = OfficeLate.Get(doc, "PageSetup");
            OfficeLate.Set(ps, "Orientation", 0);
            OfficeLate.Set(ps, "PageWidth", 612f);
            OfficeLate.Set(ps, "PageHeight", 792f);
            OfficeLate.Set(ps, "TopMargin", 72f);
            OfficeLate.Set(ps, "BottomMargin", 72f);
            OfficeLate.Set(ps, "LeftMargin", 72f);
            OfficeLate.Set(ps, "RightMargin", 72f);

            // tables BEFORE Krutidev
            TableSetup.BuildMarkedTables(doc);
            // KrutiWord.Enabled is a global switch. It is forced to the caller's choice for this
            // one conversion and restored in finally. A failed conversion leaves the passage in
            // Unicode with kruti false.
            bool wanted = KrutiWord.Enabled;
            KrutiWord.Enabled = krutiWanted;
            try { kruti = KrutiWord.Apply(doc, paragraphs); }
            catch { kruti = false; }
            finally { KrutiWord.Enabled = wanted; }
            DynamicGrader.KrutiDoc = kruti;
            try { PreFormat.ApplyWord(doc); } catch { /* best effort */ }
            // Clearing undo history and marking the document saved makes the prepared passage the
            // clean starting state for the solvers.
            try { OfficeLate.Call(doc, "UndoClear"); } catch { }
            OfficeLate.Set(doc, "Saved", true);
            try
            {
                object v1 = OfficeLate.GetPath(app, new[] { "ActiveWindow", "View" });
                // Both the window view and the active pane view are set to print layout, and
                // formatting marks are hidden.
                OfficeLate.Set(v1, "Type", 3);
                object v2 = OfficeLate.GetPath(app, new[] { "ActiveWindow", "ActivePane", "View" });
                OfficeLate.Set(v2, "Type", 3);
                OfficeLate.Set(OfficeLate.GetPath(app, new[] { "ActiveWindow", "View" }), "ShowAll", false);
            }
            catch { }
            try { OfficeLate.Call(doc, "Activate"); } catch { }
            return doc;
        }

        private static bool[] Grade(List<ExcelDynamicGrader.ExcelQuestion> qs, object ws)
        {
            var r = new bool[qs.Count];
            for (int i = 0; i < qs.Count; i++)
            {
                // A grading exception counts as a fail for that question only.
                try { r[i] = qs[i].GradeAll(ws); }
                catch { r[i] = false; }
            }
            return r;
        }

        private static void Setup(object app, List<string> rows, out object wb, out object ws)
        {
            object wbs = OfficeLate.Get(app, "Workbooks");
            wb = OfficeLate.Call(wbs, "Add");
            if (wb == null) throw new Exception("Excel me naya workbook nahi bana");
            object wss = OfficeLate.Get(wb, "Worksheets");
            ws = OfficeLate.Item(wss, 1);

            // keep a single sheet and set the default font
            try
            {
                object sheets = OfficeLate.Get(wb, "Worksheets");
                // Deletes the last sheet until only one is left, re-reading Count each time, for
                // at most 10 passes.
                for (int g = 0; g < 10; g++)
                {
                    object cnt = OfficeLate.Get(sheets, "Count");
                    int c = cnt == null ? 1 : Convert.ToInt32(cnt);
                    if (c <= 1) break;
                    object extra = OfficeLate.Item(sheets, c);
                    if (extra == null) break;
                    OfficeLate.Call(extra, "Delete");
                }
            }
            catch { }
            try
            {
                // Setting the Normal style font makes Calibri 11 the workbook's default.
                object nf = OfficeLate.Get(OfficeLate.Item(OfficeLate.Get(wb, "Styles"), "Normal"), "Font");
                OfficeLate.Set(nf, "Name", "Calibri");
                OfficeLate.Set(nf, "Size", 11d);
            }
            catch { }
            // SplitExcel separates formatting rules from the rows and hands back only the data
            // rows, so Fill writes cell data alone.
            var fmt = PreFormat.SplitExcel(rows, out rows);
            OfficeStarter.Fill(ws, rows);
            try { PreFormat.ExcelCells(ws, fmt); } catch { }
            // AutoFit runs before ExcelSizes, so explicit sizes override the auto-fitted widths.
            try { OfficeLate.Call(OfficeLate.Get(ws, "Columns"), "AutoFit"); } catch { }
            try { PreFormat.ExcelSizes(ws, fmt); } catch { }
            // top-left cell selected, normal view
            try { OfficeLate.Call(ws, "Activate"); } catch { }
            try { OfficeLate.Call(OfficeLate.Call(ws, "Range", new object[] { "A1" }), "Select"); } catch { }
            try { OfficeLate.Set(OfficeLate.Get(app, "ActiveWindow"), "View", 1); } catch { }
            try { PreFormat.ExcelSheet(app, ws, fmt); } catch { }
            // Marks the prepared workbook as unchanged, so only the solver's edits count as
            // changes.
            OfficeLate.Set(wb, "Saved", true);
        }

        /// <summary>
        /// Every dynamic string in the report goes through this; null becomes empty.
        /// </summary>
        private static string H(string s) { return System.Net.WebUtility.HtmlEncode(s ?? ""); }

        /// <summary>
        /// Builds one standalone HTML page with a header, a legend from ST, a summary table linking
        /// to each exercise, and a section per exercise. The ppt flag takes precedence over word
        /// for the app name, and only ppt adds slide numbers to failed checks.
        /// </summary>
        public static string Report(List<StExercise> list, object app, DateTime started, bool word, bool ppt = false)
        {
            string appName = ppt ? "PowerPoint" : word ? "Word" : "Excel";
            string ver = "", build = "";
            // Version and build are best effort and stay empty if reading them fails; the build is
            // printed only when it is non-empty.
            try { ver = GradeKit.Str(OfficeLate.Get(app, "Version")); build = GradeKit.Str(OfficeLate.Get(app, "Build")); } catch { }
            var sb = new StringBuilder();
            sb.Append("<!DOCTYPE html><html lang=\"hi\"><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width,initial-scale=1\">");
            sb.Append("<title>Self-Test — ").Append(H(started.ToString("dd MMM yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture))).Append("</title><style>");
            sb.Append("body{margin:0;background:#f2f3f6;color:#1d2330;font:15px/1.6 'Nirmala UI','Mangal','Segoe UI',sans-serif}");
            sb.Append("main{max-width:1100px;margin:0 auto;padding:22px}h1{font-size:22px;margin:0 0 4px}.meta{color:#5b6474;margin-bottom:18px}");
            sb.Append("table{border-collapse:collapse;width:100%;background:#fff}th,td{border:1px solid #dde1e8;padding:7px 10px;text-align:left;vertical-align:top}");
            sb.Append("th{background:#f6f7f9;font-weight:600}.st{display:inline-block;padding:1px 8px;border-radius:5px;font-weight:700;font-size:13px}");
            sb.Append("section{background:#fff;border:1px solid #dde1e8;margin:18px 0;padding:14px 18px}h2{font-size:18px;margin:0 0 8px}");
            sb.Append(".q{border-top:1px solid #eef0f3;padding:9px 0}.q:first-of-type{border-top:0}.why{font-size:13px;color:#5b6474;margin-top:3px;white-space:pre-wrap;word-break:break-word}");
            sb.Append(".legend td{border:0;padding:3px 8px}.ok{color:#1e7b34;font-weight:700}.bad{color:#b42318;font-weight:700}</style></head><body><main>");
            sb.Append("<h1>").Append(appName).Append(" Self-Test रिपोर्ट</h1><div class=\"meta\">")
              .Append(H(started.ToString("dd MMM yyyy, HH:mm", System.Globalization.CultureInfo.InvariantCulture)))
              .Append(" · " + appName + " version ").Append(H(ver)).Append(build != "" ? " (build " + H(build) + ")" : "")
              .Append(" · grader ").Append(H(ppt ? "PPT-v1.0" : word ? "EXACT-v5.3" : "EXACT-v4.6")).Append(" · ").Append(list.Count).Append(" exercise</div>");
            sb.Append("<table class=\"legend\">");
            foreach (var kv in ST)
                sb.Append("<tr><td><span class=\"st\" style=\"color:").Append(kv.Value[0]).Append(";background:").Append(kv.Value[1]).Append("\">").Append(kv.Key).Append("</span></td><td>").Append(kv.Value[2]).Append("</td></tr>");
            sb.Append("</table><br>");
            sb.Append("<table><tr><th>Exercise</th><th>अंक (सब सही करने पर)</th><th>OK</th><th>गड़बड़</th><th>SKIP</th></tr>");
            foreach (var e in list)
            {
                // SKIP is kept out of the problem count and shown in its own column.
                int bad = e.Count("FAIL") + e.Count("FREE") + e.Count("BROKE") + e.Count("AUTO");
                sb.Append("<tr><td><a href=\"#ex").Append(e.Id).Append("\">").Append(H(e.Title)).Append("</a></td><td>");
                if (e.Error != null) sb.Append("<span class=\"bad\">").Append(H(e.Error)).Append("</span>");
                else sb.Append("<span class=\"").Append(e.Got >= e.Max ? "ok" : "bad").Append("\">").Append(e.Got).Append(" / ").Append(e.Max).Append("</span>");
                sb.Append("</td><td>").Append(e.Count("OK")).Append("</td><td").Append(bad > 0 ? " class=\"bad\"" : "").Append(">").Append(bad).Append("</td><td>").Append(e.Count("SKIP")).Append("</td></tr>");
            }
            sb.Append("</table>");
            foreach (var e in list)
            {
                sb.Append("<section id=\"ex").Append(e.Id).Append("\"><h2>").Append(H(e.Title)).Append("</h2>");
                if (word) sb.Append("<div class=\"why\">Passage: ").Append(e.Kruti ? "Krutidev (DevLys 010)" : "Unicode").Append("</div>");
                if (e.Error != null) sb.Append("<div class=\"bad\">").Append(H(e.Error)).Append("</div>");
                foreach (var q in e.Qs)
                {
                    // Every label Status can return has an ST entry, so this lookup finds colours
                    // for each question.
                    string st = q.Status; var colors = ST[st];
                    sb.Append("<div class=\"q\"><span class=\"st\" style=\"color:").Append(colors[0]).Append(";background:").Append(colors[1]).Append("\">").Append(st).Append("</span> <b>Q").Append(q.No).Append("</b> ").Append(H(q.Text));
                    var notes = new List<string>();
                    if (st == "FREE") notes.Add("शुरू में (कुछ किए बिना) ही सही आ गया।");
                    if (q.BrokenBy.Count > 0) notes.Add("ये पहले सही था, पर " + string.Join(", ", q.BrokenBy.ToArray()) + " करने के बाद गलत हो गया।");
                    if (q.AutoBy > 0) notes.Add("Q" + q.AutoBy + " करते ही ये अपने-आप सही हो गया।");
                    if (q.Skip != null)
                        notes.Add(q.Skip.StartsWith("✗") ? "Question में गड़बड़: " + q.Skip.Substring(1).Trim() : "खुद नहीं कर पाया: " + q.Skip);
                    if (q.ApplyNote != null) notes.Add("ध्यान दें: " + q.ApplyNote);
                    // Failed checks are listed only for questions that failed their own turn; a
                    // question broken later shows only its BrokenBy note.
                    if (!q.PassedOwnTurn && q.FailOuts != null)
                        foreach (var o in q.FailOuts)
                            notes.Add("✗ [" + o.Spec.check_type + "] " + (ppt ? "slide=" + o.Spec.para_no + " " : "") + "range='" + o.Spec.phrase + "' चाहिए='" + o.Spec.value1 + "' — " + appName + " में मिला:" + o.Note);
                    // Notes are encoded as one block and joined with newlines, which the pre-wrap
                    // style of the why class keeps visible.
                    if (notes.Count > 0) sb.Append("<div class=\"why\">").Append(H(string.Join("\n", notes.ToArray()))).Append("</div>");
                    sb.Append("</div>");
                }
                sb.Append("</section>");
            }
            sb.Append("</main></body></html>");
            return sb.ToString();
        }
    }
}
