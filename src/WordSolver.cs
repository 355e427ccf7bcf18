using System;
using System.Collections.Generic;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Self-Test: applies each Word question spec to the open document (late-bound COM), the
    /// change DynamicGrader's check reads, so the grader can be checked.
    /// </summary>
    static class WordSolver
    {
        class SolveSkip : Exception { public SolveSkip(string m) : base(m) { } }

        /// <summary>Font on/off properties by check-type stem: "bold" serves bold_para and bold_phrase.</summary>
        static readonly Dictionary<string, string> TRI = new Dictionary<string, string>
        {
            { "bold", "Bold" }, { "italic", "Italic" }, { "strike", "StrikeThrough" },
            { "double_strike", "DoubleStrikeThrough" }, { "subscript", "Subscript" },
            { "superscript", "Superscript" }, { "all_caps", "AllCaps" }, { "small_caps", "SmallCaps" },
            { "emboss", "Emboss" }, { "engrave", "Engrave" }, { "hidden", "Hidden" },
        };

        /// <summary>On/off properties: of the paragraph for a *_para type, else of the document.</summary>
        static readonly Dictionary<string, string> ON = new Dictionary<string, string>
        {
            { "keep_with_next_para", "KeepWithNext" }, { "keep_lines_together_para", "KeepTogether" },
            { "page_break_before_para", "PageBreakBefore" }, { "widow_control_para", "WidowControl" },
            { "track_changes_on", "TrackRevisions" }, { "hyphenation_on", "AutoHyphenation" },
        };

        /// <summary>Lengths in points on the paragraph; an empty indent is half an inch.</summary>
        static readonly Dictionary<string, string> PT = new Dictionary<string, string>
        {
            { "first_line_indent_para", "FirstLineIndent" }, { "left_indent_para", "LeftIndent" },
            { "right_indent_para", "RightIndent" }, { "space_after_para", "SpaceAfter" },
            { "space_before_para", "SpaceBefore" },
        };

        /// <summary>One margin in inches, on every section.</summary>
        static readonly Dictionary<string, string> MARGIN = new Dictionary<string, string>
        {
            { "margin_top", "TopMargin" }, { "margin_bottom", "BottomMargin" },
            { "margin_left", "LeftMargin" }, { "margin_right", "RightMargin" },
        };

        /// <summary>Margin presets in points: top, bottom, left, right (the grader's reading).</summary>
        static readonly Dictionary<string, float[]> PRESET = new Dictionary<string, float[]>
        {
            { "narrow", new[] { 36f, 36f, 36f, 36f } }, { "moderate", new[] { 72f, 72f, 54f, 54f } },
            { "wide", new[] { 72f, 72f, 144f, 144f } }, { "mirrored", new[] { 72f, 72f, 90f, 72f } },
            { "office2003", new[] { 72f, 72f, 90f, 90f } }, { "normal", new[] { 72f, 72f, 72f, 72f } },
        };

        /// <summary>Paper sizes in points, portrait width and height.</summary>
        static readonly Dictionary<string, float[]> SIZE = new Dictionary<string, float[]>
        {
            { "letter", new[] { 612f, 792f } }, { "legal", new[] { 612f, 1008f } },
            { "a3", new[] { 841.9f, 1190.55f } }, { "a4", new[] { 595.3f, 841.9f } },
            { "a5", new[] { 419.55f, 595.3f } }, { "executive", new[] { 522f, 756f } },
            { "tabloid", new[] { 792f, 1224f } }, { "b5", new[] { 515.9f, 728.5f } },
        };

        static readonly Dictionary<string, int> UL = new Dictionary<string, int>
        {
            { "single", 1 }, { "words", 2 }, { "words_only", 2 }, { "double", 3 }, { "dotted", 4 }, { "thick", 6 },
            { "dash", 7 }, { "dashed", 7 }, { "dot_dash", 9 }, { "dot_dot_dash", 10 }, { "wavy", 11 },
            { "dotted_heavy", 20 }, { "dash_heavy", 23 }, { "dot_dash_heavy", 25 }, { "dot_dot_dash_heavy", 26 },
            { "wavy_heavy", 27 }, { "dash_long", 39 }, { "wavy_double", 43 }, { "dash_long_heavy", 55 },
        };

        static readonly Dictionary<string, int> HL = new Dictionary<string, int>
        {
            { "yellow", 7 }, { "bright_green", 4 }, { "green", 4 }, { "turquoise", 3 }, { "cyan", 3 }, { "pink", 5 },
            { "blue", 2 }, { "red", 6 }, { "dark_blue", 9 }, { "teal", 10 }, { "dark_green", 11 }, { "violet", 12 },
            { "dark_red", 13 }, { "dark_yellow", 14 }, { "gray50", 15 }, { "gray_50", 15 }, { "gray25", 16 },
            { "gray_25", 16 }, { "gray", 16 }, { "black", 1 },
        };

        /// <summary>WdParagraphAlignment, WdCharacterCase and WdVerticalAlignment by value name.</summary>
        static readonly Dictionary<string, int> ALIGN = new Dictionary<string, int>
        { { "center", 1 }, { "right", 2 }, { "justify", 3 }, { "distribute", 4 }, { "distributed", 4 } };
        static readonly Dictionary<string, int> CASE = new Dictionary<string, int>
        { { "lower", 0 }, { "title", 2 }, { "capitalize", 2 }, { "sentence", 4 } };
        static readonly Dictionary<string, int> VALIGN = new Dictionary<string, int>
        { { "center", 1 }, { "justify", 2 }, { "bottom", 3 } };

        /// <summary>What "all" (or "formatting") removes, as the grader lists it.</summary>
        static readonly string[] ALL_CHAR = { "bold", "italic", "underline", "strike", "highlight", "color", "shading", "caps" };

        const int Auto = -16777216;   // wdColorAutomatic

        /// <summary>
        /// Returns null when every spec was applied, else the joined failure messages; applyNote
        /// collects side notes (a phrase found in another paragraph than the spec names).
        /// </summary>
        public static string Apply(object app, object doc, bool kruti, List<QuestionSpec> specs,
                                   out string applyNote)
        {
            // Specs run in list order, each on its own: a failure is recorded and the next runs.
            // A step not made is tagged with its check type.
            List<string> failed = new List<string>(), notes = new List<string>();
            foreach (QuestionSpec s in specs)
            {
                try { One(doc, s, kruti, notes); }
                catch (SolveSkip sk) { failed.Add(sk.Message.StartsWith("✗") ? sk.Message : "[" + s.check_type + "] " + sk.Message); }
                catch (Exception ex)
                {
                    failed.Add("[" + s.check_type + "] " + ex.GetType().Name + ": " + ex.Message);
                }
            }
            applyNote = notes.Count == 0 ? null : String.Join(" ; ", notes.ToArray());
            return failed.Count == 0 ? null : String.Join(" ; ", failed.ToArray());
        }

        /// <summary>Devanagari text goes into a Krutidev document converted, as the grader's ToKruti does.</summary>
        static string K(bool kruti, string t)
        {
            t = (t ?? "").Trim();
            return kruti && KrutiWord.HasDeva(t) ? KrutiUnicode.FromUnicode(t) : t;
        }

        static void Put(object o, string prop, object val)
        {
            if (!GradeKit.S(o, prop, val)) throw new SolveSkip(prop + " = " + val + " set nahi hua");
        }

        static double Num(string v)
        {
            double d = GradeKit.ParseD(v);
            if (double.IsNaN(d)) throw new SolveSkip("✗ value '" + v + "' samajh nahi aaya");
            return d;
        }

        static int Code(Dictionary<string, int> map, string vk, int def)
        {
            int c;
            return map.TryGetValue(vk, out c) ? c : def;
        }

        static string Text(object r) { return GradeKit.Str(GradeKit.G(r, "Text")); }
        static int Start(object r) { return GradeKit.Int(GradeKit.G(r, "Start"), 0); }
        static int End(object r) { return GradeKit.Int(GradeKit.G(r, "End"), 0); }

        static object Para(object doc, int p)
        {
            object para = p >= 1 ? GradeKit.I(GradeKit.G(doc, "Paragraphs"), p) : null;
            if (para == null) throw new SolveSkip("✗ para " + p + " nahi mila");
            return para;
        }

        /// <summary>The paragraph's text without its closing mark, as the grader's Body.</summary>
        static object Body(object doc, int p)
        {
            object r = GradeKit.G(Para(doc, p), "Range");
            int s = Start(r), e = End(r);
            return GradeKit.C(doc, "Range", s, e > s ? e - 1 : e);
        }

        static void Insert(object doc, int at, string text)
        {
            Put(GradeKit.C(doc, "Range", at, at), "Text", text);
        }

        /// <summary>A letter of a word on the other side of the phrase's edge (Krutidev: no word break).</summary>
        static bool Joined(string t, int i, char edge, bool kruti)
        {
            if (i < 0 || i >= t.Length) return false;
            char c = t[i];
            if (kruti) return !(char.IsWhiteSpace(c) || c < 32 || "]-A!¼½\\@&*^Þß‘“¿À¾".IndexOf(c) >= 0);
            Func<char, bool> w = delegate(char ch)
            {
                return char.IsLetterOrDigit(ch) || ch == 0x200C || ch == 0x200D
                    || (ch >= 0x0900 && ch <= 0x097F && ch != 0x0964 && ch != 0x0965);
            };
            return w(c) && w(edge);
        }

        /// <summary>
        /// Every occurrence of the phrase in paragraph p: whole words unless the phrase holds a
        /// space; in a Krutidev document case counts and Kruti word breaks bound it.
        /// </summary>
        static List<object> Hits(object doc, int p, string ph, bool kruti)
        {
            object body = Body(doc, p);
            string t = Text(body);
            int s = Start(body);
            bool whole = kruti || ph.IndexOf(' ') < 0;
            StringComparison how = kruti ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            List<object> outs = new List<object>();
            int at = t.IndexOf(ph, how);
            while (at >= 0)
            {
                if (whole && (Joined(t, at - 1, ph[0], kruti) || Joined(t, at + ph.Length, ph[ph.Length - 1], kruti)))
                { at = t.IndexOf(ph, at + 1, how); continue; }
                outs.Add(GradeKit.C(doc, "Range", s + at, s + at + ph.Length));
                at = t.IndexOf(ph, at + ph.Length, how);
            }
            return outs;
        }

        /// <summary>
        /// The ranges a character check reads: the paragraph's text when no phrase is given, else
        /// each occurrence of the phrase in it. A phrase missing there is taken from the one other
        /// paragraph that holds it, as the grader does; that is noted.
        /// </summary>
        static List<object> Targets(object doc, int p, string ph, bool kruti, List<string> notes)
        {
            if (ph == "") return new List<object> { Body(doc, p) };
            List<object> hits = Hits(doc, p, ph, kruti);
            if (hits.Count > 0) return hits;
            int n = GradeKit.Int(GradeKit.P(doc, "Paragraphs", "Count"), 0), at = 0, where = 0;
            for (int q = 1; q <= n && q <= 600 && where < 2; q++)
                if (q != p && Hits(doc, q, ph, kruti).Count > 0) { where++; at = q; }
            if (where != 1)
                throw new SolveSkip("✗ text '" + ph + "' para " + p + " me nahi mila" + (where > 1 ? " (kai paragraph me hai)" : ""));
            notes.Add("'" + ph + "' para " + p + " me nahi, para " + at + " me mila");
            return Hits(doc, at, ph, kruti);
        }

        static void Font(List<object> rs, string prop, object val)
        {
            foreach (object r in rs) Put(GradeKit.G(r, "Font"), prop, val);
        }

        /// <summary>PageSetup of every section.</summary>
        static List<object> Setups(object doc)
        {
            List<object> outs = new List<object>();
            object secs = GradeKit.G(doc, "Sections");
            int n = Math.Max(1, GradeKit.Int(GradeKit.G(secs, "Count"), 1));
            for (int i = 1; i <= n; i++) outs.Add(GradeKit.G(GradeKit.I(secs, i), "PageSetup"));
            return outs;
        }

        /// <summary>
        /// A colour as Font.Color takes it: RGB (R | G&lt;&lt;8 | B&lt;&lt;16), automatic, or a theme
        /// colour tagged as Word reads it back, bytes [0xD0 | theme][0][brightness][shade].
        /// </summary>
        static int WordColor(string v)
        {
            string k = GradeKit.Key(v);
            if (k == "none" || k == "no_fill" || k == "automatic" || k == "auto") return Auto;
            int t; double tint;
            if (GradeKit.ParseTheme(v, out t, out tint))
            {
                // a tint lightens through the shade byte, a negative one darkens through brightness
                uint bright = tint < 0 ? (uint)Math.Round(255 * (1 + tint)) : 255u;
                uint shade = tint > 0 ? (uint)Math.Round(255 * (1 - tint)) : 255u;
                return unchecked((int)(0xD0000000u | (uint)t << 24 | bright << 8 | shade));
            }
            // no colour named: any colour passes, red is taken
            int bgr = GradePlus.Bgr(k == "" || k == "any" ? "red" : v);
            if (bgr < 0) throw new SolveSkip("✗ rang '" + v + "' samajh nahi aaya");
            return bgr;
        }

        /// <summary>"expanded_2" = +2, "condensed" = -1; empty or "any" = +1.</summary>
        static double Amount(string vk, string pos, string neg)
        {
            if (vk == "" || vk == "any") return 1;
            int sign = vk.StartsWith(pos) ? 1 : vk.StartsWith(neg) ? -1 : 0;
            if (sign == 0) throw new SolveSkip("✗ value '" + vk + "' samajh nahi aaya");
            double mag = GradeKit.ParseD(vk.Substring(sign > 0 ? pos.Length : neg.Length).Trim('_'));
            return sign * (double.IsNaN(mag) ? 1 : mag);
        }

        /// <summary>Takes one kind of formatting off a range (and its paragraph, when given).</summary>
        static void Off(object para, object r, string what)
        {
            string k = what == "strikethrough" ? "strike" : what == "caps" ? "all_caps" : what, prop;
            object f = GradeKit.G(r, "Font");
            if (TRI.TryGetValue(k, out prop)) { Put(f, prop, 0); return; }
            switch (k)
            {
                case "underline": Put(f, "Underline", 0); return;
                case "highlight": Put(r, "HighlightColorIndex", 0); return;
                case "color": case "font_color": Put(f, "Color", Auto); return;
                case "shading":
                    // a document that holds no shading member has no shading to take off
                    GradeKit.S(GradeKit.G(f, "Shading"), "BackgroundPatternColor", Auto);
                    GradeKit.S(GradeKit.G(r, "Shading"), "BackgroundPatternColor", Auto);
                    GradeKit.S(GradeKit.G(para, "Shading"), "BackgroundPatternColor", Auto);
                    return;
            }
            if (para != null)
                switch (k)
                {
                    case "align": case "alignment": Put(para, "Alignment", 0); return;
                    case "linespacing": case "line_spacing": Put(para, "LineSpacingRule", 0); return;
                    case "indent":
                        foreach (string i in new[] { "LeftIndent", "FirstLineIndent", "RightIndent" }) Put(para, i, 0f);
                        return;
                }
            throw new SolveSkip("'" + what + "' hatana Self-Test khud nahi kar sakta");
        }

        static void One(object doc, QuestionSpec s, bool kruti, List<string> notes)
        {
            string ct = (s.check_type ?? "").Trim();
            string ph = K(kruti, s.phrase), v = K(kruti, s.value1), vk = GradeKit.Key(v), prop;
            int p = s.para_no;
            bool para = ct.EndsWith("_para");
            // the font checks come as *_para (whole paragraph) and *_phrase (each occurrence)
            string stem = para ? ct.Substring(0, ct.Length - 5)
                        : ct.EndsWith("_phrase") ? ct.Substring(0, ct.Length - 7) : "";
            StringComparison how = kruti ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

            if (TRI.TryGetValue(stem, out prop))
            { Font(Targets(doc, p, para ? "" : ph, kruti, notes), prop, -1); return; }
            if (ON.TryGetValue(ct, out prop)) { Put(para ? Para(doc, p) : doc, prop, -1); return; }
            if (MARGIN.TryGetValue(ct, out prop))
            {
                foreach (object ps in Setups(doc)) Put(ps, prop, (float)(Num(v) * 72.0));
                return;
            }
            if (PT.TryGetValue(ct, out prop))
            {
                if (vk == "auto") Put(Para(doc, p), prop + "Auto", -1);
                else Put(Para(doc, p), prop, (float)(v == "" && ct.Contains("indent") ? 36 : Num(v)));
                return;
            }

            object val = null;
            prop = null;
            switch (stem)
            {
                case "underline": prop = "Underline"; val = 1; break;
                case "underline_style": prop = "Underline"; val = Code(UL, vk, 1); break;
                case "color": prop = "Color"; val = WordColor(v); break;
                case "font_size": prop = "Size"; val = (float)Num(v); break;
                case "font_name":
                    if (v == "") throw new SolveSkip("✗ font ka naam khali");
                    prop = "Name"; val = v; break;
                case "char_spacing": prop = "Spacing"; val = (float)Amount(vk, "expanded", "condensed"); break;
                case "char_position": prop = "Position"; val = (int)Math.Round(Amount(vk, "raised", "lowered")); break;
                case "text_scale": prop = "Scaling"; val = (int)Num(v.TrimEnd('%')); break;
                case "kerning": prop = "Kerning"; val = (float)(v == "" ? 1 : Num(v)); break;
                case "highlight":
                    int hl = vk == "" || vk == "any" ? 7 : Code(HL, vk, -1);
                    if (hl < 0) throw new SolveSkip("✗ highlight '" + v + "' samajh nahi aaya");
                    foreach (object r in Targets(doc, p, para ? "" : ph, kruti, notes)) Put(r, "HighlightColorIndex", hl);
                    return;
                case "case":
                    // any other value is upper case, as the grader reads it; caps formatting would hide the case
                    int cs = Code(CASE, vk, 1);
                    foreach (object r in Targets(doc, p, para ? "" : ph, kruti, notes))
                    {
                        if (cs != 1) { GradeKit.S(GradeKit.G(r, "Font"), "AllCaps", 0); GradeKit.S(GradeKit.G(r, "Font"), "SmallCaps", 0); }
                        Put(r, "Case", cs);
                    }
                    return;
            }
            if (prop != null) { Font(Targets(doc, p, para ? "" : ph, kruti, notes), prop, val); return; }

            switch (ct)
            {
                /* ──────────── Paragraph ──────────── */
                case "clear_formatting_para":
                    foreach (string w in new[] { "bold", "italic", "strike", "underline", "highlight", "color", "shading" })
                        Off(null, Body(doc, p), w);
                    break;
                case "align_para":
                    Put(Para(doc, p), "Alignment", Code(ALIGN, vk, 0));
                    break;
                case "line_spacing_para":
                case "para_spacing_multiple":
                    // "Multiple" counts 12 points a line, so it holds 1, 1.5 and 2 lines alike
                    Put(Para(doc, p), "LineSpacingRule", 5);
                    Put(Para(doc, p), "LineSpacing", (float)(GradeKit.ParseD(v, 1.0) * 12.0));
                    break;
                case "line_spacing_exact_para":
                case "line_spacing_atleast_para":
                    Put(Para(doc, p), "LineSpacingRule", ct.Contains("exact") ? 4 : 3);
                    Put(Para(doc, p), "LineSpacing", (float)(v == "" ? 12 : Num(v)));
                    break;
                case "no_space_between_para":
                    Put(Para(doc, p), "SpaceBefore", 0f);
                    Put(Para(doc, p), "SpaceAfter", 0f);
                    break;
                case "hanging_indent_para":
                    // the first line pulled back past a left indent of the same size
                    float hang = (float)(v == "" ? 36 : Num(v));
                    Put(Para(doc, p), "LeftIndent", hang);
                    Put(Para(doc, p), "FirstLineIndent", -hang);
                    break;
                case "removed_phrase":
                case "removed_para":
                    List<string> what = new List<string>();
                    foreach (GradePlus.Item it in GradePlus.Spec(v))
                        if (it.Base == "all" || it.Base == "formatting" || it.Base == "all_formatting") what.AddRange(ALL_CHAR);
                        else what.Add(it.Base);
                    if (what.Count == 0) throw new SolveSkip("✗ value khali");
                    foreach (object r in Targets(doc, p, para ? "" : ph, kruti, notes))
                        foreach (string w in what) Off(para ? Para(doc, p) : null, r, w);
                    break;
                case "paras_sorted":
                    // "7:desc": paragraphs p..7, sorted as Word's Sort does (formatting moves along)
                    string[] sp = v.Split(':');
                    int last;
                    if (!int.TryParse(sp[0].Trim(), out last) || last <= p) throw new SolveSkip("✗ value '" + v + "' samajh nahi aaya");
                    object span = GradeKit.C(doc, "Range", Start(GradeKit.G(Para(doc, p), "Range")), End(GradeKit.G(Para(doc, last), "Range")));
                    bool desc = sp.Length > 1 && sp[1].Trim().ToLowerInvariant().StartsWith("desc");
                    GradeKit.C(span, "Sort", false, 1, 0, desc ? 1 : 0);
                    for (int i = p + 1; i <= last; i++)
                        if (String.Compare(Text(Body(doc, i - 1)).Trim(), Text(Body(doc, i)).Trim(),
                                StringComparison.InvariantCultureIgnoreCase) * (desc ? -1 : 1) > 0)
                            throw new SolveSkip("Sort nahi chala");
                    break;

                /* ──────────── Text ──────────── */
                case "replace_word":
                    if (ph == "") throw new SolveSkip("✗ purana shabd (phrase) khali");
                    if (v.IndexOf(ph, how) >= 0) throw new SolveSkip("✗ naye shabd '" + v + "' me purana '" + ph + "' hi hai");
                    int done = 0;
                    for (int guard = 0; guard < 100; guard++)
                    {
                        object b = Body(doc, p);
                        int at = Text(b).IndexOf(ph, how);
                        if (at < 0) break;
                        Put(GradeKit.C(doc, "Range", Start(b) + at, Start(b) + at + ph.Length), "Text", v);
                        done++;
                    }
                    if (done == 0) throw new SolveSkip("✗ '" + ph + "' para " + p + " me nahi mila");
                    break;
                case "para_contains":
                    object pc = Body(doc, p);
                    if (Text(pc).IndexOf(v, how) < 0) Insert(doc, End(pc), " " + v);
                    break;
                case "line_break_added":
                case "page_break_added":
                case "column_break_added":
                    // chr 11, 12 and 14 are how Word's text holds these breaks
                    Insert(doc, End(Body(doc, Math.Max(1, p))), ct == "line_break_added" ? "\v" : ct == "page_break_added" ? "\f" : "\u000e");
                    break;
                case "symbol_inserted":
                    if (v == "") throw new SolveSkip("✗ symbol khali");
                    string all = GradeKit.Str(GradeKit.P(doc, "Content", "Text"));
                    bool has = false;
                    foreach (string a in DynamicGrader.SymbolAlts(v)) if (all.Contains(a)) has = true;
                    if (!has) Insert(doc, End(Body(doc, Math.Max(1, p))), " " + v);
                    break;
                case "word_count_min":
                case "para_count_min":
                    int want;
                    if (!int.TryParse(v, out want)) throw new SolveSkip("✗ value '" + v + "' samajh nahi aaya");
                    int paras = GradeKit.Int(GradeKit.P(doc, "Paragraphs", "Count"), 0);
                    // more words at the end of the last paragraph; more paragraphs before the document's last mark
                    int have = ct == "para_count_min" ? paras : GradeKit.Int(GradeKit.C(doc, "ComputeStatistics", 0), 0);
                    if (have < want)
                        Insert(doc, End(Body(doc, paras)), ct == "para_count_min" ? new string('\r', want - have)
                            : String.Concat(System.Linq.Enumerable.Repeat(" abhyas", want - have)));
                    break;

                /* ──────────── Page ──────────── */
                case "page_orientation":
                    foreach (object ps in Setups(doc)) Put(ps, "Orientation", vk == "landscape" ? 1 : 0);
                    break;
                case "page_margin":
                    float[] m;
                    // any other name is the normal preset, as the grader reads it
                    if (!PRESET.TryGetValue(vk, out m)) m = PRESET["normal"];
                    foreach (object ps in Setups(doc))
                    {
                        if (vk == "mirrored") Put(ps, "MirrorMargins", -1);
                        else GradeKit.S(ps, "MirrorMargins", 0);
                        Put(ps, "TopMargin", m[0]); Put(ps, "BottomMargin", m[1]);
                        Put(ps, "LeftMargin", m[2]); Put(ps, "RightMargin", m[3]);
                    }
                    break;
                case "page_size":
                    float[] z;
                    if (!SIZE.TryGetValue(vk, out z)) z = SIZE["a4"];
                    foreach (object ps in Setups(doc))
                    {
                        // a landscape page keeps its orientation
                        bool wide = GradeKit.N(GradeKit.G(ps, "PageWidth"), 0) > GradeKit.N(GradeKit.G(ps, "PageHeight"), 0);
                        Put(ps, "PageWidth", z[wide ? 1 : 0]);
                        Put(ps, "PageHeight", z[wide ? 0 : 1]);
                    }
                    break;
                case "page_vertical_align":
                    foreach (object ps in Setups(doc)) Put(ps, "VerticalAlignment", Code(VALIGN, vk, 0));
                    break;
                case "gutter_margin":
                    // "0.5|top": size, then where the gutter sits
                    int bar = v.IndexOf('|');
                    double g = GradePlus.Len(bar >= 0 ? v.Substring(0, bar) : v, 72.0);
                    string gp = bar >= 0 ? GradeKit.Key(v.Substring(bar + 1)) : "";
                    foreach (object ps in Setups(doc))
                    {
                        Put(ps, "Gutter", (float)(double.IsNaN(g) ? 36 : g));
                        if (gp != "") Put(ps, "GutterPos", gp == "top" ? 1 : gp == "right" ? 2 : 0);
                    }
                    break;
                default:
                    // The grader's own reading tells a type it does not know (a faulty question)
                    // from one this solver does not make (left to a person).
                    Question q = DynamicGrader.Build(new List<QuestionSpec> { s })[0];
                    DynamicGrader.GradeLate(q, doc);
                    List<CheckOutcome> o = DynamicGrader.OutcomesOf(q);
                    if (o != null && o.Count > 0 && (o[0].Note ?? "").Contains("UNKNOWN check_type"))
                        throw new SolveSkip("✗ check_type '" + ct + "' grader ko nahi pata");
                    throw new SolveSkip("Self-Test ise khud nahi kar sakta");
            }
        }
    }
}
