/*
 * Holds the exam catalogue that grading and display read their rules from, plus a dialog for
 * choosing an exam. The lower-case rule classes are filled by Newtonsoft.Json from a cached list.
 * ExamInfo turns them into TypingGrader.Rules, an efficiency slab table and display strings,
 * replacing missing or out-of-range values with defaults. ExamCatalog loads exams.json from the
 * user's AppData folder on first access, keeps only entries with a code and a name, falls back to
 * a built-in RSSB entry, and remembers the chosen code in exam.txt. ExamPickerForm measures every
 * exam before building cards so they share one height, then paints each card itself and returns
 * the clicked code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Per-language typing rules bound by JSON field name; Newtonsoft.Json builds the object
    /// through its constructor and only overwrites keys present in the JSON, so the initializers
    /// below remain when a key is missing.
    /// </summary>
    public class ExamLangRules
    {
        /// <summary>
        /// A zero here means "not set": TypingMinutes falls back to the shared minutes when minutes
        /// is 0, and TypingRules clamps negative qualify_wpm, min_words, deduct, factor and
        /// percentages to 0.
        /// </summary>
        public int qualify_wpm, minutes;
        public double max_error_pct, min_accuracy;
        public int min_words;
        public double deduct, factor;
        public int words = 500;
        public double per_word = 0.05;
        public double max = 25;
        public double pass = 9;
        /// <summary>
        /// TypingRules only checks whether this starts with "unicode"; HindiLayoutName maps
        /// unicode_inscript, unicode_remington and unicode, and shows the Krutidev name for
        /// anything else.
        /// </summary>
        public string layout = "krutidev";  // हिंदी पैसेज लेआउट
        /// <summary>
        /// Passed through as text to TypingGrader as SlabsEn/SlabsHi, with null turned into an
        /// empty string.
        /// </summary>
        public string slabs = "";
    }

    /// <summary>
    /// Scoring options for typing; TypingRules replaces unknown values of unit, penalty_mode and
    /// error_base with their first default, while marks_mode is passed on unchecked unless empty.
    /// </summary>
    public class ExamTypingCalc
    {
        public double ignore_percent;
        public string unit = "words";           // words | keystrokes
        public int chars_per_word = 5;
        public string time_basis = "used";      // used | allotted
        public bool case_sensitive = true;
        /// <summary>
        /// Only keys already present in TypingGrader.Rules.DefaultWeights() with values from 0 to
        /// 100 are taken; other keys and values are ignored.
        /// </summary>
        public Dictionary<string, double> weights = new Dictionary<string, double>();
        public string penalty_mode = "fixed";   // fixed | word_chars
        public double penalty_units = 1;
        public string error_base = "typed";     // typed | passage | units
        public string marks_mode = "per_word";
    }

    public class ExamTypingRules
    {
        public ExamLangRules en = new ExamLangRules();
        /// <summary>
        /// Hindi defaults to 400 words at 0.0625 marks each, and English to 500 at 0.05; both give
        /// 25, matching the default max.
        /// </summary>
        public ExamLangRules hi = new ExamLangRules { words = 400, per_word = 0.0625 };
        public int minutes = 10;
        public ExamTypingCalc calc = new ExamTypingCalc();
        public bool backspace = true;
        /// <summary>
        /// Only the exact value "wpm" turns on WpmMode; any other value means marks.
        /// </summary>
        public string result = "marks";   // marks | wpm
        public bool highlight;
    }

    public class ExamEfficiencyRules
    {
        public int questions = 15;
        public int minutes = 10;
        public double max = 25;
        public double pass = 9;
        /// <summary>
        /// Parsed by ExamInfo.Scheme as comma- or semicolon-separated "start-end:marks" ranges.
        /// </summary>
        public string scheme = "1-7:1, 8-13:2, 14-15:3";
        public string @partial = "none";
        public double negative;
        public string word_font = "devlys";
        public int question_limit;
        public bool show_guide = true;
    }

    public class ExamRules
    {
        public ExamTypingRules typing = new ExamTypingRules();
        public ExamEfficiencyRules efficiency = new ExamEfficiencyRules();
        /// <summary>
        /// Plain strings that ChipsOf appends as "extra" chips after the generated ones when the
        /// server sends no chips.
        /// </summary>
        public List<string> chips = new List<string>();
    }

    /// <summary>कार्ड पर दिखने वाला टैग।</summary>
    public class ExamChip
    {
        public string text;
        public string kind;
    }

    public class ExamInfo
    {
        public string code, name, @short, color, region, note;
        public bool is_default;
        public ExamRules rules = new ExamRules();
        public List<ExamChip> chips = new List<ExamChip>();
        /// <summary>
        /// Read through Count, which returns 0 for a missing key or a null dictionary.
        /// </summary>
        public Dictionary<string, int> counts = new Dictionary<string, int>();
        // exercises.id की सूची · null = फ़िल्टर नहीं (built-in)
        public List<int> ids;

        /// <summary>
        /// Excluded from JSON, so every deserialized entry has false here; only BuiltInRssb sets
        /// it, and FromServer depends on that.
        /// </summary>
        [JsonIgnore] public bool BuiltIn;

        [JsonIgnore]
        public Color Accent
        {
            // Only the seven-character "#rrggbb" form is tried; short forms, colour names, bad hex
            // digits (whose exception is swallowed) and null all give the fixed dark blue below.
            get
            {
                try
                {
                    var c = (color ?? "").Trim();
                    if (c.Length == 7 && c[0] == '#')
                        return ColorTranslator.FromHtml(c);
                }
                catch { }
                return Color.FromArgb(27, 58, 138);
            }
        }

        [JsonIgnore]
        public string Logo
        {
            get
            {
                // Text for the logo tile: short trimmed, or "EX" when it is blank.
                return String.IsNullOrWhiteSpace(@short) ? "EX" : @short.Trim();
            }
        }

        public int Count(string type)
        {
            int n;
            return counts != null && counts.TryGetValue(type, out n) ? n : 0;
        }

        // ── रूल्स — सर्वर ही तय करता है; ऐप यहाँ से पढ़ता है ──

        internal TypingGrader.Rules TypingRules()
        {
            // Every missing level is replaced by a fresh default so partial server JSON still
            // yields complete rules; the Hindi fallback repeats the 400-word, 0.0625 initializer.
            var t = rules != null && rules.typing != null ? rules.typing : new ExamTypingRules();
            var en = t.en ?? new ExamLangRules();
            var hi = t.hi ?? new ExamLangRules { words = 400, per_word = 0.0625 };
            var c = t.calc ?? new ExamTypingCalc();
            // Starts from the grader's default weights and overwrites only known keys with
            // in-range server values.
            var w = TypingGrader.Rules.DefaultWeights();
            if (c.weights != null)
                foreach (var kv in c.weights)
                    if (w.ContainsKey(kv.Key) && kv.Value >= 0 && kv.Value <= 100) w[kv.Key] = kv.Value;
            // Each value is validated on its own: per_word and max must be above 0, pass may be 0
            // but not negative, and counts and percentages are clamped to at least 0. For example,
            // en.per_word = 0 gives 0.05 and hi.pass = -1 gives 9. Unit, PenaltyMode and ErrorBase
            // fall back to their defaults for any unlisted value.
            return new TypingGrader.Rules
            {
                PerWordEn = en.per_word > 0 ? en.per_word : 0.05, PerWordHi = hi.per_word > 0 ? hi.per_word : 0.0625,
                MaxEn = en.max > 0 ? en.max : 25, MaxHi = hi.max > 0 ? hi.max : 25,
                PassEn = en.pass >= 0 ? en.pass : 9, PassHi = hi.pass >= 0 ? hi.pass : 9,
                QualifyWpmEn = Math.Max(0, en.qualify_wpm), QualifyWpmHi = Math.Max(0, hi.qualify_wpm),
                WpmMode = t.result == "wpm", Backspace = t.backspace,
                Unit = (c.unit == "keystrokes" ? "keystrokes" : "words"), CharsPerWord = c.chars_per_word > 0 ? c.chars_per_word : 5,
                TimeAllotted = c.time_basis == "allotted", CaseSensitive = c.case_sensitive, Weights = w,
                IgnorePercent = Math.Max(0, c.ignore_percent),
                PenaltyMode = c.penalty_mode == "word_chars" ? "word_chars" : "fixed",
                PenaltyUnits = c.penalty_units >= 0 ? c.penalty_units : 1,
                ErrorBase = (c.error_base == "passage" || c.error_base == "units") ? c.error_base : "typed",
                MarksMode = String.IsNullOrEmpty(c.marks_mode) ? "per_word" : c.marks_mode,
                SlabsEn = en.slabs ?? "", SlabsHi = hi.slabs ?? "",
                DeductEn = Math.Max(0, en.deduct), DeductHi = Math.Max(0, hi.deduct),
                FactorEn = Math.Max(0, en.factor), FactorHi = Math.Max(0, hi.factor),
                MaxErrPctEn = Math.Max(0, en.max_error_pct), MaxErrPctHi = Math.Max(0, hi.max_error_pct),
                MinAccEn = Math.Max(0, en.min_accuracy), MinAccHi = Math.Max(0, hi.min_accuracy),
                MinWordsEn = Math.Max(0, en.min_words), MinWordsHi = Math.Max(0, hi.min_words),
                UnicodeHindi = (hi.layout ?? "").StartsWith("unicode"),
            };
        }

        /// <summary>स्लैब स्कीम "1-7:1, 8-13:2" → [[start,end,marks]]।</summary>
        public double[][] Scheme()
        {
            // Each slab is {start, end, marks}; for the default scheme "1-7:1, 8-13:2, 14-15:3"
            // this yields {1,7,1}, {8,13,2}, {14,1000,3} after the last end is widened.
            var list = new List<double[]>();
            // Missing efficiency rules give an empty scheme, which ends in a null result.
            var s = rules != null && rules.efficiency != null ? rules.efficiency.scheme ?? "" : "";
            foreach (var part in s.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = part.Split(':');
                // Parts without exactly one colon are skipped rather than failing the whole
                // scheme.
                if (kv.Length != 2) continue;
                var r = kv[0].Split('-');
                int a, b;
                double m;
                // For a single number such as "5:2", the assignment inside (b = a) == a makes the
                // end equal the start and always evaluates true. A slab is kept only if start ≥ 1,
                // end ≥ start and marks is not negative; marks are parsed with the invariant
                // culture, so "1.5" works in any locale.
                if (int.TryParse(r[0].Trim(), out a) && (r.Length > 1 ? int.TryParse(r[1].Trim(), out b) : (b = a) == a)
                    && double.TryParse(kv[1].Trim(), System.Globalization.NumberStyles.Float,
                           System.Globalization.CultureInfo.InvariantCulture, out m) && a >= 1 && b >= a && !(m < 0))
                    list.Add(new[] { (double)a, (double)b, m });
            }
            // Null, not an empty array, signals that no valid slab exists; callers must check for
            // it.
            if (list.Count == 0) return null;
            // Changes the array inside the list, so for example {14,15,3} becomes {14,1000,3} and
            // question numbers past the table still score.
            list[list.Count - 1][1] = 1000;   // आखिरी स्लैब खुली — टेबल के बाद के नंबर भी
            return list.ToArray();
        }

        /// <summary>
        /// Uses the language's own minutes first, then the shared typing minutes, then 10; for
        /// example, hi.minutes 0 with typing.minutes 15 gives 15.
        /// </summary>
        public int TypingMinutes(bool hindi)
        {
            var t = rules != null && rules.typing != null ? rules.typing : new ExamTypingRules();
            var lr = hindi ? t.hi : t.en;
            if (lr != null && lr.minutes > 0) return lr.minutes;
            return t.minutes > 0 ? t.minutes : 10;
        }

        /// <summary>दक्षता के नियम — न हों तो डिफ़ॉल्ट।</summary>
        [JsonIgnore]
        public ExamEfficiencyRules Eff
        {
            // When rules are missing, a new default object is returned on each read, so changes
            // made to it are not kept.
            get { return rules != null && rules.efficiency != null ? rules.efficiency : new ExamEfficiencyRules(); }
        }

        public double EfficiencyPass
        {
            // A pass mark of 0 is accepted; only negative values or missing rules give 9.
            get { return rules != null && rules.efficiency != null && rules.efficiency.pass >= 0 ? rules.efficiency.pass : 9; }
        }

        /// <summary>सर्टिफिकेट का हिंदी टाइपिंग-लेआउट नाम — सर्वर के codes से।</summary>
        public string HindiLayoutName
        {
            get
            {
                // Without typing or Hindi rules, the Krutidev name is shown; a null layout also
                // reaches the final branch.
                var l = rules != null && rules.typing != null && rules.typing.hi != null
                    ? rules.typing.hi.layout : "krutidev";
                return l == "unicode_inscript" ? "Mangal · Inscript"
                     : l == "unicode_remington" ? "Mangal · Remington GAIL"
                     : l == "unicode" ? "Mangal (Unicode)" : "Krutidev 010 · Remington";
            }
        }
    }

    /// <summary>
    /// Process-wide cache: _all is filled lazily by Load, _current is resolved against it, and
    /// SetList is where both are replaced together.
    /// </summary>
    internal static class ExamCatalog
    {
        /// <summary>
        /// After any SetList this holds at least one entry, because the built-in exam is added when
        /// nothing valid is loaded.
        /// </summary>
        private static List<ExamInfo> _all;
        private static ExamInfo _current;

        private static string Dir
        {
            // Both the exam list and the saved choice live in an ObdeLor folder under the roaming
            // AppData directory.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObdeLor"); }
        }
        private static string ListFile { get { return Path.Combine(Dir, "exams.json"); } }
        private static string ChoiceFile { get { return Path.Combine(Dir, "exam.txt"); } }

        public static List<ExamInfo> All
        {
            get { if (_all == null) Load(); return _all; }
        }

        public static ExamInfo Current
        {
            get
            {
                if (_all == null) Load();
                // The saved choice is resolved once; later reads return this cached object until
                // SetList or Select replaces it.
                if (_current == null) _current = Pick(ReadChoice());
                return _current;
            }
        }

        /// <summary>सर्वर से सूची आ चुकी है या नहीं (built-in के बिना)।</summary>
        public static bool FromServer
        {
            // SetList adds the built-in entry only to an otherwise empty list, so checking the
            // first entry is enough.
            get { return All.Count > 0 && !All[0].BuiltIn; }
        }

        public static ExamInfo BuiltInRssb()
        {
            // Returns a new instance on each call; null ids make Has allow every exercise, and
            // since it has no chips of its own, ChipsOf builds them from the default rules plus
            // the one extra chip.
            return new ExamInfo
            {
                code = "rssb_ldc", name = "RSSB LDC / JA", @short = "RSSB",
                color = "#1b3a8a", region = "Rajasthan", note = "", is_default = true, BuiltIn = true,
                ids = null,
                rules = new ExamRules { chips = new List<string> { "Live Test रोज़" } },
            };
        }

        /// <summary>
        /// A missing file, a read error or unparsable JSON all count as having no list, which
        /// leaves only the built-in exam.
        /// </summary>
        public static void Load()
        {
            List<ExamInfo> list = null;
            try
            {
                if (File.Exists(ListFile))
                    list = JsonConvert.DeserializeObject<List<ExamInfo>>(File.ReadAllText(ListFile));
            }
            catch { list = null; }
            SetList(list);
        }

        private static void SetList(List<ExamInfo> list)
        {
            // Entries need a code and a name; null rules, chips and counts are filled in so later
            // code can use them without null checks. Order is kept, and with duplicate codes Pick
            // returns the first.
            var clean = new List<ExamInfo>();
            if (list != null)
                foreach (var e in list)
                {
                    if (e != null && !String.IsNullOrWhiteSpace(e.code) && !String.IsNullOrWhiteSpace(e.name))
                    {
                        if (e.rules == null) e.rules = new ExamRules();
                        if (e.chips == null) e.chips = new List<ExamChip>();
                        if (e.counts == null) e.counts = new Dictionary<string, int>();
                        clean.Add(e);
                    }
                }
            if (clean.Count == 0) clean.Add(BuiltInRssb());
            _all = clean;
            // Keeps the current exam by code across reloads, so the new object with the same code
            // replaces the old one; if that code has gone, Pick falls back to the default.
            _current = Pick(_current != null ? _current.code : ReadChoice());
        }

        /// <summary>
        /// Lookup order is exact code match, then the first is_default entry, then the first entry,
        /// then a new built-in only if the list is empty; for example, an unknown code with the
        /// second entry marked default returns the second.
        /// </summary>
        private static ExamInfo Pick(string code)
        {
            var list = _all ?? new List<ExamInfo>();
            if (!String.IsNullOrEmpty(code))
                foreach (var e in list) if (e.code == code) return e;
            foreach (var e in list) if (e.is_default) return e;
            return list.Count > 0 ? list[0] : BuiltInRssb();
        }

        /// <summary>
        /// _current changes even if saving fails. The saved code is the picked exam's code, which
        /// differs from the request when the code is unknown.
        /// </summary>
        public static void Select(string code)
        {
            _current = Pick(code);
            try
            {
                Directory.CreateDirectory(Dir);
                File.WriteAllText(ChoiceFile, _current.code);
            }
            catch { }
        }

        private static string ReadChoice()
        {
            // The content is trimmed; a missing or unreadable file gives null, which Pick treats
            // as no preference.
            try { return File.Exists(ChoiceFile) ? File.ReadAllText(ChoiceFile).Trim() : null; }
            catch { return null; }
        }

        public static bool HasChoice
        {
            // Reads the file on each access and is true for any non-empty saved code, even one
            // that no longer matches an exam.
            get { return !String.IsNullOrEmpty(ReadChoice()); }
        }

        /// <summary>
        /// A null or empty list is rejected, so a bad server reply cannot wipe the cached
        /// catalogue.
        /// </summary>
        public static bool Apply(List<ExamInfo> fresh)
        {
            if (fresh == null || fresh.Count == 0) return false;
            if (_all == null) Load();
            // Snapshot of the cleaned list before replacement; comparing the JSON afterwards tells
            // whether anything visible changed.
            var before = Newtonsoft.Json.JsonConvert.SerializeObject(_all);
            try
            {
                Directory.CreateDirectory(Dir);
                // The raw server list is written before SetList fills in its nulls; if writing
                // fails, the in-memory list is still updated.
                File.WriteAllText(ListFile, Newtonsoft.Json.JsonConvert.SerializeObject(fresh));
            }
            catch { }
            SetList(fresh);
            // BuiltIn is excluded from this JSON, so only serialized fields take part in the
            // comparison.
            return Newtonsoft.Json.JsonConvert.SerializeObject(_all) != before;
        }

        /// <summary>
        /// Filtering is skipped when there is no current exam, its ids are null, the exercise is
        /// null or its id is not positive; otherwise the id must be in the exam's list.
        /// </summary>
        public static bool Has(ExerciseInfo e)
        {
            var ex = Current;
            if (ex == null || ex.ids == null || e == null) return true;
            if (e.id <= 0) return true;
            return ex.ids.Contains(e.id);
        }
    }

    /// <summary>एग्जाम चुनने का डायलॉग: आप किस एग्जाम की तैयारी कर रहे हैं?</summary>
    internal sealed class ExamPickerForm : Form
    {
        /// <summary>
        /// Set only by a card click; closing with Escape leaves it null.
        /// </summary>
        public string ChosenCode { get; private set; }

        /// <summary>
        /// Card width is fixed at S(360); _cardH is the tallest CardHeight of all exams and must be
        /// computed before MakeCard, which sizes each panel with it.
        /// </summary>
        private int _cardW, _cardH;

        /// <summary>
        /// Static, so all dialog instances share the same fonts.
        /// </summary>
        private static readonly Font FName = new Font("Segoe UI", 12f, FontStyle.Bold);
        private static readonly Font FSub = new Font("Segoe UI", 9f);
        private static readonly Font FLogo = new Font("Segoe UI", 9.5f, FontStyle.Bold);
        private static readonly Font FChip = new Font("Segoe UI", 8.3f, FontStyle.Bold);
        private static readonly Font FTag = new Font("Segoe UI", 8.2f, FontStyle.Bold);

        // नाम ≤2 लाइन; बनाते समय ज़रूरत पर "…"।
        private const TextFormatFlags NameFlags = TextFormatFlags.NoPrefix
                                                | TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak;

        /// <summary>
        /// DPI scale factor, never below 1; S rounds scaled pixels, for example S(16) is 24 at 144
        /// DPI, where _k is 1.5.
        /// </summary>
        private readonly float _k = 1f;
        private int S(float v) { return (int)Math.Round(v * _k); }

        public ExamPickerForm(List<ExamInfo> exams, string currentCode)
        {
            Text = "Exam चुनें";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = UI.Bg;
            Font = new Font("Segoe UI", 10f);
            // Automatic scaling is off because every size is already multiplied through S.
            AutoScaleMode = AutoScaleMode.None;   // सारा नाप खिड़की के DPI से

            try
            {
                // The form's horizontal DPI sets the scale; if that fails, 100% scale is used.
                using (var g = CreateGraphics())
                    _k = Math.Max(1f, g.DpiX / 96f);
            }
            catch { _k = 1f; }

            // Height is the measured line height of the 14pt heading font plus S(30) of breathing
            // room.
            var head = new Label
            {
                Dock = DockStyle.Top,
                Height = TextRenderer.MeasureText("Ayआप", new Font("Segoe UI", 14f, FontStyle.Bold)).Height + S(30),
                Padding = new Padding(S(22), 0, 0, 0),
                Text = "आप किस exam की तैयारी कर रहे हैं?",
                Font = new Font("Segoe UI", 14f, FontStyle.Bold),
                ForeColor = UI.Ink, UseMnemonic = false,
                TextAlign = ContentAlignment.MiddleLeft, BackColor = Color.White,
            };

            var flow = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill, AutoScroll = true,
                FlowDirection = FlowDirection.LeftToRight, WrapContents = true,
                Padding = new Padding(S(16), S(14), S(8), S(14)),
                BackColor = UI.Bg,
            };
            // DoubleBuffered protected है — reflection से; न मिले तो बस फ्लिकर
            try { typeof(Control).GetProperty("DoubleBuffered",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .SetValue(flow, true, null); } catch { }

            // कार्ड की ऊँचाई — सबसे लंबा नाम/चिप-कतार तय करती है (साझा ऊँचाई, साफ़ क़तार)
            _cardW = S(360); _cardH = 0;
            // All heights are measured first so every card gets the tallest one and rows line up.
            foreach (var x in exams)
                _cardH = Math.Max(_cardH, CardHeight(x, x.code == currentCode));

            foreach (var x in exams)
                flow.Controls.Add(MakeCard(x, x.code == currentCode));

            // एक क़तार में कितने कार्ड — स्क्रोलबार की जगह भी जोड़ी
            int perRow = exams.Count <= 2 ? Math.Max(1, exams.Count) : exams.Count <= 4 ? 2 : 3;
            // Cards per row are 1–2 for up to two exams, 2 for up to four, otherwise 3; rows round
            // up, so 5 exams give 3 per row and (5+2)/3 = 2 rows.
            int rows = (exams.Count + perRow - 1) / perRow;

            var scr = Screen.FromPoint(Cursor.Position).WorkingArea;
            // Each card takes its width plus a S(14) right margin, added to the panel's left and
            // right padding and the scrollbar width; at 100% with 3 per row that is 3·374 + 24 =
            // 1146 plus the scrollbar.
            int w = Math.Max(S(480), perRow * (_cardW + S(14)) + S(16) + S(8) + SystemInformation.VerticalScrollBarWidth);
            // S(28) is the panel's top and bottom padding, and each row adds the card height plus
            // its S(14) bottom margin.
            int h = head.Height + S(28) + rows * (_cardH + S(14));
            // Limited to the working area of the screen under the cursor; anything larger scrolls
            // inside the auto-scrolling panel.
            ClientSize = new Size(Math.Min(w, scr.Width - 40), Math.Min(h, scr.Height - 80));

            // The fill panel is added before the top label, so the label is docked first and the
            // panel takes only the remaining space.
            Controls.Add(flow);
            Controls.Add(head);
            // Lets the form see Escape even when a child control has focus.
            KeyPreview = true;
            KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) Close(); };
        }

        /// <summary>
        /// Layout metrics shared by measuring and painting; at 100% TextX is 16+52+12 = 80 and
        /// TextW is 360−80−14 = 266.
        /// </summary>
        private int Pad { get { return S(16); } }
        private Size LogoSize { get { return new Size(S(52), S(42)); } }
        private int TextX { get { return Pad + LogoSize.Width + S(12); } }
        private int TextW { get { return _cardW - TextX - S(14); } }

        private int NameHeight(ExamInfo x)
        {
            // Measures a line from a sample mixing Latin ascenders and descenders with Devanagari,
            // then the wrapped name at TextW. The result is clamped between one and two lines, so
            // a three-line name gets two lines of space and is cut with an ellipsis when drawn.
            int one = TextRenderer.MeasureText("Ayक", FName).Height;
            int need = TextRenderer.MeasureText(x.name ?? "", FName, new Size(TextW, Int32.MaxValue), NameFlags).Height;
            return Math.Min(Math.Max(one, need), one * 2);   // दो सतर पर हद — आगे "…"
        }

        private int SubRowHeight()
        {
            // The sub row must fit both the meta text and the "selected" tag with its S(6)
            // padding.
            return Math.Max(TextRenderer.MeasureText("Ay", FSub).Height,
                            TextRenderer.MeasureText("चुना", FTag).Height + S(6));
        }

        private int ChipH { get { return TextRenderer.MeasureText("Ayहिं", FChip).Height + S(8); } }

        private int ChipsStart(ExamInfo x)
        {
            // Chips start below whichever is taller, the logo tile or the name plus gap plus sub
            // row, with S(12) spacing.
            int n = NameHeight(x) + S(4) + SubRowHeight();
            return Pad + Math.Max(LogoSize.Height, n) + S(12);
        }

        private int ChipRows(ExamInfo x)
        {
            // Uses the same wrapping rule as the chip loop in MakeCard; the two must stay in step,
            // or cards will be sized for a different number of rows than are drawn.
            int cx = Pad, rows = 1;
            int max = _cardW - Pad;
            foreach (var c in ChipsOf(x))
            {
                int cw = TextRenderer.MeasureText(c.text ?? "", FChip).Width + S(14);
                // A chip starts a new row only if it overflows and is not already first in its
                // row, so an oversized chip still gets a row of its own.
                if (cx + cw > max && cx > Pad) { cx = Pad; rows++; }
                cx += cw + S(6);
            }
            return rows;
        }

        private int CardHeight(ExamInfo x, bool current)
        {
            // Rows are spaced by ChipH + S(6), minus the last gap, plus bottom padding; two rows
            // with ChipH 28 at 100% take 2·34 − 6 = 62.
            return ChipsStart(x) + ChipRows(x) * (ChipH + S(6)) - S(6) + Pad;
        }

        private Control MakeCard(ExamInfo x, bool current)
        {
            // Each card has its own hover flag, captured by its event handlers.
            bool hover = false;
            var card = new Panel
            {
                Size = new Size(_cardW, _cardH),
                Margin = new Padding(0, 0, S(14), S(14)),
                BackColor = UI.Bg, Cursor = Cursors.Hand,
            };
            try { typeof(Control).GetProperty("DoubleBuffered",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .SetValue(card, true, null); } catch { }

            var acc = x.Accent;
            card.Paint += (s, e) =>
            {
                var g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // The rectangle is one pixel smaller so the border stroke stays inside the panel.
                using (var path = UI.Round(new Rectangle(0, 0, card.Width - 1, card.Height - 1), S(14)))
                {
                    g.FillPath(hover ? UI.BrHover : UI.BrWhite, path);
                    // The current exam is outlined in its accent colour with a thicker pen; other
                    // cards change border colour on hover.
                    using (var p = new Pen(current ? acc : (hover ? UI.Brand2 : UI.Line), current ? 2.4f : 1f))
                        g.DrawPath(p, path);
                }

                // एग्जाम-लोगो टाइल
                var tile = new Rectangle(Pad, Pad, LogoSize.Width, LogoSize.Height);
                using (var p = UI.Round(tile, S(10))) using (var br = new SolidBrush(acc)) g.FillPath(br, p);
                TextRenderer.DrawText(g, x.Logo, FLogo, tile, Color.White,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);

                int tx = TextX, tw = TextW;

                // नाम ≤2 लाइन, ज़रूरत पर "…"
                int nameH = NameHeight(x);
                // The name starts S(2) above the padding line so its top aligns with the logo
                // tile.
                int yName = Pad - S(2);
                TextRenderer.DrawText(g, x.name ?? "", FName,
                    new Rectangle(tx, yName, tw, nameH), UI.Ink, NameFlags | TextFormatFlags.EndEllipsis);

                int ySub = yName + nameH + S(4), hSub = SubRowHeight();
                int subW = tw;
                // The tag is right-aligned in the sub row, and the meta text width is reduced so
                // it ends S(6) before the tag.
                if (current)
                {
                    const string tag = "चुना हुआ ✓";
                    var sz = TextRenderer.MeasureText(tag, FTag);
                    var tagRect = new Rectangle(tx + tw - sz.Width - S(16), ySub, sz.Width + S(16), hSub);
                    using (var p = UI.Round(tagRect, S(10))) using (var br = new SolidBrush(Color.FromArgb(224, 245, 232)))
                        g.FillPath(br, p);
                    TextRenderer.DrawText(g, tag, FTag, tagRect, UI.Green,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
                    subW = tagRect.Left - tx - S(6);
                }
                // Null ids mean the exam filters no exercises, so "all exercises" is shown instead
                // of a count.
                var meta = (String.IsNullOrWhiteSpace(x.region) ? "" : x.region + "  ·  ")
                           + (x.ids == null ? "सभी exercises" : x.ids.Count + " exercises");
                // At least 20 pixels wide so a wide tag cannot produce a negative rectangle.
                TextRenderer.DrawText(g, meta, FSub, new Rectangle(tx, ySub, Math.Max(20, subW), hSub),
                    UI.Muted, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter);

                int cx = Pad, cy = ChipsStart(x), ch = ChipH, max = _cardW - Pad;
                foreach (var c in ChipsOf(x))
                {
                    var sz = TextRenderer.MeasureText(c.text ?? "", FChip);
                    int cw = sz.Width + S(14);
                    // Drawing stops when the next row would fall below the card. Since all cards
                    // share the tallest height, this only matters if the measurements disagree.
                    if (cx + cw > max && cx > Pad) { cx = Pad; cy += ch + S(6); if (cy + ch > card.Height) break; }
                    // The width is capped at the right edge, so an oversized chip is cut with an
                    // ellipsis.
                    var rect = new Rectangle(cx, cy, Math.Min(cw, max - cx), ch);
                    Color bg, fg; ChipColors(c.kind, out bg, out fg);
                    using (var p = UI.Round(rect, S(10))) using (var br = new SolidBrush(bg)) g.FillPath(br, p);
                    TextRenderer.DrawText(g, c.text ?? "", FChip, rect, fg,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis);
                    cx += cw + S(6);
                }
            };
            card.MouseEnter += (s, e) => { hover = true; card.Invalidate(); };
            card.MouseLeave += (s, e) => { hover = false; card.Invalidate(); };
            // Closing with DialogResult OK lets the caller read ChosenCode.
            card.Click += (s, e) => { ChosenCode = x.code; DialogResult = DialogResult.OK; Close(); };
            return card;
        }

        public static List<ExamChip> ChipsOf(ExamInfo x)
        {
            // Server chips are used as they are whenever any exist; otherwise four chips are built
            // from the rules, using the shared typing minutes and question count, followed by the
            // rules' extra strings.
            if (x.chips != null && x.chips.Count > 0) return x.chips;
            // सर्वर ने चिप्स नहीं दिए — टाइपिंग/दक्षता नियमों से बनाएँ
            var t = x.rules != null && x.rules.typing != null ? x.rules.typing : new ExamTypingRules();
            var ef = x.rules != null && x.rules.efficiency != null ? x.rules.efficiency : new ExamEfficiencyRules();
            var l = new List<ExamChip>
            {
                new ExamChip { text = "English Typing · " + t.minutes + " min", kind = "typing_en" },
                new ExamChip { text = "हिंदी Typing · Krutidev · " + t.minutes + " min", kind = "typing_hi" },
                new ExamChip { text = "Word · " + ef.questions + " Q", kind = "word" },
                new ExamChip { text = "Excel · " + ef.questions + " Q", kind = "excel" },
            };
            if (x.rules != null && x.rules.chips != null)
                foreach (var r in x.rules.chips) l.Add(new ExamChip { text = r, kind = "extra" });
            return l;
        }

        public static void ChipColors(string kind, out Color bg, out Color fg)
        {
            // Any kind not listed, including "extra" and null, gets the default colour pair.
            switch (kind)
            {
                case "typing_en": bg = Color.FromArgb(232, 238, 252); fg = Color.FromArgb(39, 71, 168); break;
                case "typing_hi": bg = Color.FromArgb(255, 241, 224); fg = Color.FromArgb(178, 94, 0); break;
                case "word": bg = Color.FromArgb(230, 238, 251); fg = Color.FromArgb(31, 78, 156); break;
                case "excel": bg = Color.FromArgb(227, 244, 234); fg = Color.FromArgb(23, 112, 63); break;
                default: bg = Color.FromArgb(253, 232, 234); fg = Color.FromArgb(192, 32, 47); break;
            }
        }
    }
}
