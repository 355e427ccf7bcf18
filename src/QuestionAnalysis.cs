/*
 * Turns the result of one grading check into Hindi feedback for trainees working on Word, Excel or
 * PowerPoint tasks. For a check that failed, it builds three things: a "want" line from the
 * question spec (check_type, phrase, para_no, value1), a "got" line parsed from the free-text note
 * that the grader left on the CheckOutcome, and a ribbon-area label with a tip. WrongSummary is
 * the main entry point. It loops over the outcomes and calls WantOf and Got for each failure, then
 * adds a solution line from SolutionLine. PowerPoint check types are detected first and always
 * take the PPT branch, whatever the excel flag says. Every Got* helper reads the note through the
 * same key=value parsers (Val, Quoted, ClrAfter). When a helper returns null, Got falls back to a
 * generic "not found" sentence.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ObdeLor.OfficeTrainer
{
    internal static class QuestionAnalysis
    {
        private static string PptTarget(QuestionSpec s)
        {
            // The phrase is trimmed before matching, so " @body " still hits the placeholder case.
            // Only the switch key is lowercased; the default branch shows the phrase in its
            // original case.
            string ph = (s.phrase ?? "").Trim();
            string slide = s.para_no >= 1 ? "Slide " + s.para_no : "सभी slides";
            switch (ph.ToLowerInvariant())
            {
                case "": return slide + " का सारा text";
                case "@title": return slide + " का Title";
                case "@subtitle": return slide + " का Subtitle";
                case "@body": return slide + " का Content (bullets वाला) text";
                default: return slide + " में '" + ph + "'";
            }
        }
        /// <summary>
        /// Gives the same slide prefix as PptTarget but without a phrase part. It is used by checks
        /// that concern the whole slide (layout, background, transition, inserted objects) rather
        /// than text inside it.
        /// </summary>
        private static string SlideName(QuestionSpec s)
        {
            return s.para_no >= 1 ? "Slide " + s.para_no : "सभी slides";
        }

        /// <summary>
        /// Builds the PowerPoint "what you had to do" line. The check type is trimmed and
        /// lowercased before the switch. v is the trimmed raw value and is shown verbatim, while vk
        /// (its GradeKit.Key form) is used only for comparisons such as "none", "any" or "double".
        /// tg and sl are computed up front for every call even though each case uses at most one of
        /// them. An unlisted type ends at the generic sentence at the bottom.
        /// </summary>
        internal static string WantPpt(QuestionSpec s)
        {
            string t = (s.check_type ?? "").Trim().ToLowerInvariant();
            string v = (s.value1 ?? "").Trim();
            string vk = GradeKit.Key(v);
            string tg = PptTarget(s);
            string sl = SlideName(s);
            switch (t)
            {
                // ---------- Font ----------
                case "ppt_bold": return tg + " → Bold";
                case "ppt_italic": return tg + " → Italic";
                case "ppt_underline": return tg + " → Underline";
                case "ppt_shadow": return tg + " → Text Shadow";
                // Only a value whose key is "double" adds the "(Double)" suffix; every other
                // value, including empty, asks for plain Strikethrough.
                case "ppt_strike": return tg + " → Strikethrough" + (vk == "double" ? " (Double)" : "");
                case "ppt_superscript": return tg + " → Superscript";
                case "ppt_subscript": return tg + " → Subscript";
                case "ppt_font_size": return tg + " → Font Size " + v;
                case "ppt_font_name": return tg + " → Font '" + v + "'";
                case "ppt_font_color": return tg + " → Font Color " + WantClr(v);
                case "ppt_case": return tg + " → Change Case: " + CaseName(vk);
                case "ppt_char_spacing": return tg + " → Character Spacing " + v;
                // ---------- Paragraph ----------
                case "ppt_align": return tg + " → Align " + Cap(v);
                case "ppt_line_spacing": return tg + " → Line Spacing " + v;
                case "ppt_space_before": return tg + " → Spacing Before " + v + " pt";
                case "ppt_space_after": return tg + " → Spacing After " + v + " pt";
                // Three outcomes here. Key "none" asks for bullets to be removed. An empty key or
                // "any" asks for bullets of any style. Any other key is named by BulletName; for
                // example "hollow_round" gives "Bullets (Hollow Round ○)".
                case "ppt_bullets": return tg + " → " + (vk == "none" ? "Bullets हटाएँ" : "Bullets" + (vk == "" || vk == "any" ? "" : " (" + BulletName(vk) + ")"));
                // The numbering key may carry a start value after '@'. NumName splits it, so
                // "upper_alpha@3" reads "Numbering (A. B. C., Start at 3)".
                case "ppt_numbering": return tg + " → Numbering" + (vk == "" || vk == "any" ? "" : " (" + NumName(vk) + ")");
                case "ppt_indent_level": return tg + " → List level " + v + " (Increase List Level)";
                case "ppt_columns": return tg + " → Text " + v + " Columns में";
                case "ppt_text_direction": return tg + " → Text Direction " + v;
                case "ppt_vertical_align": return tg + " → Align Text " + Cap(v);
                // ---------- Slides ----------
                case "ppt_text_contains": return sl + " में text '" + v + "'";
                case "ppt_title_text": return sl + " का Title '" + v + "'";
                // Uses the untrimmed phrase as the text being replaced. A null phrase concatenates
                // as an empty string, so the line still builds.
                case "ppt_replace": return "'" + s.phrase + "' की जगह '" + v + "' (Replace)";
                case "ppt_slide_count": return "Presentation में कुल " + v + " slides";
                // The position clause appears only when para_no is at least 1, and the text clause
                // only when a value is given. With neither, the line is just "new slide".
                case "ppt_slide_added": return "नई slide" + (s.para_no >= 1 ? " (स्थान " + s.para_no + ")" : "") + (v != "" ? " जिसमें '" + v + "' हो" : "");
                case "ppt_slide_deleted": return (v != "" ? "'" + v + "' वाली slide" : "Slide") + " delete";
                // Unlike the neighbouring cases, para_no is printed here even when it is 0 or
                // negative, because the move target is always a position.
                case "ppt_slide_moved": return "'" + v + "' वाली slide स्थान " + s.para_no + " पर";
                case "ppt_duplicate": return "'" + v + "' वाली slide की Duplicate";
                case "ppt_layout": return sl + " का Layout '" + LayoutName(vk) + "'";
                case "ppt_hidden": return sl + " → Hide Slide";
                case "ppt_section": return "Section" + (v != "" ? " '" + v + "'" : "");
                // ---------- Design ----------
                case "ppt_background": return sl + " का Background " + BgName(vk, v);
                case "ppt_slide_size": return "Slide Size " + SizeName(vk, v);
                case "ppt_orientation": return "Slide Orientation " + Cap(v);
                // A '|' inside the theme value is shown as " / ". For example "A|B" becomes "'A /
                // B'", so a theme and its variant can be named together.
                case "ppt_theme": return (s.para_no >= 1 ? sl + " पर" : "सभी slides पर") + " Theme" + (vk == "" || vk == "any" ? "" : " '" + v.Replace("|", " / ") + "'");
                // ---------- Transitions ----------
                case "ppt_transition": return sl + " पर Transition" + (vk == "" || vk == "any" ? "" : " '" + EffName(v) + "'");
                case "ppt_transition_duration": return sl + " के Transition की Duration " + v + " sec";
                case "ppt_transition_sound": return sl + " के Transition में Sound" + (vk == "" || vk == "any" ? "" : " '" + v + "'");
                // "click" and "no_click" are special keys. Every other value is taken as a time,
                // and the regex strips everything except digits and dots, so "5 sec" displays as
                // "After 5 sec".
                case "ppt_advance": return sl + " → Advance Slide: " + (vk == "click" ? "On Mouse Click" : vk == "no_click" ? "On Mouse Click हटाएँ" : "After " + Regex.Replace(v, @"[^0-9.]", "") + " sec");
                // ---------- Animations ----------
                case "ppt_animation": return AnimTgt(s) + " पर Animation" + AnimTail(v);
                case "ppt_animation_timing": return AnimTgt(s) + " वाले Animation का Timing: " + v;
                // ---------- Insert ----------
                case "ppt_picture": return sl + " पर Picture";
                // The shape key is looked up in QuestionGuide.SHAPE by PptShapeName, which falls
                // back to the capitalised key. Empty or "any" asks for any shape.
                case "ppt_shape": return sl + " पर Shape" + (vk == "" || vk == "any" ? "" : " '" + PptShapeName(vk) + "'");
                case "ppt_textbox": return sl + " पर Text Box" + (v != "" ? " जिसमें '" + v + "'" : "");
                case "ppt_wordart": return sl + " पर WordArt" + (v != "" ? " '" + v + "'" : "");
                // A table size is given as "RxC". Replacing every 'x' turns "3x4" into "3 rows × 4
                // columns"; the replace works on the raw value and is case-sensitive.
                case "ppt_table": return sl + " पर Table" + (vk == "" || vk == "any" ? "" : " (" + v.Replace("x", " rows × ") + " columns)");
                case "ppt_chart": return sl + " पर Chart";
                case "ppt_smartart": return sl + " पर SmartArt";
                // The phrase names which shape is meant and is shown in brackets only when
                // non-empty. The value, which describes the format, is printed as given.
                case "ppt_shape_format": return sl + " की shape" + ((s.phrase ?? "") != "" ? " (" + s.phrase + ")" : "") + " → " + v;
                // With a phrase the hyperlink is placed on that text; without one it is placed on
                // the slide as a whole.
                case "ppt_hyperlink": return ((s.phrase ?? "") != "" ? "'" + s.phrase + "' पर" : sl + " पर") + " Hyperlink" + (v != "" ? " (" + v + ")" : "");
                case "ppt_footer": return sl + " पर Footer" + (v != "" ? " '" + v + "'" : "");
                case "ppt_slide_number": return sl + " पर Slide Number";
                // Only the keys "auto" and "fixed" add a qualifier; any other value asks for a
                // date and time of either kind.
                case "ppt_date_time": return sl + " पर Date and Time" + (vk == "auto" ? " (Update automatically)" : vk == "fixed" ? " (Fixed)" : "");
                case "ppt_notes": return sl + " के Notes में '" + v + "'";
                case "ppt_comment": return sl + " पर Comment" + (v != "" ? " '" + v + "'" : "");
                case "ppt_handout_header": return "Notes and Handouts का Header/Footer '" + v + "'";
                // ---------- Slide Show ----------
                case "ppt_show_loop": return "Slide Show: Loop continuously until 'Esc'";
                case "ppt_show_type": return "Slide Show Type: " + Cap(v);
                case "ppt_custom_show": return "Custom Slide Show" + (v != "" ? " '" + v + "'" : "");
                case "ppt_show_range": return "Slide Show में सिर्फ slides " + v;
                case "ppt_prop": return "PowerPoint की setting (" + s.phrase + " = " + v + ")";
            }
            // Unknown PowerPoint check types reach this generic sentence. WrongSummary uses the
            // same sentence when building the want line throws.
            return "प्रश्न में बताई गई formatting";
        }

        /// <summary>
        /// Names the object an animation check targets. It has the same slide rule as PptTarget,
        /// except that with no slide number it reads "some slide" rather than "all slides". The
        /// object tokens for picture, shape and text box are accepted with or without the leading
        /// '@'.
        /// </summary>
        private static string AnimTgt(QuestionSpec s)
        {
            string ph = (s.phrase ?? "").Trim();
            string slide = s.para_no >= 1 ? "Slide " + s.para_no : "किसी slide";
            switch (ph.ToLowerInvariant())
            {
                case "": return slide;
                case "@title": return slide + " के Title";
                case "@subtitle": return slide + " के Subtitle";
                case "@body": return slide + " के Content text";
                case "@picture": case "picture": return slide + " की Picture";
                case "@shape": case "shape": return slide + " की Shape";
                case "@textbox": case "textbox": return slide + " के Text Box";
                default: return slide + " में '" + ph + "'";
            }
        }
        /// <summary>
        /// Formats the optional animation value, which has the form "type:effect". For example
        /// "entrance:fly_in" gives " — Entrance 'Fly In'". An empty or "any" value adds nothing, so
        /// the line just says an animation is wanted.
        /// </summary>
        private static string AnimTail(string v)
        {
            string vk = GradeKit.Key(v);
            if (vk == "" || vk == "any") return "";
            string typ = ""; string eff = v;
            int c = v.IndexOf(':');
            // The colon must come after position 0. A value starting with ':' keeps the whole
            // string as the effect and has no type.
            if (c > 0) { typ = GradeKit.Key(v.Substring(0, c)); eff = v.Substring(c + 1); }
            // Only the four known type keys get a prefix. An unknown type before the colon is
            // dropped, but the effect after it is still shown.
            string tn = typ == "entrance" ? "Entrance " : typ == "exit" ? "Exit " : typ == "emphasis" ? "Emphasis " : typ == "path" ? "Motion Path " : "";
            // An effect that is blank or keyed "any" prints "(any)" instead of a quoted name.
            string effn = GradeKit.Key(eff) == "any" || eff.Trim() == "" ? "(कोई भी)" : "'" + EffName(eff) + "'";
            return " — " + tn + effn;
        }

        /// <summary>
        /// Turns an effect value into display text. The value is split on '|', and parts that parse
        /// as an integer are skipped. Each remaining key is either found in EFF_NAMES or shown with
        /// underscores turned into spaces and capitalised, and the names are joined with " / ".
        /// Example: "fly_in|2" gives "Fly In". If every part was numeric, the raw value is returned
        /// unchanged.
        /// </summary>
        internal static string EffName(string v)
        {
            var sb = new System.Text.StringBuilder();
            foreach (string part in v.Split('|'))
            {
                string p = GradeKit.Key(part);
                if (int.TryParse(p, out _)) continue;
                if (sb.Length > 0) sb.Append(" / ");
                sb.Append(EFF_NAMES.TryGetValue(p, out var n) ? n : Cap(p.Replace("_", " ")));
            }
            return sb.Length > 0 ? sb.ToString() : v;
        }
        /// <summary>
        /// Null-safe capitaliser. It trims, turns underscores into spaces and uppercases the first
        /// letter of each space-separated word, leaving the other letters alone. "top_left" becomes
        /// "Top Left". Consecutive spaces create empty words, which the length check skips.
        /// </summary>
        private static string Cap(string s)
        {
            s = (s ?? "").Trim().Replace("_", " ");
            if (s == "") return s;
            var ps = s.Split(' ');
            for (int i = 0; i < ps.Length; i++) if (ps[i].Length > 0) ps[i] = char.ToUpperInvariant(ps[i][0]) + ps[i].Substring(1);
            return string.Join(" ", ps);
        }
        /// <summary>
        /// Maps case-change keys and their aliases to the labels of the Change Case menu. An
        /// unknown key is echoed as it is.
        /// </summary>
        private static string CaseName(string vk)
        {
            switch (vk)
            {
                case "upper": case "uppercase": return "UPPERCASE";
                case "lower": case "lowercase": return "lowercase";
                case "title": case "capitalize": case "capitalize_each_word": return "Capitalize Each Word";
                case "toggle": return "tOGGLE cASE";
                case "sentence": return "Sentence case.";
                default: return vk;
            }
        }
        /// <summary>
        /// Maps bullet-style keys to a label with a sample glyph. "square" is an alias of filled
        /// square, and "star" and "diamond" share one label. Unknown keys are echoed.
        /// </summary>
        private static string BulletName(string vk)
        {
            switch (vk)
            {
                case "filled_round": return "Filled Round ●";
                case "hollow_round": return "Hollow Round ○";
                case "filled_square": case "square": return "Filled Square ■";
                case "hollow_square": return "Hollow Square □";
                case "star": case "diamond": return "Star ❖";
                case "arrow": return "Arrow ➢";
                case "check": case "checkmark": return "Checkmark ✓";
                case "picture": return "Picture bullet";
                default: return vk;
            }
        }
        /// <summary>
        /// Splits an optional start value after '@' and names the numbering style. Example:
        /// "lower_roman@4" gives "i. ii. iii., Start at 4". An '@' at position 0 is not treated as
        /// a separator, and an unknown style key is shown raw with the start suffix still attached.
        /// </summary>
        private static string NumName(string vk)
        {
            string baseK = vk; string start = "";
            int at = baseK.IndexOf('@');
            if (at > 0) { start = ", Start at " + baseK.Substring(at + 1); baseK = baseK.Substring(0, at); }
            string nm;
            switch (baseK)
            {
                case "arabic_period": case "arabic_dot": nm = "1. 2. 3."; break;
                case "arabic_paren": case "arabic_paren_right": nm = "1) 2) 3)"; break;
                case "upper_roman": case "upper_roman_dot": nm = "I. II. III."; break;
                case "lower_roman": case "lower_roman_dot": nm = "i. ii. iii."; break;
                case "upper_alpha": case "upper_alpha_dot": nm = "A. B. C."; break;
                case "lower_alpha": case "lower_alpha_dot": nm = "a. b. c."; break;
                case "lower_alpha_paren": nm = "a) b) c)"; break;
                case "upper_alpha_paren": nm = "A) B) C)"; break;
                default: nm = baseK; break;
            }
            return nm + start;
        }
        /// <summary>
        /// Layout display names come from PptDynamicGrader so that the want line and the grader use
        /// the same wording.
        /// </summary>
        internal static string LayoutName(string vk)
        {
            return PptDynamicGrader.LayoutDisplay(vk);
        }
        /// <summary>
        /// Names the wanted background fill. Empty or "any" means any change. Four fill kinds have
        /// fixed names, and every other key is read as a colour for a solid fill, using the raw
        /// value through WantClr.
        /// </summary>
        private static string BgName(string vk, string v)
        {
            switch (vk)
            {
                case "": case "any": return "बदलें (कोई भी)";
                case "gradient": return "Gradient fill";
                case "picture": return "Picture fill";
                case "texture": return "Texture fill";
                case "pattern": return "Pattern fill";
                default: return "Solid fill " + WantClr(v);
            }
        }
        /// <summary>
        /// Accepts several spellings of the two aspect ratios. An unknown key shows the raw value.
        /// </summary>
        private static string SizeName(string vk, string v)
        {
            switch (vk)
            {
                case "standard": case "4:3": case "4_3": return "Standard (4:3)";
                case "widescreen": case "16:9": case "16_9": return "Widescreen (16:9)";
                case "a4": return "A4 Paper";
                case "letter": return "Letter Paper";
                default: return v;
            }
        }
        /// <summary>
        /// The shape label comes from the shared QuestionGuide.SHAPE table. Otherwise Cap turns a
        /// key such as "right_arrow" into "Right Arrow".
        /// </summary>
        private static string PptShapeName(string vk)
        {
            return QuestionGuide.SHAPE.TryGetValue(vk, out var nm) ? nm : Cap(vk);
        }

        /// <summary>
        /// Builds the PowerPoint "what you did" line from the grader note. Most cases pull one key
        /// with Val, Quoted or a regex and return null when that key is absent. Got then replaces
        /// null with its generic sentence, so a case only needs to handle what it can actually
        /// describe.
        /// </summary>
        internal static string GotPpt(CheckOutcome o)
        {
            QuestionSpec s = o.Spec;
            string n = o.Note ?? "";
            string t = (s.check_type ?? "").Trim().ToLowerInvariant();
            // The key form of value1 is needed only by the bullets case, to tell a "remove
            // bullets" request from other bullet checks.
            string vk = GradeKit.Key(s.value1);

            // These two note phrases are tested before the type switch. A missing text or a slide
            // index past the end is therefore reported the same way for every PowerPoint check,
            // and it overrides any per-type detail.
            if (n.Contains("text nahi mila")) return "बताया गया text slide पर नहीं मिला — text बदल गया, मिट गया या गलत slide पर काम हुआ";
            if (n.Contains("hai hi nahi (kul")) return "उतनी slides ही नहीं हैं (slide delete / कम हो गई)";

            string raw;
            switch (t)
            {
                case "ppt_bold": return OnOff(n, "bold", "Bold");
                case "ppt_italic": return OnOff(n, "italic", "Italic");
                case "ppt_underline": return OnOff(n, "underline", "Underline");
                case "ppt_shadow": return OnOff(n, "shadow", "Text Shadow");
                case "ppt_strike":
                    // Strike codes 0, 1 and 2 mean none, single and double. Any other value, or a
                    // missing key, returns null.
                    raw = Val(n, "strike");
                    return raw == "0" ? "Strikethrough नहीं लगाया" : raw == "1" ? "Single Strikethrough लगा (Double चाहिए था)" : raw == "2" ? "Double Strikethrough लगा" : null;
                case "ppt_subscript": case "ppt_superscript":
                    // Superscript and subscript share the baseline value. A positive number is
                    // reported as superscript and a negative one as subscript. Zero, or a missing
                    // key, is reported as neither, whichever of the two was asked.
                    raw = Val(n, "baseline");
                    if (raw != null && Num(raw, 0) != 0)
                        return Num(raw, 0) > 0 ? "Superscript लगा" : "Subscript लगा";
                    return "Superscript / Subscript नहीं लगाया";
                case "ppt_font_size":
                    raw = Val(n, "size");
                    return raw != null ? "Font Size " + raw + " है" : null;
                case "ppt_font_name":
                    // The font value runs up to the next '|' and may contain spaces. The last
                    // match is used when the note lists several.
                    var fn = Regex.Matches(n, @"font=([^|]*)");
                    return fn.Count > 0 ? "Font '" + fn[fn.Count - 1].Groups[1].Value.Trim() + "' है" : null;
                case "ppt_font_color":
                    var fc = ClrAfter(n, "color");
                    return fc != null ? "Font Color " + fc + " है" : null;
                case "ppt_align":
                    // The note's alignment code is mapped 1 to Left, 2 to Center, 3 to Right, 4 to
                    // Justify and 5 to Distributed. Other codes return null.
                    raw = Val(n, "align");
                    switch (raw)
                    {
                        case "1": return "Left aligned है";
                        case "2": return "Center aligned है";
                        case "3": return "Right aligned है";
                        case "4": return "Justify है";
                        case "5": return "Distributed है";
                        default: return null;
                    }
                case "ppt_line_spacing":
                    // The value is captured only when the number is followed by " lines" or " pt",
                    // so the unit is shown along with it. The last match is used.
                    var ls = Regex.Matches(n, @"spacing=([0-9.]+ (lines|pt))");
                    return ls.Count > 0 ? "Line Spacing " + ls[ls.Count - 1].Groups[1].Value + " है" : null;
                case "ppt_numbering": case "ppt_bullets":
                    // The note's list type decides the message: "vis=0" or "type=0" means no list,
                    // "2" numbering and "1" bullets. The wording depends on which check asked. For
                    // example, a bullets check that finds type 2 says numbering was applied
                    // instead.
                    string ltyp = Val(n, "type");
                    if (Val(n, "vis") == "0" || ltyp == "0") return "Bullets / Numbering नहीं है";
                    if (ltyp == "2") return t == "ppt_bullets" ? "Numbering लगी है (Bullets चाहिए थे)" : "Numbering का दूसरा style लगा है";
                    // For a bullets check whose value key is "none", finding type 1 means the
                    // bullets were not removed. Any other bullets check reports a different bullet
                    // style.
                    if (ltyp == "1") return t == "ppt_numbering" ? "Bullets लगे हैं (Numbering चाहिए थी)" : vk == "none" ? "Bullets अभी भी लगे हैं" : "दूसरे तरह के Bullets लगे हैं";
                    return null;
                case "ppt_layout":
                    var lm = Regex.Match(n, @"layout='([^']*)'");
                    return lm.Success ? "Layout '" + lm.Groups[1].Value + "' है" : null;
                case "ppt_slide_count":
                    raw = Val(n, "slides");
                    return raw != null ? "कुल " + raw + " slides हैं" : null;
                case "ppt_slide_added":
                    // The "no slide added" message is used only when the note has "slides=" and
                    // that count equals the value under the pehle key. If pehle is missing the
                    // values differ, and the second message is used.
                    return n.Contains("slides=") && Val(n, "slides") == Val(n, "pehle") ? "नई slide नहीं जोड़ी" : "नई slide में बताया गया text नहीं मिला / गलत स्थान पर है";
                case "ppt_slide_deleted": return "वह slide अभी भी presentation में है";
                case "ppt_slide_moved":
                    var sm = Regex.Match(n, @"title='([^']*)'");
                    return sm.Success ? "उस स्थान पर '" + sm.Groups[1].Value + "' वाली slide है" : null;
                case "ppt_hidden": return "Slide hide नहीं की";
                case "ppt_theme":
                    // The last designs=[...] list is shown as it stands, brackets removed.
                    var th = Regex.Matches(n, @"designs=\[([^\]]*)\]");
                    return th.Count > 0 ? "Theme: " + th[th.Count - 1].Groups[1].Value : null;
                case "ppt_transition": case "ppt_transition_duration":
                    // Reads the transition code, falling back to the effect key. "0" means no
                    // transition for both check types. After that, the duration check reports only
                    // the duration key.
                    raw = Val(n, "transition") ?? Val(n, "effect");
                    if (raw == "0") return "Transition नहीं लगाया";
                    if (t == "ppt_transition_duration")
                    {
                        string du = Val(n, "duration");
                        return du != null ? "Duration " + du + " sec है" : null;
                    }
                    return raw != null ? "दूसरा Transition लगा है (code " + raw + ")" : null;
                case "ppt_animation":
                    // "effects=0" means the slide had no animation at all. Any other note means an
                    // animation exists but not on the wanted object or with the wanted effect.
                    return n.Contains("effects=0") ? "कोई Animation नहीं लगाया" : "Animation सही object पर / सही effect का नहीं मिला";
                // Any value other than exactly "False", including a missing onTime key, is
                // reported as a wrong time.
                case "ppt_advance": return Val(n, "onTime") != "False" ? "Advance का time अलग है" : "'After' का time नहीं लगाया";
                case "ppt_background":
                    string bgv = ClrAfter(n, "color");
                    // Only a solid fill (fillType 1) with a readable colour gets a message.
                    // Gradients, pictures and unreadable colours return null.
                    return Val(n, "fillType") == "1" && bgv != null ? "Background " + bgv + " है" : null;
                case "ppt_orientation":
                case "ppt_slide_size":
                    // Width and height are read from the note and compared as a ratio of longer to
                    // shorter side against 16:9 and 4:3, with a tolerance of 0.02. Example: w=960,
                    // h=540 gives a ratio of 1.777…, so "Widescreen (16:9), Landscape". Other
                    // sizes are printed in inches as points divided by 72. A missing or
                    // non-positive side returns null.
                    double W = Num(Val(n, "w"), 0), H = Num(Val(n, "h"), 0);
                    if (W <= 0 || H <= 0) return null;
                    double ratio = Math.Max(W, H) / Math.Min(W, H);
                    string shape = Math.Abs(ratio - 16.0 / 9) < 0.02 ? "Widescreen (16:9)" : Math.Abs(ratio - 4.0 / 3) < 0.02 ? "Standard (4:3)" : (W / 72).ToString("0.##") + " × " + (H / 72).ToString("0.##") + " inch";
                    // Orientation is decided only by comparing height to width; a square slide
                    // reports Landscape.
                    return "Slide " + shape + (H > W ? ", Portrait" : ", Landscape") + " है";
                case "ppt_footer": return "Footer नहीं लगा / text अलग है (Header & Footer में Footer पर tick + Apply to All)";
                case "ppt_slide_number": return "Slide number नहीं लगा";
                case "ppt_date_time": return "Date and time नहीं लगा / तरीका अलग";
                case "ppt_notes": return "Notes में बताया गया text नहीं मिला";
                case "ppt_show_loop": return "Loop continuously नहीं लगाया";
            }
            // All insert-type checks share one message, because the grader only reports that the
            // object was not found on the slide.
            if (t == "ppt_picture" || t == "ppt_shape" || t == "ppt_textbox" || t == "ppt_wordart" || t == "ppt_table" || t == "ppt_chart" || t == "ppt_smartart")
                return "उस slide पर यह चीज़ नहीं मिली (या गलत slide पर डाली)";
            return null;
        }
        /// <summary>
        /// Reads an on/off property. A missing key returns null. "0" or "False" (any case) means
        /// not applied, and "-2" is reported as applied to only part of the text. Any other value
        /// also returns null, which leaves the generic sentence.
        /// </summary>
        private static string OnOff(string n, string key, string name)
        {
            string v = Val(n, key);
            if (v == null) return null;
            if (v == "0" || v.Equals("False", StringComparison.OrdinalIgnoreCase)) return name + " नहीं लगाया";
            if (v == "-2") return name + " सिर्फ कुछ हिस्से पर लगा, पूरे पर नहीं";
            return null;
        }

        /// <summary>
        /// Groups PowerPoint check types by ribbon area. Every unlisted type, including the insert
        /// types and any unknown one, lands in the Insert label. The labels returned here must
        /// equal the cases in AreaTipPpt.
        /// </summary>
        internal static string AreaPpt(string t)
        {
            switch (t)
            {
                case "ppt_bold": case "ppt_case": case "ppt_italic": case "ppt_shadow": case "ppt_strike":
                case "ppt_underline": case "ppt_subscript": case "ppt_font_size": case "ppt_font_name":
                case "ppt_superscript": case "ppt_font_color": case "ppt_char_spacing":
                    return "PowerPoint — Font (Home)";
                case "ppt_numbering": case "ppt_space_after": case "ppt_line_spacing": case "ppt_space_before":
                case "ppt_indent_level": case "ppt_align": case "ppt_bullets": case "ppt_columns":
                case "ppt_text_direction": case "ppt_vertical_align":
                    return "PowerPoint — Paragraph (Home)";
                case "ppt_layout": case "ppt_hidden": case "ppt_duplicate": case "ppt_slide_added": case "ppt_slide_moved":
                case "ppt_slide_count": case "ppt_title_text": case "ppt_section": case "ppt_replace": case "ppt_slide_deleted":
                case "ppt_text_contains":
                    return "PowerPoint — Slides";
                case "ppt_orientation": case "ppt_background": case "ppt_slide_size": case "ppt_theme":
                    return "PowerPoint — Design";
                case "ppt_transition": case "ppt_advance": case "ppt_transition_duration": case "ppt_transition_sound":
                    return "PowerPoint — Transitions";
                case "ppt_animation": case "ppt_animation_timing":
                    return "PowerPoint — Animations";
                case "ppt_show_loop": case "ppt_show_type": case "ppt_custom_show": case "ppt_hidden_show": case "ppt_show_range":
                    return "PowerPoint — Slide Show";
                case "ppt_notes": case "ppt_comment":
                    return "PowerPoint — Notes / Review";
                default:
                    return "PowerPoint — Insert";
            }
        }
        /// <summary>
        /// Returns null for any label that is not a PowerPoint area. AreaTip relies on this to fall
        /// through to the Word and Excel tips.
        /// </summary>
        internal static string AreaTipPpt(string area)
        {
            switch (area)
            {
                case "PowerPoint — Font (Home)": return "पहले सही placeholder / शब्द select करें (पूरे placeholder के लिए उसकी border पर click), फिर Home tab के Font group से formatting लगाएँ। रंग 'Standard Colors' वाली नीचे की line से चुनें।";
                case "PowerPoint — Paragraph (Home)": return "Paragraph group में Align, Line Spacing, Bullets, Numbering, Columns, Text Direction और Align Text होते हैं। Bullets/Numbering के तीर (▼) में अलग-अलग style मिलते हैं।";
                case "PowerPoint — Slides": return "New Slide (उसके ▼ में Duplicate), Layout और Section, Home tab के Slides group में हैं। Hide Slide, Slide Show tab में है। Slide हटाने के लिए slide list में select करके Delete key; क्रम बदलने के लिए drag करें।";
                case "PowerPoint — Design": return "Design tab में Themes, Variants, Slide Size और Format Background होते हैं — theme पर click करते ही सभी slides पर लग जाता है।";
                case "PowerPoint — Transitions": return "Transitions tab में effect चुनें; Duration, Sound, 'After' और 'Apply To All' उसी tab के Timing group में हैं।";
                case "PowerPoint — Animations": return "पहले object (title / text / picture) select करें, फिर Animations tab से effect चुनें। Entrance हरे, Emphasis पीले, Exit लाल रंग के होते हैं। Start / Duration / Delay Timing group में हैं।";
                case "PowerPoint — Slide Show": return "Slide Show tab → Set Up Slide Show में Show type, Loop continuously और slides का range मिलता है; Custom Slide Show भी इसी tab में है।";
                case "PowerPoint — Notes / Review": return "Notes slide के नीचे वाले Notes box में लिखें (View → Notes)। Comment, Review tab → New Comment से।";
                case "PowerPoint — Insert": return "Insert tab में Picture, Shapes, Text Box, WordArt, Table, Chart, SmartArt, Hyperlink, Header & Footer, Date & Time और Slide Number होते हैं — पहले सही slide खोलें।";
                default: return null;
            }
        }

        // =====================================================================
        //  note helpers
        // =====================================================================
        private static List<string> Segs(string note)
        {
            // Splits the note on '|' into trimmed, non-empty segments. GotExcel uses the last
            // segment for the formula cases.
            var o = new List<string>();
            foreach (string s in (note ?? "").Split('|'))
            {
                string t = s.Trim();
                if (t != "") o.Add(t);
            }
            return o;
        }
        /// <summary>
        /// Reads "key=value" from the note. The key must stand at the start or follow whitespace,
        /// '|' or '(' so that it is not read from the tail of a longer key; for example Val(n,
        /// "start") does not match inside "restart=". The value runs until whitespace or '|', and
        /// outer single quotes are trimmed. When a key repeats, the last occurrence wins: "size=11
        /// | size=12" gives "12". An empty note or no match returns null.
        /// </summary>
        private static string Val(string note, string key)
        {
            if (string.IsNullOrEmpty(note)) return null;
            var ms = Regex.Matches(note, @"(?:^|[\s|(])" + Regex.Escape(key) + @"=([^\s|]*)");
            if (ms.Count == 0) return null;
            return ms[ms.Count - 1].Groups[1].Value.Trim('\'');
        }
        /// <summary>
        /// Reads a quoted value "key='...'", which may contain spaces and '|'. The last occurrence
        /// wins. Unlike Val there is no boundary test before the key. An empty note or no match
        /// returns null.
        /// </summary>
        private static string Quoted(string note, string key)
        {
            if (string.IsNullOrEmpty(note)) return null;
            var ms = Regex.Matches(note, Regex.Escape(key) + @"='([^']*)'");
            if (ms.Count == 0) return null;
            return ms[ms.Count - 1].Groups[1].Value;
        }
        /// <summary>
        /// Parses with the invariant culture so "1.5" reads the same on every machine. Null or text
        /// that does not parse gives the caller's default. Callers pass NaN, -1 or 0 as their own
        /// "absent" marker and test for it afterwards.
        /// </summary>
        private static double Num(string s, double def)
        {
            return double.TryParse(s ?? "", System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d) ? d : def;
        }
        /// <summary>
        /// Up to two decimals with trailing zeros dropped: 1.50 becomes "1.5" and 12 stays "12".
        /// </summary>
        private static string Fmt(double d) { return d.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture); }
        /// <summary>
        /// Converts points to inches at 72 points per inch and adds the inch mark: 108 becomes
        /// 1.5".
        /// </summary>
        private static string InchPts(double pts) { return (pts / 72.0).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "\""; }
        /// <summary>
        /// Finds the last "key=" with an ordinal search and takes the text after it up to the next
        /// '|', then passes that to ClrName to name the colour. There is no word-boundary test
        /// here, so any last occurrence of the exact text "key=" counts. A missing key returns
        /// null.
        /// </summary>
        private static string ClrAfter(string note, string key)
        {
            if (string.IsNullOrEmpty(note)) return null;
            int i = note.LastIndexOf(key + "=", StringComparison.Ordinal);
            if (i < 0) return null;
            string txt = note.Substring(i + key.Length + 1);
            int cut = txt.IndexOf('|');
            if (cut >= 0) txt = txt.Substring(0, cut);
            return ClrName(txt);
        }
        /// <summary>
        /// Names a colour description from the note. Priority order: a leading "NONE" is automatic;
        /// a theme=NAME is a theme colour with an optional tint; a #RRGGBB is matched against the
        /// standard palette, then against rough red, white and black bands, and otherwise shown as
        /// hex. Text with none of these returns null.
        /// </summary>
        private static string ClrName(string txt)
        {
            if (txt == null) return null;
            txt = txt.Trim();
            bool auto = txt.StartsWith("NONE");
            var rgb = Regex.Match(txt, @"#([0-9A-Fa-f]{6})");
            var th = Regex.Match(txt, @"theme=(\w+)");
            var tint = Regex.Match(txt, @"tint=(-?[0-9.]+)");
            // Automatic is decided before any theme or RGB match, even when the text also carries
            // those parts.
            if (auto) return "Automatic (कोई रंग नहीं / काला)";
            if (th.Success)
            {
                string tn = th.Groups[1].Value;
                // "accentN" becomes "Accent N"; text1, background1, text2 and background2 get
                // names; any other theme name is shown raw.
                string nm = tn.StartsWith("accent") ? "Accent " + tn.Substring(6) :
                    tn == "text1" ? "Text 1 (काला)" : tn == "background1" ? "Background 1 (सफ़ेद)" :
                    tn == "text2" ? "Text 2" : tn == "background2" ? "Background 2" : tn;
                if (tint.Success)
                {
                    double t = Num(tint.Groups[1].Value, 0);
                    // A tint from 0.05 up to but excluding 0.99 reads as Lighter, and one from
                    // -0.05 down to but excluding -0.99 reads as Darker, in rounded percent.
                    // Example: tint=0.4 gives ", Lighter 40%" and tint=-0.25 gives ", Darker 25%".
                    // Tints near 0 or at ±0.99 and beyond add nothing.
                    if (t >= 0.05 && t < 0.99) nm += ", Lighter " + Math.Round(t * 100) + "%";
                    else if (t <= -0.05 && t > -0.99) nm += ", Darker " + Math.Round(-t * 100) + "%";
                }
                return nm + " (Theme Color)";
            }
            if (rgb.Success)
            {
                // The hex is split into channels. Each of the ten STDRGB rows is tried in order
                // with a tolerance of 8 per channel, and the matching index is looked up through
                // STDNAMES into QuestionGuide.STD. Example: #FF0000 matches row 1, "red". STDNAMES
                // and STDRGB are read by the same index, so their order and length must stay in
                // step.
                int v = int.Parse(rgb.Groups[1].Value, System.Globalization.NumberStyles.HexNumber);
                int r = (v >> 16) & 0xFF, g = (v >> 8) & 0xFF, b = v & 0xFF;
                for (int i = 0; i < STDRGB.Length; i++)
                    if (Math.Abs(r - STDRGB[i][0]) <= 8 && Math.Abs(g - STDRGB[i][1]) <= 8 && Math.Abs(b - STDRGB[i][2]) <= 8)
                        return "'" + QuestionGuide.STD[STDNAMES[i]] + "' (Standard Color)";
                // These bands apply only after no palette row matched. Example: #F00505 is 15 away
                // from pure red in the red channel, which is outside the tolerance of 8, but it
                // still passes r ≥ 230 with g and b ≤ 12 and is reported as Red.
                if (r >= 230 && g <= 12 && b <= 12) return "'Red' (Standard Color)";
                if (r >= 248 && g >= 248 && b >= 248) return "सफ़ेद (White)";
                if (r <= 12 && g <= 12 && b <= 12) return "काला (Black)";
                return "#" + rgb.Groups[1].Value.ToUpperInvariant() + " (कोई और रंग)";
            }
            return null;
        }
        /// <summary>
        /// Names a wanted colour from the spec value. The order is the QuestionGuide.STD palette,
        /// then the plain names white, black, gray/grey and pink, then the accent form, then empty
        /// or "any", and finally the raw value in quotes.
        /// </summary>
        private static string WantClr(string v)
        {
            string vk = GradeKit.Key(v);
            if (QuestionGuide.STD.TryGetValue(vk, out var nm)) return "'" + nm + "' (Standard Color)";
            if (vk == "white") return "सफ़ेद (White)";
            if (vk == "black") return "काला (Black)";
            if (vk == "gray" || vk == "grey") return "कोई भी Gray (स्लेटी)";
            if (vk == "pink") return "गुलाबी (Pink)";
            // For a key shaped like "accent1_lighter_40", character 6 is the accent number and the
            // text from index 8 is the tint part, whose digits give the percent: "Accent 1,
            // Lighter 40% (Theme Color)". A bare "accent1" gets no tint text.
            if (vk.StartsWith("accent") && vk.Length >= 7)
            {
                string rest = vk.Length > 8 ? vk.Substring(8) : "";
                string tn = rest.StartsWith("lighter") ? ", Lighter " + Digits(rest) + "%" : rest.StartsWith("darker") ? ", Darker " + Digits(rest) + "%" : "";
                return "Accent " + vk[6] + tn + " (Theme Color)";
            }
            if (vk == "" || vk == "any") return "कोई भी रंग";
            return "'" + v + "'";
        }
        /// <summary>
        /// Keeps only the digit characters, in order; "lighter_40" gives "40".
        /// </summary>
        private static string Digits(string s)
        {
            var sb = new System.Text.StringBuilder();
            foreach (char ch in s) if (char.IsDigit(ch)) sb.Append(ch);
            return sb.ToString();
        }

        /// <summary>
        /// Builds the multi-line feedback for all failed checks. Null outcomes, correct ones and
        /// those without a spec are skipped. In Excel mode at most three cell_value/cell_display
        /// failures get their own lines. Later ones are only counted, and one trailing line reports
        /// how many more cells were wrong: five such failures give three lines plus "… and 2
        /// cells". A null list returns an empty string.
        /// </summary>
        public static string WrongSummary(List<CheckOutcome> outs, bool excel)
        {
            if (outs == null) return "";
            var lines = new System.Text.StringBuilder();
            int cellWrongs = 0; int collapsed = 0;
            foreach (var o in outs)
            {
                if (o == null || o.Ok || o.Spec == null) continue;
                string ct0 = (o.Spec.check_type ?? "").Trim();
                if (excel && (ct0 == "cell_value" || ct0 == "cell_display"))
                {
                    if (cellWrongs >= 3) { collapsed++; continue; }
                    cellWrongs++;
                }
                string want;
                // Each want and got line is built inside its own try, so a formatting error for
                // one check becomes the generic sentence instead of losing the whole summary.
                try { want = WantOf(o, excel); } catch { want = "प्रश्न में बताई गई formatting"; }
                string got;
                try { got = Got(o, excel); } catch { got = "यह formatting document में नहीं मिली"; }
                if (lines.Length > 0) lines.Append('\n');
                lines.Append("✘ करना था: ").Append(want).Append("\n    आपने किया: ").Append(got);
            }
            if (collapsed > 0) lines.Append("\n    … और ").Append(collapsed).Append(" cells में भी उत्तर सही नहीं था।");
            // The solution line is added only when at least one failure line was written, so a
            // fully correct answer gets an empty summary.
            if (lines.Length > 0)
            {
                string sol = SolutionLine(outs, excel);
                if (sol != null) lines.Append("\n").Append(sol);
            }
            return lines.ToString();
        }

        /// <summary>
        /// Picks the first non-empty solution across all outcomes, correct ones included. In Excel
        /// mode it also takes the range phrase of the first cell_formula* check, uppercased. A
        /// solution not starting with '=' is shown as a method. A formula with a range such as
        /// "C5:C10" tells the trainee to type it in C5 and drag the fill handle to C10. A single
        /// cell gets "C5 में" in front, and no cell leaves the formula alone.
        /// </summary>
        public static string SolutionLine(List<CheckOutcome> outs, bool excel)
        {
            if (outs == null) return null;
            string solution = null; string firstCell = null;
            foreach (var o in outs)
            {
                if (o == null || o.Spec == null) continue;
                string sv = (o.Spec.solution ?? "").Trim();
                if (solution == null && sv != "") solution = sv;
                string ct = (o.Spec.check_type ?? "").Trim();
                if (firstCell == null && excel && ct.StartsWith("cell_formula", StringComparison.Ordinal))
                    firstCell = (o.Spec.phrase ?? "").Trim().ToUpperInvariant();
            }
            if (solution == null) return null;
            if (!solution.StartsWith("=", StringComparison.Ordinal)) return "✔ सही तरीका: " + solution;
            if (!string.IsNullOrEmpty(firstCell) && firstCell.Contains(":"))
            {
                // Only the first two parts of the split are used, so a phrase with extra colons
                // still builds a line from its first range.
                string[] rr = firstCell.Split(':');
                return "✔ सही formula: " + rr[0] + " में " + solution + " लिखें, फिर Fill Handle से " + rr[1] + " तक खींचें।";
            }
            return "✔ सही formula: " + (string.IsNullOrEmpty(firstCell) ? "" : firstCell + " में ") + solution;
        }

        /// <summary>
        /// Counts non-null outcomes as the total and those with Ok set as correct. A null list
        /// leaves both at zero.
        /// </summary>
        public static void Count(List<CheckOutcome> outs, out int ok, out int total)
        {
            ok = 0; total = 0;
            if (outs == null) return;
            foreach (var o in outs)
            {
                if (o != null) { total++; if (o.Ok) ok++; }
            }
        }

        /// <summary>
        /// A PowerPoint check type takes the PPT branch even when excel is true. Otherwise the flag
        /// chooses between the Excel and Word wording.
        /// </summary>
        public static string Want(QuestionSpec s, bool excel)
        {
            if (s != null && PptDynamicGrader.IsPpt(s.check_type))
                return WantPpt(s);
            return excel ? WantExcel(s) : WantWord(s);
        }
        /// <summary>
        /// Word want lines pass through Retable, so a check on a paragraph that is really a table
        /// cell is worded as a table position. Excel lines are returned unchanged.
        /// </summary>
        public static string WantOf(CheckOutcome o, bool excel)
        {
            if (o == null || o.Spec == null) return "";
            string w = Want(o.Spec, excel);
            return excel ? w : Retable(w, o);
        }
        /// <summary>
        /// Rewrites Word paragraph wording into table wording when the note carries "tcell=row,col"
        /// and the spec has a positive para_no. Example: para_no 4 with tcell=2,3 turns "पैरा 4"
        /// into "Table की दूसरी row (3 column)". Row 1 is called the heading row and its column is
        /// left out.
        /// </summary>
        public static string Retable(string text, CheckOutcome o)
        {
            if (string.IsNullOrEmpty(text) || o == null || o.Spec == null || string.IsNullOrEmpty(o.Note)) return text;
            var m = TCELL.Match(o.Note);
            if (!m.Success || o.Spec.para_no <= 0) return text;
            int r = int.Parse(m.Groups[1].Value), c = int.Parse(m.Groups[2].Value);
            string where = r == 1 ? "Table की पहली row (headings)" : "Table की " + Ordinal(r) + " row (" + c + " column)";
            string pn = o.Spec.para_no.ToString();
            // The whole-paragraph phrase must be rewritten before the bare one; otherwise the bare
            // pattern would consume its number first. "(?!\d)" stops para 1 from matching inside
            // para 12.
            text = Regex.Replace(text, @"पूरे पैरा " + pn + @"(?!\d)", where + " के पूरे cell");
            text = Regex.Replace(text, @"पैरा " + pn + @" का पूरा text", where + " का पूरा text");
            text = Regex.Replace(text, @"पैरा " + pn + @"(?!\d)", where);
            // The hint about paragraph order is replaced with one about table text, because a
            // table cell's position does not depend on paragraph order.
            return text.Replace("या पैरा का क्रम बदल गया", "या Table का text बदल गया");
        }
        /// <summary>
        /// Applies every outcome's rewrite in turn. Each rewrite touches only the paragraph number
        /// of its own spec, so the order of the outcomes does not matter.
        /// </summary>
        public static string Retable(string text, List<CheckOutcome> outs)
        {
            if (outs == null) return text;
            foreach (var o in outs) text = Retable(text, o);
            return text;
        }
        /// <summary>
        /// Hindi ordinal words for 1 to 10. Any other number, including 0 or negatives, gets the
        /// "वीं" suffix form.
        /// </summary>
        private static string Ordinal(int n)
        {
            string[] w = { "", "पहली", "दूसरी", "तीसरी", "चौथी", "पाँचवीं", "छठी", "सातवीं", "आठवीं", "नौवीं", "दसवीं" };
            return n >= 1 && n < w.Length ? w[n] : n + "वीं";
        }
        /// <summary>
        /// Builds the Word "what you had to do" line. loc quotes the phrase inside the paragraph,
        /// or the paragraph's whole text when there is no phrase. A para_no of 0 or below is shown
        /// as paragraph 1. Types this switch does not know go to WantWordPlus, and then to the
        /// generic sentence.
        /// </summary>
        private static string WantWord(QuestionSpec s)
        {
            string n = (s.check_type ?? "").Trim();
            string v = (s.value1 ?? "").Trim();
            string vk = GradeKit.Key(v);
            string ph = (s.phrase ?? "").Trim();
            int pn = s.para_no > 0 ? s.para_no : 1;
            string loc = ph != "" ? "पैरा " + pn + " में '" + ph + "'" : "पैरा " + pn + " का पूरा text";
            string pref = "पैरा " + pn;
            switch (n)
            {
                case "bold_para": case "bold_phrase": return loc + " → Bold";
                case "italic_para": case "italic_phrase": return loc + " → Italic";
                case "underline_para": case "underline_phrase": return loc + " → Single Underline";
                case "strike_para": case "strike_phrase": return loc + " → Strikethrough";
                case "double_strike_para": case "double_strike_phrase": return loc + " → Double Strikethrough";
                case "subscript_phrase": return loc + " → Subscript";
                case "superscript_phrase": return loc + " → Superscript";
                case "all_caps_phrase": return loc + " → All Caps";
                case "small_caps_phrase": return loc + " → Small Caps";
                case "hidden_phrase": return loc + " → Hidden";
                case "emboss_phrase": return loc + " → Emboss";
                case "engrave_phrase": return loc + " → Engrave";
                case "underline_style_phrase": case "underline_style_para":
                    // QuestionGuide.Name looks the key up in the given table, and the last
                    // argument is the text used when the key is not there.
                    return loc + " → '" + QuestionGuide.Name(QuestionGuide.ULN, vk, v) + "' Underline";
                case "underline_color_phrase": return loc + " के Underline का रंग " + WantClr(v);
                case "color_phrase": case "color_para": return loc + " का Font Color " + WantClr(v);
                case "highlight_phrase": case "highlight_para":
                    return loc + " पर '" + QuestionGuide.Name(QuestionGuide.HL, vk, v) + "' Highlight";
                case "font_size_para": case "font_size_phrase": return loc + " का Font Size " + v;
                case "font_name_para": case "font_name_phrase": return loc + " का Font '" + v + "'";
                case "shadow_phrase":
                    // When the key is in QuestionGuide.SHADOW, its first two entries are printed
                    // as the shadow name and the bracketed part. Otherwise just "Shadow" is asked
                    // for.
                    return loc + " पर " + (QuestionGuide.SHADOW.TryGetValue(vk, out var sh) ? sh[0] + " Shadow (" + sh[1] + ")" : "Shadow");
                case "outline_phrase": return loc + " पर " + WantClr(v) + " Text Outline";
                case "glow_phrase":
                    // The glow value is a colon-separated list. A part starting "accent" sets the
                    // colour from its seventh character, and a part ending "pt" sets the size:
                    // "accent2:8pt" gives "Accent 2 रंग का 8 pt Glow". Other parts are ignored,
                    // and a later part of the same kind overrides an earlier one.
                    string gc = "", gs = "";
                    foreach (string p in vk.Split(':'))
                    {
                        if (p.StartsWith("accent") && p.Length >= 7) gc = "Accent " + p.Substring(6, 1) + " रंग का ";
                        else if (p.EndsWith("pt")) gs = p.Substring(0, p.Length - 2) + " pt ";
                    }
                    return loc + " पर " + gc + gs + "Glow";
                case "reflection_phrase": return loc + " पर '" + QuestionGuide.Name(QuestionGuide.REFL, vk, "कोई भी") + "' Reflection";
                case "gradient_phrase": return loc + " के Font Color में Gradient";
                // Spacing and position share SpacingWant. The key before the first '_' picks the
                // direction and the rest is the amount in points.
                case "char_spacing_phrase": return loc + " की Character Spacing " + SpacingWant(vk, "expanded", "Expanded", "Condensed");
                case "char_position_phrase": return loc + " की Position " + SpacingWant(vk, "raised", "Raised", "Lowered");
                case "text_scale_phrase": return loc + " का Scale " + v.TrimEnd('%') + "%";
                case "kerning_phrase": return loc + " पर Kerning";
                case "case_para": case "case_phrase": return loc + " → '" + QuestionGuide.Name(QuestionGuide.CASEN, vk, v) + "'";
                case "clear_formatting_para": return pref + " की सारी formatting हटाना (Clear Formatting)";

                case "align_para":
                    return pref + " का Alignment '" + WordAlignName(vk) + "'";
                case "line_spacing_para": case "para_spacing_multiple": return pref + " की Line Spacing " + v;
                case "line_spacing_exact_para": return pref + " की Line Spacing 'Exactly " + v + " pt'";
                case "line_spacing_atleast_para": return pref + " की Line Spacing 'At least " + v + " pt'";
                case "space_after_para": return pref + " में Spacing After " + v + " pt";
                case "space_before_para": return pref + " में Spacing Before " + v + " pt";
                case "no_space_between_para": return pref + " में Spacing Before और After दोनों 0 pt";
                case "first_line_indent_para": return pref + " पर " + QuestionGuide.Inch(v) + " का First Line Indent";
                case "hanging_indent_para": return pref + " पर " + QuestionGuide.Inch(v) + " का Hanging Indent";
                case "left_indent_para": return pref + " का Left Indent " + QuestionGuide.Inch(v);
                case "right_indent_para": return pref + " का Right Indent " + QuestionGuide.Inch(v);
                case "bullet_para": return pref + " पर " + (vk == "" ? "कोई भी Bullet" : "'" + QuestionGuide.Name(QuestionGuide.BUL, vk, v) + "' Bullet");
                case "number_list_para": return pref + " पर " + (vk == "" ? "Numbering" : "'" + QuestionGuide.Name(QuestionGuide.NUM, vk, v) + "' Numbering");
                case "multilevel_list_para": return pref + " पर Multilevel List";
                case "border_para": return pref + " पर " + ParaBorderWant(vk);
                case "para_border_style": return pref + " के border की style '" + QuestionGuide.Name(QuestionGuide.LSN, vk, v) + "'";
                // The width table's fallback is the raw value with " pt", so an unlisted width
                // still reads as points.
                case "para_border_width": return pref + " के border की width " + QuestionGuide.Name(QuestionGuide.BW, vk, v + " pt");
                case "para_border_color": return pref + " के border का रंग " + WantClr(v);
                case "shading_para": return pref + " पर Shading " + WantClr(v);
                case "heading_para": return pref + " पर 'Heading " + v + "' style";
                case "style_para": return pref + " पर '" + QuestionGuide.Name(QuestionGuide.STYLEN, vk, v) + "' style";
                case "paras_sorted": return "पैराओं को क्रम (A→Z) में लगाना";
                case "tab_stop_para": return pref + " पर Tab Stop";
                case "drop_cap_para": return pref + " पर Drop Cap";
                case "keep_with_next_para": return pref + " पर 'Keep with next'";
                case "keep_lines_together_para": return pref + " पर 'Keep lines together'";
                case "page_break_before_para": return pref + " पर 'Page break before'";
                case "widow_control_para": return pref + " पर 'Widow/Orphan control'";

                case "replace_word": return "'" + ph + "' को '" + v + "' से बदलना";
                case "para_contains": return pref + " के अंत में '" + v + "' टाइप करना";
                case "line_break_added": return pref + " में '" + ph + "' के बाद Line Break (Shift+Enter)";
                case "symbol_inserted": return "'" + v + "' डालना";

                case "page_orientation": return "पेज का Orientation '" + (vk == "portrait" ? "Portrait" : "Landscape") + "'";
                case "page_margin": return "Margins '" + QuestionGuide.Name(QuestionGuide.MARGIN, vk, v) + "'";
                case "margin_top": return "Top margin " + v + "\"";
                case "margin_bottom": return "Bottom margin " + v + "\"";
                case "margin_left": return "Left margin " + v + "\"";
                case "margin_right": return "Right margin " + v + "\"";
                case "page_size": return "Paper Size '" + QuestionGuide.Name(QuestionGuide.SIZE, vk, v) + "'";
                // Only "2" and "3" get words. Any other value, for example "one" or "left", is
                // shown with its first letter raised.
                case "page_columns": return "Columns '" + (vk == "2" ? "Two" : vk == "3" ? "Three" : QuestionGuide.Upper1(v)) + "'";
                case "column_line_between": return "columns के बीच Line";
                case "page_vertical_align": return "Vertical Alignment '" + (vk == "center" ? "Center" : vk == "justify" ? "Justified" : vk == "bottom" ? "Bottom" : "Top") + "'";
                case "page_color": return "Page Color " + WantClr(v);
                // Only art, shadow and box are named. Every other key asks for any page border.
                case "page_border_added": return vk == "art" ? "कोई भी Art Page Border" : vk == "shadow" ? "'Shadow' Page Border" : vk == "box" ? "'Box' Page Border" : "Page Border";
                case "page_border_style": return "page border की style '" + QuestionGuide.Name(QuestionGuide.LSN, vk, v) + "'";
                case "page_border_color": return "page border का रंग " + WantClr(v);
                // The watermark value is "text|layout". Only the lowercased layouts diagonal and
                // horizontal are shown; for example "CONFIDENTIAL|diagonal" gives "'CONFIDENTIAL'
                // Watermark (Diagonal)". An empty value asks for any watermark.
                case "watermark_added":
                    if (v == "") return "Watermark";
                    string wmTxt = v, wmLayout = "";
                    int wmSep = v.IndexOf('|');
                    if (wmSep >= 0) { wmTxt = v.Substring(0, wmSep); wmLayout = v.Substring(wmSep + 1).ToLowerInvariant(); }
                    return "'" + wmTxt + "' Watermark" + (wmLayout == "diagonal" ? " (Diagonal)" : wmLayout == "horizontal" ? " (Horizontal)" : "");

                case "header_contains": return "Header में '" + v + "'";
                case "footer_contains": return "Footer में '" + v + "'";
                case "header_different_first": return "'Different First Page'";
                case "header_odd_even": return "'Different Odd & Even Pages'";
                case "page_number_added":
                    if (vk == "") return "Page Number";
                    // A key starting "top" puts the number in the header and everything else in
                    // the footer. An ending of left or right picks the side, and anything else is
                    // the middle, so "bottom_center" gives footer, middle.
                    return "पेज के " + (vk.StartsWith("top") ? "ऊपर (Header)" : "नीचे (Footer)") + " " + (vk.EndsWith("left") ? "बाईं ओर" : vk.EndsWith("right") ? "दाईं ओर" : "बीच में") + " Page Number";
                case "page_number_format": return "Page Number का format '" + QuestionGuide.Name(QuestionGuide.PFMT, vk, v) + "'";
                case "page_number_start": return "Page Number " + v + " से शुरू";

                case "line_numbers_on":
                    return "'" + (vk == "restart_page" ? "Restart Each Page" : vk == "restart_section" ? "Restart Each Section" : "Continuous") + "' Line Numbers";
                case "hyphenation_on": return "Automatic Hyphenation चालू";
                case "section_break_added": return "'" + QuestionGuide.Name(QuestionGuide.SECT, vk, v) + "' Section Break";
                case "page_break_added": return "Page Break";
                case "column_break_added": return "Column Break";

                case "table_added":
                    int xi = vk.IndexOf('x');
                    // "3x4" gives "3 rows × 4 columns". A key with no 'x', or one starting with
                    // 'x', asks just for a table.
                    return xi > 0 ? vk.Substring(0, xi) + " rows × " + vk.Substring(xi + 1) + " columns की Table" : "Table";
                // Only the part before '|' is shown as the style name.
                case "table_style_applied": return "Table पर " + (v == "" ? "कोई भी" : "'" + v.Split('|')[0] + "'") + " Table Style";
                case "table_border_added":
                    return "Table पर '" + (vk == "none" ? "No Border" : vk == "outside" ? "Outside Borders" : vk == "inside" ? "Inside Borders" : "All Borders") + "'";
                case "table_shading_added":
                    // A phrase that parses as 1 to 10 names that row with a Hindi ordinal; any
                    // other phrase, blank included, refers to the table's cells in general.
                    return "Table की " + (int.TryParse(ph, out int sr) && sr > 0 && sr < 11 ? new[] { "", "पहली", "दूसरी", "तीसरी", "चौथी", "पाँचवीं", "छठी", "सातवीं", "आठवीं", "नौवीं", "दसवीं" }[sr] + " row" : "cells") + " पर Shading " + WantClr(v);
                case "table_merged_cells": return vk == "row1" ? "Table की पहली row की सभी cells Merge" : "Table में cells Merge";
                case "table_align": return "Table का Alignment '" + (vk == "center" ? "Center" : vk == "right" ? "Right" : "Left") + "'";
                case "table_header_repeat": return "Table की पहली row 'Repeat Header Row'";
                case "table_cell_align": return "Table की सभी cells का Alignment '" + CellAlignName(vk) + "'";
                case "table_autofit": return "Table पर '" + (vk == "contents" ? "AutoFit Contents" : vk == "fixed" ? "Fixed Column Width" : "AutoFit Window") + "'";

                case "picture_added": return "कोई भी Picture";
                case "picture_wrap_set": return "Picture का Wrap Text '" + v + "'";
                case "picture_border_added": return "Picture पर Border";
                case "shape_added": return "'" + QuestionGuide.Name(QuestionGuide.SHAPE, vk, v == "" ? "कोई भी" : v) + "' shape";
                case "textbox_added": return "Text Box जिसमें '" + v + "' लिखा हो";
                case "wordart_added": return "WordArt जिसमें '" + v + "' लिखा हो";
                case "smartart_added": return "कोई भी SmartArt";
                case "chart_added": return "कोई भी Chart";
                case "equation_added": return "कोई भी Equation";

                case "hyperlink_added": return "'" + ph + "' पर " + (v == "" ? "Hyperlink" : (v.Contains("://") ? v : "www." + v.Replace("www.", "")) + " का Hyperlink");
                case "footnote_added": return pref + " पर Footnote '" + v + "'";
                case "endnote_added": return pref + " पर Endnote '" + v + "'";
                case "comment_added": return "'" + ph + "' पर Comment '" + v + "'";
                case "toc_added": return "Table of Contents";
                case "bookmark_added": return "'" + ph + "' पर '" + v + "' नाम का Bookmark";
                case "track_changes_on": return "Track Changes चालू";
                case "date_field_added": return "अपने आप बदलने वाली तारीख (Date & Time, Update automatically)";
                case "word_count_min": return "कम से कम " + v + " शब्द";
                case "para_count_min": return "कम से कम " + v + " पैरा";
            }
            // The null-coalescing fallback lets WantWordPlus cover newer types without growing
            // this switch.
            return WantWordPlus(s) ?? "प्रश्न में बताई गई formatting";
        }
        /// <summary>
        /// Splits a key like "expanded_2" into direction and amount: "'Expanded' 2 pt". Any
        /// direction other than pos gives the negative name, and a key without '_' omits the
        /// amount.
        /// </summary>
        private static string SpacingWant(string vk, string pos, string posName, string negName)
        {
            int u = vk.IndexOf('_');
            string k = u > 0 ? vk.Substring(0, u) : vk;
            string amt = u > 0 ? vk.Substring(u + 1) : "";
            return "'" + (k == pos ? posName : negName) + "'" + (amt != "" ? " " + amt + " pt" : "");
        }
        /// <summary>
        /// Unknown and empty keys both read as Left.
        /// </summary>
        private static string WordAlignName(string vk)
        {
            switch (vk) { case "center": return "Center"; case "right": return "Right"; case "justify": return "Justify"; case "distribute": case "distributed": return "Distributed"; default: return "Left"; }
        }
        private static string ParaBorderWant(string vk)
        {
            switch (vk) { case "box": return "Box Border"; case "shadow": return "Shadow वाला Border"; case "top": return "Top Border"; case "bottom": return "Bottom Border"; case "left": return "Left Border"; case "right": return "Right Border"; case "top_bottom": return "Top और Bottom Border"; default: return "Border"; }
        }
        /// <summary>
        /// "center" is special-cased. "top_left" becomes "Align Top Left". A key without '_' is
        /// shown raw.
        /// </summary>
        private static string CellAlignName(string vk)
        {
            if (vk == "center") return "Align Center";
            int u = vk.IndexOf('_');
            return u < 0 ? vk : "Align " + QuestionGuide.Upper1(vk.Substring(0, u)) + " " + QuestionGuide.Upper1(vk.Substring(u + 1));
        }

        /// <summary>
        /// Builds the Excel "what you had to do" line. rg is the uppercased range phrase, and cell
        /// uses it or the word "cells" when it is blank. The value, formula and row/column cases
        /// print rg directly, so a blank range leaves them with no cell name. Unlisted types go to
        /// WantExcelPlus, then to the generic sentence.
        /// </summary>
        private static string WantExcel(QuestionSpec s)
        {
            string n = (s.check_type ?? "").Trim();
            string v = (s.value1 ?? "").Trim();
            string vk = GradeKit.Key(v);
            string rg = (s.phrase ?? "").Trim().ToUpperInvariant();
            string cell = rg == "" ? "cells" : rg;
            switch (n)
            {
                case "cell_value": case "cell_display": return rg + " में '" + v + "'";
                case "cell_formula":
                    // When QuestionGuide.IsColumnRef accepts the value, each character is listed
                    // as a column, so "CD" reads "column C, D".
                    if (QuestionGuide.IsColumnRef(v))
                    {
                        var refs = new List<string>();
                        foreach (char ch in v.ToUpperInvariant()) refs.Add(ch.ToString());
                        return rg + " में formula (column " + string.Join(", ", refs.ToArray()) + " के cells का प्रयोग करके)";
                    }
                    // An empty value or a bare "=" asks for any formula. One character is quoted
                    // as something to use. A longer value is treated as a function name, so "sum"
                    // gives "(SUM function से)".
                    return rg + " में formula" + (v == "" || v == "=" ? "" : v.Length == 1 ? " ('" + v + "' के साथ)" : " (" + v.ToUpperInvariant() + " function से)");
                case "cell_formula_func": return rg + " में " + v.ToUpperInvariant() + " function वाला formula";
                // The exact formula is shown with exactly one leading '='.
                case "cell_formula_exact": return rg + " में formula " + (v.StartsWith("=") ? v : "=" + v);
                case "cell_formula_absolute": return rg + " में absolute reference ($) वाला formula";

                case "cell_bold": return cell + " → Bold";
                case "cell_italic": return cell + " → Italic";
                case "cell_underline": return cell + " → Single Underline";
                case "cell_underline_double": return cell + " → Double Underline";
                case "cell_underline_style": return cell + " → '" + v + "' Underline";
                case "cell_strike": return cell + " → Strikethrough";
                case "cell_superscript": return cell + " → Superscript";
                case "cell_subscript": return cell + " → Subscript";
                case "cell_font_name": return cell + " का Font '" + v + "'";
                case "font_size_cell": return cell + " का Font Size " + v;
                case "cell_font_color": return cell + " का Font Color " + WantClr(v);
                case "cell_fill": return cell + " का Fill Color " + WantClr(v);
                case "cell_fill_pattern": return cell + " पर '" + QuestionGuide.Name(QuestionGuide.PATN, vk, v) + "' Pattern";
                case "cell_style": return cell + " पर '" + v + "' Cell Style";

                case "cell_border":
                    // Only "thick" and "all" pick their own names; every other key, empty
                    // included, asks for Outside Borders.
                    string xe = vk == "thick" ? "thick_box" : vk == "all" ? "all" : "outside";
                    return cell + " पर '" + ExcelBorderName(xe) + "'";
                case "cell_border_edge": return cell + " पर '" + ExcelBorderName(vk) + "'";
                case "cell_border_all": return cell + " पर 'All Borders'";
                case "cell_border_style": return cell + " के border की style '" + v + "'";
                case "cell_border_color": return cell + " के border का रंग " + WantClr(v);

                case "cell_number_format": return cell + " पर '" + ExcelNfWant(v) + "' number format";
                case "cell_decimals": return cell + " में " + v + " decimal";
                case "cell_currency": return cell + " पर Currency format";
                case "cell_percent": return cell + " पर Percentage format";
                // Any key starting "long" is Long Date; everything else is Short Date.
                case "cell_date_format": return cell + " पर '" + (vk.StartsWith("long") ? "Long Date" : "Short Date") + "'";

                case "cell_align": return cell + " का Horizontal Alignment '" + ExcelHName(vk) + "'";
                // Only top and bottom are named; any other key asks for Middle.
                case "cell_valign": return cell + " का Vertical Alignment '" + (vk == "top" ? "Top" : vk == "bottom" ? "Bottom" : "Middle") + "'";
                case "cell_wrap": return cell + " पर Wrap Text";
                case "cell_shrink": return cell + " पर Shrink to Fit";
                // An empty value asks for indent level 1.
                case "cell_indent": return cell + " पर Indent level " + (v == "" ? "1" : v);
                case "cell_orientation": return cell + " का Text Orientation '" + ExcelOrientWant(vk, v) + "'";

                case "merge_center": return cell + " → Merge & Center";
                case "cell_merge_across": case "merge_cells": return cell + " → Merge Cells";
                case "merge_across": return cell + " → Merge Across";
                case "unmerge": return cell + " → Unmerge";

                case "cell_comment_added": return cell + " पर Comment/Note" + (v == "" ? "" : " '" + v + "'");
                case "cell_hyperlink_added": return cell + " पर " + (v == "" ? "Hyperlink" : v + " का Hyperlink");
                case "cell_locked": return cell + " Locked + Sheet Protected";
                case "cell_unlocked": return cell + " Unlocked (Locked का ✓ हटाना)";
                case "cell_autofit": return cell + " के column पर AutoFit";

                case "conditional_format_added": case "cell_conditional_format": return cell + " पर Conditional Formatting";
                case "cell_data_bar": return cell + " पर Data Bars";
                case "cell_color_scale": return cell + " पर Color Scale";
                case "cell_icon_set": return cell + " पर Icon Set";
                case "cf_rule": return cell + " पर Conditional Formatting (" + CfWant(v) + ")";
                case "cell_validation": return cell + " पर Data Validation";

                case "sort_by": return cell + " को " + (vk.StartsWith("desc") ? "Z→A (बड़ा से छोटा)" : "A→Z (छोटा से बड़ा)") + " Sort";
                // top_row and first_column are named options. Any other value is read as the cell
                // whose top-left corner the freeze starts from, shown in uppercase.
                case "freeze_panes": return vk == "top_row" ? "Freeze Top Row" : vk == "first_column" ? "Freeze First Column" : "Cell " + v.ToUpperInvariant() + " से Freeze Panes";

                case "sheet_name": return "Sheet का नाम '" + v + "'";
                case "sheet_tab_color": return "Sheet Tab का रंग " + WantClr(v);
                case "sheet_added": return "नई Sheet";
                case "sheet_hidden": return "Sheet Hide";
                case "gridlines_off": return "Gridlines छुपाना";
                case "headings_off": return "Headings छुपाना";
                case "sheet_zoom": return "Zoom " + v + "%";
                case "sheet_orientation": return "Orientation '" + (vk == "landscape" ? "Landscape" : "Portrait") + "'";
                case "sheet_paper_size": return "Paper Size '" + QuestionGuide.Name(QuestionGuide.SIZE, vk, v) + "'";
                // The preset names normal, wide and narrow are shown as margin presets. Any other
                // value is read as one inch value for all four margins.
                case "sheet_margins": return vk == "normal" || vk == "wide" || vk == "narrow" ? "Margins '" + QuestionGuide.Upper1(vk) + "'" : "चारों Margins " + v + "\"";
                case "center_on_page": return "Center on page: " + (vk == "vertical" ? "Vertically" : vk == "both" ? "Horizontally + Vertically" : "Horizontally");
                // "columns" fixes width only, "rows" height only, and anything else both.
                case "fit_to_page": return vk == "columns" ? "Width: 1 page" : vk == "rows" ? "Height: 1 page" : "Width और Height: 1 page";
                case "print_area_set": return "Print Area " + (v == "" ? "" : v);
                case "print_titles_set": return "Print Titles (Rows to repeat) " + v;
                case "print_gridlines": return "Gridlines Print ✓";
                case "sheet_header_footer":
                    // The value is "part:section:text", split into at most three pieces so the
                    // text may contain colons. For example "footer:center:Page 1" gives "Footer के
                    // center भाग में 'Page 1'". With fewer than three pieces the whole value is
                    // quoted.
                    string[] hr = v.Split(new[] { ':' }, 3);
                    return hr.Length == 3 ? QuestionGuide.Upper1(hr[0]) + " के " + hr[1] + " भाग में '" + hr[2] + "'" : "Header/Footer में '" + v + "'";

                case "autofilter_added": return "Filter चालू";
                case "filter_applied": return "Filter लगाकर data छाँटना";
                case "chart_added": return "कोई भी Chart";
                case "chart_type": return QuestionGuide.Name(QuestionGuide.CHART, vk, v) + " chart";
                case "chart_title_set": return "Chart Title '" + v + "'";
                case "chart_legend": return "Legend '" + (vk == "none" ? "None" : QuestionGuide.Upper1(vk)) + "'";
                case "chart_data_labels": return "Chart पर Data Labels";
                case "chart_axis_title": return "Axis Title (" + (vk == "category" ? "Horizontal" : vk == "value" ? "Vertical" : "दोनों") + ")";
                case "chart_moved_sheet": return "Chart नई sheet पर";

                // Only the name before '=' is shown, so a value "Sales=A1:A9" asks for the range
                // named Sales.
                case "named_range_added": return "Named Range '" + v.Split('=')[0] + "'";
                case "table_format_added": return "Format as Table" + (v == "" ? "" : " ('Table Style " + v + "')");
                case "table_total_row": return "Table में Total Row";
                case "pivot_added": return "PivotTable";
                case "subtotal_added": return "Subtotal";
                case "sort_applied": return "Sort";
                case "data_validation_added": return "Data Validation";
                case "sheet_protected": return "Protect Sheet";
                case "workbook_protected": return "Protect Workbook";
                // The row and column cases print the range phrase as the row or column id.
                case "row_height": return "Row " + rg + " की Height " + v;
                case "column_width": return "Column " + rg + " की Width " + v;
                case "row_hidden": return "Row " + rg + " Hide";
                case "column_hidden": return "Column " + rg + " Hide";
                case "row_autofit": return "Row " + rg + " पर AutoFit";
                case "column_autofit": return "Column " + rg + " पर AutoFit";
            }
            return WantExcelPlus(s) ?? "प्रश्न में बताई गई formatting";
        }
        /// <summary>
        /// Maps border keys to the names in the Borders menu; unknown keys are shown raw.
        /// </summary>
        private static string ExcelBorderName(string vk)
        {
            switch (vk)
            {
                case "all": return "All Borders";
                case "outside": return "Outside Borders";
                case "thick_box": return "Thick Box / Thick Outside Borders";
                case "bottom": return "Bottom Border";
                case "top": return "Top Border";
                case "left": return "Left Border";
                case "right": return "Right Border";
                case "none": return "No Border";
                case "bottom_double": return "Bottom Double Border";
                case "thick_bottom": return "Thick Bottom Border";
                case "top_bottom": return "Top and Bottom Border";
                case "top_thick_bottom": return "Top and Thick Bottom Border";
                case "top_double_bottom": return "Top and Double Bottom Border";
                default: return vk;
            }
        }
        /// <summary>
        /// The raw value is compared first, so symbols such as "%" and "₹" and the pattern "0.00"
        /// are caught before key lookup. Other values go through QuestionGuide.NFMT with the raw
        /// value as the fallback.
        /// </summary>
        private static string ExcelNfWant(string v)
        {
            string vk = GradeKit.Key(v);
            if (v == "%") return "Percentage";
            if (v == "0.00") return "Number (2 decimal)";
            if (v == "₹") return "Currency (₹)";
            if (vk == "comma") return "Comma Style";
            return QuestionGuide.Name(QuestionGuide.NFMT, vk, v);
        }
        /// <summary>
        /// Unknown keys, empty included, read as General.
        /// </summary>
        private static string ExcelHName(string vk)
        {
            switch (vk)
            {
                case "center": return "Center";
                case "right": return "Right";
                case "left": return "Left";
                case "center_selection": return "Center Across Selection";
                case "justify": return "Justify";
                case "fill": return "Fill";
                case "distributed": return "Distributed";
                default: return "General";
            }
        }
        /// <summary>
        /// The keys "vertical", "90"/"up" and "_90"/"down" are named; the raw values 45 and -45 are
        /// angle presets; anything else is printed as degrees.
        /// </summary>
        private static string ExcelOrientWant(string vk, string v)
        {
            if (vk == "vertical") return "Vertical Text";
            if (vk == "90" || vk == "up") return "Rotate Text Up";
            if (vk == "_90" || vk == "down") return "Rotate Text Down";
            if (v == "45") return "Angle Counterclockwise";
            if (v == "-45") return "Angle Clockwise";
            return v + "°";
        }
        /// <summary>
        /// A conditional-format value is "type:a:b". Example: "between:10:20" gives "Between 10 और
        /// 20". Missing parts become empty strings, and an unknown type returns the whole raw
        /// value.
        /// </summary>
        private static string CfWant(string v)
        {
            var parts = (v ?? "").Split(':');
            string ck = GradeKit.Key(parts[0]);
            string a = parts.Length > 1 ? parts[1] : "";
            string b = parts.Length > 2 ? parts[2] : "";
            switch (ck)
            {
                case "greater": return "Greater Than " + a;
                case "less": return "Less Than " + a;
                case "between": return "Between " + a + " और " + b;
                case "equal": return "Equal To " + a;
                case "text": return "Text that Contains '" + a + "'";
                case "duplicate": return "Duplicate Values";
                case "unique": return "Unique Values";
                case "above_average": return "Above Average";
                case "below_average": return "Below Average";
                case "top": return "Top " + a;
                case "bottom": return "Bottom " + a;
                case "data_bar": return "Data Bars";
                case "color_scale_2": case "color_scale_3": case "color_scale": return "Color Scale";
                case "icon_set": return "Icon Set";
                default: return v;
            }
        }

        /// <summary>
        /// Builds the "what you did" line for any outcome. A correct outcome says "correct". A note
        /// containing "ERROR " means the check could not read the document, and the message names
        /// the app the check was for. Otherwise the note goes to the PowerPoint, Excel or Word
        /// parser, and the Word result is passed through Retable. A null or empty parser result
        /// becomes the generic not-found sentence.
        /// </summary>
        public static string Got(CheckOutcome o, bool excel)
        {
            if (o == null || o.Spec == null) return "";
            if (o.Ok) return "सही";
            string n = o.Note ?? "";
            bool ppt = PptDynamicGrader.IsPpt(o.Spec.check_type);
            if (n.Contains("ERROR "))
                return "जाँच के समय " + (ppt ? "PowerPoint" : excel ? "Excel" : "Word") + " ने जवाब नहीं दिया (शायद कोई dialog खुला था)";
            string g = ppt ? GotPpt(o) : excel ? GotExcel(o.Spec, n) : Retable(GotWord(o.Spec, n), o);
            return !string.IsNullOrEmpty(g) ? g : "यह formatting document में नहीं मिली";
        }
        /// <summary>
        /// Reads a Word or Excel on/off property. A missing key means not applied. "9999999" or an
        /// empty value is reported as applied to only part of the range, and "0" or "False" as not
        /// applied. Any other value returns null. This differs from OnOff, where a missing key
        /// returns null.
        /// </summary>
        private static string ToggleGot(string n, string prop)
        {
            string v = Val(n, prop);
            // The display name comes from TOGGLE; property names not listed there are shown as
            // they are.
            string nm = TOGGLE.ContainsKey(prop) ? TOGGLE[prop] : prop;
            if (v == null) return nm + " नहीं लगाया";
            if (v == "9999999" || v == "") return nm + " सिर्फ कुछ हिस्से पर लगा, पूरे पर नहीं";
            if (v == "0" || v.Equals("False", StringComparison.OrdinalIgnoreCase)) return nm + " नहीं लगाया";
            return null;
        }
        /// <summary>
        /// Builds the Word "what you did" line from the note, with one case per check type. Unknown
        /// types go to GotWordPlus. pn follows the same "0 or below shows as 1" rule as WantWord,
        /// so both lines name the same paragraph.
        /// </summary>
        private static string GotWord(QuestionSpec s, string n)
        {
            string ct = (s.check_type ?? "").Trim();
            string v = (s.value1 ?? "").Trim();
            string vk = GradeKit.Key(v);
            string ph = (s.phrase ?? "").Trim();
            int pn = s.para_no > 0 ? s.para_no : 1;

            // These tests run only for phrase checks that have a phrase, and they override every
            // type case below. A note reporting zero occurrences, with no per-occurrence entry,
            // means the phrase text itself was not found. The second marker means the format was
            // applied to the whole paragraph instead of the phrase.
            if (ph != "" && ct.EndsWith("_phrase"))
            {
                if (n.Contains("occurrences=0") && !n.Contains("occurrence #"))
                    return "पैरा " + pn + " में '" + ph + "' text ही नहीं मिला — शायद text बदल गया / मिट गया, या पैरा का क्रम बदल गया";
                if (n.Contains("poore paragraph par laga hai"))
                    return "यह formatting पूरे पैरा " + pn + " पर लगा दी, जबकि सिर्फ '" + ph + "' पर लगानी थी";
            }

            switch (ct)
            {
                case "bold_para": case "bold_phrase": return ToggleGot(n, "Bold");
                case "italic_para": case "italic_phrase": return ToggleGot(n, "Italic");
                case "strike_para": case "strike_phrase": return ToggleGot(n, "StrikeThrough");
                case "double_strike_para": case "double_strike_phrase": return ToggleGot(n, "DoubleStrikeThrough");
                case "subscript_phrase": return ToggleGot(n, "Subscript");
                case "superscript_phrase": return ToggleGot(n, "Superscript");
                case "all_caps_phrase": return ToggleGot(n, "AllCaps");
                case "small_caps_phrase": return ToggleGot(n, "SmallCaps");
                case "emboss_phrase": return ToggleGot(n, "Emboss");
                case "engrave_phrase": return ToggleGot(n, "Engrave");
                case "hidden_phrase": return ToggleGot(n, "Hidden");
                case "underline_para": case "underline_phrase": case "underline_style_para": case "underline_style_phrase":
                {
                    // A missing underline key parses to -1, which matches neither special code nor
                    // any WUL entry, so it returns null. 9999999 is reported as applied to only
                    // part of the text and 0 as none.
                    int u = (int)Num(Val(n, "underline"), -1);
                    if (u == 9999999) return "Underline सिर्फ कुछ हिस्से पर लगा";
                    if (u == 0) return "Underline नहीं लगाया";
                    if (WUL.TryGetValue(u, out var ulN)) return "'" + ulN + "' Underline लगाया";
                    return null;
                }
                case "underline_color_phrase":
                    var ulc = ClrAfter(n, "underlineColor");
                    // With no underline colour in the note, the message says the underline itself
                    // was never applied.
                    return ulc != null ? "Underline का रंग " + ulc + " रहा" : "Underline ही नहीं लगा, इसलिए उसका रंग भी नहीं बदला";
                case "color_phrase": case "color_para":
                    var c1 = ClrAfter(n, "color");
                    if (c1 == null) return null;
                    // An automatic colour means the font colour was left unchanged; any named
                    // colour is reported as applied.
                    return c1.StartsWith("Automatic") ? "Font Color नहीं बदला (Automatic / काला ही रहा)" : "Font Color " + c1 + " लगाया";
                case "highlight_phrase": case "highlight_para":
                {
                    // Same three-way reading as underline: 9999999 means part only, 0 means none,
                    // and other codes are named through WHL or give null.
                    int h = (int)Num(Val(n, "highlight"), -1);
                    if (h == 9999999) return "Highlight सिर्फ कुछ हिस्से पर लगा";
                    if (h == 0) return "Highlight नहीं लगाया";
                    if (!WHL.TryGetValue(h, out var hn)) return null;
                    return "'" + hn + "' Highlight लगाया";
                }
                case "font_size_para": case "font_size_phrase":
                    string fs = Val(n, "size");
                    if (fs == null) return null;
                    double fsv = Num(fs, double.NaN);
                    // A size above 1000, such as the 9999999 value, or one that does not parse, is
                    // reported as mixed sizes across the text.
                    if (double.IsNaN(fsv) || fsv > 1000) return "पूरे text का Font Size एक जैसा नहीं (कुछ हिस्सा छूट गया)";
                    return "Font Size " + Fmt(fsv) + " रहा";
                case "font_name_para": case "font_name_phrase":
                    // The font name must end in '/' to match, and an empty name between "font="
                    // and '/' is reported as mixed fonts.
                    var fn = Regex.Match(n, @"font=([^/|]*)/");
                    if (!fn.Success) return null;
                    string fnm = fn.Groups[1].Value.Trim();
                    return fnm != "" ? "Font '" + fnm + "' रहा" : "पूरे text का Font एक जैसा नहीं (कुछ हिस्सा छूट गया)";
                case "shadow_phrase":
                    string sk = Val(n, "kind"), sd = Val(n, "dir");
                    if (string.IsNullOrEmpty(sk)) return "Shadow नहीं लगाया";
                    // An empty shadow kind means no shadow. Otherwise the kind and direction found
                    // are shown, with underscores in the direction turned into spaces.
                    return QuestionGuide.Upper1(sk) + " Shadow लगाया" + (string.IsNullOrEmpty(sd) ? "" : " (दिशा: " + sd.Replace('_', ' ') + ")") + " — दिशा/प्रकार अलग है";
                case "outline_phrase":
                    string ltw = Val(n, "legacy"), lbd = Val(n, "line");
                    bool leg = (ltw ?? "").Equals("True", StringComparison.OrdinalIgnoreCase);
                    bool lin = (lbd ?? "").Equals("True", StringComparison.OrdinalIgnoreCase);
                    var oc = ClrAfter(n, "color");
                    // An outline counts as present when the legacy flag or the line flag is True,
                    // or when the note carries an "xml(w=" entry. Only then is its colour
                    // reported.
                    if (!leg && !lin && !n.Contains("xml(w=")) return "Text Outline नहीं लगाई";
                    return oc != null ? "Outline का रंग " + oc + " रहा" : "Outline लगाई पर रंग अलग है";
                case "glow_phrase":
                    double rad = Num(Val(n, "radius"), 0);
                    // A glow needs a radius above 0.05 and no more than 1000; the !( > ) form also
                    // treats NaN as no glow. A missing radius defaults to 0 and so reads as none.
                    if (!(rad > 0.05) || rad > 1000) return "Glow नहीं लगाया";
                    var gc = ClrAfter(n, "color");
                    return Fmt(rad) + " pt Glow लगाया" + (gc != null ? ", रंग " + gc : "");
                case "reflection_phrase":
                    int rflt = (int)Num(Val(n, "type"), 0);
                    // Reflection types 1 to 50 count as applied. Types 1 to 9 are named from the
                    // table, and higher ones are called "other".
                    if (rflt <= 0 || rflt > 50) return "Reflection नहीं लगाया";
                    string[] rnm = { "", "Tight Reflection, touching", "Half Reflection, touching", "Full Reflection, touching", "Tight Reflection, 4 pt offset", "Half Reflection, 4 pt offset", "Full Reflection, 4 pt offset", "Tight Reflection, 8 pt offset", "Half Reflection, 8 pt offset", "Full Reflection, 8 pt offset" };
                    return "'" + (rflt < rnm.Length ? rnm[rflt] : "दूसरा") + "' Reflection लगाया";
                case "gradient_phrase":
                    return "Gradient नहीं लगाया";
                case "char_spacing_phrase":
                    double spc = Num(Val(n, "spacing"), double.NaN);
                    // NaN or over-1000 spacing returns null. Below 0.05 in absolute value is
                    // Normal; otherwise the sign picks Expanded or Condensed. Example: -1.5 gives
                    // "Condensed 1.5 pt".
                    if (double.IsNaN(spc) || spc > 1000) return null;
                    if (Math.Abs(spc) < 0.05) return "Character Spacing 'Normal' ही रही";
                    return "Character Spacing '" + (spc > 0 ? "Expanded" : "Condensed") + " " + Fmt(Math.Abs(spc)) + " pt' रही";
                case "char_position_phrase":
                    double pos = Num(Val(n, "position"), double.NaN);
                    // Same sign rule as spacing: positive is Raised and negative is Lowered, shown
                    // in absolute points.
                    if (double.IsNaN(pos) || pos > 1000) return null;
                    if (Math.Abs(pos) < 0.05) return "Position 'Normal' ही रही";
                    return "Position '" + (pos > 0 ? "Raised" : "Lowered") + " " + Fmt(Math.Abs(pos)) + " pt' रही";
                case "text_scale_phrase":
                    string sc = Val(n, "scale");
                    return sc != null ? "Scale " + sc + "% रहा" : null;
                case "kerning_phrase":
                    return "Kerning नहीं लगाई";
                case "case_para": case "case_phrase":
                    return "text का case '" + QuestionGuide.Name(QuestionGuide.CASEN, vk, v) + "' जैसा नहीं मिला (कुछ अक्षर अलग हैं)";
                case "clear_formatting_para":
                    return "पैरा पर अभी भी Bold / Italic / Underline जैसी formatting बची थी";

                case "align_para":
                {
                    int al = (int)Num(Val(n, "alignment"), -1);
                    // Alignment codes: 0 Left, 1 Center, 2 Right, 4 Distributed, and 3, 5, 7 or 8
                    // are all reported as Justify. Any other code, or a missing key, returns null.
                    string nm = al == 0 ? "Left" : al == 1 ? "Center" : al == 2 ? "Right" : al == 3 || al == 5 || al == 7 || al == 8 ? "Justify" : al == 4 ? "Distributed" : (string)null;
                    return nm != null ? "Alignment '" + nm + "' रहा" : null;
                }
                case "line_spacing_para": case "para_spacing_multiple":
                {
                    int lr = (int)Num(Val(n, "lineRule"), -1);
                    double lsv = Num(Val(n, "lineSpacing"), double.NaN);
                    // The plain line-spacing checks read lineRule/lineSpacing, while the exact and
                    // at-least checks read rule/ls. Both pairs are interpreted by LineSpacingGot.
                    return LineSpacingGot(lr, lsv);
                }
                case "line_spacing_exact_para": case "line_spacing_atleast_para":
                {
                    int lr = (int)Num(Val(n, "rule"), -1);
                    double ls = Num(Val(n, "ls"), double.NaN);
                    return LineSpacingGot(lr, ls);
                }
                case "space_after_para": case "space_before_para":
                    string spk = ct == "space_after_para" ? "SpaceAfter" : "SpaceBefore";
                    double spv = Num(Val(n, spk), double.NaN);
                    // The check type picks both the note key and the word shown, so after and
                    // before stay consistent.
                    return double.IsNaN(spv) ? null : "Spacing " + (ct == "space_after_para" ? "After" : "Before") + " " + Fmt(spv) + " pt रही";
                case "no_space_between_para":
                    return "Spacing Before / After दोनों 0 नहीं थे";
                case "first_line_indent_para": case "hanging_indent_para":
                    double fi = Num(Val(n, "FirstLineIndent"), double.NaN);
                    if (double.IsNaN(fi)) return null;
                    // FirstLineIndent is in points. Under 1 point either way means no indent,
                    // positive is a first-line indent and negative a hanging indent. Example: -36
                    // gives "Hanging Indent 0.5\"".
                    if (Math.Abs(fi) < 1) return "कोई First Line / Hanging Indent नहीं था";
                    return (fi > 0 ? "First Line Indent " : "Hanging Indent ") + InchPts(Math.Abs(fi)) + " था";
                case "left_indent_para": case "right_indent_para":
                    string ik = ct == "left_indent_para" ? "LeftIndent" : "RightIndent";
                    double iv = Num(Val(n, ik), double.NaN);
                    // Left or right indent is read from the matching key and shown in inches. A
                    // missing key returns null.
                    return double.IsNaN(iv) ? null : (ct == "left_indent_para" ? "Left" : "Right") + " Indent " + InchPts(iv) + " था";
                case "bullet_para":
                    int blt = (int)Num(Val(n, "listType"), -1);
                    if (blt == 0) return "Bullet नहीं लगाया";
                    // List type 0 means no list, and 3 or 4 are reported as numbering where a
                    // bullet was asked. A note containing "bullet=U+" means some bullet is there
                    // but not the wanted one.
                    if (blt == 3 || blt == 4) return "Bullet की जगह Numbering लगा दी";
                    return n.Contains("bullet=U+") ? "दूसरा Bullet लगाया" : null;
                case "number_list_para":
                    int nlt = (int)Num(Val(n, "listType"), -1);
                    if (nlt == 0) return "Numbering नहीं लगाई";
                    // For numbering checks, 2 or 6 are reported as bullets. Otherwise the quoted
                    // listString shows which numbering was found.
                    if (nlt == 2 || nlt == 6) return "Numbering की जगह Bullet लगा दिया";
                    string lst = Quoted(n, "listString");
                    return lst != null ? "'" + lst + "' वाली दूसरी Numbering लगाई" : null;
                case "multilevel_list_para":
                    return "Multilevel List नहीं लगाई";
                case "border_para":
                    // The note gives top, left, bottom and right flags plus shadow, in that order.
                    // SidesGot takes them in the same T, L, B, R order.
                    var bm = Regex.Match(n, @"borders T(\w+) L(\w+) B(\w+) R(\w+) shadow=(\w+)");
                    if (!bm.Success) return null;
                    return SidesGot(bm.Groups[1].Value, bm.Groups[2].Value, bm.Groups[3].Value, bm.Groups[4].Value, bm.Groups[5].Value, "पैरा पर");
                case "para_border_style": case "page_border_style":
                    // "styledSides=0" means no side carries a border at all; anything else means
                    // the border exists with another line style.
                    return n.Contains("styledSides=0") ? "border ही नहीं लगा" : "border की line style अलग रही";
                case "para_border_width":
                    var bwm = Regex.Match(n, @"width=(\d+)");
                    // The width number is divided by 8 and shown as points: width=12 gives 1.5 pt.
                    return bwm.Success ? "border की width " + Fmt(Num(bwm.Groups[1].Value, 0) / 8.0) + " pt रही" : "border नहीं लगा या width अलग रही";
                case "para_border_color": case "page_border_color":
                    var bc = ClrAfter(n, "color");
                    return bc != null ? "border का रंग " + bc + " रहा" : "border नहीं लगा या रंग अलग रहा";
                case "shading_para":
                    // Three shading colours are captured in order: paragraph, text and range. The
                    // first that names a non-automatic colour is reported. If all are automatic or
                    // unreadable, no shading was applied.
                    var shm = Regex.Match(n, @"paraShading=(.*?) textShading=(.*?) rangeShading=([^|]*)");
                    if (!shm.Success) return null;
                    for (int k = 1; k <= 3; k++)
                    {
                        string sn = ClrName(shm.Groups[k].Value);
                        if (sn != null && !sn.StartsWith("Automatic")) return "Shading " + sn + " लगाई";
                    }
                    return "Shading नहीं लगाई";
                case "heading_para": case "style_para":
                    // Heading and style checks both report the quoted style name found on the
                    // paragraph.
                    string stn = Quoted(n, "style");
                    return stn != null ? "Style '" + stn + "' रहा" : null;
                case "paras_sorted":
                    return "पैरा क्रम (A→Z) में नहीं थे";
                case "tab_stop_para":
                    // "tabs=0" means no tab stop exists. Any other count means a tab exists but
                    // differs in position, alignment or leader.
                    return n.Contains("tabs=0") ? "कोई Tab Stop नहीं लगाया" : "Tab Stop लगाया पर position / alignment / leader अलग है";
                case "drop_cap_para":
                    return "Drop Cap नहीं लगाया";
                case "keep_with_next_para":
                    return "'Keep with next' का ✓ नहीं था";
                case "keep_lines_together_para":
                    return "'Keep lines together' का ✓ नहीं था";
                case "page_break_before_para":
                    return "'Page break before' का ✓ नहीं था";
                case "widow_control_para":
                    return "'Widow/Orphan control' का ✓ नहीं था";

                case "replace_word":
                    return "पैरा में '" + ph + "' अभी भी है या '" + v + "' नहीं मिला";
                case "para_contains":
                    return "पैरा " + pn + " में '" + v + "' नहीं मिला (spelling, space और full stop जाँचें)";
                case "line_break_added":
                    return "Line Break (Shift+Enter) नहीं मिला — शायद Enter दबाकर नया पैरा बना दिया";
                case "symbol_inserted":
                    return "document में '" + v + "' नहीं मिला";
                case "word_count_min": case "para_count_min":
                    return "text कम है";

                case "page_orientation":
                    int orN = (int)Num(Val(n, "orientation"), -1);
                    // Orientation code 1 is Landscape and 0 Portrait; any other code returns null.
                    switch (orN) { case 1: return "Orientation 'Landscape' रहा"; case 0: return "Orientation 'Portrait' ही रहा"; }
                    return null;
                case "page_margin":
                    // The four margins are in points and shown in inches. They are printed in the
                    // note's order: top, bottom, left, right.
                    var mgm = Regex.Match(n, @"margins T([\d.]+) B([\d.]+) L([\d.]+) R([\d.]+)");
                    if (!mgm.Success) return null;
                    return "Margins: Top " + InchPts(Num(mgm.Groups[1].Value, 0)) + ", Bottom " + InchPts(Num(mgm.Groups[2].Value, 0)) + ", Left " + InchPts(Num(mgm.Groups[3].Value, 0)) + ", Right " + InchPts(Num(mgm.Groups[4].Value, 0)) + " थे";
                case "margin_top": case "margin_bottom": case "margin_left": case "margin_right":
                    // The single-margin checks all read the same "margin" key; the note holds only
                    // the side that was checked.
                    double mgv = Num(Val(n, "margin"), double.NaN);
                    return double.IsNaN(mgv) ? null : "margin " + InchPts(mgv) + " रहा";
                case "page_size":
                    var szm = Regex.Match(n, @"page ([\d.]+) x ([\d.]+)");
                    // Page width and height in points are named by PaperName, which ignores
                    // orientation.
                    return szm.Success ? "Paper Size '" + PaperName(Num(szm.Groups[1].Value, 0), Num(szm.Groups[2].Value, 0)) + "' रहा" : null;
                case "page_columns":
                    string cols = Val(n, "columns");
                    // One column is reported as no columns; any other count may also mean the
                    // widths differ.
                    return cols != null ? (cols == "1" ? "document एक ही column में रहा" : cols + " columns बने (या चौड़ाई अलग है)") : null;
                case "column_line_between":
                    return "columns के बीच Line नहीं थी";
                case "page_vertical_align":
                    int vaN = (int)Num(Val(n, "valign"), -1);
                    // Vertical alignment codes: 0 Top, 1 Center, 2 Justified, 3 Bottom.
                    string vaNm = vaN == 0 ? "Top" : vaN == 1 ? "Center" : vaN == 2 ? "Justified" : vaN == 3 ? "Bottom" : (string)null;
                    return vaNm != null ? "Vertical Alignment '" + vaNm + "' रहा" : null;
                case "page_color":
                    var pcm2 = Regex.Match(n, @"candidates=\[([^\]]*)\]");
                    // Only the first entry of the candidates list, before ';', is named. An empty
                    // list or an unreadable colour means no page colour.
                    string pcv = pcm2.Success ? pcm2.Groups[1].Value.Split(';')[0].Trim() : "";
                    var pcc = pcv == "" ? null : ClrName(pcv);
                    return pcc != null ? "Page Color " + pcc + " लगाया" : "Page Color नहीं लगाया";
                case "page_border_added":
                    var pbm = Regex.Match(n, @"pageBorder T(\w+) L(\w+) B(\w+) R(\w+) shadow=(\w+) art=(\d+)");
                    if (!pbm.Success) return null;
                    // Any non-zero art value means an art border, and the side flags are not read.
                    if (pbm.Groups[6].Value != "0") return "Art Page Border लगाया";
                    return SidesGot(pbm.Groups[1].Value, pbm.Groups[2].Value, pbm.Groups[3].Value, pbm.Groups[4].Value, pbm.Groups[5].Value, "पेज पर");
                case "watermark_added":
                    string wm = Quoted(n, "text");
                    if (wm == null) return "Watermark नहीं लगाया";
                    // A missing quoted text means no watermark. A blank text means a picture or
                    // another kind of watermark was found instead.
                    return wm.Trim() == "" ? "Picture / दूसरा Watermark मिला" : "'" + wm.Trim() + "' Watermark मिला — text या layout (Diagonal/Horizontal) अलग है";

                case "header_contains": case "footer_contains":
                    // The quoted key contains a space ("Headers text" / "Footers text"); Quoted
                    // escapes it, so it matches literally.
                    string hfv = Quoted(n, ct == "header_contains" ? "Headers text" : "Footers text");
                    string hr = ct == "header_contains" ? "Header" : "Footer";
                    if (hfv == null) return null;
                    return hfv.Trim() != "" ? hr + " में '" + hfv.Trim() + "' लिखा था (spelling जाँचें)" : hr + " खाली था";
                case "header_different_first":
                    return "'Different First Page' का ✓ नहीं था";
                case "header_odd_even":
                    return "'Different Odd & Even Pages' का ✓ नहीं था";
                case "page_number_added":
                    // The PAGE field's story name decides header or footer: names starting
                    // "Header" are top, everything else bottom. Align 0, 1 and 2 are left, middle
                    // and right.
                    var pnm = Regex.Match(n, @"PAGE field in (\w+) align=(-?\d+)");
                    if (!pnm.Success) return "Page Number नहीं लगाया";
                    int pal = (int)Num(pnm.Groups[2].Value, -1);
                    return "Page Number " + (pnm.Groups[1].Value.StartsWith("Header", StringComparison.OrdinalIgnoreCase) ? "ऊपर (Header)" : "नीचे (Footer)") + " में " + (pal == 0 ? "बाईं ओर" : pal == 1 ? "बीच में" : pal == 2 ? "दाईं ओर" : "") + " लगा — जगह अलग है";
                case "page_number_format":
                    int pf = (int)Num(Val(n, "numberStyle"), -1);
                    // Number style codes 0 to 4 map to arabic, upper roman, lower roman, upper
                    // letters and lower letters; others give a "missing or different" message.
                    string pfm = pf == 0 ? "1, 2, 3" : pf == 1 ? "I, II, III" : pf == 2 ? "i, ii, iii" : pf == 3 ? "A, B, C" : pf == 4 ? "a, b, c" : (string)null;
                    return pfm != null ? "Page Number का format '" + pfm + "' रहा" : "Page Number नहीं लगा या format अलग है";
                case "page_number_start":
                    string pst = Val(n, "start");
                    string prs = Val(n, "restart");
                    // A restart flag of False means the numbering continues from the previous
                    // section, and that is reported before the start value.
                    if (prs != null && prs.Equals("False", StringComparison.OrdinalIgnoreCase)) return "'Start at' नहीं चुना (Continue from previous ही रहा)";
                    return pst != null ? "Page Number " + pst + " से शुरू था" : null;
                case "line_numbers_on":
                    string lnm = Val(n, "restartMode");
                    if (lnm == null) return "Line Numbers चालू नहीं थे";
                    int lnr = (int)Num(lnm, -1);
                    // A missing restartMode means line numbers are off. Codes 0, 1 and 2 are
                    // continuous, per section and per page.
                    return "'" + (lnr == 0 ? "Continuous" : lnr == 1 ? "Restart Each Section" : lnr == 2 ? "Restart Each Page" : "दूसरी") + "' Line Numbers लगे";
                case "hyphenation_on":
                    return "Automatic Hyphenation चालू नहीं था";
                case "section_break_added":
                    var sbm = Regex.Match(n, @"section\d+ start=(\d+)");
                    if (!sbm.Success) return "Section Break नहीं मिला";
                    // The start code of the first matching section is named: 0 Continuous, 2 Next
                    // Page, 3 Even, 4 Odd.
                    int sbs = (int)Num(sbm.Groups[1].Value, -1);
                    return "'" + (sbs == 0 ? "Continuous" : sbs == 2 ? "Next Page" : sbs == 3 ? "Even Page" : sbs == 4 ? "Odd Page" : "दूसरा") + "' Section Break मिला";
                case "page_break_added":
                    return "Page Break नहीं मिला";
                case "column_break_added":
                    return "Column Break नहीं मिला";

                case "table_added":
                    // The last "tableN RxC" entry in the note is reported as the table found.
                    var tam = Regex.Matches(n, @"table\d+ (\d+)x(\d+)");
                    if (tam.Count == 0) return "कोई Table नहीं बनाई";
                    var l = tam[tam.Count - 1];
                    return l.Groups[1].Value + " rows × " + l.Groups[2].Value + " columns की Table बनाई";
                case "table_style_applied":
                    string ts = Quoted(n, "tableStyle");
                    if (ts == null) return "Table नहीं मिली";
                    // A blank style or one that squashes to "tablegrid" counts as no table style.
                    if (ts == "" || GradeKit.Squash(ts) == "tablegrid") return "कोई Table Style नहीं लगाया";
                    return "'" + ts + "' Table Style लगाया";
                case "table_border_added":
                    string bo = Val(n, "outside"), bi = Val(n, "inside");
                    if (bo == null) return "Table नहीं मिली";
                    // A missing outside flag means no table was found. The two flags then give
                    // all, none, outside only or inside only.
                    bool boT = bo.Equals("True", StringComparison.OrdinalIgnoreCase), biT = (bi ?? "").Equals("True", StringComparison.OrdinalIgnoreCase);
                    if (boT && biT) return "Table पर सभी Borders थे";
                    if (!boT && !biT) return "Table पर कोई Border नहीं था";
                    return boT ? "सिर्फ बाहर के Borders थे" : "सिर्फ अंदर के Borders थे";
                case "table_shading_added":
                    // Without a "cell " or "shadedCells" entry there is no table to judge. With
                    // one, a non-automatic colour is reported, and an automatic or missing colour
                    // means the row was not fully shaded.
                    if (!n.Contains("cell ") && !n.Contains("shadedCells")) return "Table नहीं मिली या Shading नहीं लगाई";
                    var shc = ClrAfter(n, "color");
                    if (shc != null) return !shc.StartsWith("Automatic") ? "Shading " + shc + " लगाई (या पूरी row पर नहीं)" : "row की सभी cells पर Shading नहीं लगी";
                    return "row की सभी cells पर Shading नहीं लगी";
                case "table_merged_cells":
                    return "cells Merge नहीं हुईं";
                case "table_align":
                    int tal = (int)Num(Val(n, "rowsAlign"), -1);
                    // A missing rowsAlign parses to -1, which means no table. Code 1 is Center, 2
                    // Right, and any other non-negative code Left.
                    return tal >= 0 ? "Table का Alignment '" + (tal == 1 ? "Center" : tal == 2 ? "Right" : "Left") + "' रहा" : "Table नहीं मिली";
                case "table_header_repeat":
                    return "पहली row 'Repeat Header Row' नहीं थी";
                case "table_cell_align":
                    var cam = Regex.Match(n, @"cell\d+ v=(-?\d+) h=(-?\d+)");
                    if (!cam.Success) return "Table नहीं मिली";
                    // Only the first cell entry is reported. Vertical codes 0, 1 and 3 and
                    // horizontal codes 0, 1 and 2 are named, and anything else shows "?".
                    int cv = (int)Num(cam.Groups[1].Value, -1), ch = (int)Num(cam.Groups[2].Value, -1);
                    string cvT = cv == 0 ? "Top" : cv == 1 ? "Center" : cv == 3 ? "Bottom" : "?";
                    string chT = ch == 0 ? "Left" : ch == 1 ? "Center" : ch == 2 ? "Right" : "?";
                    return "कुछ cells का Alignment '" + cvT + " " + chT + "' रहा (सभी cells select करके लगाना था)";
                case "table_autofit":
                    // The message repeats the wanted AutoFit mode from the spec, because the note
                    // does not say which mode was found.
                    return "AutoFit '" + (vk == "contents" ? "Contents" : vk == "fixed" ? "Fixed" : "Window") + "' नहीं लगा";

                case "picture_added":
                    return "कोई Picture नहीं मिली";
                case "picture_wrap_set":
                    return "Picture का Wrap Text अलग था";
                case "picture_border_added":
                    return "Picture पर Border नहीं था";
                case "shape_added":
                    // A "shape type=" entry means some shape exists, just not the wanted one.
                    return n.Contains("shape type=") ? "दूसरी shape बनाई" : "कोई shape नहीं बनाई";
                case "textbox_added": case "wordart_added":
                    string wn = ct == "textbox_added" ? "Text Box" : "WordArt";
                    // The last quoted text entry is reported. A blank text means the box or
                    // WordArt was empty.
                    var mms = Regex.Matches(n, @"text='([^']*)'");
                    if (mms.Count == 0) return "कोई " + wn + " नहीं मिला";
                    string wt = mms[mms.Count - 1].Groups[1].Value.Trim();
                    return wt != "" ? wn + " में '" + wt + "' लिखा था (spelling जाँचें)" : wn + " खाली था";
                case "smartart_added":
                    return "कोई SmartArt नहीं मिला";
                case "chart_added":
                    return "कोई Chart नहीं मिला";
                case "equation_added":
                    return "कोई Equation नहीं मिला";

                case "hyperlink_added":
                    return "सही Hyperlink नहीं मिला (address जाँचें)";
                case "footnote_added":
                    // A zero count in the note separates "none added" from "added with different
                    // text"; the same test is used for endnotes and comments.
                    return n.Contains("Footnotes=0") ? "कोई Footnote नहीं डाला" : "Footnote का text अलग है";
                case "endnote_added":
                    return n.Contains("Endnotes=0") ? "कोई Endnote नहीं डाला" : "Endnote का text अलग है";
                case "comment_added":
                    return n.Contains("Comments=0") ? "कोई Comment नहीं डाला" : "Comment का text अलग है";
                case "toc_added":
                    return "Table of Contents नहीं मिली";
                case "bookmark_added":
                    return "'" + v + "' नाम का Bookmark नहीं मिला";
                case "track_changes_on":
                    return "Track Changes चालू नहीं था";
                case "date_field_added":
                    return "अपने आप बदलने वाली तारीख नहीं मिली (शायद तारीख हाथ से टाइप की या 'Update automatically' ✓ नहीं किया)";
            }
            // Word types not handled above, including the newer ones, are tried in GotWordPlus.
            return GotWordPlus(s, n);
        }
        /// <summary>
        /// Maps a line rule and value to a message. Rules 0, 1 and 2 are fixed single, 1.5 and
        /// double. Rule 5 is a multiple, shown as points divided by 12: 18 becomes 1.5. Rules 3 and
        /// 4 show points as at least or exactly. A missing value with rules 3 to 5, or an unknown
        /// rule, returns null.
        /// </summary>
        private static string LineSpacingGot(int rule, double ls)
        {
            switch (rule)
            {
                case 0: return "Line Spacing 1.0 (Single) रही";
                case 1: return "Line Spacing 1.5 रही";
                case 2: return "Line Spacing 2.0 (Double) रही";
                case 5: return double.IsNaN(ls) ? null : "Line Spacing " + Fmt(ls / 12.0) + " (Multiple) रही";
                case 3: return double.IsNaN(ls) ? null : "Line Spacing 'At least " + Fmt(ls) + " pt' रही";
                case 4: return double.IsNaN(ls) ? null : "Line Spacing 'Exactly " + Fmt(ls) + " pt' रही";
                default: return null;
            }
        }
        /// <summary>
        /// Summarises four border flags (case-insensitive "True"). No side gives "no border". All
        /// four give a Box border, or a Shadow border when the shadow flag is set. Otherwise the
        /// sides present are listed in the fixed order top, bottom, left, right: top and bottom
        /// only gives "only top, bottom".
        /// </summary>
        private static string SidesGot(string tt, string ll, string bb, string rr, string sh, string where)
        {
            Func<string, bool> on = x => x.Equals("True", StringComparison.OrdinalIgnoreCase);
            var l = new List<string>();
            // Four independent ifs share one line; each adds its side regardless of the others.
            if (on(tt)) l.Add("ऊपर"); if (on(bb)) l.Add("नीचे"); if (on(ll)) l.Add("बाएँ"); if (on(rr)) l.Add("दाएँ");
            if (l.Count == 0) return where + " कोई Border नहीं लगाया";
            if (l.Count == 4) return where + (on(sh) ? " Shadow Border" : " Box Border") + " लगाया";
            return where + " सिर्फ " + string.Join(", ", l.ToArray()) + " Border लगाया";
        }
        /// <summary>
        /// Sorting the two sides makes the match independent of orientation, and each size must
        /// fall within 3 points. Example: 792 × 612 matches Letter. An unmatched size is printed in
        /// inches in the original width × height order.
        /// </summary>
        private static string PaperName(double w, double h)
        {
            double a = Math.Min(w, h), b = Math.Max(w, h);
            Func<double, double, bool> near = (x, y) => Math.Abs(x - y) <= 3;
            if (near(a, 612) && near(b, 792)) return "Letter";
            if (near(a, 595.3) && near(b, 841.9)) return "A4";
            if (near(a, 612) && near(b, 1008)) return "Legal";
            if (near(a, 419.5) && near(b, 595.3)) return "A5";
            if (near(a, 522) && near(b, 756)) return "Executive";
            if (near(a, 841.9) && near(b, 1190.6)) return "A3";
            if (near(a, 498.9) && near(b, 708.7)) return "B5";
            return InchPts(w) + " × " + InchPts(h);
        }

        /// <summary>
        /// Builds the Excel "what you did" line. A note that says the range was not found overrides
        /// every type. Otherwise each case reads its keys, and unknown types go to GotExcelPlus.
        /// </summary>
        private static string GotExcel(QuestionSpec s, string n)
        {
            string ct = (s.check_type ?? "").Trim();
            string v = (s.value1 ?? "").Trim();
            string vk = GradeKit.Key(v);
            string rg = (s.phrase ?? "").Trim().ToUpperInvariant();

            // Both phrases must be present, so a not-found message about something other than the
            // range does not trigger this.
            if (n.Contains("nahi mila") && n.Contains("range '")) return "range " + rg + " नहीं मिला";

            switch (ct)
            {
                case "cell_value": case "cell_display":
                    // Each "A1=value" pair in the note is captured, with optional '$' signs. The
                    // display check instead reads the quoted text shown in the cell.
                    var cells = Regex.Matches(n, @"\$?([A-Z]{1,2})\$?(\d+)=([^|]*)");
                    if (ct == "cell_display")
                    {
                        string dsp = Quoted(n, "text");
                        return dsp != null ? (dsp != "" ? rg + " में '" + dsp + "' दिख रहा था" : rg + " खाली था") : null;
                    }
                    // The last cell pair is reported next to the wanted value, so the trainee sees
                    // both. With no pair the range was empty.
                    if (cells.Count == 0) return rg + " खाली था";
                    var last = cells[cells.Count - 1];
                    string where = last.Groups[1].Value + last.Groups[2].Value;
                    string got = last.Groups[3].Value.Trim();
                    return got != "" ? where + " में '" + got + "' मिला (सही: " + v + ")" : where + " खाली था";
                case "cell_formula": case "cell_formula_func":
                    // The last note segment is split into an address and what the cell held.
                    // Example: "$C$5 =A5+B5" gives C5 with "=A5+B5". Content not starting with '='
                    // means a value was typed instead of a formula.
                    var seg = Segs(n);
                    string fs = seg.Count > 0 ? seg[seg.Count - 1] : "";
                    var am = Regex.Match(fs, @"^\$?([A-Z]{1,2})\$?(\d+)(?:\s+(.*))?$");
                    string whereF = am.Success ? am.Groups[1].Value + am.Groups[2].Value : rg;
                    string pres = am.Success ? am.Groups[3].Value.Trim() : fs.Trim();
                    if (pres == "") return whereF + " खाली था";
                    return !pres.StartsWith("=") ? whereF + " में formula नहीं, सीधा मान '" + pres + "' टाइप किया था" : whereF + " में formula '" + pres + "' था — " + (ct == "cell_formula_func" ? v.ToUpperInvariant() + " function नहीं था" : "'" + v + "' नहीं था");
                case "cell_formula_exact":
                    var frm = Regex.Match(n, @"formula=(\S*)");
                    // A formula value of a bare "=" means the cell held no formula; a missing key
                    // returns null.
                    return frm.Success ? (frm.Groups[1].Value == "=" ? "formula नहीं था" : "formula '" + frm.Groups[1].Value + "' था") : null;
                case "cell_formula_absolute":
                    return "formula में $ (absolute reference) नहीं था";

                case "cell_bold": return ToggleGot(n, "Bold");
                case "cell_italic": return ToggleGot(n, "Italic");
                case "cell_strike": return ToggleGot(n, "Strikethrough");
                case "cell_superscript": return ToggleGot(n, "Superscript");
                case "cell_subscript": return ToggleGot(n, "Subscript");
                case "cell_underline_double": case "cell_underline": case "cell_underline_style":
                    // A missing underline key reads as 0, which is reported as no underline. Codes
                    // 2, -4119, 4 and 5 are named, -4142 and 0 mean none, and any other code means
                    // the cells differ.
                    int ul = (int)Num(Val(n, "underline"), 0);
                    string ulN = ul == 2 ? "Single" : ul == -4119 ? "Double" : ul == 4 ? "Single Accounting" : ul == 5 ? "Double Accounting" : (string)null;
                    if (ulN != null) return "'" + ulN + "' Underline लगाया";
                    return ul == -4142 || ul == 0 ? "Underline नहीं लगाया" : "Underline सभी cells पर एक जैसा नहीं";
                case "cell_font_name":
                    string fon = Quoted(n, "font");
                    // A blank quoted font means the cells do not share one font.
                    return fon != null ? (fon != "" ? "Font '" + fon + "' रहा" : "सभी cells का Font एक जैसा नहीं (कुछ छूट गए)") : null;
                case "font_size_cell":
                    double fsz = Num(Val(n, "size"), double.NaN);
                    // A size that does not parse, or is missing, is reported as sizes differing
                    // across cells.
                    return double.IsNaN(fsz) ? "सभी cells का Font Size एक जैसा नहीं (कुछ छूट गए)" : "Font Size " + Fmt(fsz) + " रहा";
                case "cell_font_color":
                    var fc3 = ClrAfter(n, "fontColor");
                    if (fc3 == null) return null;
                    // Automatic, Text 1 and black all count as the font colour being unchanged.
                    return fc3.StartsWith("Automatic") || fc3.StartsWith("Text 1") || fc3.StartsWith("काला") ? "Font Color नहीं बदला (काला ही रहा)" : "Font Color " + fc3 + " रहा";
                case "cell_fill":
                    var fl3 = ClrAfter(n, "fill");
                    if (fl3 == null) return null;
                    // An automatic fill is reported as no fill, or one missing on some cells.
                    return !fl3.StartsWith("Automatic") ? "Fill Color " + fl3 + " लगाया" : "Fill Color नहीं लगाया (या सभी cells पर नहीं)";
                case "sheet_tab_color":
                    var tab = ClrAfter(n, "tab");
                    return tab != null && !tab.StartsWith("Automatic") ? "Tab का रंग " + tab + " रहा" : "Sheet Tab का रंग नहीं बदला";
                case "cell_fill_pattern":
                    int pat = (int)Num(Val(n, "pattern"), 0);
                    // Pattern codes 1, -4142 and 0 are treated as no pattern; any other code is a
                    // different pattern.
                    return pat != 1 && pat != -4142 && pat != 0 ? "दूसरा Pattern लगाया" : "कोई Pattern नहीं लगाया";
                case "cell_style":
                    string sts = Quoted(n, "style");
                    return sts != null ? "Cell Style '" + sts + "' रहा" : null;
                case "cell_border": case "cell_border_edge": case "cell_border_all":
                    // The note lists edges as left, top, bottom, right. The message prints them as
                    // top, bottom, left, right, which is why the groups are used in the order 2,
                    // 3, 1, 4.
                    var bem = Regex.Match(n, @"edges L=(\w+) T=(\w+) B=(\w+) R=(\w+)");
                    if (!bem.Success) return "सही Border नहीं मिला";
                    // Edge words are translated; "mixed" means only some cells carry that edge,
                    // and any unknown word reads as different.
                    Func<string, string> bw = e => e == "none" ? "नहीं" : e == "thin" ? "पतली" : e == "thick" ? "मोटी" : e == "double" ? "दोहरी" : e == "mixed" ? "कुछ cells में" : "अलग";
                    return "Border मिला — ऊपर: " + bw(bem.Groups[2].Value) + ", नीचे: " + bw(bem.Groups[3].Value) + ", बाएँ: " + bw(bem.Groups[1].Value) + ", दाएँ: " + bw(bem.Groups[4].Value);
                case "cell_border_style":
                    return n.Contains("edge") ? "Border की style अलग रही" : "Border नहीं लगा";
                case "cell_border_color":
                    var bc2 = ClrAfter(n, "color");
                    return bc2 != null ? "Border का रंग " + bc2 + " रहा" : "Border नहीं लगा";

                case "cell_percent": case "cell_number_format": case "cell_date_format": case "cell_currency":
                    // A non-empty nfl value overrides nf. The class key, when ClassName knows it,
                    // gives a friendly label, and the raw format is added in brackets unless it is
                    // General. Example: class=percent with nf='0.00%' gives "Number format
                    // 'Percentage' रहा (0.00%)".
                    string nf = Quoted(n, "nf");
                    string nfl = Quoted(n, "nfl");
                    if (!string.IsNullOrEmpty(nfl)) nf = nfl;
                    string cls = Val(n, "class");
                    if (nf == null) return null;
                    string clsL = cls == null ? null : ClassName(cls);
                    return "Number format '" + (clsL ?? nf) + "' रहा" + (clsL != null && nf != "General" ? " (" + nf + ")" : "");
                case "cell_decimals":
                    string dec = Val(n, "decimals");
                    return dec != null ? dec + " decimal रहे" : null;

                case "cell_align":
                    int ha = (int)Num(Val(n, "hAlign"), 0);
                    // Horizontal codes are mapped one by one. A missing key reads as 0, which has
                    // no name and so is reported as differing across cells.
                    string haS = ha == -4131 ? "Left" : ha == -4152 ? "Right" : ha == -4108 ? "Center" : ha == 7 ? "Center Across Selection" : ha == 1 ? "General (कुछ नहीं बदला)" : ha == -4130 ? "Justify" : ha == 5 ? "Fill" : ha == -4117 ? "Distributed" : "सभी cells में एक जैसा नहीं";
                    return "Alignment '" + haS + "' रहा";
                case "cell_valign":
                    int va = (int)Num(Val(n, "vAlign"), 0);
                    // The same pattern for vertical alignment: a missing or unknown code is
                    // reported as not uniform.
                    string vaS = va == -4160 ? "Top" : va == -4108 ? "Middle" : va == -4107 ? "Bottom (default)" : va == -4130 ? "Justify" : va == -4117 ? "Distributed" : "सभी cells में एक जैसा नहीं";
                    return "Vertical Alignment '" + vaS + "' रहा";
                case "cell_wrap":
                    return "Wrap Text नहीं लगाया";
                case "cell_shrink":
                    return "Shrink to Fit का ✓ नहीं था";
                case "cell_indent":
                    string ind = Val(n, "indent");
                    return ind != null ? "Indent level " + ind + " रहा" : null;
                case "cell_orientation":
                    int ori = (int)Num(Val(n, "orientation"), int.MinValue);
                    // Orientation codes and plain degrees both map to names. 0 and -4128 mean
                    // horizontal, and any other number is printed as degrees.
                    string orn = ori == -4128 || ori == 0 ? "सीधा (Horizontal) ही रहा" : ori == -4166 ? "Vertical Text" : ori == 90 || ori == -4171 ? "Rotate Text Up" : ori == -90 || ori == -4170 ? "Rotate Text Down" : ori == 45 ? "Angle Counterclockwise" : ori == -45 ? "Angle Clockwise" : ori + "°";
                    return "Text Orientation '" + orn + "'";

                case "merge_center": case "merge_across": case "cell_merge_across": case "merge_cells":
                    // "mergeCells=false" means no merge. A mergeArea entry shows the smaller area
                    // that was merged, without '$'. Otherwise merge-and-center reports missing
                    // centering.
                    if (n.Contains("mergeCells=false")) return "cells Merge नहीं कीं";
                    var mam = Regex.Match(n, @"mergeArea=(\S*)");
                    if (mam.Success) return "सिर्फ " + mam.Groups[1].Value.Replace("$", "") + " Merge हुए (पूरा range नहीं)";
                    return ct == "merge_center" ? "Merge तो किया पर text Center नहीं हुआ" : "cells सही से Merge नहीं हुईं";
                case "unmerge":
                    return "cells अभी भी Merge थीं";

                case "cell_comment_added":
                    // This exact pair of False flags means neither kind of comment exists;
                    // otherwise the quoted comment text is shown.
                    if (n.Contains("comment=False threaded=False")) return "कोई Comment / Note नहीं डाला";
                    string ct2 = Quoted(n, "text");
                    return "Comment में '" + ct2 + "' लिखा था (text अलग है)";
                case "cell_hyperlink_added":
                    return "सही Hyperlink नहीं मिला (address जाँचें)";
                case "cell_locked":
                    return "cell Locked नहीं था या Sheet Protect नहीं की";
                case "cell_unlocked":
                    return "cell अभी भी Locked था";
                case "cell_autofit": case "row_autofit": case "column_autofit":
                    var afm = Regex.Match(n, @"before=([\d.]+) autofit=([\d.]+)");
                    // When the note has both the current size and the AutoFit size, both are shown
                    // so the trainee sees the gap.
                    return afm.Success ? "AutoFit नहीं किया (चौड़ाई/ऊँचाई " + Fmt(Num(afm.Groups[1].Value, 0)) + " थी, AutoFit पर " + Fmt(Num(afm.Groups[2].Value, 0)) + " होनी चाहिए)" : "AutoFit नहीं किया";

                case "cell_color_scale": case "cell_data_bar": case "cell_icon_set": case "cf_rule":
                case "conditional_format_added": case "cell_conditional_format":
                    // "cf1" means at least one rule exists. Without "appliesTo=" the rule type
                    // itself differs; with it, the values or range differ.
                    if (!n.Contains("cf1")) return "कोई Conditional Formatting नहीं लगाई";
                    return !n.Contains("appliesTo=") ? "दूसरा Conditional Formatting rule लगाया" : "Conditional Formatting लगाई पर rule / मान या range अलग है";
                case "data_validation_added": case "cell_validation":
                    return !n.Contains("validation nahi") ? "Data Validation की शर्त अलग है" : "Data Validation नहीं लगाई";
                case "sort_applied": case "sort_by":
                    var sm2 = Regex.Match(n, @"order toota: ([^|]*)");
                    // The text after the order marker, up to the next '|', is shown as the place
                    // where the order breaks.
                    return sm2.Success ? "data क्रम में नहीं था (" + sm2.Groups[1].Value.Trim() + ")" : "Sort नहीं किया";
                case "freeze_panes":
                    string fr = Val(n, "splitRow"), fc = Val(n, "splitCol");
                    // A splitRow key means a freeze exists; the row and column counts show where
                    // it is.
                    return fr != null ? "Freeze तो किया पर जगह अलग है (ऊपर " + fr + " row और बाएँ " + fc + " column रुके)" : "Freeze Panes नहीं लगाया";

                case "sheet_name":
                    string sn = Quoted(n, "sheetName");
                    return sn != null ? "Sheet का नाम '" + sn + "' रहा" : null;
                case "sheet_added":
                    return "नई Sheet नहीं जोड़ी";
                case "sheet_hidden":
                    return "कोई Sheet Hide नहीं की";
                case "gridlines_off":
                    return "Gridlines अभी भी दिख रही थीं";
                case "headings_off":
                    return "Headings (A B C / 1 2 3) अभी भी दिख रही थीं";
                case "sheet_zoom":
                    string zm = Val(n, "zoom");
                    return zm != null ? "Zoom " + zm + "% रहा" : null;
                case "sheet_orientation":
                    int so = (int)Num(Val(n, "orientation"), -1);
                    // Sheet orientation code 2 is Landscape and 1 Portrait.
                    return so == 2 ? "Orientation 'Landscape' रहा" : so == 1 ? "Orientation 'Portrait' ही रहा" : null;
                case "sheet_paper_size":
                    int sp = (int)Num(Val(n, "paper"), -1);
                    // Paper codes 1, 9, 8, 5 and 11 are named; other codes return null.
                    string spn = sp == 1 ? "Letter" : sp == 9 ? "A4" : sp == 8 ? "A3" : sp == 5 ? "Legal" : sp == 11 ? "A5" : (string)null;
                    return spn != null ? "Paper Size '" + spn + "' रहा" : null;
                case "sheet_margins":
                    // Note order is left, right, top, bottom; the message reorders them to top,
                    // bottom, left, right.
                    var xmm = Regex.Match(n, @"margins L([\d.]+) R([\d.]+) T([\d.]+) B([\d.]+)");
                    return xmm.Success ? "Margins: Top " + InchPts(Num(xmm.Groups[3].Value, 0)) + ", Bottom " + InchPts(Num(xmm.Groups[4].Value, 0)) + ", Left " + InchPts(Num(xmm.Groups[1].Value, 0)) + ", Right " + InchPts(Num(xmm.Groups[2].Value, 0)) + " थे" : null;
                case "center_on_page":
                    bool cH = (Val(n, "centerH") ?? "").Equals("True", StringComparison.OrdinalIgnoreCase);
                    bool cV = (Val(n, "centerV") ?? "").Equals("True", StringComparison.OrdinalIgnoreCase);
                    return cH || cV ? "Center on page: " + (cH ? "Horizontally ✓ " : "") + (cV ? "Vertically ✓" : "") : "Center on page में कुछ भी ✓ नहीं था";
                case "fit_to_page":
                    string fw = Val(n, "fitWide"), fh = Val(n, "fitTall");
                    // A fit value of "0" or "False" reads as Automatic. A missing fitWide key
                    // means Scale to Fit was never changed.
                    return fw != null ? "Width: " + (fw == "0" || fw == "False" ? "Automatic" : fw + " page") + ", Height: " + (fh == "0" || fh == "False" ? "Automatic" : fh + " page") + " रहे" : "Scale to Fit नहीं बदला (Width/Height Automatic ही रहे)";
                case "print_area_set":
                    string pa = Quoted(n, "printArea");
                    // The print area is shown without '$'. A missing or blank area means none was
                    // set.
                    return pa != null && pa != "" ? "Print Area '" + pa.Replace("$", "") + "' था" : "Print Area set नहीं किया";
                case "print_titles_set":
                    string pt = Quoted(n, "printTitles");
                    return pt != null && pt != "" ? "Rows to repeat '" + pt + "' था" : "Print Titles set नहीं किए";
                case "print_gridlines":
                    return "Gridlines Print का ✓ नहीं था";
                case "sheet_header_footer":
                    string hf = Quoted(n, "headerFooter");
                    if (hf == null) return null;
                    return hf.Trim() != "" ? "उस जगह '" + hf.Trim() + "' लिखा था (जगह / spelling जाँचें)" : "उस जगह Header/Footer खाली था";

                case "autofilter_added":
                    return "Filter चालू नहीं था";
                case "filter_applied":
                    return "Filter से data नहीं छाँटा";
                case "chart_added":
                    return "कोई Chart नहीं बनाया";
                case "chart_type":
                    var ctm = Regex.Matches(n, @"chartType=(-?\d+)");
                    if (ctm.Count == 0) return "कोई Chart नहीं बनाया";
                    int ctT = (int)Num(ctm[ctm.Count - 1].Groups[1].Value, 0);
                    // The last chartType code is named through XCHART; unknown codes read as
                    // "other".
                    return "'" + (XCHART.TryGetValue(ctT, out var cc) ? cc : "दूसरा") + "' chart बनाया";
                case "chart_title_set":
                    string ctt = Quoted(n, "chartTitle");
                    return ctt != null ? "Chart Title '" + ctt + "' था (spelling जाँचें)" : "Chart Title नहीं लगाया";
                case "chart_legend":
                    string lgt = Val(n, "legend");
                    if (lgt == null) return "Chart नहीं मिला";
                    // The legend flag is tested before the position, so a hidden legend is
                    // reported as None regardless of its position code.
                    if (!lgt.Equals("True", StringComparison.OrdinalIgnoreCase)) return "Legend हटा हुआ (None) था";
                    int lgp = (int)Num(Val(n, "pos"), 0);
                    return "Legend '" + (lgp == -4107 ? "Bottom" : lgp == -4160 ? "Top" : lgp == -4131 ? "Left" : lgp == -4152 ? "Right" : "दूसरी जगह") + "' पर था";
                case "chart_data_labels":
                    return "Chart पर Data Labels नहीं थे";
                case "chart_axis_title":
                    return "Axis Title नहीं लगाया (या एक ही लगाया)";
                case "chart_moved_sheet":
                    return "Chart नई sheet पर नहीं गया";

                case "named_range_added":
                    return n.Contains("name ") ? "नाम या range अलग है" : "कोई Named Range नहीं बनाई";
                case "table_format_added":
                    string tfs = Quoted(n, "tableStyle");
                    return tfs != null ? "'" + tfs + "' Table Style लगाया" : "Format as Table नहीं किया";
                case "table_total_row":
                    return "Total Row नहीं लगाई";
                case "pivot_added":
                    return "PivotTable नहीं बनाई";
                case "subtotal_added":
                    return "Subtotal नहीं मिला";
                case "sheet_protected":
                    return "Sheet Protect नहीं की";
                case "workbook_protected":
                    return "Workbook Protect नहीं की";
                case "row_height":
                    string rho = Val(n, "rowHeight");
                    return rho != null ? "Row Height " + Fmt(Num(rho, 0)) + " रही" : null;
                case "column_width":
                    string cwi = Val(n, "colWidth");
                    return cwi != null ? "Column Width " + Fmt(Num(cwi, 0)) + " रही" : null;
                case "row_hidden":
                    return "Row Hide नहीं की";
                case "column_hidden":
                    return "Column Hide नहीं किया";
            }
            // Excel types not handled above go to GotExcelPlus.
            return GotExcelPlus(s, n);
        }
        /// <summary>
        /// Friendly names for the number-format class key. Unknown classes return null so the raw
        /// format string is shown instead.
        /// </summary>
        private static string ClassName(string cls)
        {
            switch (cls)
            {
                case "general": return "General (कुछ नहीं बदला)";
                case "number": return "Number";
                case "comma": return "Comma Style";
                case "currency": return "Currency";
                case "accounting": return "Accounting";
                case "percent": return "Percentage";
                case "short_date": return "Short Date";
                case "long_date": return "Long Date";
                case "time": return "Time";
                case "fraction": return "Fraction";
                case "scientific": return "Scientific";
                case "text": return "Text";
                default: return null;
            }
        }

        /// <summary>
        /// Picks the ribbon-area label for a check. PowerPoint types go to AreaPpt, and AreaPlus
        /// can claim newer types first. After that the Excel and Word chains are tested top to
        /// bottom, and the first match wins. Example: "sheet_protected" ends in "_protected" and so
        /// lands in Review.
        /// </summary>
        public static string Area(QuestionSpec s, bool excel)
        {
            string ct = (s.check_type ?? "").Trim();
            if (PptDynamicGrader.IsPpt(ct))
                return AreaPpt(ct.ToLowerInvariant());
            string pa = AreaPlus(ct, excel);
            if (pa != null) return pa;
            if (excel)
            {
                // In the Excel chain order matters: prefix tests such as "cell_border" and
                // "cell_underline" are reached only if no earlier line took the type. Anything
                // unmatched falls to the rows, columns and sheet label.
                if (ct == "cell_value" || ct == "cell_display" || ct.StartsWith("cell_formula")) return "Formula और Calculation";
                if (ct == "cell_number_format" || ct == "cell_decimals" || ct == "cell_currency" || ct == "cell_percent" || ct == "cell_date_format") return "Number Format (Home)";
                if (ct.StartsWith("cell_border")) return "Borders (Home)";
                if (ct == "cell_align" || ct == "cell_valign" || ct == "cell_wrap" || ct == "cell_shrink" || ct == "cell_indent" || ct == "cell_orientation" || ct.StartsWith("merge") || ct == "unmerge" || ct == "cell_merge_across") return "Alignment (Home)";
                if (ct == "cell_bold" || ct == "cell_italic" || ct.StartsWith("cell_underline") || ct == "cell_strike" || ct == "cell_superscript" || ct == "cell_subscript" || ct == "cell_font_name" || ct == "font_size_cell" || ct == "cell_font_color" || ct == "cell_fill" || ct == "cell_fill_pattern" || ct == "cell_style") return "Font और Fill (Home)";
                if (ct.Contains("conditional") || ct == "cf_rule" || ct == "cell_data_bar" || ct == "cell_color_scale" || ct == "cell_icon_set") return "Conditional Formatting";
                if (ct.StartsWith("chart") || ct == "pivot_added" || ct == "table_format_added" || ct == "table_total_row" || ct == "cell_hyperlink_added") return "Insert (Chart, Link, Table)";
                if (ct.StartsWith("sheet_orientation") || ct == "sheet_paper_size" || ct == "sheet_margins" || ct == "center_on_page" || ct == "fit_to_page" || ct.StartsWith("print_") || ct == "sheet_header_footer") return "Page Layout";
                if (ct == "cell_comment_added" || ct.EndsWith("_protected") || ct == "cell_locked" || ct == "cell_unlocked") return "Review";
                if (ct == "freeze_panes" || ct == "gridlines_off" || ct == "headings_off" || ct == "sheet_zoom") return "View";
                if (ct == "autofilter_added" || ct == "filter_applied" || ct.StartsWith("sort") || ct.Contains("validation") || ct == "subtotal_added" || ct == "named_range_added") return "Data";
                return "Rows, Columns और Sheet (Home → Cells)";
            }
            // Word
            if (ct.StartsWith("table_")) return ct == "table_added" ? "Insert" : "Table Tools";
            // In the Word chain, phrase-level and character-level paragraph checks are sent to
            // Font here, before the generic "_para" rule further down could send them to
            // Paragraph.
            if (ct.EndsWith("_phrase") || ct == "bold_para" || ct == "italic_para" || ct == "underline_para" || ct == "strike_para" || ct == "double_strike_para" || ct == "underline_style_para" || ct == "color_para" || ct == "highlight_para" || ct == "font_size_para" || ct == "font_name_para" || ct == "case_para" || ct == "clear_formatting_para") return "Font (Home)";
            if (ct == "page_color" || ct.StartsWith("page_border") || ct == "watermark_added") return "Page Background (Design)";
            // && binds tighter than ||, so the first term is "starts with page_ and is not
            // page_break_added"; page_break_added is then matched by its own term anyway. Page
            // colour and page border were already taken above. Page-number checks go to Insert,
            // and the rest of this group to Page Layout.
            if (ct.StartsWith("page_") && ct != "page_break_added" || ct.StartsWith("margin_") || ct == "column_line_between" || ct == "line_numbers_on" || ct == "hyphenation_on" || ct == "section_break_added" || ct == "page_break_added" || ct == "column_break_added") return ct == "page_number_added" || ct == "page_number_format" || ct == "page_number_start" ? "Insert" : "Page Layout";
            // Every remaining "_para" type is a paragraph setting except the drop cap, which is
            // inserted.
            if (ct.EndsWith("_para") || ct == "paras_sorted") return ct == "drop_cap_para" ? "Insert" : "Paragraph (Home)";
            if (ct == "footnote_added" || ct == "endnote_added" || ct == "toc_added") return "References";
            if (ct == "comment_added" || ct == "track_changes_on") return "Review";
            if (ct == "replace_word" || ct == "line_break_added" || ct == "word_count_min" || ct == "para_count_min") return "Editing / Typing";
            return "Insert";
        }
        /// <summary>
        /// Returns advice for an area label. ver selects tab names: 16 or more, or 0 and below,
        /// calls the page tab "Layout", otherwise "Page Layout"; 15 or more, or 0 and below, calls
        /// the design tab "Design", otherwise "Page Layout". PowerPoint tips and the removal tip
        /// are tried first, and unknown labels get a general fallback for Word or Excel.
        /// </summary>
        public static string AreaTip(string area, bool excel, int ver)
        {
            string tabPage = ver >= 16 || ver <= 0 ? "Layout" : "Page Layout";
            string tabDesign = ver >= 15 || ver <= 0 ? "Design" : "Page Layout";
            string pptT = AreaTipPpt(area);
            if (pptT != null) return pptT;
            string pt = AreaTipPlus(area, excel);
            if (pt != null) return pt;
            switch (area)
            {
                case "Font (Home)": return "पहले सिर्फ बताए गए शब्द ठीक से select करें (आगे-पीछे का space नहीं), फिर Home tab के Font group से formatting लगाएँ। रंग हमेशा 'Standard Colors' वाली नीचे की line से चुनें।";
                case "Paragraph (Home)": return "Paragraph की formatting के लिए उस पैरा में बस click करना काफ़ी है। Spacing, Indent जैसी बारीक settings के लिए Paragraph group के कोने का छोटा तीर (Paragraph dialog) खोलें।";
                // Word and Excel share the "Page Layout" label but get different tips, and only
                // the Word tip uses the version-dependent tab name.
                case "Page Layout": return !excel ? tabPage + " tab के Page Setup group (Margins, Orientation, Size, Columns, Breaks, Line Numbers, Hyphenation) को एक-एक करके खोलकर देखें।" : "Page Layout tab के Page Setup group (Margins, Orientation, Size, Print Area) और Scale to Fit का अभ्यास करें।";
                case "Page Background (Design)": return tabDesign + " tab के Page Background group में Watermark, Page Color और Page Borders होते हैं — Page Borders dialog में पहले style/रंग चुनें, फिर Box/Shadow।";
                case "Insert": return "Insert tab में Table, Shapes, Text Box, WordArt, Symbol, Header/Footer, Page Number सब मिलते हैं। नई चीज़ डालने से पहले सही जगह (जैसे document के अंत में) click करें।";
                case "Table Tools": return "Table में click करते ही ऊपर Table के दो नए tab (Design और Layout) आते हैं — Shading/Borders Design में, Merge/Alignment/AutoFit/Repeat Header Layout में।";
                case "References": return "Footnote / Endnote के लिए पहले पैरा के आखिरी अक्षर के बाद click करें, फिर References tab से डालें।";
                case "Review": return !excel ? "Review tab में Comment और Track Changes होते हैं।" : "Review tab से Comment/Note डालें; Protect Sheet हमेशा सबसे आखिर में करें।";
                case "Editing / Typing": return "टाइप करते समय spelling, space और full stop का ध्यान रखें; text बदलना या मिटाना नहीं है।";
                case "Formula और Calculation": return "Formula हमेशा '=' से शुरू करें (जैसे =SUM(C4:E4)), सीधा उत्तर टाइप न करें। पहले cell में formula लिखकर Fill Handle (कोने का छोटा ■) से नीचे तक drag करें।";
                case "Number Format (Home)": return "Home tab के Number group में Number Format box (General वाला) से Currency, Percentage, Date चुनें; decimal के लिए Increase/Decrease Decimal button।";
                case "Borders (Home)": return "Borders (田) के तीर में हर border का नाम लिखा होता है — सवाल में जो नाम है वही चुनें।";
                case "Alignment (Home)": return "Alignment group में Left/Center/Right और Top/Middle/Bottom अलग-अलग buttons हैं; Merge & Center के तीर में Merge Cells / Merge Across भी हैं।";
                case "Font और Fill (Home)": return "पहले पूरा range drag करके select करें, फिर Font group से formatting लगाएँ। रंग 'Standard Colors' वाली line से चुनें।";
                case "Conditional Formatting": return "Home → Conditional Formatting → Highlight Cells Rules / Top-Bottom Rules में सवाल वाली शर्त चुनें और मान ठीक वही डालें।";
                case "Insert (Chart, Link, Table)": return "Chart बनाने से पहले सही data select करें; Chart Title / Legend / Data Labels chart select करने पर आने वाले Chart tab से लगते हैं।";
                case "View": return "View tab में Freeze Panes, Gridlines, Headings और Zoom होते हैं।";
                case "Data": return "Data tab में Filter, Sort और Data Validation होते हैं।";
            }
            // The fallback for Excel is aimed at the rows, columns and sheet label, which is also
            // the default area Area gives to Excel checks.
            return !excel ? "प्रश्न ध्यान से पढ़ें और वही option चुनें जिसका नाम प्रश्न में है।" : "Home → Cells group के Format button में Row Height, Column Width, Hide और Tab Color होते हैं।";
        }

        // लंबाई की इकाई जोड़ो ताकि "0.1" नहीं, "0.1\"" दिखे
        private static string LenName(string v)
        { v = (v ?? "").Trim(); return v == "" ? "" : GradePlus.HasUnit(v) ? v : v + "\""; }

        /// <summary>
        /// Describes a Word table target from a short phrase. An optional "t2"/"table 2" sets the
        /// table (table 1 stays unnumbered) and is removed. Then "r3c1" or "cell 3,1" names a cell,
        /// "c2"/"column 2" a column, and "r2"/"row 2" or a bare number a row. "last" shows as
        /// "(आखिरी)". Example: "table 2 r1 c last" gives "Table 2 की row 1, column (आखिरी) वाली
        /// cell". With no match the whole table is meant.
        /// </summary>
        internal static string TargetName(string ph)
        {
            string s = (ph ?? "").ToLowerInvariant();
            string tn = "Table";
            var tnm = Regex.Match(s, @"\b(?:t|table)\s*(\d+)\b");
            if (tnm.Success && tnm.Groups[1].Value != "1") tn = "Table " + tnm.Groups[1].Value;
            // The table token is stripped before the cell, column and row patterns run, so its
            // number is not read as a row or column.
            s = Regex.Replace(s, @"\b(?:t|table)\s*\d+\b", " ").Trim();
            var m = Regex.Match(s, @"r\s*(\d+|last)\s*c\s*(\d+|last)");
            if (!m.Success) m = Regex.Match(s, @"cell\s*(\d+|last)\s*[,x ]\s*(\d+|last)");
            if (m.Success) return tn + " की row " + Last(m.Groups[1].Value) + ", column " + Last(m.Groups[2].Value) + " वाली cell";
            // The column test runs before the row test; a phrase like "r2" has no column token, so
            // it reaches the row pattern.
            m = Regex.Match(s, @"(?:col|column|c)\s*(\d+|last)");
            if (m.Success) return tn + " के column " + Last(m.Groups[1].Value);
            m = Regex.Match(s, @"(?:row|r)\s*(\d+|last)");
            if (!m.Success) m = Regex.Match(s, @"^(\d+|last)$");
            if (m.Success) return tn + " की row " + Last(m.Groups[1].Value);
            return "पूरी " + tn;
        }
        private static string Last(string s) { return s == "last" ? "(आखिरी)" : s; }

        /// <summary>
        /// Names one item from GradePlus.Spec using its Base, Val and Not fields. Colours go
        /// through WantClr, highlight names through QuestionGuide.HL, and lengths through LenName.
        /// An unknown base is shown with its value, and Not adds "remove" to the end.
        /// </summary>
        private static string ItemName(GradePlus.Item it)
        {
            string v = it.Val;
            string nm;
            switch (it.Base)
            {
                case "bold": nm = "Bold"; break;
                case "italic": nm = "Italic"; break;
                case "underline": nm = "Underline" + (v != "" ? " (" + v + ")" : ""); break;
                case "strike": case "strikethrough": nm = "Strikethrough"; break;
                case "double_strike": nm = "Double Strikethrough"; break;
                case "caps": case "all_caps": nm = "All Caps"; break;
                case "small_caps": nm = "Small Caps"; break;
                case "superscript": nm = "Superscript"; break;
                case "subscript": nm = "Subscript"; break;
                case "font_color": case "color": nm = v == "" ? "Font Color" : "Font Color " + WantClr(v); break;
                case "size": case "font_size": nm = "Font Size " + v; break;
                case "font": case "font_name": nm = "Font '" + v + "'"; break;
                case "highlight": nm = v == "" ? "Highlight" : "'" + QuestionGuide.Name(QuestionGuide.HL, GradeKit.Key(v), v) + "' Highlight"; break;
                case "shade": case "shading": nm = v == "" ? "Shading" : "Shading " + WantClr(v); break;
                case "fill": nm = v == "" ? "Fill" : "Fill " + WantClr(v); break;
                case "line": case "border": case "outline": nm = v == "" ? "Outline" : "Outline " + WantClr(v); break;
                case "weight": nm = "Outline की मोटाई " + v + " pt"; break;
                case "align": nm = "Alignment '" + QuestionGuide.Upper1(GradeKit.Key(v)) + "'"; break;
                case "valign": nm = "Vertical Alignment '" + QuestionGuide.Upper1(GradeKit.Key(v)) + "'"; break;
                case "height": case "h": nm = "Height " + LenName(v); break;
                case "width": case "w": nm = "Width " + LenName(v); break;
                case "direction":
                    string dk = GradeKit.Key(v);
                    // Only up/upward, down/downward and horizontal get a direction note; other
                    // values leave it blank.
                    nm = "Text Direction " + (dk == "up" || dk == "upward" ? "(नीचे से ऊपर)" : dk == "down" || dk == "downward" ? "(ऊपर से नीचे)" : dk == "horizontal" ? "(सीधा)" : "");
                    break;
                case "textcolor": case "text_color": nm = "अंदर के text का रंग " + WantClr(v); break;
                default: nm = it.Base + (v != "" ? " " + v : ""); break;
            }
            return it.Not ? nm + " हटाना" : nm;
        }
        /// <summary>
        /// Joins every parsed item name with commas; an empty or unparseable spec gives a generic
        /// phrase.
        /// </summary>
        internal static string SpecName(string v)
        {
            var o = new List<string>();
            foreach (var it in GradePlus.Spec(v)) o.Add(ItemName(it));
            return o.Count == 0 ? "बताई गई formatting" : string.Join(", ", o.ToArray());
        }
        /// <summary>
        /// Names what must be removed. With page set, "color" and "border" are turned into the
        /// page_color and page_border keys of REMOVED, so they read as page colour and page border
        /// rather than font colour and border. An unknown base is shown raw; an empty spec reads as
        /// "formatting".
        /// </summary>
        internal static string RemovedName(string v, bool page)
        {
            var o = new List<string>();
            foreach (var it in GradePlus.Spec(v))
            {
                string b = it.Base;
                if (page && (b == "color" || b == "border")) b = "page_" + b;
                o.Add(REMOVED.TryGetValue(b, out var nm) ? nm : it.Base);
            }
            return o.Count == 0 ? "formatting" : string.Join(", ", o.ToArray());
        }
        /// <summary>
        /// Maps the shape phrase to a kind. Empty or "any" allows any shape or picture, and other
        /// text is quoted as the shape's own name.
        /// </summary>
        private static string ShapeName(string ph)
        {
            switch (GradeKit.Key(ph))
            {
                case "any": case "": return "Shape / Picture";
                case "picture": return "Picture";
                case "textbox": case "text_box": return "Text Box";
                case "wordart": return "WordArt";
                case "shape": return "Shape";
                case "line": return "Line";
                default: return "'" + ph + "' वाले shape";
            }
        }

        // ---------------------------- Word: नया want ----------------------------
        private static string WantWordPlus(QuestionSpec s)
        {
            // Want lines for the newer Word check types. It returns null for types it does not
            // know, so WantWord can still use its generic sentence.
            string ct = (s.check_type ?? "").Trim();
            string v = (s.value1 ?? "").Trim();
            string vk = GradeKit.Key(v);
            string ph = (s.phrase ?? "").Trim();
            int pn = s.para_no > 0 ? s.para_no : 1;
            string loc = ph != "" ? "पैरा " + pn + " में '" + ph + "'" : "पैरा " + pn + " के पूरे text";
            switch (ct)
            {
                case "gutter_margin":
                    // The gutter value is "length|position"; only top and left positions are
                    // shown.
                    string gv = v; string gp = "";
                    int gsep = v.IndexOf('|');
                    if (gsep >= 0) { gv = v.Substring(0, gsep); gp = GradeKit.Key(v.Substring(gsep + 1)); }
                    return "Gutter margin " + LenName(gv) + (gp == "top" ? " (Gutter position: Top)" : gp == "left" ? " (Gutter position: Left)" : "");
                case "columns_spacing":
                    return "Columns के बीच की दूरी (Spacing) " + LenName(v);
                case "columns_width":
                    return "पहले Column की चौड़ाई (Width) " + LenName(v);
                case "theme_applied":
                    // Only the part before '|' is the theme, colour-set or font-set name; an empty
                    // value accepts any new one.
                    return v == "" ? "कोई भी नई Theme" : "'" + v.Split('|')[0] + "' Theme";
                case "theme_colors":
                    return v == "" ? "कोई भी नए Theme Colors" : "Theme Colors '" + v.Split('|')[0] + "'";
                case "theme_fonts":
                    return v == "" ? "कोई भी नए Theme Fonts" : "Theme Fonts '" + v.Split('|')[0] + "'";
                case "caption_added":
                    // The caption value is "text|number"; either part may be blank and is then
                    // left out.
                    string capTxt = v, capNum = "";
                    int capSep = v.IndexOf('|');
                    if (capSep >= 0) { capTxt = v.Substring(0, capSep).Trim(); capNum = v.Substring(capSep + 1).Trim(); }
                    return (capTxt == "" ? "" : "'" + capTxt + "' ") + "Caption" + (capNum != "" ? " ('" + capNum + "')" : "");
                case "table_format":
                    // TargetName turns the phrase into a table, row, column or cell, and SpecName
                    // lists the formats wanted there.
                    return TargetName(ph) + " पर " + SpecName(v);
                case "table_rows":
                    return "Table में कुल " + v + " rows";
                case "table_cols":
                    return "Table में कुल " + v + " columns";
                case "table_row_cells":
                    return TargetName(ph) + " में " + v + " cells (Split Cells)";
                case "table_contains":
                    return TargetName(ph) + " में '" + v + "'";
                case "table_not_contains":
                    return "Table में '" + v + "' नहीं रहना चाहिए (row / column delete करना)";
                case "table_border_style":
                    return "Table के border की style '" + QuestionGuide.Name(QuestionGuide.LSN, vk, v) + "'";
                case "table_border_color":
                    return "Table के border का रंग " + WantClr(v);
                case "table_border_width":
                    return "Table के border की width " + v + " pt";
                case "header_format":
                    return "Header के text पर " + SpecName(v);
                case "footer_format":
                    return "Footer के text पर " + SpecName(v);
                case "shape_format":
                    return ShapeName(ph) + " पर " + SpecName(v);
                case "removed_phrase":
                    return loc + " से " + RemovedName(v, false) + " हटाना";
                case "removed_para":
                    return "पैरा " + pn + " से " + RemovedName(v, false) + " हटाना";
                case "removed_page":
                    return "Document से " + RemovedName(v, true) + " हटाना";
                case "prop":
                    return "प्रश्न में बताई गई setting";
            }
            return null;
        }
        // ---------------------------- Excel: नया want ----------------------------
        private static string WantExcelPlus(QuestionSpec s)
        {
            // Want lines for the newer Excel check types, returning null for unknown ones so
            // WantExcel can use its generic sentence.
            string ct = (s.check_type ?? "").Trim();
            string v = (s.value1 ?? "").Trim();
            string vk = GradeKit.Key(v);
            string rg = (s.phrase ?? "").Trim().ToUpperInvariant();
            switch (ct)
            {
                case "row_inserted":
                    return "Row " + rg + " की जगह नई खाली row Insert करना";
                case "column_inserted":
                    return "Column " + rg + " की जगह नया खाली column Insert करना";
                case "row_deleted":
                    // A value names the row by its content; without one the row number from the
                    // range is used. The column case below follows the same rule.
                    return v != "" ? "'" + v + "' वाली" + " पूरी row Delete करना" : "Row " + rg + " की पूरी row Delete करना";
                case "column_deleted":
                    return v != "" ? "'" + v + "' वाला" + " पूरा column Delete करना" : "Column " + rg + " का पूरा column Delete करना";
                case "sheet_contains":
                    return "Sheet में '" + v + "'";
                case "sheet_not_contains":
                    return "Sheet में '" + v + "' नहीं रहना चाहिए";
                case "sparkline_added":
                    // An empty range omits the location. Only the column, win/loss and line keys
                    // are named, and any other key accepts any sparkline.
                    return (rg != "" ? rg + " में " : "") + (vk == "column" ? "'Column'" : vk == "win_loss" || vk == "winloss" ? "'Win/Loss'" : vk == "line" ? "'Line'" : "कोई भी") + " Sparkline";
                case "outline_group":
                    return rg + " को Group करना (Data → Group)";
                case "shape_added_xl":
                    // The phrase, when present, is text the shape must contain; the value picks
                    // the kind of object.
                    return (vk == "picture" ? "Picture" : vk == "textbox" ? "Text Box" : vk == "wordart" ? "WordArt" : vk == "line" ? "Line" : "Shape") + " डालना" + ((s.phrase ?? "").Trim() != "" ? " जिसमें '" + (s.phrase ?? "").Trim() + "' लिखा हो" : "");
                case "page_break_added":
                    // A range starting with a digit is a row, so the break goes above it;
                    // otherwise it is a column and the break goes to its left.
                    return rg == "" ? "कोई भी Page Break" : (char.IsDigit(rg[0]) ? "Row " + rg + " के ऊपर" : "Column " + rg + " के बाएँ") + " Page Break";
                case "theme_changed":
                    return "नई Theme लगाना";
                case "chart_style":
                    return "Chart पर Style " + v.Split('|')[0];
                case "chart_gridlines":
                    return "Chart की Gridlines: " + (vk == "none" ? "हटाना" : vk == "minor" ? "Minor" : vk == "both" ? "Major + Minor" : "Major");
                case "chart_axis_scale":
                    // A range keyed "category" is the horizontal axis; every other range means the
                    // vertical axis.
                    return "Chart के " + (GradeKit.Key(rg) == "category" ? "Horizontal" : "Vertical") + " axis पर " + v.Replace("min", "Minimum").Replace("max", "Maximum").Replace("major", "Major unit").Replace("minor", "Minor unit");
                case "chart_size":
                    return "Chart का size " + v.Replace("w=", "Width ").Replace("h=", "Height ");
                case "cell_removed":
                    return rg + " से " + RemovedName(v, false) + " हटाना";
                case "sheet_removed":
                    return "Sheet से " + RemovedName(v, false) + " हटाना";
                case "prop":
                    return "प्रश्न में बताई गई setting";
            }
            return null;
        }

        // हटाने वाले checks का आम संदेश: "... अभी भी लगा हुआ है"
        private static string StillThere(string n)
        {
            // Finds what a removal check still saw. First it looks for a quoted name before the
            // "still present" phrase, and if that fails for a word followed by "hata=False". The
            // name is translated through REMOVED when listed. No match returns null, so Got uses
            // its generic sentence.
            var msg = Regex.Match(n ?? "", @"'([^']+)' abhi bhi hai");
            if (!msg.Success) msg = Regex.Match(n ?? "", @"(\w+) hata=False");
            if (!msg.Success) return null;
            string raw = msg.Groups[1].Value;
            return (REMOVED.TryGetValue(raw, out var nm) ? nm : raw) + " अभी भी लगा हुआ है";
        }
        // ---------------------------- Word: नया got ----------------------------
        private static string GotWordPlus(QuestionSpec s, string n)
        {
            // Got lines for the newer Word check types. Note phrases that signal a faulty question
            // setup come first and tell the trainee to contact the admin. A missing table is
            // reported next, ahead of any type case.
            string ct = (s.check_type ?? "").Trim();
            if (n.Contains("samajh nahi aaya") || n.Contains("value khali") || n.Contains("prop: raasta") || n.Contains("badalne wala command"))
                return "प्रश्न की जाँच-setting में गड़बड़ है (admin को बताएँ)";
            if (n.Contains("table nahi mili")) return "Document में Table नहीं मिली";
            if (n.Contains("pehle se laga hi nahi tha")) return "इस exercise में यह formatting पहले से लगी ही नहीं थी — प्रश्न की setting में गड़बड़ (admin को बताएँ)";
            switch (ct)
            {
                case "gutter_margin":
                    string gv = Val(n, "gutter");
                    // The gutter is in points and shown in inches. Position code 1 adds "(Top)".
                    return gv != null ? "Gutter " + InchPts(Num(gv, 0)) + " था" + (Val(n, "pos") == "1" ? " (Top)" : "") : null;
                case "columns_spacing":
                    string cs = Val(n, "spacing");
                    return cs != null ? "Spacing " + InchPts(Num(cs, 0)) + " थी" : null;
                case "columns_width":
                    string cw = Val(n, "width1");
                    return cw != null ? "Width " + InchPts(Num(cw, 0)) + " थी" : null;
                case "theme_applied": case "theme_colors": case "theme_fonts":
                    // The check type picks which quoted key holds the theme, colour set or font
                    // set that was found.
                    string th = Quoted(n, ct == "theme_applied" ? "theme" : ct == "theme_colors" ? "colors" : "fonts");
                    return th != null ? "'" + th + "' लगा था" : null;
                case "table_format":
                    // The note marker shows the format was put on the whole table instead of only
                    // the named cells; otherwise the cells lacked it.
                    return n.Contains("poori table par laga") ? "यह formatting पूरी Table पर लगा दी, जबकि सिर्फ बताई गई cells पर लगानी थी" : "बताई गई cells पर यह formatting पूरी नहीं मिली";
                case "table_rows":
                    string tr = Val(n, "rows");
                    return tr != null ? "Table में " + tr + " rows थीं" : null;
                case "table_cols":
                    string tc = Val(n, "cols");
                    return tc != null ? "Table में " + tc + " columns थे" : null;
                case "table_row_cells":
                    string ce = Val(n, "cells");
                    return ce != null ? "उस row में " + ce + " cells थीं" : null;
                case "table_not_contains":
                    return "यह text अभी भी Table में है";
                case "shape_format":
                    return n.Contains("shapes mile=0") ? "ऐसा कोई shape / picture नहीं मिला" : "shape तो मिला पर उस पर यह formatting नहीं थी";
                case "header_format": case "footer_format":
                    if (n.Contains("text ranges=0")) return (ct == "header_format" ? "Header" : "Footer") + " में कोई text नहीं मिला";
                    return "text पर यह formatting नहीं थी";
                case "removed_para": case "removed_page": case "removed_phrase":
                    return StillThere(n);
                case "prop":
                    // The key "prop[1]" contains brackets; Quoted escapes it so they are matched
                    // literally.
                    string pm = Quoted(n, "prop[1]");
                    return pm != null ? "मिला: " + pm : null;
            }
            return null;
        }
        // ---------------------------- Excel: नया got ----------------------------
        private static string GotExcelPlus(QuestionSpec s, string n)
        {
            string ct = (s.check_type ?? "").Trim();
            string v = (s.value1 ?? "").Trim();
            string rg = (s.phrase ?? "").Trim().ToUpperInvariant();
            // Got lines for the newer Excel check types, with the same setup-fault test first.
            // This one also treats any note containing "chahiye" as a setup fault.
            if (n.Contains("samajh nahi aaya") || n.Contains("prop: raasta") || n.Contains("badalne wala command") || n.Contains("chahiye"))
                return "प्रश्न की जाँच-setting में गड़बड़ है (admin को बताएँ)";
            if (n.Contains("pehle se laga hi nahi tha")) return "इस exercise में यह formatting पहले से लगी ही नहीं थी — प्रश्न की setting में गड़बड़ (admin को बताएँ)";
            switch (ct)
            {
                case "row_inserted":
                    // The marker shows whether the data below moved down. If not, the row was not
                    // inserted where it should have been; otherwise the row was not left blank.
                    return n.Contains("neeche nahi khiski") ? "row सही जगह Insert नहीं हुई (नीचे वाला data नहीं खिसका)" : "Row " + rg + " खाली नहीं थी — नई row Insert नहीं हुई";
                case "column_inserted":
                    return n.Contains("daayein nahi khiska") ? "column सही जगह Insert नहीं हुआ" : "Column " + rg + " खाली नहीं था — नया column Insert नहीं हुआ";
                case "row_deleted": case "column_deleted":
                    if (n.Contains("abhi bhi sheet me hai")) return "'" + v + "' अभी भी sheet में है";
                    // One marker means the content is still on the sheet, and the other means it
                    // was only cleared with Delete rather than removed as a row or column. Any
                    // other note returns null.
                    if (n.Contains("sirf mitaayi") || n.Contains("sirf mitaaya")) return "सिर्फ data मिटाया (Delete key), पूरी row/column Delete नहीं की";
                    return null;
                case "sheet_not_contains":
                    return "'" + v + "' अभी भी sheet में है";
                case "sparkline_added":
                    // A zero sparkline group count means none exist; otherwise one exists with
                    // another type.
                    return n.Contains("sparklineGroups=0") ? "कोई Sparkline नहीं मिली" : "Sparkline का प्रकार अलग था";
                case "outline_group":
                    return "ये rows / columns Group नहीं थे";
                case "shape_added_xl":
                    return "ऐसा कोई shape / picture नहीं मिला";
                case "page_break_added":
                    return "Page Break नहीं मिला";
                case "theme_changed":
                    return "Theme नहीं बदली";
                case "chart_style":
                    string csv = Val(n, "chartStyle");
                    return csv != null ? "Chart Style " + csv + " था" : "कोई Chart नहीं मिला";
                case "chart_gridlines":
                    return "Gridlines बताए अनुसार नहीं थीं";
                case "chart_axis_scale":
                    return "axis की Bounds / Units बताए अनुसार नहीं थे (Format Axis में मान डालें)";
                case "chart_size":
                    return "Chart का size अलग था";
                case "cell_removed": case "sheet_removed":
                    return StillThere(n);
                case "prop":
                    string pm = Quoted(n, "prop[1]");
                    return pm != null ? "मिला: " + pm : null;
            }
            return null;
        }

        // ---------------------------- area: नई जगह ----------------------------
        private static string AreaPlus(string t, bool excel)
        {
            // Area labels for the newer check types, split by the excel flag. Every label must
            // exactly equal a case in AreaTip or AreaTipPlus. Null means Area carries on with its
            // own rules.
            if (excel)
            {
                switch (t)
                {
                    case "row_inserted": case "column_inserted": case "row_deleted": case "column_deleted":
                    case "sheet_contains": case "sheet_not_contains":
                        return "Rows, Columns और Sheet (Home → Cells)";
                    case "sparkline_added": case "shape_added_xl":
                        return "Insert (Chart, Link, Table)";
                    case "outline_group":
                        return "Data";
                    case "theme_changed": case "page_break_added":
                        return "Page Layout";
                    case "chart_gridlines": case "chart_style": case "chart_axis_scale": case "chart_size":
                        return "Insert (Chart, Link, Table)";
                    case "cell_removed": return "Formatting हटाना";
                    case "sheet_removed": return "View";
                }
                return null;
            }
            switch (t)
            {
                case "gutter_margin": case "columns_width": case "columns_spacing":
                    return "Page Layout";
                case "theme_applied": case "theme_colors": case "theme_fonts":
                    return "Page Background (Design)";
                case "caption_added":
                    return "References";
                case "header_format": case "footer_format": case "shape_format":
                    return "Insert";
                case "removed_para": case "removed_page": case "removed_phrase":
                    return "Formatting हटाना";
            }
            return null;
        }
        private static string AreaTipPlus(string area, bool excel)
        {
            // Gives advice only for the removal label; every other label returns null so AreaTip
            // continues. The text differs for Word and Excel.
            if (area != "Formatting हटाना") return null;
            return !excel
                ? "जो formatting लगी है उसे हटाने के लिए text select करके वही button दोबारा दबाएँ (जैसे Bold पर फिर click), रंग में 'Automatic' / 'No Color' चुनें। पैरा की Shading/Border के लिए Borders and Shading dialog में 'None' चुनें।"
                : "पहले वही cells select करें जिनसे formatting हटानी है, फिर उसी button को दोबारा दबाएँ (Bold हटाने के लिए फिर से Bold) या रंग में 'No Fill' / 'Automatic' चुनें। सब कुछ हटाना हो तो Home → Editing → Clear → Clear Formats।";
        }

        /// <summary>
        /// Effect keys to animation or transition names, used by EffName. Aliases such as "fly" and
        /// "fly_in" share a name, and "any" reads as "any".
        /// </summary>
        private static readonly Dictionary<string, string> EFF_NAMES = new Dictionary<string, string> { { "fly", "Fly In" }, { "fly_in", "Fly In" }, { "fly_out", "Fly Out" }, { "float", "Float In" }, { "float_in", "Float In" }, { "float_out", "Float Out" }, { "grow_turn", "Grow & Turn" }, { "grow_and_turn", "Grow & Turn" }, { "grow_shrink", "Grow/Shrink" }, { "random_bars", "Random Bars" }, { "ferris_wheel", "Ferris Wheel" }, { "fly_through", "Fly Through" }, { "object_color", "Object Color" }, { "font_color", "Font Color" }, { "bold_flash", "Bold Flash" }, { "any", "कोई भी" } };
        /// <summary>
        /// Palette names in the same order as the STDRGB rows. ClrName reads both arrays with one
        /// index and looks the name up in QuestionGuide.STD.
        /// </summary>
        private static readonly string[] STDNAMES = new string[] { "dark_red", "red", "orange", "yellow", "light_green", "green", "light_blue", "blue", "dark_blue", "purple" };
        /// <summary>
        /// Ten RGB triples, one per STDNAMES entry. ClrName accepts a colour within 8 of a row in
        /// every channel.
        /// </summary>
        private static readonly int[][] STDRGB = new int[][] { new int[]{192,0,0}, new int[]{255,0,0}, new int[]{255,192,0}, new int[]{255,255,0}, new int[]{146,208,80}, new int[]{0,176,80}, new int[]{0,176,240}, new int[]{0,112,192}, new int[]{0,32,96}, new int[]{112,48,160} };
        /// <summary>
        /// Captures the row and column from "tcell=r,c" in a Word note; Retable uses it to turn
        /// paragraph wording into table wording.
        /// </summary>
        private static readonly Regex TCELL = new Regex(@"tcell=(\d+),(\d+)");
        /// <summary>
        /// Note property names to display names for ToggleGot. Both "StrikeThrough" and
        /// "Strikethrough" are listed because GotWord and GotExcel pass different casings.
        /// </summary>
        private static readonly Dictionary<string, string> TOGGLE = new Dictionary<string, string> { { "Bold", "Bold" }, { "Italic", "Italic" }, { "StrikeThrough", "Strikethrough" }, { "DoubleStrikeThrough", "Double Strikethrough" }, { "Subscript", "Subscript" }, { "Superscript", "Superscript" }, { "AllCaps", "All Caps" }, { "SmallCaps", "Small Caps" }, { "Emboss", "Emboss" }, { "Engrave", "Engrave" }, { "Hidden", "Hidden" }, { "Strikethrough", "Strikethrough" } };
        /// <summary>
        /// Word underline codes to style names, used when the underline value is neither 0 nor the
        /// mixed code 9999999.
        /// </summary>
        private static readonly Dictionary<int, string> WUL = new Dictionary<int, string> { { 0, "कोई Underline नहीं" }, { 1, "Single" }, { 2, "Words only" }, { 3, "Double" }, { 4, "Dotted" }, { 6, "Thick" }, { 7, "Dash" }, { 9, "Dot-Dash" }, { 10, "Dot-Dot-Dash" }, { 11, "Wave" }, { 20, "Dotted Heavy" }, { 23, "Dash Heavy" }, { 25, "Dot-Dash Heavy" }, { 26, "Dot-Dot-Dash Heavy" }, { 27, "Wave Heavy" }, { 39, "Long Dash" }, { 43, "Double Wave" }, { 55, "Long Dash Heavy" } };
        /// <summary>
        /// Word highlight codes to colour names; an unlisted code makes the highlight case return
        /// null.
        /// </summary>
        private static readonly Dictionary<int, string> WHL = new Dictionary<int, string> { { 0, "कोई Highlight नहीं" }, { 1, "Black" }, { 2, "Blue" }, { 3, "Turquoise" }, { 4, "Bright Green" }, { 5, "Pink" }, { 6, "Red" }, { 7, "Yellow" }, { 9, "Dark Blue" }, { 10, "Teal" }, { 11, "Green" }, { 12, "Violet" }, { 13, "Dark Red" }, { 14, "Dark Yellow" }, { 15, "Gray-50%" }, { 16, "Gray-25%" } };
        /// <summary>
        /// Excel chart-type codes to names for the chart_type message; unknown codes read as
        /// "other".
        /// </summary>
        private static readonly Dictionary<int, string> XCHART = new Dictionary<int, string> { { 51, "Clustered Column" }, { 52, "Stacked Column" }, { 53, "100% Stacked Column" }, { 54, "3-D Clustered Column" }, { -4100, "3-D Column" }, { 57, "Clustered Bar" }, { 58, "Stacked Bar" }, { 59, "100% Stacked Bar" }, { 60, "3-D Clustered Bar" }, { 4, "Line" }, { 65, "Line with Markers" }, { 63, "Stacked Line" }, { -4101, "3-D Line" }, { 5, "Pie" }, { 69, "Exploded Pie" }, { -4102, "3-D Pie" }, { -4120, "Doughnut" }, { 1, "Area" }, { 76, "Stacked Area" }, { -4169, "Scatter" }, { -4151, "Radar" } };
        /// <summary>
        /// Removal keys to what the trainee must remove. RemovedName uses it for want lines and
        /// StillThere for got lines. The page_color and page_border entries serve RemovedName's
        /// page mode. Several aliases share one label.
        /// </summary>
        private static readonly Dictionary<string, string> REMOVED = new Dictionary<string, string> { { "bold", "Bold" }, { "italic", "Italic" }, { "underline", "Underline" }, { "strike", "Strikethrough" }, { "strikethrough", "Strikethrough" }, { "double_strike", "Double Strikethrough" }, { "highlight", "Highlight" }, { "color", "Font Color (Automatic करना)" }, { "font_color", "Font Color (Automatic करना)" }, { "shading", "Shading" }, { "caps", "All Caps" }, { "all_caps", "All Caps" }, { "small_caps", "Small Caps" }, { "superscript", "Superscript" }, { "subscript", "Subscript" }, { "link", "Hyperlink" }, { "hyperlink", "Hyperlink" }, { "comment", "Comment" }, { "all", "सारी formatting" }, { "formatting", "सारी formatting" }, { "border", "Border" }, { "borders", "Border" }, { "indent", "Indent (0 करना)" }, { "align", "Alignment (Left करना)" }, { "alignment", "Alignment (Left करना)" }, { "list", "Bullets / Numbering" }, { "bullet", "Bullets" }, { "bullets", "Bullets" }, { "numbering", "Numbering" }, { "dropcap", "Drop Cap" }, { "drop_cap", "Drop Cap" }, { "linespacing", "Line Spacing (Single करना)" }, { "line_spacing", "Line Spacing (Single करना)" }, { "page_color", "Page Color" }, { "page_border", "Page Border" }, { "watermark", "Watermark" }, { "columns", "Columns (एक column करना)" }, { "header", "Header" }, { "footer", "Footer" }, { "page_number", "Page Number" }, { "page_numbers", "Page Number" }, { "comments", "सारे Comments" }, { "hyperlinks", "सारे Hyperlinks" }, { "links", "सारे Hyperlinks" }, { "track_changes", "Track Changes (बंद करना)" }, { "track", "Track Changes (बंद करना)" }, { "gutter", "Gutter (0 करना)" }, { "line_numbers", "Line Numbers" }, { "hyphenation", "Hyphenation" }, { "fill", "Fill Color (No Fill)" }, { "merge", "Merge (Unmerge करना)" }, { "wrap", "Wrap Text" }, { "numfmt", "Number Format (General करना)" }, { "number_format", "Number Format (General करना)" }, { "cf", "Conditional Formatting (Clear Rules)" }, { "conditional", "Conditional Formatting (Clear Rules)" }, { "note", "Comment / Note" }, { "validation", "Data Validation" }, { "hidden", "Hide (Unhide करना)" }, { "hide", "Hide (Unhide करना)" }, { "freeze", "Freeze Panes (Unfreeze)" }, { "freeze_panes", "Freeze Panes (Unfreeze)" }, { "filter", "Filter" }, { "autofilter", "Filter" }, { "protect", "Sheet Protection (Unprotect)" }, { "protection", "Sheet Protection (Unprotect)" }, { "tab_color", "Tab Color (No Color)" }, { "print_area", "Print Area (Clear)" }, { "page_break", "Page Break" }, { "page_breaks", "Page Break" }, { "chart", "Chart (delete)" }, { "charts", "Chart (delete)" }, { "zoom", "Zoom (100% करना)" }, { "gridlines", "Gridlines (वापस चालू)" }, { "split", "Split" } };
    }
}
