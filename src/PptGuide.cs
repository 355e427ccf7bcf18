/*
 * Builds Hindi click-by-click PowerPoint instructions from a list of question specs. For passes
 * each spec to One, which picks a sentence by the spec's check type. One uses Sel to describe what
 * to select and uses the version number to choose ribbon wording. A spec that throws or has an
 * unknown type gets a generic hint instead. Repeated lines are dropped, and when more than one
 * line remains they are numbered and joined with newlines; the class keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// प्रश्न के check_type से सधा हुआ Hindi step-by-step guide।
    /// </summary>
    internal static class PptGuide
    {
        /// <summary>
        /// Returns an empty string for a null or empty list, so callers can test the result for
        /// emptiness rather than null.
        /// </summary>
        public static string For(List<QuestionSpec> specs, int ver)
        {
            if (specs == null || specs.Count == 0) return "";
            // A zero or negative version is treated as 16, which satisfies every version threshold
            // in One (the highest is ver >= 16 for the Pictures wording), so the newest ribbon
            // wording is used.
            if (ver <= 0) ver = 16;
            var lines = new List<string>();
            foreach (var s in specs)
            {
                string line;
                // An exception while building one line is swallowed and handled like an unknown
                // check type, so one bad spec still yields a hint and does not stop the others.
                try { line = One(s, ver); } catch { line = null; }
                if (string.IsNullOrEmpty(line)) line = "प्रश्न में बताई गई formatting करें — ribbon पर उसी नाम का option होता है।";
                // Duplicates are found by exact string comparison, keeping the first occurrence in
                // order; for example, two ppt_bold specs on the same slide and phrase produce only
                // one line.
                if (!lines.Contains(line)) lines.Add(line);
            }
            // A single line is returned bare, without the "1. " prefix.
            if (lines.Count == 1) return lines[0];
            var sb = new StringBuilder();
            for (int i = 0; i < lines.Count; i++)
            {
                if (i > 0) sb.Append("\n");
                // Numbering is 1-based with newlines only between items; three lines give "1.
                // a\n2. b\n3. c" with no trailing newline.
                sb.Append(i + 1).Append(". ").Append(lines[i]);
            }
            return sb.ToString();
        }

        private static string Sel(QuestionSpec s)
        {
            var ph = (s.phrase ?? "").Trim();
            string slide = s.para_no >= 1 ? "Slide " + s.para_no + " खोलें, " : "";
            switch (ph.ToLowerInvariant())
            {
                case "@title": return slide + "Title वाले box की border पर click करें (पूरा title select)";
                case "@subtitle": return slide + "Subtitle वाले box की border पर click करें";
                case "@body": return slide + "Content (bullets) वाले box की border पर click करें";
                case "": return slide + "उस slide के text box की border पर click करें";
                default: return slide + "'" + ph + "' को mouse से drag करके select करें";
            }
        }

        /// <summary>
        /// Returns null for any check type not listed, which makes For fall back to its generic
        /// hint. The type is trimmed and lower-cased before matching. v keeps the user's text for
        /// display, while key (from GradeKit.Key) is what the literal comparisons below test.
        /// </summary>
        private static string One(QuestionSpec s, int ver)
        {
            var t = (s.check_type ?? "").Trim().ToLowerInvariant();
            string v = (s.value1 ?? "").Trim();
            string key = GradeKit.Key(v);
            string sel = Sel(s);
            // Used as a sentence subject: "Slide 3" when a slide number is given, otherwise the
            // plain word "slide".
            string slide = s.para_no >= 1 ? "Slide " + s.para_no : "slide";
            // From version 14 transitions have their own tab; below that they sit in a group on
            // the Animations tab, and animations go through Custom Animation.
            string tTab = ver >= 14 ? "Transitions tab" : "Animations tab (Transition to This Slide group)";
            string aTab = ver >= 14 ? "Animations tab" : "Animations tab → Custom Animation → Add Effect";
            string design = ver >= 15 ? "Design tab" : "Design tab";

            switch (t)
            {
                // ── Text & Style (Home ribbon) ──
                case "ppt_bold":
                    return sel + " → Home → Bold (B) button।";
                case "ppt_italic":
                    return sel + " → Home → Italic (I) button।";
                case "ppt_underline":
                    return sel + " → Home → Underline (U) button।";
                case "ppt_shadow":
                    return sel + " → Home → Font group का Text Shadow (S) button।";
                case "ppt_strike":
                    // Only key "double" adds the Font dialog route for Double Strikethrough; any
                    // other value gets the plain button.
                    return sel + " → Home → Strikethrough (abc)" + (key == "double" ? "; Double के लिए Font dialog (Font group का कोने वाला तीर) → Double Strikethrough।" : "।");
                case "ppt_superscript":
                    return sel + " → Font dialog (Home → Font group का कोने वाला तीर) → Superscript पर tick।";
                case "ppt_subscript":
                    return sel + " → Font dialog (Home → Font group का कोने वाला तीर) → Subscript पर tick।";
                case "ppt_font_size":
                    return sel + " → Home → Font Size box में " + v + " लिखकर Enter।";
                case "ppt_font_name":
                    return sel + " → Home → Font box में '" + v + "' चुनें।";
                case "ppt_font_color":
                    return sel + " → Home → Font Color (A) के तीर ▼ से रंग चुनें।";
                case "ppt_case":
                    return sel + " → Home → Change Case (Aa) → सही विकल्प।";
                case "ppt_char_spacing":
                    return sel + " → Home → Character Spacing (AV) → " + v + "।";

                // ── Paragraph ──
                case "ppt_align":
                    return sel + " → Home → Paragraph group का Align " + v + " button।";
                case "ppt_line_spacing":
                    return sel + " → Home → Line Spacing (↕) → " + v + "।";
                case "ppt_space_after":
                case "ppt_space_before":
                    // Both spacing types share this step; the suffix of t chooses the label, so
                    // ppt_space_before shows "Before" and ppt_space_after shows "After".
                    return sel + " → Paragraph dialog (Paragraph group का कोने वाला तीर) → Spacing " + (t.EndsWith("before") ? "Before" : "After") + " = " + v + " pt।";
                case "ppt_bullets":
                    return sel + (key == "none" ? " → Home → Bullets button दबाकर बंद करें (None)।" : " → Home → Bullets के तीर ▼ से style चुनें।");
                case "ppt_numbering":
                    // A key containing "@" adds the Start at hint.
                    return sel + " → Home → Numbering के तीर ▼ से style चुनें" + (key.Contains("@") ? "; Start at के लिए Bullets and Numbering…" : "") + "।";
                case "ppt_indent_level":
                    return sel + " → Home → Increase List Level (या Tab key)।";
                case "ppt_columns":
                    return sel + " → Home → Paragraph group का Columns button → " + v + " Columns।";
                case "ppt_text_direction":
                    return sel + " → Home → Text Direction → " + v + "।";
                case "ppt_vertical_align":
                    return sel + " → Home → Align Text → " + v + "।";

                // ── Text content ──
                case "ppt_title_text":
                case "ppt_text_contains":
                    return slide + " के सही box में click करके text टाइप करें।";
                case "ppt_replace":
                    return "Home → Replace (Editing group) → Find what में पुराना, Replace with में नया शब्द → Replace All।";

                // ── Slides ──
                case "ppt_slide_added":
                    return "बाईं slide list में उस slide के नीचे click करें → Home → New Slide → layout चुनें → title / text टाइप करें।";
                case "ppt_slide_deleted":
                    return "बाईं slide list में उस slide पर click करें → keyboard का Delete key।";
                case "ppt_slide_moved":
                    return "बाईं slide list में slide को mouse से खींचकर (drag) सही स्थान पर छोड़ें।";
                case "ppt_duplicate":
                    return "बाईं slide list में slide select करें → Home → New Slide के तीर ▼ → Duplicate Selected Slides।";
                case "ppt_slide_count":
                    return "Home → New Slide से slide जोड़ें, या slide list में slide select करके Delete key से हटाएँ।";
                case "ppt_layout":
                    return slide + " select करें → Home → Layout → '" + QuestionAnalysis.LayoutName(key) + "'।";
                case "ppt_hidden":
                    return slide + " select करें → Slide Show tab → Hide Slide।";
                case "ppt_section":
                    return "जहाँ से section शुरू हो वह slide select करें → Home → Section → Add Section → फिर Section → Rename Section → नाम '" + v + "'।";
                case "ppt_background":
                    // The fill type is chosen from key (gradient, picture, pattern), with Solid
                    // fill as the default. With no slide number (para_no below 1) the change is
                    // applied to all slides.
                    return design + " → Format Background (" + (ver >= 15 ? "Customize group" : "Background Styles → Format Background") + ") → " + (key == "gradient" ? "Gradient fill" : key == "picture" ? "Picture or texture fill" : key == "pattern" ? "Pattern fill" : "Solid fill → Color") + (s.para_no >= 1 ? "" : " → Apply to All") + "।";
                case "ppt_slide_size":
                    // Older versions use Page Setup; key "a4" gives "A4 Paper", and an
                    // unrecognised key shows the raw value.
                    if (ver < 15)
                        return "Design tab → Page Setup → Slides sized for → " + (key == "standard" || key == "4:3" ? "On-screen Show (4:3)" : key == "a4" ? "A4 Paper" : key == "letter" ? "Letter Paper" : v) + "।";
                    // An unrecognised key leads to Custom Slide Size followed by the raw value.
                    return "Design tab → Slide Size → " + (key == "standard" || key == "4:3" ? "Standard (4:3)" : key == "widescreen" ? "Widescreen (16:9)" : "Custom Slide Size → " + v) + " (पूछे तो Ensure Fit)।";
                case "ppt_orientation":
                    return (ver >= 15 ? "Design → Slide Size → Custom Slide Size" : "Design → Page Setup") + " → Orientation: Slides → " + v + "।";
                case "ppt_theme":
                    // Alternatives separated by "|" are shown as choices; "A|B" becomes "'A' या
                    // 'B'".
                    return design + " → Themes gallery में '" + v.Replace("|", "' या '") + "' पर click करें (सभी slides पर लगेगा)।";

                // ── Animations & Transitions ──
                case "ppt_transition":
                    // With no slide number the transition is meant for every slide, so Apply To
                    // All is appended.
                    return slide + " select करें → " + tTab + " → '" + QuestionAnalysis.EffName(v) + "'" + (s.para_no >= 1 ? "" : " → Apply To All") + "।";
                case "ppt_transition_duration":
                    return tTab + " → Timing group में Duration = " + v + (s.para_no >= 1 ? "" : " → Apply To All") + "।";
                case "ppt_transition_sound":
                    // An empty key or "any" gives a generic any-sound wording instead of a named
                    // sound.
                    return tTab + " → Sound → " + (key == "" || key == "any" ? "कोई sound" : v) + "।";
                case "ppt_advance":
                    // For timed advance every character except digits and dots is removed from v;
                    // "5 sec" becomes "5".
                    return tTab + " → Advance Slide: " + (key == "click" ? "On Mouse Click पर tick" : "After पर tick करके " + Regex.Replace(v, @"[^0-9.]", "") + " sec") + "।";
                case "ppt_animation":
                    // The replacement only changes Sel's empty-phrase wording, since only that
                    // text contains "text box की border पर click करें". A value such as
                    // "exit:fade" shows the effect name after the first colon plus an Exit colour
                    // hint; the StartsWith checks run on v as typed, so they are case-sensitive.
                    return sel.Replace("text box की border पर click करें", "object select करें") + " → " + aTab + " → '" + QuestionAnalysis.EffName(v.Contains(":") ? v.Substring(v.IndexOf(':') + 1) : v) + "'" + (v.StartsWith("exit") ? " (Exit — लाल)" : v.StartsWith("emphasis") ? " (Emphasis — पीला)" : "") + "।";
                case "ppt_animation_timing":
                    return "Animation वाला object select करें → Animations tab → Timing group में Start / Duration / Delay।";

                // ── Insert ──
                case "ppt_picture":
                    // From version 16 the text reads "Pictures → This Device"; older versions show
                    // just "Picture".
                    return slide + " खोलें → Insert → Picture" + (ver >= 16 ? "s → This Device" : "") + " → कोई भी picture → Insert।";
                case "ppt_shape":
                    // Underscores in the key become spaces, so "rounded_rectangle" is shown as
                    // "rounded rectangle".
                    return slide + " खोलें → Insert → Shapes → '" + key.Replace("_", " ") + "' → slide पर drag करके बनाएँ।";
                case "ppt_textbox":
                    return slide + " खोलें → Insert → Text Box → slide पर click करके '" + v + "' टाइप करें।";
                case "ppt_wordart":
                    return slide + " खोलें → Insert → WordArt → कोई style → '" + v + "' टाइप करें।";
                case "ppt_table":
                    // Every "x" in the value is replaced, so "3x4" reads "3 rows × 4 columns".
                    return slide + " खोलें → Insert → Table → " + v.Replace("x", " rows × ") + " columns (या Insert Table में संख्या)।";
                case "ppt_chart":
                    return slide + " खोलें → Insert → Chart → कोई chart → OK।";
                case "ppt_smartart":
                    return slide + " खोलें → Insert → SmartArt → कोई graphic → OK।";
                case "ppt_shape_format":
                    return "Shape select करें → Format tab (Drawing Tools) → Shape Fill / Shape Outline / Size।";
                case "ppt_hyperlink":
                    return sel + " → Insert → Hyperlink (Link) → Address में '" + v + "' → OK।";

                // ── Header / Footer ──
                case "ppt_footer":
                    // A given slide number means Apply for that slide only; otherwise Apply to
                    // All.
                    return "Insert → Header & Footer → Footer पर tick → '" + v + "' लिखें → " + (s.para_no >= 1 ? "Apply" : "Apply to All") + "।";
                case "ppt_slide_number":
                    return "Insert → Header & Footer (या Slide Number) → Slide number पर tick → " + (s.para_no >= 1 ? "Apply" : "Apply to All") + "।";
                case "ppt_date_time":
                    return "Insert → Header & Footer → Date and time पर tick → " + (key == "fixed" ? "Fixed" : "Update automatically") + " → " + (s.para_no >= 1 ? "Apply" : "Apply to All") + "।";

                // ── Review & Notes ──
                case "ppt_notes":
                    return slide + " खोलें → नीचे Notes box (न दिखे तो View → Notes) में '" + v + "' टाइप करें।";
                case "ppt_comment":
                    return slide + " खोलें → Review → New Comment → '" + v + "' लिखें।";
                case "ppt_handout_header":
                    return "Insert → Header & Footer → Notes and Handouts tab → Header/Footer पर tick → text → Apply to All।";

                // ── Slide Show ──
                case "ppt_show_loop":
                    return "Slide Show → Set Up Slide Show → 'Loop continuously until Esc' पर tick → OK।";
                case "ppt_show_type":
                    return "Slide Show → Set Up Slide Show → Show type में " + v + " → OK।";
                case "ppt_custom_show":
                    return "Slide Show → Custom Slide Show → Custom Shows → New → नाम '" + v + "' → slides जोड़ें → OK।";
                case "ppt_show_range":
                    // A range like "2-5" is shown as "2 से 5".
                    return "Slide Show → Set Up Slide Show → Show slides: From–To में " + v.Replace("-", " से ") + " → OK।";

                default:
                    return null;
            }
        }
    }
}
