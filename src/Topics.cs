/*
 * Turns a question spec's check type into a topic key, turns that key into a display name, and
 * looks up a guide tip. KeyOf picks PowerPoint first, then Excel or Word by the caller's flag. It
 * prefixes the group with "p:", "x:" or "w:" so the same group word, such as "fontstyle", stays
 * apart across applications. NameOf maps those keys back to text shown to the candidate, and the
 * prefix decides the fallback name when a key has no explicit case. CheckOutcome and ResultDetails
 * carry each check's pass/fail result plus the session facts (application, version, time limit,
 * start and submit times) used to report a finished test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// All QUESTION TYPES are grouped into TOPICS, each with a display name shown to the candidate.
    /// </summary>
    internal static class Topics
    {
        /// <summary>The topic a question belongs to.</summary>
        public static string KeyOf(QuestionSpec s, bool excel)
        {
            // A null check type becomes empty and padding is trimmed. An empty type that is not
            // PowerPoint falls through to the "other" group of Word or Excel.
            string t = (s.check_type ?? "").Trim();
            // The PowerPoint test runs before the excel flag is looked at, so a PowerPoint type is
            // grouped under "p:" even when excel is true. Only this branch lowercases the type;
            // the Word and Excel lookups below compare case exactly, so "Bold_Para" would land in
            // "w:other".
            if (PptDynamicGrader.IsPpt(t)) return "p:" + PptGroup(t.ToLowerInvariant());

            // When excel is false, anything that is not PowerPoint is treated as Word.
            if (excel)
            {
                // Only these three exact formula types get a topic per function. Other
                // formula-related types such as cell_formula_absolute go through ExcelGroup
                // instead.
                if (t == "cell_formula" || t == "cell_formula_func" || t == "cell_formula_exact")
                {
                    // The expected formula sits in value1. "=SUM(A1:A5)" yields "SUM" and so the
                    // key "x:fx:SUM". "=A1+B1" finds no function (the token is followed by "+"),
                    // so it falls back to the shared "x:formula" topic.
                    string f = Func(s.value1);
                    return f == null ? "x:formula" : "x:fx:" + f;   // one topic per formula
                }
                // Every other Excel check is grouped by its type name alone.
                return "x:" + ExcelGroup(t);
            }
            return "w:" + WordGroup(t);
        }

        /// <summary>The function inside a formula — SUM, AVERAGE, VLOOKUP…</summary>
        private static string Func(string v)
        {
            // Null becomes empty, and every leading '=' is removed along with the spaces around
            // it, so "  = sum(B2:B9)" is reduced to "sum(B2:B9)" before matching.
            v = (v ?? "").Trim().TrimStart('=').Trim();
            // The token must be a letter followed by 1 to 15 letters, digits or dots (2 to 16
            // characters in all), then optional spaces and either "(" or the end of the text. Dots
            // let names like "STDEV.S" through, and a bare token with nothing after it also
            // matches.
            var m = Regex.Match(v, @"^([A-Za-z][A-Za-z0-9\.]{1,15})\s*(\(|$)");
            if (!m.Success) return null;
            // Upper-casing makes "sum(" and "SUM(" share one topic, "x:fx:SUM".
            string f = m.Groups[1].Value.ToUpperInvariant();
            return f.Length >= 2 ? f : null;
        }

        /// <summary>
        /// Receives the type already lowercased by KeyOf and returns only the group word; KeyOf
        /// adds the "p:" prefix. Any type not listed here becomes "other", shown as "PowerPoint —
        /// अन्य".
        /// </summary>
        private static string PptGroup(string t)
        {
            switch (t)
            {
                case "ppt_bold": case "ppt_italic": case "ppt_shadow":
                case "ppt_strike": case "ppt_underline": case "ppt_subscript": case "ppt_superscript":
                    return "fontstyle";
                case "ppt_font_size": case "ppt_font_name":
                    return "font";
                case "ppt_font_color":
                    return "fontcolor";
                case "ppt_case": case "ppt_char_spacing":
                    return "case";
                case "ppt_align": case "ppt_vertical_align": case "ppt_text_direction": case "ppt_columns":
                    return "align";
                case "ppt_space_after": case "ppt_line_spacing": case "ppt_space_before":
                    return "spacing";
                case "ppt_numbering": case "ppt_indent_level": case "ppt_bullets":
                    return "bullets";
                case "ppt_hidden": case "ppt_duplicate": case "ppt_slide_added":
                case "ppt_slide_moved": case "ppt_slide_count": case "ppt_section":
                case "ppt_slide_deleted":
                    return "slides";
                case "ppt_layout":
                    return "layout";
                case "ppt_title_text": case "ppt_replace": case "ppt_text_contains":
                    return "text";
                case "ppt_theme":
                    return "theme";
                case "ppt_background":
                    return "background";
                case "ppt_orientation": case "ppt_slide_size":
                    return "size";
                case "ppt_transition": case "ppt_advance": case "ppt_transition_duration":
                case "ppt_transition_sound":
                    return "transition";
                case "ppt_animation": case "ppt_animation_timing":
                    return "animation";
                case "ppt_picture":
                    return "picture";
                case "ppt_shape_format": case "ppt_shape": case "ppt_textbox": case "ppt_wordart":
                    return "shapes";
                case "ppt_table":
                    return "table";
                case "ppt_chart": case "ppt_smartart":
                    return "chart";
                case "ppt_hyperlink":
                    return "link";
                case "ppt_footer": case "ppt_date_time": case "ppt_slide_number": case "ppt_handout_header":
                    return "headerfooter";
                case "ppt_notes": case "ppt_comment":
                    return "notes";
                case "ppt_show_loop": case "ppt_show_type": case "ppt_custom_show": case "ppt_show_range":
                    return "slideshow";
                default:
                    return "other";
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive on the trimmed type. Several types share one group:
        /// bold_para and hidden_phrase both give "fontstyle". header_format and footer_format join
        /// the header/footer contents and page numbers under "headerfooter".
        /// </summary>
        private static string WordGroup(string t)
        {
            switch (t)
            {
                // Bold / Italic / Underline / Strike / Super / Sub / Caps / Hide / Emboss / Engrave
                case "bold_para": case "bold_phrase": case "italic_para": case "italic_phrase":
                case "underline_para": case "underline_phrase": case "strike_para": case "strike_phrase":
                case "double_strike_para": case "double_strike_phrase": case "subscript_phrase":
                case "superscript_phrase": case "all_caps_phrase": case "small_caps_phrase":
                case "hidden_phrase": case "emboss_phrase": case "engrave_phrase":
                    return "fontstyle";
                case "underline_style_para": case "underline_style_phrase": case "underline_color_phrase":
                    return "underline";
                case "color_para": case "color_phrase":
                    return "fontcolor";
                case "highlight_para": case "highlight_phrase":
                    return "highlight";
                case "font_size_para": case "font_size_phrase":
                    return "fontsize";
                case "font_name_para": case "font_name_phrase":
                    return "fontname";
                case "shadow_phrase": case "outline_phrase": case "glow_phrase": case "reflection_phrase": case "gradient_phrase":
                    return "effects";
                case "char_spacing_phrase": case "char_position_phrase": case "text_scale_phrase": case "kerning_phrase":
                    return "charspacing";
                case "case_para": case "case_phrase":
                    return "case";
                case "clear_formatting_para":
                    return "clearfmt";
                // Paragraph
                case "align_para":
                    return "align";
                case "line_spacing_para": case "para_spacing_multiple": case "line_spacing_exact_para": case "line_spacing_atleast_para":
                    return "linespacing";
                case "space_after_para": case "space_before_para": case "no_space_between_para":
                    return "paraspacing";
                case "first_line_indent_para": case "left_indent_para": case "right_indent_para": case "hanging_indent_para":
                    return "indent";
                case "bullet_para":
                    return "bullets";
                case "number_list_para": case "multilevel_list_para": case "para_numbering_restart":
                    return "numbering";
                case "border_para": case "para_border_style": case "para_border_width": case "para_border_color":
                    return "paraborder";
                case "shading_para":
                    return "shading";
                case "heading_para": case "style_para":
                    return "styles";
                case "tab_stop_para":
                    return "tabs";
                case "drop_cap_para":
                    return "dropcap";
                case "keep_with_next_para": case "keep_lines_together_para": case "page_break_before_para": case "widow_control_para":
                    return "linebreaks";
                // Content
                case "paras_sorted":
                    return "sort";
                case "replace_word":
                    return "replace";
                // Text-entry and counting checks are grouped together as plain typing/editing
                // work.
                case "para_contains": case "line_break_added": case "word_count_min": case "para_count_min":
                    return "typing";
                case "symbol_inserted": case "equation_added":
                    return "symbol";
                // Page setup
                case "page_orientation": case "page_size": case "page_margin":
                case "margin_top": case "margin_bottom": case "margin_left": case "margin_right":
                case "gutter_margin": case "page_vertical_align":
                    return "pagesetup";
                case "page_columns": case "columns_width": case "columns_spacing": case "column_line_between":
                case "column_break_added":
                    return "columns";
                case "page_break_added": case "section_break_added":
                    return "breaks";
                case "line_numbers_on": case "hyphenation_on":
                    return "linenumbers";
                case "page_color": case "page_border_added": case "page_border_color": case "page_border_style": case "watermark_added":
                    return "pagebg";
                case "header_contains": case "footer_contains": case "header_different_first": case "header_odd_even":
                case "page_number_added": case "page_number_format": case "page_number_start":
                    return "headerfooter";
                // Objects
                case "picture_added": case "picture_border_added": case "picture_wrap_set":
                    return "picture";
                case "shape_added": case "textbox_added": case "wordart_added": case "smartart_added": case "chart_added":
                case "shape_format":
                    return "shapes";
                case "hyperlink_added": case "bookmark_added":
                    return "links";
                case "footnote_added": case "endnote_added": case "toc_added": case "caption_added":
                    return "references";
                case "comment_added": case "track_changes_on":
                    return "review";
                case "header_format": case "footer_format":
                    return "headerfooter";
                case "date_field_added":
                    return "datetime";
                // Removal checks share one group, whose display name says applied formatting was
                // removed.
                case "removed_para": case "removed_page": case "removed_phrase":
                    return "remove";
                case "theme_applied": case "theme_colors": case "theme_fonts":
                    return "theme";
                // "prop" is mapped to "other" explicitly. The default branch would also give
                // "other", so the result would not change without this case.
                case "prop":
                    return "other";
                default:
                    // Any type that begins "table_" and has no case of its own, such as a
                    // hypothetical "table_rows", becomes "w:table". Everything else unknown
                    // becomes "w:other".
                    if (t.StartsWith("table_")) return "table";
                    return "other";
            }
        }

        /// <summary>
        /// Exact names are handled by the switch. The default branch then tests a chain of exact
        /// names and prefixes, and the first match wins. "cell_underline_double" hits the
        /// cell_underline prefix and becomes "fontstyle"; "cell_border_left" becomes "borders";
        /// "merge_range" becomes "merge". Word and Excel may group the same type name differently:
        /// page_break_added is "pagelayout" here but "breaks" in WordGroup.
        /// </summary>
        private static string ExcelGroup(string t)
        {
            switch (t)
            {
                case "row_inserted": case "column_inserted": case "row_deleted": case "column_deleted":
                    return "insertdelete";
                case "sheet_contains": case "sheet_not_contains":
                    return "value";
                case "sparkline_added":
                    return "sparkline";
                case "outline_group":
                    return "group";
                case "shape_added_xl":
                    return "shapes";
                // Theme changes and page breaks are both counted as page-layout work for Excel.
                case "theme_changed": case "page_break_added":
                    return "pagelayout";
                case "chart_gridlines": case "chart_style": case "chart_axis_scale": case "chart_size":
                    return "chart";
                case "cell_removed": case "sheet_removed":
                    return "remove";
                case "prop":
                    return "other";
                default:
                    // cell_formula_absolute never reaches the per-function topics, because KeyOf
                    // only intercepts the three exact formula types. It gets its own
                    // absolute-reference topic.
                    if (t == "cell_formula_absolute") return "absref";
                    // cell_display is placed in the formula group rather than the value group.
                    if (t == "cell_display") return "formula";
                    if (t == "cell_value") return "value";
                    // Font styles
                    if (t == "cell_bold" || t == "cell_italic" || t.StartsWith("cell_underline") ||
                        t == "cell_strike" || t == "cell_subscript" || t == "cell_superscript")
                        return "fontstyle";
                    // Font name and size share one topic. The size type is spelled font_size_cell,
                    // not with the cell_ prefix the neighbouring types use.
                    if (t == "cell_font_name" || t == "font_size_cell") return "font";
                    if (t == "cell_font_color") return "fontcolor";
                    // Fill
                    if (t == "cell_fill" || t == "cell_fill_pattern") return "fill";
                    if (t == "cell_style") return "cellstyle";
                    // Borders
                    if (t.StartsWith("cell_border")) return "borders";
                    // Alignment
                    if (t == "cell_align" || t == "cell_valign" || t == "cell_indent" || t == "cell_orientation" ||
                        t == "cell_wrap" || t == "cell_shrink") return "align";
                    // Merge
                    if (t.StartsWith("merge") || t == "unmerge" || t == "cell_merge_across") return "merge";
                    // Number format
                    if (t == "cell_number_format" || t == "cell_decimals" || t == "cell_currency" ||
                        t == "cell_percent" || t == "cell_date_format")
                        return "numfmt";
                    // Conditional formatting
                    if (t.Contains("conditional") || t == "cf_rule" || t == "cell_data_bar" ||
                        t == "cell_color_scale" || t == "cell_icon_set") return "cf";
                    // Charts
                    if (t.StartsWith("chart")) return "chart";
                    // Pivot
                    if (t == "pivot_added") return "pivot";
                    // Table / format as table
                    if (t == "table_format_added" || t == "table_total_row") return "table";
                    // Hyperlink
                    if (t == "cell_hyperlink_added") return "link";
                    // Comment
                    if (t == "cell_comment_added") return "comment";
                    // Sort
                    if (t == "sort_applied" || t == "sort_by") return "sort";
                    // Filter
                    if (t == "autofilter_added" || t == "filter_applied") return "filter";
                    // Data validation
                    if (t == "cell_validation" || t == "data_validation_added") return "validation";
                    // Subtotal
                    if (t == "subtotal_added") return "subtotal";
                    // Named range
                    if (t == "named_range_added") return "namedrange";
                    // Rows / columns
                    if (t == "row_height" || t == "column_width" || t == "row_autofit" ||
                        t == "column_autofit" || t == "cell_autofit") return "rowcol";
                    // Hiding rows, columns or a whole sheet is one topic, kept apart from row
                    // height and column width.
                    if (t == "row_hidden" || t == "column_hidden" || t == "sheet_hidden") return "hide";
                    // Sheets
                    if (t == "sheet_added" || t == "sheet_name" || t == "sheet_tab_color") return "sheet";
                    // View
                    if (t == "freeze_panes" || t == "gridlines_off" || t == "headings_off" || t == "sheet_zoom") return "view";
                    // Page layout & print
                    if (t.StartsWith("sheet_orientation") || t == "sheet_paper_size" || t == "sheet_margins" ||
                        t == "center_on_page" || t == "fit_to_page" || t.StartsWith("print_") ||
                        t == "sheet_header_footer") return "pagelayout";
                    // Protection
                    if (t == "sheet_protected" || t == "workbook_protected" || t == "cell_locked" || t == "cell_unlocked")
                        return "protect";
                    // Anything unmatched becomes "x:other", which NameOf shows through its Excel
                    // fallback.
                    return "other";
            }
        }

        /// <summary>Display name shown to the candidate.</summary>
        public static string NameOf(string key)
        {
            // A null or empty key gives an empty name instead of a fallback label.
            if (string.IsNullOrEmpty(key)) return "";
            // Per-function keys cannot be listed in the switch, so the function name is cut from
            // after the five-character "x:fx:" prefix. "x:fx:VLOOKUP" becomes "Excel — Formula:
            // VLOOKUP".
            if (key.StartsWith("x:fx:")) return "Excel — Formula: " + key.Substring(5);

            // The cases list the keys KeyOf produces from the three group methods. "w:other" and
            // "x:other" have no case of their own and reach the default.
            switch (key)
            {
                // PowerPoint groups
                case "p:fontstyle": return "PowerPoint — Bold / Italic / Underline / Shadow";
                case "p:font": return "PowerPoint — Font Name / Size";
                case "p:fontcolor": return "PowerPoint — Font Color";
                case "p:case": return "PowerPoint — Change Case / Character Spacing";
                case "p:align": return "PowerPoint — Text Alignment / Direction";
                case "p:spacing": return "PowerPoint — Line & Paragraph Spacing";
                case "p:bullets": return "PowerPoint — Bullets / Numbering";
                case "p:slides": return "PowerPoint — New / Delete / Move Slide";
                case "p:layout": return "PowerPoint — Slide Layout";
                case "p:text": return "PowerPoint — Text लिखना / Replace";
                case "p:theme": return "PowerPoint — Theme (Design)";
                case "p:background": return "PowerPoint — Background";
                case "p:size": return "PowerPoint — Slide Size / Orientation";
                case "p:transition": return "PowerPoint — Transitions";
                case "p:animation": return "PowerPoint — Animations";
                case "p:picture": return "PowerPoint — Picture";
                case "p:shapes": return "PowerPoint — Shapes, Text Box, WordArt";
                case "p:table": return "PowerPoint — Table";
                case "p:chart": return "PowerPoint — Chart / SmartArt";
                case "p:link": return "PowerPoint — Hyperlink";
                case "p:headerfooter": return "PowerPoint — Header & Footer, Slide Number";
                case "p:notes": return "PowerPoint — Notes / Comment";
                case "p:slideshow": return "PowerPoint — Slide Show सेटिंग";
                case "p:other": return "PowerPoint — अन्य";

                // Word groups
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
                case "w:theme": return "Word — Themes (Design)";
                case "w:remove": return "Word — लगी हुई Formatting हटाना";

                // Excel groups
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
                case "x:insertdelete": return "Excel — Row / Column Insert और Delete";
                case "x:sparkline": return "Excel — Sparklines";
                case "x:group": return "Excel — Group / Outline";
                case "x:shapes": return "Excel — Shapes, Picture, WordArt";
                case "x:remove": return "Excel — लगी हुई Formatting हटाना";
                default:
                    // Unlisted keys are named by prefix only. A key with neither "x:" nor "p:",
                    // including one with no prefix at all, is labelled as Word.
                    return key.StartsWith("x:") ? "Excel — अन्य" : (key.StartsWith("p:") ? "PowerPoint — अन्य" : "Word — अन्य");
            }
        }

        /// <summary>The guide tip for a check type.</summary>
        public static string TipOf(string checkType, bool excel)
        {
            // A throwaway QuestionSpec holding only the check type is enough to ask
            // QuestionAnalysis for the area and then that area's tip. Any exception thrown on the
            // way is swallowed and an empty tip is returned, so callers never see a failure here.
            try { return QuestionAnalysis.AreaTip(QuestionAnalysis.Area(new QuestionSpec { check_type = checkType }, excel), excel, 0); }
            catch { return ""; }
        }
    }

    /// <summary>
    /// Pairs the spec that was checked with whether the candidate's file passed it and an
    /// accompanying note.
    /// </summary>
    internal sealed class CheckOutcome
    {
        /// <summary>
        /// The spec checked; its check type also feeds KeyOf and TipOf.
        /// </summary>
        public QuestionSpec Spec;
        public bool Ok;
        public string Note;
    }
    /// <summary>
    /// Holds what a result report needs about one finished test session.
    /// </summary>
    internal sealed class ResultDetails
    {
        /// <summary>
        /// IsPpt is tested before IsExcel when naming the application, so if both are set the
        /// session is named PowerPoint. If neither is set, it is named Word.
        /// </summary>
        public bool IsExcel, IsPpt;
        public int OfficeVersion;
        public string OfficeName
        {
            get
            {
                string app = IsPpt ? "MS PowerPoint" : IsExcel ? "MS Excel" : "MS Word";
                // Major version numbers are mapped to release names. Version 16 covers several
                // releases, so they are named together.
                switch (OfficeVersion)
                {
                    case 12: return app + " 2007";
                    case 14: return app + " 2010";
                    case 15: return app + " 2013";
                    case 16: return app + " 2016 / 2019 / 2021 / 365";
                    default:
                        // A version of zero or less shows only the application, e.g. "MS Excel".
                        // An unmapped positive one is shown raw: 17 gives "MS Word (version 17)".
                        return OfficeVersion <= 0 ? app : app + " (version " + OfficeVersion + ")";
                }
            }
        }
        /// <summary>
        /// The test's time limit, in minutes.
        /// </summary>
        public int LimitMinutes;
        /// <summary>
        /// Stays DateTime.MinValue until a start time is assigned.
        /// </summary>
        public DateTime StartedAt = DateTime.MinValue;   // when the test began
        /// <summary>
        /// Set from the local clock when the object is constructed, so it reads as the creation
        /// moment unless overwritten with the real submit time.
        /// </summary>
        public DateTime SubmittedAt = DateTime.Now;      // when it was handed in
        public List<string> Guides = new List<string>();
        /// <summary>
        /// A list of lists, so outcomes are kept in separate groups rather than one flat list. Each
        /// inner list holds the CheckOutcome entries of one group.
        /// </summary>
        public List<List<CheckOutcome>> Outcomes = new List<List<CheckOutcome>>();
    }
}
