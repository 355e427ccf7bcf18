/*
 * Holds exam settings read from JSON (typing, Word/Excel efficiency and optional PowerPoint rules)
 * and turns them into grading inputs, replacing missing or out-of-range values with fixed
 * defaults. ExamCatalog loads exams.json from the per-user ApplicationData folder the first time
 * All or Current is read. It drops unusable entries, falls back to a built-in entry when none
 * remain, and keeps the chosen exam code in exam.txt. Apply saves a new list and reports whether
 * the cleaned list changed. ExamPickerForm measures every card before creating any, so all cards
 * share the tallest height, and then paints each card with the same measuring helpers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>एक भाषा (English / हिंदी) के टाइपिंग नियम।</summary>
    public class ExamLangRules
    {
        public int qualify_wpm;
        /// <summary>
        /// A minutes value of 0 makes TypingMinutes fall back to the typing-level minutes, and then
        /// to 10.
        /// </summary>
        public int words = 500, minutes;
        /// <summary>
        /// TypingRules replaces a per_word or max of zero or less with 0.05 or 25. It replaces only
        /// a negative pass with 9, so a pass of 0 is kept.
        /// </summary>
        public double per_word = 0.05, max = 25, pass = 9;
        /// <summary>
        /// TypingRules clamps these and the next three fields to zero or more, so a negative value
        /// acts as 0.
        /// </summary>
        public double max_error_pct, min_accuracy;
        public int min_words;
        public double deduct;
        public double factor;
        /// <summary>
        /// Any value starting with "unicode" sets UnicodeHindi in TypingRules. HindiLayoutName maps
        /// the exact values to display labels.
        /// </summary>
        public string layout = "krutidev";
        /// <summary>
        /// Passed on as text, and null becomes an empty string.
        /// </summary>
        public string slabs = "";
    }

    /// <summary>टाइपिंग की गणना के नियम।</summary>
    public class ExamTypingCalc
    {
        /// <summary>
        /// Clamped to zero or more in TypingRules.
        /// </summary>
        public double ignore_percent;
        /// <summary>
        /// Any value other than "keystrokes", including null, becomes "words".
        /// </summary>
        public string unit = "words";                // words|keystrokes
        /// <summary>
        /// Zero or negative becomes 5.
        /// </summary>
        public int chars_per_word = 5;
        /// <summary>
        /// Only the exact value "allotted" sets TimeAllotted. Anything else means time used.
        /// </summary>
        public string time_basis = "used";           // used|allotted
        public bool case_sensitive = true;
        // त्रुटि-वर्ग → भार (0–100); केवल मान्य कुंजियाँ लागू, शेष पूर्वनिर्धारित।
        public Dictionary<string, double> weights = new Dictionary<string, double>();
        /// <summary>
        /// Any value other than "word_chars" becomes "fixed".
        /// </summary>
        public string penalty_mode = "fixed";   // fixed | word_chars
        /// <summary>
        /// A negative value becomes 1. Zero is kept.
        /// </summary>
        public double penalty_units = 1.0;
        /// <summary>
        /// Only "passage" and "units" are kept. Every other value becomes "typed".
        /// </summary>
        public string error_base = "typed";     // typed | passage | units
        /// <summary>
        /// Null or empty becomes "per_word". Any other string is passed on unchanged.
        /// </summary>
        public string marks_mode = "per_word";
    }

    public class ExamTypingRules
    {
        public bool highlight;
        public int minutes = 10;                   // भाषा के minutes 0 हों तो यही
        public bool backspace = true;
        /// <summary>
        /// Only "wpm" turns on WpmMode in TypingRules. Any other value scores by marks.
        /// </summary>
        public string result = "marks";
        public ExamLangRules en = new ExamLangRules();
        /// <summary>
        /// Hindi starts from different defaults (400 words, 0.0625 per word). TypingRules rebuilds
        /// the same defaults when a JSON null replaces this object.
        /// </summary>
        public ExamLangRules hi = new ExamLangRules { words = 400, per_word = 0.0625 };
        public ExamTypingCalc calc = new ExamTypingCalc();
    }
    public class ExamEfficiencyRules
    {
        public double negative;
        public int question_limit;
        public int minutes = 10, questions = 15;
        public double max = 25, pass = 9;
        /// <summary>
        /// ParseScheme skips a malformed segment on its own instead of rejecting the whole string.
        /// It stretches the last segment's end to 1000.
        /// </summary>
        public string scheme = "1-7:1, 8-13:2, 14-15:3";   // खंड: पहले..अंतिम प्रश्न : अंक
        public string partial = "none";
        public string word_font = "devlys";
        public bool show_guide = true;
    }

    /// <summary>PowerPoint दक्षता के नियम — परीक्षा में ऐच्छिक।</summary>
    public class ExamPptRules
    {
        /// <summary>
        /// PptOn needs both a non-null ppt and this flag set.
        /// </summary>
        public bool enabled;
        public double negative;
        public int minutes = 10, questions = 10;
        public double max = 20, pass = 8;
        public string scheme = "1-10:2";          // ExamEfficiencyRules का खंड-नियम जैसा
        public string partial = "none";
        public bool show_guide = true;
    }

    public class ExamRules
    {
        public ExamTypingRules typing = new ExamTypingRules();
        public ExamEfficiencyRules efficiency = new ExamEfficiencyRules();
        /// <summary>
        /// ChipsOf turns each string into an "extra" chip, but only when the exam has no explicit
        /// chips.
        /// </summary>
        public List<string> chips = new List<string>();                  // अतिरिक्त बैज
    }

    public class ExamChip
    {
        public string text;
        /// <summary>
        /// Kinds not listed in ChipColors, "extra" among them, get the default colours.
        /// </summary>
        public string kind;        // typing_en / typing_hi / word / excel / ppt / extra
    }

    /// <summary>एक परीक्षा = नाम + रंग + अभ्यास चयन + नियम।</summary>
    public class ExamInfo
    {
        /// <summary>
        /// Pick matches code exactly, and Select saves it to exam.txt. SetList drops an entry whose
        /// code or name is blank or whitespace.
        /// </summary>
        public string code, name, @short, color, region, note;
        /// <summary>
        /// When the requested code is not found, Pick takes the first entry with this set.
        /// </summary>
        public bool is_default;
        public List<int> ids;                       // null = सभी अभ्यास
        public ExamRules rules = new ExamRules();
        public List<ExamChip> chips = new List<ExamChip>();
        /// <summary>
        /// Count returns 0 for a missing type or a null dictionary.
        /// </summary>
        public Dictionary<string, int> counts = new Dictionary<string, int>();   // type => संख्या
        public ExamPptRules ppt;                                   // PowerPoint नियम (null = नहीं)
        public ExamEfficiencyRules word, excel;                    // Word/Excel के अलग नियम (null = वही Eff)
        /// <summary>
        /// JsonIgnore keeps this false on every deserialized entry. FromServer depends on that to
        /// tell a loaded list from the built-in fallback.
        /// </summary>
        [JsonIgnore] public bool BuiltIn;                          // अंतर्निहित RSSB प्रविष्टि
        /// <summary>प्रकार के हिसाब से दक्षता का नियम (Word/Excel अलग)।</summary>
        public ExamEfficiencyRules EffFor(string type)
        { if (type == "word" && word != null) return word; if (type == "excel" && excel != null) return excel; return Eff; }

        /// <summary>प्रकार के हिसाब से खंड-नियम (अलग नियम न हो तो Scheme)।</summary>
        public double[][] SchemeFor(string type)
        { ExamEfficiencyRules r = EffFor(type); if ((type == "word" && word != null) || (type == "excel" && excel != null)) return ParseScheme(r.scheme ?? ""); return Scheme(); }

        /// <summary>प्रकार के हिसाब से उत्तीर्ण-अंक (अलग नियम न हो तो EfficiencyPass)।</summary>
        public double PassFor(string type)
        { if ((type == "word" && word != null) || (type == "excel" && excel != null)) { double p = EffFor(type).pass; return p >= 0 ? p : 9; } return EfficiencyPass; }

        /// <summary>PowerPoint चालू है?</summary>
        [JsonIgnore] public bool PptOn { get { return ppt != null && ppt.enabled; } }
        /// <summary>
        /// Returns a new default object when ppt is null, so reads need no null check. Changes made
        /// to that object are not kept, because it is never assigned back to ppt.
        /// </summary>
        [JsonIgnore] public ExamPptRules Ppt { get { return ppt ?? new ExamPptRules(); } }
        /// <summary>
        /// A null ppt parses an empty string, which yields no segments, so the result is null.
        /// </summary>
        public double[][] PptScheme() { return ParseScheme(ppt != null ? ppt.scheme : ""); }

        [JsonIgnore] public System.Drawing.Color Accent
        {
            get
            {
                // Only the seven-character "#RRGGBB" form is parsed. Any other form, or a parse
                // exception, falls through to the fixed fallback colour.
                try { string h = (color ?? "").Trim(); if (h.Length == 7 && h[0] == '#') return System.Drawing.ColorTranslator.FromHtml(h); } catch { }
                return System.Drawing.Color.FromArgb(27, 58, 138);
            }
        }
        /// <summary>
        /// Uses the trimmed short name, or "EX" when it is blank.
        /// </summary>
        [JsonIgnore] public string Logo { get { return !string.IsNullOrWhiteSpace(@short) ? @short.Trim() : "EX"; } }
        public int Count(string type)
        { int n; return counts != null && counts.TryGetValue(type, out n) ? n : 0; }

        /// <summary>परीक्षा के टाइपिंग नियम → स्कोरिंग के नियम।</summary>
        internal TypingGrader.Rules TypingRules()
        {
            // Each level tolerates null, so a partly filled JSON still yields complete rules.
            ExamTypingRules t = rules != null && rules.typing != null ? rules.typing : new ExamTypingRules();
            ExamLangRules en = t.en ?? new ExamLangRules(), hi = t.hi ?? new ExamLangRules { words = 400, per_word = 0.0625 };
            ExamTypingCalc cc = t.calc ?? new ExamTypingCalc();
            // Starts from the grader's default weights. A key the defaults lack is ignored, and so
            // is a value outside 0–100 such as 150 or -1. In both cases the default for that class
            // stays.
            Dictionary<string, double> wts = TypingGrader.Rules.DefaultWeights();
            if (cc.weights != null)
                foreach (KeyValuePair<string, double> kv in cc.weights)   // मान्य कुंजियाँ ही; शेष पूर्वनिर्धारित
                    if (wts.ContainsKey(kv.Key) && kv.Value >= 0 && kv.Value <= 100) wts[kv.Key] = kv.Value;
            // Every field is sanitized on its own. For example, en.per_word = 0 becomes 0.05,
            // en.pass = -1 becomes 9, and en.pass = 0 stays 0.
            return new TypingGrader.Rules
            {
                PerWordEn = en.per_word > 0 ? en.per_word : 0.05, PerWordHi = hi.per_word > 0 ? hi.per_word : 0.0625,
                MaxEn = en.max > 0 ? en.max : 25, MaxHi = hi.max > 0 ? hi.max : 25,
                PassEn = en.pass >= 0 ? en.pass : 9, PassHi = hi.pass >= 0 ? hi.pass : 9,
                QualifyWpmEn = Math.Max(0, en.qualify_wpm), QualifyWpmHi = Math.Max(0, hi.qualify_wpm),
                WpmMode = t.result == "wpm", Backspace = t.backspace,
                Unit = cc.unit == "keystrokes" ? "keystrokes" : "words", CharsPerWord = cc.chars_per_word > 0 ? cc.chars_per_word : 5,
                TimeAllotted = cc.time_basis == "allotted", CaseSensitive = cc.case_sensitive, Weights = wts,
                IgnorePercent = Math.Max(0, cc.ignore_percent),
                PenaltyMode = cc.penalty_mode == "word_chars" ? "word_chars" : "fixed",
                PenaltyUnits = cc.penalty_units >= 0 ? cc.penalty_units : 1,
                ErrorBase = (cc.error_base == "passage" || cc.error_base == "units") ? cc.error_base : "typed",
                MarksMode = string.IsNullOrEmpty(cc.marks_mode) ? "per_word" : cc.marks_mode,
                SlabsEn = en.slabs ?? "", SlabsHi = hi.slabs ?? "",
                DeductEn = Math.Max(0, en.deduct), DeductHi = Math.Max(0, hi.deduct),
                FactorEn = Math.Max(0, en.factor), FactorHi = Math.Max(0, hi.factor),
                MaxErrPctEn = Math.Max(0, en.max_error_pct), MaxErrPctHi = Math.Max(0, hi.max_error_pct),
                MinAccEn = Math.Max(0, en.min_accuracy), MinAccHi = Math.Max(0, hi.min_accuracy),
                MinWordsEn = Math.Max(0, en.min_words), MinWordsHi = Math.Max(0, hi.min_words),
                UnicodeHindi = (hi.layout ?? "").StartsWith("unicode")
            };
        }

        /// <summary>
        /// Uses the general efficiency scheme. SchemeFor calls this unless a separate Word or Excel
        /// rule exists.
        /// </summary>
        public double[][] Scheme() { return ParseScheme(rules != null && rules.efficiency != null ? rules.efficiency.scheme ?? "" : ""); }

        /// <summary>"1-7:1, 8-13:2" जैसा पाठ → खंड सारणी {पहला, अंतिम, अंक} (अंतिम खंड खुला = 1000)।</summary>
        private static double[][] ParseScheme(string s)
        {
            // Turns a scheme string into rows of {first, last, marks}, or null. For example,
            // "1-7:1, 8-13:2, 14-15:3" becomes {1,7,1}, {8,13,2}, {14,1000,3}.
            List<double[]> list = new List<double[]>();
            s = s ?? "";
            // Commas and semicolons both separate segments, and empty pieces are dropped.
            foreach (string raw in s.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = raw.Split(':');
                // A segment needs exactly one colon, or it is skipped.
                if (kv.Length != 2) continue;
                string[] range = kv[0].Split('-');
                int lo, hi;
                if (!int.TryParse(range[0].Trim(), out lo)) continue;
                // A segment without a dash, such as "5:2", covers the single question 5–5.
                if (range.Length > 1) { if (!int.TryParse(range[1].Trim(), out hi)) continue; } else hi = lo;
                double marks;
                // The invariant culture makes "0.5" parse the same way whatever the system's
                // decimal separator is.
                if (!double.TryParse(kv[1].Trim(), System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out marks)) continue;
                // Rejects a start below 1, an end before the start, and negative marks. Segments
                // are not sorted or checked for overlap.
                if (lo >= 1 && hi >= lo && !(marks < 0)) list.Add(new double[] { lo, hi, marks });
            }
            // Callers get null rather than an empty array when nothing valid was found.
            if (list.Count == 0) return null;
            // The last segment in text order is stretched to 1000, whatever end was written.
            // Questions past the last listed number then score like that segment.
            list[list.Count - 1][1] = 1000;   // खुला अंतिम खंड
            return list.ToArray();
        }
        public int TypingMinutes(bool hindi)
        {
            ExamTypingRules t = rules != null && rules.typing != null ? rules.typing : new ExamTypingRules();
            ExamLangRules lr = hindi ? t.hi : t.en;
            // Order of preference: the language's own minutes, then the typing-level minutes, then
            // 10.
            return lr != null && lr.minutes > 0 ? lr.minutes : (t.minutes > 0 ? t.minutes : 10);
        }
        /// <summary>
        /// Returns a fresh default object when efficiency rules are missing. It is not stored on
        /// the exam.
        /// </summary>
        [JsonIgnore] public ExamEfficiencyRules Eff { get { return rules != null && rules.efficiency != null ? rules.efficiency : new ExamEfficiencyRules(); } }
        /// <summary>
        /// A pass of 0 is kept, and only a negative pass becomes 9.
        /// </summary>
        public double EfficiencyPass { get { return rules != null && rules.efficiency != null && rules.efficiency.pass >= 0 ? rules.efficiency.pass : 9; } }
        public string HindiLayoutName
        {
            get
            {
                // A null or unknown layout falls to the Krutidev label.
                string l = rules != null && rules.typing != null && rules.typing.hi != null ? rules.typing.hi.layout : "krutidev";
                return l == "unicode_inscript" ? "Mangal · Inscript" : (l == "unicode_remington" ? "Mangal · Remington GAIL" : (l == "unicode" ? "Mangal (Unicode)" : "Krutidev 010 · Remington"));
            }
        }
    }

    internal static class ExamCatalog
    {
        /// <summary>
        /// Null until the first Load. After SetList it is never empty.
        /// </summary>
        static List<ExamInfo> _all;
        static ExamInfo _current;

        /// <summary>
        /// The folder under the user's roaming ApplicationData that holds both files.
        /// </summary>
        static string Dir { get { return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "ObdeLor"); } }
        static string ListFile { get { return System.IO.Path.Combine(Dir, "exams.json"); } }
        static string ChoiceFile { get { return System.IO.Path.Combine(Dir, "exam.txt"); } }

        /// <summary>
        /// Reading All or Current loads the list on first use.
        /// </summary>
        public static List<ExamInfo> All { get { if (_all == null) Load(); return _all; } }
        /// <summary>
        /// Resolved once from the saved choice and cached. After that, only SetList or Select
        /// changes it.
        /// </summary>
        public static ExamInfo Current { get { if (_all == null) Load(); if (_current == null) _current = Pick(ReadChoice()); return _current; } }

        /// <summary>क्या सूची सर्वर से आई?</summary>
        public static bool FromServer { get { return All.Count > 0 && !All[0].BuiltIn; } }

        /// <summary>
        /// ids = null makes this entry include every exercise. BuiltIn marks it as not coming from
        /// a loaded list.
        /// </summary>
        public static ExamInfo BuiltInRssb()
        {
            return new ExamInfo { code = "rssb_ldc", name = "RSSB LDC / JA", @short = "RSSB", color = "#1b3a8a",
                region = "Rajasthan", note = "", is_default = true, BuiltIn = true, ids = null, rules = new ExamRules { chips=new List<string>{"Live Test रोज़"} } };
        }

        public static void Load()
        {
            List<ExamInfo> list = null;
            try
            {
                // A missing file or a JSON error leaves list null. SetList then falls back to the
                // built-in entry.
                if (System.IO.File.Exists(ListFile))
                    list = JsonConvert.DeserializeObject<List<ExamInfo>>(System.IO.File.ReadAllText(ListFile));
            }
            catch { list = null; }
            SetList(list);
        }

        static void SetList(List<ExamInfo> list)
        {
            // Fills null rules, chips and counts on the entries it keeps. It changes the passed
            // objects in place.
            List<ExamInfo> clean = new List<ExamInfo>();
            if (list != null)
                foreach (ExamInfo e in list)
                    if (e != null && !string.IsNullOrWhiteSpace(e.code) && !string.IsNullOrWhiteSpace(e.name))
                    {
                        if (e.rules == null) e.rules = new ExamRules();
                        if (e.chips == null) e.chips = new List<ExamChip>();
                        if (e.counts == null) e.counts = new Dictionary<string, int>();
                        clean.Add(e);
                    }
            // Guarantees that _all always has at least one entry.
            if (clean.Count == 0) clean.Add(BuiltInRssb());
            _all = clean;
            // Keeps the earlier selection by code if it is still in the list, or else uses the
            // saved choice. Pick supplies a default when neither matches.
            _current = Pick(_current != null ? _current.code : ReadChoice());
        }

        /// <summary>
        /// Lookup order: exact code, then the first is_default entry, then the first entry, then a
        /// new built-in entry when _all is null or empty.
        /// </summary>
        static ExamInfo Pick(string code)
        {
            List<ExamInfo> list = _all ?? new List<ExamInfo>();
            if (!string.IsNullOrEmpty(code))
                foreach (ExamInfo e in list) if (e.code == code) return e;
            foreach (ExamInfo e in list) if (e.is_default) return e;
            return list.Count > 0 ? list[0] : BuiltInRssb();
        }

        /// <summary>
        /// When the code is unknown, Pick substitutes another exam, and that exam's code is the one
        /// saved. Write failures are ignored, so the choice may last only for this session.
        /// </summary>
        public static void Select(string code)
        {
            _current = Pick(code);
            try { System.IO.Directory.CreateDirectory(Dir); System.IO.File.WriteAllText(ChoiceFile, _current.code); } catch { }
        }

        static string ReadChoice()
        {
            // Returns the trimmed file text, or null when the file is missing or cannot be read.
            try { return System.IO.File.Exists(ChoiceFile) ? System.IO.File.ReadAllText(ChoiceFile).Trim() : null; } catch { return null; }
        }
        /// <summary>
        /// Reads the file again on every call.
        /// </summary>
        public static bool HasChoice { get { return !string.IsNullOrEmpty(ReadChoice()); } }

        /// <summary>नई सूची सहेजकर लागू करो; चुनी परीक्षा न रहे तो default या पहली। सूची बदली तो true।</summary>
        public static bool Apply(List<ExamInfo> fresh)
        {
            // Null or empty input changes nothing and saves nothing.
            if (fresh == null || fresh.Count == 0) return false;
            if (_all == null) Load();
            // Snapshots the current list as JSON. JsonIgnore members such as BuiltIn and Accent
            // are left out of the comparison.
            string before = JsonConvert.SerializeObject(_all);
            // Saves the raw input, including entries SetList will drop. A failed write is ignored,
            // but the list is still applied.
            try { System.IO.Directory.CreateDirectory(Dir); System.IO.File.WriteAllText(ListFile, JsonConvert.SerializeObject(fresh)); } catch { }
            SetList(fresh);
            // Compares the cleaned list. Reordering entries or changing any serialized field
            // counts as a change.
            return JsonConvert.SerializeObject(_all) != before;
        }

        /// <summary>क्या यह अभ्यास अभी चुनी हुई परीक्षा में है? (ids null = सब)</summary>
        public static bool Has(ExerciseInfo e)
        {
            // Reading Current may trigger the first load.
            ExamInfo ex = Current;
            if (ex == null || ex.ids == null || e == null) return true;
            if (e.id <= 0) return true;    // बिना id वाला अभ्यास हर परीक्षा में
            return ex.ids.Contains(e.id);
        }
    }

    /// <summary>परीक्षा चुनने का संवाद — हर परीक्षा एक कार्ड (लोगो, नाम, क्षेत्र, रंगीन बैज)।</summary>
    internal sealed class ExamPickerForm : Form
    {
        /// <summary>
        /// Stays null unless a card is clicked. Escape closes the dialog without setting it.
        /// </summary>
        public string ChosenCode { get; private set; }
        public ExamPickerForm(List<ExamInfo> exams, string currentCode)
        {
            Text = "Exam चुनें";
            FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = UI.Bg;
            Font = new System.Drawing.Font("Segoe UI", 10f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            // Scale factor from screen DPI, never below 1. Automatic scaling is off, so S()
            // applies this factor by hand.
            try { using (System.Drawing.Graphics g0 = CreateGraphics()) _k = Math.Max(1f, g0.DpiX / 96f); } catch { _k = 1f; }

            System.Drawing.Font headFont = new System.Drawing.Font("Segoe UI", 14f, System.Drawing.FontStyle.Bold);
            Label heading = new Label
            {
                Dock = DockStyle.Top, Height = TextRenderer.MeasureText("Ayआप", headFont).Height + S(30),
                Padding = new System.Windows.Forms.Padding(S(22), 0, 0, 0), Text = "आप किस exam की तैयारी कर रहे हैं?",
                Font = headFont, ForeColor = UI.Ink, UseMnemonic = false, TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                BackColor = System.Drawing.Color.White
            };

            FlowLayoutPanel list = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.LeftToRight, WrapContents = true,
                Padding = new System.Windows.Forms.Padding(S(16), S(14), S(8), S(14)), BackColor = UI.Bg
            };
            // DoubleBuffered is protected, so reflection sets it to reduce flicker while
            // scrolling. Any failure is ignored.
            try { typeof(Control).GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(list, true, null); } catch { }
            _cardW = S(360);
            _cardH = 0;   // सभी कार्ड सबसे ऊँचे कार्ड जितने
            // Every height is measured before any card exists, because MakeCard sizes each card
            // from _cardH.
            foreach (ExamInfo ex in exams) _cardH = Math.Max(_cardH, CardHeight(ex, ex.code == currentCode));
            foreach (ExamInfo ex in exams) list.Controls.Add(MakeCard(ex, ex.code == currentCode));

            // One or two exams get one column each, three or four exams get 2 columns, and more
            // get 3. For example, 5 exams give 3 columns and (5+2)/3 = 2 rows.
            int cols = exams.Count <= 2 ? Math.Max(1, exams.Count) : (exams.Count <= 4 ? 2 : 3);
            int rows = (exams.Count + cols - 1) / cols;
            // Uses the working area of the screen under the mouse pointer.
            System.Drawing.Rectangle wa = System.Windows.Forms.Screen.FromPoint(System.Windows.Forms.Cursor.Position).WorkingArea;
            // Width covers the cards with their right margins, the panel padding and a scrollbar,
            // and is at least S(480).
            int wideW = Math.Max(S(480), cols * (_cardW + S(14)) + S(16) + S(8) + System.Windows.Forms.SystemInformation.VerticalScrollBarWidth);
            int wantH = heading.Height + S(28) + rows * (_cardH + S(14));
            // Clamped inside the working area. Cards that do not fit scroll inside the panel.
            ClientSize = new System.Drawing.Size(Math.Min(wideW, wa.Width - 40), Math.Min(wantH, wa.Height - 80));
            Controls.Add(list);
            // The heading is added after the fill panel, so it docks first and takes the top. The
            // panel gets the rest of the space.
            Controls.Add(heading);

            KeyPreview = true;
            KeyDown += (s, e) => { if (e.KeyCode == System.Windows.Forms.Keys.Escape) Close(); };
        }
        /// <summary>
        /// Scales a 96-DPI design size. For example, at 144 DPI _k = 1.5 and S(14) = 21.
        /// </summary>
        private readonly float _k = 1f; private int S(float v) { return (int)Math.Round(v * _k); }
        private int Pad { get { return S(16); } }
        private System.Drawing.Size LogoSize { get { return new System.Drawing.Size(S(52), S(42)); } }
        private int TextX { get { return Pad + LogoSize.Width + S(12); } }
        private int TextW { get { return _cardW - TextX - S(14); } }
        /// <summary>
        /// The name gets at least one line and at most two. Longer names are cut with an ellipsis
        /// when painted.
        /// </summary>
        private int NameHeight(ExamInfo x) { int one = TextRenderer.MeasureText("Ayक", FName).Height; int two = TextRenderer.MeasureText(x.name ?? "", FName, new System.Drawing.Size(TextW, int.MaxValue), TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak).Height; return Math.Min(Math.Max(one, two), one * 2); }
        /// <summary>
        /// The row fits the taller of the info text and the selected badge with its padding.
        /// </summary>
        private int SubRowHeight() { return Math.Max(TextRenderer.MeasureText("Ay", FSub).Height, TextRenderer.MeasureText("चुना", FTag).Height + S(6)); }
        private int ChipH { get { return TextRenderer.MeasureText("Ayहिं", FChip).Height + S(8); } }
        /// <summary>
        /// Chips start below whichever is taller, the logo or the name-plus-info block.
        /// </summary>
        private int ChipsStart(ExamInfo x) { int textBottom = NameHeight(x) + S(4) + SubRowHeight(); return Pad + Math.Max(LogoSize.Height, textBottom) + S(12); }
        /// <summary>
        /// Repeats the paint loop's wrapping. For example, chips 200 and 150 wide on a 360-wide
        /// card with pad 16: the second chip would reach 16+206+150 = 372 &gt; 344, so it wraps to
        /// row 2.
        /// </summary>
        private int ChipRows(ExamInfo x) { int cx = Pad, rows = 1, right = _cardW - Pad; foreach (ExamChip cp in ChipsOf(x)) { int w = TextRenderer.MeasureText(cp.text ?? "", FChip).Width + S(14); if (cx + w > right && cx > Pad) { cx = Pad; rows++; } cx += w + S(6); } return rows; }
        /// <summary>
        /// Adds one chip height plus a gap per row, takes back the last gap, and adds bottom
        /// padding.
        /// </summary>
        private int CardHeight(ExamInfo x, bool current) { return ChipsStart(x) + ChipRows(x) * (ChipH + S(6)) - S(6) + Pad; }

        Control MakeCard(ExamInfo x, bool current)
        {
            // Captured by this card's handlers only, so each card tracks its own hover.
            bool hover = false;
            Panel card = new Panel { Size = new System.Drawing.Size(_cardW, _cardH), Margin = new System.Windows.Forms.Padding(0, 0, S(14), S(14)), BackColor = UI.Bg, Cursor = System.Windows.Forms.Cursors.Hand };
            try { typeof(Control).GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(card, true, null); } catch { }
            System.Drawing.Color acc = x.Accent;
            card.Paint += (s, e) =>
            {
                System.Drawing.Graphics g = e.Graphics; g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // The rectangle is shrunk by one pixel so the right and bottom border lines stay
                // inside the panel.
                using (System.Drawing.Drawing2D.GraphicsPath path = UI.Round(new System.Drawing.Rectangle(0, 0, card.Width - 1, card.Height - 1), S(14)))
                {
                    g.FillPath(hover ? UI.BrHover : UI.BrWhite, path);
                    // The selected exam gets a thicker border in its accent colour. Otherwise
                    // hover picks the border colour.
                    using (System.Drawing.Pen pen = new System.Drawing.Pen(current ? acc : (hover ? UI.Brand2 : UI.Line), current ? 2.4f : 1f)) g.DrawPath(pen, path);
                }
                System.Drawing.Rectangle logo = new System.Drawing.Rectangle(Pad, Pad, LogoSize.Width, LogoSize.Height);
                using (System.Drawing.Drawing2D.GraphicsPath lp = UI.Round(logo, S(10)))
                using (System.Drawing.SolidBrush b = new System.Drawing.SolidBrush(acc)) g.FillPath(b, lp);
                TextRenderer.DrawText(g, x.Logo, UI.FitFont(x.Logo, FLogo, logo.Width - S(6), 5.5f), logo, System.Drawing.Color.White,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                int textX = TextX;
                int availW = TextW;
                int nameH = NameHeight(x);
                // Drawn inside NameHeight, so the text matches the height used when the card was
                // sized.
                TextRenderer.DrawText(g, x.name ?? "", FName, new System.Drawing.Rectangle(textX, Pad - S(2), availW, nameH), UI.Ink,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak);
                int rowY = Pad - S(2) + nameH + S(4), subH = SubRowHeight();
                int infoMaxW = availW;
                // On the selected card, a badge is placed at the right of the info row and the
                // info text width shrinks to end before it.
                if (current)
                {
                    // चुनी हुई परीक्षा का हरा बैज — दाईं ओर
                    const string selText = "चुना हुआ ✓";
                    System.Drawing.Size selSz = TextRenderer.MeasureText(selText, FTag);
                    System.Drawing.Rectangle selBadge = new System.Drawing.Rectangle(textX + availW - selSz.Width - S(16), rowY, selSz.Width + S(16), subH);
                    using (System.Drawing.Drawing2D.GraphicsPath rp = UI.Round(selBadge, S(10)))
                    using (System.Drawing.SolidBrush b = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(224, 245, 232))) g.FillPath(b, rp);
                    TextRenderer.DrawText(g, selText, FTag, selBadge, UI.Green, TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                    infoMaxW = selBadge.Left - textX - S(6);   // जानकारी बैज के बाईं ओर तक
                }
                string meta = (string.IsNullOrWhiteSpace(x.region) ? "" : x.region + "  ·  ");
                // -1 stands for ids = null, which shows the "all exercises" label instead of a
                // count.
                int exCount = x.ids == null ? -1 : x.ids.Count;
                // Width is kept at 20 or more when the badge leaves little room.
                TextRenderer.DrawText(g, meta + (exCount < 0 ? "सभी exercises" : exCount + " exercises"), FSub,
                    new System.Drawing.Rectangle(textX, rowY, Math.Max(20, infoMaxW), subH), UI.Muted,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                int cx = Pad, cy = ChipsStart(x), ch = ChipH, right = card.Width - Pad;
                foreach (ExamChip cp in ChipsOf(x))
                {
                    System.Drawing.Size sz = TextRenderer.MeasureText(cp.text ?? "", FChip);
                    int w = sz.Width + S(14);
                    // Wraps exactly as ChipRows does. It stops drawing if a new row would go past
                    // the card's bottom.
                    if (cx + w > right && cx > Pad) { cx = Pad; cy += ch + S(6); if (cy + ch > card.Height) break; }
                    // A chip wider than the remaining space is clipped to the right edge, and its
                    // text gets an ellipsis.
                    System.Drawing.Rectangle badge = new System.Drawing.Rectangle(cx, cy, Math.Min(w, right - cx), ch);
                    System.Drawing.Color bg, fg; ChipColors(cp.kind, out bg, out fg);
                    using (System.Drawing.Drawing2D.GraphicsPath rp = UI.Round(badge, S(10)))
                    using (System.Drawing.SolidBrush b = new System.Drawing.SolidBrush(bg)) g.FillPath(b, rp);
                    TextRenderer.DrawText(g, cp.text ?? "", FChip, badge, fg, TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);
                    cx += w + S(6);
                }
            };
            // Repaints on hover so the fill and border colours change.
            card.MouseEnter += (s, e) => { hover = true; card.Invalidate(); };
            card.MouseLeave += (s, e) => { hover = false; card.Invalidate(); };
            // Clicking sets the code and closes with OK. The caller reads ChosenCode after
            // ShowDialog.
            card.Click += (s, e) => { ChosenCode = x.code; DialogResult = DialogResult.OK; Close(); };
            return card;
        }

        /// <summary>
        /// Explicit chips win and are returned as the exam's own list. Otherwise four chips are
        /// built from the rules, followed by one per rules.chips string. The typing chips show
        /// typing-level minutes, not per-language minutes.
        /// </summary>
        public static List<ExamChip> ChipsOf(ExamInfo x)
        {
            if (x.chips != null && x.chips.Count > 0) return x.chips;
            ExamTypingRules t = x.rules != null && x.rules.typing != null ? x.rules.typing : new ExamTypingRules();
            ExamEfficiencyRules ef = x.rules != null && x.rules.efficiency != null ? x.rules.efficiency : new ExamEfficiencyRules();
            List<ExamChip> list = new List<ExamChip>
            {
                new ExamChip { text = "English Typing · " + t.minutes + " min", kind = "typing_en" },
                new ExamChip { text = "हिंदी Typing · Krutidev · " + t.minutes + " min", kind = "typing_hi" },
                new ExamChip { text = "Word · " + ef.questions + " Q", kind = "word" },
                new ExamChip { text = "Excel · " + ef.questions + " Q", kind = "excel" }
            };
            if (x.rules != null && x.rules.chips != null) foreach (string s in x.rules.chips) list.Add(new ExamChip { text = s, kind = "extra" });
            return list;
        }

        /// <summary>
        /// Any kind not listed here, null included, gets the default colours.
        /// </summary>
        public static void ChipColors(string kind, out System.Drawing.Color bg, out System.Drawing.Color fg)
        {
            switch (kind)
            {
                case "typing_en": bg = System.Drawing.Color.FromArgb(232, 238, 252); fg = System.Drawing.Color.FromArgb(39, 71, 168); break;
                case "typing_hi": bg = System.Drawing.Color.FromArgb(255, 241, 224); fg = System.Drawing.Color.FromArgb(178, 94, 0); break;
                case "word": bg = System.Drawing.Color.FromArgb(230, 238, 251); fg = System.Drawing.Color.FromArgb(31, 78, 156); break;
                case "excel": bg = System.Drawing.Color.FromArgb(227, 244, 234); fg = System.Drawing.Color.FromArgb(23, 112, 63); break;
                case "ppt": bg = System.Drawing.Color.FromArgb(252, 234, 228); fg = System.Drawing.Color.FromArgb(183, 71, 42); break;
                default: bg = System.Drawing.Color.FromArgb(253, 232, 234); fg = System.Drawing.Color.FromArgb(192, 32, 47); break;
            }
        }
        private int _cardW, _cardH;   // सभी कार्ड एक ही आकार के
        private const TextFormatFlags NameFlags = TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak;
        static readonly System.Drawing.Font FName = new System.Drawing.Font("Segoe UI", 12f, System.Drawing.FontStyle.Bold);
        static readonly System.Drawing.Font FSub = new System.Drawing.Font("Segoe UI", 9f);
        static readonly System.Drawing.Font FLogo = new System.Drawing.Font("Segoe UI", 9.5f, System.Drawing.FontStyle.Bold);
        static readonly System.Drawing.Font FChip = new System.Drawing.Font("Segoe UI", 8.3f, System.Drawing.FontStyle.Bold);
        static readonly System.Drawing.Font FTag = new System.Drawing.Font("Segoe UI", 8.2f, System.Drawing.FontStyle.Bold);
    }
}
