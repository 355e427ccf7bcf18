/*
 * Turns a question's check type into a topic key, gives that key a display label, and fetches a
 * tip for its topic. KeyOf trims the type and, for the three Excel formula check types, reads the
 * leading function name from value1 to build "x:fx:NAME", falling back to "x:formula". Every other
 * type goes through ExcelGroup or WordGroup and gets an "x:" or "w:" prefix. NameOf reads these
 * keys back into labels, with one catch-all label per application for keys it has no case for.
 * TipOf works from the check type alone and turns any exception into an empty string.
 */
using System.Text.RegularExpressions;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// हर प्रश्न के check_type को एक विषय (topic) key में बदलता है —
    /// Word के लिए "w:…", Excel के लिए "x:…", और Excel formula में function के हिसाब से "x:fx:…"।
    /// साथ में key का पढ़ने लायक नाम और उस विषय का सुझाव देता है।
    /// </summary>
    internal static class Topics
    {
        /// <summary>
        /// The key depends only on check_type, the excel flag and, for formula types, value1.
        /// Example: an Excel "cell_fill" check gives "x:fill", and a Word "bold_phrase" check gives
        /// "w:fontstyle".
        /// </summary>
        public static string KeyOf(QuestionSpec s, bool excel)
        {
            // A null check_type becomes an empty string and surrounding spaces are dropped, so the
            // group lookups never see null. Matching stays case-sensitive, so "Bold_Para" lands in
            // "other".
            string type = (s.check_type ?? "").Trim();
            if (excel)
            {
                // Only these three types look at the formula text. "cell_formula_absolute" and
                // "cell_display" skip this branch and are grouped by ExcelGroup, the latter ending
                // in the same "x:formula" key as an unparsed formula.
                if (type == "cell_formula" || type == "cell_formula_func" || type == "cell_formula_exact")
                {
                    string fn = Func(s.value1);
                    // Example: value1 "=B2*C2" has no leading function call, so Func returns null
                    // and the key is "x:formula". "=SUM(B2:B5)" gives "x:fx:SUM".
                    if (fn == null)
                        return "x:formula";
                    return "x:fx:" + fn;
                }
                return "x:" + ExcelGroup(type);
            }
            // The Word branch is taken whenever excel is false, whatever the type text looks like.
            return "w:" + WordGroup(type);
        }

        /// <summary>Formula के शुरू वाले function का नाम (जैसे SUM), न मिले तो null।</summary>
        private static string Func(string v)
        {
            // Outer spaces and every leading '=' are stripped, with a second trim, so "= sum
            // (B2:B5)" becomes "sum (B2:B5)".
            v = (v ?? "").Trim().TrimStart('=').Trim();
            // The name must start with a letter and hold 2 to 16 letters, digits or dots. It must
            // be followed by optional spaces and then either an opening bracket or the end of the
            // text. So "STDEV.S(" yields "STDEV.S", while "B2*C2" fails because "*" follows the
            // name.
            Match m = Regex.Match(v, @"^([A-Za-z][A-Za-z0-9\.]{1,15})\s*(\(|$)");
            if (!m.Success)
                return null;
            // Uppercasing folds spellings such as "sum" and "Sum" into the one key "SUM".
            string name = m.Groups[1].Value.ToUpperInvariant();
            if (name.Length < 2)
                return null;
            return name;
        }

        /// <summary>
        /// Maps a Word check type to a group name by exact, case-sensitive match; types with no
        /// case fall to the default branch.
        /// </summary>
        private static string WordGroup(string t)
        {
            // Example: "para_border_color" returns "paraborder" and "margin_left" returns
            // "pagesetup", giving the keys "w:paraborder" and "w:pagesetup".
            switch (t)
            {
                case "bold_para":
                case "bold_phrase":
                case "italic_para":
                case "italic_phrase":
                case "underline_para":
                case "underline_phrase":
                case "strike_para":
                case "strike_phrase":
                case "double_strike_para":
                case "double_strike_phrase":
                case "subscript_phrase":
                case "superscript_phrase":
                case "all_caps_phrase":
                case "small_caps_phrase":
                case "hidden_phrase":
                case "emboss_phrase":
                case "engrave_phrase":
                    // Seventeen character-format types share this group, so NameOf gives them all
                    // the same Bold / Italic / Underline / Strike label.
                    return "fontstyle";
                case "underline_style_para":
                case "underline_style_phrase":
                case "underline_color_phrase":
                    return "underline";
                case "color_para":
                case "color_phrase":
                    return "fontcolor";
                case "highlight_para":
                case "highlight_phrase":
                    return "highlight";
                case "font_size_para":
                case "font_size_phrase":
                    return "fontsize";
                case "font_name_para":
                case "font_name_phrase":
                    return "fontname";
                case "shadow_phrase":
                case "outline_phrase":
                case "glow_phrase":
                case "reflection_phrase":
                case "gradient_phrase":
                    return "effects";
                case "char_spacing_phrase":
                case "char_position_phrase":
                case "text_scale_phrase":
                case "kerning_phrase":
                    return "charspacing";
                case "case_para":
                case "case_phrase":
                    return "case";
                case "clear_formatting_para":
                    return "clearfmt";
                case "align_para":
                    return "align";
                case "line_spacing_para":
                case "para_spacing_multiple":
                case "line_spacing_exact_para":
                case "line_spacing_atleast_para":
                    return "linespacing";
                case "space_after_para":
                case "space_before_para":
                case "no_space_between_para":
                    return "paraspacing";
                case "first_line_indent_para":
                case "left_indent_para":
                case "right_indent_para":
                case "hanging_indent_para":
                    return "indent";
                case "bullet_para":
                    return "bullets";
                case "number_list_para":
                case "multilevel_list_para":
                case "para_numbering_restart":
                    return "numbering";
                case "border_para":
                case "para_border_style":
                case "para_border_width":
                case "para_border_color":
                    return "paraborder";
                case "shading_para":
                    return "shading";
                case "heading_para":
                case "style_para":
                    return "styles";
                case "tab_stop_para":
                    return "tabs";
                case "drop_cap_para":
                    return "dropcap";
                case "keep_with_next_para":
                case "keep_lines_together_para":
                case "page_break_before_para":
                case "widow_control_para":
                    return "linebreaks";
                case "paras_sorted":
                    return "sort";
                case "replace_word":
                    return "replace";
                case "para_contains":
                case "line_break_added":
                case "word_count_min":
                case "para_count_min":
                    // Plain content checks (text present, added line breaks, minimum word or
                    // paragraph counts) all count as typing.
                    return "typing";
                case "symbol_inserted":
                case "equation_added":
                    return "symbol";
                case "page_orientation":
                case "page_size":
                case "page_margin":
                case "margin_top":
                case "margin_bottom":
                case "margin_left":
                case "margin_right":
                case "page_vertical_align":
                    return "pagesetup";
                case "page_columns":
                case "column_line_between":
                case "column_break_added":
                    return "columns";
                case "page_break_added":
                case "section_break_added":
                    return "breaks";
                case "line_numbers_on":
                case "hyphenation_on":
                    return "linenumbers";
                case "page_color":
                case "page_border_added":
                case "page_border_color":
                case "page_border_style":
                case "watermark_added":
                    return "pagebg";
                case "header_contains":
                case "footer_contains":
                case "header_different_first":
                case "header_odd_even":
                case "page_number_added":
                case "page_number_format":
                case "page_number_start":
                    return "headerfooter";
                case "picture_added":
                case "picture_border_added":
                case "picture_wrap_set":
                    return "picture";
                case "shape_added":
                case "textbox_added":
                case "wordart_added":
                case "smartart_added":
                case "chart_added":
                    return "shapes";
                case "hyperlink_added":
                case "bookmark_added":
                    return "links";
                case "footnote_added":
                case "endnote_added":
                case "toc_added":
                    return "references";
                case "comment_added":
                case "track_changes_on":
                    return "review";
                case "date_field_added":
                    return "datetime";
                default:
                    // Any unlisted type with the "table_" prefix becomes a table topic, so a new
                    // table check needs no case of its own; anything else becomes "other".
                    if (t.StartsWith("table_"))
                        return "table";
                    return "other";
            }
        }

        /// <summary>
        /// Tests run top to bottom and the first match wins. Several use StartsWith or Contains, so
        /// a new rule placed above an existing one can capture types that used to reach it.
        /// </summary>
        private static string ExcelGroup(string t)
        {
            // The absolute-reference formula type never reaches KeyOf's function parsing, so it
            // gets its own "absref" group here.
            if (t == "cell_formula_absolute")
                return "absref";
            // A displayed-value check shares the "formula" group, giving the same "x:formula" key
            // as a formula without a function.
            if (t == "cell_display")
                return "formula";
            if (t == "cell_value")
                return "value";
            // The "cell_underline" test is a prefix test, so any type starting that way counts as
            // font style alongside the exact bold, italic, strike and script types.
            if (t == "cell_bold" || t == "cell_italic" || t.StartsWith("cell_underline") || t == "cell_strike" || t == "cell_subscript" || t == "cell_superscript")
                return "fontstyle";
            if (t == "cell_font_name" || t == "font_size_cell")
                return "font";
            if (t == "cell_font_color")
                return "fontcolor";
            if (t == "cell_fill" || t == "cell_fill_pattern")
                return "fill";
            if (t == "cell_style")
                return "cellstyle";
            // Prefix test: any type beginning with "cell_border" is grouped as "borders".
            if (t.StartsWith("cell_border"))
                return "borders";
            if (t == "cell_align" || t == "cell_valign" || t == "cell_indent" || t == "cell_orientation" || t == "cell_wrap" || t == "cell_shrink")
                return "align";
            // Any type starting with "merge" counts here, besides the exact "unmerge" and
            // "cell_merge_across".
            if (t.StartsWith("merge") || t == "unmerge" || t == "cell_merge_across")
                return "merge";
            if (t == "cell_number_format" || t == "cell_decimals" || t == "cell_currency" || t == "cell_percent" || t == "cell_date_format")
                return "numfmt";
            // Contains rather than StartsWith, so "conditional" anywhere in the type selects this
            // group, provided no earlier rule matched first.
            if (t.Contains("conditional") || t == "cf_rule" || t == "cell_data_bar" || t == "cell_color_scale" || t == "cell_icon_set")
                return "cf";
            if (t.StartsWith("chart"))
                return "chart";
            if (t == "pivot_added")
                return "pivot";
            // Unlike WordGroup there is no "table_" prefix rule here; only these two exact types
            // are tables.
            if (t == "table_format_added" || t == "table_total_row")
                return "table";
            if (t == "cell_hyperlink_added")
                return "link";
            if (t == "cell_comment_added")
                return "comment";
            if (t == "sort_applied" || t == "sort_by")
                return "sort";
            if (t == "autofilter_added" || t == "filter_applied")
                return "filter";
            if (t == "cell_validation" || t == "data_validation_added")
                return "validation";
            if (t == "subtotal_added")
                return "subtotal";
            if (t == "named_range_added")
                return "namedrange";
            if (t == "row_height" || t == "column_width" || t == "row_autofit" || t == "column_autofit" || t == "cell_autofit")
                return "rowcol";
            if (t == "row_hidden" || t == "column_hidden" || t == "sheet_hidden")
                return "hide";
            if (t == "sheet_added" || t == "sheet_name" || t == "sheet_tab_color")
                return "sheet";
            if (t == "freeze_panes" || t == "gridlines_off" || t == "headings_off" || t == "sheet_zoom")
                return "view";
            // Orientation and "print_" are prefix tests, so every type with those starts is page
            // layout; the remaining members are exact matches.
            if (t.StartsWith("sheet_orientation") || t == "sheet_paper_size" || t == "sheet_margins" || t == "center_on_page" || t == "fit_to_page" || t.StartsWith("print_") || t == "sheet_header_footer")
                return "pagelayout";
            if (t == "sheet_protected" || t == "workbook_protected" || t == "cell_locked" || t == "cell_unlocked")
                return "protect";
            // Unmatched types, including the empty string from a null check_type, end as "other",
            // giving the key "x:other".
            return "other";
        }

        /// <summary>विषय key का दिखाने वाला नाम।</summary>
        public static string NameOf(string key)
        {
            // A null or empty key yields an empty label rather than a catch-all label.
            if (string.IsNullOrEmpty(key))
                return "";
            // Function keys are handled before the switch. Substring(5) drops the five-character
            // "x:fx:" prefix, so "x:fx:SUM" reads "Excel — Formula: SUM".
            if (key.StartsWith("x:fx:"))
                return "Excel — Formula: " + key.Substring(5);
            // Each group that WordGroup and ExcelGroup can return has a case here, except "other",
            // which reaches default.
            switch (key)
            {
                case "w:fontstyle": return "Word — Bold / Italic / Underline / Strike";
                case "w:underline": return "Word — Underline Style / Color";
                case "w:fontcolor": return "Word — Font Color";
                case "w:highlight": return "Word — Highlight";
                case "w:fontsize": return "Word — Font Size";
                case "w:fontname": return "Word — Font Name";
                case "w:effects": return "Word — Text Effects (Shadow, Glow…)";
                case "w:charspacing": return "Word — Character Spacing";
                case "w:case": return "Word — Change Case";
                case "w:clearfmt": return "Word — Clear Formatting";
                case "w:align": return "Word — Paragraph Alignment";
                case "w:linespacing": return "Word — Line Spacing";
                case "w:paraspacing": return "Word — Paragraph Spacing (Before / After)";
                case "w:indent": return "Word — Indent";
                case "w:bullets": return "Word — Bullets";
                case "w:numbering": return "Word — Numbering / Multilevel List";
                case "w:paraborder": return "Word — Paragraph Border";
                case "w:shading": return "Word — Paragraph Shading";
                case "w:styles": return "Word — Styles (Heading)";
                case "w:tabs": return "Word — Tab Stops";
                case "w:dropcap": return "Word — Drop Cap";
                case "w:linebreaks": return "Word — Line & Page Breaks (Paragraph)";
                case "w:sort": return "Word — Sort";
                case "w:replace": return "Word — Find & Replace";
                case "w:typing": return "Word — Typing / Editing";
                case "w:symbol": return "Word — Symbol / Equation";
                case "w:pagesetup": return "Word — Page Setup (Margin, Orientation, Size)";
                case "w:columns": return "Word — Columns";
                case "w:breaks": return "Word — Page / Section Break";
                case "w:linenumbers": return "Word — Line Numbers / Hyphenation";
                case "w:pagebg": return "Word — Page Color / Border / Watermark";
                case "w:headerfooter": return "Word — Header, Footer, Page Number";
                case "w:picture": return "Word — Picture";
                case "w:shapes": return "Word — Shapes, Text Box, WordArt, SmartArt";
                case "w:links": return "Word — Hyperlink / Bookmark";
                case "w:references": return "Word — Footnote / Endnote / TOC";
                case "w:review": return "Word — Comment / Track Changes";
                case "w:datetime": return "Word — Date & Time";
                case "w:table": return "Word — Table";
                case "x:formula": return "Excel — Formula / Calculation";
                case "x:absref": return "Excel — Absolute Reference ($A$1)";
                case "x:value": return "Excel — Cell में सही मान / Text";
                case "x:fontstyle": return "Excel — Bold / Italic / Underline";
                case "x:font": return "Excel — Font Name / Size";
                case "x:fontcolor": return "Excel — Font Color";
                case "x:fill": return "Excel — Fill Color";
                case "x:cellstyle": return "Excel — Cell Styles";
                case "x:borders": return "Excel — Borders";
                case "x:align": return "Excel — Alignment / Wrap Text";
                case "x:merge": return "Excel — Merge Cells";
                case "x:numfmt": return "Excel — Number Format (Currency, %, Date)";
                case "x:cf": return "Excel — Conditional Formatting";
                case "x:chart": return "Excel — Chart";
                case "x:pivot": return "Excel — Pivot Table";
                case "x:table": return "Excel — Format as Table";
                case "x:link": return "Excel — Hyperlink";
                case "x:comment": return "Excel — Comment / Note";
                case "x:sort": return "Excel — Sort";
                case "x:filter": return "Excel — Filter";
                case "x:validation": return "Excel — Data Validation";
                case "x:subtotal": return "Excel — Subtotal";
                case "x:namedrange": return "Excel — Named Range";
                case "x:rowcol": return "Excel — Row Height / Column Width";
                case "x:hide": return "Excel — Hide Rows / Columns / Sheet";
                case "x:sheet": return "Excel — Sheet (Insert, Rename, Tab Color)";
                case "x:view": return "Excel — View (Freeze Panes, Gridlines)";
                case "x:pagelayout": return "Excel — Page Layout & Print";
                case "x:protect": return "Excel — Protection";
                default:
                    // Any key without the "x:" prefix gets the Word catch-all label, including
                    // "w:other" and keys of unknown form; "x:other" gets the Excel one.
                    if (!key.StartsWith("x:"))
                        return "Word — अन्य";
                    return "Excel — अन्य";
            }
        }

        /// <summary>check_type के विषय का सुझाव; कोई गड़बड़ी हो तो खाली।</summary>
        public static string TipOf(string checkType, bool excel)
        {
            // A throwaway QuestionSpec holds only the check type, so the tip depends on check_type
            // and the excel flag alone, not on any cell, value or question text. Area is called
            // with it, and its result goes to AreaTip with 0 as the last argument.
            try
            {
                return QuestionAnalysis.AreaTip(QuestionAnalysis.Area(new QuestionSpec { check_type = checkType }, excel), excel, 0);
            }
            catch
            {
                // Any exception from the area lookup or the tip lookup is swallowed and yields an
                // empty string, so callers always get a string back.
                return "";
            }
        }
    }
}
