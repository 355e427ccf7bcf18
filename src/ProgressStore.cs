/*
 * Stores the history of every typing and Office test as JSON in the user's AppData folder and
 * derives progress figures from it. The Record methods append attempts and pass wrong words or
 * questions on to MistakeBank. The file is loaded once, lazily, into a static Data object and
 * rewritten in full on each Add. The reading methods work on a list taken from All() and compute
 * per-kind summaries, still-open check types, weak topics ranked by how often they went wrong, and
 * recent exercises. Scores are rescaled to the current exam's maximum from ExamCatalog.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace ObdeLor.OfficeTrainer
{
    // Har test ka itihaas (typing, Word, Excel, PowerPoint) — sirf isi computer par (AppData).
    // My Progress ka graph, KPI aur kamzor topics isi se bante hain; Smart Practice bhi.
    // Galat shabd / prashn MistakeBank mein jaate hain (Record* hi use likhte hain).
    internal static class ProgressStore
    {
        /// <summary>
        /// Fixed invariant format for Attempt.at. When parses with this same pattern, so changing
        /// it makes older records read as DateTime.MinValue.
        /// </summary>
        private const string Stamp = "yyyy-MM-dd HH:mm:ss";

        // Ek check ka nateeja: topic key, check type, sahi/galat, aur galat hone par prashn.
        public sealed class Check
        {
            /// <summary>
            /// Short field names become the JSON property names in progress.json; renaming a field
            /// stops existing files from filling it.
            /// </summary>
            public string k;
            public string t;
            public bool ok;
            public string q;
        }

        /// <summary>
        /// One test sitting. Its public fields are what gets serialised; When and Pct are computed
        /// and marked JsonIgnore.
        /// </summary>
        public sealed class Attempt
        {
            public string kind;      // typing_hi | typing_en | word | excel | ppt
            public string src;       // practice | smart | drill | live | mytest
            public int ex;           // exercise id (live / mytest = 0)
            public string title;
            public double marks, max;
            public double wpm, acc;  // typing
            public int right, total; // office: prashn sahi / kul; typing: sahi / kul shabd
            public string at;        // "yyyy-MM-dd HH:mm:ss"
            public string exam;      // us samay ki exam (code)
            public Dictionary<string, int> errs;   // typing: group -> galtiyan
            public List<Check> checks;             // office: har check

            [JsonIgnore]
            public DateTime When
            {
                get
                {
                    DateTime t;
                    // A missing or unparseable timestamp gives DateTime.MinValue instead of
                    // throwing.
                    return DateTime.TryParseExact(at ?? "", Stamp, CultureInfo.InvariantCulture, DateTimeStyles.None, out t) ? t : DateTime.MinValue;
                }
            }

            /// <summary>0..1 of the attempt's own max.</summary>
            [JsonIgnore] public double Pct { get { return max > 0 ? marks / max : 0; } }
        }

        public sealed class Weak
        {
            public string Kind, Key, Name, Stat, Examples, Tip;
            public bool Improving, CanPractice;
            /// <summary>
            /// Rate is 1 minus the share of counted attempts that had a miss in this topic. For
            /// example, 2 misses in 5 attempts give 0.6.
            /// </summary>
            public double Rate;      // 0..1 mastery (bar)
        }

        public sealed class KindSummary
        {
            public int Count;
            public Attempt Last;
            /// <summary>
            /// All scores are on the current Max scale. PrevAvg5 stays -1 unless there are more
            /// than five scored attempts.
            /// </summary>
            public double LastScore, Max, Pass, Avg5, PrevAvg5, Best;
        }

        /// <summary>
        /// Order in which WeakTopics collects kinds before ranking them together.
        /// </summary>
        public static readonly string[] AllKinds = { "typing_hi", "typing_en", "word", "excel", "ppt" };

        private sealed class Data
        {
            public List<Attempt> attempts = new List<Attempt>();
        }

        /// <summary>
        /// Cached history. It is null until D is first read and is not reloaded from disk
        /// afterwards in the same run.
        /// </summary>
        private static Data _d;
        private static string Dir { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObdeLor"); } }
        private static string File_ { get { return Path.Combine(Dir, "progress.json"); } }

        private static Data D
        {
            get
            {
                // Ek baar load; file na ho ya kharab ho to khaali itihaas.
                if (_d != null) return _d;
                // Any read or JSON error is swallowed and leaves _d null, so a damaged file is
                // treated as empty history; the next Add then overwrites it.
                try { if (File.Exists(File_)) _d = JsonConvert.DeserializeObject<Data>(File.ReadAllText(File_)); }
                catch { }
                if (_d == null) _d = new Data();
                if (_d.attempts == null) _d.attempts = new List<Attempt>();
                // Null entries in the JSON are dropped, so readers can iterate attempts without
                // extra null checks.
                _d.attempts.RemoveAll(a => a == null);
                return _d;
            }
        }

        private static void Add(Attempt a)
        {
            // The attempt is appended in memory first, and the whole list is serialised on every
            // call, so each write grows with the size of the history.
            D.attempts.Add(a);
            // Likhna fail ho to is run ke liye yaad mein rehta hai.
            try { Directory.CreateDirectory(Dir); File.WriteAllText(File_, JsonConvert.SerializeObject(D)); } catch { }
        }

        private static Attempt New(string kind, int exId, string title, string src)
        {
            // Stamps local time and the current exam code at creation; the caller fills in marks
            // and counts.
            return new Attempt { kind = kind, ex = exId, title = title, src = src, at = DateTime.Now.ToString(Stamp, CultureInfo.InvariantCulture), exam = ExamCode() };
        }

        /// <summary>Oldest first; a new list on each call.</summary>
        public static List<Attempt> All() { return new List<Attempt>(D.attempts); }

        // ---------------------------------------------------------- recording

        public static void RecordTyping(TypingGrader.Report r, int exId, string title, string src)
        {
            // Test poora kiye bina band hua to report null hoti hai.
            if (r == null) return;
            // Any exception is logged through DialogRescue and swallowed, so recording never
            // interrupts showing the result.
            try
            {
                string kind = r.Hindi ? "typing_hi" : "typing_en";
                Attempt a = New(kind, exId, title, src);
                a.marks = r.Marks; a.max = r.MaxMarks; a.wpm = r.NetWpm; a.acc = r.Accuracy;
                a.right = r.CorrectWords; a.total = r.TotalWords;
                a.errs = new Dictionary<string, int>();
                // Put stores only positive counts, so errs lists just the groups that actually had
                // mistakes. "speed" is added as 1 when net WPM is below a positive qualifying
                // speed or marks are below the pass mark.
                Put(a.errs, "spell", r.FullErrors);
                Put(a.errs, "cap", r.CapitalErrors);
                Put(a.errs, "space", r.SpacingErrors);
                Put(a.errs, "improper", r.ImproperTyping);
                Put(a.errs, "omit", r.Omissions);
                Put(a.errs, "add", r.Additions);
                // Speed: qualifying speed se kam, ya pass ank se kam.
                if ((r.QualifyWpm > 0 && r.NetWpm < r.QualifyWpm) || r.Marks < r.PassMarks) a.errs["speed"] = 1;
                // The attempt is saved before MistakeBank is told, so if NoteTyping throws, the
                // attempt is still kept and the error is logged.
                Add(a);
                MistakeBank.NoteTyping(kind, r.Details);
            }
            catch (Exception ex) { DialogRescue.Log("progress typing: " + ex.Message); }
        }

        private static void Put(Dictionary<string, int> d, string k, int n) { if (n > 0) d[k] = n; }

        /// <summary>Launcher: Word or Excel practice; origins map a Smart Practice question to {exId, qNo}.</summary>
        public static void RecordOffice(bool excel, int exId, string title, string src, List<QuestionSpec> specs,
            List<bool> results, ResultDetails details, Func<int, double> marksFor, Dictionary<int, int[]> origins)
        {
            // The excel flag is mapped to the kind string. Origins let Smart Practice questions be
            // keyed by the exercise they came from.
            Office(excel ? "excel" : "word", exId, title, src, specs, results, details, marksFor, origins);
        }

        /// <summary>Live / My Test: kind "word" | "excel" | "ppt".</summary>
        public static void RecordOffice(string kind, int exId, string title, string src, List<QuestionSpec> specs,
            List<bool> results, ResultDetails details, Func<int, double> marksFor)
        {
            // Passes no origins, so each question is keyed by exId and its own q_no.
            Office(kind, exId, title, src, specs, results, details, marksFor, null);
        }

        private static void Office(string kind, int exId, string title, string src, List<QuestionSpec> specs,
            List<bool> results, ResultDetails details, Func<int, double> marksFor, Dictionary<int, int[]> origins)
        {
            // Submit ke bina band hua test: kuch nahi.
            if (results == null) return;
            try
            {
                bool excel = kind == "excel";
                List<List<QuestionSpec>> groups = Groups(specs);
                Attempt a = New(kind, exId, title, src);
                a.checks = new List<Check>();
                // total counts questions, not checks. max and marks add marksFor(q) for each
                // 1-based question number.
                a.total = results.Count;
                Dictionary<string, List<string>> questions = new Dictionary<string, List<string>>();
                for (int q = 1; q <= results.Count; q++)
                {
                    bool ok = results[q - 1];
                    double m = 0;
                    // If marksFor throws, the question is worth 0 marks but still counts in right
                    // and total.
                    try { m = marksFor(q); } catch { }
                    a.max += m;
                    if (ok) { a.marks += m; a.right++; }

                    // Har check ka nateeja details se; na mile to prashn ka nateeja uske sab checks par.
                    List<QuestionSpec> g = q <= groups.Count ? groups[q - 1] : null;
                    // Per-check outcomes from details take priority. Without them, every spec in
                    // the question's group gets the question's overall result; for example, a
                    // wrong question with two specs and no details records both checks as wrong.
                    List<CheckOutcome> outs = ResultForm.OutsOf(details, q - 1);
                    List<Check> mine = new List<Check>();
                    if (outs != null && outs.Count > 0)
                    {
                        foreach (CheckOutcome o in outs)
                            if (o != null && o.Spec != null) mine.Add(CheckOf(o.Spec, o.Ok, excel));
                    }
                    else if (g != null)
                        foreach (QuestionSpec s in g) mine.Add(CheckOf(s, ok, excel));
                    a.checks.AddRange(mine);

                    // MistakeBank key: Smart Practice set ka prashn apni asli exercise ke naam.
                    int srcEx = exId, srcQ = g != null ? g[0].q_no : q;
                    // An origins entry with at least two values redirects the key. For example,
                    // question 3 mapped to {12, 5} is keyed "12:5" instead of exId and the group's
                    // q_no.
                    int[] org;
                    if (origins != null && origins.TryGetValue(q, out org) && org != null && org.Length >= 2) { srcEx = org[0]; srcQ = org[1]; }
                    // Exercise ids of 0 or less skip MistakeBank, but their checks were already
                    // added to the attempt above.
                    if (srcEx <= 0) continue;     // live / built-in: practice mein dobara nahi milta
                    List<string> keys = null;
                    // A correct question is stored with null keys. A wrong one lists the topic
                    // keys of its failing checks, or all its topic keys if none of its checks
                    // failed individually.
                    if (!ok)
                    {
                        keys = mine.Where(c => !c.ok).Select(c => c.k).Distinct().ToList();
                        if (keys.Count == 0) keys = mine.Select(c => c.k).Distinct().ToList();
                    }
                    // If two questions map to the same exercise and question, the later one
                    // overwrites the earlier.
                    questions[srcEx + ":" + srcQ] = keys;
                }
                Add(a);
                MistakeBank.NoteQuestions(kind, questions);
            }
            catch (Exception ex) { DialogRescue.Log("progress office: " + ex.Message); }
        }

        private static Check CheckOf(QuestionSpec s, bool ok, bool excel)
        {
            string q = null;
            if (!ok)
            {
                // Only wrong checks keep question text, which is trimmed and cut to 90 characters
                // plus an ellipsis so weak-topic rows can show it as an example.
                q = (s.text ?? "").Trim();
                if (q.Length > 90) q = q.Substring(0, 90) + "…";
            }
            return new Check { k = Topics.KeyOf(s, excel), t = (s.check_type ?? "").Trim(), ok = ok, q = q };
        }

        // ---------------------------------------------------------- exam

        public static double MaxOf(string kind)
        {
            try
            {
                ExamInfo e = ExamCatalog.Current;
                // Typing max comes from the typing rules for that language, PowerPoint from its
                // own block, and Word or Excel from EffFor. A non-positive value or any exception
                // falls back to 25.
                double m = kind == "typing_hi" ? e.TypingRules().MaxHi : kind == "typing_en" ? e.TypingRules().MaxEn
                         : kind == "ppt" ? e.Ppt.max : e.EffFor(kind).max;
                return m > 0 ? m : 25;
            }
            catch { return 25; }
        }

        public static double PassOf(string kind)
        {
            try
            {
                ExamInfo e = ExamCatalog.Current;
                double p = kind == "typing_hi" ? e.TypingRules().PassHi : kind == "typing_en" ? e.TypingRules().PassEn
                         : kind == "ppt" ? e.Ppt.pass : e.PassFor(kind);
                // A pass mark of 0 is accepted; only a negative value or an exception gives 9.
                return p >= 0 ? p : 9;
            }
            catch { return 9; }
        }

        public static string ExamCode()
        {
            // Empty string when no exam is selected or the lookup throws.
            try { ExamInfo e = ExamCatalog.Current; return e == null ? "" : e.code ?? ""; } catch { return ""; }
        }

        // ---------------------------------------------------------- reading

        private static IEnumerable<Attempt> Of(List<Attempt> all, string kind)
        {
            if (all == null) yield break;
            foreach (Attempt a in all) if (a != null && a.kind == kind) yield return a;
        }

        private static bool IsTyping(string kind) { return kind == "typing_hi" || kind == "typing_en"; }

        public static HashSet<string> WrongTypes(List<Attempt> all, string kind) { return WrongTypes(all, kind, null); }

        /// <summary>
        /// Check types still open: wrong in an attempt and not right in any later one. With a
        /// focus topic, only the types that went wrong in that topic.
        /// </summary>
        public static HashSet<string> WrongTypes(List<Attempt> all, string kind, string focusKey)
        {
            // The key joins topic and check type with a newline, which Split below separates
            // again; later attempts overwrite earlier states for the same key.
            Dictionary<string, bool> open = new Dictionary<string, bool>();   // "key\ntype" -> khula
            foreach (Attempt a in Of(all, kind))
            {
                if (a.checks == null) continue;
                // Ek hi attempt mein sahi bhi aur galat bhi = khula.
                foreach (Check c in a.checks) if (c != null && c.ok) open[c.k + "\n" + c.t] = false;
                // Within one attempt, failures are written after passes, so a type that was both
                // right and wrong there ends up open. For example, wrong in attempt 1 and right in
                // attempt 2 gives closed, while right and wrong in the same attempt gives open.
                foreach (Check c in a.checks) if (c != null && !c.ok) open[c.k + "\n" + c.t] = true;
            }
            HashSet<string> res = new HashSet<string>();
            foreach (KeyValuePair<string, bool> kv in open)
            {
                if (!kv.Value) continue;
                string[] p = kv.Key.Split('\n');
                // Empty check types are never returned. With a focus key, only types from that
                // topic are kept.
                if (p[1].Length > 0 && (string.IsNullOrEmpty(focusKey) || p[0] == focusKey)) res.Add(p[1]);
            }
            return res;
        }

        public static KindSummary Summary(string kind, List<Attempt> all)
        {
            // PrevAvg5 starts at -1 to mean there is no earlier window.
            KindSummary s = new KindSummary { Max = MaxOf(kind), Pass = PassOf(kind), PrevAvg5 = -1 };
            // Ank aaj ki exam ke max par: pichhle tests bhi isi pass ank se milte hain.
            List<double> sc = new List<double>();
            foreach (Attempt a in Of(all, kind))
            {
                // Drill sittings are left out of all scores here, including Last.
                if (a.src == "drill") continue;
                // Each attempt's own percentage is rescaled to today's max. For example, 12 out of
                // 20 with Max 25 gives 15.
                sc.Add(a.Pct * s.Max);
                s.Last = a;
            }
            s.Count = sc.Count;
            if (sc.Count == 0) return s;
            s.LastScore = sc[sc.Count - 1];
            // Average of the last five scores, or of all of them when there are fewer than five.
            s.Avg5 = sc.Skip(Math.Max(0, sc.Count - 5)).Average();
            int from = Math.Max(0, sc.Count - 10);
            // Average of up to five scores just before the last five. With 8 scores, from = 0 and
            // it covers indexes 0 to 2; with 12, from = 2 and it covers 2 to 6.
            if (sc.Count > 5) s.PrevAvg5 = sc.GetRange(from, sc.Count - 5 - from).Average();
            s.Best = sc.Max();
            return s;
        }

        // Pehle aadhe se baad ka aadha behtar (kam galti)?
        private static bool Improving(List<double> miss)
        {
            // With an odd count, the later half is the smaller one. For [1,1,0], half is 1, so [0]
            // is compared with [1,1] and the result is true.
            int n = miss.Count;
            if (n < 2) return false;
            int half = n / 2;
            return miss.Skip(n - half).Average() < miss.Take(n - half).Average();
        }

        public static List<Weak> OfficeWeak(List<Attempt> all, string kind) { return Ranked(OfficeMisses(all, kind)); }

        // Sabse zyada baar galat pehle; barabari par kam mastery pehle.
        private static List<Weak> Ranked(IEnumerable<KeyValuePair<int, Weak>> l)
        {
            // The miss count is the primary key, and ties put the lower Rate first.
            return l.OrderByDescending(p => p.Key).ThenBy(p => p.Value.Rate).Select(p => p.Value).ToList();
        }

        // Har topic ke saath: kitni baar galat hua.
        private static List<KeyValuePair<int, Weak>> OfficeMisses(List<Attempt> all, string kind)
        {
            bool excel = kind == "excel";
            Dictionary<string, List<double>> miss = new Dictionary<string, List<double>>();
            Dictionary<string, Dictionary<string, int>> types = new Dictionary<string, Dictionary<string, int>>();
            Dictionary<string, string> example = new Dictionary<string, string>();
            foreach (Attempt a in Of(all, kind))
            {
                if (a.checks == null) continue;
                // Within one attempt, each topic counts once: as wrong if any of its checks
                // failed.
                Dictionary<string, bool> wrong = new Dictionary<string, bool>();
                foreach (Check c in a.checks)
                {
                    if (c == null || c.k == null) continue;
                    bool w; wrong.TryGetValue(c.k, out w);
                    wrong[c.k] = w || !c.ok;
                    if (c.ok) continue;
                    if (!types.ContainsKey(c.k)) types[c.k] = new Dictionary<string, int>();
                    // Counts failed check types per topic; the most frequent type later supplies
                    // the tip.
                    int n; types[c.k].TryGetValue(c.t ?? "", out n); types[c.k][c.t ?? ""] = n + 1;
                    // The latest failing question text wins as the topic's example.
                    if (!string.IsNullOrEmpty(c.q)) example[c.k] = c.q;
                }
                foreach (KeyValuePair<string, bool> kv in wrong)
                {
                    if (!miss.ContainsKey(kv.Key)) miss[kv.Key] = new List<double>();
                    // Adds one 0/1 entry per attempt that touched the topic, in attempt order,
                    // which Improving then splits into halves.
                    miss[kv.Key].Add(kv.Value ? 1 : 0);
                }
            }
            List<KeyValuePair<int, Weak>> res = new List<KeyValuePair<int, Weak>>();
            foreach (KeyValuePair<string, List<double>> kv in miss)
            {
                int bad = (int)kv.Value.Sum();
                if (bad == 0) continue;
                // types has an entry for every topic with bad > 0, because a failed check adds to
                // both maps.
                string topType = types[kv.Key].OrderByDescending(t => t.Value).First().Key;
                string ex;
                example.TryGetValue(kv.Key, out ex);
                res.Add(new KeyValuePair<int, Weak>(bad, new Weak
                {
                    Kind = kind, Key = kv.Key, Name = Topics.NameOf(kv.Key),
                    Stat = kv.Value.Count + " में से " + bad + " बार गलत",
                    Rate = 1 - bad / (double)kv.Value.Count,
                    Improving = Improving(kv.Value),
                    Examples = ex == null ? null : "जैसे: " + ex,
                    Tip = Topics.TipOf(topType, excel),
                    CanPractice = WrongTypes(all, kind, kv.Key).Count > 0 || MistakeBank.OpenQuestions(kind, kv.Key).Count > 0
                }));
            }
            return res;
        }

        // Typing ke galti-group: naam aur salah.
        private static readonly string[][] TypingGroups =
        {
            new[] { "spell", "गलत शब्द (Spelling)", "शब्द को ध्यान से पढ़कर टाइप करें — जल्दी में अक्षर न बदलें।" },
            new[] { "space", "Space की गलती", "हर शब्द के बाद एक ही Space दें — न छोड़ें, न दो बार।" },
            new[] { "cap", "Capital / small letter", "Capital अक्षर के लिए Shift सही समय पर दबाएँ।" },
            new[] { "improper", "गलत keys (मात्रा / आधा अक्षर)", "मात्रा और आधे अक्षर की सही key, सही क्रम में दबाएँ।" },
            new[] { "omit", "शब्द छूटना", "नज़र passage की पंक्ति पर रखें — कोई शब्द या पंक्ति न छूटे।" },
            new[] { "add", "Extra शब्द", "जो passage में लिखा है वही टाइप करें — अपनी ओर से शब्द न जोड़ें।" },
            new[] { "speed", "Speed", "रोज़ पूरा passage समय पर टाइप करें — speed अपने आप बढ़ेगी।" },
        };

        /// <summary>
        /// For each error group, bad counts the tests that had that error, while Improving uses the
        /// raw counts. For example, spell counts [3,0,1] give bad = 2, Rate = 1/3, and Improving
        /// true, since [1] averages below [3,0].
        /// </summary>
        private static List<KeyValuePair<int, Weak>> TypingMisses(List<Attempt> all, string kind)
        {
            // Drill (Smart Practice ke shabd) kamzori ka naap nahi.
            List<Attempt> rows = Of(all, kind).Where(a => a.src != "drill" && a.errs != null).ToList();
            List<KeyValuePair<int, Weak>> res = new List<KeyValuePair<int, Weak>>();
            if (rows.Count == 0) return res;
            string lang = kind == "typing_hi" ? "हिंदी Typing — " : "English Typing — ";
            foreach (string[] g in TypingGroups)
            {
                List<double> counts = rows.Select(a => { int n; a.errs.TryGetValue(g[0], out n); return (double)n; }).ToList();
                int bad = counts.Count(c => c > 0);
                if (bad == 0) continue;
                // Only word-level groups have per-word entries in MistakeBank. Omit, add and speed
                // are practised with full passages, so CanPractice is true for them.
                bool words = g[0] != "omit" && g[0] != "add" && g[0] != "speed";
                List<MistakeBank.WordEntry> open = words ? MistakeBank.OpenWords(kind, g[0]) : new List<MistakeBank.WordEntry>();
                res.Add(new KeyValuePair<int, Weak>(bad, new Weak
                {
                    Kind = kind, Key = kind + ":" + g[0], Name = lang + g[1],
                    Stat = rows.Count + " में से " + bad + " test में गलती",
                    Rate = 1 - bad / (double)rows.Count,
                    Improving = Improving(counts),
                    Examples = open.Count == 0 ? null : "जैसे: " + string.Join(",  ", open.Take(6).Select(w => w.u).ToArray()),
                    Tip = g[2],
                    // Chhute / extra shabd aur speed poore passage se sudharte hain.
                    CanPractice = !words || open.Count > 0
                }));
            }
            return res;
        }

        public static List<Weak> WeakTopics(List<Attempt> all, int top) { return WeakTopics(all, top, null); }

        /// <summary>Topics of the given kinds (null = all) that went wrong most often, at most top.</summary>
        public static List<Weak> WeakTopics(List<Attempt> all, int top, List<string> kinds)
        {
            List<KeyValuePair<int, Weak>> res = new List<KeyValuePair<int, Weak>>();
            foreach (string k in AllKinds)
                if (kinds == null || kinds.Contains(k))
                    res.AddRange(IsTyping(k) ? TypingMisses(all, k) : OfficeMisses(all, k));
            // Typing and Office rows are merged before ranking, so the miss counts compete across
            // kinds; a negative top gives an empty list.
            return Ranked(res).Take(Math.Max(0, top)).ToList();
        }

        /// <summary>Exercise ids of the last n sittings of a real exercise of this kind.</summary>
        public static HashSet<int> RecentExercises(List<Attempt> all, string kind, int n)
        {
            HashSet<int> res = new HashSet<int>();
            int seen = 0;
            // Walks from newest to oldest, counting qualifying attempts. Repeats of one exercise
            // count toward n but add a single id, so the set can hold fewer than n ids.
            for (int i = (all == null ? 0 : all.Count) - 1; i >= 0 && seen < n; i--)
            {
                Attempt a = all[i];
                if (a == null || a.kind != kind || a.ex <= 0) continue;
                res.Add(a.ex);
                seen++;
            }
            return res;
        }

        /// <summary>Specs grouped by q_no in first-appearance order (one group per question).</summary>
        public static List<List<QuestionSpec>> Groups(List<QuestionSpec> specs)
        {
            List<List<QuestionSpec>> res = new List<List<QuestionSpec>>();
            if (specs == null) return res;
            Dictionary<int, List<QuestionSpec>> by = new Dictionary<int, List<QuestionSpec>>();
            foreach (QuestionSpec s in specs)
            {
                if (s == null) continue;
                List<QuestionSpec> l;
                // The first time a q_no appears, its list is added to res, which keeps question
                // order. Later specs with the same q_no join that list even when they are not
                // adjacent.
                if (!by.TryGetValue(s.q_no, out l)) { l = new List<QuestionSpec>(); by[s.q_no] = l; res.Add(l); }
                l.Add(s);
            }
            return res;
        }
    }
}
