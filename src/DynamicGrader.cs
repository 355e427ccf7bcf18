/*
 * Grades a student's Word document against admin-defined question specs, reading every value
 * through late-bound COM calls in GradeKit. Build groups the specs by question number into
 * Question objects whose delegate calls GradeGroup. GradeGroup makes one Ctx per pass, converts
 * each spec for Krutidev documents when needed, runs Check, logs a verdict line, and stores
 * CheckOutcome records in a weak table keyed by the spec list. Check switches on check_type to
 * helper predicates and falls back to CheckPlus for further types; phrase checks go through
 * OnTarget, AllOccStrict and AllOcc, which find each occurrence with Word's Find or a plain text
 * scan. Static state is shared across calls: KrutiDoc is copied into each new Ctx, and _hitPara
 * carries the paragraph where AllOcc found a phrase over to AllOccStrict, so those two must run
 * back to back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Grades a Word document against the admin's question specs. Every property
    /// read and method call goes through late-bound COM (GradeKit), so the same
    /// code works on any Word version.
    /// </summary>
    internal static class DynamicGrader
    {
        /// <summary>
        /// The first Ctx constructed in the process writes this value into the log header next to
        /// the Word version. Changing it changes only that header line, not any grading rule.
        /// </summary>
        public const string GraderVersion = "EXACT-v5.3"; // written to the Word log once per session
        /// <summary>
        /// Set when the document keeps its Hindi text in the legacy Krutidev font
        /// encoding; phrases are then converted before searching.
        /// </summary>
        public static bool KrutiDoc;

        /// <summary>The paragraph in which the last phrase search actually found the phrase.</summary>
        private static int _hitPara;

        private const string SymbolHi = "";
        /// <summary>
        /// Indexed by (code - 'A') in SymToUnicode for Symbol-font capital letters. There are 26
        /// entries, so every code from 'A' to 'Z' has a target; for example Symbol 'D' (offset 3)
        /// becomes 'Δ'.
        /// </summary>
        private const string SymbolUpper = "ΑΒΧΔΕΦΓΗΙϑΚΛΜΝΟΠΘΡΣΤΥςΩΞΨΖ";
        /// <summary>
        /// Lower-case counterpart of SymbolUpper, indexed by (code - 'a'). For example Symbol 'p'
        /// (offset 15) becomes 'π', and 'm' (offset 12) becomes 'μ'.
        /// </summary>
        private const string SymbolLower = "αβχδεφγηιϕκλμνοπθρστυϖωξψζ";

        /// <summary>
        /// Specs that share one question number are ONE numbered item on the test
        /// paper and pass only if all of them pass.
        /// </summary>
        public static List<Question> Build(List<QuestionSpec> specs)
        {
            // Questions are returned in the order their question number first appears in specs,
            // not in numeric order.
            List<Question> qs = new List<Question>();
            // order keeps that first-appearance sequence, because enumerating the dictionary is
            // not guaranteed to follow insertion order. For specs numbered 3, 1, 3 the result is
            // [group 3 with two specs, group 1].
            List<List<QuestionSpec>> order = new List<List<QuestionSpec>>();
            Dictionary<int, List<QuestionSpec>> groups = new Dictionary<int, List<QuestionSpec>>();

            foreach (QuestionSpec c in specs)
            {
                List<QuestionSpec> list;
                // The first spec seen with a given q_no opens a new group. Later specs with that
                // number join it, and their relative order is the order GradeGroup checks and logs
                // them.
                if (!groups.TryGetValue(c.q_no, out list))
                {
                    list = new List<QuestionSpec>();
                    groups[c.q_no] = list;
                    order.Add(list);
                }
                list.Add(c);
            }

            foreach (List<QuestionSpec> group in order)
            {
                // The delegate closes over this local, so each Question grades only its own group
                // list. That same list instance is the key into _outcomes.
                List<QuestionSpec> checks = group;
                // Only the first spec supplies the number and wording shown for the question. Text
                // on the other specs in the group is not used here.
                QuestionSpec first = checks[0];
                Question q = new Question
                {
                    Text = "Q" + first.q_no + ". " + first.text,
                    Grade = delegate(Document doc) { return GradeGroup(doc, checks); },
                };
                // Registering the spec list lets SpecsOf, OutcomesOf and GradeLate find the group
                // from the Question. ConditionalWeakTable.Add throws when the key is already
                // present, and that exception is swallowed.
                try { _checksOf.Add(q, checks); } catch { }
                qs.Add(q);
            }
            // An empty specs list yields an empty question list.
            return qs;
        }

        /// <summary>The specs a built question grades, or null for a question the builder did not make.</summary>
        public static List<QuestionSpec> SpecsOf(Question q)
        {
            List<QuestionSpec> checks;
            // A null question, or one not made by Build, returns null instead of throwing. The
            // returned list is the live instance used for grading, so changing it changes what
            // later passes check.
            if (q == null || !_checksOf.TryGetValue(q, out checks)) return null;
            return checks;
        }

        /// <summary>
        /// The same pass as Grade(), against any late-bound document. The document
        /// is never cast to Word types for questions the builder made.
        /// </summary>
        public static bool GradeLate(Question q, object doc)
        {
            // A null question or a null document is a plain fail.
            if (q == null || doc == null) return false;
            List<QuestionSpec> checks;
            // Questions made by Build go straight to GradeGroup with the untyped COM object. Their
            // own Grade delegate and its Document cast are never used on this path.
            if (_checksOf.TryGetValue(q, out checks)) return GradeGroup(doc, checks);

            // a hand-made Question can still carry its own delegate
            Document wd = doc as Document;
            return wd != null && q.Grade != null && q.Grade(wd);
        }

        /// <summary>
        /// Runs every spec of one question against one Ctx and returns true only when the list is
        /// non-empty and every check passed. The per-spec results replace any earlier ones stored
        /// under the same list.
        /// </summary>
        private static bool GradeGroup(object doc, List<QuestionSpec> checks)
        {
            // One context serves the whole group. Its constructor reads the application and
            // version and copies KrutiDoc, so Kruti mode cannot change partway through a question.
            Ctx x = new Ctx(doc);
            List<CheckOutcome> outcomes = new List<CheckOutcome>();
            // Starting from Count > 0 means a question with no specs can never pass.
            bool all = checks.Count > 0;
            foreach (QuestionSpec c in checks)
            {
                bool ok;
                // The converted copy is used only by Check. Table tagging, the log line and the
                // stored outcome keep the admin's original spec, so the record shows what was
                // asked rather than the converted form.
                QuestionSpec use = x.Kruti ? ToKruti(c) : c;
                // Runs before Check so the table-cell note, when present, leads this spec's note.
                TagTableCell(x, c);
                string sig;
                // Any exception from a COM call inside a check becomes a fail, with its type and
                // message added to the note. The remaining specs in the group still run.
                try { ok = Check(x, use); }
                catch (Exception e) { ok = false; x.See("ERROR " + e.GetType().Name + ": " + e.Message); }
                // For example: Q4 [bold_phrase] para=2 phrase='hello' want=''  => PASS, followed
                // by the accumulated note, whose entries each begin with "  | ".
                sig = "Q" + c.q_no + " [" + c.check_type + "] para=" + c.para_no + " phrase='" + c.phrase + "' want='" + c.value1 + "'  => " + (ok ? "PASS" : "FAIL") + x.Note;
                // failures are always logged, with the verdict, so the record alone says what the grader saw
                if (ok) GradeKit.Log(sig);
                else GradeKit.LogAlways("WORD " + sig);
                // The outcome copies the note before it is cleared for the next spec.
                outcomes.Add(new CheckOutcome { Spec = c, Ok = ok, Note = x.Note });
                // The Ctx is shared by every spec in the group, so the note must be emptied here
                // or the next spec's log line would carry this spec's readings.
                x.Note = "";
                // There is no early exit: later specs still run after a failure, so every failing
                // check in the group gets its own log line and outcome.
                if (!ok) all = false;
            }
            // refreshed on every pass
            try { _outcomes.Remove(checks); _outcomes.Add(checks, outcomes); } catch { }
            return all;
        }

        /// <summary>
        /// A Krutidev document keeps its letters in the legacy code page, so a
        /// Devanagari phrase or value from the admin is converted before searching.
        /// Plain Latin phrases are left untouched.
        /// </summary>
        private static QuestionSpec ToKruti(QuestionSpec c)
        {
            // Each field is converted only when KrutiWord.HasDeva reports true for it. A spec with
            // Latin-only phrase and value is returned as the same instance.
            bool inPhrase = KrutiWord.HasDeva(c.phrase);
            bool inValue = KrutiWord.HasDeva(c.value1);
            if (!inPhrase && !inValue) return c;
            // The copy carries only these six fields. The text is trimmed only for a field that is
            // converted; a field left alone keeps its original spacing.
            return new QuestionSpec
            {
                q_no = c.q_no,
                text = c.text,
                check_type = c.check_type,
                para_no = c.para_no,
                phrase = inPhrase ? KrutiUnicode.FromUnicode(c.phrase.Trim()) : c.phrase,
                value1 = inValue ? KrutiUnicode.FromUnicode(c.value1.Trim()) : c.value1,
            };
        }

        /// <summary>
        /// Lower-cases for comparison, except in a Krutidev document, where the
        /// letter case of a code point carries meaning.
        /// </summary>
        private static string Lc(Ctx x, string s)
        {
            // A null input becomes "", so callers can call Contains on the result without a check.
            s = s ?? "";
            // ToLowerInvariant avoids culture-specific case rules. For example "Hello" becomes
            // "hello", but in a Kruti document it stays "Hello", because there the letter case
            // picks a different glyph.
            return x.Kruti ? s : s.ToLowerInvariant();
        }

        /// <summary>
        /// End of a Kruti word: whitespace, CR, VT, bell, or one of the Latin-range
        /// characters Krutidev uses as punctuation.
        /// </summary>
        private static bool KBound(char c)
        {
            // Code 11 is Word's manual line break and 7 is its end-of-cell mark. The string that
            // follows lists the extra characters treated as word ends; KEdge and ScanOcc rely on
            // this test to decide Kruti whole-word matches.
            return char.IsWhiteSpace(c) || c == 13 || c == 11 || c == 7
                || "]-A!¼½\\@&*^Þß‘“¿À¾".IndexOf(c) >= 0;
        }

        /// <summary>Graded results of the group built for this question, in spec order. Null before the first check.</summary>
        public static List<CheckOutcome> OutcomesOf(Question q)
        {
            // The lookup runs in two steps: question to spec list through _checksOf, then spec
            // list to outcomes through _outcomes.
            List<QuestionSpec> checks;
            if (q == null || !_checksOf.TryGetValue(q, out checks)) return null;
            List<CheckOutcome> outcomes;
            // Null until GradeGroup has run for this question; after that, the list from the most
            // recent pass.
            return _outcomes.TryGetValue(checks, out outcomes) ? outcomes : null;
        }

        /// <summary>Grades a single check the way GradeGroup() does for questions, log record included.</summary>
        public static bool CheckOne(object doc, QuestionSpec s)
        {
            // The one-spec list is new on every call, so the stored outcome is keyed by that
            // throwaway list and is not reachable through any Question.
            return GradeGroup(doc, new List<QuestionSpec> { s });
        }

        /// <summary>
        /// Dispatches one spec by its check_type and returns its verdict. Most cases read the
        /// document and append what they saw to the note through x.See, so a failed line in the log
        /// shows the values that were found.
        /// </summary>
        private static bool Check(Ctx x, QuestionSpec c)
        {
            // A missing value becomes "", which many cases treat as "anything set is enough".
            string v = (c.value1 ?? "").Trim();
            // Keyword comparisons (alignment names, styles, kinds) use vk. Numbers, colours and
            // free text use the trimmed v.
            string vk = GradeKit.Key(v);
            // para_no indexes Word's 1-based Paragraphs collection.
            int p = c.para_no;
            // Trimming stops a stray space in the admin's check_type from dropping the spec into
            // the unknown branch.
            string ct = (c.check_type ?? "").Trim();

            switch (ct)
            {
                // ---------------- character format - whole paragraph ----------------
                case "bold_para": return OnPara(x, p, FontTri(x, "Bold"));
                // The paragraph cases judge the paragraph body without its closing mark, and
                // FontTri demands the property for the whole range, so a partly bold paragraph
                // fails bold_para.
                case "italic_para": return OnPara(x, p, FontTri(x, "Italic"));
                case "strike_para": return OnPara(x, p, FontTri(x, "StrikeThrough"));
                case "double_strike_para": return OnPara(x, p, FontTri(x, "DoubleStrikeThrough"));
                // Plain underline_para asks for code 1, the single underline. Other underline
                // styles are checked by underline_style_para.
                case "underline_para": return OnPara(x, p, delegate(object r) { return UnderlineIs(x, r, 1); });

                // ---------------- character format - phrase (ALL occurrences) -------
                case "bold_phrase": return OnTarget(x, c, FontTri(x, "Bold"));
                // The phrase cases go through OnTarget. A blank phrase falls back to the whole
                // paragraph. Otherwise every occurrence must carry the formatting, and the rest of
                // the paragraph must not carry it too.
                case "italic_phrase": return OnTarget(x, c, FontTri(x, "Italic"));
                case "strike_phrase": return OnTarget(x, c, FontTri(x, "StrikeThrough"));
                case "double_strike_phrase": return OnTarget(x, c, FontTri(x, "DoubleStrikeThrough"));
                case "underline_phrase": return OnTarget(x, c, delegate(object r) { return UnderlineIs(x, r, 1); });
                case "subscript_phrase": return OnTarget(x, c, FontTri(x, "Subscript"));
                case "superscript_phrase": return OnTarget(x, c, FontTri(x, "Superscript"));
                case "all_caps_phrase": return OnTarget(x, c, FontTri(x, "AllCaps"));
                case "small_caps_phrase": return OnTarget(x, c, FontTri(x, "SmallCaps"));
                case "emboss_phrase": return OnTarget(x, c, FontTri(x, "Emboss"));
                case "engrave_phrase": return OnTarget(x, c, FontTri(x, "Engrave"));
                case "hidden_phrase":
                    try { GradeKit.S(GradeKit.P(x.Doc, "ActiveWindow", "View"), "ShowHiddenText", true); } catch { } // so the check sees hidden runs; document untouched
                    return OnTarget(x, c, FontTri(x, "Hidden"));
                // UnderlineCode maps the style name through UL. An unknown name falls back to the
                // single underline, so "wavy" asks for 11 while an unlisted name asks for 1.
                case "underline_style_phrase": return OnTarget(x, c, delegate(object r) { return UnderlineIs(x, r, UnderlineCode(v)); });
                case "underline_style_para": return OnPara(x, p, delegate(object r) { return UnderlineIs(x, r, UnderlineCode(v)); });
                case "underline_color_phrase":
                    return OnTarget(x, c, delegate(object r)
                    {
                        // An underline colour only counts when some underline is present. 0 means
                        // none and 9999999 means a mix of underline types across the range.
                        int u = GradeKit.Int(GradeKit.G(GradeKit.G(r, "Font"), "Underline"), 0);
                        if (u == 0 || u == 9999999) return false;
                        // The colour is read from the underline colour of the same font, not the
                        // text colour.
                        GradeKit.Clr uc = GradeKit.WordColorValue(GradeKit.G(GradeKit.G(r, "Font"), "UnderlineColor"));
                        x.See("underlineColor=" + uc);
                        return GradeKit.ColorIs(uc, v, false);
                    });
                // FontColorIs also reads theme colours and tints from the run XML, so "accent1" or
                // a themed name can be matched, not only plain RGB.
                case "color_phrase": return OnTarget(x, c, delegate(object r) { return FontColorIs(x, r, v); });
                case "color_para": return OnPara(x, p, delegate(object r) { return FontColorIs(x, r, v); });
                case "highlight_phrase": return OnTarget(x, c, delegate(object r) { return HighlightIs(x, r, v); });
                case "highlight_para": return OnPara(x, p, delegate(object r) { return HighlightIs(x, r, v); });
                case "font_size_para": return OnPara(x, p, delegate(object r) { return SizeIs(x, r, v); });
                case "font_size_phrase": return OnTarget(x, c, delegate(object r) { return SizeIs(x, r, v); });
                case "font_name_para": return OnPara(x, p, delegate(object r) { return FontNameIs(x, r, v); });
                case "font_name_phrase": return OnTarget(x, c, delegate(object r) { return FontNameIs(x, r, v); });
                // Shadow and reflection get the keyed value, because their wants are keys such as
                // "outer_bottom_right" or "half_4pt" that are compared whole.
                case "shadow_phrase": return OnTarget(x, c, delegate(object r) { return ShadowIs(x, r, vk); });
                case "outline_phrase": return OnTarget(x, c, delegate(object r) { return OutlineIs(x, r, v); });
                case "glow_phrase": return OnTarget(x, c, delegate(object r) { return GlowIs(x, r, v); });
                case "reflection_phrase": return OnTarget(x, c, delegate(object r) { return ReflectionIs(x, r, vk); });
                // Only fill type 3 passes. Any other type fails, as does a fill that cannot be
                // read, which defaults to 0.
                case "gradient_phrase": return OnTarget(x, c, delegate(object r) { int t = GradeKit.Int(GradeKit.P(r, "Font", "Fill", "Type"), 0); x.See("fill.type=" + t); return t == 3; });
                // Spacing is in points. For example vk "expanded_2" needs about +2 (within 0.15),
                // and "condensed" alone accepts any value below -0.05. An unreadable value
                // defaults to NaN, which AmountIs rejects.
                case "char_spacing_phrase": return OnTarget(x, c, delegate(object r) { double s = GradeKit.N(GradeKit.G(GradeKit.G(r, "Font"), "Spacing"), double.NaN); x.See("spacing=" + s); return AmountIs(s, vk, "expanded", "condensed"); });
                // The same rules apply to baseline position, with "raised" for positive values and
                // "lowered" for negative ones.
                case "char_position_phrase": return OnTarget(x, c, delegate(object r) { double s = GradeKit.N(GradeKit.G(GradeKit.G(r, "Font"), "Position"), double.NaN); x.See("position=" + s); return AmountIs(s, vk, "raised", "lowered"); });
                case "text_scale_phrase":
                {
                    // "150%" parses to 150. An unparsable value fails before any search. An
                    // unreadable Scaling defaults to 100, so it only passes when 100 was asked
                    // for.
                    int want; if (!int.TryParse(v.TrimEnd('%'), out want)) return false;
                    return OnTarget(x, c, delegate(object r) { int s = GradeKit.Int(GradeKit.G(GradeKit.G(r, "Font"), "Scaling"), 100); x.See("scale=" + s); return s == want; });
                }
                // With no value, any positive kerning threshold passes. Otherwise the threshold
                // must be within 0.3 pt of the value; an unparsable value becomes -99, which no
                // real threshold is near.
                case "kerning_phrase": return OnTarget(x, c, delegate(object r) { double k = GradeKit.N(GradeKit.G(GradeKit.G(r, "Font"), "Kerning"), 0); x.See("kerning=" + k); if (v == "") return k > 0; return GradeKit.Near(k, GradeKit.ParseD(v, -99), 0.3); });
                // CaseIs checks both the visible letters and the AllCaps/SmallCaps flags, so
                // displayed case and typed case are judged together.
                case "case_para": return OnPara(x, p, delegate(object r) { return CaseIs(x, r, vk); });
                case "case_phrase": return OnTarget(x, c, delegate(object r) { return CaseIs(x, r, vk); });
                // Passes only when every listed attribute is gone from the whole paragraph body,
                // and the body holds at least one letter or digit.
                case "clear_formatting_para":
                {
                    // the non-default attributes must be gone from the whole paragraph
                    object range = Body(x, p);
                    // The font is read before the null test. The check that follows then rejects a
                    // missing paragraph and a paragraph without letters or digits.
                    object font = GradeKit.G(range, "Font");
                    if (range == null || !HasLetters(Text(range))) return false;
                    bool nb = GradeKit.IsFalse(GradeKit.G(font, "Bold"));
                    bool ni = GradeKit.IsFalse(GradeKit.G(font, "Italic"));
                    bool ns = GradeKit.IsFalse(GradeKit.G(font, "StrikeThrough"));
                    // The -1 default means an unreadable underline or highlight fails the "== 0"
                    // tests that follow.
                    int ul = GradeKit.Int(GradeKit.G(font, "Underline"), -1);
                    int hl = GradeKit.Int(GradeKit.G(range, "HighlightColorIndex"), -1);
                    GradeKit.Clr fc = GradeKit.WordFontColor(font);
                    // The colour counts as cleared when it is automatic, black, or theme colour 0
                    // with no tint. For example theme 0 with tint 0.005 passes, but theme 0 with
                    // tint 0.25 does not.
                    bool cCol = fc.None || GradeKit.ColorIs(fc, "black", false)
                        || (fc.Theme == 0 && Math.Abs(fc.Tint) < 0.01);
                    // A null result from CharRemoved counts as "shading still present".
                    bool cShade = CharRemoved(x, range, "shading").GetValueOrDefault();
                    x.See("bold0=" + nb + " italic0=" + ni + " strike0=" + ns
                        + " underline=" + ul + " highlight=" + hl + " color=" + fc + " shade0=" + cShade);
                    return nb && ni && ns && ul == 0 && hl == 0 && cCol && cShade;
                }

                // ---------------- paragraph format - one paragraph ------------------
                case "align_para":
                {
                    // PF returns the Paragraph itself, whose Alignment is read directly. It
                    // defaults to -1 when unreadable, and -1 matches no case below.
                    int a = GradeKit.Int(GradeKit.G(PF(x, p), "Alignment"), -1);
                    x.See("alignment=" + a);
                    switch (vk)
                    {
                        case "center": return a == 1;
                        case "right": return a == 2;
                        // Justify accepts four alignment codes: 3, 5, 7 and 8.
                        case "justify": return a == 3 || a == 5 || a == 7 || a == 8;
                        case "distribute":
                        case "distributed": return a == 4;
                        // Any value not named above, including an empty one, is treated as a
                        // request for left alignment (code 0).
                        default: return a == 0; // left
                    }
                }

                case "line_spacing_para":
                case "para_spacing_multiple":
                {
                    // An unparsable value means single spacing (1.0). The tolerance is 0.03, so
                    // "1.15" accepts a Multiple rule with 13.8 pt, because 13.8 / 12 = 1.15.
                    double want = GradeKit.ParseD(v, 1.0);
                    return GradeKit.Near(EffectiveMultiple(x, p), want, 0.03);
                }

                case "line_spacing_exact_para":
                {
                    object f = PF(x, p);
                    // Rule 4 is the only one accepted here. With an empty value the rule alone
                    // decides; otherwise LineSpacing must be within 0.6 pt of the value.
                    int rule = GradeKit.Int(GradeKit.G(f, "LineSpacingRule"), -1);
                    double ls = GradeKit.N(GradeKit.G(f, "LineSpacing"), double.NaN);
                    x.See("rule=" + rule + " ls=" + ls);
                    if (rule != 4) return false;
                    return v == "" || GradeKit.Near(ls, GradeKit.ParseD(v, double.NaN), 0.6);
                }

                case "line_spacing_atleast_para":
                {
                    object f = PF(x, p);
                    // The same test as the exact case, but rule 3 is required.
                    int rule = GradeKit.Int(GradeKit.G(f, "LineSpacingRule"), -1);
                    double ls = GradeKit.N(GradeKit.G(f, "LineSpacing"), double.NaN);
                    x.See("rule=" + rule + " ls=" + ls);
                    if (rule != 3) return false;
                    return v == "" || GradeKit.Near(ls, GradeKit.ParseD(v, double.NaN), 0.6);
                }

                case "space_after_para":
                    // SpaceIs compares in points, within 0.6. The value "auto" instead checks the
                    // matching SpaceAfterAuto flag.
                    return SpaceIs(x, p, "SpaceAfter", v);

                case "space_before_para":
                    return SpaceIs(x, p, "SpaceBefore", v);

                case "no_space_between_para":
                {
                    // Both gaps must be within 0.6 pt of zero. A gap that cannot be read defaults
                    // to NaN.
                    object f = PF(x, p);
                    return GradeKit.Near(GradeKit.N(GradeKit.G(f, "SpaceBefore"), double.NaN), 0, 0.6)
                        && GradeKit.Near(GradeKit.N(GradeKit.G(f, "SpaceAfter"), double.NaN), 0, 0.6);
                }

                case "first_line_indent_para":
                    // The value is in points, not inches. IndentIs allows 2 pt either way, and
                    // with an empty value any indent above 1 pt passes.
                    return IndentIs(x, p, "FirstLineIndent", v, false);

                case "left_indent_para":
                    return IndentIs(x, p, "LeftIndent", v, false);

                case "right_indent_para":
                    return IndentIs(x, p, "RightIndent", v, false);

                case "hanging_indent_para":
                    // hanging = first line pulled back past the left edge
                    return IndentIs(x, p, "FirstLineIndent", v, true);

                case "bullet_para":
                    // BulletIs takes the glyph from the list level and matches it against named
                    // shapes such as dot, square or check.
                    return BulletIs(x, p, vk);

                case "number_list_para":
                    return NumberingIs(x, p, vk);

                case "multilevel_list_para":
                {
                    // List types 4 and 5 count as multilevel. An unreadable type defaults to 0 and
                    // fails.
                    int t = GradeKit.Int(GradeKit.P(Para(x, p), "Range", "ListFormat", "ListType"), 0);
                    x.See("listType=" + t);
                    return t == 4 /*wdListOutlineNumbering*/ || t == 5 /*wdListMixedNumbering*/;
                }

                case "para_numbering_restart":
                    // the paragraph must still be part of a list
                    return GradeKit.Int(GradeKit.P(Para(x, p), "Range", "ListFormat", "ListType"), 0) != 0;

                // ---------------- paragraph borders / shading -----------------------
                case "border_para":
                    // The borders come from the paragraph object, not from a range, so only
                    // paragraph-level borders are judged here.
                    return ParaBorderIs(x, GradeKit.G(Para(x, p), "Borders"), vk);

                case "para_border_style":
                    return BordersStyleIs(x, GradeKit.G(Para(x, p), "Borders"), vk);

                case "para_border_width":
                    return BordersWidthIs(x, GradeKit.G(Para(x, p), "Borders"), v);

                case "para_border_color":
                    return BordersColorIs(x, GradeKit.G(Para(x, p), "Borders"), v);

                case "shading_para":
                    return ShadingIs(x, p, v);

                // ---------------- styles ------------------------------------------
                case "heading_para":
                {
                    // "3" asks for built-in style id -4, "2" for -3, and anything else for -2.
                    // These ids match the heading entries in STY.
                    int want = vk == "3" ? -4 : vk == "2" ? -3 : -2;
                    return ParaStyleIs(x, p, want, null);
                }

                case "style_para":
                    // StyleParaIs resolves the key through STY. "no_spacing" is instead matched by
                    // its squashed name.
                    return StyleParaIs(x, p, vk);

                // ---------------- whole-passage checks ------------------------------
                case "paras_sorted":
                    // "7:desc" = paragraphs p..7 were sorted descending
                    return ParasSorted(x, p, v);

                // ---------------- tab stops / drop cap -------------------------------
                case "tab_stop_para":
                    // The value may carry alignment, leader and position, as in "decimal_dots@1".
                    // TabStopIs parses it.
                    return TabStopIs(x, p, vk);

                case "drop_cap_para":
                    return DropCapIs(x, p, vk);

                case "keep_with_next_para":
                    // The four flow flags below are read from the paragraph, and each is decided
                    // by GradeKit.Tri.
                    return GradeKit.Tri(GradeKit.G(PF(x, p), "KeepWithNext"));

                case "keep_lines_together_para":
                    return GradeKit.Tri(GradeKit.G(PF(x, p), "KeepTogether"));

                case "page_break_before_para":
                    return GradeKit.Tri(GradeKit.G(PF(x, p), "PageBreakBefore"));

                case "widow_control_para":
                    return GradeKit.Tri(GradeKit.G(PF(x, p), "WidowControl"));

                case "replace_word":
                    // ReplaceWordOk needs the old phrase gone from the paragraph and the new value
                    // present.
                    return ReplaceWordOk(x, c, v);

                case "para_contains":
                    // The match is case-insensitive except in Kruti documents. An empty value
                    // always passes, because every string contains "".
                    return Lc(x, Text(Body(x, p))).Contains(Lc(x, v));

                case "line_break_added":
                {
                    // Character 11 is Word's manual line break (Shift+Enter) inside the paragraph
                    // body.
                    return Text(Body(x, p)).IndexOf((char)11) >= 0;
                }

                case "word_count_min":
                {
                    int n; if (!int.TryParse(v, out n)) return false;
                    // ComputeStatistics(0) supplies the word count compared here. An unparsable
                    // minimum fails before the count is read.
                    int words = GradeKit.Int(GradeKit.C(x.Doc, "ComputeStatistics", 0), 0);
                    x.See("words=" + words);
                    return words >= n;
                }

                case "para_count_min":
                {
                    int n; if (!int.TryParse(v, out n)) return false;
                    // Counts every paragraph in the document, empty ones included.
                    return GradeKit.Int(GradeKit.P(x.Doc, "Paragraphs", "Count"), 0) >= n;
                }

                case "symbol_inserted":
                    return SymbolInserted(x, v);

                // ---------------- page whole-document -------------------------------
                case "page_orientation":
                {
                    // Any value other than "landscape" asks for portrait. Only section 1 is
                    // logged, but every section must match.
                    int want = vk == "landscape" ? 1 : 0; // wdOrientLandscape=1, wdOrientPortrait=0
                    x.See("orientation=" + GradeKit.Int(GradeKit.P(Sec(x, 1), "PageSetup", "Orientation"), -1));
                    return AllSections(x, delegate(object sec) { return GradeKit.Int(GradeKit.P(sec, "PageSetup", "Orientation"), -1) == want; });
                }

                case "page_margin":
                    // Each section's PageSetup must match the named preset. MarginPreset treats
                    // any unknown name as "normal".
                    return AllSections(x, delegate(object sec) { return MarginPreset(x, GradeKit.G(sec, "PageSetup"), vk); });

                case "margin_top":
                    x.See("margin=" + GradeKit.N(GradeKit.P(Sec(x, 1), "PageSetup", "TopMargin"), double.NaN));
                    // The value is in inches and is multiplied by 72 to get points, with 1.5 pt
                    // tolerance. For example "0.5" needs 36 pt, so 35.2 passes and 38 fails. Every
                    // section must match.
                    return AllSections(x, delegate(object sec) { return GradeKit.Near(GradeKit.N(GradeKit.P(sec, "PageSetup", "TopMargin"), double.NaN), GradeKit.ParseD(v, double.NaN) * 72.0, 1.5); });

                case "margin_bottom":
                    x.See("margin=" + GradeKit.N(GradeKit.P(Sec(x, 1), "PageSetup", "BottomMargin"), double.NaN));
                    return AllSections(x, delegate(object sec) { return GradeKit.Near(GradeKit.N(GradeKit.P(sec, "PageSetup", "BottomMargin"), double.NaN), GradeKit.ParseD(v, double.NaN) * 72.0, 1.5); });

                case "margin_left":
                    x.See("margin=" + GradeKit.N(GradeKit.P(Sec(x, 1), "PageSetup", "LeftMargin"), double.NaN));
                    return AllSections(x, delegate(object sec) { return GradeKit.Near(GradeKit.N(GradeKit.P(sec, "PageSetup", "LeftMargin"), double.NaN), GradeKit.ParseD(v, double.NaN) * 72.0, 1.5); });

                case "margin_right":
                    x.See("margin=" + GradeKit.N(GradeKit.P(Sec(x, 1), "PageSetup", "RightMargin"), double.NaN));
                    return AllSections(x, delegate(object sec) { return GradeKit.Near(GradeKit.N(GradeKit.P(sec, "PageSetup", "RightMargin"), double.NaN), GradeKit.ParseD(v, double.NaN) * 72.0, 1.5); });

                case "page_size":
                    // Every section must have the named size; PageSizeIs accepts it in either
                    // orientation.
                    return AllSections(x, delegate(object sec) { return PageSizeIs(x, GradeKit.G(sec, "PageSetup"), vk); });

                case "page_columns":
                    // ColumnsIs handles counts as well as the "left" and "right" presets of two
                    // unequal columns.
                    return ColumnsIs(x, vk);

                case "column_line_between":
                    // A line between columns in any one section is enough.
                    return AnySection(x, delegate(object sec) { return GradeKit.Tri(GradeKit.P(sec, "PageSetup", "TextColumns", "LineBetween")); });

                case "page_vertical_align":
                {
                    // Only section 1 is read. Codes 1, 2 and 3 are center, justify and bottom, and
                    // any other value asks for top (0).
                    int a = GradeKit.Int(GradeKit.P(Sec(x, 1), "PageSetup", "VerticalAlignment"), -1);
                    x.See("valign=" + a);
                    if (vk == "center") return a == 1;
                    if (vk == "justify") return a == 2;
                    if (vk == "bottom") return a == 3;
                    return a == 0; // top
                }

                case "page_color":
                    // PageColorIs gathers candidate colours from the document XML and from the
                    // Background fill.
                    return PageColorIs(x, v);

                case "page_border_added":
                    // Judged from section 1's borders only.
                    return PageBorderIs(x, vk);

                case "page_border_style":
                    return BordersStyleIs(x, GradeKit.G(Sec(x, 1), "Borders"), vk);

                case "page_border_color":
                    return BordersColorIs(x, GradeKit.G(Sec(x, 1), "Borders"), v);

                case "watermark_added":
                    // WatermarkIs looks for watermark shapes in each section's primary header.
                    return WatermarkIs(x, v);

                // ---------------- headers / footers / numbering ---------------------
                case "header_contains":
                    // The comparison always ignores case, even in Kruti documents, because it
                    // lower-cases directly instead of calling Lc.
                    return HeaderFooterText(x, "Headers").ToLowerInvariant().Contains(v.ToLowerInvariant());

                case "footer_contains":
                    return HeaderFooterText(x, "Footers").ToLowerInvariant().Contains(v.ToLowerInvariant());

                case "header_different_first":
                    // A non-zero setting in any section passes, since a true COM value reads as
                    // -1.
                    return AnySection(x, delegate(object sec) { return GradeKit.Int(GradeKit.P(sec, "PageSetup", "DifferentFirstPageHeaderFooter"), 0) != 0; });

                case "header_odd_even":
                    return AnySection(x, delegate(object sec) { return GradeKit.Int(GradeKit.P(sec, "PageSetup", "OddAndEvenPagesHeaderFooter"), 0) != 0; });

                case "page_number_added":
                    return PageNumberIs(x, vk);

                case "page_number_format":
                {
                    // Read from section 1's primary footer (index 1). Any style name not listed
                    // asks for arabic (0).
                    int style = GradeKit.Int(GradeKit.G(GradeKit.G(GradeKit.I(GradeKit.G(Sec(x, 1), "Footers"), 1), "PageNumbers"), "NumberStyle"), -1);
                    x.See("numberStyle=" + style);
                    if (vk == "upper_roman") return style == 1;
                    if (vk == "lower_roman") return style == 2;
                    if (vk == "upper_letter") return style == 3;
                    if (vk == "lower_letter") return style == 4;
                    return style == 0; // arabic
                }

                case "page_number_start":
                {
                    // Both restart and the starting number come from section 1's primary footer.
                    // An unparsable value becomes -1.
                    var pgs = GradeKit.G(GradeKit.I(GradeKit.G(Sec(x, 1), "Footers"), 1), "PageNumbers");
                    bool restart = GradeKit.Tri(GradeKit.G(pgs, "RestartNumberingAtSection"));
                    int start = GradeKit.Int(GradeKit.G(pgs, "StartingNumber"), 1);
                    x.See("restart=" + restart + " start=" + start);
                    return restart && start == GradeKit.Int(v, -1);
                }

                case "line_numbers_on":
                {
                    // Line numbering must be active in section 1. An empty or unrecognised restart
                    // value passes once it is active.
                    object numbering = GradeKit.P(Sec(x, 1), "PageSetup", "LineNumbering");
                    if (!GradeKit.Tri(GradeKit.G(numbering, "Active"))) return false;
                    int mode = GradeKit.Int(GradeKit.G(numbering, "RestartMode"), -1); // 0 page, 1 section, 2 continuous
                    x.See("restartMode=" + mode);
                    if (vk == "continuous") return mode == 2;
                    if (vk == "restart_page") return mode == 0;
                    if (vk == "restart_section") return mode == 1;
                    return true;
                }

                case "hyphenation_on":
                    // A document-level setting, so sections are not consulted.
                    return GradeKit.Tri(GradeKit.G(x.Doc, "AutoHyphenation"));

                // ---------------- breaks --------------------------------------------
                case "section_break_added":
                    // SectionBreakIs needs at least two sections and can ask for a specific kind
                    // of break.
                    return SectionBreakIs(x, vk);

                case "page_break_added":
                {
                    // Character 12 marks both manual page breaks and section breaks. For example,
                    // two sections plus one manual break gives n = 2, and 2 > 1 passes; two
                    // sections with no manual break gives 1, which fails.
                    int n = 0;
                    foreach (char ch in DocText(x)) if (ch == (char)12) n++;
                    int sections = GradeKit.Int(GradeKit.P(x.Doc, "Sections", "Count"), 1);
                    x.See("chr12=" + n + " sections=" + sections);
                    return n > (sections - 1); // each section break also shows as chr 12
                }

                case "column_break_added":
                    // Character 14 is the column break mark in the document text.
                    return DocText(x).IndexOf((char)14) >= 0;

                // ---------------- table ---------------------------------------------
                case "table_added":
                    // The value may be "3x4" to ask for a table of that size anywhere in the
                    // document.
                    return TableAdded(x, v);

                case "table_style_applied":
                    return TableStyleIs(x, v);

                case "table_border_added":
                    return TableBordersIs(x, vk);

                case "table_shading_added":
                    return TableShadingIs(x, c.phrase, v);

                case "table_merged_cells":
                    return TableMergedIs(x, vk);

                case "table_align":
                {
                    // Reads the row alignment of the first table only. Codes are 1 center and 2
                    // right, and anything else asks for left (0).
                    int a = GradeKit.Int(GradeKit.P(Tbl(x), "Rows", "Alignment"), -1);
                    x.See("rowsAlign=" + a);
                    if (vk == "center") return a == 1;
                    if (vk == "right") return a == 2;
                    return a == 0;
                }

                case "table_header_repeat":
                    // Only row 1 of the first table is checked for the repeat-as-header flag.
                    return GradeKit.Tri(GradeKit.G(GradeKit.I(GradeKit.G(Tbl(x), "Rows"), 1), "HeadingFormat"));

                case "table_cell_align":
                    return TableCellAlignIs(x, vk);

                case "table_autofit":
                    return TableAutoFitIs(x, vk);

                // ---------------- picture -------------------------------------------
                case "picture_added":
                    // Counts inline and floating pictures, linked pictures included.
                    return PictureCount(x) > 0;

                case "picture_wrap_set":
                    return PictureWrapIs(x, vk);

                case "picture_border_added":
                    return PictureBorderIs(x, v);

                // ---------------- shapes / text boxes / smartart / charts -----------
                case "shape_added":
                    // ShapeIs looks only at floating shapes. "any" also accepts lines and
                    // connectors.
                    return ShapeIs(x, vk);

                case "textbox_added":
                    return TextBoxIs(x, v, false);

                case "wordart_added":
                    return TextBoxIs(x, v, true);

                case "smartart_added":
                    // -1 is COM true. Both inline and floating shapes are examined by AnyShape.
                    return AnyShape(x, delegate(object sh) { return GradeKit.Int(GradeKit.G(sh, "HasSmartArt"), 0) == -1; });

                case "chart_added":
                    return AnyShape(x, delegate(object sh)
                    {
                        // A native chart passes through HasChart. An embedded object whose ProgID
                        // contains "Chart" also passes, whatever its case.
                        if (GradeKit.Int(GradeKit.G(sh, "HasChart"), 0) == -1) return true;
                        string prog = GradeKit.Str(GradeKit.P(sh, "OLEFormat", "ProgID"));
                        return prog.IndexOf("Chart", StringComparison.OrdinalIgnoreCase) >= 0;
                    });

                case "equation_added":
                    // Any equation object in the document satisfies the check.
                    return GradeKit.Int(GradeKit.P(x.Doc, "OMaths", "Count"), 0) > 0;

                // ---------------- links / footnotes / TOC / bookmark ----------------
                case "hyperlink_added":
                {
                    // With an empty value any hyperlink passes. Otherwise the value must appear in
                    // the address or the display text, ignoring case; the two are joined with a
                    // space before the search.
                    object ls = GradeKit.G(x.Doc, "Hyperlinks");
                    int hc = GradeKit.Int(GradeKit.G(ls, "Count"), 0);
                    if (hc == 0) return false;
                    if (v == "") return true;
                    for (int i = 1; i <= hc; i++)
                    {
                        object h = GradeKit.I(ls, i);
                        string t = GradeKit.Str(GradeKit.G(h, "Address")) + " " + GradeKit.Str(GradeKit.G(h, "TextToDisplay"));
                        if (t.ToLowerInvariant().Contains(v.ToLowerInvariant())) return true;
                    }
                    return false;
                }

                case "footnote_added":
                    return NoteIs(x, "Footnotes", v);

                case "endnote_added":
                    return NoteIs(x, "Endnotes", v);

                case "comment_added":
                    return NoteIs(x, "Comments", v);

                case "toc_added":
                    // Only the presence of a table of contents is checked.
                    return GradeKit.Int(GradeKit.P(x.Doc, "TablesOfContents", "Count"), 0) > 0;

                case "bookmark_added":
                {
                    // A bookmark name must equal the value exactly, ignoring case. A partial name
                    // does not pass.
                    object bs = GradeKit.G(x.Doc, "Bookmarks");
                    int bc = GradeKit.Int(GradeKit.G(bs, "Count"), 0);
                    if (bc == 0) return false;
                    if (v == "") return true;
                    for (int i = 1; i <= bc; i++)
                    {
                        object bm = GradeKit.I(bs, i);
                        if (string.Equals(GradeKit.Str(GradeKit.G(bm, "Name")), v, StringComparison.OrdinalIgnoreCase)) return true;
                    }
                    return false;
                }

                case "track_changes_on":
                    // Whether Track Changes is switched on for the document, not whether any
                    // revisions exist.
                    return GradeKit.Tri(GradeKit.G(x.Doc, "TrackRevisions"));

                case "date_field_added":
                {
                    // only date/time field types pass, so a page-number field cannot
                    object fs = GradeKit.G(x.Doc, "Fields");
                    // An empty Fields collection leaves the loop at once and fails. The first
                    // field with a listed type passes.
                    int fc = GradeKit.Int(GradeKit.G(fs, "Count"), 0);
                    for (int i = 1; i <= fc; i++)
                    {
                        int ftype = GradeKit.Int(GradeKit.G(GradeKit.I(fs, i), "Type"), 0);
                        if (ftype == 31 || ftype == 32 || ftype == 21 || ftype == 23 || ftype == 24) return true;
                    }
                    return false;
                }

                // ---------------- further check types -------------------------------
                default:
                {
                    // CheckPlus sets handled to false only in its own default branch, so only
                    // check types neither switch knows reach the UNKNOWN note.
                    bool handled;
                    bool plus = CheckPlus(x, c, v, vk, p, out handled);
                    if (handled) return plus;
                    x.See("UNKNOWN check_type");
                    return false;
                }
            }
        }

        // ==================================================================
        //  whole-paragraph character checks
        // ==================================================================

        private static object Para(Ctx x, int n)
        {
            // GradeKit.I indexes the 1-based Paragraphs collection. The value for a number beyond
            // the count is whatever GradeKit.I yields, and callers test for null.
            return GradeKit.I(GradeKit.G(x.Doc, "Paragraphs"), n);
        }

        /// <summary>Notes the table cell a paragraph-scope check lands in.</summary>
        private static void TagTableCell(Ctx x, QuestionSpec c)
        {
            // Tagging is only for paragraph- or phrase-scoped types with a positive paragraph
            // number, and never for table_ types. Any COM failure is swallowed, so tagging cannot
            // change a verdict.
            try
            {
                string ct = (c.check_type ?? "").Trim();
                if (c.para_no <= 0 || ct.StartsWith("table_") || (!ct.EndsWith("_para") && !ct.EndsWith("_phrase"))) return;
                object range = GradeKit.G(Para(x, c.para_no), "Range");
                if (range == null || GradeKit.Int(GradeKit.P(range, "Tables", "Count"), 0) == 0) return;
                // The first cell of the paragraph's range gives the row and column written into
                // the note, for example "tcell=2,3".
                object cell = GradeKit.I(GradeKit.G(range, "Cells"), 1);
                int row = GradeKit.Int(GradeKit.G(cell, "RowIndex"), 0);
                int col = GradeKit.Int(GradeKit.G(cell, "ColumnIndex"), 0);
                if (row > 0 && col > 0) x.See("tcell=" + row + "," + col);
            }
            catch { }
        }

        /// <summary>
        /// Returns the Paragraph itself. Its format properties (Alignment, LineSpacing, SpaceAfter
        /// and the like) are read from it directly.
        /// </summary>
        private static object PF(Ctx x, int n)
        {
            return Para(x, n);
        }

        /// <summary>
        /// The paragraph's own text without its closing mark. Word's paragraph
        /// Range carries one more character (the paragraph mark) than the words
        /// a student sees and selects.
        /// </summary>
        private static object Body(Ctx x, int n)
        {
            // Word's Range.Duplicate gives a separate range, so moving its End does not shrink the
            // paragraph's own range. For "Hi" plus its mark at 10..13, the result spans 10..12
            // with text "Hi".
            object whole = GradeKit.G(Para(x, n), "Range");
            if (whole == null) return null;
            object range = GradeKit.G(whole, "Duplicate") ?? whole;
            int s = GradeKit.Int(GradeKit.G(range, "Start"), 0);
            int e = GradeKit.Int(GradeKit.G(range, "End"), 0);
            // The e > s guard leaves an empty range untouched instead of giving it a negative
            // length.
            if (e > s) GradeKit.S(range, "End", e - 1);
            return range;
        }

        private static string Text(object range)
        {
            // An unreadable range gives whatever GradeKit.Str returns for null; callers pass the
            // result straight to string methods.
            return GradeKit.Str(GradeKit.G(range, "Text"));
        }

        private static string DocText(Ctx x)
        {
            // The main story's text only; headers, footers and text boxes are not included.
            return GradeKit.Str(GradeKit.P(x.Doc, "Content", "Text"));
        }

        /// <summary>The whole paragraph must satisfy the predicate.</summary>
        private static bool OnPara(Ctx x, int p, Func<object, bool> ok)
        {
            // A missing paragraph, such as a number beyond the count, fails without calling the
            // predicate.
            object r = Body(x, p);
            return r != null && ok(r);
        }

        private static bool OnTarget(Ctx x, QuestionSpec c, Func<object, bool> ok)
        {
            // A blank phrase means the formatting is asked of the whole paragraph.
            if (string.IsNullOrWhiteSpace(c.phrase)) return OnPara(x, c.para_no, ok);
            return AllOccStrict(x, c.para_no, c.phrase.Trim(), ok);
        }

        /// <summary>
        /// The phrase must be formatted and the rest of the paragraph must not be:
        /// a paragraph whose other words all carry the formatting fails.
        /// </summary>
        private static bool AllOccStrict(Ctx x, int para, string phrase, Func<object, bool> ok)
        {
            // Every occurrence must pass first; only then is the rest of the paragraph examined.
            if (!AllOcc(x, para, phrase, ok)) return false;

            // _hitPara was set by the AllOcc call just above. It differs from para when the phrase
            // was found only in one other paragraph, so nothing may run between these two lines
            // that searches again.
            para = _hitPara > 0 ? _hitPara : para; // the paragraph the phrase was actually found in

            // Every copy of the phrase is removed. For example "Hello world hello" with phrase
            // "hello" leaves " world ". If no letter or digit remains, the phrase is the whole
            // paragraph and there is nothing left to compare.
            string rest = Lc(x, Text(Body(x, para))).Replace(Lc(x, phrase), "");
            bool has = false;
            foreach (char ch in rest) if (char.IsLetterOrDigit(ch)) { has = true; break; }
            if (!has) return true;

            // bad means every other word carries the formatting too, so the formatting was applied
            // to the whole paragraph and not to the phrase alone.
            bool bad = OtherWordsAllHave(x, para, phrase, ok);
            if (bad) x.See("poore paragraph par laga hai (sirf phrase par chahiye)");
            return !bad;
        }

        /// <summary>
        /// True when the words OTHER than the phrase (up to 25 of them) all
        /// satisfy ok().
        /// </summary>
        private static bool OtherWordsAllHave(Ctx x, int para, string phrase, Func<object, bool> ok)
        {
            object body = Body(x, para);
            object words = GradeKit.G(body, "Words");
            int n = GradeKit.Int(GradeKit.G(words, "Count"), 0);
            // Without a Words collection the body is judged as one range.
            if (n <= 0) return ok(body);

            string p = Lc(x, phrase);
            int counted = 0;
            // At most 25 counted words are checked, which bounds the COM calls on long paragraphs.
            for (int i = 1; i <= n && counted < 25; i++)
            {
                object w = GradeKit.I(words, i);
                string t = Text(w).Trim();
                bool has = false;
                foreach (char ch in t) if (char.IsLetterOrDigit(ch)) { has = true; break; }
                // Punctuation-only words are skipped, and so is any word that is a substring of
                // the phrase. With phrase "new york", both "new" and "york" are skipped, and so
                // would be "or".
                if (!has) continue; if (p.Contains(Lc(x, t))) continue; // the phrase itself

                counted++;
                // A single word without the formatting proves it was not applied paragraph-wide.
                if (!ok(w)) return false; // one plain word is enough - clean paragraph
            }
            // If every word was skipped, nothing proves the formatting is paragraph-wide, so the
            // result is false.
            return counted > 0;
        }

        /// <summary>
        /// True when the phrase occurs at least once in the paragraph and EVERY
        /// occurrence satisfies ok(). Word's Find is tried first; when it finds
        /// nothing, the paragraph text is scanned, and as a last resort the one
        /// other paragraph that holds the phrase is used.
        /// </summary>
        private static bool AllOcc(Ctx x, int para, string phrase, Func<object, bool> ok)
        {
            // Reset at entry so a stale value from an earlier search never leaks into
            // AllOccStrict.
            _hitPara = para;

            if (string.IsNullOrEmpty(phrase)) return false;
            object scope = Body(x, para);
            if (scope == null) return false;
            // pe is the end of the body (excluding the paragraph mark). Hits at or past it are
            // outside the paragraph.
            int pe = GradeKit.Int(GradeKit.G(scope, "End"), 0);   // never look past the paragraph's last character
            // The duplicate is the range Find works on. In Word, a successful Execute narrows the
            // searched range to the hit, which is why its Start and End are read afterwards.
            object dup = GradeKit.G(scope, "Duplicate");
            int n = 0;
            int floor = GradeKit.Int(GradeKit.G(scope, "Start"), 0);
            // The 200-iteration cap prevents an endless loop if Start fails to move forward.
            for (int go = 0; go < 200; go++)
            {
                // Word keeps Find settings between searches, so each option is set on every pass
                // rather than relying on earlier values.
                object find = GradeKit.G(dup, "Find");
                GradeKit.C(find, "ClearFormatting");
                GradeKit.S(find, "Text", phrase);
                GradeKit.S(find, "Forward", true);
                // Wrap 0 stops at the end of the range instead of wrapping to the start of the
                // document.
                GradeKit.S(find, "Wrap", 0);
                // Krutidev letters take Latin code points, so case matters there and
                // the whole-word rule is applied by hand below
                GradeKit.S(find, "MatchCase", x.Kruti);
                // The whole-word option is used only for a single-word phrase outside Kruti mode.
                // Kruti boundaries are tested by hand below.
                GradeKit.S(find, "MatchWholeWord", !x.Kruti && phrase.IndexOf(' ') < 0);
                GradeKit.S(find, "MatchWildcards", false);
                GradeKit.S(find, "Format", false);
                GradeKit.S(find, "MatchSoundsLike", false);
                GradeKit.S(find, "MatchAllWordForms", false);
                GradeKit.S(find, "MatchPrefix", false);
                GradeKit.S(find, "MatchSuffix", false);
                GradeKit.S(find, "IgnorePunct", false);
                GradeKit.S(find, "IgnoreSpace", false);

                // Execute reporting no further hit ends the Find phase.
                if (!GradeKit.Tri(GradeKit.C(find, "Execute"))) break;

                int gs = GradeKit.Int(GradeKit.G(dup, "Start"), 0);
                int ge = GradeKit.Int(GradeKit.G(dup, "End"), 0);
                // a hit at or past the paragraph's own end is off-range
                if (gs >= pe || ge > pe) break;

                // In Kruti mode, Word's word boundaries do not fit the legacy encoding, so each
                // end of the hit must sit on a KBound character or on the edge of the paragraph
                // body.
                if (x.Kruti)
                {
                    // both ends must sit on a Kruti word boundary or the range edge
                    bool left = gs <= floor || KEdge(x, gs - 1);
                    bool right = ge >= pe || KEdge(x, ge);
                    if (!left || !right)
                    {
                        // A rejected hit that already reaches the body's end leaves nothing more
                        // to search.
                        if (ge >= pe) break;
                        // search on from one past the rejected start
                        GradeKit.S(dup, "Start", gs + 1);
                        GradeKit.S(dup, "End", pe);
                        continue;
                    }
                }
                // Only accepted hits are numbered, so "occurrence #n" in the log counts real
                // matches.
                n++;
                if (!ok(dup))
                {
                    x.See("occurrence #" + n + " par nahi mila");
                    return false;
                }
                if (ge >= pe) break;
                // The next search runs from the end of this hit to the end of the body.
                GradeKit.S(dup, "Start", ge);
                GradeKit.S(dup, "End", pe);
            }
            // Find can miss text it does not match exactly, such as Kruti text stored in Unicode
            // form, so a plain text scan is tried when it found nothing.
            if (n == 0)
            {
                // Find saw nothing: read the paragraph text instead.
                // ScanAny() returns -1 when an occurrence fails the predicate.
                int hit = ScanAny(x, scope, phrase, ok);
                if (hit < 0) return false;
                if (hit > 0) x.See("Find se nahi, text padh kar mila");
                else
                {
                    x.See("para " + para + " ka text: '" + Short(Text(scope)) + "'");

                    // the phrase may sit in exactly one other paragraph of the document
                    int total = GradeKit.Int(GradeKit.P(x.Doc, "Paragraphs", "Count"), 0);
                    int hitPara = -1, hitCount = 0;
                    // Up to 600 paragraphs are scanned, and the loop stops at the second hit,
                    // because only a phrase found in exactly one other paragraph is used.
                    for (int q = 1; q <= total && q <= 600 && hitCount < 2; q++)
                    {
                        if (q == para) continue;
                        object other = Body(x, q);
                        if (other == null) continue;

                        string t = Text(other);
                        if (!HasEither(x, t, phrase)) continue;

                        hitCount++; hitPara = q;
                    }
                    // With exactly one other paragraph, that paragraph is graded instead and
                    // recorded in _hitPara for AllOccStrict.
                    if (hitCount == 1)
                    {
                        x.See("para " + para + " me nahi, para " + hitPara + " me mila");
                        _hitPara = hitPara;
                        hit = ScanAny(x, Body(x, hitPara), phrase, ok);
                        if (hit < 0) return false;
                    }
                    else if (hitCount > 1) x.See("phrase kai paragraph me — andaza nahi");
                }
                // n takes the scan result, so a scan that found nothing still fails through the n
                // > 0 test.
                n = hit;
            }
            x.See("occurrences=" + n);
            return n > 0;
        }

        /// <summary>
        /// Text scan of the scope; a Krutidev document may also hold the word in
        /// plain Unicode, so that form is tried when the Kruti form is not found.
        /// </summary>
        private static int ScanAny(Ctx x, object scope, string phrase, Func<object, bool> ok)
        {
            // The first scan uses the phrase as given, with Kruti rules when the document is
            // Kruti.
            int found = ScanOcc(x, scope, phrase, ok, x.Kruti);
            if (found != 0 || !x.Kruti) return found;
            // A Kruti document may hold this word typed in Unicode, so the phrase is converted
            // back and scanned with ordinary rules. An empty or unchanged conversion adds nothing
            // new.
            string u = KrutiUnicode.ToUnicode(phrase) ?? "";
            if (u.Length == 0 || u == phrase) return 0;
            found = ScanOcc(x, scope, u, ok, false);
            if (found > 0) x.See("Krutidev document me ye text Unicode me mila");
            return found;
        }

        private static bool HasEither(Ctx x, string text, string phrase)
        {
            // Empty paragraph text never holds the phrase.
            if (string.IsNullOrEmpty(text)) return false;
            if (x.Kruti)
            {
                // In Kruti mode the phrase is matched exactly as given first. Its Unicode form is
                // then tried ignoring case.
                if (text.IndexOf(phrase, StringComparison.Ordinal) >= 0) return true;
                string a = KrutiUnicode.ToUnicode(phrase) ?? "";
                return a.Length > 0 && text.IndexOf(a, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            return text.IndexOf(phrase, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>Single-line slice of a paragraph for the log (controls shown as ¶ and ¤).</summary>
        private static string Short(string t)
        {
            // The replacements keep the log line readable on a single line.
            t = (t ?? "").Replace("\r", "¶").Replace("\a", "¤");
            // For example a 100-character paragraph is logged as its first 80 characters plus "…".
            return t.Length <= 80 ? t : t.Substring(0, 80) + "…";
        }

        /// <summary>True when the document character at pos ends a Kruti word (or is a control character).</summary>
        private static bool KEdge(Ctx x, int pos)
        {
            // Reads a single document character. An empty read, such as a position past the end,
            // counts as a word edge, and so does any control character.
            string ch = Text(GradeKit.C(x.Doc, "Range", pos, pos + 1));
            return ch.Length == 0 || ch[0] < 32 || KBound(ch[0]);
        }

        /// <summary>
        /// Plain .NET walk over the scope's text. Each whole-word match is mapped
        /// back to a document range (allowing up to 8 characters of drift) and
        /// checked. Returns the number of occurrences, or -1 when one fails ok().
        /// </summary>
        private static int ScanOcc(Ctx x, object scope, string phrase, Func<object, bool> ok, bool kr)
        {
            // Counts and checks every whole-word occurrence of the phrase in the scope's text,
            // mapping each back to a document range. Returns -1 as soon as one fails.
            string whole = Text(scope);
            if (whole.Length == 0 || string.IsNullOrEmpty(phrase)) return 0;
            int baseStart = GradeKit.Int(GradeKit.G(scope, "Start"), 0);
            // Case is folded for both strings unless kr is set, because case carries meaning in
            // Kruti text.
            string h0 = kr ? whole : whole.ToLowerInvariant();
            string n0 = kr ? phrase : phrase.ToLowerInvariant();

            int n = 0, from = 0, tries = 0;
            int idx;
            // Ordinal IndexOf over the folded strings, stopping after 200 candidate matches.
            while (tries < 200 && (idx = h0.IndexOf(n0, from, StringComparison.Ordinal)) >= 0)
            {
                int s = idx, e = idx + n0.Length;
                // Advancing by one, not by the match length, lets overlapping candidates be seen.
                from = idx + 1;

                // A non-Kruti match is whole when the neighbouring character is not a word
                // character, or when the phrase itself starts with a non-word character. "cat"
                // inside "concat" is rejected, since 'n' and 'c' are both word characters.
                bool left = s == 0 || (kr ? KBound(h0[s - 1]) : !UWordCh(h0[s - 1]) || !UWordCh(n0[0]));
                bool right = e >= h0.Length || (kr ? KBound(h0[e]) : !UWordCh(h0[e]) || !UWordCh(n0[n0.Length - 1]));
                if (left && right)
                {
                    object seek = null; string seen = "";
                    // The document range at the same offset may not hold the phrase, so up to
                    // eight forward shifts are tried. The first range whose text equals the phrase
                    // is used; for example with scope start 100 and s = 5 the tries run from 105
                    // to 113.
                    for (int g = 0; g <= 8; g++)
                    {
                        object r = GradeKit.C(x.Doc, "Range", baseStart + s + g, baseStart + e + g);
                        seen = Text(r);
                        if (kr ? seen == phrase : string.Equals(seen, phrase, StringComparison.OrdinalIgnoreCase)) { seek = r; break; }
                    }
                    // A match with no fitting range is logged and not counted, so it cannot make
                    // the check pass.
                    if (seek == null) x.See("scan: jagah mel nahi khayi ('" + seen + "')");
                    else
                    {
                        n++;
                        // The first failing occurrence ends the scan with -1, which the callers
                        // treat as a fail.
                        if (!ok(seek)) { x.See("occurrence #" + n + " par nahi mila"); return -1; }
                    }
                }
                tries++;
            }
            return n;
        }

        /// <summary>Letter/digit, zero-width joiners, Devanagari (except the dandas) and combining marks.</summary>
        private static bool UWordCh(char c)
        {
            // U+200C and U+200D are the zero-width non-joiner and joiner, which sit inside Indic
            // words.
            if (Char.IsLetterOrDigit(c) || c == 0x200C || c == 0x200D) return true;
            // The Devanagari block counts as word characters except U+0964 and U+0965. For example
            // 'क' is a word character but '।' ends a word.
            if (c >= 0x0900 && c <= 0x097F && c != 0x0964 && c != 0x0965) return true;
            UnicodeCategory u = CharUnicodeInfo.GetUnicodeCategory(c);
            // Combining marks such as vowel signs keep a word together, so a match cannot end in
            // the middle of a syllable.
            return u == UnicodeCategory.NonSpacingMark || u == UnicodeCategory.SpacingCombiningMark;
        }

        // ==================================================================
        //  character-format helpers
        // ==================================================================

        /// <summary>The Font property must be true for the whole range (a mixed range fails).</summary>
        private static Func<object, bool> FontTri(Ctx x, string prop)
        {
            // The returned predicate reads the named Font property on each range it is given and
            // logs the raw value, so a mixed range shows what Word reported.
            return delegate(object r)
            {
                object v = GradeKit.G(GradeKit.G(r, "Font"), prop);
                bool ok = GradeKit.Tri(v);
                x.See(prop + "=" + GradeKit.Str(v));
                return ok;
            };
        }

        private static int UnderlineCode(string value)
        {
            int code;
            // GradeKit.Key normalises the name before the UL lookup. Unknown or empty names become
            // the single underline.
            return UL.TryGetValue(GradeKit.Key(value), out code) ? code : (int)WdUnderline.wdUnderlineSingle;
        }

        private static bool UnderlineIs(Ctx x, object r, int code)
        {
            // An unreadable underline defaults to none, so it only matches a request for none.
            int u = GradeKit.Int(GradeKit.G(GradeKit.G(r, "Font"), "Underline"), (int)WdUnderline.wdUnderlineNone);
            x.See("underline=" + u + " want=" + code);
            return u == code;
        }

        private static bool FontColorIs(Ctx x, object r, string want)
        {
            GradeKit.Clr c = GradeKit.WordFontColor(GradeKit.G(r, "Font"));
            // Only theme colours are re-read, and only on version 14 or later. Plain RGB colours
            // from the object model are compared as they are.
            if (c.Theme >= 0 && x.Ver >= 14)
            {
                string note; double tint;
                int xmlTheme = RunThemeColor(r, out tint, out note);
                x.See("xmlColor=" + note);
                // Runs that disagree mean the range holds a mixture of colours, so the check
                // fails.
                if (xmlTheme == -2) { x.See("color=" + c); return false; } // mixture

                // When the XML gives a theme, its index and tint replace the object model's values
                // and the tint is marked known. A -1 result keeps the object model's reading.
                if (xmlTheme >= 0)
                {
                    c.Theme = xmlTheme;
                    c.Tint = tint;
                    c.TintKnown = true;
                }
            }
            x.See("color=" + c);
            return GradeKit.ColorIs(c, want, false);
        }

        /// <summary>
        /// Theme colour and tint of the text runs in the range's XML. Returns -1
        /// when the runs have none, -2 when runs disagree.
        /// </summary>
        private static int RunThemeColor(object r, out double tint, out string note)
        {
            // Reads the runs in the range's XML and returns the theme colour index they all share,
            // with its signed tint.
            tint = 0; note = "";
            string body;
            // An XML read failure returns -1, so the caller keeps the object model colour.
            try { body = BodyXml(r); }
            catch { note = "na-mila"; return -1; }

            if (string.IsNullOrEmpty(body)) { note = "khali"; return -1; }

            int theme = -1, runs = 0;
            double t0 = 0;
            // Each <w:r> element is matched without being greedy. Singleline lets a run that spans
            // lines match.
            foreach (Match rm in Regex.Matches(body, "<w:r[ >].*?</w:r>", RegexOptions.Singleline))
            {
                string rx = rm.Value;
                if (!Regex.IsMatch(rx, "<w:t[ >]")) continue; // a field or break carries no text
                runs++;

                // Only the first w:color element in a run is read.
                Match cm = Regex.Match(rx, "<w:color\\b([^>]*?)/?>");
                string th = null, tnt = null, shd = null;
                if (cm.Success)
                    foreach (Match a in Regex.Matches(cm.Groups[1].Value, "w:(\\w+)=\"([^\"]*)\""))
                    {
                        string an = a.Groups[1].Value, av = a.Groups[2].Value;
                        if (an == "themeColor") th = av;
                        else if (an == "themeTint") tnt = av;
                        else if (an == "themeShade") shd = av;
                    }

                int t = OoxmlTheme(th);
                double to = 0;
                // a tint lightens (positive), a shade darkens (negative)
                int v;
                // themeTint "99" is 153, giving 1 - 153/255 = 0.4. themeShade "BF" is 191, giving
                // -(1 - 191/255), about -0.25.
                if (tnt != null && int.TryParse(tnt, NumberStyles.HexNumber, null, out v)) to = 1d - v / 255d;
                else if (shd != null && int.TryParse(shd, NumberStyles.HexNumber, null, out v)) to = -(1d - v / 255d);

                // The note grows with one entry per run but stops growing past about 200
                // characters.
                if (note.Length < 200) note += (note.Length > 0 ? "," : "") + (th ?? "none")
                    + (tnt != null ? "/tint" + tnt : "") + (shd != null ? "/shade" + shd : "");

                // The first text run sets the reference. Any later run with another theme, or a
                // tint more than 0.01 away, makes the result -2.
                if (runs == 1) { theme = t; t0 = to; }
                else if (t != theme || Math.Abs(to - t0) > 0.01) { note += " (alag)"; return -2; }
            }
            // No text runs, or runs without a theme colour, give -1.
            if (runs == 0 || theme < 0) { if (note == "") note = "run nahi"; return -1; }

            tint = t0;
            return theme;
        }

        private static bool HighlightIs(Ctx x, object r, string want)
        {
            // An unreadable highlight defaults to 0, no highlight.
            int h = GradeKit.Int(GradeKit.G(r, "HighlightColorIndex"), 0); // wdNoHighlight
            x.See("highlight=" + h);
            // An empty or "any" want accepts any real highlight colour.
            if (want == "" || GradeKit.Key(want) == "any") return h > 0 && h != 9999999; // wdUndefined = mixed

            int code;
            // A named colour must be in HL and match its index exactly. An unknown name fails.
            return HL.TryGetValue(GradeKit.Key(want), out code) && h == code;
        }

        private static bool SizeIs(Ctx x, object r, string want)
        {
            object f = GradeKit.G(r, "Font");
            // An unparsable want becomes -1, which no real font size matches.
            double w = GradeKit.ParseD(want, -1);
            double size = GradeKit.N(GradeKit.G(f, "Size"), double.NaN);

            // complex-script text is also measured by SizeBi
            bool hasCs = HasComplexScript(Text(r));
            double sizeBi = hasCs ? GradeKit.N(GradeKit.G(f, "SizeBi"), double.NaN) : double.NaN;
            x.See("size=" + size + (hasCs ? " sizeBi=" + sizeBi : ""));
            // A 0.01 tolerance allows half-point sizes such as 10.5 to match exactly.
            if (GradeKit.Near(size, w, 0.01)) return true;
            return hasCs && GradeKit.Near(sizeBi, w, 0.01);
        }

        private static bool HasComplexScript(string t)
        {
            if (string.IsNullOrEmpty(t)) return false;
            foreach (char c in t)
            {
                // U+0900 to U+0DFF spans the Indic blocks from Devanagari to Sinhala.
                if ((c >= '\u0900' && c <= '\u0DFF')                 // Indic blocks
                 || (c >= '\u0600' && c <= '\u06FF')                 // Arabic
                 || (c >= '\u0590' && c <= '\u05FF')) return true;   // Hebrew
            }
            return false;
        }

        private static bool FontNameIs(Ctx x, object r, string want)
        {
            object f = GradeKit.G(r, "Font");
            // Name, NameAscii, NameOther and NameBi are read so that a range whose scripts use
            // different fonts can still match one of them.
            string name = GradeKit.Str(GradeKit.G(f, "Name"));
            string ascii = GradeKit.Str(GradeKit.G(f, "NameAscii"));
            string other = GradeKit.Str(GradeKit.G(f, "NameOther"));
            string bi = GradeKit.Str(GradeKit.G(f, "NameBi"));
            x.See("font=" + name + "/" + ascii + "/" + bi);
            // The comparison ignores case, so "arial" matches "Arial".
            string n = want.Trim();
            // a mixed range reports an empty Name; then the script slots decide
            return string.Equals(name, n, StringComparison.OrdinalIgnoreCase)
                || (name == "" && (string.Equals(ascii, n, StringComparison.OrdinalIgnoreCase)
                                || string.Equals(other, n, StringComparison.OrdinalIgnoreCase)
                                || string.Equals(bi, n, StringComparison.OrdinalIgnoreCase)));
        }

        private static bool AmountIs(double val, string vk, string posWord, string negWord)
        {
            // NaN (unreadable) and 9999999 (mixed) both fail.
            if (double.IsNaN(val) || val == 9999999) return false;
            // With no amount given, any offset larger than 0.05 in either direction passes.
            if (vk == "" || vk == "any") return Math.Abs(val) > 0.05;

            int sign = 0;
            double mag = double.NaN;
            // The suffix after the keyword is the magnitude. "expanded_1.5" becomes "_1.5",
            // trimmed to "1.5", and needs +1.5 within 0.15. A key with neither keyword fails.
            if (vk.StartsWith(posWord)) { sign = 1; mag = GradeKit.ParseD(vk.Substring(posWord.Length).Trim('_'), double.NaN); }
            else if (vk.StartsWith(negWord)) { sign = -1; mag = GradeKit.ParseD(vk.Substring(negWord.Length).Trim('_'), double.NaN); }
            else return false;

            // A keyword without a number only needs the right sign. For example "lowered" passes
            // for -3.
            if (double.IsNaN(mag)) return sign > 0 ? val > 0.05 : val < -0.05;
            return GradeKit.Near(val, sign * mag, 0.15);
        }

        private static bool CaseIs(Ctx x, object r, string vk)
        {
            string s = Text(r);
            bool hasLetter = false;
            foreach (char c in s) if (char.IsLetter(c)) { hasLetter = true; break; }
            // A range without letters fails every case, since case cannot be judged.
            if (!hasLetter) return false;

            object f = GradeKit.G(r, "Font");
            bool allCaps = GradeKit.Tri(GradeKit.G(f, "AllCaps"));
            switch (vk)
            {
                case "lower":
                    // an all-caps run must NOT pass as lower case
                    if (allCaps || GradeKit.Tri(GradeKit.G(f, "SmallCaps"))) return false;
                    // The visible text itself must already be lower case.
                    return s == s.ToLowerInvariant();
                case "title":
                case "capitalize":
                    if (allCaps) return false;
                    // Words are split on whitespace and manual line breaks. Each word's first
                    // letter must be upper case and the rest lower, so "Hello World" passes while
                    // "Hello world" and "McDonald" fail.
                    foreach (string word in s.Split(new[] { ' ', '\t', '\r', '\n', (char)11 }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        bool first = true;
                        foreach (char c in word)
                        {
                            if (!char.IsLetter(c)) continue;
                            if (first) { if (!char.IsUpper(c)) return false; first = false; }
                            else if (char.IsUpper(c)) return false;
                        }
                    }
                    return true;
                case "sentence":
                    if (allCaps) return false;
                    bool begin = true;
                    for (int i = 0; i < s.Length; i++)
                    {
                        char c = s[i];
                        if (c == '.' || c == '!' || c == '?') { begin = true; continue; }
                        if (!char.IsLetter(c)) continue;
                        if (begin) { if (!char.IsUpper(c)) return false; begin = false; }
                        else if (char.IsUpper(c) && !(c == 'I' && (i == 0 || !char.IsLetter(s[i - 1])) && (i + 1 >= s.Length || !char.IsLetter(s[i + 1])))) return false;
                    }
                    return true;
                default: // upper
                    // Upper case passes through the AllCaps flag or through text that is already
                    // upper case.
                    return allCaps || s == s.ToUpperInvariant();
            }
        }

        /// <summary>
        /// Classifies the text shadow as inner, outer, perspective or legacy, with
        /// a direction, from Font.TextShadow and the run's w14:shadow XML.
        /// </summary>
        private static bool ShadowIs(Ctx x, object r, string want)
        {
            // kind and dir are derived from three sources in turn: TextShadow properties, the
            // run's w14:shadow XML, then the legacy Shadow flag. Empty kind means no shadow.
            string kind = "", dir = "";
            object font = GradeKit.G(r, "Font");
            bool legacy = GradeKit.Tri(GradeKit.G(font, "Shadow"));

            object ts = GradeKit.G(font, "TextShadow");
            bool vis = false;
            int style = 0;
            double ox = double.NaN, oy = double.NaN, size14 = double.NaN;
            if (ts != null)
            {
                // -1 is COM true.
                vis = GradeKit.Int(GradeKit.G(ts, "Visible"), 0) == -1;
                style = GradeKit.Int(GradeKit.G(ts, "Style"), 0);
                ox = GradeKit.N(GradeKit.G(ts, "OffsetX"), double.NaN);
                oy = GradeKit.N(GradeKit.G(ts, "OffsetY"), double.NaN);
                size14 = GradeKit.N(GradeKit.G(ts, "Size"), double.NaN);
            }

            Dictionary<string, string> x14 = null;
            // The w14 attributes only exist in Word 14 and later, so older versions skip the XML.
            if (x.Ver >= 14)
            {
                string bx = GradeKit.Str(GradeKit.G(r, "WordOpenXML"));
                int start = bx.IndexOf("<w:body", StringComparison.Ordinal);
                if (start >= 0) bx = bx.Substring(start);
                Match em = Regex.Match(bx, "<w14:shadow\\b([^>]*)>");
                if (em.Success)
                {
                    x14 = new Dictionary<string, string>();
                    foreach (Match a in Regex.Matches(em.Groups[1].Value, "w14:(\\w+)=\"([^\"]*)\"")) x14[a.Groups[1].Value] = a.Groups[2].Value;
                }
            }

            // Style 1 marks an inner shadow, whose offsets point away from the side where the
            // shadow shows.
            if (vis && style == 1)
            {
                // inner shadow: the offsets point away from the shadow's side
                kind = "inner"; dir = Opposite(DirFromOffsets(ox, oy));
            }
            else if (x14 != null)
            {
                // scaling or skew in w14:shadow makes it a perspective shadow
                double d = AttrD(x14, "dist", 0), ang = AttrD(x14, "dir", 0) / 60000.0;
                double sx = AttrD(x14, "sx", 100000), sy = AttrD(x14, "sy", 100000), kx = AttrD(x14, "kx", 0), ky = AttrD(x14, "ky", 0);
                // A distance under 1000 EMU is too small to have a direction and counts as
                // centred.
                dir = d < 1000 ? "center" : DirFromAngle(ang);
                // sx and sy are in thousandths of a percent (100000 = 100%). Scaling or skew more
                // than 500 away from neutral makes the shadow a perspective one.
                kind = Math.Abs(sx - 100000) > 500 || Math.Abs(sy - 100000) > 500 || Math.Abs(kx) > 500 || Math.Abs(ky) > 500 ? "perspective" : "outer";
            }
            else if (vis)
            {
                // Without XML, a size other than 100 ± 1 marks a perspective shadow.
                kind = !double.IsNaN(size14) && Math.Abs(size14 - 100) > 1 ? "perspective" : "outer";
                dir = DirFromOffsets(ox, oy);
            }
            else if (legacy)
            {
                // legacy shadow: drawn as an outer shadow to the bottom right
                kind = "legacy"; dir = "bottom_right";
            }
            // The log line carries every raw input, so a wrong classification can be traced from
            // the record alone.
            x.See("shadow kind=" + kind + " dir=" + dir + " legacy=" + legacy + " vis=" + vis + " style=" + style + " ox=" + ox + " oy=" + oy + " size=" + size14 + (x14 != null ? " xml=" + string.Join(",", Pairs(x14)) : ""));

            if (kind == "") return false;
            if (want == "" || want == "any") return true;

            string wk = want, wd = "";
            int us = want.IndexOf('_');
            // The want splits at its first underscore. "outer_bottom_right" becomes kind "outer"
            // and direction "bottom_right".
            if (us > 0) { wk = want.Substring(0, us); wd = want.Substring(us + 1); }
            if (wk == "perspective")
            {
                // Perspective wants may use upper, lower and below names; these are mapped onto
                // the top and bottom names the classifier produces.
                if (wd == "upper_left") wd = "top_left";
                else if (wd == "upper_right") wd = "top_right";
                else if (wd == "below") wd = "bottom";
                else if (wd == "lower_left") wd = "bottom_left";
                else if (wd == "lower_right") wd = "bottom_right";
            }

            // A legacy shadow passes any want on Word 12 or older. On later versions it only
            // stands for outer bottom_right.
            if (kind == "legacy") return x.Ver <= 12 ? true : wk == "outer" && wd == "bottom_right";
            return kind == wk && (wd == "" || dir == wd);
        }

        private static IEnumerable<string> Pairs(Dictionary<string, string> d)
        {
            foreach (KeyValuePair<string, string> kv in d) yield return kv.Key + "=" + kv.Value;
        }

        private static double AttrD(Dictionary<string, string> a, string k, double def)
        {
            string v;
            // An unparsable attribute falls back to the default.
            return a.TryGetValue(k, out v) ? GradeKit.ParseD(v, def) : def;
        }

        private static string DirFromAngle(double deg)
        {
            // Wraps any angle into 0–360. -45 becomes 315, which rounds to slot 7, "top_right";
            // 350 rounds to slot 8, which wraps to 0, "right".
            deg = ((deg % 360) + 360) % 360;
            int i = (int)Math.Round(deg / 45.0) % 8; // 0 right, then clockwise (screen y down)
            return new[] { "right", "bottom_right", "bottom", "bottom_left", "left", "top_left", "top", "top_right" }[i];
        }

        private static string DirFromOffsets(double ox, double oy)
        {
            if (double.IsNaN(ox) || double.IsNaN(oy)) return "";
            // Offsets within 0.3 of zero count as none on that axis. ox 2 and oy -2 give
            // "top_right"; both near zero give "center".
            string h = ox > 0.3 ? "right" : ox < -0.3 ? "left" : "";
            string v = oy > 0.3 ? "bottom" : oy < -0.3 ? "top" : "";
            if (h == "" && v == "") return "center";
            if (h == "") return v;
            if (v == "") return h;
            return v + "_" + h;
        }

        /// <summary>The opposite direction ("top_left" for "bottom_right").</summary>
        private static string Opposite(string d)
        {
            switch (d)
            {
                case "right": return "left";
                case "left": return "right";
                case "top": return "bottom";
                case "bottom": return "top";
                case "top_left": return "bottom_right";
                case "bottom_right": return "top_left";
                case "top_right": return "bottom_left";
                case "bottom_left": return "top_right";
            }
            // Names not listed, including "" and "center", come back unchanged.
            return d;
        }

        private static bool OutlineIs(Ctx x, object r, string want)
        {
            object f = GradeKit.G(r, "Font");
            // The legacy Outline flag and the newer text-outline line are both read.
            bool legacy = GradeKit.Tri(GradeKit.G(f, "Outline"));
            object line = GradeKit.G(f, "Line");
            bool drawn = GradeKit.Int(GradeKit.G(line, "Visible"), 0) == -1;

            // A colour is only taken from a visible line.
            GradeKit.Clr c = drawn ? GradeKit.WordColorFormat(GradeKit.G(line, "ForeColor")) : null;
            bool xmlVisible = false;
            GradeKit.Clr xmlColor = null;
            string xmlNote = "";
            if (x.Ver >= 14)
            {
                // the run's w14:textOutline decides when the object model did not:
                // width 0 or noFill means no outline
                if (!legacy && !drawn || (want != "" && GradeKit.Key(want) != "any" && c == null))
                {
                    Match m = Regex.Match(BodyXml(r), "<w14:textOutline\\b([^>]*)>(.*?)</w14:textOutline>", RegexOptions.Singleline);
                    if (m.Success)
                    {
                        string body = m.Groups[2].Value;
                        Match wm = Regex.Match(m.Groups[1].Value, "w14:w=\"(\\d+)\"");
                        // A leading noFill child or a width of "0" means the outline is switched
                        // off, even if the element exists.
                        bool nofill = Regex.IsMatch(body, "^\\s*<w14:noFill\\s*/>");
                        bool zero = wm.Success && wm.Groups[1].Value == "0";
                        xmlVisible = !nofill && !zero;
                        xmlColor = XmlColor(body);
                        xmlNote = " xml(w=" + (wm.Success ? wm.Groups[1].Value : "?") + " noFill=" + nofill + (xmlColor != null ? " color=" + xmlColor : "") + ")";
                    }
                }
            }

            x.See("outline legacy=" + legacy + " line=" + drawn + (c != null ? " color=" + c : "") + xmlNote);
            // No outline from the flag, the line or the XML fails.
            if (!legacy && !drawn && !xmlVisible) return false;
            if (want == "" || GradeKit.Key(want) == "any") return true;

            // The object model colour is tried first, then the XML colour.
            if (c != null && GradeKit.ColorIs(c, want, false)) return true;
            return xmlColor != null && GradeKit.ColorIs(xmlColor, want, false);
        }

        private static string BodyXml(object r)
        {
            // Everything before the first <w:body is dropped; without a body element the whole XML
            // is kept.
            string bx = GradeKit.Str(GradeKit.G(r, "WordOpenXML"));
            int start = bx.IndexOf("<w:body", StringComparison.Ordinal);
            return start < 0 ? bx : bx.Substring(start);
        }

        private static GradeKit.Clr XmlColor(string inner)
        {
            Match hx = Regex.Match(inner, "<w14:srgbClr\\s+w14:val=\"([0-9A-Fa-f]{6})\"");
            if (hx.Success)
            {
                // The hex is RRGGBB, while Word's colour integers hold blue in the high byte.
                // "FF0000" (red) therefore becomes 0x0000FF.
                int rgb = int.Parse(hx.Groups[1].Value, NumberStyles.HexNumber);
                return new GradeKit.Clr { Bgr = ((rgb & 0xFF) << 16) | (rgb & 0xFF00) | ((rgb >> 16) & 0xFF) };
            }
            Match th = Regex.Match(inner, "<w14:schemeClr\\s+w14:val=\"(\\w+)\"");
            if (th.Success)
            {
                string s = th.Groups[1].Value.ToLowerInvariant();
                // tx1/dk1 map to 0, bg1/lt1 to 1, tx2/dk2 to 2, bg2/lt2 to 3, and accentN to 3 +
                // N, the same numbering OoxmlTheme uses.
                int ix = s == "tx1" || s == "dk1" ? 0 : s == "bg1" || s == "lt1" ? 1
                    : s == "tx2" || s == "dk2" ? 2 : s == "bg2" || s == "lt2" ? 3
                    : s.StartsWith("accent") ? 3 + (s[6] - '0') : -1;
                // lumMod or lumOff changes the shade of the scheme colour, so the tint is marked
                // unknown.
                return new GradeKit.Clr { Theme = ix, TintKnown = !Regex.IsMatch(inner, "lumMod|lumOff") };
            }
            return null;
        }

        private static bool GlowIs(Ctx x, object r, string want)
        {
            object g = GradeKit.G(GradeKit.G(r, "Font"), "Glow");
            double rd = GradeKit.N(GradeKit.G(g, "Radius"), 0);
            GradeKit.Clr c = GradeKit.WordColorFormat(GradeKit.G(g, "Color"));
            x.See("glow radius=" + rd + " color=" + c);
            // The glow colour's tint is marked unknown before any comparison.
            c.TintKnown = false;

            // A radius of 0.05 pt or less means no glow; 9999999 is the mixed value.
            if (!(rd > 0.05) || rd == 9999999) return false;

            string w = GradeKit.Key(want);
            if (w == "" || w == "any") return true;

            // Parts split by ':' must all hold. "red:5pt" needs a red glow with a radius within
            // 0.6 pt of 5.
            foreach (string wp in w.Split(':'))
            {
                string t = wp.Trim();
                if (t == "") continue;
                if (t.EndsWith("pt"))
                {
                    if (!GradeKit.Near(rd, GradeKit.ParseD(t.Substring(0, t.Length - 2), double.NaN), 0.6)) return false;
                }
                else if (!GradeKit.ColorIs(c, t, false)) return false;
            }
            return true;
        }

        private static bool ReflectionIs(Ctx x, object r, string want)
        {
            // Types 1 to 50 count as a reflection. 0, negative values and the larger mixed value
            // fail.
            int t = GradeKit.Int(GradeKit.P(r, "Font", "Reflection", "Type"), 0);
            x.See("reflection type=" + t);
            if (t <= 0 || t > 50) return false;
            if (want == "" || want == "any") return true;

            int code;
            // Named wants are looked up in REFL exactly as given. An unknown name fails.
            return REFL.TryGetValue(want, out code) && t == code;
        }

        // ==================================================================
        //  paragraph-format helpers
        // ==================================================================

        private static double EffectiveMultiple(Ctx x, int p)
        {
            object f = PF(x, p);
            int rule = GradeKit.Int(GradeKit.G(f, "LineSpacingRule"), -1);
            double ls = GradeKit.N(GradeKit.G(f, "LineSpacing"), double.NaN);
            x.See("lineRule=" + rule + " lineSpacing=" + ls);
            // The three fixed rules give 1, 1.5 and 2. Multiple divides by 12 pt, so 18 pt gives
            // 1.5.
            switch (rule)
            {
                case (int)WdLineSpacing.wdLineSpaceSingle: return 1;
                case (int)WdLineSpacing.wdLineSpace1pt5: return 1.5;
                case (int)WdLineSpacing.wdLineSpaceDouble: return 2;
                case (int)WdLineSpacing.wdLineSpaceMultiple: return double.IsNaN(ls) ? double.NaN : ls / 12.0;
                // Exactly and At-least return NaN here, so the multiple checks cannot pass on
                // them.
                default: return double.NaN; // Exactly/AtLeast are compared in points by the dedicated checks
            }
        }

        private static bool SpaceIs(Ctx x, int p, string prop, string want)
        {
            object f = PF(x, p);
            // "auto" checks the matching ...Auto flag instead of a number.
            if (GradeKit.Key(want) == "auto") return GradeKit.Tri(GradeKit.G(f, prop + "Auto"));

            double val = GradeKit.N(GradeKit.G(f, prop), double.NaN);
            x.See(prop + "=" + val);
            // Points within 0.6. An unparsable want becomes -99, which never matches.
            return GradeKit.Near(val, GradeKit.ParseD(want, -99), 0.6);
        }

        private static bool IndentIs(Ctx x, int p, string prop, string want, bool hanging)
        {
            // Indents are in points. An unreadable value is NaN and fails at once.
            double val = GradeKit.N(GradeKit.G(PF(x, p), prop), double.NaN);
            x.See(prop + "=" + val);
            if (double.IsNaN(val)) return false;

            if (hanging)
            {
                // a hanging indent is a NEGATIVE first-line indent
                if (val > -1.0) return false;
                return want == "" || GradeKit.Near(-val, GradeKit.ParseD(want, double.NaN), 2.0);
            }
            // With no value, any indent above 1 pt passes.
            if (want == "") return val > 1.0;
            return GradeKit.Near(val, GradeKit.ParseD(want, double.NaN), 2.0);
        }

        private static bool BulletIs(Ctx x, int p, string want)
        {
            object lf = GradeKit.P(Para(x, p), "Range", "ListFormat");
            int type = GradeKit.Int(GradeKit.G(lf, "ListType"), (int)WdListType.wdListNoNumbering);
            string ls = "";
            object levels = GradeKit.P(lf, "ListTemplate", "ListLevels");
            // The level is the paragraph's own list level, at least 1.
            object lv = GradeKit.I(levels, Math.Max(1, GradeKit.Int(GradeKit.G(lf, "ListLevelNumber"), 1)));
            // the glyph comes from the level's NumberFormat, else from ListString
            if (lv != null) ls = GradeKit.Str(GradeKit.G(lv, "NumberFormat"));
            if (ls == "") ls = GradeKit.Str(GradeKit.G(lf, "ListString"));
            int last = ls.Length > 0 ? (int)ls[ls.Length - 1] : 0;
            // Symbol-font glyphs stored in the U+F0xx range are folded to their byte value. U+F0B7
            // becomes 0xB7, '·', which counts as "dot".
            int c = last >= 0xF000 ? last - 0xF000 : last; // symbol-font glyphs sit in the 0xF0xx page
            x.See("listType=" + type + " bullet=U+" + last.ToString("X4"));
            // Only bullet and picture-bullet lists can pass, whatever the glyph.
            if (type != (int)WdListType.wdListBullet && type != (int)WdListType.wdListPictureBullet) return false;

            switch (want)
            {
                case "any":
                case "": return true;
                // Each name accepts its symbol-font byte and the common Unicode look-alikes. Any
                // name not listed fails.
                case "dot": case "filled_round": return c == '·' || last == '•' || last == '●';
                case "hollow_round": case "circle": return last == 'o' || last == '○' || last == '◦';
                case "square": return c == '§' || last == '■' || last == '▪' || c == 'n';
                case "four_diamond": case "diamond": return c == 'v' || last == '❖' || last == '◆'; // Wingdings v
                case "arrow": return c == 0xD8 || last == '➢' || last == '➤';                       // Wingdings Ø
                case "check": case "tick": return c == 0xFC || last == '✓' || last == '✔';          // Wingdings ü
            }
            return false;
        }

        private static bool NumberingIs(Ctx x, int p, string want)
        {
            object lf = GradeKit.P(Para(x, p), "Range", "ListFormat");
            int type = GradeKit.Int(GradeKit.G(lf, "ListType"), (int)WdListType.wdListNoNumbering);
            // No list, bullets and picture bullets all fail, since they are not numbering.
            if (type == (int)WdListType.wdListNoNumbering || type == (int)WdListType.wdListBullet || type == (int)WdListType.wdListPictureBullet)
            {
                x.See("listType=" + type);
                return false;
            }
            if (want == "" || want == "any") return true;

            object lv = GradeKit.I(GradeKit.P(lf, "ListTemplate", "ListLevels"),
                                   Math.Max(1, GradeKit.Int(GradeKit.G(lf, "ListLevelNumber"), 1)));
            int style = GradeKit.Int(GradeKit.G(lv, "NumberStyle"), -1);
            string fmt = GradeKit.Str(GradeKit.G(lv, "NumberFormat"));
            string listString = GradeKit.Str(GradeKit.G(lf, "ListString"));
            // terminator: the last character of NumberFormat ('.' or ')'), else of ListString
            char term = fmt.Length > 0 ? fmt[fmt.Length - 1]
                      : listString.Length > 0 ? listString[listString.Length - 1] : ' ';

            x.See("numberStyle=" + style + " format='" + fmt + "' listString='" + listString + "'");
            // When the style cannot be read, it is inferred from the rendered counter. "iv." gives
            // lower Roman and "B)" gives upper letter.
            if (style < 0)
            {
                // style unreadable: fall back to the rendered counter ("1." / "i." / "I.")
                if (System.Text.RegularExpressions.Regex.IsMatch(listString, @"^\d+[.)]$")) style = (int)WdListNumberStyle.wdListNumberStyleArabic;
                else if (System.Text.RegularExpressions.Regex.IsMatch(listString, @"^[IVXLC]+[.)]$")) style = (int)WdListNumberStyle.wdListNumberStyleUpperRoman;
                else if (System.Text.RegularExpressions.Regex.IsMatch(listString, @"^[ivxlc]+[.)]$")) style = (int)WdListNumberStyle.wdListNumberStyleLowerRoman;
                else if (System.Text.RegularExpressions.Regex.IsMatch(listString, @"^[A-Z][.)]$")) style = (int)WdListNumberStyle.wdListNumberStyleUpperLetter;
                else if (System.Text.RegularExpressions.Regex.IsMatch(listString, @"^[a-z][.)]$")) style = (int)WdListNumberStyle.wdListNumberStyleLowerLetter;
            }
            switch (want)
            {
                // Both style and terminator must match. Arabic numbering with ')' passes
                // "arabic_paren" and fails "arabic_dot".
                case "arabic_dot": return style == (int)WdListNumberStyle.wdListNumberStyleArabic && term == '.';
                case "arabic_paren": return style == (int)WdListNumberStyle.wdListNumberStyleArabic && term == ')';
                case "upper_roman_dot": return style == (int)WdListNumberStyle.wdListNumberStyleUpperRoman && term == '.';
                case "lower_roman_dot": return style == (int)WdListNumberStyle.wdListNumberStyleLowerRoman && term == '.';
                case "upper_alpha_dot": return style == (int)WdListNumberStyle.wdListNumberStyleUpperLetter && term == '.';
                case "lower_alpha_dot": return style == (int)WdListNumberStyle.wdListNumberStyleLowerLetter && term == '.';
                case "lower_alpha_paren": return style == (int)WdListNumberStyle.wdListNumberStyleLowerLetter && term == ')';
                case "upper_alpha_paren": return style == (int)WdListNumberStyle.wdListNumberStyleUpperLetter && term == ')';
            }
            // A want not listed fails.
            return false;
        }

        private static int LineStyleOf(object borders, int id)
        {
            // Border ids -1 to -4 are top, left, bottom and right. An unreadable side counts as no
            // line.
            return GradeKit.Int(GradeKit.G(GradeKit.I(borders, id), "LineStyle"), (int)WdLineStyle.wdLineStyleNone);
        }

        private static bool ParaBorderIs(Ctx x, object bd, string want)
        {
            bool t = LineStyleOf(bd, -1) != 0, l = LineStyleOf(bd, -2) != 0;
            bool b = LineStyleOf(bd, -3) != 0, ri = LineStyleOf(bd, -4) != 0;
            bool sh = GradeKit.Tri(GradeKit.G(bd, "Shadow"));
            x.See("borders T" + t + " L" + l + " B" + b + " R" + ri + " shadow=" + sh);

            switch (want)
            {
                // "box" needs all four sides and no shadow; "shadow" needs all four sides with the
                // shadow flag.
                case "box": return t && l && b && ri && !sh;
                case "shadow": return t && l && b && ri && sh;
                case "top": return t;
                case "bottom": return b;
                case "left": return l;
                case "right": return ri;
                case "top_bottom": return t && b;
                // Any other value, such as "border", accepts any one side.
                default: return t || l || b || ri; // "border"
            }
        }

        private static bool BordersStyleIs(Ctx x, object bd, string want)
        {
            int[] list;
            // An unknown style name fails before any side is read.
            if (!LS.TryGetValue(want, out list)) return false;

            int any = 0;
            // Sides without a line are skipped. Every set side must use one of the allowed codes,
            // and at least one side must be set. "thin_thick" accepts 9, 12 or 15.
            for (int id = -1; id >= -4; id--)
            {
                int st = LineStyleOf(bd, id);
                if (st == 0) continue;
                any++;
                if (Array.IndexOf(list, st) < 0) { x.See("side " + id + " style=" + st); return false; }
            }
            x.See("styledSides=" + any);
            return any > 0;
        }

        private static bool BordersWidthIs(Ctx x, object bd, string want)
        {
            // points; Word stores eighth-points
            int pt8 = (int)Math.Round(GradeKit.ParseD(want, -1) * 8.0);
            int any = 0;
            for (int id = -1; id >= -4; id--)
            {
                object ln = GradeKit.I(bd, id);
                if (GradeKit.Int(GradeKit.G(ln, "LineStyle"), 0) == 0) continue;
                any++;
                int w = GradeKit.Int(GradeKit.G(ln, "LineWidth"), 0);
                if (w != pt8) { x.See("side " + id + " width=" + w + " want=" + pt8); return false; }
            }
            return any > 0;
        }

        private static bool BordersColorIs(Ctx x, object bd, string want)
        {
            // Every set side must have the wanted colour, and at least one side must be set.
            int any = 0;
            for (int id = -1; id >= -4; id--)
            {
                object ln = GradeKit.I(bd, id);
                if (GradeKit.Int(GradeKit.G(ln, "LineStyle"), 0) == 0) continue;
                any++;
                GradeKit.Clr c = GradeKit.WordColorValue(GradeKit.G(ln, "Color"));
                x.See("side " + id + " color=" + c);
                if (!GradeKit.ColorIs(c, want, false)) return false;
            }
            return any > 0;
        }

        private static bool ShadingIs(Ctx x, int p, string want)
        {
            // Paragraph shading, the text's font shading and the range shading are all read; a
            // fill in any one of them is enough.
            GradeKit.Clr pc = GradeKit.WordColorValue(GradeKit.P(Para(x, p), "Shading", "BackgroundPatternColor"));
            GradeKit.Clr tc = GradeKit.WordColorValue(GradeKit.P(Body(x, p), "Font", "Shading", "BackgroundPatternColor"));
            GradeKit.Clr rc = GradeKit.WordColorValue(GradeKit.P(Body(x, p), "Shading", "BackgroundPatternColor"));
            x.See("paraShading=" + pc + " textShading=" + tc + " rangeShading=" + rc);

            // no colour named: any set, non-white fill counts
            Func<GradeKit.Clr, bool> any = delegate(GradeKit.Clr c)
            {
                // With no colour named, a set colour with some channel below 250 passes, and so
                // does any theme colour. White (255,255,255) fails, while (255,242,204) passes.
                return want == "" ? (!c.None && (c.R < 250 || c.Gc < 250 || c.B < 250)) || c.Theme >= 0 && !c.None
                                  : GradeKit.ColorIs(c, want, true);
            };
            // paragraph shading, text shading or range shading may carry the fill
            return any(pc) || any(tc) || any(rc);
        }

        private static bool StyleParaIs(Ctx x, int p, string want)
        {
            // "no_spacing" is matched by its squashed name. Built-in id 0 means no target name is
            // looked up.
            if (want == "no_spacing") return ParaStyleIs(x, p, 0, "nospacing");
            int code;
            // A key not found in STY falls back to -1, the same id STY gives "normal".
            return ParaStyleIs(x, p, STY.TryGetValue(want, out code) ? code : -1, null);
        }

        private static bool ParaStyleIs(Ctx x, int p, int builtinId, string squashedName)
        {
            object style = GradeKit.G(Para(x, p), "Style");
            // Word may report the style as a string or as a Style object, so both are handled.
            string name = style is string ? (string)style : GradeKit.Str(GradeKit.G(style, "NameLocal"));
            string target = "";
            // The target is the local name Word gives that built-in style in this document.
            if (builtinId != 0) target = GradeKit.Str(GradeKit.G(GradeKit.I(GradeKit.G(x.Doc, "Styles"), builtinId), "NameLocal"));
            x.See("style='" + name + "' target='" + target + "'");
            if (name == "") return false;

            // With a squashed name, either the squashed form or the built-in target may match.
            if (squashedName != null) return GradeKit.Squash(name) == squashedName || (target != "" && name == target);
            return target != "" && string.Equals(name, target, StringComparison.OrdinalIgnoreCase);
        }

        // ==================================================================
        //  whole-document paragraph checks
        // ==================================================================

        /// <summary>v = "7:desc" or "7" = paragraphs from startP to 7 in descending / ascending order.</summary>
        private static bool ParasSorted(Ctx x, int startP, string v)
        {
            // "7:desc" checks paragraphs startP to 7 in descending order; "7" alone checks
            // ascending order.
            string[] parts = v.Split(':');
            int end;
            // The end must lie after the start, so a range of a single paragraph fails.
            if (!int.TryParse(parts[0].Trim(), out end) || end <= startP) return false;
            bool desc = parts.Length > 1 && parts[1].Trim().ToLowerInvariant().StartsWith("desc");

            string prev = null;
            for (int i = startP; i <= end; i++)
            {
                string s = Text(Body(x, i)).Trim();
                if (prev != null)
                {
                    // Neighbours are compared ignoring case. Equal neighbours are allowed, so
                    // "Apple", "banana", "banana", "Cherry" is ascending.
                    int c = string.Compare(prev, s, StringComparison.InvariantCultureIgnoreCase);
                    if (desc ? c < 0 : c > 0) { x.See("order toota: '" + prev + "' / '" + s + "'"); return false; }
                }
                prev = s;
            }
            return true;
        }

        /// <summary>want may be "center", "decimal_dots@1", "right_dashes", ... (position in inches).</summary>
        private static bool TabStopIs(Ctx x, int p, string want)
        {
            // Tab stops are read from the paragraph object.
            object ts = GradeKit.G(Para(x, p), "TabStops");
            int cnt = GradeKit.Int(GradeKit.G(ts, "Count"), 0);
            x.See("tabs=" + cnt);
            if (cnt == 0) return false;
            if (want == "" || want == "any") return true;
            string seen = want; double pos = double.NaN;
            int at = seen.IndexOf('@');
            // The part after '@' is a position in inches, turned into points. "decimal_dots@1"
            // becomes decimal alignment, dot leader, at 72 pt.
            if (at >= 0) { pos = GradeKit.ParseD(seen.Substring(at + 1), double.NaN) * 72.0; seen = seen.Substring(0, at); }
            string align = seen; string lead = "";
            int us = seen.IndexOf('_');
            if (us > 0) { align = seen.Substring(0, us); lead = seen.Substring(us + 1); }
            // Alignment 0 to 4 are left, center, right, decimal and bar. An unknown name asks for
            // left.
            int wantAlign = align == "center" ? 1 : align == "right" ? 2 : align == "decimal" ? 3 : align == "bar" ? 4 : 0;
            int wantLead = lead == "dots" ? 1 : lead == "dashes" ? 2 : lead == "line" ? 3 : 0;
            for (int i = 1; i <= cnt; i++)
            {
                object tab = GradeKit.I(ts, i);
                int a = GradeKit.Int(GradeKit.G(tab, "Alignment"), -1);
                int l = GradeKit.Int(GradeKit.G(tab, "Leader"), 0);
                double po = GradeKit.N(GradeKit.G(tab, "Position"), double.NaN);
                x.See("tab" + i + " align=" + a + " leader=" + l + " pos=" + po);
                // Any one tab stop meeting every named part passes. The leader is only checked
                // when one was named, and the position within 3 pt only when given.
                if (a != wantAlign) continue;
                if (lead != "" && l != wantLead) continue;
                if (!double.IsNaN(pos) && !GradeKit.Near(po, pos, 3)) continue;
                return true;
            }
            return false;
        }

        private static bool DropCapIs(Ctx x, int p, string want)
        {
            // Position 0 means no drop cap.
            object dc = GradeKit.G(Para(x, p), "DropCap");
            int position = GradeKit.Int(GradeKit.G(dc, "Position"), 0);
            int lines = GradeKit.Int(GradeKit.G(dc, "LinesToDrop"), 0);
            x.See("dropcap pos=" + position + " lines=" + lines);
            if (position == 0) return false;
            string kind = want;
            int wantLines = 0;
            int u = kind.LastIndexOf('_');
            // A trailing number is the line count: "dropped_3" means dropped, three lines. Without
            // a number any line count passes.
            if (u > 0 && int.TryParse(kind.Substring(u + 1), out wantLines)) kind = kind.Substring(0, u);
            if (kind == "dropped" && position != 1) return false;
            // Any other kind accepts either non-zero position.
            if (kind == "in_margin" || kind == "margin") { if (position != 2) return false; }
            return wantLines == 0 || lines == wantLines;
        }

        // ==================================================================
        //  whole-document page / section checks
        // ==================================================================

        private static object Sec(Ctx x, int i)
        {
            // Sections are 1-based as well.
            return GradeKit.I(GradeKit.G(x.Doc, "Sections"), i);
        }

        private static bool AllSections(Ctx x, Func<object, bool> ok)
        {
            // At least one section is always checked, even if Count cannot be read.
            int n = Math.Max(1, GradeKit.Int(GradeKit.P(x.Doc, "Sections", "Count"), 1));
            // The first failing section is logged and ends the check.
            for (int i = 1; i <= n; i++) if (!ok(Sec(x, i))) { x.See("section " + i + " fail"); return false; }
            return true;
        }

        private static bool AnySection(Ctx x, Func<object, bool> ok)
        {
            int n = Math.Max(1, GradeKit.Int(GradeKit.P(x.Doc, "Sections", "Count"), 1));
            // Any single passing section is enough.
            for (int i = 1; i <= n; i++) if (ok(Sec(x, i))) return true;
            return false;
        }

        private static bool MarginPreset(Ctx x, object ps, string want)
        {
            // Margins are in points, and each preset allows 2.5 pt either way.
            double T = GradeKit.N(GradeKit.G(ps, "TopMargin"), double.NaN);
            double B = GradeKit.N(GradeKit.G(ps, "BottomMargin"), double.NaN);
            double L = GradeKit.N(GradeKit.G(ps, "LeftMargin"), double.NaN);
            double R = GradeKit.N(GradeKit.G(ps, "RightMargin"), double.NaN);
            bool mirror = GradeKit.Tri(GradeKit.G(ps, "MirrorMargins"));
            x.See("margins T" + T + " B" + B + " L" + L + " R" + R + " mirror=" + mirror);

            Func<double, double, bool> near = delegate(double a, double w) { return GradeKit.Near(a, w, 2.5); };
            switch (want)
            {
                case "narrow": return near(T, 36) && near(B, 36) && near(L, 36) && near(R, 36);            // 0.5 in
                case "moderate": return near(T, 72) && near(B, 72) && near(L, 54) && near(R, 54);          // 0.75 in
                case "wide": return near(T, 72) && near(B, 72) && near(L, 144) && near(R, 144);             // 2 in
                // The mirrored preset needs the MirrorMargins flag with 1.25 in inside and 1 in
                // outside.
                case "mirrored": return mirror && near(T, 72) && near(B, 72) && near(L, 90) && near(R, 72); // 1.25/1 in
                case "office2003": return near(T, 72) && near(B, 72) && near(L, 90) && near(R, 90);         // 1.25 in
                // "normal" and any unknown name need plain 1-inch margins without mirroring.
                default: return !mirror && near(T, 72) && near(B, 72) && near(L, 72) && near(R, 72);        // normal: 1 inch = 72 pt
            }
        }

        private static bool PageSizeIs(Ctx x, object ps, string want)
        {
            // Sizes are in points, with 5 pt tolerance.
            double w = GradeKit.N(GradeKit.G(ps, "PageWidth"), double.NaN);
            double h = GradeKit.N(GradeKit.G(ps, "PageHeight"), double.NaN);
            x.See("page " + w + " x " + h);
            // Width and height may be swapped, so a landscape page still matches its paper size.
            Func<double, double, bool> is_ = delegate(double a, double b) { return GradeKit.Near(w, a, 5) && GradeKit.Near(h, b, 5) || GradeKit.Near(w, b, 5) && GradeKit.Near(h, a, 5); };
            switch (want)
            {
                case "letter": return is_(612, 792);
                case "legal": return is_(612, 1008);
                case "a3": return is_(841.9, 1190.55);
                case "a5": return is_(419.55, 595.3);
                case "executive": return is_(522, 756);
                case "tabloid": return is_(792, 1224);
                case "b5": return is_(515.9, 728.5) || is_(498.9, 708.65);
                // Any name not listed asks for A4.
                default: return is_(595.3, 841.9); // a4
            }
        }

        private static bool ColumnsIs(Ctx x, string want)
        {
            if (want == "left" || want == "right")
            {
                // "left" and "right" need exactly two columns in some section. For "left" the
                // first must be over 5 pt narrower, so widths 144 and 324 pass.
                return AnySection(x, delegate(object sec)
                {
                    object cols = GradeKit.P(sec, "PageSetup", "TextColumns");
                    if (GradeKit.Int(GradeKit.G(cols, "Count"), 1) != 2) return false;
                    double w1 = GradeKit.N(GradeKit.G(GradeKit.I(cols, 1), "Width"), double.NaN);
                    double w2 = GradeKit.N(GradeKit.G(GradeKit.I(cols, 2), "Width"), double.NaN);
                    x.See("col widths " + w1 + " / " + w2);
                    return want == "left" ? w1 + 5 < w2 : w1 > w2 + 5;
                });
            }
            // An unparsable count means 2 columns.
            int n; if (!int.TryParse(want, out n)) n = 2;
            // One column must hold in every section, since a single multi-column section would
            // contradict it.
            if (n <= 1) return AllSections(x, delegate(object sec) { return GradeKit.Int(GradeKit.P(sec, "PageSetup", "TextColumns", "Count"), 1) == 1; });
            return AnySection(x, delegate(object sec)
            {
                int c = GradeKit.Int(GradeKit.P(sec, "PageSetup", "TextColumns", "Count"), 1);
                x.See("columns=" + c);
                return c == n;
            });
        }

        private static bool PageColorIs(Ctx x, string want)
        {
            var hits = new List<GradeKit.Clr>();
            var shown = new StringBuilder();

            // 1) the page colour element in the document XML (w:background or v:background)
            string wx = x.Ver >= 14 ? GradeKit.Str(GradeKit.P(x.Doc, "Content", "WordOpenXML")) : "";
            // Both the newer WordOpenXML (version 14+) and the older Content.XML are searched for
            // a background element.
            string vx = GradeKit.Str(GradeKit.P(x.Doc, "Content", "XML"));
            foreach (string xml in new[] { wx, vx })
            foreach (Match m in Regex.Matches(xml, "<(w:background|v:background)\\b([^>]*?)/?>"))
            {
                var a = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (Match am in Regex.Matches(m.Groups[2].Value, "([\\w:]+)=\"([^\"]*)\""))
                {
                    string k = am.Groups[1].Value;
                    int colon = k.IndexOf(':');
                    // Attribute prefixes are dropped, so w:color and color land under the same
                    // key.
                    a[colon >= 0 ? k.Substring(colon + 1) : k] = am.Groups[2].Value;
                }
                // color is preferred, then bgcolor, then fillcolor.
                string raw; if (!a.TryGetValue("color", out raw) && !a.TryGetValue("bgcolor", out raw)) a.TryGetValue("fillcolor", out raw);
                string cs = (m.Value.Length > 160 ? m.Value.Substring(0, 160) : m.Value); shown.Append(" ").Append(cs);
                GradeKit.Clr c = ParseXmlColour(raw);
                if (c != null)
                {
                    string tth, ttt, tts; int v;
                    if (a.TryGetValue("themeColor", out tth)) c.Theme = OoxmlTheme(tth);
                    // Theme tints and shades are converted as in RunThemeColor: themeTint "80"
                    // gives 1 - 128/255, about 0.5.
                    if (a.TryGetValue("themeTint", out ttt) && int.TryParse(ttt, NumberStyles.HexNumber, null, out v)) c.Tint = 1d - v / 255d;
                    else if (a.TryGetValue("themeShade", out tts) && int.TryParse(tts, NumberStyles.HexNumber, null, out v)) c.Tint = -(1d - v / 255d);
                    hits.Add(c);
                }
            }

            // 2) the document's background fill
            object fill = GradeKit.P(x.Doc, "Background", "Fill");
            int fvis = GradeKit.Int(GradeKit.G(fill, "Visible"), 0);
            GradeKit.Clr fc = GradeKit.WordColorFormat(GradeKit.G(fill, "ForeColor"));
            bool near_white = fc.Bgr >= 0 && fc.R >= 250 && fc.Gc >= 250 && !(fc.B < 250);
            // The background fill counts when it is marked visible or is not near white.
            if (fc.Bgr >= 0 && (fvis == -1 || !near_white)) hits.Add(fc);

            var sb = new StringBuilder();
            foreach (GradeKit.Clr c in hits) sb.Append(c).Append("; ");
            x.See("pageColor candidates=[" + sb + "] fill.visible=" + fvis + " fill=" + fc + " xml:" + shown);

            foreach (GradeKit.Clr c in hits)
            {
                // With no want, only a non-white or theme-coloured candidate passes. A named want
                // may match any one candidate.
                bool white = c.Bgr >= 0 && c.R >= 250 && c.Gc >= 250 && !(c.B < 250);
                if (want == "" || GradeKit.Key(want) == "any")
                {
                    if (!white || c.Theme >= 0) return true;
                    continue;
                }
                if (GradeKit.ColorIs(c, want, true)) return true;
            }
            return false;
        }

        private static GradeKit.Clr ParseXmlColour(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;
            string h = raw.Trim();
            // Only the first token is read, so "#ff0000 [2]" reads as "#ff0000".
            int sp = h.IndexOf(' ');
            if (sp > 0) h = h.Substring(0, sp);
            h = h.TrimStart('#');
            // "auto" means no colour.
            if (h.Equals("auto", StringComparison.OrdinalIgnoreCase)) return null;
            int rgb;
            // A three-digit form doubles each digit: "F0A" becomes "FF00AA".
            if (h.Length == 3 && int.TryParse(h, NumberStyles.HexNumber, null, out rgb)) h = new string(new[] { h[0], h[0], h[1], h[1], h[2], h[2] });
            if (h.Length != 6 || !int.TryParse(h, NumberStyles.HexNumber, null, out rgb))
            {
                // the colour may be given by name instead of hex
                if (!VML_NAMES.TryGetValue(h, out rgb)) return null;
            }
            // RRGGBB is swapped to Word's blue-high layout. "#FF8000" becomes 0x0080FF.
            return new GradeKit.Clr { Bgr = ((rgb & 0xFF) << 16) | (rgb & 0xFF00) | ((rgb >> 16) & 0xFF) };
        }

        private static int OoxmlTheme(string v)
        {
            // Returns the theme index used by Clr.Theme. accent1 to accent6 map to 4 to 9, and any
            // other name gives -1.
            switch ((v ?? "").ToLowerInvariant())
            {
                case "text1": case "dark1": return 0;
                case "background1": case "light1": return 1;
                case "text2": case "dark2": return 2;
                case "background2": case "light2": return 3;
                default:
                    v = (v ?? "").ToLowerInvariant();
                    if (v.StartsWith("accent") && v.Length == 7 && v[6] >= '1' && v[6] <= '6') return 3 + (v[6] - '0');
                    return -1;
            }
        }

        private static bool PageBorderIs(Ctx x, string want)
        {
            // Only section 1's page borders are judged.
            object bd = GradeKit.G(Sec(x, 1), "Borders");
            bool t = LineStyleOf(bd, -1) != 0, l = LineStyleOf(bd, -2) != 0;
            bool b = LineStyleOf(bd, -3) != 0, ri = LineStyleOf(bd, -4) != 0;
            bool sh = GradeKit.Tri(GradeKit.G(bd, "Shadow"));
            // The art style is read from the top border.
            int art = GradeKit.Int(GradeKit.G(GradeKit.I(bd, -1), "ArtStyle"), 0);
            x.See("pageBorder T" + t + " L" + l + " B" + b + " R" + ri + " shadow=" + sh + " art=" + art);
            switch (want)
            {
                // "box" needs four plain sides without shadow or art; "art" needs only an art
                // border.
                case "box": return t && l && b && ri && !sh && art == 0;
                case "shadow": return t && l && b && ri && sh;
                case "art": return art > 0;
                default: return t || l || b || ri || art > 0; // "border"
            }
        }

        /// <summary>want = "TEXT|diagonal", "picture", "any", ...</summary>
        private static bool WatermarkIs(Ctx x, string want)
        {
            // "TEXT|diagonal" splits into the watermark text and the layout kind.
            string name = want.Trim(), kind = "";

            int bar = name.IndexOf('|');
            if (bar >= 0) { kind = name.Substring(bar + 1).Trim().ToLowerInvariant(); name = name.Substring(0, bar).Trim(); }

            int count = Math.Max(1, GradeKit.Int(GradeKit.P(x.Doc, "Sections", "Count"), 1));
            for (int s = 1; s <= count; s++)
            {
                // Header 1 of each section is the primary header, which holds the watermark
                // shapes.
                object shapes = GradeKit.G(GradeKit.I(GradeKit.G(Sec(x, s), "Headers"), 1), "Shapes");
                int hn = GradeKit.Int(GradeKit.G(shapes, "Count"), 0);
                for (int i = 1; i <= hn; i++)
                {
                    object sh = GradeKit.I(shapes, i);
                    int type = GradeKit.Int(GradeKit.G(sh, "Type"), 0);
                    string shapeName = GradeKit.Str(GradeKit.G(sh, "Name"));
                    string text = GradeKit.Str(GradeKit.P(sh, "TextEffect", "Text"));
                    double rot = GradeKit.N(GradeKit.G(sh, "Rotation"), 0);
                    x.See("hdrShape type=" + type + " name=" + shapeName + " text='" + text + "' rot=" + rot);

                    // A text watermark is shape type 15 or has that name fragment; a picture one
                    // is type 13 or 11, or has the picture name fragment.
                    bool printed = type == 15 || shapeName.IndexOf("PowerPlusWaterMark", StringComparison.OrdinalIgnoreCase) >= 0;
                    bool picture = type == 13 || type == 11 || shapeName.IndexOf("PictureWatermark", StringComparison.OrdinalIgnoreCase) >= 0;
                    if (!printed && !picture) continue;

                    if (name != "" && !name.Equals("any", StringComparison.OrdinalIgnoreCase))
                    {
                        // The want "picture" accepts any picture watermark. Any other text must
                        // appear inside a text watermark, ignoring case.
                        if (name.Equals("picture", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!picture) continue;
                        }
                        else if (!printed || text.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0) continue;
                    }
                    // Diagonal needs a rotation of 315° within 5 after wrapping, so -45 counts.
                    // Horizontal needs a rotation near 0.
                    if (kind == "diagonal" && Math.Abs((((rot % 360) + 360) % 360) - 315) > 5) continue;
                    if (kind == "horizontal" && Math.Abs(rot % 360) > 5) continue;
                    return true;
                }
            }
            return false;
        }

        private static string HeaderFooterText(Ctx x, string which)
        {
            var buf = new StringBuilder();
            int n = Math.Max(1, GradeKit.Int(GradeKit.P(x.Doc, "Sections", "Count"), 1));
            for (int s = 1; s <= n; s++)
            {
                object coll = GradeKit.G(Sec(x, s), which);
                // Kinds 1 to 3 of each header or footer set. Kind 1 is always read; the others
                // only when they exist.
                for (int kind = 1; kind <= 3; kind++)
                {
                    object hf = GradeKit.I(coll, kind);
                    if (hf == null || (kind > 1 && !GradeKit.Tri(GradeKit.G(hf, "Exists")))) continue;
                    buf.Append(Text(GradeKit.G(hf, "Range"))).Append(' ');
                    object sh = GradeKit.G(hf, "Shapes");
                    int m = GradeKit.Int(GradeKit.G(sh, "Count"), 0);
                    // Text inside text boxes in the header or footer is included too.
                    for (int i = 1; i <= m; i++) buf.Append(GradeKit.Str(GradeKit.P(GradeKit.I(sh, i), "TextFrame", "TextRange", "Text"))).Append(' ');
                }
            }
            x.See(which + " text='" + buf.ToString().Trim() + "'");
            return buf.ToString();
        }

        private static bool PageNumberIs(Ctx x, string want)
        {
            // Headers are searched before footers, and the first PAGE field that fits the want
            // passes.
            int n = Math.Max(1, GradeKit.Int(GradeKit.P(x.Doc, "Sections", "Count"), 1));
            foreach (string which in new[] { "Headers", "Footers" })
            {
                string pos = which == "Headers" ? "top" : "bottom";
                for (int s = 1; s <= n; s++)
                {
                    object coll = GradeKit.G(Sec(x, s), which);
                    for (int kind = 1; kind <= 3; kind++)
                    {
                        object hf = GradeKit.I(coll, kind);
                        if (hf == null || (kind > 1 && !GradeKit.Tri(GradeKit.G(hf, "Exists")))) continue;
                        var ranges = new List<object> { GradeKit.G(hf, "Range") };
                        object sh = GradeKit.G(hf, "Shapes");
                        int m = GradeKit.Int(GradeKit.G(sh, "Count"), 0);
                        for (int i = 1; i <= m; i++)
                        {
                            object tr = GradeKit.P(GradeKit.I(sh, i), "TextFrame", "TextRange");
                            if (tr != null) ranges.Add(tr);
                        }
                        foreach (object rng in ranges)
                        {
                            object flds = GradeKit.G(rng, "Fields");
                            int fc = GradeKit.Int(GradeKit.G(flds, "Count"), 0);
                            for (int i = 1; i <= fc; i++)
                            {
                                object f = GradeKit.I(flds, i);
                                if (GradeKit.Int(GradeKit.G(f, "Type"), 0) != (int)WdFieldType.wdFieldPage) continue;
                                // Alignment comes from the field result's first paragraph, falling
                                // back to its paragraph format.
                                int a = GradeKit.Int(GradeKit.P(GradeKit.I(GradeKit.P(f, "Result", "Paragraphs"), 1), "Alignment"), -1);
                                if (a < 0) a = GradeKit.Int(GradeKit.P(f, "Result", "ParagraphFormat", "Alignment"), -1);
                                string align = a == 2 ? "right" : a == 1 ? "center" : "left";
                                x.See("PAGE field in " + pos + " align=" + a);
                                // The want may be "top", "bottom", or a position plus alignment,
                                // such as "bottom_center".
                                if (want == "" || want == "any" || want == pos || want == pos + "_" + align) return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        // ==================================================================
        //  breaks
        // ==================================================================

        private static bool SectionBreakIs(Ctx x, string want)
        {
            int n = GradeKit.Int(GradeKit.P(x.Doc, "Sections", "Count"), 1);
            // A section break always leaves at least two sections.
            if (n < 2) return false;
            if (want == "" || want == "any") return true;

            // SectionStart: 0 continuous, 2 new page, 3 even page, 4 odd page
            int kind = want == "continuous" ? 0
                     : want == "even_page" ? 3
                     : want == "odd_page" ? 4
                     : 2;
            // From section 2 on, because each later section starts with the break that opened it.
            for (int s = 2; s <= n; s++)
            {
                int start = GradeKit.Int(GradeKit.P(Sec(x, s), "PageSetup", "SectionStart"), -1);
                x.See("section" + s + " start=" + start);
                if (start == kind) return true;
            }
            return false;
        }

        // ==================================================================
        //  table checks
        // ==================================================================

        private static object Tbl(Ctx x)
        {
            // Many table checks use only the first table in the document.
            return GradeKit.I(GradeKit.G(x.Doc, "Tables"), 1);
        }

        private static bool TableAdded(Ctx x, string v)
        {
            object ts = GradeKit.G(x.Doc, "Tables");
            int n = GradeKit.Int(GradeKit.G(ts, "Count"), 0);
            if (n == 0) return false;
            if (v == "") return true;

            // "3x4" means three rows and four columns; spaces around the numbers are allowed.
            string[] p = v.ToLowerInvariant().Split('x');
            // A size that cannot be parsed is not checked, so any table passes.
            int rr, cc; if (p.Length != 2 || !int.TryParse(p[0].Trim(), out rr) || !int.TryParse(p[1].Trim(), out cc)) return true;
            for (int i = 1; i <= n; i++)
            {
                object t = GradeKit.I(ts, i);
                int r = GradeKit.Int(GradeKit.P(t, "Rows", "Count"), 0), c = GradeKit.Int(GradeKit.P(t, "Columns", "Count"), 0);
                x.See("table" + i + " " + r + "x" + c);
                if (r == rr && c == cc) return true;
            }
            return false;
        }

        private static bool TableStyleIs(Ctx x, string v)
        {
            object t = Tbl(x);
            if (t == null) return false;
            object st = GradeKit.G(t, "Style");
            string name = st is string ? (string)st : GradeKit.Str(GradeKit.G(st, "NameLocal"));
            x.See("tableStyle='" + name + "'");

            // With no value, any style except Normal Table or Table Grid counts as applied.
            if (v == "") return name != "" && GradeKit.Squash(name) != "normaltable" && GradeKit.Squash(name) != "tablegrid";
            // "|" separates accepted names, compared after squashing.
            foreach (string want in v.Split('|')) if (GradeKit.Squash(want) != "" && GradeKit.Squash(name) == GradeKit.Squash(want)) return true;
            return false;
        }

        private static bool TableBordersIs(Ctx x, string want)
        {
            object bd = GradeKit.G(Tbl(x), "Borders");
            if (bd == null) return false;
            // -1 top, -2 left, -3 bottom, -4 right (outside); -5 horizontal, -6 vertical (inside)
            bool[] o = new bool[7];
            // Index 0 stays unused so that o[id] lines up with border id -id.
            for (int id = 1; id <= 6; id++) o[id] = LineStyleOf(bd, -id) != 0;
            bool outside = o[1] && o[2] && o[3] && o[4];
            bool inside = o[5] && o[6];
            bool none = !o[1] && !o[2] && !o[3] && !o[4] && !o[5] && !o[6];
            x.See("tableBorders outside=" + outside + " inside=" + inside);

            switch (want)
            {
                case "all": return outside && inside;
                case "outside": return outside;
                case "inside": return inside;
                case "none": return none;
                // Any other value accepts any table border.
                default: return !none;
            }
        }

        private static bool TableShadingIs(Ctx x, string rowText, string want)
        {
            object t = Tbl(x);
            if (t == null) return false;

            // A row number in the phrase limits the check to that row.
            int row; bool oneRow = int.TryParse((rowText ?? "").Trim(), out row);
            object cells = GradeKit.P(t, "Range", "Cells");
            int n = GradeKit.Int(GradeKit.G(cells, "Count"), 0);
            int match = 0, checkedCells = 0;
            for (int i = 1; i <= n; i++)
            {
                object cell = GradeKit.I(cells, i);
                if (oneRow && GradeKit.Int(GradeKit.G(cell, "RowIndex"), 0) != row) continue;
                checkedCells++;
                GradeKit.Clr c = GradeKit.WordColorValue(GradeKit.P(cell, "Shading", "BackgroundPatternColor"));
                // With a row, every cell in it must match, and the first mismatch fails. Without
                // one, a single matching cell anywhere is enough.
                if (want == "" ? !c.None : GradeKit.ColorIs(c, want, true)) match++;
                else if (oneRow) { x.See("cell " + i + " color=" + c); return false; }
            }
            x.See("shadedCells=" + match + "/" + checkedCells);
            return oneRow ? checkedCells > 0 : match > 0;
        }

        private static bool TableMergedIs(Ctx x, string want)
        {
            object t = Tbl(x);
            if (t == null) return false;
            // "row1" means the first row was merged into one cell.
            if (want == "row1") return GradeKit.Int(GradeKit.P(GradeKit.I(GradeKit.G(t, "Rows"), 1), "Cells", "Count"), 0) == 1;

            // a merge leaves fewer cells than rows x columns
            int grid = GradeKit.Int(GradeKit.P(t, "Rows", "Count"), 0) * GradeKit.Int(GradeKit.P(t, "Columns", "Count"), 0);
            int cells = GradeKit.Int(GradeKit.P(t, "Range", "Cells", "Count"), 0);
            x.See("cells " + cells + " / grid " + grid);
            return cells > 0 && cells < grid;
        }

        private static bool TableCellAlignIs(Ctx x, string want)
        {
            object cells = GradeKit.P(Tbl(x), "Range", "Cells");
            int n = GradeKit.Int(GradeKit.G(cells, "Count"), 0);
            if (n == 0) return false;

            string vert = "center", horiz = "center";
            // "top_left" splits into vertical and horizontal parts. "center" means both centred,
            // and any other value without '_' fails.
            if (want != "center") { int u = want.IndexOf('_'); if (u < 0) return false; vert = want.Substring(0, u); horiz = want.Substring(u + 1); }
            // Vertical codes are 0 top, 1 center and 3 bottom; horizontal codes are 0 left, 1
            // center and 2 right.
            int wv = vert == "top" ? 0 : vert == "bottom" ? 3 : 1;
            int wh = horiz == "left" ? 0 : horiz == "right" ? 2 : 1;

            // Every cell of the first table must match.
            for (int i = 1; i <= n; i++)
            {
                object c = GradeKit.I(cells, i);
                int v = GradeKit.Int(GradeKit.G(c, "VerticalAlignment"), -1);
                int h = GradeKit.Int(GradeKit.P(c, "Range", "ParagraphFormat", "Alignment"), -1);
                if (v != wv || h != wh) { x.See("cell" + i + " v=" + v + " h=" + h); return false; }
            }
            return true;
        }

        private static bool TableAutoFitIs(Ctx x, string want)
        {
            object t = Tbl(x);
            if (t == null) return false;
            bool autoFit = GradeKit.Tri(GradeKit.G(t, "AllowAutoFit"));
            int pwType = GradeKit.Int(GradeKit.G(t, "PreferredWidthType"), 0);
            double pw = GradeKit.N(GradeKit.G(t, "PreferredWidth"), 0);
            x.See("autofit allow=" + autoFit + " pwType=" + pwType + " pw=" + pw);

            switch (want)
            {
                // "window" means a preferred width of 100 percent; "fixed" means autofit is off.
                // Anything else needs autofit without a percent width.
                case "window": return pwType == (int)WdPreferredWidthType.wdPreferredWidthPercent && GradeKit.Near(pw, 100, 1);
                case "fixed": return !autoFit;
                default: return autoFit && pwType != (int)WdPreferredWidthType.wdPreferredWidthPercent; // contents
            }
        }

        // ==================================================================
        //  picture / shape checks
        // ==================================================================

        private static int PictureCount(Ctx x)
        {
            int n = 0;
            object iss = GradeKit.G(x.Doc, "InlineShapes");
            int c = GradeKit.Int(GradeKit.G(iss, "Count"), 0);
            // Inline pictures and floating pictures are both counted, linked ones included.
            for (int i = 1; i <= c; i++)
            {
                int t = GradeKit.Int(GradeKit.G(GradeKit.I(iss, i), "Type"), 0);
                if (t == (int)WdInlineShapeType.wdInlineShapePicture || t == (int)WdInlineShapeType.wdInlineShapeLinkedPicture) n++;
            }
            object shs = GradeKit.G(x.Doc, "Shapes");
            c = GradeKit.Int(GradeKit.G(shs, "Count"), 0);
            for (int i = 1; i <= c; i++)
            {
                int t = GradeKit.Int(GradeKit.G(GradeKit.I(shs, i), "Type"), 0);
                if (t == (int)MsoShapeType.msoPicture || t == (int)MsoShapeType.msoLinkedPicture) n++;
            }
            x.See("pictures=" + n);
            return n;
        }

        private static bool PictureWrapIs(Ctx x, string want)
        {
            // "inline" is met by any inline picture.
            if (want == "inline")
            {
                object iss = GradeKit.G(x.Doc, "InlineShapes");
                int c = GradeKit.Int(GradeKit.G(iss, "Count"), 0);
                for (int i = 1; i <= c; i++)
                {
                    int t = GradeKit.Int(GradeKit.G(GradeKit.I(iss, i), "Type"), 0);
                    if (t == (int)WdInlineShapeType.wdInlineShapePicture || t == (int)WdInlineShapeType.wdInlineShapeLinkedPicture) return true;
                }
                return false;
            }

            // An unknown want becomes -1, which accepts any floating picture that is not inline.
            int wrap = want == "square" ? (int)WdWrapType.wdWrapSquare
                     : want == "tight" ? (int)WdWrapType.wdWrapTight
                     : want == "through" ? (int)WdWrapType.wdWrapThrough
                     : want == "in_front" ? (int)WdWrapType.wdWrapFront
                     : want == "top_bottom" ? (int)WdWrapType.wdWrapTopBottom
                     : want == "behind" ? (int)WdWrapType.wdWrapBehind : -1;

            object shs = GradeKit.G(x.Doc, "Shapes");
            int cc = GradeKit.Int(GradeKit.G(shs, "Count"), 0);
            for (int i = 1; i <= cc; i++)
            {
                object s = GradeKit.I(shs, i);
                int t = GradeKit.Int(GradeKit.G(s, "Type"), 0);
                if (t != (int)MsoShapeType.msoPicture && t != (int)MsoShapeType.msoLinkedPicture) continue;
                int w = GradeKit.Int(GradeKit.P(s, "WrapFormat", "Type"), -1);
                x.See("picture wrap=" + w);
                if (wrap < 0 ? w != (int)WdWrapType.wdWrapInline : w == wrap) return true;
            }
            return false;
        }

        private static bool PictureBorderIs(Ctx x, string want)
        {
            return AnyPicture(x, delegate(object sh)
            {
                object ln = GradeKit.G(sh, "Line");
                // A picture border is a visible line on the picture; -1 is COM true.
                if (GradeKit.Int(GradeKit.G(ln, "Visible"), 0) != -1) return false;
                if (want == "") return true;
                GradeKit.Clr c = GradeKit.WordColorFormat(GradeKit.G(ln, "ForeColor"));
                x.See("picture border=" + c);
                // With a want, the line colour must match it.
                return GradeKit.ColorIs(c, want, false);
            });
        }

        private static bool AnyPicture(Ctx x, Func<object, bool> ok)
        {
            object iss = GradeKit.G(x.Doc, "InlineShapes");
            int c = GradeKit.Int(GradeKit.G(iss, "Count"), 0);
            for (int i = 1; i <= c; i++)
            {
                object s = GradeKit.I(iss, i);
                int t = GradeKit.Int(GradeKit.G(s, "Type"), 0);
                if (t == (int)WdInlineShapeType.wdInlineShapePicture || t == (int)WdInlineShapeType.wdInlineShapeLinkedPicture)
                    if (ok(s)) return true;
            }
            object shs = GradeKit.G(x.Doc, "Shapes");
            c = GradeKit.Int(GradeKit.G(shs, "Count"), 0);
            for (int i = 1; i <= c; i++)
            {
                object s = GradeKit.I(shs, i);
                int t = GradeKit.Int(GradeKit.G(s, "Type"), 0);
                if (t == (int)MsoShapeType.msoPicture || t == (int)MsoShapeType.msoLinkedPicture)
                    if (ok(s)) return true;
            }
            return false;
        }

        /// <summary>Any inline shape or floating shape satisfying the predicate.</summary>
        private static bool AnyShape(Ctx x, Func<object, bool> ok)
        {
            object iss = GradeKit.G(x.Doc, "InlineShapes");
            int c = GradeKit.Int(GradeKit.G(iss, "Count"), 0);
            // Inline shapes are tried before floating ones.
            for (int i = 1; i <= c; i++) if (ok(GradeKit.I(iss, i))) return true;

            object shs = GradeKit.G(x.Doc, "Shapes");
            c = GradeKit.Int(GradeKit.G(shs, "Count"), 0);
            for (int i = 1; i <= c; i++) if (ok(GradeKit.I(shs, i))) return true;
            return false;
        }

        private static bool ShapeIs(Ctx x, string want)
        {
            object shs = GradeKit.G(x.Doc, "Shapes");
            int c = GradeKit.Int(GradeKit.G(shs, "Count"), 0);
            for (int i = 1; i <= c; i++)
            {
                object s = GradeKit.I(shs, i);
                int t = GradeKit.Int(GradeKit.G(s, "Type"), 0);
                int au = GradeKit.Int(GradeKit.G(s, "AutoShapeType"), 0);
                bool conn = GradeKit.Tri(GradeKit.G(s, "Connector"));
                x.See("shape type=" + t + " auto=" + au + " connector=" + conn);

                // "any" accepts autoshapes, lines and connectors.
                if (want == "" || want == "any") { if (t == (int)MsoShapeType.msoAutoShape || t == (int)MsoShapeType.msoLine || conn) return true; continue; }
                if (want == "line") { if (t == (int)MsoShapeType.msoLine || conn) return true; continue; }

                int code;
                // A named shape must be an autoshape with the AutoShapeType from SHAPES.
                if (SHAPES.TryGetValue(want, out code) && t == (int)MsoShapeType.msoAutoShape && au == code) return true;
            }
            return false;
        }

        private static bool TextBoxIs(Ctx x, string want, bool wordArt)
        {
            object shs = GradeKit.G(x.Doc, "Shapes");
            int c = GradeKit.Int(GradeKit.G(shs, "Count"), 0);
            for (int i = 1; i <= c; i++)
            {
                object s = GradeKit.I(shs, i);
                int t = GradeKit.Int(GradeKit.G(s, "Type"), 0);
                string text = GradeKit.Str(GradeKit.P(s, "TextFrame", "TextRange", "Text"));
                // A text-effect shape keeps its text in TextEffect, not in a text frame.
                if (t == (int)MsoShapeType.msoTextEffect) text = GradeKit.Str(GradeKit.P(s, "TextEffect", "Text"));
                bool hasText = text.Trim().Length > 0;
                bool noFill = GradeKit.Int(GradeKit.P(s, "Fill", "Visible"), -1) == 0;
                bool noLine = GradeKit.Int(GradeKit.P(s, "Line", "Visible"), -1) == 0;
                x.See("shape type=" + t + " text='" + text.Trim() + "' noFill=" + noFill + " noLine=" + noLine);

                // a classic WordArt reports TextEffect (15); a newer one is a text box or
                // AutoShape with text and neither fill nor line
                bool ok = wordArt ? t == (int)MsoShapeType.msoTextEffect || (t == (int)MsoShapeType.msoTextBox || t == (int)MsoShapeType.msoAutoShape) && hasText && noFill && noLine
                                  : (t == (int)MsoShapeType.msoTextBox || t == (int)MsoShapeType.msoAutoShape) && hasText;
                if (!ok) continue;
                // The want must appear in the shape's text, ignoring case. An empty want accepts
                // any qualifying shape.
                if (want == "" || text.IndexOf(want, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            }
            return false;
        }

        private static bool NoteIs(Ctx x, string coll, string want)
        {
            object c = GradeKit.G(x.Doc, coll);
            int n = GradeKit.Int(GradeKit.G(c, "Count"), 0);
            x.See(coll + "=" + n);
            // An empty collection fails. An empty want accepts any note.
            if (n == 0) return false;
            if (want == "") return true;

            for (int i = 1; i <= n; i++)
                if (Text(GradeKit.G(GradeKit.I(c, i), "Range")).IndexOf(want, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            return false;
        }

        // ==================================================================
        //  further check types
        // ==================================================================

        private static bool CheckPlus(Ctx x, QuestionSpec s, string v, string vk, int p, out bool handled)
        {
            // handled stays true for every case here except the default.
            handled = true;
            string ph = (s.phrase ?? "").Trim();
            string ct = (s.check_type ?? "").Trim();
            switch (ct)
            {
                case "gutter_margin":
                    return GutterIs(x, v);

                case "columns_spacing":
                {
                    // The width comes from GradePlus.Len, and some section must have more than one
                    // column with spacing within 1.5 pt.
                    double want = GradePlus.Len(v, 72.0);
                    return AnySection(x, delegate(object sec)
                    {
                        object cols = GradeKit.P(sec, "PageSetup", "TextColumns");
                        int n = GradeKit.Int(GradeKit.G(cols, "Count"), 1);
                        double sp = GradeKit.N(GradeKit.G(cols, "Spacing"), double.NaN);
                        x.See("columns=" + n + " spacing=" + sp);
                        return n > 1 && GradeKit.Near(sp, want, 1.5);
                    });
                }

                case "columns_width":
                {
                    double want = GradePlus.Len(v, 72.0);
                    return AnySection(x, delegate(object sec)
                    {
                        object cols = GradeKit.P(sec, "PageSetup", "TextColumns");
                        int n = GradeKit.Int(GradeKit.G(cols, "Count"), 1);
                        // Only the first column's width is compared, within 2 pt.
                        double w1 = GradeKit.N(GradeKit.G(GradeKit.I(cols, 1), "Width"), double.NaN);
                        x.See("columns=" + n + " width1=" + w1);
                        return n > 1 && GradeKit.Near(w1, want, 2.0);
                    });
                }

                case "theme_applied": return ThemeIs(x, "theme", v);
                case "theme_colors": return ThemeIs(x, "colors", v);
                case "theme_fonts": return ThemeIs(x, "fonts", v);
                case "caption_added": return CaptionIs(x, v);
                case "table_format": return TableFormatIs(x, ph, v);

                case "table_rows":
                {
                    // TblN picks the table named in the phrase. An unparsable value becomes -2,
                    // which no count matches.
                    object t = TblN(x, ph);
                    int rows = GradeKit.Int(GradeKit.P(t, "Rows", "Count"), -1);
                    x.See("rows=" + rows);
                    return t != null && rows == GradeKit.Int(v, -2);
                }

                case "table_cols":
                {
                    object t = TblN(x, ph);
                    int cols = GradeKit.Int(GradeKit.P(t, "Columns", "Count"), -1);
                    x.See("cols=" + cols);
                    return t != null && cols == GradeKit.Int(v, -2);
                }

                case "table_row_cells":
                {
                    object t = TblN(x, ph);
                    // "last" resolves to the row count. Cells are counted by RowIndex, so a merged
                    // row shows fewer cells.
                    int row = TargetRow(ph);
                    if (t == null || row < 1) { x.See("row samajh nahi aayi"); return false; }
                    if (row == int.MaxValue) row = GradeKit.Int(GradeKit.P(t, "Rows", "Count"), 1);
                    int n = 0;
                    foreach (object cell in AllCells(t))
                        if (GradeKit.Int(GradeKit.G(cell, "RowIndex"), 0) == row) n++;
                    x.See("row" + row + " cells=" + n);
                    return n == GradeKit.Int(v, -2);
                }

                case "table_contains":
                {
                    object table; bool all;
                    // The text of every targeted cell is joined with spaces before searching.
                    List<object> cells = TargetCells(x, ph, out table, out all);
                    if (cells == null) return false;
                    var sb = new StringBuilder();
                    foreach (object cell in cells) sb.Append(Text(CellBody(cell))).Append(' ');
                    string text = Lc(x, sb.ToString());
                    x.See("cellsText='" + (text.Length > 120 ? text.Substring(0, 120) : text) + "'");
                    // An empty value fails instead of passing trivially.
                    return v != "" && text.Contains(Lc(x, v));
                }

                case "table_not_contains":
                {
                    object t = TblN(x, ph);
                    if (t == null) return false;
                    // The whole table's text is searched, whatever cells the phrase names.
                    string text = Lc(x, Text(GradeKit.G(t, "Range")));
                    return v != "" && !text.Contains(Lc(x, v));
                }

                case "table_border_style": return BordersStyleIs(x, GradeKit.G(TblN(x, ph), "Borders"), vk);
                case "table_border_color": return BordersColorIs(x, GradeKit.G(TblN(x, ph), "Borders"), v);
                case "table_border_width": return BordersWidthIs(x, GradeKit.G(TblN(x, ph), "Borders"), v);
                case "header_format": return HfFormatIs(x, "Headers", v);
                case "footer_format": return HfFormatIs(x, "Footers", v);
                case "shape_format": return ShapeFormatIs(x, ph, v);
                case "removed_phrase": return RemovedPhrase(x, s, v);
                case "removed_para": return RemovedPara(x, p, v);
                case "removed_page": return RemovedPage(x, v);

                case "prop":
                    // The phrase is a property path from the named root objects ("doc", "app",
                    // "window"), checked by GradePlus.Prop.
                    return GradePlus.Prop(new Dictionary<string, object>
                    {
                        { "doc", x.Doc },
                        { "app", x.App },
                        { "window", GradeKit.G(x.App, "ActiveWindow") },
                    }, "doc", s.phrase, v, p, false, new Action<string>(x.See));

                default:
                    handled = false;
                    return false;
            }
        }

        /// <summary>v = "0.5" or "0.5|top" (size, then gutter position).</summary>
        private static bool GutterIs(Ctx x, string v)
        {
            string size = v, pos = "";
            int bar = v.IndexOf('|');
            // "0.5|top" gives a size and a gutter position.
            if (bar >= 0) { size = v.Substring(0, bar); pos = GradeKit.Key(v.Substring(bar + 1)); }
            double want = GradePlus.Len(size, 72.0);
            return AllSections(x, delegate(object sec)
            {
                object ps = GradeKit.G(sec, "PageSetup");
                double g = GradeKit.N(GradeKit.G(ps, "Gutter"), double.NaN);
                int gp = GradeKit.Int(GradeKit.G(ps, "GutterPos"), -1);
                x.See("gutter=" + g + " pos=" + gp);
                // An unparsable size only needs a gutter above 0.5 pt.
                bool sizeOk = double.IsNaN(want) ? g > 0.5 : GradeKit.Near(g, want, 1.5);
                // Positions are 1 top and 2 right; any other name means left (0). Every section
                // must pass.
                bool posOk = pos == "" || (pos == "top" ? gp == 1 : pos == "right" ? gp == 2 : gp == 0);
                return sizeOk && posOk;
            });
        }

        private static bool ThemeIs(Ctx x, string kind, string want)
        {
            // Theme XML is read only on Word 14 and later.
            string xml = x.Ver >= 14 ? GradeKit.Str(GradeKit.P(x.Doc, "Content", "WordOpenXML")) : "";
            string pattern = kind == "theme" ? "<a:theme\\b[^>]*\\bname=\"([^\"]*)\""
                           : kind == "colors" ? "<a:clrScheme\\b[^>]*\\bname=\"([^\"]*)\""
                           : "<a:fontScheme\\b[^>]*\\bname=\"([^\"]*)\"";
            if (xml == null) xml = "";
            Match m = Regex.Match(xml, pattern);
            if (m.Success)
            {
                string name = m.Groups[1].Value;
                x.See(kind + "='" + name + "'");
                string sq = GradeKit.Squash(name);
                if (want == "" || GradeKit.Key(want) == "any")
                    return Array.IndexOf(kind == "theme" ? DEF_THEME : DEF_SCHEME, sq) < 0;
                foreach (string w in want.Split('|'))
                {
                    if (GradeKit.Squash(w) == "") continue;
                    // A named want passes on equal or contained squashed names, so "Facet" matches
                    // "Facet Theme".
                    if (sq == GradeKit.Squash(w) || sq.Contains(GradeKit.Squash(w))) return true;
                }
                return false;
            }

            // no theme XML: compare accent 1 and the major font with Office's defaults
            object theme = GradeKit.G(x.Doc, "DocumentTheme");
            // Without XML, accent colour 5 and major font 1 are compared with known default
            // values.
            double accent1 = GradeKit.N(GradeKit.G(OfficeLate.Call(GradeKit.P(theme, "ThemeColorScheme"), "Colors", new object[] { 5 }), "RGB"), double.NaN);
            string major = GradeKit.Str(GradeKit.G(OfficeLate.Call(GradeKit.P(theme, "ThemeFontScheme", "MajorFont"), "Item", new object[] { 1 }), "Name"));
            x.See("theme xml nahi mila; accent1=" + accent1 + " major='" + major + "'");
            // Named wants cannot be confirmed without XML, so they fail here.
            if (want != "" && GradeKit.Key(want) != "any") return false;
            bool colors = !double.IsNaN(accent1) && Array.IndexOf(DEF_ACCENT1, (long)accent1) < 0;
            bool fonts = major != "" && Array.IndexOf(DEF_MAJOR, GradeKit.Squash(major)) < 0;
            if (kind == "colors") return colors;
            if (kind == "fonts") return fonts;
            return colors || fonts;
        }

        /// <summary>v = "Figure" or "Figure|caption text".</summary>
        private static bool CaptionIs(Ctx x, string v)
        {
            string label = v, text = "";
            int bar = v.IndexOf('|');
            if (bar >= 0) { label = v.Substring(0, bar).Trim(); text = v.Substring(bar + 1).Trim(); }

            var ranges = new List<object> { GradeKit.G(x.Doc, "Content") };
            object shs = GradeKit.G(x.Doc, "Shapes");
            int sc = GradeKit.Int(GradeKit.G(shs, "Count"), 0);
            for (int i = 1; i <= sc; i++)
            {
                object tr = GradeKit.P(GradeKit.I(shs, i), "TextFrame", "TextRange");
                if (tr != null) ranges.Add(tr);
            }
            foreach (object rng in ranges)
            {
                object flds = GradeKit.G(rng, "Fields");
                int fc = GradeKit.Int(GradeKit.G(flds, "Count"), 0);
                for (int i = 1; i <= fc; i++)
                {
                    object f = GradeKit.I(flds, i);
                    // The existing label test looks for "SEQ" followed by the label name.
                    if (GradeKit.Int(GradeKit.G(f, "Type"), 0) != 12) continue; // SEQ field
                    string code = GradeKit.Str(GradeKit.P(f, "Code", "Text")).Trim();
                    x.See("SEQ field '" + code + "'");
                    // The label must follow "SEQ", ignoring case, so "Figure" matches "SEQ Figure
                    // \* ARABIC".
                    if (label != "" && code.IndexOf("SEQ " + label, StringComparison.OrdinalIgnoreCase) < 0) continue;
                    if (text == "") return true;
                    // The caption text is searched in the paragraph that holds the field code.
                    string para = Text(GradeKit.G(GradeKit.I(GradeKit.P(f, "Code", "Paragraphs"), 1), "Range"));
                    if (Lc(x, para).Contains(Lc(x, text))) return true;
                }
            }
            return false;
        }

        /// <summary>"t2" / "table 2" in the phrase picks the table; default the first.</summary>
        private static object TblN(Ctx x, string ph)
        {
            int n = 1;
            // "t2" or "table 2" picks table 2; without one, table 1.
            Match m = Regex.Match((ph ?? "").ToLowerInvariant(), "\\b(?:t|table)\\s*(\\d+)\\b");
            if (m.Success) n = int.Parse(m.Groups[1].Value);
            return GradeKit.I(GradeKit.G(x.Doc, "Tables"), n);
        }

        private static List<object> AllCells(object t)
        {
            var list = new List<object>();
            object cells = GradeKit.P(t, "Range", "Cells");
            // At most 400 cells are read, to bound the COM calls.
            int n = Math.Min(GradeKit.Int(GradeKit.G(cells, "Count"), 0), 400);
            for (int i = 1; i <= n; i++)
            {
                object c = GradeKit.I(cells, i);
                if (c != null) list.Add(c);
            }
            return list;
        }

        /// <summary>Row number named in the phrase ("row 2", "r3", "last"); 0 when none, int.MaxValue for last.</summary>
        private static int TargetRow(string ph)
        {
            string s = (ph ?? "").ToLowerInvariant();
            // Table references are removed first, so "t2 row 3" gives 3, not 2.
            s = Regex.Replace(s, "\\b(?:t|table)\\s*\\d+\\b", " ");
            Match m = Regex.Match(s, "(?:row|r)\\s*(\\d+|last)");
            // A bare number or "last" also names a row.
            if (!m.Success) m = Regex.Match(s, "^\\s*(\\d+|last)\\s*$");
            if (!m.Success) return 0;
            return m.Groups[1].Value == "last" ? int.MaxValue : int.Parse(m.Groups[1].Value);
        }

        /// <summary>
        /// The cells the phrase names: "r2c3", "cell 2,3", "col 2", "row 1", "2",
        /// or all cells for "", "all" or "table".
        /// </summary>
        private static List<object> TargetCells(Ctx x, string ph, out object table, out bool all)
        {
            table = TblN(x, ph);
            all = true;
            if (table == null) { x.See("table nahi mili"); return null; }

            string s = (ph ?? "").ToLowerInvariant();
            // Table references are removed so they are not read as rows or columns.
            s = Regex.Replace(s, "\\b(?:t|table)\\s*\\d+\\b", " ").Trim();
            int rows = GradeKit.Int(GradeKit.P(table, "Rows", "Count"), 0);
            int cols = GradeKit.Int(GradeKit.P(table, "Columns", "Count"), 0);
            int row = 0, col = 0;
            Func<string, int, int> pick = delegate(string g, int last) { return g == "last" ? last : int.Parse(g); };
            Match m;
            // "r2c3" and "cell 2,3" name a single cell and are tried before single row or column
            // forms.
            if ((m = Regex.Match(s, "r\\s*(\\d+|last)\\s*c\\s*(\\d+|last)")).Success
             || (m = Regex.Match(s, "cell\\s*(\\d+|last)\\s*[,x ]\\s*(\\d+|last)")).Success)
            {
                row = pick(m.Groups[1].Value, rows);
                col = pick(m.Groups[2].Value, cols);
            }
            else if ((m = Regex.Match(s, "(?:col|column|c)\\s*(\\d+|last)")).Success) col = pick(m.Groups[1].Value, cols);
            else if ((m = Regex.Match(s, "(?:row|r)\\s*(\\d+|last)")).Success) row = pick(m.Groups[1].Value, rows);
            else if ((m = Regex.Match(s, "^(\\d+|last)$")).Success) row = pick(m.Groups[1].Value, rows);
            else if (s != "" && s != "all" && s != "table")
            {
                x.See("target samajh nahi aaya: '" + ph + "'");
                return null;
            }
            all = row == 0 && col == 0;

            var list = new List<object>();
            foreach (object cell in AllCells(table))
            {
                int ri = GradeKit.Int(GradeKit.G(cell, "RowIndex"), 0);
                int ci = GradeKit.Int(GradeKit.G(cell, "ColumnIndex"), 0);
                if (row > 0 && ri != row) continue;
                if (col > 0 && ci != col) continue;
                list.Add(cell);
            }
            x.See("target cells=" + list.Count + " (r" + row + " c" + col + ")");
            // Empty selections return null, so callers fail.
            return list.Count > 0 ? list : null;
        }

        /// <summary>The cell's text range without its end-of-cell mark.</summary>
        private static object CellBody(object cell)
        {
            object whole = GradeKit.G(cell, "Range");
            if (whole == null) return null;
            object range = GradeKit.G(whole, "Duplicate") ?? whole;
            int s = GradeKit.Int(GradeKit.G(range, "Start"), 0);
            int e = GradeKit.Int(GradeKit.G(range, "End"), 0);
            // Drops the end-of-cell mark in the same way Body drops the paragraph mark.
            if (e > s) GradeKit.S(range, "End", e - 1);
            return range;
        }

        private static bool HasLetters(string t)
        {
            // Null text has no letters.
            foreach (char c in t ?? "") if (char.IsLetterOrDigit(c)) return true;
            return false;
        }

        /// <summary>One character-format item on a range; null when the item is not understood.</summary>
        private static bool? FontItem(Ctx x, object r, GradePlus.Item it)
        {
            object f = GradeKit.G(r, "Font");
            Func<string, bool?> tri = delegate(string prop)
            {
                // it.Not checks that the property is off instead of on.
                return it.Not ? GradeKit.IsFalse(GradeKit.G(f, prop)) : GradeKit.Tri(GradeKit.G(f, prop));
            };
            switch (it.Base)
            {
                case "bold": return tri("Bold");
                case "italic": return tri("Italic");
                case "strike":
                case "strikethrough": return tri("StrikeThrough");
                case "double_strike": return tri("DoubleStrikeThrough");
                case "caps":
                case "all_caps": return tri("AllCaps");
                case "small_caps": return tri("SmallCaps");
                case "superscript": return tri("Superscript");
                case "subscript": return tri("Subscript");
                case "underline":
                {
                    int u = GradeKit.Int(GradeKit.G(f, "Underline"), 0);
                    x.See("underline=" + u);
                    if (it.Not) return u == 0;
                    // With a value, the underline style must match. Without one, any underline
                    // except the mixed value passes.
                    if (it.Val != "") return u == UnderlineCode(it.Val);
                    return u != 0 && u != 9999999;
                }
                case "font_color":
                case "color":
                    if (it.Not)
                    {
                        GradeKit.Clr c = GradeKit.WordFontColor(f);
                        x.See("color=" + c);
                        // "Not color" passes for automatic, black, or theme 0 with no tint.
                        return c.None || GradeKit.ColorIs(c, "black", false) || (c.Theme == 0 && Math.Abs(c.Tint) < 0.01);
                    }
                    return FontColorIs(x, r, it.Val);
                case "size":
                case "font_size":
                    // Negated size and font name are not understood, so null is returned.
                    if (it.Not) return null;
                    return SizeIs(x, r, it.Val);
                case "font":
                case "font_name":
                    if (it.Not) return null;
                    return FontNameIs(x, r, it.Val);
                case "highlight":
                    if (it.Not)
                    {
                        int h = GradeKit.Int(GradeKit.G(r, "HighlightColorIndex"), -1);
                        x.See("highlight=" + h);
                        // "Not highlight" needs index 0; an unreadable value defaults to -1 and
                        // fails.
                        return h == 0;
                    }
                    return HighlightIs(x, r, it.Val);
                default:
                    // Unknown items return null, which callers treat as a fail.
                    return null;
            }
        }

        /// <summary>
        /// Every item must hold on the target cells; when only some cells are
        /// targeted, a non-default item must not also be on all the other cells.
        /// </summary>
        private static bool TableFormatIs(Ctx x, string ph, string v)
        {
            // GradePlus.Spec parses the value into items; an empty list fails.
            List<GradePlus.Item> items = GradePlus.Spec(v);
            if (items.Count == 0) { x.See("value khali"); return false; }

            object table; bool all;
            List<object> cells = TargetCells(x, ph, out table, out all);
            if (cells == null) return false;

            var picked = new HashSet<string>();
            // Targeted cells are recorded by "row:column" so the other cells can be found.
            foreach (object c in cells)
                picked.Add(GradeKit.Int(GradeKit.G(c, "RowIndex"), 0) + ":" + GradeKit.Int(GradeKit.G(c, "ColumnIndex"), 0));

            foreach (GradePlus.Item it in items)
            {
                if (!CellsHave(x, cells, it, true))
                {
                    x.See("item '" + it + "' nahi mila");
                    return false;
                }
                // For a subset of cells, a non-default item that is also on every other cell
                // fails. For example "bold" on r1 fails if the whole table is bold.
                if (!all && !it.Not && NonDefault(it))
                {
                    var others = new List<object>();
                    foreach (object c in AllCells(table))
                        if (!picked.Contains(GradeKit.Int(GradeKit.G(c, "RowIndex"), 0) + ":" + GradeKit.Int(GradeKit.G(c, "ColumnIndex"), 0))) others.Add(c);
                    // A fresh Ctx gathers notes about the other cells in a note that is never
                    // logged.
                    if (others.Count > 0 && CellsHave(new Ctx(x.Doc), others, it, false))
                    {
                        x.See("'" + it + "' poori table par laga hai (sirf maangi gayi cells par chahiye)");
                        return false;
                    }
                }
            }
            return true;
        }

        private static bool NonDefault(GradePlus.Item it)
        {
            switch (it.Base)
            {
                // Default values such as left alignment or black text are allowed on every cell.
                case "align": return GradeKit.Key(it.Val) != "left";
                case "valign": return GradeKit.Key(it.Val) != "top";
                case "direction": return GradeKit.Key(it.Val) != "horizontal";
                case "font_size":
                case "font_name":
                case "size":
                // Size and font name apply to whole tables, so they never trigger the other-cells
                // test.
                case "font": return false;
                case "color":
                case "font_color": return GradeKit.Key(it.Val) != "black" && GradeKit.Key(it.Val) != "automatic";
                default: return true;
            }
        }

        private static bool CellsHave(Ctx x, List<object> cells, GradePlus.Item it, bool log)
        {
            int n = 0;
            foreach (object c in cells)
            {
                // A false result fails at once. Null or skipped cells do not count.
                bool? r = CellItem(x, c, it, ref n);
                if (r == false) return false;
            }
            // At least one cell must actually have been checked.
            return n > 0;
        }

        private static bool? CellItem(Ctx x, object cell, GradePlus.Item it, ref int checkedN)
        {
            string v = it.Val;
            switch (it.Base)
            {
                case "shade":
                case "shading":
                case "fill":
                {
                    GradeKit.Clr c = GradeKit.WordColorValue(GradeKit.P(cell, "Shading", "BackgroundPatternColor"));
                    checkedN++;
                    // "Not shading" accepts no colour or white.
                    if (it.Not) return c.None || GradeKit.ColorIs(c, "white", true);
                    x.See("cellShade=" + c);
                    return v == "" ? !c.None : GradeKit.ColorIs(c, v, true);
                }
                case "align":
                {
                    int a = GradeKit.Int(GradeKit.P(cell, "Range", "ParagraphFormat", "Alignment"), -1);
                    checkedN++;
                    string k = GradeKit.Key(v);
                    int want = k == "center" ? 1 : k == "right" ? 2 : k == "justify" ? 3 : 0;
                    if (a != want) x.See("cell align=" + a);
                    // Justify accepts the same four codes as align_para.
                    if (k == "justify") return a == 3 || a == 5 || a == 7 || a == 8;
                    return a == want;
                }
                case "valign":
                {
                    int a = GradeKit.Int(GradeKit.G(cell, "VerticalAlignment"), -1);
                    checkedN++;
                    string k = GradeKit.Key(v);
                    int want = k == "center" || k == "middle" ? 1 : k == "bottom" ? 3 : 0;
                    if (a != want) x.See("cell valign=" + a);
                    return a == want;
                }
                case "height":
                {
                    double h = GradeKit.N(GradeKit.G(cell, "Height"), double.NaN);
                    int rule = GradeKit.Int(GradeKit.G(cell, "HeightRule"), 0);
                    checkedN++;
                    x.See("cell height=" + h + " rule=" + rule);
                    // Height rule 0 means automatic height, which fails even when the size
                    // matches.
                    return rule != 0 && GradeKit.Near(h, GradePlus.Len(v, 72.0), 1.5);
                }
                case "width":
                {
                    double w = GradeKit.N(GradeKit.G(cell, "Width"), double.NaN);
                    checkedN++;
                    x.See("cell width=" + w);
                    return GradeKit.Near(w, GradePlus.Len(v, 72.0), 2.0);
                }
                case "direction":
                {
                    int o = GradeKit.Int(GradeKit.P(cell, "Range", "Orientation"), -1);
                    // The range orientation is read first, then the cell's own.
                    if (o < 0) o = GradeKit.Int(GradeKit.G(cell, "Orientation"), -1);
                    checkedN++;
                    x.See("textDirection=" + o);
                    string k = GradeKit.Key(v);
                    // Codes are 0 horizontal, 2 upward and 3 downward; any other want accepts any
                    // non-zero code.
                    if (it.Not || k == "horizontal") return o == 0;
                    if (k == "up" || k == "upward") return o == 2;
                    if (k == "down" || k == "downward") return o == 3;
                    return o > 0;
                }
                default:
                {
                    object body = CellBody(cell);
                    // Empty cells are skipped and not counted.
                    if (!HasLetters(Text(body))) return true; // an empty cell has no text to format
                    checkedN++;
                    return FontItem(x, body, it).GetValueOrDefault();
                }
            }
        }

        /// <summary>Some header/footer text range (or text box in it) must satisfy every item.</summary>
        private static bool HfFormatIs(Ctx x, string which, string v)
        {
            List<GradePlus.Item> items = GradePlus.Spec(v);
            if (items.Count == 0) return false;

            int n = Math.Max(1, GradeKit.Int(GradeKit.P(x.Doc, "Sections", "Count"), 1));
            var ranges = new List<object>();
            for (int s = 1; s <= n; s++)
            {
                object coll = GradeKit.G(Sec(x, s), which);
                for (int kind = 1; kind <= 3; kind++)
                {
                    object hf = GradeKit.I(coll, kind);
                    // Kinds 1 to 3; kind 1 always, the others only when they exist.
                    if (hf == null || (kind > 1 && !GradeKit.Tri(GradeKit.G(hf, "Exists")))) continue;
                    object whole = GradeKit.G(hf, "Range");
                    object range = GradeKit.G(whole, "Duplicate") ?? whole;
                    string t = Text(range);
                    // drop trailing paragraph and cell marks
                    while (t.Length > 0 && (t[t.Length - 1] == '\r' || t[t.Length - 1] == (char)7))
                    {
                        int st = GradeKit.Int(GradeKit.G(range, "Start"), 0);
                        int en = GradeKit.Int(GradeKit.G(range, "End"), 0);
                        if (en <= st) break;
                        GradeKit.S(range, "End", en - 1);
                        t = Text(range);
                    }
                    // Only ranges with letters are judged.
                    if (HasLetters(t)) ranges.Add(range);

                    object sh = GradeKit.G(hf, "Shapes");
                    int m = GradeKit.Int(GradeKit.G(sh, "Count"), 0);
                    for (int i = 1; i <= m; i++)
                    {
                        object tr = GradeKit.P(GradeKit.I(sh, i), "TextFrame", "TextRange");
                        if (tr != null && HasLetters(Text(tr))) ranges.Add(tr);
                    }
                }
            }
            x.See(which + " text ranges=" + ranges.Count);
            if (ranges.Count == 0) return false;

            foreach (object r in ranges)
            {
                bool good = true;
                foreach (GradePlus.Item it in items)
                {
                    bool? ok;
                    // Alignment is read from the paragraph format, not the font.
                    if (it.Base == "align")
                    {
                        int a = GradeKit.Int(GradeKit.P(r, "ParagraphFormat", "Alignment"), -1);
                        string k = GradeKit.Key(it.Val);
                        x.See("hf align=" + a);
                        ok = a == (k == "center" ? 1 : k == "right" ? 2 : k == "justify" ? 3 : 0);
                    }
                    else ok = FontItem(x, r, it);
                    if (!ok.GetValueOrDefault()) { good = false; break; }
                }
                // One range meeting every item passes.
                if (good) return true;
            }
            return false;
        }

        /// <summary>
        /// Some shape of the named kind (picture, textbox, wordart, shape, line,
        /// any) or holding the named text must satisfy every item.
        /// </summary>
        private static bool ShapeFormatIs(Ctx x, string which, string v)
        {
            List<GradePlus.Item> items = GradePlus.Spec(v);
            if (items.Count == 0) return false;

            string want = GradeKit.Key(which);
            var found = new List<object>();
            object shs = GradeKit.G(x.Doc, "Shapes");
            int c = GradeKit.Int(GradeKit.G(shs, "Count"), 0);
            for (int i = 1; i <= c; i++)
            {
                object s = GradeKit.I(shs, i);
                int t = GradeKit.Int(GradeKit.G(s, "Type"), 0);
                string text = t == 15 ? GradeKit.Str(GradeKit.P(s, "TextEffect", "Text"))
                                      : GradeKit.Str(GradeKit.P(s, "TextFrame", "TextRange", "Text"));
                bool hasText = text.Trim().Length > 0;
                bool noFill = GradeKit.Int(GradeKit.P(s, "Fill", "Visible"), -1) == 0;
                bool noLine = GradeKit.Int(GradeKit.P(s, "Line", "Visible"), -1) == 0;
                bool isPic = t == 13 || t == 11;
                bool ok;
                switch (want)
                {
                    case "":
                    case "any": ok = true; break;
                    case "text_box":
                    // A text box is type 17, or an autoshape with text that has a fill or a line.
                    case "textbox": ok = t == 17 || (t == 1 && hasText && !(noFill && noLine)); break;
                    // WordArt is type 15, or a text box or autoshape with text but no fill and no
                    // line.
                    case "wordart": ok = t == 15 || (t == 17 || t == 1) && hasText && noFill && noLine; break;
                    case "picture": ok = isPic; break;
                    case "shape": ok = t == 1; break;
                    case "line": ok = t == 9 || GradeKit.Tri(GradeKit.G(s, "Connector")); break;
                    // Any other name is text that must appear in the shape.
                    default: ok = Lc(x, text).Contains(Lc(x, which)); break;
                }
                if (ok) found.Add(s);
            }
            if (want == "" || want == "any" || want == "picture")
            {
                object iss = GradeKit.G(x.Doc, "InlineShapes");
                int ic = GradeKit.Int(GradeKit.G(iss, "Count"), 0);
                for (int i = 1; i <= ic; i++)
                {
                    object s = GradeKit.I(iss, i);
                    int t = GradeKit.Int(GradeKit.G(s, "Type"), 0);
                    // Inline shapes are added for "any", and for "picture" only types 3 and 4.
                    if (want != "picture" || t == 3 || t == 4) found.Add(s);
                }
            }
            x.See("shapes mile=" + found.Count);

            foreach (object s in found)
            {
                bool good = true;
                foreach (GradePlus.Item it in items)
                    if (!ShapeItem(x, s, it).GetValueOrDefault()) { good = false; break; }
                if (good) return true;
            }
            return false;
        }

        private static bool? ShapeItem(Ctx x, object sh, GradePlus.Item it)
        {
            switch (it.Base)
            {
                case "fill":
                {
                    object fill = GradeKit.G(sh, "Fill");
                    int vis = GradeKit.Int(GradeKit.G(fill, "Visible"), 0);
                    // "Not fill" needs an invisible fill.
                    if (it.Not) { x.See("fill.visible=" + vis); return vis == 0; }
                    if (vis != -1) { x.See("fill band"); return false; }
                    GradeKit.Clr c = GradeKit.WordColorFormat(GradeKit.G(fill, "ForeColor"));
                    x.See("fill=" + c);
                    return it.Val == "" || GradeKit.ColorIs(c, it.Val, true);
                }
                case "line":
                case "outline":
                case "border":
                {
                    object line = GradeKit.G(sh, "Line");
                    int vis = GradeKit.Int(GradeKit.G(line, "Visible"), 0);
                    // "Not outline" needs an invisible line.
                    if (it.Not) { x.See("line.visible=" + vis); return vis == 0; }
                    if (vis != -1) { x.See("outline band"); return false; }
                    GradeKit.Clr c = GradeKit.WordColorFormat(GradeKit.G(line, "ForeColor"));
                    x.See("outline=" + c);
                    return it.Val == "" || GradeKit.ColorIs(c, it.Val, false);
                }
                case "weight":
                {
                    double w = GradeKit.N(GradeKit.P(sh, "Line", "Weight"), double.NaN);
                    x.See("weight=" + w);
                    // The line must be visible, and its weight within 0.3 pt; "pt" is removed from
                    // the value.
                    return GradeKit.Int(GradeKit.P(sh, "Line", "Visible"), 0) == -1 && GradeKit.Near(w, GradeKit.ParseD(it.Val.Replace("pt", ""), double.NaN), 0.3);
                }
                case "width":
                case "w":
                {
                    double w = GradeKit.N(GradeKit.G(sh, "Width"), double.NaN);
                    x.See("width=" + w);
                    // Width and height use GradePlus.Len, with 2.5 pt tolerance.
                    return GradeKit.Near(w, GradePlus.Len(it.Val, 72.0), 2.5);
                }
                case "height":
                case "h":
                {
                    double h = GradeKit.N(GradeKit.G(sh, "Height"), double.NaN);
                    x.See("height=" + h);
                    return GradeKit.Near(h, GradePlus.Len(it.Val, 72.0), 2.5);
                }
                case "textcolor":
                case "text_color":
                {
                    object tr = GradeKit.P(sh, "TextFrame", "TextRange");
                    if (tr == null) return false;
                    return FontColorIs(x, tr, it.Val);
                }
                default:
                {
                    object tr = GradeKit.P(sh, "TextFrame", "TextRange");
                    // Other items apply to the shape's text, which must have letters.
                    if (tr == null || !HasLetters(Text(tr))) return false;
                    return FontItem(x, tr, it);
                }
            }
        }

        // ==================================================================
        //  removed-formatting checks
        // ==================================================================

        private static List<string> RemovedList(string v)
        {
            var list = new List<string>();
            foreach (GradePlus.Item it in GradePlus.Spec(v))
            {
                // "all" expands into the eight kinds in ALL_CHAR.
                if (it.Base == "all" || it.Base == "formatting" || it.Base == "all_formatting") list.AddRange(ALL_CHAR);
                else list.Add(it.Base);
            }
            return list;
        }

        /// <summary>True when the attribute is gone from the range; null when it is not understood.</summary>
        private static bool? CharRemoved(Ctx x, object r, string what)
        {
            switch (what)
            {
                case "shading":
                {
                    GradeKit.Clr tc = GradeKit.WordColorValue(GradeKit.P(r, "Font", "Shading", "BackgroundPatternColor"));
                    GradeKit.Clr rc = GradeKit.WordColorValue(GradeKit.P(r, "Shading", "BackgroundPatternColor"));
                    x.See("textShading=" + tc + " rangeShading=" + rc);
                    // Shading counts as removed when there is no colour or it is white.
                    Func<GradeKit.Clr, bool> clear = delegate(GradeKit.Clr c) { return c.None || GradeKit.ColorIs(c, "white", true); };
                    return clear(tc) && clear(rc);
                }
                case "link":
                case "hyperlink":
                {
                    int n = GradeKit.Int(GradeKit.P(r, "Hyperlinks", "Count"), 0);
                    x.See("hyperlinks=" + n);
                    // Link removal also needs text left in the range.
                    return n == 0 && HasLetters(Text(r));
                }
                case "comment":
                {
                    int n = GradeKit.Int(GradeKit.P(r, "Comments", "Count"), 0);
                    x.See("comments=" + n);
                    return n == 0;
                }
                default:
                    // Other kinds are checked as negated font items; an unknown kind gives null.
                    return FontItem(x, r, new GradePlus.Item { Base = what, Key = "no_" + what, Not = true, Val = "" });
            }
        }

        /// <summary>A removal can only be asked for when the passage carried the formatting to begin with.</summary>
        private static bool WasPreFormatted(Ctx x, string w, string scope)
        {
            // PreFormat.WordKinds holds the markers for formatting the passage carried before the
            // task.
            HashSet<string> kinds = PreFormat.WordKinds;
            bool had;
            if (scope == "page")
            {
                // Page names are normalised: "page_color" becomes "PAGE:color".
                string k = w == "page_color" ? "color" : w == "page_border" ? "border" : w == "page_numbers" || w == "page_number" ? "pagenumber" : w;
                had = kinds.Contains("PAGE:" + k)
                    || ((k == "comments" || k == "comment") && kinds.Contains("COMMENT"))
                    || ((k == "hyperlinks" || k == "hyperlink" || k == "links") && kinds.Contains("LINK"));
            }
            else
            {
                switch (w)
                {
                    case "bold": had = kinds.Contains("B"); break;
                    case "italic": had = kinds.Contains("I"); break;
                    case "underline": had = kinds.Contains("U"); break;
                    case "strike":
                    case "strikethrough": had = kinds.Contains("S"); break;
                    case "double_strike": had = kinds.Contains("DS"); break;
                    case "highlight": had = kinds.Contains("HL"); break;
                    case "color":
                    case "font_color": had = kinds.Contains("COLOR"); break;
                    case "shading": had = kinds.Contains("SHADE") || kinds.Contains("P:shade"); break;
                    case "caps":
                    case "all_caps": had = kinds.Contains("CAPS"); break;
                    case "small_caps": had = kinds.Contains("SCAPS"); break;
                    case "superscript": had = kinds.Contains("SUP"); break;
                    case "subscript": had = kinds.Contains("SUB"); break;
                    case "link":
                    case "hyperlink": had = kinds.Contains("LINK"); break;
                    case "comment": had = kinds.Contains("COMMENT"); break;
                    case "border":
                    case "borders": had = kinds.Contains("P:border"); break;
                    case "indent": had = kinds.Contains("P:indent"); break;
                    case "alignment":
                    case "align": had = kinds.Contains("P:align"); break;
                    case "list":
                    case "bullet":
                    case "numbering":
                    case "bullets": had = kinds.Contains("P:list"); break;
                    case "linespacing":
                    case "line_spacing": had = kinds.Contains("P:spacing"); break;
                    default: had = false; break;
                }
            }
            // A missing marker is logged and fails the check.
            if (!had) x.See("pehle se laga hi nahi tha: '" + w + "' (passage me marker nahi — admin)");
            return had;
        }

        private static bool RemovedPhrase(Ctx x, QuestionSpec s, string v)
        {
            List<string> what = RemovedList(v);
            if (what.Count == 0) { x.See("value khali"); return false; }

            bool allKinds = false;
            // Any "all" item switches to the whole-formatting mode.
            foreach (GradePlus.Item it in GradePlus.Spec(v))
                if (it.Base == "all" || it.Base == "formatting" || it.Base == "all_formatting") allKinds = true;

            if (allKinds)
            {
                var had = new List<string>();
                // For "all", at least one kind must have been present at the start.
                foreach (string w in what) if (WasPreFormattedQuiet(w)) had.Add(w);
                if (had.Count == 0)
                {
                    x.See("pehle se laga hi nahi tha: 'all' (passage me marker nahi — admin)");
                    return false;
                }
            }
            else
            {
                // For named kinds, every kind must have been present at the start.
                foreach (string w in what) if (!WasPreFormatted(x, w, "phrase")) return false;
            }

            Func<object, bool> ok = delegate(object r)
            {
                // Every listed kind must be gone; an unknown kind fails.
                foreach (string n in what)
                {
                    bool? gone = CharRemoved(x, r, n);
                    if (!gone.HasValue) { x.See("'" + n + "' samajh nahi aaya"); return false; }
                    if (gone == false) { x.See("'" + n + "' abhi bhi hai"); return false; }
                }
                return true;
            };

            string phrase = (s.phrase ?? "").Trim();
            // With no phrase, the whole paragraph body must have letters and be clear.
            if (phrase == "")
            {
                object body = Body(x, s.para_no);
                return body != null && HasLetters(Text(body)) && ok(body);
            }
            // AllOcc is used directly, so the rest of the paragraph is not compared.
            return AllOcc(x, s.para_no, phrase, ok);
        }

        private static bool WasPreFormattedQuiet(string w)
        {
            // A fresh Ctx keeps these per-kind messages out of the logged note.
            return WasPreFormatted(new Ctx(null), w, "phrase");
        }

        private static bool RemovedPara(Ctx x, int p, string v)
        {
            List<string> what = RemovedList(v);
            if (what.Count == 0) return false;
            // Every listed kind must have been present at the start.
            foreach (string w in what) if (!WasPreFormatted(x, w, "para")) return false;

            object para = Para(x, p);
            object body = Body(x, p);
            if (para == null || body == null) return false;

            foreach (string w in what)
            {
                bool gone;
                switch (w)
                {
                    case "shading":
                    {
                        GradeKit.Clr pc = GradeKit.WordColorValue(GradeKit.P(para, "Shading", "BackgroundPatternColor"));
                        x.See("paraShading=" + pc);
                        // Paragraph shading must also be gone from the text itself.
                        gone = (pc.None || GradeKit.ColorIs(pc, "white", true)) && CharRemoved(x, body, "shading").GetValueOrDefault();
                        break;
                    }
                    case "borders":
                    case "border":
                    {
                        object bd = GradeKit.G(para, "Borders");
                        gone = LineStyleOf(bd, -1) == 0 && LineStyleOf(bd, -2) == 0 && LineStyleOf(bd, -3) == 0 && LineStyleOf(bd, -4) == 0;
                        x.See("paraBorders none=" + gone);
                        break;
                    }
                    case "indent":
                    {
                        double l = GradeKit.N(GradeKit.G(para, "LeftIndent"), double.NaN);
                        double f = GradeKit.N(GradeKit.G(para, "FirstLineIndent"), double.NaN);
                        double r = GradeKit.N(GradeKit.G(para, "RightIndent"), double.NaN);
                        x.See("indent L=" + l + " first=" + f + " R=" + r);
                        // All three indents must be within 0.6 pt of zero.
                        gone = GradeKit.Near(l, 0, 0.6) && GradeKit.Near(f, 0, 0.6) && GradeKit.Near(r, 0, 0.6);
                        break;
                    }
                    case "align":
                    case "alignment":
                    {
                        int a = GradeKit.Int(GradeKit.G(para, "Alignment"), -1);
                        x.See("alignment=" + a);
                        gone = a == 0;
                        break;
                    }
                    case "bullets":
                    case "bullet":
                    case "numbering":
                    case "list":
                    {
                        int t = GradeKit.Int(GradeKit.P(para, "Range", "ListFormat", "ListType"), -1);
                        x.See("listType=" + t);
                        gone = t == 0;
                        break;
                    }
                    case "dropcap":
                    case "drop_cap":
                    {
                        int d = GradeKit.Int(GradeKit.P(para, "DropCap", "Position"), -1);
                        x.See("dropCap=" + d);
                        gone = d == 0;
                        break;
                    }
                    case "linespacing":
                    case "line_spacing":
                    {
                        int rule = GradeKit.Int(GradeKit.G(para, "LineSpacingRule"), -1);
                        x.See("lineRule=" + rule);
                        // Rule 0 is single spacing.
                        gone = rule == 0;
                        break;
                    }
                    default:
                    {
                        bool? r = CharRemoved(x, body, w);
                        if (!r.HasValue) { x.See("'" + w + "' samajh nahi aaya"); return false; }
                        gone = r.Value;
                        break;
                    }
                }
                if (!gone) { x.See("'" + w + "' abhi bhi hai"); return false; }
            }
            // Text must still be in the paragraph, so an emptied paragraph fails.
            return HasLetters(Text(body));
        }

        private static bool PageColorRemoved(Ctx x)
        {
            string wx = x.Ver >= 14 ? GradeKit.Str(GradeKit.P(x.Doc, "Content", "WordOpenXML")) : "";
            string vx = GradeKit.Str(GradeKit.P(x.Doc, "Content", "XML"));
            // haveXml decides whether XML colours can be trusted.
            bool haveXml = wx.Length > 0 || vx.Length > 0;
            bool coloured = false;
            foreach (string xml in new[] { wx, vx })
            foreach (Match m in Regex.Matches(xml, "<(w:background|v:background)\\b([^>]*?)/?>"))
            {
                Match cm = Regex.Match(m.Groups[2].Value, "(?:color|bgcolor|fillcolor)=\"([^\"]*)\"", RegexOptions.IgnoreCase);
                GradeKit.Clr c = cm.Success ? ParseXmlColour(cm.Groups[1].Value) : null;
                // A background with no readable colour counts as white.
                bool white = c == null || c.R >= 250 && c.Gc >= 250 && !(c.B < 250);
                x.See("xml background=" + (cm.Success ? cm.Groups[1].Value : "?"));
                if (!white) coloured = true;
            }
            int fvis = GradeKit.Int(GradeKit.P(x.Doc, "Background", "Fill", "Visible"), 0);
            x.See("fill.visible=" + fvis + " xmlColour=" + coloured);
            // Without XML, only the fill decides.
            if (!haveXml) return fvis != -1;
            return !coloured && fvis != -1;
        }

        private static bool RemovedPage(Ctx x, string v)
        {
            List<string> what = RemovedList(v);
            if (what.Count == 0) return false;
            // Every listed kind must have been present at the start.
            foreach (string w in what) if (!WasPreFormatted(x, w, "page")) return false;

            foreach (string w in what)
            {
                bool gone;
                switch (w)
                {
                    case "color":
                    case "page_color": gone = PageColorRemoved(x); break;
                    case "border":
                    // Borders and page numbers count as removed when the matching "any" check
                    // fails.
                    case "page_border": gone = !PageBorderIs(x, ""); break;
                    case "columns": gone = AllSections(x, delegate(object sec) { return GradeKit.Int(GradeKit.P(sec, "PageSetup", "TextColumns", "Count"), 1) == 1; }); break;
                    case "header": gone = HeaderFooterText(x, "Headers").Trim().Length == 0; break;
                    case "footer": gone = HeaderFooterText(x, "Footers").Trim().Length == 0; break;
                    case "page_number":
                    case "page_numbers": gone = !PageNumberIs(x, ""); break;
                    case "comment":
                    case "comments": gone = GradeKit.Int(GradeKit.P(x.Doc, "Comments", "Count"), 0) == 0; break;
                    case "links":
                    case "hyperlinks":
                    case "hyperlink": gone = GradeKit.Int(GradeKit.P(x.Doc, "Hyperlinks", "Count"), 0) == 0; break;
                    // Gutters must be within 0.5 pt of zero in every section.
                    case "gutter": gone = AllSections(x, delegate(object sec) { return GradeKit.Near(GradeKit.N(GradeKit.P(sec, "PageSetup", "Gutter"), double.NaN), 0, 0.5); }); break;
                    default:
                        x.See("'" + w + "' samajh nahi aaya");
                        return false;
                }
                x.See(w + " hata=" + gone);
                if (!gone) return false;
            }
            return true;
        }

        /// <summary>
        /// The old word must be gone and the new one present. A Krutidev paragraph
        /// is compared after conversion to Unicode.
        /// </summary>
        private static bool ReplaceWordOk(Ctx x, QuestionSpec s, string v)
        {
            string para = Text(Body(x, s.para_no));
            if (!x.Kruti)
            {
                // Outside Kruti mode the old phrase must be gone and the new value present,
                // ignoring case.
                para = Lc(x, para);
                return !para.Contains(Lc(x, s.phrase)) && para.Contains(Lc(x, v));
            }
            // In Kruti mode all three strings are converted to Unicode before comparing.
            string uni = KrutiUnicode.NormalizeToUnicode(para) ?? "";
            string oldK = KrutiUnicode.NormalizeToUnicode((s.phrase ?? "").Trim()) ?? "";
            string newK = KrutiUnicode.NormalizeToUnicode(v) ?? "";
            x.See("kruti→unicode: purana='" + oldK + "' naya='" + newK + "' para='"
                + (uni.Length > 200 ? uni.Substring(0, 200) + "…" : uni) + "'");
            return !uni.Contains(oldK) && uni.Contains(newK);
        }

        // ==================================================================
        //  symbols
        // ==================================================================

        /// <summary>
        /// The symbol (or a look-alike) must be in the text, or inserted from a
        /// symbol font (w:sym or a run in Symbol/Wingdings/Webdings).
        /// </summary>
        private static bool SymbolInserted(Ctx x, string v)
        {
            v = (v ?? "").Trim();
            if (v == "") return false;

            // The symbol and its look-alikes are all accepted.
            HashSet<string> alts = SymbolAlts(v);
            string text = GradeKit.Str(GradeKit.P(x.Doc, "Content", "Text"));
            foreach (string a in alts)
            {
                // Text that already holds the symbol passes at once.
                if (text.IndexOf(a, StringComparison.Ordinal) >= 0) { x.See("text me '" + a + "' mila"); return true; }
            }

            var found = new List<string>();
            bool radical = false, haveXml = false;
            string wx = "", vx = "";
            // XML is read only when the text search failed; the older XML is read only if the
            // newer is missing.
            try { wx = x.Ver >= 14 ? GradeKit.Str(GradeKit.P(x.Doc, "Content", "WordOpenXML")) : ""; } catch { }
            if (wx.Length == 0)
            {
                try { vx = GradeKit.Str(GradeKit.P(x.Doc, "Content", "XML")); } catch { }
            }
            foreach (string xml in new[] { wx, vx })
            {
                if (xml.Length == 0) continue;
                haveXml = true;
                SymbolsFromXml(xml, found);
                // An equation radical counts as "√".
                if (xml.IndexOf("<m:rad", StringComparison.Ordinal) >= 0) radical = true;
            }
            x.See("xml=" + (haveXml ? "ok" : "nahi") + " symbol-font akshar: " + (found.Count == 0 ? "koi nahi" : string.Join(" ", found.ToArray())));
            foreach (string f in found) if (alts.Contains(f)) return true;
            if (v == "√" && radical) { x.See("equation radical mila"); return true; }
            return false;
        }

        internal static HashSet<string> SymbolAlts(string v)
        {
            // Returns v plus every symbol sharing a group with it; "✔" also accepts "✓" and "☑".
            var set = new HashSet<string>(StringComparer.Ordinal) { v };
            foreach (string[] g in SymGroups)
                if (Array.IndexOf(g, v) >= 0)
                    foreach (string s in g) set.Add(s);
            return set;
        }

        /// <summary>Collects the Unicode form of every symbol-font character in the document XML.</summary>
        internal static void SymbolsFromXml(string xml, List<string> found)
        {
            try
            {
                // DTDs are ignored and no resolver is set, so the XML is never allowed to fetch
                // external content.
                var doc = new XmlDocument { XmlResolver = null };
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null, CheckCharacters = false };
                using (var sr = new StringReader(xml))
                using (XmlReader reader = XmlReader.Create(sr, settings))
                {
                    doc.Load(reader);
                }
                foreach (XmlNode run in doc.GetElementsByTagName("*"))
                {
                    // Only Word run elements are read, in either namespace form.
                    if (run.LocalName != "r" || !IsWordNs(run.NamespaceURI)) continue;

                    // the run's symbol font, if any
                    string runFont = "";
                    foreach (XmlNode pr in run.ChildNodes)
                    {
                        if (pr.LocalName != "rPr") continue;
                        foreach (XmlNode f in pr.ChildNodes)
                        {
                            // The run's font comes from rFonts ascii/hAnsi, or from the older
                            // w:font element.
                            if (f.LocalName == "rFonts" && f.Attributes != null)
                                foreach (XmlAttribute a in f.Attributes)
                                    if ((a.LocalName == "ascii" || a.LocalName == "hAnsi" || a.LocalName == "h-ansi") && SymFontKind(a.Value) > 0) runFont = a.Value;
                            if (f.LocalName == "font" && f.Attributes != null && runFont == "")
                                foreach (XmlAttribute a in f.Attributes)
                                    if (a.LocalName == "val" && SymFontKind(a.Value) > 0) runFont = a.Value;
                        }
                    }
                    foreach (XmlNode child in run.ChildNodes)
                    {
                        if (child.LocalName == "sym" && child.Attributes != null)
                        {
                            string font = "", ch = "";
                            foreach (XmlAttribute a in child.Attributes)
                            {
                                if (a.LocalName == "font") font = a.Value;
                                if (a.LocalName == "char") ch = a.Value;
                            }
                            int code;
                            // w:sym gives the font and a hex character code.
                            if (int.TryParse(ch, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)) AddSym(found, font, code);
                        }
                        else if (child.LocalName == "t" && runFont != "")
                        {
                            string t = child.InnerText ?? "";
                            foreach (char ch in t)
                                if (ch < 256 || ch >= 0xF000 && ch <= 0xF0FF) AddSym(found, runFont, ch);
                        }
                    }
                }
            }
            catch
            {
                // unparsable XML: read the w:sym elements directly
                foreach (Match m in Regex.Matches(xml, "<w:sym\\b[^>]*>"))
                {
                    Match fm = Regex.Match(m.Value, "w:font=\"([^\"]*)\"");
                    Match cm = Regex.Match(m.Value, "w:char=\"([0-9A-Fa-f]+)\"");
                    int code;
                    if (cm.Success && int.TryParse(cm.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                        AddSym(found, fm.Success ? fm.Groups[1].Value : "", code);
                }
            }
        }

        private static bool IsWordNs(string ns)
        {
            ns = ns ?? "";
            // Accepts both the 2006 and 2003 Word namespaces.
            return ns.EndsWith("/wordprocessingml/2006/main", StringComparison.OrdinalIgnoreCase)
                || ns.EndsWith("/office/word/2003/wordml", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>1 Symbol, 2 Wingdings, 3 Wingdings 2, 4 Wingdings 3, 5 Webdings, 0 other.</summary>
        private static int SymFontKind(string font)
        {
            string f = (font ?? "").Trim().ToLowerInvariant();
            if (f == "symbol" || f == "symbol mt" || f == "standard symbols ps") return 1;
            if (f == "wingdings") return 2;
            if (f == "wingdings 2") return 3;
            if (f == "wingdings 3") return 4;
            if (f == "webdings") return 5;
            return 0;
        }

        private static void AddSym(List<string> found, string font, int code)
        {
            int kind = SymFontKind(font);
            // U+F0xx codes are folded to their byte value, so U+F0FC in Wingdings becomes 252,
            // "✓".
            if (code >= 0xF000 && code <= 0xF0FF) code -= 0xF000;
            else if (code >= 256)
            {
                // Other codes of 256 or more are kept as Unicode characters.
                if (code <= 0xFFFF) found.Add(((char)code).ToString());
                return;
            }
            string u = SymToUnicode(kind, code);
            if (u != null) found.Add(u);
        }

        private static string SymToUnicode(int kind, int c)
        {
            switch (kind)
            {
                case 1: // Symbol
                    if (c >= 'A' && c <= 'Z') return SymbolUpper[c - 'A'].ToString();
                    if (c >= 'a' && c <= 'z') return SymbolLower[c - 'a'].ToString();
                    if (c >= 160 && c <= 255) return SymbolHi[c - 160].ToString();
                    switch (c)
                    {
                        case 34: return "∀";
                        case 36: return "∃";
                        case 39: return "∋";
                        case 42: return "∗";
                        case 45: return "−";
                        case 64: return "≅";
                        case 92: return "∴";
                        case 94: return "⊥";
                        case 126: return "∼";
                        // Printable ASCII passes through unchanged.
                        default: return c < 32 || c >= 127 ? null : ((char)c).ToString();
                    }
                case 2: // Wingdings
                    switch (c)
                    {
                        case 74: return "☺";
                        case 75: return "😐";
                        case 76: return "☹";
                        case 252: return "✓";
                        case 254: return "☑";
                        case 251: return "✗";
                        case 253: return "☒";
                        // Arrow groups share one direction each.
                        case 215: case 223: case 231: case 239: return "←";
                        case 216: case 224: case 232: case 240: return "→";
                        case 217: case 225: case 233: case 241: return "↑";
                        case 218: case 226: case 234: case 242: return "↓";
                        case 164: return "☉";
                        case 171: return "★";
                        case 159: return "•";
                        default: return null;
                    }
                case 3: // Wingdings 2
                    switch (c)
                    {
                        case 80: return "✓";
                        case 82: return "☑";
                        case 79: return "✗";
                        case 83: return "☒";
                        default: return null;
                    }
                case 4: // Wingdings 3
                    switch (c)
                    {
                        case 95: case 102: case 197: case 213: return "←";
                        case 96: case 103: case 198: case 214: return "→";
                        case 97: case 104: case 199: case 215: return "↑";
                        case 98: case 105: case 200: case 216: return "↓";
                        default: return null;
                    }
                case 5: // Webdings
                    switch (c)
                    {
                        case 89: return "♥";
                        case 97: return "✓";
                        case 114: return "✗";
                        default: return null;
                    }
                default:
                    return null;
            }
        }

        // ==================================================================
        //  tables of values
        // ==================================================================

        private static readonly ConditionalWeakTable<Question, List<QuestionSpec>> _checksOf = new ConditionalWeakTable<Question, List<QuestionSpec>>();
        /// <summary>
        /// Both tables hold weak keys, so they keep no Question or list alive by themselves.
        /// </summary>
        private static readonly ConditionalWeakTable<List<QuestionSpec>, List<CheckOutcome>> _outcomes = new ConditionalWeakTable<List<QuestionSpec>, List<CheckOutcome>>();

        /// <summary>
        /// Underline names map to Word's underline codes.
        /// </summary>
        private static readonly Dictionary<string, int> UL = new Dictionary<string, int>
        {
            { "single", 1 }, { "words", 2 }, { "words_only", 2 }, { "double", 3 }, { "dotted", 4 }, { "thick", 6 },
            { "dash", 7 }, { "dashed", 7 }, { "dot_dash", 9 }, { "dot_dot_dash", 10 }, { "wavy", 11 },
            { "dotted_heavy", 20 }, { "dash_heavy", 23 }, { "dot_dash_heavy", 25 }, { "dot_dot_dash_heavy", 26 },
            { "wavy_heavy", 27 }, { "dash_long", 39 }, { "wavy_double", 43 }, { "dash_long_heavy", 55 },
        };

        /// <summary>
        /// Highlight names map to Word's highlight indexes; "green" is an alias for bright green.
        /// </summary>
        private static readonly Dictionary<string, int> HL = new Dictionary<string, int>
        {
            { "yellow", 7 }, { "bright_green", 4 }, { "green", 4 }, { "turquoise", 3 }, { "cyan", 3 }, { "pink", 5 },
            { "blue", 2 }, { "red", 6 }, { "dark_blue", 9 }, { "teal", 10 }, { "dark_green", 11 }, { "violet", 12 },
            { "dark_red", 13 }, { "dark_yellow", 14 }, { "gray50", 15 }, { "gray_50", 15 }, { "gray25", 16 },
            { "gray_25", 16 }, { "gray", 16 }, { "black", 1 },
        };

        private static readonly Dictionary<string, int> REFL = new Dictionary<string, int>
        {
            { "tight_touching", 1 }, { "half_touching", 2 }, { "full_touching", 3 },
            { "tight_4pt", 4 }, { "half_4pt", 5 }, { "full_4pt", 6 },
            { "tight_8pt", 7 }, { "half_8pt", 8 }, { "full_8pt", 9 },
        };

        /// <summary>
        /// Each border style name accepts one or more line style codes.
        /// </summary>
        private static readonly Dictionary<string, int[]> LS = new Dictionary<string, int[]>
        {
            { "single", new[] { 1 } }, { "dotted", new[] { 2 } }, { "dashed", new[] { 3, 4 } },
            { "dash_small", new[] { 3 } }, { "dash_large", new[] { 4 } }, { "dot_dash", new[] { 5 } },
            { "dot_dot_dash", new[] { 6 } }, { "double", new[] { 7 } }, { "triple", new[] { 8 } },
            { "thin_thick", new[] { 9, 12, 15 } }, { "thick_thin", new[] { 10, 13, 16 } }, { "wavy", new[] { 18 } },
            { "double_wavy", new[] { 19 } }, { "dash_dot_stroked", new[] { 20 } }, { "emboss_3d", new[] { 21 } },
            { "engrave_3d", new[] { 22 } }, { "outset", new[] { 23 } }, { "inset", new[] { 24 } },
        };

        /// <summary>
        /// Built-in style ids passed to the Styles collection.
        /// </summary>
        private static readonly Dictionary<string, int> STY = new Dictionary<string, int>
        {
            { "normal", -1 }, { "heading1", -2 }, { "heading2", -3 }, { "heading3", -4 }, { "heading4", -5 },
            { "title", -63 }, { "subtitle", -75 }, { "quote", -181 }, { "intense_quote", -182 }, { "list_paragraph", -180 },
        };

        /// <summary>
        /// VML colour names in RRGGBB, swapped later into Word's layout.
        /// </summary>
        private static readonly Dictionary<string, int> VML_NAMES = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "black", 0x000000 }, { "silver", 0xC0C0C0 }, { "gray", 0x808080 }, { "white", 0xFFFFFF },
            { "maroon", 0x800000 }, { "red", 0xFF0000 }, { "purple", 0x800080 }, { "fuchsia", 0xFF00FF },
            { "green", 0x008000 }, { "lime", 0x00FF00 }, { "olive", 0x808000 }, { "yellow", 0xFFFF00 },
            { "navy", 0x000080 }, { "blue", 0x0000FF }, { "teal", 0x008080 }, { "aqua", 0x00FFFF },
        };

        /// <summary>
        /// Shape names map to AutoShapeType codes; circle and oval share 9.
        /// </summary>
        private static readonly Dictionary<string, int> SHAPES = new Dictionary<string, int>
        {
            { "rectangle", 1 }, { "parallelogram", 2 }, { "trapezoid", 3 }, { "diamond", 4 }, { "rounded_rectangle", 5 },
            { "octagon", 6 }, { "triangle", 7 }, { "right_triangle", 8 }, { "oval", 9 }, { "circle", 9 },
            { "hexagon", 10 }, { "cross", 11 }, { "pentagon", 12 }, { "can", 13 }, { "cube", 14 }, { "smiley", 17 },
            { "heart", 21 }, { "lightning", 22 }, { "sun", 23 }, { "moon", 24 }, { "right_arrow", 33 },
            { "left_arrow", 34 }, { "up_arrow", 35 }, { "down_arrow", 36 }, { "star5", 92 }, { "star_5_point", 92 },
            { "cloud", 179 },
        };

        /// <summary>
        /// Default names and values used by ThemeIs to tell whether a theme was changed.
        /// </summary>
        private static readonly string[] DEF_THEME = { "officetheme", "office", "office20132022theme" };
        private static readonly string[] DEF_SCHEME = { "office", "office20132022", "office2013" };
        private static readonly long[] DEF_ACCENT1 = { 12419407L, 13998939L, 12874308L, 8544277L };
        private static readonly string[] DEF_MAJOR = { "cambria", "calibrilight", "aptosdisplay" };
        /// <summary>
        /// The kinds an "all" removal expands into.
        /// </summary>
        private static readonly string[] ALL_CHAR = { "bold", "italic", "underline", "strike", "highlight", "color", "shading", "caps" };

        /// <summary>
        /// Each group is a set of interchangeable symbols.
        /// </summary>
        private static readonly string[][] SymGroups =
        {
            new[] { "µ", "μ", "𝜇" },
            new[] { "Ω", "Ω", "𝛺" },
            new[] { "π", "𝜋" },
            new[] { "α", "𝛼" },
            new[] { "β", "ϐ", "𝛽" },
            new[] { "°", "˚", "º" },
            new[] { "×", "✕", "✖", "⨯" },
            new[] { "÷", "➗" },
            new[] { "≤", "⩽", "≦" },
            new[] { "≥", "⩾", "≧" },
            new[] { "∞", "♾" },
            new[] { "✓", "✔", "🗸", "☑", "✅" },
            new[] { "☺", "☻", "🙂", "😊" },
            new[] { "♥", "❤", "♡" },
            new[] { "→", "⟶", "➔", "➜", "➝", "➞", "➡", "⇾", "⇨", "⭢", "⮕", "🡒", "🡢", "🠒" },
            new[] { "←", "⟵", "⬅", "⇦", "⭠", "🡐", "🡠", "🠐" },
            new[] { "↑", "⬆", "⇧", "⭡", "🡑", "🡡", "🠑" },
            new[] { "↓", "⬇", "⇩", "⭣", "🡓", "🡣", "🠓" },
        };

        /// <summary>Per-check context: the document, its application and version, and the log note.</summary>
        private sealed class Ctx
        {
            public readonly object Doc;
            public readonly object App;
            /// <summary>
            /// From GradeKit.Version; 14 and above enables the XML reads.
            /// </summary>
            public readonly int Ver;
            /// <summary>
            /// Static, so the header line is logged once per process.
            /// </summary>
            private static bool _verLogged;
            /// <summary>
            /// Copied from KrutiDoc when the context is created.
            /// </summary>
            public readonly bool Kruti = KrutiDoc;
            public string Note = "";

            public Ctx(object doc)
            {
                Doc = doc;
                App = GradeKit.G(doc, "Application");
                Ver = GradeKit.Version(App);
                if (!_verLogged)
                {
                    _verLogged = true;
                    GradeKit.Log("===== Word version " + Ver + " | grader " + GraderVersion + " =====");
                }
            }

            public void See(string s)
            {
                // Notes stop growing at 4000 characters, so a long pass cannot flood the log.
                if (Note.Length < 4000) Note += "  | " + s;
            }
        }
    }
}
