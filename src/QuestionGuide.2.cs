/*
 * Turns a list of QuestionSpec checks into numbered Hindi instructions for doing a Word or Excel
 * task through the ribbon. ForWord walks the specs in order, folds the paragraph-border and
 * page-border checks into one combined step each, and asks WordStep for every other check.
 * ForExcel hands the list to ExcelSteps, which gathers formula and numeric value checks into
 * CellCalc groups rendered by CalcStep and sends the rest to ExcelStep. Both paths drop repeated
 * steps, shorten repeated selections through SameSelection, and number the result with Join.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace ObdeLor.OfficeTrainer
{
    internal static class QuestionGuide
    {
        /// <summary>
        /// Shared by ForWord and ForExcel as the step for any check that yields no text or throws
        /// while its step is being built. Because steps are de-duplicated, it appears at most once
        /// in a guide.
        /// </summary>
        private const string Fallback = "प्रश्न में बताई गई formatting करें — ribbon पर उसी नाम का option होता है।";

        /// <summary>
        /// Returns an empty string for a null or empty list. A ver of zero or less becomes 16,
        /// which takes the ver &gt;= 16 branch of every version test below.
        /// </summary>
        public static string ForWord(List<QuestionSpec> specs, int ver)
        {
            if (specs == null || specs.Count == 0) return "";
            if (ver <= 0) ver = 16;
            var steps = new List<string>();
            string parCombo = null, pgCombo = null;
            // Both combos are built in one try, so an exception from ParaBorderCombo also leaves
            // pgCombo null. The border checks then fall through to WordStep one at a time.
            try
            {
                parCombo = ParaBorderCombo(specs, ver);
                pgCombo = PageBorderCombo(specs, ver);
            }
            catch { }
            foreach (var s in specs)
            {
                string type = (s.check_type ?? "").Trim();
                // Any of the four paragraph-border check types is replaced by the single combined
                // step, placed where the first of them appears. The Contains test skips the later
                // ones, so style, width and colour checks never produce separate steps while a
                // combo exists.
                if (parCombo != null && (type == "border_para" || type == "para_border_style"
                        || type == "para_border_width" || type == "para_border_color"))
                {
                    if (!steps.Contains(parCombo)) steps.Add(parCombo);
                    continue;
                }
                // Same replacement for the three page-border types, using the page combo built
                // from page_border_style and page_border_color.
                if (pgCombo != null && (type == "page_border_added" || type == "page_border_style"
                        || type == "page_border_color"))
                {
                    if (!steps.Contains(pgCombo)) steps.Add(pgCombo);
                    continue;
                }
                string step;
                // A WordStep exception and a null or empty result are handled the same way. Each
                // becomes Fallback, and the Contains test below keeps a single copy however many
                // checks are unknown.
                try { step = WordStep(s, ver); } catch { step = null; }
                // अज्ञात check_type के लिए काम चलाऊ step
                if (string.IsNullOrEmpty(step)) step = Fallback;
                if (!steps.Contains(step)) steps.Add(step);
            }
            // SameSelection runs before numbering, so each numbered line already carries the
            // shortened form of a repeated selection.
            return Join(SameSelection(steps));
        }

        /// <summary>
        /// Returns the first spec whose trimmed check_type equals type exactly, or null if there is
        /// none. A second spec of the same type is never seen by the combo builders.
        /// </summary>
        private static QuestionSpec Find(List<QuestionSpec> specs, string type)
        {
            foreach (var s in specs)
                if ((s.check_type ?? "").Trim() == type) return s;
            return null;
        }

        /// <summary>
        /// Builds one Borders and Shading instruction for style, colour and width. It returns null
        /// when none of those three checks exists, so a lone border_para check still goes through
        /// WordStep. The chosen items are listed as Style, Color, Width, then the Setting/Preview
        /// choice, then Apply to: Paragraph.
        /// </summary>
        private static string ParaBorderCombo(List<QuestionSpec> specs, int ver)
        {
            var ls = Find(specs, "para_border_style"); var bw = Find(specs, "para_border_width"); var bc = Find(specs, "para_border_color");
            if (ls == null && bw == null && bc == null) return null;
            var bp0 = Find(specs, "border_para");
            // The paragraph number comes from border_para when that is positive, otherwise from
            // the first present of style, width and colour. The check above guarantees one of
            // those three is non-null, and a result of zero or less falls back to paragraph 1.
            int paraNo = (bp0 != null && bp0.para_no > 0) ? bp0.para_no : (ls ?? bw ?? bc).para_no;
            if (paraNo <= 0) paraNo = 1;
            // Without a border_para check the location is box. Otherwise the GradeKit.Key form of
            // its value1 picks the preview case below.
            string loc = bp0 == null ? "box" : GradeKit.Key(bp0.value1);
            var items = new List<string>();
            if (ls != null) items.Add("Style: '" + Name(LSN, GradeKit.Key(ls.value1), ls.value1) + "'");
            if (bc != null) items.Add("Color: " + Colour((bc.value1 ?? "").Trim()));
            // Width is looked up in BW by key form. An unmatched width shows the raw value with pt
            // added, so 7 would read 7 pt.
            if (bw != null) items.Add("Width: '" + Name(BW, GradeKit.Key(bw.value1), bw.value1 + " pt") + "'");
            string preview;
            // top, bottom, left, right and top_bottom tell the user to keep Setting None and press
            // only the matching Preview buttons. shadow picks the Shadow setting, and any other
            // location falls to Box.
            switch (loc)
            {
                case "shadow": preview = "बाईं ओर Setting: 'Shadow'"; break;
                case "top": preview = "Setting: 'None' रखें और दाईं ओर Preview में सिर्फ ऊपर (Top) वाला button दबाएँ"; break;
                case "bottom": preview = "Setting: 'None' रखें और दाईं ओर Preview में सिर्फ नीचे (Bottom) वाला button दबाएँ"; break;
                case "left": preview = "Setting: 'None' रखें और दाईं ओर Preview में सिर्फ बाएँ (Left) वाला button दबाएँ"; break;
                case "right": preview = "Setting: 'None' रखें और दाईं ओर Preview में सिर्फ दाएँ (Right) वाला button दबाएँ"; break;
                case "top_bottom": preview = "Setting: 'None' रखें और दाईं ओर Preview में ऊपर (Top) और नीचे (Bottom) वाले button दबाएँ"; break;
                default: preview = "बाईं ओर Setting: 'Box'"; break; // box / all
            }
            return "पैरा " + paraNo + " पर जल्दी-जल्दी तीन बार click करके पूरा पैरा select करें → Home → Paragraph group → Borders (田) के तीर ▾ → 'Borders and Shading…' → Borders tab → पहले " + string.Join(", ", items) + " चुनें → फिर " + preview + " → नीचे Apply to: 'Paragraph' → OK।";
        }

        /// <summary>
        /// Page-border counterpart of ParaBorderCombo: it returns null unless a style or colour
        /// check exists, and it has no width item. Only a shadow location changes the Setting text;
        /// every other page_border_added value, art included, is shown as Box.
        /// </summary>
        private static string PageBorderCombo(List<QuestionSpec> specs, int ver)
        {
            var ls = Find(specs, "page_border_style"); var bc = Find(specs, "page_border_color");
            if (ls == null && bc == null) return null;
            var bpb = Find(specs, "page_border_added");
            string loc = bpb == null ? "box" : GradeKit.Key(bpb.value1);
            var items = new List<string>();
            if (ls != null) items.Add("Style: '" + Name(LSN, GradeKit.Key(ls.value1), ls.value1) + "'");
            if (bc != null) items.Add("Color: " + Colour((bc.value1 ?? "").Trim()));
            // ver 15 and above names the Design tab and lower values name Page Layout, the same
            // split as the design variable in WordStep.
            string tab = ver >= 15 ? "Design" : "Page Layout";
            return tab + " tab → Page Background group → Page Borders → 'Page Border' tab → पहले " + string.Join(", ", items) + " चुनें → फिर बाईं ओर Setting: '" + (loc == "shadow" ? "Shadow" : "Box") + "' → OK।";
        }

        /// <summary>
        /// Compares the text before each step's first arrow with the previous step's. When both are
        /// selection heads (they contain select करें or end in click करें) and are identical, the
        /// head is replaced by a note that the same selection still holds. The arrow and the rest
        /// of the step are kept. Two steps both starting with the paragraph-2 triple-click head
        /// become the full first step and a second step that starts with the note.
        /// </summary>
        private static List<string> SameSelection(List<string> steps)
        {
            var outp = new List<string>();
            string prev = null;
            foreach (var st in steps)
            {
                // at > 0 rather than >= 0 means a step that begins with the arrow has no head and
                // never merges.
                int at = st.IndexOf(" → ", StringComparison.Ordinal);
                string head = at > 0 ? st.Substring(0, at) : null;
                bool sel = head != null && (head.Contains("select करें") || head.EndsWith("click करें"));
                if (sel && head == prev) outp.Add("(वही selection रहते हुए)" + st.Substring(at));
                else outp.Add(st);
                // prev is cleared after any non-selection step, so only directly consecutive steps
                // merge. Three steps in a row with the same head keep the first and shorten the
                // second and third, because prev stays set to that head.
                prev = sel ? head : null;
            }
            return outp;
        }

        /// <summary>
        /// Maps one Word check to an instruction string by its trimmed check_type, or returns null
        /// for a type not listed. The phrase decides whether text is dragged over (selPhrase) or
        /// the whole paragraph is triple-clicked (selPara). A para_no of zero or less targets
        /// paragraph 1. The ver thresholds 14, 15 and 16 choose between tab names and between Text
        /// Effects and Font-dialog paths.
        /// </summary>
        private static string WordStep(QuestionSpec s, int ver)
        {
            string type = (s.check_type ?? "").Trim();
            // v is the trimmed raw value used where the text is shown to the user. k is its
            // GradeKit.Key form, used for switch matching and dictionary lookups.
            string v = (s.value1 ?? "").Trim();
            string k = GradeKit.Key(v);
            string p = (s.phrase ?? "").Trim();
            int para = s.para_no > 0 ? s.para_no : 1;
            // layout switches at 16 and design at 15. The table tab names from 16 carry both
            // spellings, so either ribbon can be followed.
            string layout = ver >= 16 ? "Layout" : "Page Layout";
            string design = ver >= 15 ? "Design" : "Page Layout";
            string tblDesign = ver >= 16 ? "Table Design (पुराने में: Table Tools → Design)" : "Table Tools → Design";
            string tblLayout = ver >= 16 ? "Table का Layout tab (Table Tools → Layout)" : "Table Tools → Layout";
            string font = "Home → Font group के कोने वाला छोटा तीर ↘ (Font dialog)";
            string paraDlg = "Home → Paragraph group के कोने वाला छोटा तीर ↘ (Paragraph dialog)";
            string borders = "Home → Paragraph group → Borders (田) के तीर ▾ → 'Borders and Shading…'";
            string link = ver >= 16 ? "Link (Hyperlink)" : "Hyperlink";
            // Below ver 14, emboss, engrave and outline use the Font dialog Effects boxes, and
            // shadow, glow and reflection get the no2007 note instead of a gallery path.
            bool fx = ver >= 14;
            string no2007 = " (Word 2007 में यह option नहीं है — Word 2010 या नया चाहिए)";
            string effects = "Home → Font group → Text Effects (चमकता हुआ A) के तीर ▾";
            string selPhrase = "पैरा " + para + " में '" + p + "' को mouse से drag करके select करें";
            string selPara = "पैरा " + para + " पर जल्दी-जल्दी तीन बार click करके पूरा पैरा select करें";
            string inPara = "पैरा " + para + " में कहीं भी click करें";
            // With an empty phrase every _phrase check falls back to selecting the whole
            // paragraph.
            string sel = string.IsNullOrEmpty(p) ? selPara : selPhrase;
            // Inserted objects such as symbols, tables, SmartArt, charts, equations and date
            // fields are placed after the last paragraph through this prefix.
            string newLine = "document के अंत में (आखिरी पैरा के बाद) click करें और Enter दबाकर नई line बनाएँ";

            switch (type)
            {
                // ── Font ──
                case "bold_para":
                // Each _para and _phrase pair returns the same text. The only difference comes
                // from sel, which drags over the phrase when one is given.
                case "bold_phrase": return sel + " → Home → Font group → Bold (B) button।";
                case "italic_para":
                case "italic_phrase": return sel + " → Home → Font group → Italic (I) button।";
                case "underline_para":
                case "underline_phrase": return sel + " → Home → Font group → Underline (U) button (सीधी एक line)।";
                case "strike_para":
                case "strike_phrase": return sel + " → Home → Font group → Strikethrough (abc) button।";
                case "double_strike_para":
                // Double strikethrough has no ribbon button in this path, so it goes through the
                // Font dialog Effects box, like all caps, small caps and hidden below.
                case "double_strike_phrase": return sel + " → " + font + " → Effects में 'Double strikethrough' ✓ → OK।";
                case "subscript_phrase": return sel + " → Home → Font group → Subscript (x₂) button।";
                case "superscript_phrase": return sel + " → Home → Font group → Superscript (x²) button।";
                case "all_caps_phrase": return sel + " → " + font + " → Effects में 'All caps' ✓ → OK।";
                case "small_caps_phrase": return sel + " → " + font + " → Effects में 'Small caps' ✓ → OK।";
                case "hidden_phrase": return sel + " → " + font + " → Effects में 'Hidden' ✓ → OK।";
                case "emboss_phrase":
                case "engrave_phrase":
                {
                    // Emboss and engrave share one branch with fxName taken from type. From ver 14
                    // the user is sent to a Bevel effect under 3-D Format in Format Text Effects
                    // instead of the Font dialog checkbox.
                    string fxName = type == "emboss_phrase" ? "Emboss" : "Engrave";
                    if (!fx) return sel + " → " + font + " → Effects में '" + fxName + "' ✓ → OK।";
                    return sel + " → " + effects + " → (नीचे) Text Effects… / Format Text Effects → 3-D Format → Bevel में '" + fxName + "' जैसा effect।";
                }
                case "underline_style_phrase":
                // ULN supplies the list label and an unknown key shows the raw value. The More
                // Underlines hint covers styles missing from the dropdown.
                case "underline_style_para": return sel + " → Home → Font group → Underline (U) के बगल वाला तीर ▾ → '" + Name(ULN, k, v) + "' (list में न दिखे तो 'More Underlines…' → Underline style)।";
                case "underline_color_phrase": return sel + " → Underline (U) के तीर ▾ → Underline Color → " + Colour(v) + "।";
                case "color_phrase":
                case "color_para": return sel + " → Home → Font group → Font Color (रंगीन पट्टी वाला A) के तीर ▾ → " + Colour(v) + "।";
                case "highlight_phrase":
                case "highlight_para": return sel + " → Home → Font group → Text Highlight Color (ab✎) के तीर ▾ → '" + Name(HL, k, v) + "'।";
                case "font_size_para":
                // v appears twice so the size can either be typed into the box or picked from the
                // list.
                case "font_size_phrase": return sel + " → Home → Font group → Font Size box में " + v + " लिखकर Enter दबाएँ (या list से " + v + " चुनें)।";
                case "font_name_para":
                case "font_name_phrase": return sel + " → Home → Font group → Font box में '" + v + "' चुनें।";

                // ── Text effects ──
                case "shadow_phrase":
                {
                    if (!fx) return sel + " → Text Shadow" + no2007 + "।";
                    string[] sh;
                    // An SHADOW entry holds the gallery group at index 0 and two label spellings.
                    // ver 16 and above shows index 1 and lower versions index 2. An unknown key
                    // still gets a path to any shadow.
                    if (SHADOW.TryGetValue(k, out sh))
                        return sel + " → " + effects + " → Shadow → " + sh[0] + " में '" + (ver >= 16 ? sh[1] : sh[2]) + "'।";
                    return sel + " → " + effects + " → Shadow → कोई भी shadow।";
                }
                case "outline_phrase":
                    if (!fx) return sel + " → " + font + " → Effects में 'Outline' ✓ → OK।";
                    // An empty value lets the user pick any outline colour; otherwise Colour gives
                    // the palette position.
                    return sel + " → " + effects + " → Outline → " + (v == "" ? "कोई भी रंग" : Colour(v)) + "।";
                case "glow_phrase":
                {
                    if (!fx) return sel + " → Glow" + no2007 + "।";
                    string accent = "", size = "";
                    // k is split on colons. A part starting with accent contributes its seventh
                    // character as the accent number, and a part ending in pt contributes the
                    // size. For a key like accent2:8pt the step names the Accent 2 column and the
                    // 8 pt line; a missing piece is described as any.
                    foreach (string part in k.Split(':'))
                    {
                        // The Length check guards Substring(6, 1), which takes exactly one
                        // character after the word accent.
                        if (part.StartsWith("accent") && part.Length >= 7) accent = part.Substring(6, 1);
                        else if (part.EndsWith("pt")) size = part.Substring(0, part.Length - 2);
                    }
                    string glow = (accent != "" ? "Accent " + accent + " वाला column" : "कोई भी column") + (size != "" ? " और " + size + " pt वाली line" : "");
                    return sel + " → " + effects + " → Glow → Glow Variations में " + glow + " (lines ऊपर से नीचे: 5 pt, 8 pt, 11 pt, 18 pt; columns बाएँ से दाएँ: Accent 1 से 6)।";
                }
                case "reflection_phrase":
                    if (!fx) return sel + " → Reflection" + no2007 + "।";
                    // An unknown or empty reflection key falls back to the word for any, so the
                    // user may pick any variation.
                    return sel + " → " + effects + " → Reflection → Reflection Variations में '" + Name(REFL, k, "कोई भी") + "'।";
                case "gradient_phrase": return sel + " → Home → Font Color (A) के तीर ▾ → Gradient → कोई भी gradient।";

                // ── Character spacing ──
                case "char_spacing_phrase":
                {
                    string kind, amt;
                    // Split2 divides the key at its first underscore into kind and amount.
                    // expanded_2 gives expanded and 2, and Upper1 turns the kind into Expanded for
                    // the Spacing list.
                    Split2(k, out kind, out amt);
                    // From ver 14 the Font dialog tab is named Advanced, below that Character
                    // Spacing. The same split is used by the position, scale and kerning steps.
                    return sel + " → " + font + " → " + (ver >= 14 ? "Advanced" : "Character Spacing") + " tab → Spacing: '" + Upper1(kind) + "', By: " + amt + " pt → OK।";
                }
                case "char_position_phrase":
                {
                    string kind, amt;
                    Split2(k, out kind, out amt);
                    // Position works like spacing: raised_3 would read Position Raised, By 3 pt.
                    return sel + " → " + font + " → " + (ver >= 14 ? "Advanced" : "Character Spacing") + " tab → Position: '" + Upper1(kind) + "', By: " + amt + " pt → OK।";
                }
                case "text_scale_phrase": return sel + " → " + font + " → " + (ver >= 14 ? "Advanced" : "Character Spacing") + " tab → Scale: " + v + "% → OK।";
                case "kerning_phrase": return sel + " → " + font + " → " + (ver >= 14 ? "Advanced" : "Character Spacing") + " tab → 'Kerning for fonts' ✓ → OK।";
                case "case_para":
                case "case_phrase": return sel + " → Home → Font group → Change Case (Aa) के तीर ▾ → '" + Name(CASEN, k, v) + "'।";
                // Clear formatting always uses the whole paragraph, even when a phrase is given.
                case "clear_formatting_para": return selPara + " → Home → Font group → Clear All Formatting (रबर वाला A) button।";

                // ── Paragraph ──
                case "align_para":
                {
                    // Only center, right, justify, distribute and distributed map to their own
                    // buttons. left and any other key become Align Left.
                    string al = k == "center" ? "Center" : k == "right" ? "Align Right" : k == "justify" ? "Justify"
                        : k == "distribute" || k == "distributed" ? "Distributed" : "Align Left";
                    return inPara + " → Home → Paragraph group → '" + al + "' button।";
                }
                // A value without a decimal point gets .0 added to match the dropdown entries, so
                // 2 shows as 2.0 while 1.5 stays 1.5.
                case "line_spacing_para": return inPara + " → Home → Paragraph group → Line and Paragraph Spacing (↕≡) के तीर ▾ → " + (v.Contains(".") ? v : v + ".0") + "।";
                case "para_spacing_multiple": return inPara + " → " + paraDlg + " → Line spacing: 'Multiple', At: " + v + " → OK।";
                // The Exactly and At least variants need the Paragraph dialog because the ribbon
                // dropdown offers only multiples.
                case "line_spacing_exact_para": return inPara + " → " + paraDlg + " → Indents and Spacing tab → Line spacing: 'Exactly', At: " + v + " pt → OK।";
                case "line_spacing_atleast_para": return inPara + " → " + paraDlg + " → Indents and Spacing tab → Line spacing: 'At least', At: " + v + " pt → OK।";
                case "space_after_para": return inPara + " → " + layout + " tab → Paragraph group → Spacing 'After' box में " + v + " pt (या Paragraph dialog → Spacing After)।";
                case "space_before_para": return inPara + " → " + layout + " tab → Paragraph group → Spacing 'Before' box में " + v + " pt (या Paragraph dialog → Spacing Before)।";
                case "no_space_between_para": return inPara + " → " + layout + " tab → Paragraph group → Spacing 'Before' और 'After' दोनों 0 pt।";
                // Inch converts the point value for the By box, so 36 appears as 0.5".
                case "first_line_indent_para": return inPara + " → " + paraDlg + " → Indentation → Special: 'First line', By: " + Inch(v) + " → OK।";
                case "hanging_indent_para": return inPara + " → " + paraDlg + " → Indentation → Special: 'Hanging', By: " + Inch(v) + " → OK।";
                case "left_indent_para": return inPara + " → " + layout + " tab → Paragraph group → Indent 'Left' box में " + Inch(v) + " (या Paragraph dialog → Indentation Left)।";
                case "right_indent_para": return inPara + " → " + layout + " tab → Paragraph group → Indent 'Right' box में " + Inch(v) + " (या Paragraph dialog → Indentation Right)।";
                // An empty key allows any bullet, and an unknown key shows the raw value in
                // quotes.
                case "bullet_para": return inPara + " → Home → Paragraph group → Bullets (•≡) के तीर ▾ → Bullet Library में " + (k == "" ? "कोई भी bullet" : "'" + Name(BUL, k, v) + "'") + "।";
                // NUM shows the sample sequence of the chosen format; an empty key allows any
                // numbering format.
                case "number_list_para": return inPara + " → Home → Paragraph group → Numbering (1≡) के तीर ▾ → Numbering Library में " + (k == "" ? "कोई भी format" : "'" + Name(NUM, k, v) + "' वाला format") + "।";
                case "multilevel_list_para": return inPara + " → Home → Paragraph group → Multilevel List के तीर ▾ → कोई भी list।";
                case "para_numbering_restart": return inPara + " → Numbering के तीर ▾ → 'Set Numbering Value…' → 'Start new list' → OK।";
                // In ForWord this runs when no combined paragraph-border step was built. Single
                // edges use the Borders dropdown with the cursor anywhere in the paragraph.
                // top_bottom needs the dropdown twice, and shadow and box need the whole paragraph
                // selected and the dialog.
                case "border_para":
                    switch (k)
                    {
                        case "top": return inPara + " → Home → Paragraph group → Borders (田) के तीर ▾ → 'Top Border'।";
                        case "bottom": return inPara + " → Home → Paragraph group → Borders (田) के तीर ▾ → 'Bottom Border'।";
                        case "left": return inPara + " → Home → Paragraph group → Borders (田) के तीर ▾ → 'Left Border'।";
                        case "right": return inPara + " → Home → Paragraph group → Borders (田) के तीर ▾ → 'Right Border'।";
                        case "top_bottom": return inPara + " → Borders (田) के तीर ▾ → पहले 'Top Border', फिर दोबारा तीर ▾ → 'Bottom Border'।";
                        case "shadow": return selPara + " → " + borders + " → Borders tab → Setting: 'Shadow' → Apply to: 'Paragraph' → OK।";
                        default: return selPara + " → " + borders + " → Borders tab → Setting: 'Box' → Apply to: 'Paragraph' → OK।";
                    }
                // These three steps run only when no combined step exists. Each assumes the
                // Borders and Shading dialog is still open from the border_para step.
                case "para_border_style": return "उसी Borders and Shading dialog में (Borders tab) Style की list से '" + Name(LSN, k, v) + "' चुनें, फिर OK।";
                case "para_border_width": return "उसी Borders and Shading dialog में (Borders tab) Width: '" + Name(BW, k, v + " pt") + "' चुनें, फिर OK।";
                case "para_border_color": return "उसी Borders and Shading dialog में (Borders tab) Color ▾ → " + Colour(v) + ", फिर OK।";
                // Shading selects the whole paragraph, not just the insertion point, before
                // applying the colour.
                case "shading_para": return selPara + " → Home → Paragraph group → Shading (पेंट की बाल्टी) के तीर ▾ → " + Colour(v) + "।";
                // The heading label is built from the raw value, so 2 becomes Heading 2.
                // style_para uses STYLEN instead.
                case "heading_para": return inPara + " → Home → Styles group → 'Heading " + v + "' (न दिखे तो Styles gallery का More ▾ तीर)।";
                case "style_para": return inPara + " → Home → Styles group → '" + Name(STYLEN, k, v) + "' (न दिखे तो Styles gallery का More ▾ तीर)।";
                case "paras_sorted": return "जिन पैराओं को क्रम में लगाना है उन्हें select करें → Home → Paragraph group → Sort (A↓Z) → OK।";
                case "tab_stop_para":
                {
                    string tabAlign = "Left", leader = "", pos = "", rest = k;
                    int atPos = rest.IndexOf('@');
                    if (atPos >= 0) { pos = rest.Substring(atPos + 1); rest = rest.Substring(0, atPos); }
                    int us = rest.IndexOf('_');
                    if (us > 0) { leader = rest.Substring(us + 1); rest = rest.Substring(0, us); }
                    if (rest != "") tabAlign = Upper1(rest);
                    string lead = leader == "dots" ? "2 ......." : leader == "dashes" ? "3 -------" : leader == "line" ? "4 ____" : "1 None";
                    return inPara + " → " + paraDlg + " → नीचे 'Tabs…' button → Tab stop position: " + (pos != "" ? pos + "\"" : "कोई भी") + ", Alignment: " + tabAlign + ", Leader: " + lead + " → Set → OK।";
                }
                // A key starting with margin selects In margin; anything else, including an empty
                // key, selects Dropped.
                case "drop_cap_para": return inPara + " → Insert → Text group → Drop Cap → " + (k.StartsWith("margin") ? "'In margin'" : "'Dropped'") + "।";
                case "keep_with_next_para": return inPara + " → " + paraDlg + " → 'Line and Page Breaks' tab → 'Keep with next' ✓ → OK।";
                case "keep_lines_together_para": return inPara + " → " + paraDlg + " → 'Line and Page Breaks' tab → 'Keep lines together' ✓ → OK।";
                case "page_break_before_para": return inPara + " → " + paraDlg + " → 'Line and Page Breaks' tab → 'Page break before' ✓ → OK।";
                case "widow_control_para": return inPara + " → " + paraDlg + " → 'Line and Page Breaks' tab → 'Widow/Orphan control' ✓ → OK।";

                // ── Text ──
                case "replace_word": return "Home → Editing group → Replace → Find what: '" + p + "'" + KKeys(p) + ", Replace with: '" + v + "'" + KKeys(v) + " → 'Replace All' → OK → Close।";
                // The text is typed after a space at the end of the paragraph, and the same
                // keystroke hint is added.
                case "para_contains": return "पैरा " + para + " के आखिरी अक्षर के बाद click करें, एक space दें और टाइप करें: '" + v + "'" + KKeys(v) + "।";
                case "line_break_added": return "पैरा " + para + " में '" + p + "' के ठीक बाद click करें और Shift + Enter दबाएँ (Line Break — नया पैरा नहीं बनता)।";
                case "word_count_min":
                case "para_count_min": return "प्रश्न में बताया गया text टाइप करें।";
                case "symbol_inserted":
                {
                    // A value holding any letter or digit is treated as text to type. Only values
                    // made entirely of other characters go through the Symbol dialog.
                    bool typed = false;
                    foreach (char ch in v)
                        if (char.IsLetterOrDigit(ch)) { typed = true; break; }
                    if (typed) return "प्रश्न में बताई गई जगह पर ठीक '" + v + "' टाइप करें।";
                    return newLine + " → Insert → Symbols group → Symbol → 'More Symbols…' → '" + v + "' ढूँढें (Font: (normal text), Subset: Mathematical Operators / Arrows आदि) → Insert → Close।";
                }

                // ── Page setup ──
                case "page_orientation": return layout + " tab → Page Setup group → Orientation → '" + (k == "portrait" ? "Portrait" : "Landscape") + "'।";
                case "page_margin": return layout + " tab → Page Setup group → Margins → '" + Name(MARGIN, k, v) + "'।";
                case "margin_top":
                case "margin_bottom":
                case "margin_left":
                case "margin_right":
                {
                    // The side comes from the check type, and v is shown as inches with a quote
                    // mark after it.
                    string side = type == "margin_top" ? "Top" : type == "margin_bottom" ? "Bottom" : type == "margin_left" ? "Left" : "Right";
                    return layout + " tab → Margins → 'Custom Margins…' → " + side + ": " + v + "\" → OK।";
                }
                case "page_size": return layout + " tab → Page Setup group → Size → '" + Name(SIZE, k, v) + "' (list में न दिखे तो 'More Paper Sizes…' → Paper size)।";
                case "page_columns":
                {
                    // 2 and 3 become Two and Three, and left and right name the uneven presets.
                    // Any other key shows the raw value.
                    string cols = k == "2" ? "Two" : k == "3" ? "Three" : k == "left" ? "Left" : k == "right" ? "Right" : v;
                    return layout + " tab → Page Setup group → Columns → '" + cols + "'।";
                }
                case "column_line_between": return layout + " tab → Columns → 'More Columns…' → 'Line between' ✓ → OK।";
                case "page_vertical_align":
                {
                    // center, justify and bottom map to their dialog entries; every other key
                    // becomes Top.
                    string va = k == "center" ? "Center" : k == "justify" ? "Justified" : k == "bottom" ? "Bottom" : "Top";
                    return layout + " tab → Page Setup group के कोने वाला छोटा तीर ↘ → 'Layout' tab → Vertical alignment: '" + va + "' → OK।";
                }
                case "page_color": return design + " tab → Page Background group → Page Color → " + Colour(v) + "।";
                case "page_border_added":
                {
                    // Runs in ForWord only when no combined page-border step exists. art, shadow
                    // and box each name a setting, and any other key lets the user pick any
                    // border.
                    string pb = design + " tab → Page Background group → Page Borders → 'Page Border' tab → ";
                    if (k == "art") return pb + "नीचे 'Art' की list ▾ से कोई भी design → OK।";
                    if (k == "shadow") return pb + "Setting: 'Shadow' → OK।";
                    if (k == "box") return pb + "Setting: 'Box' → OK।";
                    return pb + "कोई भी border → OK।";
                }
                case "page_border_style": return "उसी Page Borders dialog में ('Page Border' tab) Style की list से '" + Name(LSN, k, v) + "' चुनें, फिर OK।";
                case "page_border_color": return "उसी Page Borders dialog में ('Page Border' tab) Color ▾ → " + Colour(v) + ", फिर OK।";
                case "watermark_added":
                {
                    // An empty value allows any built-in watermark, and the key picture leads to a
                    // picture watermark. Otherwise a bar separates the text from a layout word:
                    // DRAFT|diagonal gives text DRAFT and Layout Diagonal. A layout other than
                    // diagonal or horizontal is left out of the step.
                    if (v == "") return design + " tab → Page Background group → Watermark → कोई भी watermark।";
                    if (k == "picture") return design + " tab → Watermark → 'Custom Watermark…' → 'Picture watermark' → Select Picture… → OK।";
                    string wmText = v, wmLayout = "";
                    int bar = v.IndexOf('|');
                    if (bar >= 0) { wmText = v.Substring(0, bar).Trim(); wmLayout = v.Substring(bar + 1).Trim().ToLowerInvariant(); }
                    return design + " tab → Page Background group → Watermark → 'Custom Watermark…' → 'Text watermark' चुनें → Text: '" + wmText + "'"
                        + (wmLayout == "diagonal" ? " → Layout: 'Diagonal'" : wmLayout == "horizontal" ? " → Layout: 'Horizontal'" : "") + " → OK।";
                }

                // ── Header, footer, page numbers ──
                case "header_contains": return "Insert → Header & Footer group → Header → 'Blank' (या 'Edit Header') → '" + v + "' टाइप करें → 'Close Header and Footer'।";
                case "footer_contains": return "Insert → Header & Footer group → Footer → 'Blank' (या 'Edit Footer') → '" + v + "' टाइप करें → 'Close Header and Footer'।";
                case "header_different_first": return "page के सबसे ऊपर (header वाली जगह) double-click करें → Header & Footer Tools (Design) tab → 'Different First Page' ✓ → Close Header and Footer।";
                case "header_odd_even": return "header वाली जगह double-click करें → Header & Footer Tools (Design) tab → 'Different Odd & Even Pages' ✓ → Close Header and Footer।";
                case "page_number_added":
                {
                    // An empty key allows any position. A key starting with top selects Top of
                    // Page and anything else Bottom of Page. A key ending in left, right or
                    // neither picks Plain Number 1, 3 or 2, so top_left gives Top of Page with
                    // Plain Number 1.
                    if (k == "") return "Insert → Header & Footer group → Page Number → कहीं भी (Top/Bottom of Page) → कोई भी।";
                    string where = k.StartsWith("top") ? "Top of Page" : "Bottom of Page";
                    string plain = k.EndsWith("left") ? "Plain Number 1 (बाएँ)" : k.EndsWith("right") ? "Plain Number 3 (दाएँ)" : "Plain Number 2 (बीच में)";
                    return "Insert → Header & Footer group → Page Number → " + where + " → '" + plain + "' → Close Header and Footer।";
                }
                case "page_number_format": return "Insert → Page Number → 'Format Page Numbers…' → Number format: '" + Name(PFMT, k, v) + "' → OK।";
                case "page_number_start": return "Insert → Page Number → 'Format Page Numbers…' → Page numbering में 'Start at': " + v + " → OK।";
                case "line_numbers_on":
                {
                    // restart_page and restart_section pick the restart options, and every other
                    // key gives Continuous.
                    string ln = k == "restart_page" ? "Restart Each Page" : k == "restart_section" ? "Restart Each Section" : "Continuous";
                    return layout + " tab → Page Setup group → Line Numbers → '" + ln + "'।";
                }
                case "hyphenation_on": return layout + " tab → Page Setup group → Hyphenation → 'Automatic' (उसके आगे ✓ आ जाए)।";
                // The cursor goes to the end of the last paragraph. SECT names the break kind, and
                // an unknown key shows the raw value.
                case "section_break_added": return "आखिरी पैरा के अंत में click करें → " + layout + " tab → Breaks → Section Breaks में '" + Name(SECT, k, v) + "'।";
                case "page_break_added": return "आखिरी पैरा के अंत में click करें → Insert → Pages group → 'Page Break' (या " + layout + " → Breaks → Page)।";
                case "column_break_added": return "जहाँ से नया column चाहिए वहाँ click करें → " + layout + " tab → Breaks → 'Column'।";

                // ── Tables ──
                case "table_added":
                {
                    string rows = "", cols = "";
                    // The key is split at its first x into rows and columns, so 3x4 asks for 4
                    // columns and 3 rows. A key with no x after its first character leaves rows
                    // empty and allows any table.
                    int x = k.IndexOf('x');
                    if (x > 0) { rows = k.Substring(0, x); cols = k.Substring(x + 1); }
                    if (rows == "") return newLine + " → Insert → Table → कोई भी Table।";
                    return newLine + " → Insert → Table → 'Insert Table…' → Number of columns: " + cols + ", Number of rows: " + rows + " → OK।";
                }
                // Only the text before the first bar of the value is shown as the style name; an
                // empty value allows any style.
                case "table_style_applied": return "Table के अंदर click करें → " + tblDesign + " → Table Styles में " + (v == "" ? "कोई भी style" : "'" + v.Split('|')[0] + "'") + "।";
                case "table_border_added":
                {
                    // none, outside and inside map to their menu entries, and any other key gives
                    // All Borders.
                    string tb = k == "none" ? "No Border" : k == "outside" ? "Outside Borders" : k == "inside" ? "Inside Borders" : "All Borders";
                    return "पूरी Table select करें (Table के ऊपर-बाएँ कोने वाले ✥ निशान पर click) → " + tblDesign + " → Borders के तीर ▾ → '" + tb + "'।";
                }
                case "table_shading_added":
                {
                    int row;
                    // The phrase is read as a row number. Values 1 to 10 index ORD for the ordinal
                    // word; 0, values above 10 and non-numbers fall back to plain cells.
                    string cells = int.TryParse(p, out row) && row > 0 && row < ORD.Length ? ORD[row] + " row की सभी cells" : "cells";
                    return "Table की " + cells + " select करें → " + tblDesign + " → Shading (बाल्टी) के तीर ▾ → " + Colour(v) + "।";
                }
                // The key row1 names the whole first row; any other key asks for the cells to be
                // merged.
                case "table_merged_cells": return (k == "row1" ? "Table की पहली row की सभी cells" : "जिन cells को जोड़ना है उन्हें") + " select करें → " + tblLayout + " → Merge group → 'Merge Cells'।";
                case "table_align":
                {
                    string ta = k == "center" ? "Center" : k == "right" ? "Right" : "Left";
                    return "Table के अंदर click करें → " + tblLayout + " → Table group → Properties → 'Table' tab → Alignment: '" + ta + "' → OK।";
                }
                case "table_header_repeat": return "Table की पहली row में click करें → " + tblLayout + " → Data group → 'Repeat Header Rows'।";
                case "table_cell_align":
                {
                    string ca;
                    // center alone gives Align Center. Otherwise the key splits at its first
                    // underscore into vertical and horizontal parts, so top_left gives Align Top
                    // Left. A key with no underscore after its first character becomes Align
                    // Center Center.
                    if (k == "center") ca = "Align Center";
                    else
                    {
                        int us = k.IndexOf('_');
                        string vert = us > 0 ? k.Substring(0, us) : "center";
                        string horz = us > 0 ? k.Substring(us + 1) : "center";
                        ca = "Align " + Upper1(vert) + " " + Upper1(horz);
                    }
                    return "पूरी Table select करें (ऊपर-बाएँ कोने वाले ✥ निशान पर click) → " + tblLayout + " → Alignment group → '" + ca + "' (9 buttons में से)।";
                }
                case "table_autofit":
                {
                    // contents and fixed map to their AutoFit entries, and any other key gives
                    // AutoFit Window.
                    string af = k == "contents" ? "AutoFit Contents" : k == "fixed" ? "Fixed Column Width" : "AutoFit Window";
                    return "Table के अंदर click करें → " + tblLayout + " → Cell Size group → AutoFit → '" + af + "'।";
                }

                // ── Objects ──
                case "picture_added": return "Insert → Illustrations group → Pictures / Online Pictures (पुराने में Picture / Clip Art) → कोई भी picture डालें।";
                case "picture_wrap_set": return "Picture पर click करें → Picture Tools Format → Wrap Text → प्रश्न में बताया गया option।";
                case "picture_border_added": return "Picture पर click करें → Picture Tools Format → Picture Border → " + (v == "" ? "कोई भी रंग" : Colour(v)) + "।";
                // SHAPE names the gallery entry. An unknown key shows the raw value, and an empty
                // value allows any shape.
                case "shape_added": return "Insert → Illustrations group → Shapes → '" + Name(SHAPE, k, v == "" ? "कोई भी shape" : v) + "' → page पर mouse से drag करके बनाएँ।";
                case "textbox_added": return "Insert → Text group → Text Box → 'Draw Text Box' (या 'Simple Text Box') → box के अंदर '" + v + "' टाइप करें।";
                case "wordart_added": return "पहले document में कहीं खाली जगह click करें (कोई text select न रहे) → Insert → Text group → WordArt → कोई भी style → box का text हटाकर '" + v + "' टाइप करें।";
                case "smartart_added": return newLine + " → Insert → Illustrations group → SmartArt → कोई भी graphic → OK।";
                case "chart_added": return newLine + " → Insert → Illustrations group → Chart → कोई भी chart → OK (खुली Excel window बंद कर दें)।";
                case "equation_added": return newLine + " → Insert → Symbols group → Equation (π) के तीर ▾ → कोई भी equation।";

                // ── References and review ──
                case "hyperlink_added": return selPhrase + " → Insert → Links group → " + link + " → Address में " + (v == "" ? "कोई भी website" : "www." + v.Replace("www.", "")) + " → OK।";
                case "footnote_added": return "पैरा " + para + " के आखिरी अक्षर के बाद click करें → References → Footnotes group → 'Insert Footnote' → नीचे '" + v + "' टाइप करें।";
                case "endnote_added": return "पैरा " + para + " के आखिरी अक्षर के बाद click करें → References → Footnotes group → 'Insert Endnote' → '" + v + "' टाइप करें।";
                // With a phrase the comment is anchored to the dragged text; without one the
                // cursor is only placed in the paragraph.
                case "comment_added": return (p != "" ? selPhrase : inPara) + " → Review → Comments group → 'New Comment' → '" + v + "' टाइप करें।";
                case "toc_added": return "document के शुरू में click करें → References → Table of Contents → 'Automatic Table 1'।";
                case "bookmark_added": return selPhrase + " → Insert → Links group → Bookmark → Bookmark name: '" + v + "' → Add।";
                case "track_changes_on": return "Review → Tracking group → Track Changes (button दबा हुआ / रंगीन दिखे)।";
                case "date_field_added": return newLine + " → Insert → Text group → 'Date & Time' → कोई भी format → 'Update automatically' ✓ → OK।";
            }
            // null tells ForWord the type is unknown, and ForWord substitutes Fallback.
            return null;
        }

        private static void Split2(string vk, out string kind, out string amt)
        {
            // The split happens only when the underscore is after index 0. With none, kind is the
            // whole key and the amount is empty.
            int at = vk.IndexOf('_');
            kind = at > 0 ? vk.Substring(0, at) : vk;
            amt = at > 0 ? vk.Substring(at + 1) : "";
        }

        // ── एक्सेल ──────────────────────────────────────────────────────────────

        public static string ForExcel(List<QuestionSpec> specs, int ver)
        {
            // Uses the same guards as ForWord: an empty list yields an empty string and a ver of
            // zero or less becomes 16. Any exception from ExcelSteps discards every step gathered
            // so far and leaves only Fallback.
            if (specs == null || specs.Count == 0) return "";
            if (ver <= 0) ver = 16;
            List<string> steps;
            try { steps = ExcelSteps(specs, ver); }
            catch { steps = new List<string> { Fallback }; }
            return Join(SameSelection(steps));
        }

        private static string Join(List<string> steps)
        {
            // A single step is returned without a number. Several are numbered from 1 and joined
            // by newlines, so steps a and b give 1. a, a newline, and 2. b. An empty list yields
            // an empty string.
            if (steps.Count == 1) return steps[0];
            var sb = new StringBuilder();
            for (int i = 0; i < steps.Count; i++) { if (i > 0) sb.Append("\n"); sb.Append(i + 1).Append(". ").Append(steps[i]); }
            return sb.ToString();
        }

        // ── टेबल: display के लिए नाम; न मिले तो fallback ─────────

        internal static string Name(Dictionary<string, string> d, string key, string fallback)
        {
            string v;
            // A null key is looked up as the empty string, because Dictionary.TryGetValue throws
            // on null. Any miss returns fallback unchanged.
            return d.TryGetValue(key ?? "", out v) ? v : fallback;
        }

        // ── रंग: नाम के साथ palette में click की जाने वाली जगह ────────

        private static string Colour(string v)
        {
            // The colour is resolved in this order: the ten standard colours in STD; white, black,
            // gray or grey, and pink by name; theme accents with an optional shade; a
            // seven-character hex code; and finally the raw value in quotes.
            string k = GradeKit.Key(v);
            string std;
            if (STD.TryGetValue(k, out std)) return "नीचे की Standard Colors line में '" + std + "'";
            if (k == "white") return "Theme Colors में 'White' (सबसे ऊपर-बाएँ)";
            if (k == "black") return "Theme Colors में 'Black'";
            if (k == "gray" || k == "grey") return "Theme Colors में कोई भी Gray (स्लेटी) shade";
            if (k == "pink") return "More Colors… में से Pink (गुलाबी)";
            // For a key like accent1_lighter_40, index 6 gives Accent 1. Substring(8) skips
            // accent, the digit and one separator to leave lighter_40, and Digits keeps 40, giving
            // Accent 1, Lighter 40%. Without a lighter or darker word only the accent number is
            // shown.
            if (k.StartsWith("accent") && k.Length >= 7 && char.IsDigit(k[6]))
            {
                string rest = k.Length > 8 ? k.Substring(8) : "";
                string shade = "";
                if (rest.StartsWith("lighter")) shade = ", Lighter " + Digits(rest) + "%";
                else if (rest.StartsWith("darker")) shade = ", Darker " + Digits(rest) + "%";
                return "ऊपर की Theme Colors में 'Accent " + k[6] + shade + "'";
            }
            // The hex branch upper-cases the original value, not the key, for the Hex/RGB box.
            if (k.StartsWith("#") && k.Length == 7) return "More Colors… → Custom → Hex/RGB में " + v.ToUpperInvariant();
            return "'" + v + "'";
        }

        private static string Digits(string s)
        {
            // Keeps only digit characters, in order, so lighter_25 gives 25. A string with no
            // digits gives an empty result.
            var sb = new StringBuilder();
            foreach (char ch in s)
                if (char.IsDigit(ch)) sb.Append(ch);
            return sb.ToString();
        }

        internal static string Inch(string pts)
        {
            double d;
            // Reads the value as points in invariant culture and divides by 72, keeping up to two
            // decimals and adding an inch mark. 36 becomes 0.5" and 90 becomes 1.25". Text that
            // does not parse is returned as it came.
            if (!double.TryParse(pts, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return pts;
            return (d / 72d).ToString("0.##", CultureInfo.InvariantCulture) + "\"";
        }

        internal static string Upper1(string s)
        {
            // Capitalises only the first character with invariant rules and leaves the rest
            // unchanged; null and empty pass through.
            return string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        }

        /// <summary>
        /// The standard colours row, checked by Colour before any other rule. Highlight colours
        /// have their own table because the highlight pen uses different names.
        /// </summary>
        internal static readonly Dictionary<string, string> STD = new Dictionary<string, string> {
            { "dark_red", "Dark Red" }, { "red", "Red" }, { "orange", "Orange" },
            { "yellow", "Yellow" }, { "light_green", "Light Green" }, { "green", "Green" },
            { "light_blue", "Light Blue" }, { "blue", "Blue" }, { "dark_blue", "Dark Blue" }, { "purple", "Purple" } };

        // Highlight पेन की पट्टी के नाम
        internal static readonly Dictionary<string, string> HL = new Dictionary<string, string> {
            { "yellow", "Yellow" }, { "bright_green", "Bright Green" }, { "green", "Bright Green" },
            { "turquoise", "Turquoise" }, { "cyan", "Turquoise" }, { "pink", "Pink" },
            { "blue", "Blue" }, { "red", "Red" }, { "dark_blue", "Dark Blue" }, { "teal", "Teal" },
            { "dark_green", "Green" }, { "violet", "Violet" }, { "dark_red", "Dark Red" },
            { "dark_yellow", "Dark Yellow" }, { "gray25", "Gray-25%" }, { "gray_25", "Gray-25%" },
            { "gray", "Gray-25%" }, { "gray50", "Gray-50%" }, { "gray_50", "Gray-50%" }, { "black", "Black" } };

        // Underline list के नाम
        internal static readonly Dictionary<string, string> ULN = new Dictionary<string, string> {
            { "single", "Single (पहली line)" }, { "double", "Double (दोहरी line)" },
            { "thick", "Thick (मोटी line)" }, { "dotted", "Dotted (बिंदीदार)" },
            { "dash", "Dash (डैश वाली)" }, { "dashed", "Dash (डैश वाली)" },
            { "dot_dash", "Dot-Dash" }, { "dot_dot_dash", "Dot-Dot-Dash" },
            { "wavy", "Wave (लहरदार)" }, { "words", "Words only" },
            { "words_only", "Words only" }, { "dash_long", "Long Dash" },
            { "wavy_double", "Double Wave" }, { "wavy_heavy", "Heavy Wave" } };

        // पेज और पैराग्राफ बॉर्डर के Style नाम
        internal static readonly Dictionary<string, string> LSN = new Dictionary<string, string> {
            { "single", "सीधी एक line" }, { "double", "दोहरी line (Double)" },
            { "dotted", "बिंदीदार (Dotted)" }, { "dashed", "डैश वाली (Dashed)" },
            { "thin_thick", "पतली-मोटी (Thin-Thick)" }, { "thick_thin", "मोटी-पतली (Thick-Thin)" },
            { "wavy", "लहरदार (Wavy)" }, { "triple", "तिहरी (Triple)" }, { "dot_dash", "Dot-Dash" } };

        // बॉर्डर की मोटाई (Width)
        internal static readonly Dictionary<string, string> BW = new Dictionary<string, string> {
            { "0.25", "¼ pt" }, { "0.5", "½ pt" }, { "0.75", "¾ pt" }, { "1", "1 pt" },
            { "1.5", "1½ pt" }, { "2.25", "2¼ pt" }, { "3", "3 pt" }, { "4.5", "4½ pt" }, { "6", "6 pt" } };

        // बुलेट और नंबरिंग लाइब्रेरी के चिह्न
        internal static readonly Dictionary<string, string> BUL = new Dictionary<string, string> {
            { "filled_round", "● (भरा गोल)" }, { "hollow_round", "o (खाली गोल)" },
            { "square", "▪ (चौकोर)" }, { "diamond", "❖ (चार हीरे)" },
            { "arrow", "➢ (तीर)" }, { "check", "✓ (सही का निशान)" } };

        /// <summary>
        /// Numbering Library labels keyed by numeral kind and punctuation. number_list_para shows
        /// the sample sequence so the user can spot the matching tile.
        /// </summary>
        internal static readonly Dictionary<string, string> NUM = new Dictionary<string, string> {
            { "arabic_dot", "1.  2.  3." }, { "arabic_paren", "1)  2)  3)" },
            { "upper_roman_dot", "I.  II.  III." }, { "lower_roman_dot", "i.  ii.  iii." },
            { "upper_alpha_dot", "A.  B.  C." }, { "lower_alpha_dot", "a.  b.  c." },
            { "lower_alpha_paren", "a)  b)  c)" }, { "upper_alpha_paren", "A)  B)  C)" } };

        /// <summary>
        /// Change Case menu labels, each written in the case it applies; used by case_para and
        /// case_phrase.
        /// </summary>
        internal static readonly Dictionary<string, string> CASEN = new Dictionary<string, string> {
            { "upper", "UPPERCASE" }, { "lower", "lowercase" },
            { "title", "Capitalize Each Word" }, { "sentence", "Sentence case." },
            { "toggle", "tOGGLE cASE" } };

        /// <summary>
        /// Style gallery names for style_para. heading_para builds its label from the value instead
        /// of using this table.
        /// </summary>
        internal static readonly Dictionary<string, string> STYLEN = new Dictionary<string, string> {
            { "title", "Title" }, { "subtitle", "Subtitle" }, { "quote", "Quote" },
            { "intense_quote", "Intense Quote" }, { "no_spacing", "No Spacing" }, { "normal", "Normal" },
            { "list_paragraph", "List Paragraph" }, { "heading1", "Heading 1" },
            { "heading2", "Heading 2" }, { "heading3", "Heading 3" } };

        // Text Shadow — group, नए Word का नाम, पुराने Word का नाम
        internal static readonly Dictionary<string, string[]> SHADOW = new Dictionary<string, string[]> {
            { "outer_bottom_right", new string[] { "Outer", "Offset: Bottom Right", "Offset Diagonal Bottom Right" } },
            { "outer_bottom", new string[] { "Outer", "Offset: Bottom", "Offset Bottom" } },
            { "outer_bottom_left", new string[] { "Outer", "Offset: Bottom Left", "Offset Diagonal Bottom Left" } },
            { "outer_right", new string[] { "Outer", "Offset: Right", "Offset Right" } },
            { "outer_left", new string[] { "Outer", "Offset: Left", "Offset Left" } },
            { "outer_top_right", new string[] { "Outer", "Offset: Top Right", "Offset Diagonal Top Right" } },
            { "outer_top", new string[] { "Outer", "Offset: Top", "Offset Top" } },
            { "outer_top_left", new string[] { "Outer", "Offset: Top Left", "Offset Diagonal Top Left" } },
            { "outer_center", new string[] { "Outer", "Offset: Center", "Offset Center" } },
            { "inner_top_left", new string[] { "Inner", "Inside: Top Left", "Inside Diagonal Top Left" } },
            { "inner_center", new string[] { "Inner", "Inside: Center", "Inside Center" } } };

        // Reflection की तस्वीरें — गैलरी में दिखने वाले नाम
        internal static readonly Dictionary<string, string> REFL = new Dictionary<string, string> {
            { "tight_touching", "Tight Reflection, touching" }, { "half_touching", "Half Reflection, touching" },
            { "full_touching", "Full Reflection, touching" }, { "tight_4pt", "Tight Reflection, 4 pt offset" },
            { "half_4pt", "Half Reflection, 4 pt offset" }, { "full_4pt", "Full Reflection, 4 pt offset" },
            { "tight_8pt", "Tight Reflection, 8 pt offset" }, { "half_8pt", "Half Reflection, 8 pt offset" },
            { "full_8pt", "Full Reflection, 8 pt offset" } };

        /// <summary>
        /// Margin preset names for Word page_margin; an unknown key shows the raw value.
        /// </summary>
        internal static readonly Dictionary<string, string> MARGIN = new Dictionary<string, string> {
            { "normal", "Normal" }, { "narrow", "Narrow" }, { "moderate", "Moderate" },
            { "wide", "Wide" }, { "mirrored", "Mirrored" }, { "office2003", "Office 2003 Default" } };

        /// <summary>
        /// Paper size labels shared by Word page_size and Excel sheet_paper_size.
        /// </summary>
        internal static readonly Dictionary<string, string> SIZE = new Dictionary<string, string> {
            { "letter", "Letter" }, { "a4", "A4" }, { "legal", "Legal" },
            { "a5", "A5" }, { "a3", "A3" }, { "b5", "B5" }, { "executive", "Executive" } };

        /// <summary>
        /// Page Number format labels for page_number_format.
        /// </summary>
        internal static readonly Dictionary<string, string> PFMT = new Dictionary<string, string> {
            { "upper_roman", "I, II, III, ..." }, { "lower_roman", "i, ii, iii, ..." },
            { "upper_letter", "A, B, C, ..." }, { "lower_letter", "a, b, c, ..." },
            { "arabic", "1, 2, 3, ..." } };

        /// <summary>
        /// Section break kinds listed under Breaks, used by section_break_added.
        /// </summary>
        internal static readonly Dictionary<string, string> SECT = new Dictionary<string, string> {
            { "next_page", "Next Page" }, { "continuous", "Continuous" },
            { "even_page", "Even Page" }, { "odd_page", "Odd Page" } };

        /// <summary>
        /// Shapes gallery names for shape_added, with a fallback that depends on whether the value
        /// is empty.
        /// </summary>
        internal static readonly Dictionary<string, string> SHAPE = new Dictionary<string, string> {
            { "smiley", "Smiley Face" }, { "heart", "Heart" }, { "sun", "Sun" }, { "moon", "Moon" },
            { "star5", "5-Point Star" }, { "octagon", "Octagon" }, { "right_arrow", "Right Arrow" },
            { "can", "Can (Cylinder)" }, { "cube", "Cube" }, { "lightning", "Lightning Bolt" },
            { "cloud", "Cloud" }, { "hexagon", "Hexagon" }, { "pentagon", "Regular Pentagon" },
            { "oval", "Oval" }, { "diamond", "Diamond" }, { "rectangle", "Rectangle" },
            { "triangle", "Isosceles Triangle" } };

        // पहली, दूसरी, …
        private static readonly string[] ORD = new string[] { "", "पहली", "दूसरी", "तीसरी", "चौथी", "पाँचवीं", "छठी", "सातवीं", "आठवीं", "नौवीं", "दसवीं" };

        /// <summary>
        /// Used only by the Excel chart_type step. Each entry is a path fragment of chart family
        /// and variant, and an unknown key becomes a phrase asking for the chart named in the
        /// question.
        /// </summary>
        internal static readonly Dictionary<string, string> CHART = new Dictionary<string, string> {
            { "column", "Column → कोई भी Column chart" }, { "column_clustered", "Column → 2-D 'Clustered Column'" },
            { "column_stacked", "Column → 2-D 'Stacked Column'" }, { "column_stacked100", "Column → '100% Stacked Column'" },
            { "3d_column_clustered", "Column → '3-D Clustered Column'" }, { "3d_column", "Column → '3-D Column'" },
            { "bar", "Bar → कोई भी Bar chart" }, { "bar_clustered", "Bar → 2-D 'Clustered Bar'" },
            { "bar_stacked", "Bar → 2-D 'Stacked Bar'" }, { "bar_stacked100", "Bar → '100% Stacked Bar'" },
            { "3d_bar_clustered", "Bar → '3-D Clustered Bar'" }, { "line", "Line → कोई भी Line chart" },
            { "line_simple", "Line → 2-D 'Line' (पहला)" }, { "line_markers", "Line → 'Line with Markers'" },
            { "line_stacked", "Line → 'Stacked Line'" }, { "3d_line", "Line → '3-D Line'" },
            { "pie", "Pie → कोई भी Pie chart" }, { "pie_simple", "Pie → 2-D 'Pie' (पहला)" },
            { "pie_exploded", "Pie → 'Exploded Pie'" }, { "3d_pie", "Pie → '3-D Pie'" },
            { "doughnut", "Pie → 'Doughnut'" }, { "area", "Area → कोई भी Area chart" },
            { "scatter", "Scatter → कोई भी" }, { "radar", "Radar → कोई भी" } };

        /// <summary>
        /// Number Format box labels for cell_number_format, consulted after that step's special
        /// cases. Several keys point at the same label, such as date and short_date.
        /// </summary>
        internal static readonly Dictionary<string, string> NFMT = new Dictionary<string, string> {
            { "general", "General" }, { "number", "Number" },
            { "number_0dp", "Number (फिर Decrease Decimal से 0 decimal)" }, { "number_2dp", "Number (2 decimal वाला)" },
            { "currency", "Currency" }, { "accounting", "Accounting" },
            { "short_date", "Short Date" }, { "long_date", "Long Date" }, { "date", "Short Date" },
            { "time", "Time" }, { "percent", "Percentage" }, { "percent_0dp", "Percentage (0 decimal)" },
            { "percent_2dp", "Percentage (2 decimal)" }, { "fraction", "Fraction" },
            { "scientific", "Scientific" }, { "text", "Text" } };

        /// <summary>
        /// Pattern Style names for cell_fill_pattern; an unknown key shows the raw value.
        /// </summary>
        internal static readonly Dictionary<string, string> PATN = new Dictionary<string, string> {
            { "gray75", "75% Gray" }, { "gray50", "50% Gray" }, { "gray25", "25% Gray" },
            { "gray12", "12.5% Gray" }, { "gray6", "6.25% Gray" },
            { "horizontal", "Horizontal Stripe" }, { "vertical", "Vertical Stripe" },
            { "down", "Reverse Diagonal Stripe" }, { "up", "Diagonal Stripe" },
            { "checker", "Diagonal Crosshatch" }, { "grid", "Thin Horizontal Crosshatch" } };

        // ── एक्सेल: गणना वाले cells ──

        private sealed class CellCalc
        {
            /// <summary>
            /// MinRow and MaxRow start at the extreme int values, so the first parsed row sets
            /// both. A MinRow still at int.MaxValue means no address parsed, which RowExample and
            /// CalcStep both test.
            /// </summary>
            public int MinRow = int.MaxValue, MaxRow = int.MinValue;
            /// <summary>
            /// Column of the first parsed address only. Later addresses in other columns widen the
            /// row span but never change it.
            /// </summary>
            public string Col;
            /// <summary>
            /// Upper-cased function names without duplicates, in arrival order. Funcs[0] is the one
            /// used in example formulas.
            /// </summary>
            public readonly List<string> Funcs = new List<string>();
            /// <summary>
            /// Operator characters in arrival order without duplicates; = is never stored here.
            /// </summary>
            public readonly List<string> Ops = new List<string>();
            /// <summary>
            /// Expected-answer lines in the form B2 = 50, shown under the step.
            /// </summary>
            public readonly List<string> Values = new List<string>();
            /// <summary>
            /// Set by cell_formula_exact; the last such check for the group wins, and it outranks
            /// every derived formula.
            /// </summary>
            public string Exact;
            public void Add(string addr)
            {
                // Each colon-separated part is parsed separately, so C2:C10 sets Col to C, MinRow
                // to 2 and MaxRow to 10. Parts that ParseCell rejects are skipped.
                foreach (string part in (addr ?? "").Split(':'))
                {
                    string col; int row;
                    if (!QuestionGuide.ParseCell(part, out col, out row)) continue;
                    if (Col == null) Col = col;
                    if (row < MinRow) MinRow = row;
                    if (row > MaxRow) MaxRow = row;
                }
            }
        }

        private static bool ParseCell(string addr, out string col, out int row)
        {
            // Trims, removes every $, and upper-cases. The leading letters become the column and
            // the rest must parse as an int. $b$12 gives B and 12, while 12 alone or B alone
            // fails.
            addr = (addr ?? "").Trim().Replace("$", "").ToUpperInvariant();
            var sb = new StringBuilder();
            int i = 0;
            while (i < addr.Length && char.IsLetter(addr[i])) sb.Append(addr[i++]);
            col = sb.ToString();
            return int.TryParse(addr.Substring(i), out row) && col.Length > 0;
        }

        private static string GroupKey(string ph)
        {
            string col; int row;
            // Groups checks by the first cell of the phrase. Rows below 13 share one key per
            // column (C#data), while rows 13 and up each get their own key (C#14), so C2, C3 and
            // C2:C10 land in one CellCalc. A phrase that does not parse is grouped by its
            // upper-cased text.
            if (!ParseCell((ph ?? "").Split(':')[0], out col, out row)) return (ph ?? "").ToUpperInvariant();
            return col + (row >= 13 ? "#" + row : "#data");
        }

        /// <summary>
        /// Matches an upper-case range with one- or two-letter columns such as B2:D9. The pattern
        /// is case sensitive, so lower-case ranges in the question are not seen.
        /// </summary>
        private static readonly Regex RxRange = new Regex(@"\b([A-Z]{1,2})(\d+):([A-Z]{1,2})(\d+)\b");
        /// <summary>
        /// Matches a parenthesised chain of single column letters joined by + - * /, such as (C -
        /// B) or (C+D+E). Group 1 is the first letter and group 2 the rest of the chain.
        /// </summary>
        private static readonly Regex RxOpCols = new Regex(@"\(\s*([A-Z])((?:\s*[-+*/]\s*[A-Z])+)\s*\)");
        /// <summary>
        /// Matches three single column letters written as a list, such as C, D and F.
        /// </summary>
        private static readonly Regex RxListCols = new Regex(@"\b([A-Z]),\s*([A-Z])\s+and\s+([A-Z])\b");

        // प्रश्न में दिया गया वह range जिसमें यह cell आता है और जो cell के नाम के सबसे पास लिखा है
        private static string NearRange(string qtext, string cell)
        {
            // Returns null for empty text or cell, or when the cell name never appears as a whole
            // word in the question.
            if (string.IsNullOrEmpty(qtext) || string.IsNullOrEmpty(cell)) return null;
            var pos = Regex.Matches(qtext, @"\b" + cell + @"\b");
            if (pos.Count == 0) return null;
            // A range is kept only if the cell lies inside it: the column must fall between the
            // range columns by ordinal comparison, the row between its rows, and the first range
            // column must have as many letters as the cell's column.
            string clCol; int clRow; ParseCell(cell, out clCol, out clRow);
            string best = null; int bestDist = int.MaxValue;
            foreach (Match m in RxRange.Matches(qtext))
            {
                string c1 = m.Groups[1].Value, c2 = m.Groups[3].Value;
                int r1 = int.Parse(m.Groups[2].Value), r2 = int.Parse(m.Groups[4].Value);
                if (string.Compare(c1, clCol, StringComparison.Ordinal) > 0 || string.Compare(clCol, c2, StringComparison.Ordinal) > 0
                    || r1 > clRow || clRow > r2) continue;
                if (c1.Length != clCol.Length) continue;
                // Distance is measured from each mention of the cell to the start of the range,
                // and the smallest distance wins; on a tie the earlier range stays. For D5 written
                // next to B2:D9 and far from A1:F20, B2:D9 is returned.
                foreach (Match p in pos)
                {
                    int d = Math.Abs(p.Index - m.Index);
                    if (d < bestDist) { bestDist = d; best = m.Value; }
                }
            }
            return best;
        }

        private static bool IsOperator(string v)
        {
            // The single-character values that cell_formula treats as operators. = counts here,
            // but ExcelSteps does not store it.
            return v == "+" || v == "-" || v == "*" || v == "/" || v == "=" || v == "^" || v == "&";
        }

        private static string RowExample(string qtext, CellCalc c)
        {
            // Builds an example formula for the top row of a filled-down range from patterns in
            // the question, or returns null. With row 2 and no functions, (C - B) gives =C2-B2.
            // With SUM and a list C, D and F, or a chain (C+D+E+F), it gives =SUM(C2:F2) from the
            // first and last letters.
            if (string.IsNullOrEmpty(qtext) || c.MinRow == int.MaxValue) return null;
            string n = c.MinRow.ToString(CultureInfo.InvariantCulture);
            var op = RxOpCols.Match(qtext);
            // (C - B) जैसा कोष्ठक और कोई function नहीं → =C2-B2
            if (op.Success && c.Funcs.Count == 0)
            {
                // Spaces in the chain are dropped because each operator and letter pair is written
                // again with the row number attached.
                var sb = new StringBuilder("=").Append(op.Groups[1].Value).Append(n);
                foreach (Match m in Regex.Matches(op.Groups[2].Value, @"([-+*/])\s*([A-Z])"))
                    sb.Append(m.Groups[1].Value).Append(m.Groups[2].Value).Append(n);
                return sb.ToString();
            }
            var list = RxListCols.Match(qtext);
            if (c.Funcs.Count > 0)
            {
                string f = c.Funcs[0];
                // With a function present, the list form is tried before the parenthesised chain.
                // The range runs from the first to the third listed letter, so the middle letter
                // only matters in that it lies between them.
                if (list.Success) return "=" + f + "(" + list.Groups[1].Value + n + ":" + list.Groups[3].Value + n + ")";
                if (op.Success)
                {
                    // कोष्ठक में सभी सेल — SUM(C3:F3)
                    var cols = Regex.Matches(op.Value, @"[A-Z]");
                    if (cols.Count >= 2)
                        return "=" + f + "(" + cols[0].Value + n + ":" + cols[cols.Count - 1].Value + n + ")";
                }
                // A function with neither pattern in the question gives null, and CalcStep falls
                // back to a worded hint.
                return null;
            }
            // Without functions, a list joined by the first operator gives, for Ops of + and row
            // 2, =C2+D2+F2.
            if (list.Success && c.Ops.Count > 0)
                return "=" + list.Groups[1].Value + n + c.Ops[0] + list.Groups[2].Value + n + c.Ops[0] + list.Groups[3].Value + n;
            return null;
        }

        private static string CalcStep(CellCalc c, string qtext)
        {
            // Renders one CellCalc as a click-type-Enter step. A range over more than one row gets
            // a first-row formula from RowExample plus a Fill Handle drag to the last row. A
            // single cell tries the subtraction wording and then NearRange. An exception while
            // deriving the formula leaves it null.
            string col = c.Col ?? "";
            // down needs at least one parsed row and MaxRow above MinRow. first is the column plus
            // MinRow, or the column alone when nothing parsed.
            bool down = c.MinRow != int.MaxValue && c.MaxRow > c.MinRow;
            string first = col + (c.MinRow == int.MaxValue ? "" : c.MinRow.ToString(CultureInfo.InvariantCulture));
            string last = down ? col + c.MaxRow.ToString(CultureInfo.InvariantCulture) : "";
            string formula = null;
            try
            {
                if (down) formula = RowExample(qtext, c);
                else
                {
                    // This case-insensitive pattern fits questions that subtract one range total
                    // from another. With text subtract the total of B2:B5 from the total of C2:C5,
                    // and checks of exactly SUM and one minus, the formula is
                    // =SUM(C2:C5)-SUM(B2:B5). near is then cleared so the branches below cannot
                    // replace it.
                    var sub = Regex.Match(qtext ?? "", @"subtract the total of ([A-Z]{1,2}\d+:[A-Z]{1,2}\d+) from the total of ([A-Z]{1,2}\d+:[A-Z]{1,2}\d+)", RegexOptions.IgnoreCase);
                    string near = NearRange(qtext, first);
                    if (sub.Success && c.Funcs.Count == 1 && c.Funcs[0] == "SUM" && c.Ops.Count == 1 && c.Ops[0] == "-")
                    { formula = "=SUM(" + sub.Groups[2].Value + ")-SUM(" + sub.Groups[1].Value + ")"; near = null; }
                    // One function and no operator put the nearest range in its argument, as
                    // =AVERAGE(B2:B9). Two functions and one operator apply both to the same
                    // range, as =MAX(B2:B9)-MIN(B2:B9). Any other mix leaves formula null.
                    if (near != null && c.Funcs.Count == 1 && c.Ops.Count == 0) formula = "=" + c.Funcs[0] + "(" + near + ")";
                    else if (near != null && c.Funcs.Count == 2 && c.Ops.Count == 1 && qtext.IndexOf(c.Funcs[0] + " - " + c.Funcs[1], StringComparison.OrdinalIgnoreCase) >= 0)
                        formula = "=" + c.Funcs[0] + "(" + near + ")" + c.Ops[0] + c.Funcs[1] + "(" + near + ")";
                    else if (near != null && c.Funcs.Count == 2 && c.Ops.Count == 1)
                        formula = "=" + c.Funcs[0] + "(" + near + ")" + c.Ops[0] + c.Funcs[1] + "(" + near + ")";
                }
            }
            catch { formula = null; }

            var sb = new StringBuilder();
            sb.Append("Cell ").Append(first).Append(" में click करें और ");
            // The wording is chosen in this order: the exact formula (with = added if missing),
            // then the derived formula, then generic hints built from the function and operator
            // lists, then a plain request for a formula.
            if (!string.IsNullOrEmpty(c.Exact)) sb.Append("यह formula लिखें: ").Append(c.Exact.StartsWith("=") ? c.Exact : "=" + c.Exact);
            else if (formula != null) sb.Append("formula लिखें: ").Append(formula);
            else if (c.Funcs.Count > 0 && c.Ops.Count > 0)
                sb.Append("एक ही formula में ").Append(string.Join(", ", c.Funcs.ToArray())).Append(" और '")
                  .Append(string.Join("', '", c.Ops.ToArray())).Append("' का प्रयोग करें, जैसे =")
                  .Append(c.Funcs[0]).Append("(…)").Append(c.Ops[0]).Append(c.Funcs.Count > 1 ? c.Funcs[1] : c.Funcs[0]).Append("(…) — कोष्ठक में प्रश्न में बताए cells");
            else if (c.Funcs.Count > 0) sb.Append("=").Append(c.Funcs[0]).Append("(…) formula लिखें — कोष्ठक में प्रश्न में बताए गए cells");
            else if (c.Ops.Count > 0)
                sb.Append("= से शुरू करके प्रश्न में बताए cells को '")
                  .Append(string.Join("', '", c.Ops.ToArray())).Append("' से जोड़ने वाला formula लिखें");
            else sb.Append("प्रश्न के हिसाब से formula (= से शुरू) लिखें");
            sb.Append(" → Enter।");
            // Only filled-down groups get the drag instruction, from the first cell down to last.
            if (down) sb.Append(" फिर ").Append(first).Append(" को select करके उसके नीचे-दाएँ कोने के छोटे ■ (Fill Handle) को ").Append(last).Append(" तक drag करें।");
            if (c.Values.Count > 0)
            {
                sb.Append("\n   सही उत्तर: ");
                // Up to four expected values are listed on an indented new line, followed by an
                // ellipsis when there are more. Six values show the first four and then ….
                int n = Math.Min(c.Values.Count, 4);
                for (int i = 0; i < n; i++) { if (i > 0) sb.Append(",  "); sb.Append(c.Values[i]); }
                if (c.Values.Count > n) sb.Append(" …");
            }
            return sb.ToString();
        }

        private static List<string> ExcelSteps(List<QuestionSpec> specs, int ver)
        {
            // Collects Excel steps in spec order in one list that mixes fixed strings and CellCalc
            // groups, so a calculation appears where its first check appeared. Two passes first
            // find the cells that receive a hyperlink and then the text value for each of them.
            // CellCalc objects are rendered only after every spec is read, so later checks for the
            // same group still count.
            var steps = new List<string>();
            // hyperlink वाली cells का text hyperlink के step में 'Text to display' बनता है
            var hlLinked = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var sp in specs)
                if ((sp.check_type ?? "").Trim() == "cell_hyperlink_added") hlLinked.Add((sp.phrase ?? "").Trim());
            var hlText = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var sp in specs)
            {
                string ht = (sp.check_type ?? "").Trim(), hp = (sp.phrase ?? "").Trim();
                // For a hyperlinked cell, the last value or display check wins. The comparer
                // ignores case, so b2 and B2 match.
                if (ht == "cell_value" || ht == "cell_display") { if (hlLinked.Contains(hp)) hlText[hp] = (sp.value1 ?? "").Trim(); }
            }
            var calcs = new Dictionary<string, CellCalc>(StringComparer.OrdinalIgnoreCase);
            var order = new List<object>();          // इसी क्रम में: स्थिर step (string) या गणना (CellCalc)
            string qtext = "";                        // प्रश्न का text
            foreach (var sp in specs)
            {
                string tx = (sp.text ?? "").Trim();
                // The first spec with non-empty text that does not start with (combo supplies the
                // only question text; every formula derivation in CalcStep reads it.
                if (tx != "" && !tx.StartsWith("(combo")) { qtext = tx; break; }
            }

            foreach (var sp in specs)
            {
                string type = (sp.check_type ?? "").Trim();
                string phrase = (sp.phrase ?? "").Trim();
                string valText = (sp.value1 ?? "").Trim();
                {
                    if (type == "cell_value" || type == "cell_display" || type == "cell_formula"
                        || type == "cell_formula_func" || type == "cell_formula_exact")
                    {
                        // Value checks on hyperlinked cells produce no step of their own; their
                        // text reaches the hyperlink step as Text to display.
                        if ((type == "cell_value" || type == "cell_display") && hlLinked.Contains(phrase)) continue;
                        bool isVal = type == "cell_value" || type == "cell_display";
                        double dummy;
                        // A non-numeric value is text the user types, so it becomes a separate
                        // step. A numeric value instead joins a CellCalc as an expected result of
                        // a formula.
                        bool numeric = double.TryParse(valText, NumberStyles.Float, CultureInfo.InvariantCulture, out dummy);
                        if (isVal && !numeric)
                        {
                            order.Add("Cell " + phrase.ToUpperInvariant() + " में click करके '" + valText + "' टाइप करें और Enter दबाएँ।");
                            continue;
                        }
                        // The group key keeps the data-row cells of one column together. The first
                        // check for a key creates the CellCalc and fixes its place in order.
                        string grp = GroupKey(phrase);
                        CellCalc c;
                        if (!calcs.TryGetValue(grp, out c))
                        {
                            c = new CellCalc();
                            calcs[grp] = c;
                            order.Add(c);
                        }
                        c.Add(phrase);
                        if (type == "cell_formula_func")
                        {
                            if (!c.Funcs.Contains(valText.ToUpperInvariant())) c.Funcs.Add(valText.ToUpperInvariant());
                        }
                        else if (type == "cell_formula")
                        {
                            // cell_formula values that are operators go to Ops, and any other
                            // non-empty value is taken as a function name, upper-cased and
                            // de-duplicated.
                            if (IsOperator(valText))
                            {
                                // '=' तो हर formula में होता है
                                if (valText != "=" && !c.Ops.Contains(valText)) c.Ops.Add(valText);
                            }
                            else if (valText != "" && !c.Funcs.Contains(valText.ToUpperInvariant())) c.Funcs.Add(valText.ToUpperInvariant());
                        }
                        else if (type == "cell_formula_exact")
                        {
                            c.Exact = valText;
                        }
                        else
                        {
                            // Stored as a B2 = 50 style line for the answer list, skipping exact
                            // repeats.
                            string vv = phrase.ToUpperInvariant() + " = " + valText;
                            if (!c.Values.Contains(vv)) c.Values.Add(vv);
                        }
                        continue;
                    }
                    {
                        string step;
                        // A null result or an exception from ExcelStep becomes Fallback. The
                        // de-duplication below keeps one copy of it.
                        try { step = ExcelStep(sp, ver, hlText); } catch { step = null; }
                        if (string.IsNullOrEmpty(step)) step = Fallback;
                        order.Add(step);
                    }
                }
            }

            foreach (var o in order)
            {
                // Strings pass through unchanged, and each CellCalc is rendered now with the
                // shared question text. A step whose text was already added keeps only its first
                // position.
                string t = o as string ?? CalcStep((CellCalc)o, qtext);
                if (!steps.Contains(t)) steps.Add(t);
            }
            return steps;
        }

        private static string ExcelStep(QuestionSpec s, int ver, Dictionary<string, string> display)
        {
            // Maps one non-calculation Excel check to an instruction by trimmed check_type, or
            // returns null for unknown types. display carries hyperlink text prepared by
            // ExcelSteps. ver 15 and above names the Chart Design path for chart elements, and
            // lower versions the Chart Tools Layout tab.
            string type = (s.check_type ?? "").Trim();
            string v = (s.value1 ?? "").Trim();
            string k = GradeKit.Key(v);
            string p = (s.phrase ?? "").Trim();
            string font = "Home → Font group के कोने वाला छोटा तीर ↘ (Format Cells)";
            string align = "Home → Alignment group के कोने वाला छोटा तीर ↘ (Format Cells → Alignment tab)";
            // B2:D5 gives a drag over that range, B2 a click on that cell, and an empty phrase a
            // generic request to select cells.
            string target = p == "" ? "cells select करें" : (p.Contains(":") ? p + " को select करें (पहले cell से आखिरी cell तक drag)" : "Cell " + p + " पर click करें");
            string chartSel = ver >= 15 ? "Chart पर click → Chart Tools Design (नए में: Chart Design) → Add Chart Element"
                                       : "Chart पर click → Chart Tools → Layout tab";

            switch (type)
            {
                // ── Font ──
                case "cell_bold": return target + " → Home → Font group → Bold (B)।";
                case "cell_italic": return target + " → Home → Font group → Italic (I)।";
                case "cell_underline": return target + " → Home → Font group → Underline (U)।";
                case "cell_underline_double": return target + " → Home → Font group → Underline (U) के तीर ▾ → 'Double Underline'।";
                case "cell_underline_style":
                {
                    // double, single_accounting and double_accounting map to their entries, and
                    // any other key gives Single.
                    string ultypeged = k == "double" ? "Double" : k == "single_accounting" ? "Single Accounting"
                        : k == "double_accounting" ? "Double Accounting" : "Single";
                    return target + " → " + font + " → Font tab → Underline: '" + ultypeged + "' → OK।";
                }
                case "cell_strike": return target + " → " + font + " → Font tab → Effects में 'Strikethrough' ✓ → OK।";
                case "cell_superscript": return target + " → " + font + " → Font tab → Effects में 'Superscript' ✓ → OK।";
                case "cell_subscript": return target + " → " + font + " → Font tab → Effects में 'Subscript' ✓ → OK।";
                case "cell_font_name": return target + " → Home → Font box (Calibri वाला) में '" + v + "' चुनें।";
                case "font_size_cell": return target + " → Home → Font Size box (11 वाला) में " + v + " लिखकर Enter (या list से चुनें)।";
                case "cell_font_color": return target + " → Home → Font group → Font Color (A) के तीर ▾ → " + Colour(v) + "।";
                case "cell_fill": return target + " → Home → Font group → Fill Color (पेंट की बाल्टी) के तीर ▾ → " + Colour(v) + "।";
                case "cell_fill_pattern": return target + " → " + font + " → Fill tab → Pattern Style ▾ → '" + Name(PATN, k, v) + "' → OK।";
                case "cell_style": return target + " → Home → Styles group → Cell Styles → '" + v + "'।";

                // ── Borders ──
                case "cell_border":
                case "cell_border_edge":
                {
                    // cell_border reduces its key to thick_box, all or outside, with outside for
                    // any other value. cell_border_edge passes the key straight to the label
                    // switch, where an unknown key asks for the border named in the question.
                    string bk = type == "cell_border"
                        ? (k == "thick" ? "thick_box" : k == "all" ? "all" : "outside")
                        : k;
                    string label;
                    switch (bk)
                    {
                        case "all": label = "All Borders"; break;
                        case "outside": label = "Outside Borders"; break;
                        // From ver 16 the thick outline entry has a different name, so the label
                        // follows ver.
                        case "thick_box": label = ver >= 16 ? "Thick Outside Borders" : "Thick Box Border"; break;
                        case "bottom": label = "Bottom Border"; break;
                        case "top": label = "Top Border"; break;
                        case "left": label = "Left Border"; break;
                        case "right": label = "Right Border"; break;
                        case "none": label = "No Border"; break;
                        case "bottom_double": label = "Bottom Double Border"; break;
                        case "thick_bottom": label = "Thick Bottom Border"; break;
                        case "top_bottom": label = "Top and Bottom Border"; break;
                        case "top_thick_bottom": label = "Top and Thick Bottom Border"; break;
                        case "top_double_bottom": label = "Top and Double Bottom Border"; break;
                        default: label = "प्रश्न में बताया गया border"; break;
                    }
                    return target + " → Home → Font group → Borders (田) के तीर ▾ → '" + label + "'।";
                }
                case "cell_border_all": return target + " → Home → Borders (田) के तीर ▾ → 'All Borders'।";
                case "cell_border_style":
                    // Known keys name the line in the Line Style box and other values show raw.
                    // Presets Outline applies the chosen style to the outer edge.
                    string styleName = k == "dashed" ? "डैश वाली line"
                        : k == "dotted" ? "बिंदीदार line" : k == "double" ? "दोहरी line (Double)"
                        : k == "thick" ? "सबसे मोटी line" : k == "medium" ? "बीच की मोटी line"
                        : k == "hair" ? "सबसे पतली बिंदीदार line" : v;
                    return target + " → " + font + " → Border tab → Line Style में '" + styleName + "' → Presets में 'Outline' → OK।";
                case "cell_border_color": return target + " → " + font + " → Border tab → Color ▾ → " + Colour(v) + " → Presets में 'Outline' → OK।";

                // ── Number format ──
                case "cell_number_format":
                    // Order matters here. comma, percent (the key or a bare %), accounting,
                    // percent_2dp, 0.00 and ₹ are tested before the NFMT lookup. A format matched
                    // by none of them sends the user to More Number Formats.
                    if (k == "comma") return target + " → Home → Number group → Comma Style ( , ) button।";
                    if (k == "percent" || v == "%") return target + " → Home → Number group → Percent Style ( % ) button।";
                    if (k == "accounting") return target + " → Home → Number group → Accounting Number Format (₹/$ वाला) button।";
                    if (k == "percent_2dp") return target + " → Home → Number group → Percent Style ( % ), फिर Increase Decimal दो बार (या Format Cells → Number → Percentage, Decimal places 2)।";
                    if (v == "0.00") return target + " → Home → Number group → Number Format box ▾ → 'Number' (2 decimal)।";
                    if (v == "₹") return target + " → Home → Number Format box ▾ → 'Currency' (₹ symbol)।";
                    string withDp;
                    if (NFMT.TryGetValue(k, out withDp)) return target + " → Home → Number group → Number Format box (General वाला) ▾ → '" + withDp + "'।";
                    return target + " → Home → Number group → Number Format box ▾ → 'More Number Formats…' → प्रश्न में बताया गया format।";
                case "cell_decimals": return target + " → Home → Number group → Increase / Decrease Decimal button से " + v + " decimal तक (या Format Cells → Number → Decimal places: " + v + ")।";
                case "cell_currency": return target + " → Home → Number Format box ▾ → 'Currency'" + (v != "" ? " (" + v + " symbol)" : "") + "।";
                case "cell_percent": return target + " → Home → Number group → Percent Style ( % )।";
                case "cell_date_format": return target + " → Home → Number Format box ▾ → '" + (k.StartsWith("long") ? "Long Date" : "Short Date") + "'।";

                // ── Alignment ──
                case "cell_align":
                    // center, right and left use ribbon buttons; the other named alignments use
                    // the Format Cells dialog, and an unknown key gives General.
                    switch (k)
                    {
                        case "center": return target + " → Home → Alignment group → Center button।";
                        case "right": return target + " → Home → Alignment group → Align Right button।";
                        case "left": return target + " → Home → Alignment group → Align Left button।";
                        case "center_selection": return target + " → " + align + " → Horizontal: 'Center Across Selection' → OK।";
                        case "justify": return target + " → " + align + " → Horizontal: 'Justify' → OK।";
                        case "fill": return target + " → " + align + " → Horizontal: 'Fill' → OK।";
                        case "distributed": return target + " → " + align + " → Horizontal: 'Distributed (Indent)' → OK।";
                        default: return target + " → " + align + " → Horizontal: 'General' → OK।";
                    }
                case "cell_valign":
                    // top and bottom use ribbon buttons, justify and distributed use the dialog,
                    // and every other key gives Middle Align.
                    switch (k)
                    {
                        case "top": return target + " → Home → Alignment group → Top Align button।";
                        case "bottom": return target + " → Home → Alignment group → Bottom Align button।";
                        case "justify": return target + " → " + align + " → Vertical: 'Justify' → OK।";
                        case "distributed": return target + " → " + align + " → Vertical: 'Distributed' → OK।";
                        default: return target + " → Home → Alignment group → Middle Align button।";
                    }
                case "cell_wrap": return target + " → Home → Alignment group → Wrap Text।";
                case "cell_shrink": return target + " → " + align + " → Text control में 'Shrink to fit' ✓ → OK।";
                case "cell_indent":
                {
                    // A non-number or a value below 1 becomes one press of Increase Indent; 3
                    // gives three presses.
                    int n; if (!int.TryParse(v, out n) || n < 1) n = 1;
                    return target + " → Home → Alignment group → Increase Indent button " + n + " बार दबाएँ।";
                }
                case "cell_orientation":
                    // vertical, 90 or up, and _90 or down map to menu entries, and a raw 45 or -45
                    // maps to the angle entries. Any other value, such as 30, goes to the Degrees
                    // box in the dialog.
                    string orient = k == "vertical" ? "Vertical Text"
                        : k == "90" || k == "up" ? "Rotate Text Up"
                        : k == "_90" || k == "down" ? "Rotate Text Down"
                        : v == "45" ? "Angle Counterclockwise" : v == "-45" ? "Angle Clockwise" : null;
                    if (orient != null) return target + " → Home → Alignment group → Orientation (ab↗) के तीर ▾ → '" + orient + "'।";
                    return target + " → " + align + " → Orientation में Degrees: " + v + " → OK।";

                // ── Merge ──
                case "merge_center": return target + " → Home → Alignment group → 'Merge & Center' button।";
                case "merge_cells":
                case "cell_merge_across": return target + " → Home → Alignment group → 'Merge & Center' के तीर ▾ → 'Merge Cells'।";
                case "merge_across": return target + " → Home → Alignment group → 'Merge & Center' के तीर ▾ → 'Merge Across'।";
                case "unmerge": return target + " → Home → Alignment group → 'Merge & Center' के तीर ▾ → 'Unmerge Cells'।";

                // ── Comment, Hyperlink, Protection ──
                case "cell_comment_added":
                    // From ver 16 the path also mentions the Notes command, because the comment
                    // command there can be either one.
                    return target + " → " + (ver >= 16
                        ? "Review → 'New Comment' (नए Office में: Review → Notes → 'New Note')"
                        : "Review → Comments group → 'New Comment'") + " → box में " + (v == "" ? "कुछ भी" : "'" + v + "'") + " टाइप करें → बाहर किसी cell पर click।";

                // ── Cell hyperlink ──
                case "cell_hyperlink_added":
                    string disp; display.TryGetValue(p, out disp);
                    string tgt, tgtLabel;
                    if (v.Contains("@")) { tgtLabel = "बाईं ओर 'E-mail Address' चुनें → E-mail address"; tgt = v; }
                    else if (Regex.IsMatch(v, @"^[A-Za-z]{1,2}\d+$")) { tgtLabel = "बाईं ओर 'Place in This Document' चुनें → cell reference"; tgt = v; }
                    else { tgtLabel = "Address"; tgt = (v == "" ? "कोई भी website" : (v.StartsWith("www.") || v.Contains("://") ? v : "www."+v)); }
                    return target + " → Insert → Links group → " + (ver >= 16 ? "Link (Hyperlink)" : "Hyperlink")
                        + (disp != null ? " → 'Text to display': '" + disp + "'" : "")
                        + " → " + tgtLabel + ": " + tgt + " → OK।";
                // Locking only has effect once the sheet is protected, so the step ends with
                // Protect Sheet.
                case "cell_locked": return target + " → " + font + " → Protection tab → 'Locked' ✓ → OK, फिर Review → Protect Sheet → OK।";
                case "cell_unlocked": return target + " → " + font + " → Protection tab → 'Locked' का ✓ हटाएँ → OK।";

                // ── Cell visuals ──
                case "cell_autofit": return target + " → Home → Cells group → Format → 'AutoFit Column Width'।";
                case "conditional_format_added":
                case "cell_conditional_format": return target + " → Home → Styles group → Conditional Formatting → कोई भी rule।";
                case "cell_data_bar": return target + " → Home → Conditional Formatting → Data Bars → कोई भी।";
                case "cell_color_scale": return target + " → Home → Conditional Formatting → Color Scales → कोई भी।";
                case "cell_icon_set": return target + " → Home → Conditional Formatting → Icon Sets → कोई भी।";
                case "cf_rule":
                    // CfPath turns the rule value into the Conditional Formatting submenu path.
                    return target + " → Home → Styles group → Conditional Formatting → " + CfPath(v) + "।";
                case "cell_validation": return target + " → Data → Data Tools group → Data Validation → Settings tab → प्रश्न में बताई गई शर्त → OK।";
                case "sort_by": return target + " → Data → Sort & Filter group → " + (k.StartsWith("desc") ? "'Sort Z to A' (बड़ा से छोटा)" : "'Sort A to Z' (छोटा से बड़ा)") + "।";
                case "freeze_panes":
                    // top_row and first_column use their own menu entries, and an empty value or
                    // any allows any choice. Any other value is treated as a cell address,
                    // upper-cased, and that cell is clicked before Freeze Panes.
                    if (k == "top_row") return "View → Window group → Freeze Panes → 'Freeze Top Row'।";
                    if (k == "first_column") return "View → Window group → Freeze Panes → 'Freeze First Column'।";
                    if (v == "" || k == "any") return "View → Window group → Freeze Panes → कोई भी।";
                    return "Cell " + v.ToUpperInvariant() + " पर click करें → View → Window group → Freeze Panes → 'Freeze Panes' (इस cell के ऊपर की rows और बाएँ के columns रुक जाएँगे)।";

                // ── Sheets ──
                case "sheet_name": return "नीचे 'Sheet1' tab पर double-click करें → '" + v + "' टाइप करें → Enter।";
                case "sheet_tab_color": return "Home → Cells group → Format → Tab Color → " + Colour(v) + "।";
                case "sheet_added": return "नीचे sheet tabs के पास वाले ⊕ (New Sheet / Insert Worksheet) button पर click करें।";
                case "sheet_hidden": return "Home → Cells group → Format → Hide & Unhide → 'Hide Sheet'।";
                case "gridlines_off": return "View → Show group में 'Gridlines' का ✓ हटाएँ।";
                case "headings_off": return "View → Show group में 'Headings' का ✓ हटाएँ।";
                case "sheet_zoom": return "View → Zoom group → Zoom → Custom: " + v + "% → OK।";

                // ── Excel page setup ──
                case "sheet_orientation": return "Page Layout → Page Setup group → Orientation → '" + (k == "landscape" ? "Landscape" : "Portrait") + "'।";
                case "sheet_paper_size": return "Page Layout → Page Setup group → Size → '" + Name(SIZE, k, v) + "' (न दिखे तो 'More Paper Sizes…')।";
                case "sheet_margins":
                    // normal, wide and narrow use the presets. Any other value goes into all four
                    // custom margin boxes.
                    if (k == "normal" || k == "wide" || k == "narrow") return "Page Layout → Page Setup group → Margins → '" + Upper1(k) + "'।";
                    return "Page Layout → Margins → 'Custom Margins…' → Top, Bottom, Left, Right चारों में " + v + " → OK।";
                // vertical and both check the matching boxes; every other key checks Horizontally
                // only.
                case "center_on_page": string cc = k == "vertical" ? "'Vertically' ✓" : k == "both" ? "'Horizontally' और 'Vertically' दोनों ✓" : "'Horizontally' ✓"; return "Page Layout → Margins → 'Custom Margins…' → नीचे 'Center on page' में " + cc + " → OK।";
                case "fit_to_page":
                    // columns fits the width to one page, rows fits the height, and any other key
                    // fits both.
                    if (k == "columns") return "Page Layout → Scale to Fit group → Width: '1 page' (Height: Automatic)।";
                    if (k == "rows") return "Page Layout → Scale to Fit group → Height: '1 page' (Width: Automatic)।";
                    return "Page Layout → Scale to Fit group → Width: '1 page' और Height: '1 page'।";
                case "print_area_set": return (v == "" ? "प्रश्न में बताए cells" : v) + " select करें → Page Layout → Page Setup group → Print Area → 'Set Print Area'।";
                case "print_titles_set": return "Page Layout → Page Setup group → Print Titles → 'Rows to repeat at top' में " + (v == "" ? "row" : v) + " → OK।";
                case "print_gridlines": return "Page Layout → Sheet Options group → Gridlines के नीचे 'Print' ✓।";
                case "sheet_header_footer": {
                // The value is split into at most three colon-separated pieces: an optional header
                // or footer word, an optional left, center or right, and the rest as text rejoined
                // with colons. footer:right:Page 1 gives Custom Footer, Right section and Page 1,
                // while header:a:b gives Custom Header and the text a:b. A value with no colon is
                // typed into any section of the header.
                string hfP = "", hfPos = "", hfS = v; string[] hfp = v.Split(new char[]{':'}, 3); int hfI = 0;
                if (hfp.Length > 1 && (hfp[0].Equals("header", StringComparison.OrdinalIgnoreCase) || hfp[0].Equals("footer", StringComparison.OrdinalIgnoreCase))) { hfP = hfp[0].ToLowerInvariant(); hfI = 1; }
                if (hfp.Length > hfI + 1 && (hfp[hfI] == "left" || hfp[hfI] == "center" || hfp[hfI] == "right")) { hfPos = hfp[hfI]; hfI++; }
                hfS = string.Join(":", hfp, hfI, hfp.Length - hfI);
                return "Page Layout → Page Setup group के कोने वाला छोटा तीर ↘ → 'Header/Footer' tab → 'Custom " + (hfP == "footer" ? "Footer" : "Header") + "…' → " + (hfPos == "left" ? "Left section" : hfPos == "right" ? "Right section" : hfPos == "center" ? "Center section" : "किसी भी section") + " में '" + hfS + "' टाइप करें → OK → OK (View Normal ही रहे)।";
                }

                // ── Excel tables and autofilter ──
                case "autofilter_added": return "Data के किसी cell (जैसे A3) पर click करें → Data → Sort & Filter group → 'Filter'।";
                case "filter_applied": return "Heading के Filter तीर ▾ पर click करें → प्रश्न में बताई गई value ✓ रखें → OK।";

                // ── Charts ──
                case "chart_added": return "Chart वाला data select करें → Insert → Charts group → कोई भी chart।";
                // CHART gives the family and variant path, and an unknown key asks for the chart
                // named in the question.
                case "chart_type": return "Chart वाला data select करें → Insert → Charts group → " + Name(CHART, k, "प्रश्न में बताया गया chart") + "।";
                case "chart_title_set": return chartSel + " → Chart Title → 'Above Chart' → title box में '" + v + "' टाइप करें।";
                case "chart_legend":
                    string legPos = k == "none" ? "None" : k == "bottom" ? "Bottom" : k == "top" ? "Top" : k == "left" ? "Left" : k == "right" ? "Right" : "कोई भी";
                    // Below ver 15, a legend position other than None also shows the older Show
                    // Legend at wording.
                    return chartSel + " → Legend → '" + legPos + "'" + (ver < 15 && legPos != "None" ? " (Show Legend at " + legPos + ")" : "") + "।";
                case "chart_data_labels": return chartSel + " → Data Labels → कोई भी (जैसे 'Outside End' / 'Show')।";
                case "chart_axis_title":
                    // category and value pick one axis, and any other key asks for both axis
                    // titles.
                    string ax = k == "category" ? "Primary Horizontal" : k == "value" ? "Primary Vertical" : "Primary Horizontal और Primary Vertical दोनों";
                    return chartSel + " → Axis Titles → " + ax + "।";
                case "chart_moved_sheet": return "Chart पर click → Chart Tools Design → 'Move Chart' → 'New sheet' → OK।";

                // ── Excel extras ──
                case "named_range_added":
                    string nn = v, nRef = "";
                    // Sales=B2:B9 splits into the name Sales and the range B2:B9. An = at the very
                    // start, or none at all, keeps the whole value as the name and asks for any
                    // cells.
                    int nEq = v.IndexOf('=');
                    if (nEq > 0) { nn = v.Substring(0, nEq).Trim(); nRef = v.Substring(nEq + 1).Trim(); }
                    return (nRef != "" ? nRef + " select करें" : "cells select करें") + " → formula bar के बाईं ओर वाले Name Box में '" + nn + "' टाइप करें → Enter।";
                case "sort_applied": return "Data → Sort & Filter group → 'Sort A to Z'।";
                case "data_validation_added": return (v == "" ? "cells" : v) + " select करें → Data → Data Validation → शर्त चुनें → OK।";
                case "subtotal_added": return "Data → Outline group → Subtotal → OK (या SUBTOTAL formula)।";
                case "pivot_added": return "Data के किसी cell पर click करें → Insert → Tables group → PivotTable → OK।";
                case "table_format_added": return "Data (जैसे A3:H11) select करें → Home → Styles group → Format as Table → " + (v == "" ? "कोई भी style" : "'Table Style " + v + "'") + " → 'My table has headers' ✓ → OK।";
                case "table_total_row": return "Table के अंदर click → Table Tools Design (नए में: Table Design) → 'Total Row' ✓।";
                case "sheet_protected": return "Review → Changes group → 'Protect Sheet' → OK (password न डालें)।";
                case "workbook_protected": return "Review → Changes group → 'Protect Workbook' (Structure) → OK (password न डालें)।";
                // The phrase is the row number or column letter for the row and column steps here,
                // and v is the size typed into the dialog.
                case "row_height": return "बाईं ओर row number " + p + " पर click करें → Home → Cells group → Format → 'Row Height…' → " + v + " → OK।";
                case "column_width": return "ऊपर column अक्षर " + p.ToUpperInvariant() + " पर click करें → Home → Cells group → Format → 'Column Width…' → " + v + " → OK।";
                case "row_hidden": return "row number " + p + " पर click करें → Home → Cells → Format → Hide & Unhide → 'Hide Rows'।";
                case "column_hidden": return "column अक्षर " + p.ToUpperInvariant() + " पर click करें → Home → Cells → Format → Hide & Unhide → 'Hide Columns'।";
                case "row_autofit": return "row number " + p + " पर click करें → Home → Cells → Format → 'AutoFit Row Height'।";
                case "column_autofit": return "column अक्षर " + p.ToUpperInvariant() + " पर click करें → Home → Cells → Format → 'AutoFit Column Width'।";
            }
            return null;
        }
        private static string CfPath(string v)
        {
            // The value is read as rule:a:b, with the rule passed through GradeKit.Key and a and b
            // trimmed. between:10:20 gives the Between path with 10 and 20, top with no count
            // defaults to 10, and an unknown rule asks for any rule. Parts after the third are
            // ignored.
            string[] parts = (v ?? "").Split(':');
            string sub = GradeKit.Key(parts[0]);
            string a = parts.Length > 1 ? parts[1].Trim() : "";
            string b = parts.Length > 2 ? parts[2].Trim() : "";
            switch (sub)
            {
                case "greater": return "Highlight Cells Rules → 'Greater Than…' → " + a + " → OK";
                case "less": return "Highlight Cells Rules → 'Less Than…' → " + a + " → OK";
                case "between": return "Highlight Cells Rules → 'Between…' → " + a + " और " + b + " → OK";
                case "equal": return "Highlight Cells Rules → 'Equal To…' → " + a + " → OK";
                case "text": return "Highlight Cells Rules → 'Text that Contains…' → " + a + " → OK";
                case "duplicate": return "Highlight Cells Rules → 'Duplicate Values…' → 'Duplicate' → OK";
                case "unique": return "Highlight Cells Rules → 'Duplicate Values…' → 'Unique' → OK";
                case "greater_equal": return "New Rule… → 'Format only cells that contain' → greater than or equal to " + a + " → Format… → OK";
                case "less_equal": return "New Rule… → 'Format only cells that contain' → less than or equal to " + a + " → Format… → OK";
                case "not_equal": return "New Rule… → 'Format only cells that contain' → not equal to " + a + " → Format… → OK";
                case "not_between": return "New Rule… → 'Format only cells that contain' → not between " + a + " और " + b + " → OK";
                case "top": return "Top/Bottom Rules → 'Top 10 Items…' → " + (a == "" ? "10" : a) + " → OK";
                case "bottom": return "Top/Bottom Rules → 'Bottom 10 Items…' → " + (a == "" ? "10" : a) + " → OK";
                case "top_percent": return "Top/Bottom Rules → 'Top 10%…' → " + (a == "" ? "10" : a) + " → OK";
                case "bottom_percent": return "Top/Bottom Rules → 'Bottom 10%…' → " + (a == "" ? "10" : a) + " → OK";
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

        private static string KKeys(string hindi)
        {
            // When the DynamicGrader.KrutiDoc flag is set and KrutiWord.HasDeva accepts the text,
            // it returns the KrutiUnicode.FromUnicode form of the trimmed text in parentheses.
            // Otherwise, or on any exception, it returns an empty string, so callers can always
            // append the result.
            try { return (DynamicGrader.KrutiDoc && KrutiWord.HasDeva(hindi)) ? " (Krutidev keys: " + KrutiUnicode.FromUnicode(hindi.Trim()) + ")" : ""; }
            catch { return ""; }
        }
    }
}
