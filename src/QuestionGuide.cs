/*
 * Builds Hindi, step-by-step ribbon instructions for Word and Excel practice questions from a list
 * of QuestionSpec checks; it does not grade anything. ForWord and ForExcel are the entry points.
 * Each spec becomes one instruction string, picked by its check_type and filled from value1,
 * phrase and para_no. Repeated instructions are dropped, SameSelection shortens back-to-back steps
 * that select the same text, and Join numbers the rest. Word paragraph and page border specs are
 * folded into one Borders dialog step each, and Excel formula specs are gathered per cell group
 * into CellCalc objects that CalcStep renders, sometimes with an example formula built from the
 * question wording. The ver argument picks tab names that differ between Office versions, and the
 * static tables turn value keys into the labels Office shows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Exam-ready Hindi guide with the exact dialog, tab and button to touch.
    /// Purely presentational — it does not grade anything.
    /// </summary>
    internal static class QuestionGuide
    {
        /// <summary>
        /// Generic instruction ("do the formatting the question names — the ribbon has an option of
        /// that name"). Both the Word and Excel paths use it whenever a spec yields no specific
        /// step or building the step throws.
        /// </summary>
        const string Fallback = "प्रश्न में बताई गई formatting करें — ribbon पर उसी नाम का option होता है।";

        /// <summary>
        /// Returns an empty string for a null or empty list. Otherwise it returns a single
        /// unnumbered step, or several steps numbered one per line. Steps keep spec order, and a
        /// step whose text equals an earlier one is skipped, so two specs that map to the same
        /// instruction appear once.
        /// </summary>
        public static string ForWord(List<QuestionSpec> specs, int ver)
        {
            if (specs == null || specs.Count == 0) return "";
            // A non-positive version is treated as 16, so the newest tab names (Layout, Design,
            // Table Design) are the default.
            if (ver <= 0) ver = 16;
            var steps = new List<string>();
            // Border style / width / colour specs fold into one dialog step each
            // (paragraph borders and page borders).
            string paraCombo = null, pageCombo = null;
            // The combos are built before the loop so every border spec can be routed to them. If
            // ParaBorderCombo throws, both stay null. If only PageBorderCombo throws, only the
            // page combo is null. In either case the affected border specs fall through to their
            // own WordStep lines.
            try
            {
                paraCombo = ParaBorderCombo(specs, ver);
                pageCombo = PageBorderCombo(specs, ver);
            }
            catch { }
            foreach (var s in specs)
            {
                var type = (s.check_type ?? "").Trim();
                // When a paragraph combo exists, all four paragraph border types (the border kind
                // plus style, width and colour) are replaced by that one step. It is placed where
                // the first of them appears and is added only once.
                if (paraCombo != null && (type == "border_para" || type == "para_border_style" ||
                                          type == "para_border_width" || type == "para_border_color"))
                {
                    if (!steps.Contains(paraCombo)) steps.Add(paraCombo);
                    continue;
                }
                // Same folding for page borders: added, style and colour specs all collapse into
                // the single page combo step.
                if (pageCombo != null && (type == "page_border_added" || type == "page_border_style" ||
                                          type == "page_border_color"))
                {
                    if (!steps.Contains(pageCombo)) steps.Add(pageCombo);
                    continue;
                }
                string step;
                // WordStep handles the listed check types and hands the rest to WordStepPlus,
                // which returns null for types it does not know. A null or empty result, or an
                // exception, all end in the Fallback step.
                try { step = WordStep(s, ver); } catch { step = null; }
                if (string.IsNullOrEmpty(step)) step = Fallback;
                if (!steps.Contains(step)) steps.Add(step);
            }
            // SameSelection runs on the de-duplicated list, so it compares only neighbouring steps
            // that survived. Join then numbers them.
            return Join(SameSelection(steps));
        }

        /// <summary>
        /// Linear search that returns the first spec whose trimmed check_type matches exactly, or
        /// null. Later specs of the same type are never seen by the combo builders.
        /// </summary>
        static QuestionSpec Find(List<QuestionSpec> specs, string type)
        {
            foreach (var s in specs) if ((s.check_type ?? "").Trim() == type) return s;
            return null;
        }

        /// <summary>One dialog, everything filled in together.</summary>
        static string ParaBorderCombo(List<QuestionSpec> specs, int ver)
        {
            // Returns null unless at least one of style, width or colour is present. A lone
            // border_para spec is left to WordStep's simpler Borders drop-down step.
            var st = Find(specs, "para_border_style");
            var wd = Find(specs, "para_border_width");
            var co = Find(specs, "para_border_color");
            if (st == null && wd == null && co == null) return null;
            var box = Find(specs, "border_para");
            // The paragraph number comes from the border_para spec when it names one. Otherwise it
            // comes from the first existing style, width or colour spec, and 0 or less becomes
            // paragraph 1. Example: no box, style spec with para_no 3 → paragraph 3.
            int p = box != null && box.para_no > 0 ? box.para_no : (st ?? wd ?? co).para_no;
            if (p <= 0) p = 1;
            // Without a border_para spec the setting defaults to Box. With one, its value key
            // picks the setting below, and any key not listed also lands on Box.
            string kind = box == null ? "box" : GradeKit.Key(box.value1);
            // Leaves are always ordered Style, Color, Width, whatever the spec order. Style and
            // width labels come from LSN and BW when the key matches an entry (width key '1.5' →
            // '1½ pt'). Otherwise the raw value is shown, with ' pt' added for width.
            var leaves = new List<string>();
            if (st != null) leaves.Add("Style: '" + Name(LSN, GradeKit.Key(st.value1), st.value1) + "'");
            if (co != null) leaves.Add("Color: " + Colour((co.value1 ?? "").Trim()));
            if (wd != null) leaves.Add("Width: '" + Name(BW, GradeKit.Key(wd.value1), wd.value1 + " pt") + "'");
            string setting;
            // 'shadow' picks the Shadow setting. Single-edge and top_bottom kinds keep Setting
            // 'None' and have the user click only the named edge buttons in Preview. Every other
            // kind uses Box.
            switch (kind)
            {
                case "shadow": setting = "बाईं ओर Setting: 'Shadow'"; break;
                case "top": setting = "Setting: 'None' रखें और दाईं ओर Preview में सिर्फ ऊपर (Top) वाला button दबाएँ"; break;
                case "bottom": setting = "Setting: 'None' रखें और दाईं ओर Preview में सिर्फ नीचे (Bottom) वाला button दबाएँ"; break;
                case "left": setting = "Setting: 'None' रखें और दाईं ओर Preview में सिर्फ बाएँ (Left) वाला button दबाएँ"; break;
                case "right": setting = "Setting: 'None' रखें और दाईं ओर Preview में सिर्फ दाएँ (Right) वाला button दबाएँ"; break;
                case "top_bottom": setting = "Setting: 'None' रखें और दाईं ओर Preview में ऊपर (Top) और नीचे (Bottom) वाले button दबाएँ"; break;
                default: setting = "बाईं ओर Setting: 'Box'"; break;
            }
            // This selection prefix is the same text as WordStep's selPara, so SameSelection can
            // shorten it when the previous step selected the same paragraph.
            return "पैरा " + p + " पर जल्दी-जल्दी तीन बार click करके पूरा पैरा select करें → Home → Paragraph group → Borders (田) के तीर ▾ → 'Borders and Shading…' → Borders tab → पहले " + string.Join(", ", leaves.ToArray()) + " चुनें → फिर " + setting + " → नीचे Apply to: 'Paragraph' → OK।";
        }

        /// <summary>
        /// Folds page borders like ParaBorderCombo, but there is no width leaf and no paragraph
        /// number. Returns null when neither style nor colour is present, which leaves
        /// page_border_added to WordStep.
        /// </summary>
        static string PageBorderCombo(List<QuestionSpec> specs, int ver)
        {
            var st = Find(specs, "page_border_style");
            var co = Find(specs, "page_border_color");
            if (st == null && co == null) return null;
            var box = Find(specs, "page_border_added");
            string kind = box == null ? "box" : GradeKit.Key(box.value1);
            var leaves = new List<string>();
            if (st != null) leaves.Add("Style: '" + Name(LSN, GradeKit.Key(st.value1), st.value1) + "'");
            if (co != null) leaves.Add("Color: " + Colour((co.value1 ?? "").Trim()));
            // Version 15 and above name the tab Design, older ones Page Layout, matching
            // WordStep's design variable.
            string design = ver >= 15 ? "Design" : "Page Layout";
            // Only a 'shadow' key changes the setting; every other page_border_added value, 'art'
            // included, gets Box here.
            return design + " tab → Page Background group → Page Borders → 'Page Border' tab → पहले " + string.Join(", ", leaves.ToArray()) + " चुनें → फिर बाईं ओर Setting: '" + (kind == "shadow" ? "Shadow" : "Box") + "' → OK।";
        }

        /// <summary>When a formatting step selects exactly what the previous one selected,
        /// the selection part is replaced by "(वही selection रहते हुए)".</summary>
        static List<string> SameSelection(List<string> steps)
        {
            // The selection part is the text before the first ' → '. A step counts as formatting
            // only if that part says 'select करें' or ends in 'click करें'. Example: 'पैरा 2 …
            // select करें → Home → Bold' followed by the same selection with '→ Home → Italic'
            // becomes the first step unchanged plus '(वही selection रहते हुए) → Home → Italic'.
            var outp = new List<string>();
            string prevSel = null;
            foreach (var st in steps)
            {
                int i = st.IndexOf(" → ", StringComparison.Ordinal);
                // i > 0 rules out steps with no separator or one at the very start; those carry no
                // selection part and never merge.
                string selPart = i > 0 ? st.Substring(0, i) : null;
                bool formatting = selPart != null
                    && (selPart.Contains("select करें") || selPart.EndsWith("click करें"));
                if (formatting && selPart == prevSel)
                    outp.Add("(वही selection रहते हुए)" + st.Substring(i));
                else outp.Add(st);
                // A non-formatting step clears the remembered selection, so merging needs adjacent
                // formatting steps with identical selection text. prevSel keeps the original
                // selection text, so a third identical step also merges.
                prevSel = formatting ? selPart : null;
            }
            return outp;
        }

        /// <summary>Excel guide: one step per spec, with cell_formula / cell_formula_func
        /// specs merged into one "cell में click करके formula लिखें" step per cell group.</summary>
        public static string ForExcel(List<QuestionSpec> specs, int ver)
        {
            // Same output shape as ForWord: empty for no specs, version defaulting to 16, then
            // SameSelection and Join. Unlike ForWord, an exception anywhere in ExcelSteps discards
            // every step and returns the Fallback line alone.
            if (specs == null || specs.Count == 0) return "";
            if (ver <= 0) ver = 16;
            List<string> steps;
            try { steps = ExcelSteps(specs, ver); }
            catch { steps = new List<string> { Fallback }; }
            return Join(SameSelection(steps));
        }

        /// <summary>
        /// A single step is returned without a number. Two or more become '1. …', '2. …' joined by
        /// newlines, with no trailing newline. An empty list yields an empty string.
        /// </summary>
        static string Join(List<string> steps)
        {
            if (steps.Count == 1) return steps[0];
            var sb = new StringBuilder();
            for (int i = 0; i < steps.Count; i++)
            {
                if (i > 0) sb.Append("\n");
                sb.Append((i + 1) + ". " + steps[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Looks the key up in one of the label tables below and returns fallback when it is
        /// absent. A null key is searched as the empty string.
        /// </summary>
        internal static string Name(Dictionary<string, string> d, string key, string fallback)
        {
            string n;
            return d.TryGetValue(key ?? "", out n) ? n : fallback;
        }

        /// <summary>
        /// Colours of the Standard Colors row in Office colour galleries, keyed by value key and
        /// mapped to their tooltip names. Colour checks this table before any theme or custom rule.
        /// </summary>
        internal static readonly Dictionary<string, string> STD = new Dictionary<string, string>
        {
            {"dark_red","Dark Red"},{"red","Red"},{"orange","Orange"},{"yellow","Yellow"},
            {"light_green","Light Green"},{"green","Green"},{"light_blue","Light Blue"},
            {"blue","Blue"},{"dark_blue","Dark Blue"},{"purple","Purple"}
        };

        /// <summary>Font / table / cell colour — the Color gallery has a Standard Colors row.</summary>
        static string Colour(string v)
        {
            // Checks run in order: standard row, then white, black and gray theme colours, then
            // pink via More Colors, then accent keys. Next comes a seven-character '#' hex code,
            // printed from the original value in upper case. Anything else is quoted as given.
            string k = GradeKit.Key(v);
            string std;
            if (STD.TryGetValue(k, out std)) return "नीचे की Standard Colors line में '" + std + "'";
            if (k == "white") return "Theme Colors में 'White' (सबसे ऊपर-बाएँ)";
            if (k == "black") return "Theme Colors में 'Black'";
            if (k == "gray" || k == "grey") return "Theme Colors में कोई भी Gray (स्लेटी) shade";
            if (k == "pink") return "More Colors… में से Pink (गुलाबी)";
            // Accent keys carry the accent digit at index 6 and any tone after index 8. For a key
            // such as 'accent2_darker_25', k[6] is '2', rest is 'darker_25' and Digits gives '25',
            // so the result names 'Accent 2, Darker 25%'. 'accent4' alone gets no tone.
            if (k.StartsWith("accent") && k.Length >= 7 && char.IsDigit(k[6]))
            {
                string rest = k.Length > 8 ? k.Substring(8) : "";
                string tone = "";
                if (rest.StartsWith("lighter")) tone = ", Lighter " + Digits(rest) + "%";
                else if (rest.StartsWith("darker")) tone = ", Darker " + Digits(rest) + "%";
                return "ऊपर की Theme Colors में 'Accent " + k[6] + tone + "'";
            }
            if (k.StartsWith("#") && k.Length == 7) return "More Colors… → Custom → Hex/RGB में " + v.ToUpperInvariant();
            return "'" + v + "'";
        }

        /// <summary>
        /// Keeps only digit characters, in order: 'lighter_40' → '40'. Returns an empty string when
        /// there are none.
        /// </summary>
        static string Digits(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s) if (char.IsDigit(c)) sb.Append(c);
            return sb.ToString();
        }

        /// <summary>Indent sizes arrive in points; they are shown in inches.</summary>
        internal static string Inch(string pts)
        {
            // Divides points by 72 and prints up to two decimals in invariant culture with an inch
            // mark: '36' → '0.5"', '90' → '1.25"', '72' → '1"'. Text that does not parse as a
            // number is returned unchanged, without a unit.
            double d;
            if (!double.TryParse(pts, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return pts;
            return (d / 72.0).ToString("0.##", CultureInfo.InvariantCulture) + "\"";
        }

        /// <summary>
        /// Upper-cases only the first character and leaves the rest alone, so 'expanded' becomes
        /// 'Expanded'. Null and empty strings pass through.
        /// </summary>
        internal static string Upper1(string s)
        {
            return string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        }

        /// <summary>One Word spec → one Hindi step: the exact ribbon button or dialog to touch.</summary>
        static string WordStep(QuestionSpec s, int ver)
        {
            // The switch below compares against the key k, while the raw value v is what the user
            // sees. para_no of 0 or less means paragraph 1.
            string t = (s.check_type ?? "").Trim();
            string v = (s.value1 ?? "").Trim();
            string k = GradeKit.Key(v);
            string ph = (s.phrase ?? "").Trim();
            int p = s.para_no > 0 ? s.para_no : 1;
            // Tab names follow ver: Layout from 16 (Page Layout below), Design from 15, and the
            // Table Design / Table Layout wording from 16.
            string layout = ver >= 16 ? "Layout" : "Page Layout";
            string design = ver >= 15 ? "Design" : "Page Layout";
            string tdes = ver >= 16 ? "Table Design (पुराने में: Table Tools → Design)" : "Table Tools → Design";
            string tlay = ver >= 16 ? "Table का Layout tab (Table Tools → Layout)" : "Table Tools → Layout";
            const string FONT = "Home → Font group के कोने वाला छोटा तीर ↘ (Font dialog)";
            const string PARA = "Home → Paragraph group के कोने वाला छोटा तीर ↘ (Paragraph dialog)";
            const string BOR = "Home → Paragraph group → Borders (田) के तीर ▾ → 'Borders and Shading…'";
            string link = ver >= 16 ? "Link (Hyperlink)" : "Hyperlink";
            // fx2010 marks versions 14 and up, which have the Text Effects gallery. Below that the
            // code either points to the Font dialog's Effects checkboxes or appends NO2007, which
            // says the option needs Word 2010 or newer.
            bool fx2010 = ver >= 14;
            const string NO2007 = " (Word 2007 में यह option नहीं है — Word 2010 या नया चाहिए)";
            const string TFX = "Home → Font group → Text Effects (चमकता हुआ A) के तीर ▾";
            // There are three ways to place the user. selPhrase drags over the quoted phrase,
            // selPara triple-clicks the whole paragraph, and inPara only puts the cursor in it for
            // paragraph-level settings. sel uses the phrase form when a phrase exists, otherwise
            // the whole paragraph.
            string selPhrase = "पैरा " + p + " में '" + ph + "' को mouse से drag करके select करें";
            string selPara = "पैरा " + p + " पर जल्दी-जल्दी तीन बार click करके पूरा पैरा select करें";
            string inPara = "पैरा " + p + " में कहीं भी click करें";
            string sel = string.IsNullOrEmpty(ph) ? selPara : selPhrase;
            // atEnd is the prefix for inserted objects (symbols, tables, SmartArt, charts,
            // equations, dates): click after the last paragraph and press Enter for a new line
            // first.
            string atEnd = "document के अंत में (आखिरी पैरा के बाद) click करें और Enter दबाकर नई line बनाएँ";
            switch (t)
            {
                // Character formatting types share one template for their _para and _phrase forms;
                // the only difference comes from sel.
                case "bold_para":
                case "bold_phrase": return sel + " → Home → Font group → Bold (B) button।";
                case "italic_para":
                case "italic_phrase": return sel + " → Home → Font group → Italic (I) button।";
                case "underline_para":
                case "underline_phrase": return sel + " → Home → Font group → Underline (U) button (सीधी एक line)।";
                case "strike_para":
                case "strike_phrase": return sel + " → Home → Font group → Strikethrough (abc) button।";
                case "double_strike_para":
                case "double_strike_phrase": return sel + " → " + FONT + " → Effects में 'Double strikethrough' ✓ → OK।";
                case "subscript_phrase": return sel + " → Home → Font group → Subscript (x₂) button।";
                case "superscript_phrase": return sel + " → Home → Font group → Superscript (x²) button।";
                case "all_caps_phrase": return sel + " → " + FONT + " → Effects में 'All caps' ✓ → OK।";
                case "small_caps_phrase": return sel + " → " + FONT + " → Effects में 'Small caps' ✓ → OK।";
                case "hidden_phrase": return sel + " → " + FONT + " → Effects में 'Hidden' ✓ → OK।";
                case "emboss_phrase":
                case "engrave_phrase":
                {
                    // From version 14 these point to Text Effects → 3-D Format → Bevel for an
                    // Emboss- or Engrave-like effect. Older versions use the Font dialog checkbox
                    // of that name.
                    string fx = t == "emboss_phrase" ? "Emboss" : "Engrave";
                    if (!fx2010) return sel + " → " + FONT + " → Effects में '" + fx + "' ✓ → OK।";
                    return sel + " → " + TFX + " → (नीचे) Text Effects… / Format Text Effects → 3-D Format → Bevel में '" + fx + "' जैसा effect।";
                }
                case "underline_style_phrase":
                // Underline styles are labelled through ULN. An unknown key shows the raw value,
                // and the step mentions 'More Underlines…' for styles missing from the list.
                case "underline_style_para": return sel + " → Home → Font group → Underline (U) के बगल वाला तीर ▾ → '" + Name(ULN, k, v) + "' (list में न दिखे तो 'More Underlines…' → Underline style)।";
                case "underline_color_phrase": return sel + " → Underline (U) के तीर ▾ → Underline Color → " + Colour(v) + "।";
                case "color_phrase":
                case "color_para": return sel + " → Home → Font group → Font Color (रंगीन पट्टी वाला A) के तीर ▾ → " + Colour(v) + "।";
                case "highlight_phrase":
                case "highlight_para": return sel + " → Home → Font group → Text Highlight Color (ab✎) के तीर ▾ → '" + Name(HL, k, v) + "'।";
                case "font_size_para":
                case "font_size_phrase": return sel + " → Home → Font group → Font Size box में " + v + " लिखकर Enter दबाएँ (या list से " + v + " चुनें)।";
                case "font_name_para":
                case "font_name_phrase": return sel + " → Home → Font group → Font box में '" + v + "' चुनें।";
                case "shadow_phrase":
                {
                    // Below version 14 there is no shadow gallery, so the step only names Text
                    // Shadow with the NO2007 note.
                    if (!fx2010) return sel + " → Text Shadow" + NO2007 + "।";
                    string[] sh;
                    // SHADOW entries hold gallery group, newer name and older name. Index 1 is
                    // shown from version 16 and index 2 below it. A key not in the table asks for
                    // any shadow.
                    if (SHADOW.TryGetValue(k, out sh))
                        return sel + " → " + TFX + " → Shadow → " + sh[0] + " में '" + (ver >= 16 ? sh[1] : sh[2]) + "'।";
                    return sel + " → " + TFX + " → Shadow → कोई भी shadow।";
                }
                case "outline_phrase":
                    if (!fx2010) return sel + " → " + FONT + " → Effects में 'Outline' ✓ → OK।";
                    // An empty value asks for any outline colour; otherwise Colour renders it.
                    return sel + " → " + TFX + " → Outline → " + (v == "" ? "कोई भी रंग" : Colour(v)) + "।";
                case "glow_phrase":
                {
                    if (!fx2010) return sel + " → Glow" + NO2007 + "।";
                    string accent = "", size = "";
                    // The key is read as colon-separated parts. A part starting 'accent' gives its
                    // seventh character as the accent number, and a part ending 'pt' gives the
                    // size. For a key such as 'accent2:8pt' the step names the Accent 2 column and
                    // the 8 pt line. Missing parts become 'any column' or drop the size.
                    foreach (var part in k.Split(':'))
                    {
                        if (part.StartsWith("accent") && part.Length >= 7) accent = part.Substring(6, 1);
                        else if (part.EndsWith("pt")) size = part.Substring(0, part.Length - 2);
                    }
                    string glow = (accent != "" ? "Accent " + accent + " वाला column" : "कोई भी column") + (size != "" ? " और " + size + " pt वाली line" : "");
                    return sel + " → " + TFX + " → Glow → Glow Variations में " + glow + " (lines ऊपर से नीचे: 5 pt, 8 pt, 11 pt, 18 pt; columns बाएँ से दाएँ: Accent 1 से 6)।";
                }
                case "reflection_phrase":
                    if (!fx2010) return sel + " → Reflection" + NO2007 + "।";
                    // Reflection variations come from REFL; an unknown key asks for any variation
                    // ('कोई भी').
                    return sel + " → " + TFX + " → Reflection → Reflection Variations में '" + Name(REFL, k, "कोई भी") + "'।";
                case "gradient_phrase": return sel + " → Home → Font Color (A) के तीर ▾ → Gradient → कोई भी gradient।";
                case "char_spacing_phrase":
                {
                    string kind, amt;
                    // For a key such as 'expanded_2' this prints Spacing: 'Expanded', By: 2 pt.
                    // The tab is Advanced from version 14 and Character Spacing below.
                    Split2(k, out kind, out amt);
                    return sel + " → " + FONT + " → " + (ver >= 14 ? "Advanced" : "Character Spacing") + " tab → Spacing: '" + Upper1(kind) + "', By: " + amt + " pt → OK।";
                }
                case "char_position_phrase":
                {
                    string kind, amt;
                    Split2(k, out kind, out amt);
                    // Same split as spacing, so a key such as 'raised_3' gives Position: 'Raised',
                    // By: 3 pt.
                    return sel + " → " + FONT + " → " + (ver >= 14 ? "Advanced" : "Character Spacing") + " tab → Position: '" + Upper1(kind) + "', By: " + amt + " pt → OK।";
                }
                case "text_scale_phrase": return sel + " → " + FONT + " → " + (ver >= 14 ? "Advanced" : "Character Spacing") + " tab → Scale: " + v + "% → OK।";
                case "kerning_phrase": return sel + " → " + FONT + " → " + (ver >= 14 ? "Advanced" : "Character Spacing") + " tab → 'Kerning for fonts' ✓ → OK।";
                case "case_para":
                case "case_phrase": return sel + " → Home → Font group → Change Case (Aa) के तीर ▾ → '" + Name(CASEN, k, v) + "'।";
                // Clear formatting always selects the whole paragraph, even when a phrase is
                // given.
                case "clear_formatting_para": return selPara + " → Home → Font group → Clear All Formatting (रबर वाला A) button।";

                case "align_para":
                {
                    // Unknown and empty keys, 'left' included, map to Align Left. 'distribute' and
                    // 'distributed' both map to Distributed.
                    string al = k == "center" ? "Center" : k == "right" ? "Align Right" : k == "justify" ? "Justify"
                              : k == "distribute" || k == "distributed" ? "Distributed" : "Align Left";
                    return inPara + " → Home → Paragraph group → '" + al + "' button।";
                }
                // Values without a dot get '.0' to match the drop-down's entries: '2' → '2.0',
                // while '1.5' stays '1.5'.
                case "line_spacing_para": return inPara + " → Home → Paragraph group → Line and Paragraph Spacing (↕≡) के तीर ▾ → " + (v.Contains(".") ? v : v + ".0") + "।";
                case "para_spacing_multiple": return inPara + " → " + PARA + " → Line spacing: 'Multiple', At: " + v + " → OK।";
                case "line_spacing_exact_para": return inPara + " → " + PARA + " → Indents and Spacing tab → Line spacing: 'Exactly', At: " + v + " pt → OK।";
                case "line_spacing_atleast_para": return inPara + " → " + PARA + " → Indents and Spacing tab → Line spacing: 'At least', At: " + v + " pt → OK।";
                case "space_after_para": return inPara + " → " + layout + " tab → Paragraph group → Spacing 'After' box में " + v + " pt (या Paragraph dialog → Spacing After)।";
                case "space_before_para": return inPara + " → " + layout + " tab → Paragraph group → Spacing 'Before' box में " + v + " pt (या Paragraph dialog → Spacing Before)।";
                case "no_space_between_para": return inPara + " → " + layout + " tab → Paragraph group → Spacing 'Before' और 'After' दोनों 0 pt।";
                // Indent values arrive in points and Inch shows them in inches, e.g. '18' →
                // '0.25"'.
                case "first_line_indent_para": return inPara + " → " + PARA + " → Indentation → Special: 'First line', By: " + Inch(v) + " → OK।";
                case "hanging_indent_para": return inPara + " → " + PARA + " → Indentation → Special: 'Hanging', By: " + Inch(v) + " → OK।";
                case "left_indent_para": return inPara + " → " + layout + " tab → Paragraph group → Indent 'Left' box में " + Inch(v) + " (या Paragraph dialog → Indentation Left)।";
                case "right_indent_para": return inPara + " → " + layout + " tab → Paragraph group → Indent 'Right' box में " + Inch(v) + " (या Paragraph dialog → Indentation Right)।";
                // An empty key accepts any bullet. Otherwise the BUL label is shown, or the raw
                // value when the key is unknown.
                case "bullet_para": return inPara + " → Home → Paragraph group → Bullets (•≡) के तीर ▾ → Bullet Library में " + (k == "" ? "कोई भी bullet" : "'" + Name(BUL, k, v) + "'") + "।";
                // Numbering works the same way with NUM; an empty key accepts any format.
                case "number_list_para": return inPara + " → Home → Paragraph group → Numbering (1≡) के तीर ▾ → Numbering Library में " + (k == "" ? "कोई भी format" : "'" + Name(NUM, k, v) + "' वाला format") + "।";
                case "multilevel_list_para": return inPara + " → Home → Paragraph group → Multilevel List के तीर ▾ → कोई भी list।";
                case "para_numbering_restart": return inPara + " → Numbering के तीर ▾ → 'Set Numbering Value…' → 'Start new list' → OK।";
                // Reached only when ForWord built no paragraph combo, either because no style,
                // width or colour spec was present or because the combo threw. Single edges use
                // the Borders drop-down directly. Shadow and every other key go through Borders
                // and Shading with whole-paragraph selection.
                case "border_para":
                    switch (k)
                    {
                        case "top": return inPara + " → Home → Paragraph group → Borders (田) के तीर ▾ → 'Top Border'।";
                        case "bottom": return inPara + " → Home → Paragraph group → Borders (田) के तीर ▾ → 'Bottom Border'।";
                        case "left": return inPara + " → Home → Paragraph group → Borders (田) के तीर ▾ → 'Left Border'।";
                        case "right": return inPara + " → Home → Paragraph group → Borders (田) के तीर ▾ → 'Right Border'।";
                        case "top_bottom": return inPara + " → Borders (田) के तीर ▾ → पहले 'Top Border', फिर दोबारा तीर ▾ → 'Bottom Border'।";
                        case "shadow": return selPara + " → " + BOR + " → Borders tab → Setting: 'Shadow' → Apply to: 'Paragraph' → OK।";
                        default: return selPara + " → " + BOR + " → Borders tab → Setting: 'Box' → Apply to: 'Paragraph' → OK।";
                    }
                // These three arrive here only when no combo was built; their text refers to the
                // dialog opened by the border_para step.
                case "para_border_style": return "उसी Borders and Shading dialog में (Borders tab) Style की list से '" + Name(LSN, k, v) + "' चुनें, फिर OK।";
                case "para_border_width": return "उसी Borders and Shading dialog में (Borders tab) Width: '" + Name(BW, k, v + " pt") + "' चुनें, फिर OK।";
                case "para_border_color": return "उसी Borders and Shading dialog में (Borders tab) Color ▾ → " + Colour(v) + ", फिर OK।";
                case "shading_para": return selPara + " → Home → Paragraph group → Shading (पेंट की बाल्टी) के तीर ▾ → " + Colour(v) + "।";
                case "heading_para": return inPara + " → Home → Styles group → 'Heading " + v + "' (न दिखे तो Styles gallery का More ▾ तीर)।";
                case "style_para": return inPara + " → Home → Styles group → '" + Name(STYLEN, k, v) + "' (न दिखे तो Styles gallery का More ▾ तीर)।";
                case "paras_sorted": return "जिन पैराओं को क्रम में लगाना है उन्हें select करें → Home → Paragraph group → Sort (A↓Z) → OK।";
                // Value is alignment[_leader][@position].
                case "tab_stop_para":
                {
                    // The key is alignment[_leader][@position]. The '@' part is split off first,
                    // then the text after the first underscore becomes the leader. Example:
                    // 'right_dots@3' → position 3", alignment Right, leader '2 .......'. With no
                    // alignment text the alignment stays Left, and an unknown leader shows as '1
                    // None'.
                    string align = "Left", leader = "", pos = "", rest = k;
                    int at = rest.IndexOf('@');
                    if (at >= 0) { pos = rest.Substring(at + 1); rest = rest.Substring(0, at); }
                    int us = rest.IndexOf('_');
                    if (us > 0) { leader = rest.Substring(us + 1); rest = rest.Substring(0, us); }
                    if (rest != "") align = Upper1(rest);
                    string lead = leader == "dots" ? "2 ......." : leader == "dashes" ? "3 -------" : leader == "line" ? "4 ____" : "1 None";
                    return inPara + " → " + PARA + " → नीचे 'Tabs…' button → Tab stop position: " + (pos != "" ? pos + "\"" : "कोई भी") + ", Alignment: " + align + ", Leader: " + lead + " → Set → OK।";
                }
                // A key starting with 'margin' picks 'In margin'; every other key picks 'Dropped'.
                case "drop_cap_para": return inPara + " → Insert → Text group → Drop Cap → " + (k.StartsWith("margin") ? "'In margin'" : "'Dropped'") + "।";
                case "keep_with_next_para": return inPara + " → " + PARA + " → 'Line and Page Breaks' tab → 'Keep with next' ✓ → OK।";
                case "keep_lines_together_para": return inPara + " → " + PARA + " → 'Line and Page Breaks' tab → 'Keep lines together' ✓ → OK।";
                case "page_break_before_para": return inPara + " → " + PARA + " → 'Line and Page Breaks' tab → 'Page break before' ✓ → OK।";
                case "widow_control_para": return inPara + " → " + PARA + " → 'Line and Page Breaks' tab → 'Widow/Orphan control' ✓ → OK।";

                // The phrase is the text to find and the value is the replacement. KKeys may
                // append key sequences for each.
                case "replace_word": return "Home → Editing group → Replace → Find what: '" + ph + "'" + KKeys(ph) + ", Replace with: '" + v + "'" + KKeys(v) + " → 'Replace All' → OK → Close।";
                // Appends the value after the paragraph's last character with one space in
                // between.
                case "para_contains": return "पैरा " + p + " के आखिरी अक्षर के बाद click करें, एक space दें और टाइप करें: '" + v + "'" + KKeys(v) + "।";
                case "line_break_added": return "पैरा " + p + " में '" + ph + "' के ठीक बाद click करें और Shift + Enter दबाएँ (Line Break — नया पैरा नहीं बनता)।";
                case "word_count_min":
                case "para_count_min": return "प्रश्न में बताया गया text टाइप करें।";
                // A value with letters or digits is typed, anything else comes from the Symbol dialog.
                case "symbol_inserted":
                {
                    // Any letter or digit in the value means it can be typed directly, such as 'A'
                    // or '5'. A value made only of marks such as '→' or '≥' sends the user through
                    // Insert → Symbol.
                    bool typed = false;
                    foreach (char ch in v) if (char.IsLetterOrDigit(ch)) { typed = true; break; }
                    if (typed) return "प्रश्न में बताई गई जगह पर ठीक '" + v + "' टाइप करें।";
                    return atEnd + " → Insert → Symbols group → Symbol → 'More Symbols…' → '" + v + "' ढूँढें (Font: (normal text), Subset: Mathematical Operators / Arrows आदि) → Insert → Close।";
                }

                // Only a 'portrait' key gives Portrait; every other key gives Landscape.
                case "page_orientation": return layout + " tab → Page Setup group → Orientation → '" + (k == "portrait" ? "Portrait" : "Landscape") + "'।";
                case "page_margin": return layout + " tab → Page Setup group → Margins → '" + Name(MARGIN, k, v) + "'।";
                case "margin_top":
                case "margin_bottom":
                case "margin_left":
                case "margin_right":
                {
                    // The side comes from the check type. The value is printed as given with an
                    // inch mark; unlike indents it is not converted from points.
                    string side = t == "margin_top" ? "Top" : t == "margin_bottom" ? "Bottom" : t == "margin_left" ? "Left" : "Right";
                    return layout + " tab → Margins → 'Custom Margins…' → " + side + ": " + v + "\" → OK।";
                }
                case "page_size": return layout + " tab → Page Setup group → Size → '" + Name(SIZE, k, v) + "' (list में न दिखे तो 'More Paper Sizes…' → Paper size)।";
                case "page_columns":
                {
                    // '2' → Two, '3' → Three, 'left' and 'right' pick those presets, and anything
                    // else is shown raw.
                    string cols = k == "2" ? "Two" : k == "3" ? "Three" : k == "left" ? "Left" : k == "right" ? "Right" : v;
                    return layout + " tab → Page Setup group → Columns → '" + cols + "'।";
                }
                case "column_line_between": return layout + " tab → Columns → 'More Columns…' → 'Line between' ✓ → OK।";
                case "page_vertical_align":
                {
                    // Unknown and empty keys default to Top.
                    string va = k == "center" ? "Center" : k == "justify" ? "Justified" : k == "bottom" ? "Bottom" : "Top";
                    return layout + " tab → Page Setup group के कोने वाला छोटा तीर ↘ → 'Layout' tab → Vertical alignment: '" + va + "' → OK।";
                }
                case "page_color": return design + " tab → Page Background group → Page Color → " + Colour(v) + "।";
                // Reached when ForWord built no page combo. 'art', 'shadow' and 'box' are named,
                // and any other key asks for any border.
                case "page_border_added":
                {
                    string pb = design + " tab → Page Background group → Page Borders → 'Page Border' tab → ";
                    if (k == "art") return pb + "नीचे 'Art' की list ▾ से कोई भी design → OK।";
                    if (k == "shadow") return pb + "Setting: 'Shadow' → OK।";
                    if (k == "box") return pb + "Setting: 'Box' → OK।";
                    return pb + "कोई भी border → OK।";
                }
                case "page_border_style": return "उसी Page Borders dialog में ('Page Border' tab) Style की list से '" + Name(LSN, k, v) + "' चुनें, फिर OK।";
                case "page_border_color": return "उसी Page Borders dialog में ('Page Border' tab) Color ▾ → " + Colour(v) + ", फिर OK।";
                // Value is text[|layout].
                case "watermark_added":
                {
                    // Value is text[|layout]: 'DRAFT|diagonal' gives text 'DRAFT' with Layout:
                    // 'Diagonal'. An empty value asks for any preset, and a 'picture' key asks for
                    // a picture watermark. The layout word is compared lower-cased, so 'Diagonal'
                    // also matches.
                    if (v == "") return design + " tab → Page Background group → Watermark → कोई भी watermark।";
                    if (k == "picture") return design + " tab → Watermark → 'Custom Watermark…' → 'Picture watermark' → Select Picture… → OK।";
                    string wm = v, wlay = "";
                    int bar = v.IndexOf('|');
                    if (bar >= 0) { wm = v.Substring(0, bar).Trim(); wlay = v.Substring(bar + 1).Trim().ToLowerInvariant(); }
                    return design + " tab → Page Background group → Watermark → 'Custom Watermark…' → 'Text watermark' चुनें → Text: '" + wm + "'"
                        + (wlay == "diagonal" ? " → Layout: 'Diagonal'" : wlay == "horizontal" ? " → Layout: 'Horizontal'" : "") + " → OK।";
                }
                case "header_contains": return "Insert → Header & Footer group → Header → 'Blank' (या 'Edit Header') → '" + v + "' टाइप करें → 'Close Header and Footer'।";
                case "footer_contains": return "Insert → Header & Footer group → Footer → 'Blank' (या 'Edit Footer') → '" + v + "' टाइप करें → 'Close Header and Footer'।";
                case "header_different_first": return "page के सबसे ऊपर (header वाली जगह) double-click करें → Header & Footer Tools (Design) tab → 'Different First Page' ✓ → Close Header and Footer।";
                case "header_odd_even": return "header वाली जगह double-click करें → Header & Footer Tools (Design) tab → 'Different Odd & Even Pages' ✓ → Close Header and Footer।";
                case "page_number_added":
                {
                    // An empty key accepts any position. Otherwise a key starting 'top' means Top
                    // of Page (anything else Bottom of Page), and the ending picks Plain Number 1,
                    // 3 or 2. Example: 'top_right' → Top of Page, 'Plain Number 3'.
                    if (k == "") return "Insert → Header & Footer group → Page Number → कहीं भी (Top/Bottom of Page) → कोई भी।";
                    string where = k.StartsWith("top") ? "Top of Page" : "Bottom of Page";
                    string plain = k.EndsWith("left") ? "Plain Number 1 (बाएँ)" : k.EndsWith("right") ? "Plain Number 3 (दाएँ)" : "Plain Number 2 (बीच में)";
                    return "Insert → Header & Footer group → Page Number → " + where + " → '" + plain + "' → Close Header and Footer।";
                }
                case "page_number_format": return "Insert → Page Number → 'Format Page Numbers…' → Number format: '" + Name(PFMT, k, v) + "' → OK।";
                case "page_number_start": return "Insert → Page Number → 'Format Page Numbers…' → Page numbering में 'Start at': " + v + " → OK।";
                case "line_numbers_on":
                {
                    // 'restart_page' and 'restart_section' pick the restart options; anything else
                    // is Continuous.
                    string ln = k == "restart_page" ? "Restart Each Page" : k == "restart_section" ? "Restart Each Section" : "Continuous";
                    return layout + " tab → Page Setup group → Line Numbers → '" + ln + "'।";
                }
                case "hyphenation_on": return layout + " tab → Page Setup group → Hyphenation → 'Automatic' (उसके आगे ✓ आ जाए)।";
                case "section_break_added": return "आखिरी पैरा के अंत में click करें → " + layout + " tab → Breaks → Section Breaks में '" + Name(SECT, k, v) + "'।";
                case "page_break_added": return "आखिरी पैरा के अंत में click करें → Insert → Pages group → 'Page Break' (या " + layout + " → Breaks → Page)।";
                case "column_break_added": return "जहाँ से नया column चाहिए वहाँ click करें → " + layout + " tab → Breaks → 'Column'।";

                // Value is rows x columns.
                case "table_added":
                {
                    // The key is rows x columns: '3x4' gives Number of columns 4 and Number of
                    // rows 3, in the dialog's own order. Without an 'x' after the first character,
                    // rows stays empty and any table is accepted.
                    string rows = "", cols = "";
                    int x = k.IndexOf('x');
                    if (x > 0) { rows = k.Substring(0, x); cols = k.Substring(x + 1); }
                    if (rows == "") return atEnd + " → Insert → Table → कोई भी Table।";
                    return atEnd + " → Insert → Table → 'Insert Table…' → Number of columns: " + cols + ", Number of rows: " + rows + " → OK।";
                }
                // Only the text before '|' is shown as the style name; an empty value accepts any
                // style.
                case "table_style_applied": return "Table के अंदर click करें → " + tdes + " → Table Styles में " + (v == "" ? "कोई भी style" : "'" + v.Split('|')[0] + "'") + "।";
                case "table_border_added":
                {
                    // Unknown keys default to All Borders.
                    string tb = k == "none" ? "No Border" : k == "outside" ? "Outside Borders" : k == "inside" ? "Inside Borders" : "All Borders";
                    return "पूरी Table select करें (Table के ऊपर-बाएँ कोने वाले ✥ निशान पर click) → " + tdes + " → Borders के तीर ▾ → '" + tb + "'।";
                }
                case "table_shading_added":
                {
                    int row;
                    // A phrase that parses as a row number from 1 to 10 names that row with the
                    // ORD ordinal (1 → पहली). Anything else just says 'cells'.
                    string cells = int.TryParse(ph, out row) && row > 0 && row < ORD.Length ? ORD[row] + " row की सभी cells" : "cells";
                    return "Table की " + cells + " select करें → " + tdes + " → Shading (बाल्टी) के तीर ▾ → " + Colour(v) + "।";
                }
                // Only a 'row1' key names the first row; anything else asks the user to select the
                // cells to join.
                case "table_merged_cells": return (k == "row1" ? "Table की पहली row की सभी cells" : "जिन cells को जोड़ना है उन्हें") + " select करें → " + tlay + " → Merge group → 'Merge Cells'।";
                case "table_align":
                {
                    string ta = k == "center" ? "Center" : k == "right" ? "Right" : "Left";
                    return "Table के अंदर click करें → " + tlay + " → Table group → Properties → 'Table' tab → Alignment: '" + ta + "' → OK।";
                }
                case "table_header_repeat": return "Table की पहली row में click करें → " + tlay + " → Data group → 'Repeat Header Rows'।";
                case "table_cell_align":
                {
                    string ca;
                    // 'center' alone means Align Center. Otherwise the key is vertical_horizontal,
                    // e.g. 'top_left' → 'Align Top Left', 'bottom_right' → 'Align Bottom Right'.
                    if (k == "center") ca = "Align Center";
                    else
                    {
                        int us = k.IndexOf('_');
                        string vert = us > 0 ? k.Substring(0, us) : "center";
                        string horz = us > 0 ? k.Substring(us + 1) : "center";
                        ca = "Align " + Upper1(vert) + " " + Upper1(horz);
                    }
                    return "पूरी Table select करें (ऊपर-बाएँ कोने वाले ✥ निशान पर click) → " + tlay + " → Alignment group → '" + ca + "' (9 buttons में से)।";
                }
                case "table_autofit":
                {
                    // 'contents' and 'fixed' pick those AutoFit options; anything else is AutoFit
                    // Window.
                    string af = k == "contents" ? "AutoFit Contents" : k == "fixed" ? "Fixed Column Width" : "AutoFit Window";
                    return "Table के अंदर click करें → " + tlay + " → Cell Size group → AutoFit → '" + af + "'।";
                }

                case "picture_added": return "Insert → Illustrations group → Pictures / Online Pictures (पुराने में Picture / Clip Art) → कोई भी picture डालें।";
                case "picture_wrap_set": return "Picture पर click करें → Picture Tools Format → Wrap Text → प्रश्न में बताया गया option।";
                case "picture_border_added": return "Picture पर click करें → Picture Tools Format → Picture Border → " + (v == "" ? "कोई भी रंग" : Colour(v)) + "।";
                case "shape_added": return "Insert → Illustrations group → Shapes → '" + Name(SHAPE, k, v == "" ? "कोई भी shape" : v) + "' → page पर mouse से drag करके बनाएँ।";
                case "textbox_added": return "Insert → Text group → Text Box → 'Draw Text Box' (या 'Simple Text Box') → box के अंदर '" + v + "' टाइप करें।";
                case "wordart_added": return "पहले document में कहीं खाली जगह click करें (कोई text select न रहे) → Insert → Text group → WordArt → कोई भी style → box का text हटाकर '" + v + "' टाइप करें।";
                case "smartart_added": return atEnd + " → Insert → Illustrations group → SmartArt → कोई भी graphic → OK।";
                case "chart_added": return atEnd + " → Insert → Illustrations group → Chart → कोई भी chart → OK (खुली Excel window बंद कर दें)।";
                case "equation_added": return atEnd + " → Insert → Symbols group → Equation (π) के तीर ▾ → कोई भी equation।";
                case "hyperlink_added": return selPhrase + " → Insert → Links group → " + link + " → Address में " + (v == "" ? "कोई भी website" : v.Contains("://") ? v : "www." + v.Replace("www.", "")) + " → OK।";
                case "footnote_added": return "पैरा " + p + " के आखिरी अक्षर के बाद click करें → References → Footnotes group → 'Insert Footnote' → नीचे '" + v + "' टाइप करें।";
                case "endnote_added": return "पैरा " + p + " के आखिरी अक्षर के बाद click करें → References → Footnotes group → 'Insert Endnote' → '" + v + "' टाइप करें।";
                // With a phrase the phrase is selected; without one the cursor is just placed in
                // the paragraph.
                case "comment_added": return (ph != "" ? selPhrase : inPara) + " → Review → Comments group → 'New Comment' → '" + v + "' टाइप करें।";
                case "toc_added": return "document के शुरू में click करें → References → Table of Contents → 'Automatic Table 1'।";
                case "bookmark_added": return selPhrase + " → Insert → Links group → Bookmark → Bookmark name: '" + v + "' → Add।";
                case "track_changes_on": return "Review → Tracking group → Track Changes (button दबा हुआ / रंगीन दिखे)।";
                case "date_field_added": return atEnd + " → Insert → Text group → 'Date & Time' → कोई भी format → 'Update automatically' ✓ → OK।";

                // WordStepPlus returns null for types it also does not handle, and ForWord turns
                // that into Fallback.
                default: return WordStepPlus(s, ver);
            }
        }

        /// <summary>Splits "kind_amount" (e.g. "expanded_2") at the first underscore.</summary>
        static void Split2(string key, out string kind, out string amt)
        {
            // Without an underscore, or with one only at index 0, the whole key is the kind and
            // the amount is empty.
            int i = key.IndexOf('_');
            kind = i > 0 ? key.Substring(0, i) : key;
            amt = i > 0 ? key.Substring(i + 1) : "";
        }

        /// <summary>
        /// Dollar signs are removed and letters upper-cased, so 'B7', '$B$7' and 'b7' all parse to
        /// column B, row 7. Returns false when there are no leading letters or the remainder is not
        /// a number, e.g. for 'B' or '7B'.
        /// </summary>
        static bool ParseCell(string cell, out string col, out int row)
        {
            cell = (cell ?? "").Trim().Replace("$", "").ToUpperInvariant();
            var sb = new StringBuilder();
            int i = 0;
            while (i < cell.Length && char.IsLetter(cell[i])) sb.Append(cell[i++]);
            col = sb.ToString();
            return int.TryParse(cell.Substring(i), out row) && col.Length > 0;
        }

        /// <summary>Formula cells of one column share a step; from row 13 on every row
        /// gets its own.</summary>
        static string GroupKey(string ph)
        {
            // Only the first address of a range counts. 'D5' and 'D5:D10' both give 'D#data' and
            // share one CellCalc, while 'D13' gives 'D#13' and 'D14' gives 'D#14', each separate.
            // A phrase that is not an address is grouped by its upper-cased text.
            string col; int row;
            if (!ParseCell((ph ?? "").Split(':')[0], out col, out row)) return (ph ?? "").ToUpperInvariant();
            return col + (row >= 13 ? "#" + row : "#data");
        }

        /// <summary>
        /// Highlight palette labels. Several keys share a label (green and bright_green; cyan and
        /// turquoise; gray, gray25 and gray_25), and dark_green is shown as the palette's 'Green'.
        /// </summary>
        internal static readonly Dictionary<string, string> HL = new Dictionary<string, string>
        {
            {"yellow","Yellow"},{"bright_green","Bright Green"},{"green","Bright Green"},
            {"turquoise","Turquoise"},{"cyan","Turquoise"},{"pink","Pink"},{"blue","Blue"},
            {"red","Red"},{"dark_blue","Dark Blue"},{"teal","Teal"},{"dark_green","Green"},
            {"violet","Violet"},{"dark_red","Dark Red"},{"dark_yellow","Dark Yellow"},
            {"gray25","Gray-25%"},{"gray_25","Gray-25%"},{"gray","Gray-25%"},
            {"gray50","Gray-50%"},{"gray_50","Gray-50%"},{"black","Black"}
        };

        /// <summary>
        /// Underline gallery labels, some with Hindi hints. 'dash'/'dashed' and
        /// 'words'/'words_only' are aliases.
        /// </summary>
        internal static readonly Dictionary<string, string> ULN = new Dictionary<string, string>
        {
            {"single","Single (पहली line)"},{"double","Double (दोहरी line)"},{"thick","Thick (मोटी line)"},
            {"dotted","Dotted (बिंदीदार)"},{"dash","Dash (डैश वाली)"},{"dashed","Dash (डैश वाली)"},
            {"dot_dash","Dot-Dash"},{"dot_dot_dash","Dot-Dot-Dash"},{"wavy","Wave (लहरदार)"},
            {"words","Words only"},{"words_only","Words only"},
            {"dash_long","Long Dash"},{"wavy_double","Double Wave"},{"wavy_heavy","Heavy Wave"}
        };

        /// <summary>
        /// Line-style descriptions shared by paragraph, page and table border steps.
        /// </summary>
        internal static readonly Dictionary<string, string> LSN = new Dictionary<string, string>
        {
            {"single","सीधी एक line"},{"double","दोहरी line (Double)"},{"dotted","बिंदीदार (Dotted)"},
            {"dashed","डैश वाली (Dashed)"},{"thin_thick","पतली-मोटी (Thin-Thick)"},
            {"thick_thin","मोटी-पतली (Thick-Thin)"},{"wavy","लहरदार (Wavy)"},
            {"triple","तिहरी (Triple)"},{"dot_dash","Dot-Dash"}
        };

        /// <summary>The Width box is in points but speaks fractions — 0.25/0.5/0.75/… .</summary>
        internal static readonly Dictionary<string, string> BW = new Dictionary<string, string>
        {
            {"0.25","¼ pt"},{"0.5","½ pt"},{"0.75","¾ pt"},{"1","1 pt"},{"1.5","1½ pt"},
            {"2.25","2¼ pt"},{"3","3 pt"},{"4.5","4½ pt"},{"6","6 pt"}
        };

        /// <summary>
        /// Bullet Library entries, keyed by shape name, shown with the symbol and a Hindi
        /// description.
        /// </summary>
        internal static readonly Dictionary<string, string> BUL = new Dictionary<string, string>
        {
            {"filled_round","● (भरा गोल)"},{"hollow_round","o (खाली गोल)"},{"square","▪ (चौकोर)"},
            {"diamond","❖ (चार हीरे)"},{"arrow","➢ (तीर)"},{"check","✓ (सही का निशान)"}
        };

        /// <summary>
        /// Numbering Library formats, shown as the first three numbers of each style.
        /// </summary>
        internal static readonly Dictionary<string, string> NUM = new Dictionary<string, string>
        {
            {"arabic_dot","1.  2.  3."},{"arabic_paren","1)  2)  3)"},{"upper_roman_dot","I.  II.  III."},
            {"lower_roman_dot","i.  ii.  iii."},{"upper_alpha_dot","A.  B.  C."},
            {"lower_alpha_dot","a.  b.  c."},{"lower_alpha_paren","a)  b)  c)"},
            {"upper_alpha_paren","A)  B)  C)"}
        };

        /// <summary>
        /// Change Case menu entries, spelled the way the menu writes them.
        /// </summary>
        internal static readonly Dictionary<string, string> CASEN = new Dictionary<string, string>
        {
            {"upper","UPPERCASE"},{"lower","lowercase"},{"title","Capitalize Each Word"},
            {"sentence","Sentence case."},{"toggle","tOGGLE cASE"}
        };

        /// <summary>
        /// Style gallery names for style_para; unknown keys show the raw value.
        /// </summary>
        internal static readonly Dictionary<string, string> STYLEN = new Dictionary<string, string>
        {
            {"title","Title"},{"subtitle","Subtitle"},{"quote","Quote"},{"intense_quote","Intense Quote"},
            {"no_spacing","No Spacing"},{"normal","Normal"},{"list_paragraph","List Paragraph"},
            {"heading1","Heading 1"},{"heading2","Heading 2"},{"heading3","Heading 3"}
        };

        /// <summary>Gallery group, newer variation name, older variation name.</summary>
        internal static readonly Dictionary<string, string[]> SHADOW = new Dictionary<string, string[]>
        {
            {"outer_bottom_right",new[]{"Outer","Offset: Bottom Right","Offset Diagonal Bottom Right"}},
            {"outer_bottom",new[]{"Outer","Offset: Bottom","Offset Bottom"}},
            {"outer_bottom_left",new[]{"Outer","Offset: Bottom Left","Offset Diagonal Bottom Left"}},
            {"outer_right",new[]{"Outer","Offset: Right","Offset Right"}},
            {"outer_left",new[]{"Outer","Offset: Left","Offset Left"}},
            {"outer_top_right",new[]{"Outer","Offset: Top Right","Offset Diagonal Top Right"}},
            {"outer_top",new[]{"Outer","Offset: Top","Offset Top"}},
            {"outer_top_left",new[]{"Outer","Offset: Top Left","Offset Diagonal Top Left"}},
            {"outer_center",new[]{"Outer","Offset: Center","Offset Center"}},
            {"inner_top_left",new[]{"Inner","Inside: Top Left","Inside Diagonal Top Left"}},
            {"inner_center",new[]{"Inner","Inside: Center","Inside Center"}}
        };

        /// <summary>Reflection Variations gallery titles.</summary>
        internal static readonly Dictionary<string, string> REFL = new Dictionary<string, string>
        {
            {"tight_touching","Tight Reflection, touching"},{"half_touching","Half Reflection, touching"},
            {"full_touching","Full Reflection, touching"},{"tight_4pt","Tight Reflection, 4 pt offset"},
            {"half_4pt","Half Reflection, 4 pt offset"},{"full_4pt","Full Reflection, 4 pt offset"},
            {"tight_8pt","Tight Reflection, 8 pt offset"},{"half_8pt","Half Reflection, 8 pt offset"},
            {"full_8pt","Full Reflection, 8 pt offset"}
        };

        /// <summary>
        /// Margins presets for Word page_margin.
        /// </summary>
        internal static readonly Dictionary<string, string> MARGIN = new Dictionary<string, string>
        {
            {"normal","Normal"},{"narrow","Narrow"},{"moderate","Moderate"},{"wide","Wide"},
            {"mirrored","Mirrored"},{"office2003","Office 2003 Default"}
        };

        /// <summary>
        /// Paper sizes, used by both Word page_size and Excel sheet_paper_size.
        /// </summary>
        internal static readonly Dictionary<string, string> SIZE = new Dictionary<string, string>
        {
            {"letter","Letter"},{"a4","A4"},{"legal","Legal"},{"a5","A5"},{"a3","A3"},
            {"b5","B5"},{"executive","Executive"}
        };

        /// <summary>
        /// Page number formats as shown in the Number format list.
        /// </summary>
        internal static readonly Dictionary<string, string> PFMT = new Dictionary<string, string>
        {
            {"upper_roman","I, II, III, ..."},{"lower_roman","i, ii, iii, ..."},
            {"upper_letter","A, B, C, ..."},{"lower_letter","a, b, c, ..."},{"arabic","1, 2, 3, ..."}
        };

        /// <summary>
        /// Section break types under Breaks.
        /// </summary>
        internal static readonly Dictionary<string, string> SECT = new Dictionary<string, string>
        {
            {"next_page","Next Page"},{"continuous","Continuous"},{"even_page","Even Page"},
            {"odd_page","Odd Page"}
        };

        /// <summary>
        /// Shapes gallery names. shape_added falls back to the raw value, or to 'any shape' when
        /// the value is empty.
        /// </summary>
        internal static readonly Dictionary<string, string> SHAPE = new Dictionary<string, string>
        {
            {"smiley","Smiley Face"},{"heart","Heart"},{"sun","Sun"},{"moon","Moon"},
            {"star5","5-Point Star"},{"octagon","Octagon"},{"right_arrow","Right Arrow"},
            {"can","Can (Cylinder)"},{"cube","Cube"},{"lightning","Lightning Bolt"},
            {"cloud","Cloud"},{"hexagon","Hexagon"},{"pentagon","Regular Pentagon"},
            {"oval","Oval"},{"diamond","Diamond"},{"rectangle","Rectangle"},
            {"triangle","Isosceles Triangle"}
        };

        /// <summary>
        /// Hindi ordinals indexed by row number. Index 0 is a placeholder, because
        /// table_shading_added only accepts rows 1 to 10.
        /// </summary>
        static readonly string[] ORD =
        {
            "", "पहली", "दूसरी", "तीसरी", "चौथी", "पाँचवीं", "छठी", "सातवीं", "आठवीं", "नौवीं", "दसवीं"
        };

        /// <summary>
        /// Insert → Charts paths for chart_type keys; an unknown key falls back to a generic 'chart
        /// named in the question'.
        /// </summary>
        internal static readonly Dictionary<string, string> CHART = new Dictionary<string, string>
        {
            {"column","Column → कोई भी Column chart"},{"column_clustered","Column → 2-D 'Clustered Column'"},
            {"column_stacked","Column → 2-D 'Stacked Column'"},{"column_stacked100","Column → '100% Stacked Column'"},
            {"3d_column_clustered","Column → '3-D Clustered Column'"},{"3d_column","Column → '3-D Column'"},
            {"bar","Bar → कोई भी Bar chart"},{"bar_clustered","Bar → 2-D 'Clustered Bar'"},
            {"bar_stacked","Bar → 2-D 'Stacked Bar'"},{"bar_stacked100","Bar → '100% Stacked Bar'"},
            {"3d_bar_clustered","Bar → '3-D Clustered Bar'"},{"line","Line → कोई भी Line chart"},
            {"line_simple","Line → 2-D 'Line' (पहला)"},{"line_markers","Line → 'Line with Markers'"},
            {"line_stacked","Line → 'Stacked Line'"},{"3d_line","Line → '3-D Line'"},
            {"pie","Pie → कोई भी Pie chart"},{"pie_simple","Pie → 2-D 'Pie' (पहला)"},
            {"pie_exploded","Pie → 'Exploded Pie'"},{"3d_pie","Pie → '3-D Pie'"},
            {"doughnut","Pie → 'Doughnut'"},{"area","Area → कोई भी Area chart"},
            {"scatter","Scatter → कोई भी"},{"radar","Radar → कोई भी"}
        };

        /// <summary>
        /// Number Format box labels, checked only after the specific cases in cell_number_format.
        /// </summary>
        internal static readonly Dictionary<string, string> NFMT = new Dictionary<string, string>
        {
            {"general","General"},{"number","Number"},{"number_0dp","Number (फिर Decrease Decimal से 0 decimal)"},
            {"number_2dp","Number (2 decimal वाला)"},{"currency","Currency"},{"accounting","Accounting"},
            {"short_date","Short Date"},{"long_date","Long Date"},{"date","Short Date"},{"time","Time"},
            {"percent","Percentage"},{"percent_0dp","Percentage (0 decimal)"},{"percent_2dp","Percentage (2 decimal)"},
            {"fraction","Fraction"},{"scientific","Scientific"},{"text","Text"}
        };

        /// <summary>
        /// Pattern Style names in the Format Cells Fill tab, for cell_fill_pattern.
        /// </summary>
        internal static readonly Dictionary<string, string> PATN = new Dictionary<string, string>
        {
            {"gray75","75% Gray"},{"gray50","50% Gray"},{"gray25","25% Gray"},{"gray12","12.5% Gray"},
            {"gray6","6.25% Gray"},{"horizontal","Horizontal Stripe"},{"vertical","Vertical Stripe"},
            {"down","Reverse Diagonal Stripe"},{"up","Diagonal Stripe"},{"checker","Diagonal Crosshatch"},
            {"grid","Thin Horizontal Crosshatch"}
        };

        /// <summary>
        /// Function names of three letters or fewer that IsColumnRef must not read as column
        /// letters. Lookup ignores case, so 'sum' and 'SUM' are both functions.
        /// </summary>
        static readonly HashSet<string> SHORT_FUNCS = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "IF","OR","AND","NOT","SUM","MAX","MIN","INT","MOD","ABS","LEN","MID","DAY","NOW","LN",
            "PI","N","T","LOG","EXP","ODD"
        };

        /// <summary>
        /// Matches upper-case ranges with one- or two-letter columns and captures start column,
        /// start row, end column and end row: 'B5:D12' → B, 5, D, 12.
        /// </summary>
        static readonly Regex RxRange = new Regex(@"\b([A-Z]{1,2})(\d+):([A-Z]{1,2})(\d+)\b");
        /// <summary>
        /// Matches a bracketed chain of single column letters joined by + - * /, such as '(B - C)'
        /// or '(B+C*D)'. Group 1 is the first letter and group 2 the remaining operator-letter
        /// pairs.
        /// </summary>
        static readonly Regex RxOpCols = new Regex(@"\(\s*([A-Z])((?:\s*[-+*/]\s*[A-Z])+)\s*\)");
        /// <summary>
        /// Matches a list such as 'B, C and D' and captures the three column letters.
        /// </summary>
        static readonly Regex RxListCols = new Regex(@"\b([A-Z]),\s*([A-Z])\s+and\s+([A-Z])\b");

        /// <summary>Accumulates what must be done in one formula cell (prose specs and the
        /// exact-answer lines may be split over several specs).</summary>
        sealed class CellCalc
        {
            /// <summary>
            /// Column of the first address that parsed; later columns added to the same group are
            /// ignored.
            /// </summary>
            public string Col;
            /// <summary>
            /// The extreme start values let the first parsed row set both bounds. They stay
            /// unchanged when no address parsed, and CalcStep and RowExample test MinRow against
            /// int.MaxValue for that case.
            /// </summary>
            public int MinRow = int.MaxValue, MaxRow = int.MinValue;
            /// <summary>
            /// Functions are stored upper-cased in first-seen order without repeats; Ops and Cols
            /// follow the same rule.
            /// </summary>
            public readonly List<string> Funcs = new List<string>();
            public readonly List<string> Ops = new List<string>();
            public readonly List<string> Cols = new List<string>();
            /// <summary>
            /// Exact is the literal formula to show; once set, it takes precedence over every other
            /// hint in CalcStep.
            /// </summary>
            public string Exact;
            /// <summary>
            /// Expected-answer lines such as 'D5 = 120', built from numeric cell_value and
            /// cell_display specs.
            /// </summary>
            public readonly List<string> Values = new List<string>();
            /// <summary>
            /// Each ':'-separated part that parses widens the row span. 'D5:D10' gives Col D and
            /// rows 5–10; a later 'D12' in the same group widens MaxRow to 12.
            /// </summary>
            public void Add(string addr)
            {
                foreach (var part in (addr ?? "").Split(':'))
                {
                    string c; int r;
                    if (!ParseCell(part, out c, out r)) continue;
                    if (Col == null) Col = c;
                    if (r < MinRow) MinRow = r;
                    if (r > MaxRow) MaxRow = r;
                }
            }
        }

        /// <summary>One step per spec.  cell_formula* specs are merged into one step per
        /// cell group; cell_value / cell_display entries of hyperlinked cells only supply
        /// the link's display text, other non-numeric ones each get their own step.</summary>
        static List<string> ExcelSteps(List<QuestionSpec> specs, int ver)
        {
            // Three preliminary passes prepare shared data: hyperlink cells and their display
            // text, the first '=' solution and first other solution, and the question wording. The
            // main pass then fills order, a mix of ready strings and CellCalc groups, which is
            // rendered and de-duplicated at the end.
            var steps = new List<string>();
            // Hyperlinked cells - their value is the link's display text.
            var feeding = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var f in specs)
                if ((f.check_type ?? "").Trim() == "cell_hyperlink_added")
                    feeding.Add((f.phrase ?? "").Trim());
            // Display text per hyperlinked cell. When several value specs name the same cell the
            // last one wins, and ExcelStep shows it as Text to display.
            var display = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var f in specs)
            {
                var t = (f.check_type ?? "").Trim();
                var ph = (f.phrase ?? "").Trim();
                if ((t == "cell_value" || t == "cell_display") && feeding.Contains(ph))
                    display[ph] = (f.value1 ?? "").Trim();
            }
            var byCell = new Dictionary<string, CellCalc>(StringComparer.OrdinalIgnoreCase);
            var order = new List<object>();          // CellCalc or prebuilt step (string)
            string exactStep = null, badStep = null;
            // exactStep is the first solution beginning with '=', and badStep the first non-empty
            // solution that does not; later solutions of either kind are ignored.
            foreach (var s in specs)
            {
                var sol = (s.solution ?? "").Trim();
                if (sol == "") continue;
                if (sol.StartsWith("=", StringComparison.Ordinal)) { if (exactStep == null) exactStep = sol; }
                else if (badStep == null) badStep = sol;
            }
            string docText = "";
            // The first non-empty text not starting with '(combo' is taken as the question
            // wording. CalcStep matches its patterns against it, and it stays empty when no spec
            // has such text.
            foreach (var s in specs)
            {
                string t = (s.text ?? "").Trim();
                if (t != "" && !t.StartsWith("(combo")) { docText = t; break; }   // full case wording
            }
            foreach (var s in specs)
            {
                var type = (s.check_type ?? "").Trim();
                var ph = (s.phrase ?? "").Trim();
                var value = (s.value1 ?? "").Trim();
                switch (type)
                {
                    case "cell_value":
                    case "cell_display":
                    case "cell_formula":
                    case "cell_formula_func":
                    case "cell_formula_exact":
                    {
                        // Value specs of hyperlinked cells have already fed display and produce no
                        // step of their own.
                        if ((type == "cell_value" || type == "cell_display") && feeding.Contains(ph)) break;
                        double dummy;
                        // Non-numeric expected values become a 'click the cell and type' step at
                        // this point in the order. Numeric ones join the formula group as expected
                        // answers.
                        bool isNum = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out dummy);
                        if ((type == "cell_value" || type == "cell_display") && !isNum)
                        {
                            order.Add("Cell " + ph.ToUpperInvariant() + " में click करके '" + value + "' टाइप करें और Enter दबाएँ।");
                            break;
                        }
                        // A group is created and placed in order the first time its key appears,
                        // which fixes its step position at that spec.
                        string ckey = GroupKey(ph);
                        CellCalc c;
                        if (!byCell.TryGetValue(ckey, out c))
                        {
                            c = new CellCalc();
                            byCell[ckey] = c;
                            order.Add(c);
                        }
                        c.Add(ph);
                        // Every group touched here receives the first '=' solution; a
                        // cell_formula_exact spec then overwrites it with its own value.
                        if (exactStep != null) c.Exact = exactStep;
                        if (type == "cell_formula_func")
                        {
                            if (!c.Funcs.Contains(value.ToUpperInvariant())) c.Funcs.Add(value.ToUpperInvariant());
                        }
                        else if (type == "cell_formula")
                        {
                            // A cell_formula value is sorted three ways. Operators other than '='
                            // go to Ops. A column run goes to Cols letter by letter ('AB' adds A
                            // and B). Any other non-empty text is treated as a function name.
                            if (IsOperator(value))
                            {
                                if (value != "=" && !c.Ops.Contains(value)) c.Ops.Add(value);
                            }
                            else if (IsColumnRef(value))
                            {
                                var surface = value.ToUpperInvariant();
                                for (int i = 0; i < surface.Length; i++)
                                    if (!c.Cols.Contains(surface[i].ToString())) c.Cols.Add(surface[i].ToString());
                            }
                            else if (value != "" && !c.Funcs.Contains(value.ToUpperInvariant()))
                                c.Funcs.Add(value.ToUpperInvariant());
                        }
                        else if (type == "cell_formula_exact") c.Exact = value;
                        else
                        {
                            // Numeric cell_value/cell_display specs record an answer line such as
                            // 'D5 = 120'; identical lines are kept once.
                            var line = ph.ToUpperInvariant() + " = " + value;
                            if (!c.Values.Contains(line)) c.Values.Add(line);
                        }
                        break;
                    }
                    default:
                        string step;
                        // Every other Excel check type goes through ExcelStep, and a throw or
                        // empty result gives Fallback, as on the Word side.
                        try { step = ExcelStep(s, ver, display); } catch { step = null; }
                        if (string.IsNullOrEmpty(step)) step = Fallback;
                        order.Add(step);
                        break;
                }
            }
            foreach (var o in order)
            {
                // Groups are rendered only now, after every spec has contributed to them;
                // identical rendered steps are kept once.
                var step = o as string ?? CalcStep((CellCalc)o, docText);
                if (!steps.Contains(step)) steps.Add(step);
            }
            // The '=' solution gets a step of its own only when no formula group exists to carry
            // it.
            if (exactStep != null && byCell.Count == 0)
                steps.Add("यह formula लिखें: " + exactStep + " → Enter।");
            // The first non-formula solution comes last, under 'सही तरीका' (correct method).
            if (badStep != null) steps.Add("सही तरीका: " + badStep);
            return steps;
        }

        /// <summary>cell_formula value is a function name (SUM, IF, …), an operator, or a
        /// run of column letters (A, AB, ABC) — short function names never count as columns.</summary>
        internal static bool IsColumnRef(string v)
        {
            // One to three letters A–Z that are not in SHORT_FUNCS count as a column run: 'B' and
            // 'ABC' are true, while 'SUM', 'B2', '' and 'ABCD' are false.
            string k = (v ?? "").Trim().ToUpperInvariant();
            if (k.Length == 0 || k.Length > 3 || SHORT_FUNCS.Contains(k)) return false;
            foreach (char c in k) if (c < 'A' || c > 'Z') return false;
            return true;
        }

        /// <summary>
        /// '=' counts as an operator so a cell_formula spec holding it is recognised, but
        /// ExcelSteps never stores it in Ops.
        /// </summary>
        static bool IsOperator(string v)
        {
            return v == "+" || v == "-" || v == "*" || v == "/" || v == "=" || v == "^" || v == "&";
        }

        /// <summary>The range in the question text that contains the cell and is written
        /// nearest to a mention of it, or null.</summary>
        static string NearRange(string qtext, string cell)
        {
            // Returns null for empty input or when the cell is not mentioned as a whole word.
            if (string.IsNullOrEmpty(qtext) || string.IsNullOrEmpty(cell)) return null;
            var mine = Regex.Matches(qtext, @"\b" + cell + @"\b");
            if (mine.Count == 0) return null;
            string col; int row;
            ParseCell(cell, out col, out row);
            string best = null;
            int bestDist = int.MaxValue;
            // A range qualifies only if it contains the cell: columns are compared as strings of
            // equal length, rows inclusively. Among qualifying ranges the one whose start is
            // nearest any mention of the cell wins. Example: 'B14' fits 'A1:C20', while 'AA1:AB20'
            // is skipped for its two-letter columns.
            foreach (Match rm in RxRange.Matches(qtext))
            {
                string c1 = rm.Groups[1].Value, c2 = rm.Groups[3].Value;
                int r1 = int.Parse(rm.Groups[2].Value), r2 = int.Parse(rm.Groups[4].Value);
                if (string.Compare(c1, col, StringComparison.Ordinal) > 0 ||
                    string.Compare(col, c2, StringComparison.Ordinal) > 0 || r1 > row || row > r2 ||
                    c1.Length != col.Length) continue;
                foreach (Match m in mine)
                {
                    int dist = Math.Abs(m.Index - rm.Index);
                    if (dist < bestDist) { bestDist = dist; best = rm.Value; }
                }
            }
            return best;
        }

        /// <summary>Concrete formula for the first row of a filled range, built from the
        /// column pattern the question text uses ("(B - C)" or "B, C and D"), or null.</summary>
        static string RowExample(string qtext, CellCalc c)
        {
            // Returns null without question text or without a parsed row. Every example is written
            // for MinRow, the first row of the fill range, and the fill handle copies it down.
            if (string.IsNullOrEmpty(qtext) || c.MinRow == int.MaxValue) return null;
            string r = c.MinRow.ToString(CultureInfo.InvariantCulture);
            var km = RxOpCols.Match(qtext);
            // An operator chain with no functions gives a plain formula: '(B - C)' at row 5 →
            // '=B5-C5', '(B + C * D)' → '=B5+C5*D5'.
            if (km.Success && c.Funcs.Count == 0)
            {
                var sb = new StringBuilder("=").Append(km.Groups[1].Value).Append(r);
                foreach (Match m in Regex.Matches(km.Groups[2].Value, @"([-+*/])\s*([A-Z])"))
                    sb.Append(m.Groups[1].Value).Append(m.Groups[2].Value).Append(r);
                return sb.ToString();
            }
            var lm = RxListCols.Match(qtext);
            // With a function, a column list gives a span from first to last letter: 'B, C and D'
            // with SUM at row 5 → '=SUM(B5:D5)'. Without a list, a chain such as '(B + C + D)'
            // gives the same span from its first and last letters. Other cases return null.
            if (c.Funcs.Count > 0)
            {
                string fn = c.Funcs[0];
                if (lm.Success)
                    return "=" + fn + "(" + lm.Groups[1].Value + r + ":" + lm.Groups[3].Value + r + ")";
                if (km.Success)
                {
                    var mm = Regex.Matches(km.Value, @"[A-Z]");
                    if (mm.Count >= 2)
                        return "=" + fn + "(" + mm[0].Value + r + ":" + mm[mm.Count - 1].Value + r + ")";
                }
                return null;
            }
            // A list with an operator repeats the first operator between the three columns: 'B, C
            // and D' with '+' at row 5 → '=B5+C5+D5'.
            if (lm.Success && c.Ops.Count > 0)
                return "=" + lm.Groups[1].Value + r + c.Ops[0] + lm.Groups[2].Value + r +
                       c.Ops[0] + lm.Groups[3].Value + r;
            return null;
        }

        static string CalcStep(CellCalc c, string qtext)
        {
            string col = c.Col ?? "";
            // range is true only when more than one row was seen. The formula then goes in the
            // first cell and the fill handle carries it to the last. With no parsed row, firstCell
            // is just the column letter or empty.
            bool range = c.MinRow != int.MaxValue && c.MaxRow > c.MinRow;
            string firstCell = col + (c.MinRow == int.MaxValue ? "" : c.MinRow.ToString(CultureInfo.InvariantCulture));
            string lastCell = range ? col + c.MaxRow.ToString(CultureInfo.InvariantCulture) : "";
            string example = null;
            try
            {
                // A range uses only the column-pattern example. A single cell instead looks for a
                // nearby range or the 'subtract the total of … from the total of …' wording.
                if (range) example = RowExample(qtext, c);
                else
                {
                    var diffWords = Regex.Match(qtext ?? "",
                        @"subtract the total of ([A-Z]{1,2}\d+:[A-Z]{1,2}\d+) from the total of ([A-Z]{1,2}\d+:[A-Z]{1,2}\d+)",
                        RegexOptions.IgnoreCase);
                    string near = NearRange(qtext, firstCell);
                    if (diffWords.Success && c.Funcs.Count == 1 && c.Funcs[0] == "SUM" &&
                        c.Ops.Count == 1 && c.Ops[0] == "-")
                    {
                        // The second captured range is the one subtracted from: 'subtract the
                        // total of B5:B10 from the total of C5:C10' → '=SUM(C5:C10)-SUM(B5:B10)'.
                        // Clearing near stops the branches below from replacing it.
                        example = "=SUM(" + diffWords.Groups[2].Value + ")-SUM(" + diffWords.Groups[1].Value + ")";
                        near = null;                 // the question's own wording wins
                    }
                    // A nearby range with one function gives, for example, '=SUM(B5:B14)'. Two
                    // functions joined by one operator both use the same range, e.g. MAX, MIN and
                    // '-' → '=MAX(B5:B14)-MIN(B5:B14)'.
                    if (near != null && c.Funcs.Count == 1 && c.Ops.Count == 0)
                        example = "=" + c.Funcs[0] + "(" + near + ")";
                    else if (near != null && c.Funcs.Count == 2 && c.Ops.Count == 1 &&
                             qtext.IndexOf(c.Funcs[0] + " - " + c.Funcs[1], StringComparison.OrdinalIgnoreCase) >= 0)
                        example = "=" + c.Funcs[0] + "(" + near + ")" + c.Ops[0] + c.Funcs[1] + "(" + near + ")";
                    else if (near != null && c.Funcs.Count == 2 && c.Ops.Count == 1)
                        example = "=" + c.Funcs[0] + "(" + near + ")" + c.Ops[0] + c.Funcs[1] + "(" + near + ")";
                }
            }
            catch { example = null; }
            var sb = new StringBuilder();
            sb.Append("Cell " + firstCell + " में click करें और ");
            // Instruction precedence: the exact formula first, then the example, then a
            // columns-only hint, then functions with operators, functions alone, operators alone,
            // and finally a generic 'write the formula' line. An exact value without a leading '='
            // gets one.
            if (!string.IsNullOrEmpty(c.Exact)) sb.Append("यह formula लिखें: " + (c.Exact.StartsWith("=") ? c.Exact : "=" + c.Exact));
            else if (example != null) sb.Append("formula लिखें: " + example);
            else if (c.Cols.Count > 0 && c.Funcs.Count == 0 && c.Ops.Count == 0)
            {
                var cells = new List<string>();
                // Each column letter is paired with the first row: Cols B and C at row 5 → 'B5,
                // C5'.
                foreach (var q in c.Cols) cells.Add(q + (c.MinRow == int.MaxValue ? "" : c.MinRow.ToString(CultureInfo.InvariantCulture)));
                sb.Append("= से शुरू करके ऐसा formula लिखें जिसमें " + string.Join(", ", cells.ToArray()) + " cells का प्रयोग हो (प्रश्न में बताई गणना के अनुसार)");
            }
            else if (c.Funcs.Count > 0 && c.Ops.Count > 0)
                sb.Append("एक ही formula में " + string.Join(", ", c.Funcs.ToArray()) + " और '" + string.Join("', '", c.Ops.ToArray()) + "' का प्रयोग करें, जैसे ="
                          + c.Funcs[0] + "(…)" + c.Ops[0] + (c.Funcs.Count > 1 ? c.Funcs[1] : c.Funcs[0]) + "(…) — कोष्ठक में प्रश्न में बताए cells");
            else if (c.Funcs.Count > 0) sb.Append("=" + c.Funcs[0] + "(…) formula लिखें — कोष्ठक में प्रश्न में बताए गए cells");
            else if (c.Ops.Count > 0) sb.Append("= से शुरू करके प्रश्न में बताए cells को '" + string.Join("', '", c.Ops.ToArray()) + "' से जोड़ने वाला formula लिखें");
            else sb.Append("प्रश्न के हिसाब से formula (= से शुरू) लिखें");
            sb.Append(" → Enter।");
            // For ranges the user selects the first cell and drags the Fill Handle to the last,
            // e.g. from D5 to D10.
            if (range) sb.Append(" फिर " + firstCell + " को select करके उसके नीचे-दाएँ कोने के छोटे ■ (Fill Handle) को " + lastCell + " तक drag करें।");
            if (c.Values.Count > 0)
            {
                sb.Append("\n   सही उत्तर: ");
                // At most four expected answers are listed on an indented second line, separated
                // by a comma and two spaces, with ' …' when more exist.
                int n = Math.Min(c.Values.Count, 4);
                for (int i = 0; i < n; i++)
                {
                    if (i > 0) sb.Append(",  ");
                    sb.Append(c.Values[i]);
                }
                if (c.Values.Count > n) sb.Append(" …");
            }
            return sb.ToString();
        }

        /// <summary>One Excel spec → one HINDI step: the exact Format Cells tab
        /// or ribbon button to touch.</summary>
        static string ExcelStep(QuestionSpec s, int ver, Dictionary<string, string> display)
        {
            // As in WordStep, the switch compares the key k while the raw value v is displayed.
            // display holds Text to display entries for hyperlinked cells, built by ExcelSteps.
            string t = (s.check_type ?? "").Trim();
            string v = (s.value1 ?? "").Trim();
            string k = GradeKit.Key(v);
            string ph = (s.phrase ?? "").Trim();
            const string FC = "Home → Font group के कोने वाला छोटा तीर ↘ (Format Cells)";
            const string AL = "Home → Alignment group के कोने वाला छोटा तीर ↘ (Format Cells → Alignment tab)";
            // The selection wording follows the phrase. No phrase means 'select cells', a range
            // with ':' means drag from first to last cell, and anything else means click that one
            // cell.
            string target = ph == "" ? "cells select करें"
                          : ph.Contains(":") ? ph + " को select करें (पहले cell से आखिरी cell तक drag)"
                          : "Cell " + ph + " पर click करें";
            // From version 15 chart elements are added through Add Chart Element; below that
            // through the Chart Tools Layout tab.
            string chartActs = ver >= 15
                ? "Chart पर click → Chart Tools Design (नए में: Chart Design) → Add Chart Element"
                : "Chart पर click → Chart Tools → Layout tab";
            switch (t)
            {
                case "cell_bold": return target + " → Home → Font group → Bold (B)।";
                case "cell_italic": return target + " → Home → Font group → Italic (I)।";
                case "cell_underline": return target + " → Home → Font group → Underline (U)।";
                case "cell_underline_double": return target + " → Home → Font group → Underline (U) के तीर ▾ → 'Double Underline'।";
                case "cell_underline_style":
                    // Unknown keys default to the Single underline.
                    string ust = k == "double" ? "Double" : k == "single_accounting" ? "Single Accounting"
                        : k == "double_accounting" ? "Double Accounting" : "Single";
                    return target + " → " + FC + " → Font tab → Underline: '" + ust + "' → OK।";
                case "cell_strike": return target + " → " + FC + " → Font tab → Effects में 'Strikethrough' ✓ → OK।";
                case "cell_superscript": return target + " → " + FC + " → Font tab → Effects में 'Superscript' ✓ → OK।";
                case "cell_subscript": return target + " → " + FC + " → Font tab → Effects में 'Subscript' ✓ → OK।";
                case "cell_font_name": return target + " → Home → Font box (Calibri वाला) में '" + v + "' चुनें।";
                case "font_size_cell": return target + " → Home → Font Size box (11 वाला) में " + v + " लिखकर Enter (या list से चुनें)।";
                case "cell_font_color": return target + " → Home → Font group → Font Color (A) के तीर ▾ → " + Colour(v) + "।";
                case "cell_fill": return target + " → Home → Font group → Fill Color (पेंट की बाल्टी) के तीर ▾ → " + Colour(v) + "।";
                case "cell_fill_pattern": return target + " → " + FC + " → Fill tab → Pattern Style ▾ → '" + Name(PATN, k, v) + "' → OK।";
                case "cell_style": return target + " → Home → Styles group → Cell Styles → '" + v + "'।";
                case "cell_border":
                case "cell_border_edge":
                    // cell_border maps 'thick' to thick_box, 'all' to all and everything else to
                    // outside. cell_border_edge uses its key directly as the edge. The thick box
                    // label changes at version 16, and unmatched edges ask for the border named in
                    // the question.
                    string edge = t == "cell_border" ? (k == "thick" ? "thick_box" : k == "all" ? "all" : "outside") : k;
                    string bdr;
                    switch (edge)
                    {
                        case "all": bdr = "All Borders"; break;
                        case "outside": bdr = "Outside Borders"; break;
                        case "thick_box": bdr = ver >= 16 ? "Thick Outside Borders" : "Thick Box Border"; break;
                        case "bottom": bdr = "Bottom Border"; break;
                        case "top": bdr = "Top Border"; break;
                        case "left": bdr = "Left Border"; break;
                        case "right": bdr = "Right Border"; break;
                        case "none": bdr = "No Border"; break;
                        case "bottom_double": bdr = "Bottom Double Border"; break;
                        case "thick_bottom": bdr = "Thick Bottom Border"; break;
                        case "top_bottom": bdr = "Top and Bottom Border"; break;
                        case "top_thick_bottom": bdr = "Top and Thick Bottom Border"; break;
                        case "top_double_bottom": bdr = "Top and Double Bottom Border"; break;
                        default: bdr = "प्रश्न में बताया गया border"; break;
                    }
                    return target + " → Home → Font group → Borders (田) के तीर ▾ → '" + bdr + "'।";
                case "cell_border_all": return target + " → Home → Borders (田) के तीर ▾ → 'All Borders'।";
                case "cell_border_style":
                    // Unknown keys show the raw value as the line style. Choosing Presets →
                    // Outline then applies it to the selection's outer edge.
                    string bst = k == "dashed" ? "डैश वाली line" : k == "dotted" ? "बिंदीदार line" :
                                 k == "double" ? "दोहरी line (Double)" : k == "thick" ? "सबसे मोटी line" :
                                 k == "medium" ? "बीच की मोटी line" : k == "hair" ? "सबसे पतली बिंदीदार line" : v;
                    return target + " → " + FC + " → Border tab → Line Style में '" + bst + "' → Presets में 'Outline' → OK।";
                case "cell_border_color":
                    return target + " → " + FC + " → Border tab → Color ▾ → " + Colour(v) + " → Presets में 'Outline' → OK।";
                case "cell_number_format":
                    // Specific checks run before NFMT, so 'percent_2dp' gets the Percent Style
                    // plus Increase Decimal instruction and not NFMT's label. 'percent' also
                    // matches a raw '%'.
                    if (k == "comma") return target + " → Home → Number group → Comma Style ( , ) button।";
                    if (k == "percent" || v == "%") return target + " → Home → Number group → Percent Style ( % ) button।";
                    if (k == "accounting") return target + " → Home → Number group → Accounting Number Format (₹/$ वाला) button।";
                    if (k == "percent_2dp") return target + " → Home → Number group → Percent Style ( % ), फिर Increase Decimal दो बार (या Format Cells → Number → Percentage, Decimal places 2)।";
                    // Value "0.00" names a Number format (2 decimal places), not a decimal count.
                    if (v == "0.00") return target + " → Home → Number group → Number Format box ▾ → 'Number' (2 decimal)।";
                    // The '0.00' and '₹' checks compare the raw value rather than the key.
                    if (v == "₹") return target + " → Home → Number Format box ▾ → 'Currency' (₹ symbol)।";
                    string fmt;
                    if (NFMT.TryGetValue(k, out fmt)) return target + " → Home → Number group → Number Format box (General वाला) ▾ → '" + fmt + "'।";
                    return target + " → Home → Number group → Number Format box ▾ → 'More Number Formats…' → प्रश्न में बताया गया format।";
                case "cell_decimals": return target + " → Home → Number group → Increase / Decrease Decimal button से " + v + " decimal तक (या Format Cells → Number → Decimal places: " + v + ")।";
                case "cell_currency": return target + " → Home → Number Format box ▾ → 'Currency'" + (v != "" ? " (" + v + " symbol)" : "") + "।";
                case "cell_percent": return target + " → Home → Number group → Percent Style ( % )।";
                case "cell_date_format": return target + " → Home → Number Format box ▾ → '" + (k.StartsWith("long") ? "Long Date" : "Short Date") + "'।";

                case "cell_align":
                    // Common horizontal alignments use ribbon buttons; the rarer ones open the
                    // Alignment tab. Any unknown key asks for 'General'.
                    switch (k)
                    {
                        case "center": return target + " → Home → Alignment group → Center button।";
                        case "right": return target + " → Home → Alignment group → Align Right button।";
                        case "left": return target + " → Home → Alignment group → Align Left button।";
                        case "center_selection": return target + " → " + AL + " → Horizontal: 'Center Across Selection' → OK।";
                        case "justify": return target + " → " + AL + " → Horizontal: 'Justify' → OK।";
                        case "fill": return target + " → " + AL + " → Horizontal: 'Fill' → OK।";
                        case "distributed": return target + " → " + AL + " → Horizontal: 'Distributed (Indent)' → OK।";
                        default: return target + " → " + AL + " → Horizontal: 'General' → OK।";
                    }
                case "cell_valign":
                    // Top and Bottom have buttons; justify and distributed need the dialog, and
                    // anything else is Middle Align.
                    switch (k)
                    {
                        case "top": return target + " → Home → Alignment group → Top Align button।";
                        case "bottom": return target + " → Home → Alignment group → Bottom Align button।";
                        case "justify": return target + " → " + AL + " → Vertical: 'Justify' → OK।";
                        case "distributed": return target + " → " + AL + " → Vertical: 'Distributed' → OK।";
                        default: return target + " → Home → Alignment group → Middle Align button।";
                    }
                case "cell_wrap": return target + " → Home → Alignment group → Wrap Text।";
                case "cell_shrink": return target + " → " + AL + " → Text control में 'Shrink to fit' ✓ → OK।";
                case "cell_indent":
                    // Non-numeric, zero or negative values become a single press; '3' asks for
                    // three presses of Increase Indent.
                    int ind; if (!int.TryParse(v, out ind) || ind < 1) ind = 1;
                    return target + " → Home → Alignment group → Increase Indent button " + ind + " बार दबाएँ।";
                case "cell_orientation":
                    // Known keys, and the raw angles '45' and '-45', map to Orientation menu
                    // entries. Any other value, such as '30', is typed as Degrees in the Alignment
                    // tab.
                    string ort = k == "vertical" ? "Vertical Text" : (k == "90" || k == "up") ? "Rotate Text Up"
                               : (k == "_90" || k == "down") ? "Rotate Text Down" : v == "45" ? "Angle Counterclockwise"
                               : v == "-45" ? "Angle Clockwise" : null;
                    if (ort != null)
                        return target + " → Home → Alignment group → Orientation (ab↗) के तीर ▾ → '" + ort + "'।";
                    return target + " → " + AL + " → Orientation में Degrees: " + v + " → OK।";

                case "merge_center": return target + " → Home → Alignment group → 'Merge & Center' button।";
                case "merge_cells":
                case "cell_merge_across": return target + " → Home → Alignment group → 'Merge & Center' के तीर ▾ → 'Merge Cells'।";
                case "merge_across": return target + " → Home → Alignment group → 'Merge & Center' के तीर ▾ → 'Merge Across'।";
                case "unmerge": return target + " → Home → Alignment group → 'Merge & Center' के तीर ▾ → 'Unmerge Cells'।";

                case "cell_comment_added":
                    // From version 16 the step also mentions Notes → New Note as an alternative
                    // route.
                    return target + " → " + (ver >= 16 ? "Review → 'New Comment' (नए Office में: Review → Notes → 'New Note')" : "Review → Comments group → 'New Comment'") + " → box में " + (v == "" ? "कुछ भी" : "'" + v + "'") + " टाइप करें → बाहर किसी cell पर click।";
                case "cell_hyperlink_added":
                    string text;
                    // text stays null when the cell has no display entry, and the Text to display
                    // part is then left out.
                    display.TryGetValue(ph, out text);
                    string dialogRow, dest;
                    if (v.Contains("@"))
                    {
                        dialogRow = "बाईं ओर 'E-mail Address' चुनें → E-mail address"; dest = v;
                    }
                    else if (System.Text.RegularExpressions.Regex.IsMatch(v, @"^[A-Za-z]{1,2}\d+$"))
                    {
                        dialogRow = "बाईं ओर 'Place in This Document' चुनें → cell reference"; dest = v;
                    }
                    else
                    {
                        dialogRow = "Address";
                        dest = v == "" ? "कोई भी website" : (v.StartsWith("www.") || v.Contains("://")) ? v : "www." + v;
                    }
                    return target + " → Insert → Links group → " + (ver >= 16 ? "Link (Hyperlink)" : "Hyperlink")
                        + (text != null ? " → 'Text to display': '" + text + "'" : "")
                        + " → " + dialogRow + ": " + dest + " → OK।";
                case "cell_locked": return target + " → " + FC + " → Protection tab → 'Locked' ✓ → OK, फिर Review → Protect Sheet → OK।";
                case "cell_unlocked": return target + " → " + FC + " → Protection tab → 'Locked' का ✓ हटाएँ → OK।";
                case "cell_autofit": return target + " → Home → Cells group → Format → 'AutoFit Column Width'।";

                case "conditional_format_added":
                case "cell_conditional_format": return target + " → Home → Styles group → Conditional Formatting → कोई भी rule।";
                case "cell_data_bar": return target + " → Home → Conditional Formatting → Data Bars → कोई भी।";
                case "cell_color_scale": return target + " → Home → Conditional Formatting → Color Scales → कोई भी।";
                case "cell_icon_set": return target + " → Home → Conditional Formatting → Icon Sets → कोई भी।";
                case "cf_rule": return target + " → Home → Styles group → Conditional Formatting → " + CfPath(v) + "।";
                case "cell_validation": return target + " → Data → Data Tools group → Data Validation → Settings tab → प्रश्न में बताई गई शर्त → OK।";
                case "sort_by": return target + " → Data → Sort & Filter group → " + (k.StartsWith("desc") ? "'Sort Z to A' (बड़ा से छोटा)" : "'Sort A to Z' (छोटा से बड़ा)") + "।";
                // Any other value is the cell address to freeze on.
                case "freeze_panes":
                    // 'top_row' and 'first_column' use the menu shortcuts, and empty or 'any'
                    // accepts any option. Any other value is taken as the cell to freeze at, shown
                    // upper-cased.
                    if (k == "top_row") return "View → Window group → Freeze Panes → 'Freeze Top Row'।";
                    if (k == "first_column") return "View → Window group → Freeze Panes → 'Freeze First Column'।";
                    if (v == "" || k == "any") return "View → Window group → Freeze Panes → कोई भी।";
                    return "Cell " + v.ToUpperInvariant() + " पर click करें → View → Window group → Freeze Panes → 'Freeze Panes' (इस cell के ऊपर की rows और बाएँ के columns रुक जाएँगे)।";

                case "sheet_name": return "नीचे 'Sheet1' tab पर double-click करें → '" + v + "' टाइप करें → Enter।";
                case "sheet_tab_color": return "Home → Cells group → Format → Tab Color → " + Colour(v) + "।";
                case "sheet_added": return "नीचे sheet tabs के पास वाले ⊕ (New Sheet / Insert Worksheet) button पर click करें।";
                case "sheet_hidden": return "Home → Cells group → Format → Hide & Unhide → 'Hide Sheet'।";
                case "gridlines_off": return "View → Show group में 'Gridlines' का ✓ हटाएँ।";
                case "headings_off": return "View → Show group में 'Headings' का ✓ हटाएँ।";
                case "sheet_zoom": return "View → Zoom group → Zoom → Custom: " + v + "% → OK।";

                case "sheet_orientation": return "Page Layout → Page Setup group → Orientation → '" + (k == "landscape" ? "Landscape" : "Portrait") + "'।";
                case "sheet_paper_size": return "Page Layout → Page Setup group → Size → '" + Name(SIZE, k, v) + "' (न दिखे तो 'More Paper Sizes…')।";
                case "sheet_margins":
                    // The normal, wide and narrow presets are shown with a capital first letter;
                    // any other value goes into all four Custom Margins boxes.
                    if (k == "normal" || k == "wide" || k == "narrow")
                        return "Page Layout → Page Setup group → Margins → '" + char.ToUpperInvariant(k[0]) + k.Substring(1) + "'।";
                    return "Page Layout → Margins → 'Custom Margins…' → Top, Bottom, Left, Right चारों में " + v + " → OK।";
                // Unknown keys default to Horizontally; 'both' ticks both boxes.
                case "center_on_page": string how = k == "vertical" ? "'Vertically' ✓" : k == "both" ? "'Horizontally' और 'Vertically' दोनों ✓" : "'Horizontally' ✓"; return "Page Layout → Margins → 'Custom Margins…' → नीचे 'Center on page' में " + how + " → OK।";
                case "fit_to_page":
                    // 'columns' fits width only, 'rows' fits height only, and anything else fits
                    // both to one page.
                    if (k == "columns") return "Page Layout → Scale to Fit group → Width: '1 page' (Height: Automatic)।";
                    if (k == "rows") return "Page Layout → Scale to Fit group → Height: '1 page' (Width: Automatic)।";
                    return "Page Layout → Scale to Fit group → Width: '1 page' और Height: '1 page'।";
                case "print_area_set": return (v == "" ? "प्रश्न में बताए cells" : v) + " select करें → Page Layout → Page Setup group → Print Area → 'Set Print Area'।";
                case "print_titles_set": return "Page Layout → Page Setup group → Print Titles → 'Rows to repeat at top' में " + (v == "" ? "row" : v) + " → OK।";
                case "print_gridlines": return "Page Layout → Sheet Options group → Gridlines के नीचे 'Print' ✓।";
                case "sheet_header_footer":
                    // Value is [header|footer:][left|center|right:]text.
                    string which = "", section = "";
                    string code = v;
                    // The value is split into at most three parts, so colons inside the text
                    // survive. 'footer:right:Page 1' → Footer, Right section, text 'Page 1'.
                    // 'header:Time: 10:30' → Header, any section, text 'Time: 10:30'.
                    // Header/footer matches in any case, section words only in lower case, and no
                    // prefix means Header.
                    var hparts = v.Split(new[] { ':' }, 3);
                    int hi = 0;
                    if (hparts.Length > 1 && (hparts[0].Equals("header", StringComparison.OrdinalIgnoreCase) ||
                                              hparts[0].Equals("footer", StringComparison.OrdinalIgnoreCase)))
                    { which = hparts[0].ToLowerInvariant(); hi = 1; }
                    if (hparts.Length > hi + 1 && (hparts[hi] == "left" || hparts[hi] == "center" || hparts[hi] == "right"))
                    { section = hparts[hi]; hi++; }
                    code = string.Join(":", hparts, hi, hparts.Length - hi);
                    string where = which == "footer" ? "Footer" : "Header";
                    string sect = section == "left" ? "Left section" : section == "right" ? "Right section" : section == "center" ? "Center section" : "किसी भी section";
                    return "Page Layout → Page Setup group के कोने वाला छोटा तीर ↘ → 'Header/Footer' tab → 'Custom " + where + "…' → " + sect + " में '" + code + "' टाइप करें → OK → OK (View Normal ही रहे)।";
                case "autofilter_added": return "Data के किसी cell (जैसे A3) पर click करें → Data → Sort & Filter group → 'Filter'।";
                case "filter_applied": return "Heading के Filter तीर ▾ पर click करें → प्रश्न में बताई गई value ✓ रखें → OK।";

                case "chart_added": return "Chart वाला data select करें → Insert → Charts group → कोई भी chart।";
                case "chart_type": return "Chart वाला data select करें → Insert → Charts group → " + Name(CHART, k, "प्रश्न में बताया गया chart") + "।";
                case "chart_title_set": return chartActs + " → Chart Title → 'Above Chart' → title box में '" + v + "' टाइप करें।";
                case "chart_legend":
                    string lg = k == "none" ? "None" : k == "bottom" ? "Bottom" : k == "top" ? "Top" : k == "left" ? "Left" : k == "right" ? "Right" : "कोई भी";
                    return chartActs + " → Legend → '" + lg + "'" + (ver < 15 && lg != "None" ? " (Show Legend at " + lg + ")" : "") + "।";
                case "chart_data_labels": return chartActs + " → Data Labels → कोई भी (जैसे 'Outside End' / 'Show')।";
                case "chart_axis_title":
                    string ax = k == "category" ? "Primary Horizontal" : k == "value" ? "Primary Vertical" : "Primary Horizontal और Primary Vertical दोनों";
                    return chartActs + " → Axis Titles → " + ax + "।";
                case "chart_moved_sheet": return "Chart पर click → Chart Tools Design → 'Move Chart' → 'New sheet' → OK।";

                // Value is name[=range].
                case "named_range_added":
                    // 'Sales=B2:B10' → select B2:B10 and name it 'Sales'. Without '=' after the
                    // first character the whole value is the name.
                    string rname = v, rrange = "";
                    int eq = v.IndexOf('=');
                    if (eq > 0) { rname = v.Substring(0, eq).Trim(); rrange = v.Substring(eq + 1).Trim(); }
                    return (rrange != "" ? rrange + " select करें" : "cells select करें") + " → formula bar के बाईं ओर वाले Name Box में '" + rname + "' टाइप करें → Enter।";
                case "sort_applied": return "Data → Sort & Filter group → 'Sort A to Z'।";
                case "data_validation_added": return (v == "" ? "cells" : v) + " select करें → Data → Data Validation → शर्त चुनें → OK।";
                case "subtotal_added": return "Data → Outline group → Subtotal → OK (या SUBTOTAL formula)।";
                case "pivot_added": return "Data के किसी cell पर click करें → Insert → Tables group → PivotTable → OK।";
                case "table_format_added": return "Data (जैसे A3:H11) select करें → Home → Styles group → Format as Table → " + (v == "" ? "कोई भी style" : "'Table Style " + v + "'") + " → 'My table has headers' ✓ → OK।";
                case "table_total_row": return "Table के अंदर click → Table Tools Design (नए में: Table Design) → 'Total Row' ✓।";

                case "sheet_protected": return "Review → Changes group → 'Protect Sheet' → OK (password न डालें)।";
                case "workbook_protected": return "Review → Changes group → 'Protect Workbook' (Structure) → OK (password न डालें)।";

                // The phrase is a row number / a column letter.
                case "row_height": return "बाईं ओर row number " + ph + " पर click करें → Home → Cells group → Format → 'Row Height…' → " + v + " → OK।";
                // Column letters are upper-cased for display, while row numbers are shown as
                // given.
                case "column_width": return "ऊपर column अक्षर " + ph.ToUpperInvariant() + " पर click करें → Home → Cells group → Format → 'Column Width…' → " + v + " → OK।";
                case "row_hidden": return "row number " + ph + " पर click करें → Home → Cells → Format → Hide & Unhide → 'Hide Rows'।";
                case "column_hidden": return "column अक्षर " + ph.ToUpperInvariant() + " पर click करें → Home → Cells → Format → Hide & Unhide → 'Hide Columns'।";
                case "row_autofit": return "row number " + ph + " पर click करें → Home → Cells → Format → 'AutoFit Row Height'।";
                case "column_autofit": return "column अक्षर " + ph.ToUpperInvariant() + " पर click करें → Home → Cells → Format → 'AutoFit Column Width'।";

                default: return ExcelStepPlus(s, ver);
            }
        }

        static string CfPath(string v)
        {
            // Value is rule[:n1[:n2]]. The rule goes through GradeKit.Key while the numbers are
            // only trimmed. 'between:10:20' → 'Between…' with 10 and 20. Top/bottom rules without
            // a number default to 10, and unknown rules accept any rule.
            var parts = (v ?? "").Split(':');
            string rule = GradeKit.Key(parts[0]);
            string nums = parts.Length > 1 ? parts[1].Trim() : "";
            string nums2 = parts.Length > 2 ? parts[2].Trim() : "";
            switch (rule)
            {
                case "greater": return "Highlight Cells Rules → 'Greater Than…' → " + nums + " → OK";
                case "less": return "Highlight Cells Rules → 'Less Than…' → " + nums + " → OK";
                case "between": return "Highlight Cells Rules → 'Between…' → " + nums + " और " + nums2 + " → OK";
                case "equal": return "Highlight Cells Rules → 'Equal To…' → " + nums + " → OK";
                case "text": return "Highlight Cells Rules → 'Text that Contains…' → " + nums + " → OK";
                case "duplicate": return "Highlight Cells Rules → 'Duplicate Values…' → 'Duplicate' → OK";
                case "unique": return "Highlight Cells Rules → 'Duplicate Values…' → 'Unique' → OK";
                case "greater_equal": return "New Rule… → 'Format only cells that contain' → greater than or equal to " + nums + " → Format… → OK";
                case "less_equal": return "New Rule… → 'Format only cells that contain' → less than or equal to " + nums + " → Format… → OK";
                case "not_equal": return "New Rule… → 'Format only cells that contain' → not equal to " + nums + " → Format… → OK";
                case "not_between": return "New Rule… → 'Format only cells that contain' → not between " + nums + " और " + nums2 + " → OK";
                case "top": return "Top/Bottom Rules → 'Top 10 Items…' → " + (nums == "" ? "10" : nums) + " → OK";
                case "bottom": return "Top/Bottom Rules → 'Bottom 10 Items…' → " + (nums == "" ? "10" : nums) + " → OK";
                case "top_percent": return "Top/Bottom Rules → 'Top 10%…' → " + (nums == "" ? "10" : nums) + " → OK";
                case "bottom_percent": return "Top/Bottom Rules → 'Bottom 10%…' → " + (nums == "" ? "10" : nums) + " → OK";
                case "above_average": return "Top/Bottom Rules → 'Above Average…' → OK";
                case "below_average": return "Top/Bottom Rules → 'Below Average…' → OK";
                case "data_bar": return "Data Bars → कोई भी";
                case "color_scale": return "Color Scales → कोई भी";
                case "color_scale_2": return "Color Scales → कोई भी 2-color scale";
                case "color_scale_3": return "Color Scales → कोई भी 3-color scale";
                case "icon_set": return "Icon Sets → कोई भी";
                case "blanks": return "New Rule… → 'Format only cells that contain' → Blanks → Format… → OK";
                default: return "कोई भी rule";
            }
        }

        // ============================================================
        //  Steps for the remaining check types, kept short and
        //  ribbon-specific.
        // ============================================================

        static string KKeys(string hindi)
        {
            // Returns an empty string unless DynamicGrader.KrutiDoc is set and KrutiWord.HasDeva
            // accepts the text. Otherwise it appends, in brackets, the key sequence
            // KrutiUnicode.FromUnicode gives for the trimmed text. Any exception also yields an
            // empty string, so the step text is still produced.
            try
            {
                if (!DynamicGrader.KrutiDoc || !KrutiWord.HasDeva(hindi)) return "";
                return " (Krutidev keys: " + KrutiUnicode.FromUnicode(hindi.Trim()) + ")";
            }
            catch { return ""; }
        }

        /// <summary>A bare number is inches; values with their own unit stay as they are.</summary>
        static string LenTxt(string v)
        {
            // '1.5' → '1.5"'. A value that GradePlus.HasUnit accepts is returned trimmed but
            // otherwise as is.
            v = (v ?? "").Trim();
            return GradePlus.HasUnit(v) ? v : v + "\"";
        }

        /// <summary>One ribbon step per item of a formatting spec list, for table cells
        /// or for text / shapes.</summary>
        static string SpecSteps(string v, string tdes, string tlay, bool table)
        {
            // Each item from GradePlus.Spec carries Base (the property), Val and Not (removal),
            // and becomes one instruction; the instructions are joined with ', फिर ' (', then').
            // table chooses the Cell Size boxes of tlay for height and width, otherwise the Format
            // tab's Size group. An unknown base is echoed as 'base value'.
            var parts = new System.Collections.Generic.List<string>();
            foreach (var it in GradePlus.Spec(v))
            {
                string val = it.Val, b = it.Base, step;
                switch (b)
                {
                    case "bold": step = it.Not ? "Bold (B) दबाकर हटाएँ" : "Home → Bold (B)"; break;
                    case "italic": step = it.Not ? "Italic (I) दबाकर हटाएँ" : "Home → Italic (I)"; break;
                    case "underline": step = it.Not ? "Underline (U) दबाकर हटाएँ" : "Home → Underline (U)"; break;
                    case "strike":
                    case "strikethrough": step = "Home → Strikethrough (abc)"; break;
                    case "color":
                    // With Not set, colour goes back to 'Automatic'; otherwise Colour renders the
                    // named colour.
                    case "font_color": step = it.Not ? "Font Color (A) के तीर ▾ → 'Automatic'" : "Home → Font Color (A) के तीर ▾ → " + Colour(val); break;
                    case "size":
                    case "font_size": step = "Home → Font Size box में " + val; break;
                    case "font":
                    case "font_name": step = "Home → Font box में '" + val + "'"; break;
                    case "highlight": step = it.Not ? "Highlight के तीर ▾ → 'No Color'" : "Home → Text Highlight Color के तीर ▾ → '" + Name(HL, GradeKit.Key(val), val) + "'"; break;
                    case "shade":
                    case "shading": step = it.Not ? tdes + " → Shading (बाल्टी) के तीर ▾ → 'No Color'" : tdes + " → Shading (बाल्टी) के तीर ▾ → " + Colour(val); break;
                    case "align": step = "Home → Paragraph group → " + Upper1(GradeKit.Key(val)) + " align button"; break;
                    // 'middle' is shown as Center, so 'middle' → 'Center' वाला button.
                    case "valign": step = tlay + " → Alignment group → '" + Upper1(GradeKit.Key(val) == "middle" ? "center" : GradeKit.Key(val)) + "' वाला button"; break;
                    case "height":
                    case "h": step = table ? tlay + " → Cell Size group → Height box में " + LenTxt(val) : "Format tab → Size group → Height " + LenTxt(val); break;
                    case "width":
                    case "w": step = table ? tlay + " → Cell Size group → Width box में " + LenTxt(val) : "Format tab → Size group → Width " + LenTxt(val); break;
                    case "direction": step = tlay + " → Alignment group → 'Text Direction' (जब तक text सही दिशा में न घूमे)"; break;
                    // Shape steps say 'Format tab'; shape_format later swaps that text for the
                    // version's real tab name.
                    case "fill": step = it.Not ? "Format tab → Shape Fill → 'No Fill'" : "Format tab → Shape Fill → " + Colour(val); break;
                    case "line":
                    case "border":
                    case "outline": step = it.Not ? "Format tab → Shape Outline → 'No Outline'" : "Format tab → Shape Outline → " + Colour(val); break;
                    case "weight": step = "Format tab → Shape Outline → Weight → " + val + " pt"; break;
                    case "textcolor":
                    case "text_color": step = "shape के अंदर का text select करके Home → Font Color → " + Colour(val); break;
                    default: step = b + (val != "" ? " " + val : ""); break;
                }
                parts.Add(step);
            }
            return string.Join(", फिर ", parts.ToArray());
        }

        /// <summary>Word-side ribbon steps for the remaining keys.  null = not handled.</summary>
        static string WordStepPlus(QuestionSpec s, int ver)
        {
            // Same setup as WordStep, for types WordStep does not list. Returns null for any type
            // not handled here, which ForWord turns into Fallback.
            string t = (s.check_type ?? "").Trim(), v = (s.value1 ?? "").Trim();
            string k = GradeKit.Key(v), ph = (s.phrase ?? "").Trim();
            int p = s.para_no > 0 ? s.para_no : 1;
            string layout = ver >= 16 ? "Layout" : "Page Layout";
            string design = ver >= 15 ? "Design" : "Page Layout";
            string tdes = ver >= 16 ? "Table Design (पुराने में: Table Tools → Design)" : "Table Tools → Design";
            string tlay = ver >= 16 ? "Table का Layout tab (Table Tools → Layout)" : "Table Tools → Layout";
            string fmtD = ver >= 16 ? "Shape Format (पुराने में: Drawing Tools → Format)" : "Drawing Tools → Format";
            const string BOR = "Home → Paragraph group → Borders (田) के तीर ▾ → 'Borders and Shading…'";
            string sel = ph == "" ? "पैरा " + p + " पर तीन बार click करके पूरा पैरा select करें" : "पैरा " + p + " में '" + ph + "' को select करें";
            switch (t)
            {
                case "gutter_margin":
                {
                    // '0.5|top' → Gutter 0.5" and Gutter position Top; without '|' only the gutter
                    // size is given.
                    string gv = v, pos = "";
                    int gi = v.IndexOf('|');
                    if (gi >= 0) { gv = v.Substring(0, gi); pos = GradeKit.Key(v.Substring(gi + 1)); }
                    return layout + " → Margins → 'Custom Margins…' → Margins tab में Gutter: " + LenTxt(gv) + (pos != "" ? " और Gutter position: " + Upper1(pos) : "") + " → OK।";
                }
                case "columns_spacing": return layout + " → Columns → 'More Columns…' → Spacing box में " + LenTxt(v) + " → OK।";
                case "columns_width": return layout + " → Columns → 'More Columns…' → 'Equal column width' ✓ हटाएँ (ज़रूरत हो तो) → Col #1 की Width: " + LenTxt(v) + " → OK।";
                // Theme, colour and font names use only the text before '|'; an empty value
                // accepts any.
                case "theme_applied": return design + " → Themes (सबसे बाएँ) → " + (v == "" ? "कोई भी theme" : "'" + v.Split('|')[0] + "'") + " पर click करें।";
                case "theme_colors": return design + " → Colors (Document Formatting group / Themes group) → " + (v == "" ? "कोई भी" : "'" + v.Split('|')[0] + "'") + "।";
                case "theme_fonts": return design + " → Fonts → " + (v == "" ? "कोई भी" : "'" + v.Split('|')[0] + "'") + "।";
                case "caption_added":
                {
                    // An empty label defaults to 'Figure'.
                    string lab = v.Split('|')[0].Trim();
                    return "जिस Picture / Table के लिए caption चाहिए उस पर click करें → References → Captions group → 'Insert Caption' → Label: '" + (lab == "" ? "Figure" : lab) + "' → OK।";
                }
                case "table_format":
                    // QuestionAnalysis.TargetName names the row, column or cell from the phrase,
                    // and SpecSteps lists the table formatting in order.
                    return QuestionAnalysis.TargetName(ph) + " select करें (row के बाईं ओर / column के ऊपर mouse रखकर click) → " + SpecSteps(v, tdes, tlay, true) + "।";
                case "table_rows": return "Table में जहाँ row चाहिए वहाँ click करें → " + tlay + " → Rows & Columns group → 'Insert Above' / 'Insert Below' (हटाने के लिए Delete → Delete Rows) — कुल " + v + " rows हों।";
                case "table_cols": return "Table में click करें → " + tlay + " → Rows & Columns group → 'Insert Left' / 'Insert Right' (हटाने के लिए Delete → Delete Columns) — कुल " + v + " columns हों।";
                case "table_row_cells": return QuestionAnalysis.TargetName(ph) + " की cell में click करें → " + tlay + " → Merge group → 'Split Cells' → Number of columns भरें → OK (row में कुल " + v + " cells हों)।";
                case "table_contains": return QuestionAnalysis.TargetName(ph) + " में click करके '" + v + "' टाइप करें।" + KKeys(v);
                case "table_not_contains": return "'" + v + "' वाली row में click करें → " + tlay + " → Rows & Columns group → Delete → 'Delete Rows'।";
                case "table_border_style":
                case "table_border_color":
                case "table_border_width":
                    // One dialog path serves style, colour and width: style through LSN, colour
                    // through Colour, and width printed in points. Setting: All applies it to
                    // every border.
                    return "पूरी Table select करें (ऊपर-बाएँ ✥ निशान) → " + tdes + " → Borders के तीर ▾ → 'Borders and Shading…' → " + (t == "table_border_style" ? "Style: '" + Name(LSN, k, v) + "'" : t == "table_border_color" ? "Color: " + Colour(v) : "Width: " + v + " pt") + " → Setting: All → OK।";
                case "header_format":
                case "footer_format":
                {
                    string what = t == "header_format" ? "Header" : "Footer";
                    // Header and footer formatting opens the area by double-click, selects its
                    // text and applies the non-table SpecSteps list.
                    return "page के " + (what == "Header" ? "सबसे ऊपर" : "सबसे नीचे") + " double-click करके " + what + " खोलें → उसका text select करें → " + SpecSteps(v, tdes, tlay, false) + " → 'Close Header and Footer'।";
                }
                case "shape_format":
                {
                    string o = GradeKit.Key(ph);
                    // The phrase key picks the object. 'picture' uses the Picture Format tab,
                    // everything else uses fmtD, and that tab name replaces every 'Format tab' in
                    // the SpecSteps text.
                    string fd = o == "picture" ? (ver >= 16 ? "Picture Format (पुराने में: Picture Tools → Format)" : "Picture Tools → Format") : fmtD;
                    return (o == "picture" ? "Picture" : o == "textbox" ? "Text Box" : o == "wordart" ? "WordArt" : "Shape")
                         + " के किनारे पर click करके select करें → " + SpecSteps(v, tdes, tlay, false).Replace("Format tab", fd) + "।";
                }
                case "removed_phrase":
                    // A generic removal step: press the same formatting button again, pick
                    // Automatic / No Color, and remove hyperlinks by right-click.
                    return sel + " → जो formatting लगी है उसका वही button दोबारा दबाएँ (Bold → B, Italic → I, Underline → U), रंग / Highlight में 'Automatic' / 'No Color' चुनें, Hyperlink पर right-click → 'Remove Hyperlink'।" + KKeys(ph);
                case "removed_para":
                {
                    // Each item in the removal list becomes one undo instruction. Unknown bases
                    // get a generic 'press the same button again', and items are joined with ';
                    // फिर '.
                    var p2 = new System.Collections.Generic.List<string>();
                    foreach (var it in GradePlus.Spec(v))
                    {
                        switch (it.Base)
                        {
                            case "shading": p2.Add(BOR + " → Shading tab → Fill: 'No Color' → OK"); break;
                            case "borders":
                            case "border": p2.Add(BOR + " → Borders tab → Setting: 'None' → OK"); break;
                            case "indent": p2.Add("Home → Paragraph dialog (कोने का ↘) → Left, Right = 0 और Special = (none) → OK"); break;
                            case "align":
                            case "alignment": p2.Add("Home → Align Left"); break;
                            case "bullets":
                            case "bullet":
                            case "numbering":
                            case "list": p2.Add("Home → Bullets / Numbering का button दोबारा दबाकर हटाएँ"); break;
                            case "dropcap":
                            case "drop_cap": p2.Add("Insert → Drop Cap → 'None'"); break;
                            case "linespacing":
                            case "line_spacing": p2.Add("Home → Line Spacing → 1.0"); break;
                            default: p2.Add("Home → जो formatting लगी है उसका वही button दोबारा दबाएँ"); break;
                        }
                    }
                    return "पैरा " + p + " में click करें → " + string.Join(";  फिर ", p2.ToArray()) + "।";
                }
                case "removed_page":
                {
                    // Page-level removal works the same way, but an unknown base is echoed as is.
                    var pg = new System.Collections.Generic.List<string>();
                    foreach (var it in GradePlus.Spec(v))
                    {
                        switch (it.Base)
                        {
                            case "color":
                            case "page_color": pg.Add(design + " → Page Color → 'No Color'"); break;
                            case "border":
                            case "page_border": pg.Add(design + " → Page Borders → Setting: 'None' → OK"); break;
                            case "watermark": pg.Add(design + " → Watermark → 'Remove Watermark'"); break;
                            case "columns": pg.Add(layout + " → Columns → 'One'"); break;
                            case "header": pg.Add("Insert → Header → 'Remove Header'"); break;
                            case "footer": pg.Add("Insert → Footer → 'Remove Footer'"); break;
                            case "page_number":
                            case "page_numbers": pg.Add("Insert → Page Number → 'Remove Page Numbers'"); break;
                            case "comment":
                            case "comments": pg.Add("Review → Delete (Comments) के तीर ▾ → 'Delete All Comments in Document'"); break;
                            case "links":
                            case "hyperlinks":
                            case "hyperlink": pg.Add("हर link पर right-click → 'Remove Hyperlink'"); break;
                            case "track":
                            case "track_changes": pg.Add("Review → Track Changes button दबाकर बंद करें"); break;
                            case "gutter": pg.Add(layout + " → Margins → 'Custom Margins…' → Gutter: 0"); break;
                            case "line_numbers": pg.Add(layout + " → Line Numbers → 'None'"); break;
                            case "hyphenation": pg.Add(layout + " → Hyphenation → 'None'"); break;
                            default: pg.Add(it.Base); break;
                        }
                    }
                    return string.Join(";  फिर ", pg.ToArray()) + "।";
                }
                // A generic 'do the setting carefully' line for prop specs.
                case "prop":
                    return "प्रश्न में बताई गई setting ध्यान से करें।";
            }
            return null;
        }

        /// <summary>Excel-side ribbon steps for the remaining keys.  null = not handled.</summary>
        static string ExcelStepPlus(QuestionSpec s, int ver)
        {
            // The phrase is upper-cased once, so row numbers, column letters and cell addresses
            // show in capitals. shape_added_xl reads the phrase again to keep the case of the text
            // to type.
            string t = (s.check_type ?? "").Trim(), v = (s.value1 ?? "").Trim();
            string k = GradeKit.Key(v), ph = (s.phrase ?? "").Trim().ToUpperInvariant();
            string chartActs = ver >= 15
                ? "Chart पर click → Chart Tools Design (नए में: Chart Design) → Add Chart Element"
                : "Chart पर click → Chart Tools → Layout tab";
            switch (t)
            {
                // Right-click Insert on a row header adds the blank row above and shifts data
                // down.
                case "row_inserted": return "बाईं ओर row number " + ph + " पर right-click करें → 'Insert' (एक खाली row ऊपर जुड़ जाएगी और नीचे का data खिसक जाएगा)।";
                case "column_inserted": return "ऊपर column अक्षर " + ph + " पर right-click करें → 'Insert' (एक खाली column जुड़ जाएगा)।";
                // A value names the row by its content; otherwise the phrase gives the row number.
                case "row_deleted": return (v != "" ? "'" + v + "' वाली row के" : "row " + ph + " के") + " बाईं ओर row number पर right-click करें → 'Delete' (सिर्फ Delete key दबाने से row नहीं हटती)।";
                case "column_deleted": return (v != "" ? "'" + v + "' वाले column के" : "column " + ph + " के") + " ऊपर column अक्षर पर right-click करें → 'Delete'।";
                case "sheet_contains": return "सही cell में '" + v + "' टाइप करें।";
                case "sheet_not_contains": return "'" + v + "' वाली cell / row हटाएँ (Find & Replace से भी बदल सकते हैं)।";
                case "sparkline_added":
                {
                    // 'column' and 'win_loss'/'winloss' pick those types; anything else is Line.
                    string type = k == "column" ? "Column" : (k == "win_loss" || k == "winloss") ? "Win/Loss" : "Line";
                    return (ph != "" ? "Cell " + ph + " select करें → " : "") + "Insert → Sparklines group → '" + type + "' → Data Range में data की cells (जैसे B2:F2) → OK।";
                }
                case "outline_group": return ph + " select करें (row numbers / column अक्षर पर drag) → Data → Outline group → Group → (पूछे तो Rows / Columns) → OK।";
                case "shape_added_xl":
                {
                    string kind = k == "picture" ? "Illustrations → Pictures" : k == "textbox" ? "Text group → Text Box" : k == "wordart" ? "Text group → WordArt" : "Illustrations → Shapes";
                    string txt = (s.phrase ?? "").Trim();
                    return "Insert → " + kind + " → sheet पर drag करके बनाएँ" + (txt != "" ? " → अंदर '" + txt + "' टाइप करें" : "") + "।";
                }
                // A phrase starting with a digit is a row number, otherwise a column letter; with
                // no phrase the step starts at Page Layout.
                case "page_break_added": return (ph != "" ? (char.IsDigit(ph[0]) ? "row number " + ph : "column अक्षर " + ph) + " पर click करें → " : "") + "Page Layout → Page Setup group → Breaks → 'Insert Page Break'।";
                case "theme_changed": return "Page Layout → Themes group → Themes → Office के अलावा कोई भी theme।";
                case "chart_style": return "Chart पर click करें → Chart Tools Design (नए में: Chart Design) → Chart Styles gallery में Style " + v.Split('|')[0] + "।";
                case "chart_gridlines":
                    // 'none', 'minor' and 'both' are named; any other key asks for Primary Major
                    // Horizontal.
                    return chartActs + " → Gridlines → " + (k == "none" ? "सभी पर से ✓ हटाएँ (None)" : k == "minor" ? "'Primary Minor Horizontal'" : k == "both" ? "Major और Minor दोनों" : "'Primary Major Horizontal'") + "।";
                case "chart_axis_scale":
                    // A 'category' phrase key means the horizontal axis; anything else means the
                    // vertical one.
                    return "Chart के " + (GradeKit.Key(s.phrase) == "category" ? "नीचे वाले (Horizontal)" : "बाएँ वाले (Vertical)") + " axis के numbers पर right-click → 'Format Axis…' → Axis Options में Bounds/Units: " + v + "।";
                // 'w=5 h=3' becomes 'Width 5 Height 3'; text without those markers is shown
                // unchanged.
                case "chart_size": return "Chart पर click करें → Chart Tools Format (नए में: Format) → Size group (सबसे दाएँ) → " + v.Replace("w=", "Width ").Replace("h=", "Height ") + "।";
                case "cell_removed": return ph + " select करें → जो formatting लगी है उसका वही button दोबारा दबाएँ (Bold → B), Fill में 'No Fill', Borders में 'No Border', Merge हटाने के लिए Merge & Center दोबारा; सब एक साथ: Home → Editing → Clear → 'Clear Formats'।";
                case "sheet_removed": return "Freeze हटाने के लिए View → Freeze Panes → 'Unfreeze Panes'; Filter: Data → Filter (दोबारा दबाएँ); Protection: Review → 'Unprotect Sheet'; Tab Color: sheet tab पर right-click → Tab Color → 'No Color'।";
                case "prop": return "प्रश्न में बताई गई setting ध्यान से करें।";
            }
            // Types not listed here return null, and ExcelSteps turns that into Fallback.
            return null;
        }
    }
}
