/*
 * Maps each QuestionSpec's check_type to a test of live Excel state and returns pass or fail.
 * CheckCore trims check_type, value1 and phrase, then runs a first switch for sheet, chart, data,
 * review and row/column checks, which either ignore phrase or read it as a row number or column
 * letter. Every other type needs phrase to resolve to a range through Rng, and a second switch
 * then runs the cell checks; a type that neither switch knows fails with a note. Cell-by-cell
 * checks go through EachCell, where every cell must pass, while AnySheet and AnyChart pass on the
 * first match; branches record what they saw through Ctx.See.
 */
using System;
using System.Text.RegularExpressions;

namespace ObdeLor.OfficeTrainer {
    internal static partial class ExcelDynamicGrader {
        private static bool CheckCore(Ctx x, QuestionSpec s) {
            string ct = (s.check_type ?? "").Trim();
            string v = (s.value1 ?? "").Trim();
            // vk, the keyed form of value1, selects named options such as "landscape" or "desc"; v
            // keeps the trimmed text for literal, numeric and address comparisons.
            string vk = GradeKit.Key(v);
            // phrase is read as a range address for cell checks, as an integer row number for row
            // checks and as a column letter for column checks.
            string rangeAddr = (s.phrase ?? "").Trim();

            // A return from any case here skips the range lookup below, so these types never need
            // phrase to be a valid address.
            switch (ct) {
                // ===================================================== SHEET
                case "freeze_panes": return FreezeIs(x, vk, v);
                // Passes when the graded sheet has the name, or else when any worksheet in the
                // workbook has it; case is ignored.
                case "sheet_name": {
                        string name = GradeKit.Str(GradeKit.G(x.Ws, "Name")).Trim();
                        x.See("sheetName='" + name + "'");
                        if (string.Equals(name, v, StringComparison.OrdinalIgnoreCase)) return true;
                        return AnySheet(x, sh => string.Equals(GradeKit.Str(GradeKit.G(sh, "Name")).Trim(), v, StringComparison.OrdinalIgnoreCase));
                    }
                case "sheet_tab_color": {
                        // A tab whose ColorIndex is xlColorIndexNone is forced to None, so an
                        // uncoloured tab fails whatever colour value comes back.
                        GradeKit.Clr c = GradeKit.ExcelColor(GradeKit.G(x.Ws, "Tab"), false);
                        if (GradeKit.Int(GradeKit.G(GradeKit.G(x.Ws, "Tab"), "ColorIndex"), 0) == GradeKit.XLC.XlColorIndexNone)
                            c.None = true;
                        x.See("tab=" + c);
                        return !c.None && GradeKit.ColorIs(c, v, true);
                    }
                case "sheet_added": {
                        // With a numeric value1 the worksheet count must equal it exactly ("3"
                        // needs three worksheets); otherwise any count above one passes.
                        int n = GradeKit.Int(GradeKit.P(x.Wb, "Worksheets", "Count"), 0);
                        x.See("sheets=" + n);
                        int want;
                        return int.TryParse(v, out want) ? n == want : n > 1;
                    }
                case "sheet_hidden":
                    // Any worksheet whose Visible differs from xlSheetVisible counts, so hidden
                    // and very hidden sheets both pass; a non-empty value1 also requires that
                    // sheet's name, ignoring case.
                    return AnySheet(x, sh => GradeKit.Int(GradeKit.G(sh, "Visible"), -1) != GradeKit.XLC.XlSheetVisible && (v == "" || string.Equals(GradeKit.Str(GradeKit.G(sh, "Name")), v, StringComparison.OrdinalIgnoreCase)));
                // Gridlines and headings are read from the application's active window, so they
                // reflect whichever sheet is active in Excel.
                case "gridlines_off": return GradeKit.IsFalse(GradeKit.P(x.App, "ActiveWindow", "DisplayGridlines"));
                case "headings_off": return GradeKit.IsFalse(GradeKit.P(x.App, "ActiveWindow", "DisplayHeadings"));
                case "sheet_zoom": {
                        int z = GradeKit.Int(GradeKit.P(x.App, "ActiveWindow", "Zoom"), -1);
                        x.See("zoom=" + z);
                        // The different fallbacks (-1 for the reading, -2 for value1) keep an
                        // unreadable zoom from matching an unparsable value1; "85" passes only at
                        // exactly 85.
                        return z == GradeKit.Int(v, -2);
                    }
                case "sheet_orientation": {
                        int o = GradeKit.Int(GradeKit.P(x.Ws, "PageSetup", "Orientation"), -1);
                        x.See("orientation=" + o);
                        // Any option other than "landscape", including a blank one, expects
                        // portrait.
                        return o == (vk == "landscape" ? GradeKit.XLC.XlLandscape : GradeKit.XLC.XlPortrait);
                    }
                case "sheet_paper_size": {
                        int p = GradeKit.Int(GradeKit.P(x.Ws, "PageSetup", "PaperSize"), -1);
                        x.See("paper=" + p);
                        switch (vk) {
                            case "letter": return p == GradeKit.XLC.XlPaperLetter;
                            case "legal": return p == GradeKit.XLC.XlPaperLegal;
                            case "a3": return p == GradeKit.XLC.XlPaperA3;
                            case "a5": return p == GradeKit.XLC.XlPaperA5;
                            // Unrecognised paper names, including a blank one, expect A4.
                            default: return p == GradeKit.XLC.XlPaperA4;
                        }
                    }
                case "sheet_margins":
                    return SheetMarginIs(x, vk, v);
                case "center_on_page": {
                        object ps = GradeKit.G(x.Ws, "PageSetup");
                        bool ch = GradeKit.Tri(GradeKit.G(ps, "CenterHorizontally"));
                        bool cv = GradeKit.Tri(GradeKit.G(ps, "CenterVertically"));
                        x.See("centerH=" + ch + " centerV=" + cv);
                        // Only "vertical" and "both" are recognised; any other option checks
                        // horizontal centring alone.
                        if (vk == "vertical") return cv;
                        if (vk == "both") return ch && cv;
                        return ch;
                    }
                case "fit_to_page":
                    return FitToPageIs(x, vk);
                case "print_area_set": {
                        string pa = GradeKit.Str(GradeKit.P(x.Ws, "PageSetup", "PrintArea"));
                        x.See("printArea='" + pa + "'");
                        // A blank print area fails; with no value1 any print area passes,
                        // otherwise SameRef must match, so "Sheet1!$A$1:$D$20" equals "a1:d20".
                        if (pa == "") return false;
                        return v == "" || SameRef(pa, v);
                    }
                case "print_titles_set": {
                        string pt = GradeKit.Str(GradeKit.P(x.Ws, "PageSetup", "PrintTitleRows"));
                        x.See("printTitles='" + pt + "'");
                        // Title rows follow the same rule, so "$1:$1" matches "1:1".
                        if (pt == "") return false;
                        return v == "" || SameRef(pt, v);
                    }
                case "print_gridlines":
                    return GradeKit.Tri(GradeKit.P(x.Ws, "PageSetup", "PrintGridlines"));
                case "sheet_header_footer":
                    return HeaderFooterIs(x, v);
                case "autofilter_added":
                    // AutoFilterMode reports that filter arrows are present; FilterMode, used
                    // next, is true only while a filter is hiding rows.
                    return GradeKit.Tri(GradeKit.G(x.Ws, "AutoFilterMode"));
                case "filter_applied":
                    return GradeKit.Tri(GradeKit.G(x.Ws, "FilterMode"));

                // ===================================================== CHART
                case "chart_added":
                    // Counts the embedded charts on this sheet plus any chart sheets in the
                    // workbook.
                    return Charts(x).Count > 0;
                case "chart_type":
                    return ChartTypeIs(x, vk);
                case "chart_title_set":
                    return AnyChart(x, ch => {
                        // A chart without a title fails; with a value1 the title text must contain
                        // it, ignoring case.
                        if (!GradeKit.Tri(GradeKit.G(ch, "HasTitle"))) return false;
                        string t = GradeKit.Str(GradeKit.P(ch, "ChartTitle", "Text"));
                        x.See("chartTitle='" + t + "'");
                        return v == "" || t.IndexOf(v, StringComparison.OrdinalIgnoreCase) >= 0;
                    });
                case "chart_legend":
                    return ChartLegendIs(x, vk);
                case "chart_data_labels":
                    // Only the first series of each chart is examined.
                    return AnyChart(x, ch => GradeKit.Tri(GradeKit.G(GradeKit.C(ch, "SeriesCollection", 1), "HasDataLabels")));
                case "chart_axis_title":
                    return AnyChart(x, ch => {
                        bool cat = GradeKit.Tri(GradeKit.G(GradeKit.C(ch, "Axes", GradeKit.XLC.XlCategory), "HasTitle"));
                        bool val = GradeKit.Tri(GradeKit.G(GradeKit.C(ch, "Axes", GradeKit.XLC.XlValue), "HasTitle"));
                        x.See("axisTitle cat=" + cat + " val=" + val);
                        if (vk == "category") return cat;
                        if (vk == "value") return val;
                        // Without "category" or "value", both axes need titles.
                        return cat && val;
                    });
                case "chart_moved_sheet":
                    // Passes when the workbook has at least one chart sheet.
                    return GradeKit.Int(GradeKit.P(x.Wb, "Charts", "Count"), 0) > 0;

                // ===================================================== DATA
                case "named_range_added":
                    return NamedRangeIs(x, v);
                case "sort_applied":
                    // A blank value1 passes without reading the sheet; otherwise value1 is the
                    // address of the range that must be in ascending order.
                    return v == "" || SortedIs(x, v, false);
                case "data_validation_added":
                    // Here value1, not phrase, holds the range address, and any validation Type
                    // from input-message-only upward counts.
                    return v != "" && GradeKit.Int(GradeKit.P(Rng(x, v), "Validation", "Type"), -1) >= GradeKit.XLC.XlValidateInputOnly;
                case "subtotal_added": {
                        bool found = false;
                        // The callback returns false to stop at the first SUBTOTAL formula, so the
                        // answer is carried in found: EachCell's own result is false both on a hit
                        // and on an empty used range. Cells past EachCell's cap are not scanned.
                        EachCell(GradeKit.G(x.Ws, "UsedRange"), c => {
                            if (GradeKit.Str(GradeKit.G(c, "Formula")).IndexOf("SUBTOTAL", StringComparison.OrdinalIgnoreCase) >= 0) { found = true; return false; }
                            return true;
                        });
                        return found;
                    }
                case "pivot_added":
                    // Pivot tables on any worksheet count, not only on the graded one.
                    return AnySheet(x, sh => GradeKit.Int(GradeKit.G(GradeKit.C(sh, "PivotTables"), "Count"), 0) > 0);
                case "table_format_added":
                    return TableFormatIs(x, v);
                case "table_total_row":
                    return AnySheet(x, sh => {
                        object lo = GradeKit.G(sh, "ListObjects");
                        // Any table on any worksheet with its total row shown passes.
                        for (int i = 1, n = GradeKit.Int(GradeKit.G(lo, "Count"), 0); i <= n; i++)
                            if (GradeKit.Tri(GradeKit.G(GradeKit.I(lo, i), "ShowTotals"))) return true;
                        return false;
                    });

                // ===================================================== REVIEW
                case "sheet_protected":
                    return GradeKit.Tri(GradeKit.G(x.Ws, "ProtectContents"));
                case "workbook_protected":
                    // Either structure protection or window protection is enough.
                    return GradeKit.Tri(GradeKit.G(x.Wb, "ProtectStructure")) || GradeKit.Tri(GradeKit.G(x.Wb, "ProtectWindows"));

                // ================================================= ROW / COLUMN
                case "row_height": {
                        int row;
                        double want = GradeKit.ParseD(v, double.NaN);
                        // phrase must be an integer row number and value1 a number: phrase "3"
                        // with value1 "20" passes when row 3's height is within 1.2 of 20.
                        if (!int.TryParse(rangeAddr, out row) || double.IsNaN(want)) return false;
                        double h = GradeKit.N(GradeKit.G(GradeKit.I(GradeKit.G(x.Ws, "Rows"), row), "RowHeight"), double.NaN);
                        x.See("rowHeight=" + h);
                        return GradeKit.Near(h, want, 1.2);
                    }
                case "column_width": {
                        double want = GradeKit.ParseD(v, double.NaN);
                        if (rangeAddr == "" || double.IsNaN(want)) return false;
                        // Appending "1" turns a column letter into a cell address ("c" becomes
                        // "C1") whose EntireColumn supplies the width, which must be within 0.8 of
                        // value1.
                        double w = GradeKit.N(GradeKit.P(Rng(x, rangeAddr.ToUpperInvariant() + "1"), "EntireColumn", "ColumnWidth"), double.NaN);
                        x.See("colWidth=" + w);
                        return GradeKit.Near(w, want, 0.8);
                    }
                case "row_hidden": {
                        int row;
                        if (!int.TryParse(rangeAddr, out row)) return false;
                        // A phrase that is not an integer fails before the sheet is read.
                        return GradeKit.Tri(GradeKit.G(GradeKit.I(GradeKit.G(x.Ws, "Rows"), row), "Hidden"));
                    }
                case "column_hidden":
                    return rangeAddr != "" && GradeKit.Tri(GradeKit.P(Rng(x, rangeAddr.ToUpperInvariant() + "1"), "EntireColumn", "Hidden"));
                case "row_autofit": {
                        int row;
                        // Passes when row's current height is already within 0.8 of its AutoFit
                        // height.
                        return int.TryParse(rangeAddr, out row) && AutoFitIs(x, GradeKit.I(GradeKit.G(x.Ws, "Rows"), row), "RowHeight", 0.8);
                    }
                case "column_autofit":
                    // Columns use a tighter 0.3 tolerance than rows.
                    return rangeAddr != "" && AutoFitIs(x, GradeKit.P(Rng(x, rangeAddr.ToUpperInvariant() + "1"), "EntireColumn"), "ColumnWidth", 0.3);
            }

            // =========================================================== CELLS
            object rng = Rng(x, rangeAddr);
            // A null range, which a blank phrase always gives, fails every check type below, and
            // the note names the address that was tried.
            if (rng == null) { x.See("range '" + rangeAddr + "' nahi mila"); return false; }

            // Cell-level checks, all applied to the range from phrase.
            switch (ct) {
                case "cell_autofit": {
                        // Every column in the range must be AutoFit sized for the widths actually in them.
                        int cols = GradeKit.Int(GradeKit.P(rng, "Columns", "Count"), 0);
                        for (int i = 1; i <= cols; i++)
                            if (!AutoFitIs(x, GradeKit.G(GradeKit.I(GradeKit.G(rng, "Columns"), i), "EntireColumn"), "ColumnWidth", 0.3)) return false;
                        // A range reporting zero columns fails rather than passing with nothing
                        // checked.
                        return cols > 0;
                    }
                case "cell_comment_added": {
                        object c = GradeKit.G(rng, "Comment");
                        object tc = GradeKit.G(rng, "CommentThreaded");
                        // Legacy and threaded comment texts are joined, so value1 may match
                        // either.
                        string body = GradeKit.Str(GradeKit.C(c, "Text")) + " " + GradeKit.Str(GradeKit.C(tc, "Text"));
                        x.See("comment=" + (c != null) + " threaded=" + (tc != null) + " text='" + body.Trim() + "'");
                        // Either kind of comment is enough; value1, when given, only narrows the
                        // text, ignoring case.
                        if (c == null && tc == null) return false;
                        return v == "" || body.IndexOf(v, StringComparison.OrdinalIgnoreCase) >= 0;
                    }
                case "cell_hyperlink_added": {
                        object hl = GradeKit.G(rng, "Hyperlinks");
                        int n = GradeKit.Int(GradeKit.G(hl, "Count"), 0);
                        if (n == 0) return false;
                        if (v == "") return true;
                        for (int i = 1; i <= n; i++) {
                            object h = GradeKit.I(hl, i);
                            // value1 may match the link target, its sub-address or its display
                            // text, ignoring case; one matching link suffices.
                            string all = GradeKit.Str(GradeKit.G(h, "Address")) + " " + GradeKit.Str(GradeKit.G(h, "SubAddress")) + " " + GradeKit.Str(GradeKit.G(h, "TextToDisplay"));
                            if (all.IndexOf(v, StringComparison.OrdinalIgnoreCase) >= 0) return true;
                        }
                        return false;
                    }
                case "cell_locked": {
                        bool locked = GradeKit.Tri(GradeKit.G(rng, "Locked"));
                        if (!locked) return false;
                        // A locked cell only locks once the sheet is protected.
                        return GradeKit.Tri(GradeKit.G(x.Ws, "ProtectContents"));
                    }
                case "cell_unlocked": {
                        object lk = GradeKit.G(rng, "Locked");
                        // Passes only for a bool false; any other value fails.
                        return lk is bool && !(bool)lk;
                    }
                case "cell_conditional_format":
                case "conditional_format_added":
                    // Any conditional format on the range passes, whatever its type or extent.
                    return GradeKit.Int(GradeKit.P(rng, "FormatConditions", "Count"), 0) > 0;
                case "cell_data_bar":
                case "cell_color_scale":
                case "cell_icon_set":
                case "cf_rule":
                    // The three shorthand types map to fixed rule kinds, while cf_rule passes
                    // value1 through, e.g. "greater:50".
                    return CfRuleIs(x, rng, ct == "cf_rule" ? v : ct == "cell_data_bar" ? "data_bar"
                                             : ct == "cell_color_scale" ? "color_scale" : "icon_set");
                case "cell_validation":
                    return ValidationIs(x, rng, v);
                case "sort_by":
                    // A value1 starting with "desc" asks for descending order; anything else asks
                    // for ascending.
                    return SortedIs(x, rangeAddr, vk.StartsWith("desc"));

                // ----------------------------------------------------- VALUES
                case "cell_value":
                    // Every visited cell must hold the value; an empty cell fails.
                    return EachCell(rng, c => {
                        object val = GradeKit.G(c, "Value2");
                        x.See(GradeKit.Str(GradeKit.G(c, "Address")) + "=" + GradeKit.Str(val));
                        if (GradeKit.IsNull(val)) return false;
                        double want = GradeKit.ParseD(v, double.NaN), got = GradeKit.N(val, double.NaN);
                        // When both sides parse as numbers the difference must be below 0.001, so
                        // "12.5" accepts 12.5004; otherwise the trimmed text is compared ignoring
                        // case.
                        if (!double.IsNaN(want) && !double.IsNaN(got)) return Math.Abs(want - got) < 0.001;
                        return string.Equals(GradeKit.Str(val).Trim(), v, StringComparison.OrdinalIgnoreCase);
                    });
                case "cell_display":
                    return EachCell(rng, c => {
                        string shown = GradeKit.Str(GradeKit.G(c, "Text")).Trim();
                        x.See("text='" + shown + "'");
                        // The formatted text is compared exactly and case-sensitively, so
                        // "1,200.00" does not match "1200".
                        return shown == v;
                    });
                case "cell_formula":
                    return EachCell(rng, c => {
                        string f = GradeKit.Str(GradeKit.G(c, "Formula"));
                        x.See(GradeKit.Str(GradeKit.G(c, "Address")) + " " + f);
                        // The formula must start with "=", so a typed constant fails, and must
                        // contain value1 anywhere, ignoring case.
                        return f.StartsWith("=") && f.ToUpperInvariant().Contains(v.ToUpperInvariant());
                    });
                case "cell_formula_func":
                    return EachCell(rng, c => {
                        string f = GradeKit.Str(GradeKit.G(c, "Formula")).ToUpperInvariant();
                        x.See(f);
                        // Appending "(" demands a call: "sum" matches "=SUM(A1:A3)" but not
                        // "=SUMIF(A1:A3,1)".
                        return f.StartsWith("=") && f.Contains(v.ToUpperInvariant() + "(");
                    });
                case "cell_formula_exact": {
                        // Both sides are normalised, so "sum( a1:a5 )" and "=SUM(A1:A5)" both
                        // become "=SUM(A1:A5)".
                        string want = NormFormula(v);
                        return EachCell(rng, c => { string got = NormFormula(GradeKit.Str(GradeKit.G(c, "Formula"))); x.See("formula=" + got + " want=" + want); return got == want; });
                    }
                case "cell_formula_absolute":
                    return EachCell(rng, c => {
                        string f = GradeKit.Str(GradeKit.G(c, "Formula"));
                        // Index 0 holds the "=", so any "$" in the formula counts, whether it
                        // fixes a row or a column.
                        return f.StartsWith("=") && f.IndexOf('$') > 0;
                    });

                // -------------------------------------------------- FONT
                case "cell_bold": return FontTri(x, rng, "Bold");
                case "cell_italic": return FontTri(x, rng, "Italic");
                case "cell_strike": return FontTri(x, rng, "Strikethrough");
                case "cell_superscript": return FontTri(x, rng, "Superscript");
                case "cell_subscript": return FontTri(x, rng, "Subscript");
                case "cell_underline": return UnderlineIs(x, rng, "single");
                case "cell_underline_double": return UnderlineIs(x, rng, "double");
                // The two types above fix the style; this one takes it from value1, and
                // unrecognised names expect single.
                case "cell_underline_style": return UnderlineIs(x, rng, vk);
                case "cell_font_name": {
                        string name = GradeKit.Str(GradeKit.P(rng, "Font", "Name")).Trim();
                        x.See("font='" + name + "'");
                        // A blank font name fails, even when value1 is blank.
                        return name != "" && string.Equals(name, v, StringComparison.OrdinalIgnoreCase);
                    }
                case "font_size_cell": {
                        double size = GradeKit.N(GradeKit.P(rng, "Font", "Size"), double.NaN);
                        x.See("size=" + size);
                        // Size must equal value1 within 0.01; an unparsable value1 becomes -1,
                        // which no font size can be.
                        return GradeKit.Near(size, GradeKit.ParseD(v, -1), 0.01);
                    }
                case "cell_font_color": {
                        GradeKit.Clr c = GradeKit.ExcelColor(GradeKit.G(rng, "Font"), false);
                        x.See("fontColor=" + c);
                        return GradeKit.ColorIs(c, v, false);
                    }

                // -------------------------------------------------- FILL / BORDER
                case "cell_fill": {
                        GradeKit.Clr c = GradeKit.ExcelColor(GradeKit.G(rng, "Interior"), true);
                        x.See("fill=" + c);
                        return GradeKit.ColorIs(c, v, true);
                    }
                case "cell_fill_pattern":
                    return FillPatternIs(x, rng, vk);
                case "cell_style": {
                        object style = GradeKit.G(rng, "Style");
                        // Style may come back as a name string or as an object whose Name is read;
                        // the names are compared after Squash.
                        string got = style is string ? (string)style : GradeKit.Str(GradeKit.G(style, "Name"));
                        x.See("style='" + got + "'");
                        return got != "" && GradeKit.Squash(got) == GradeKit.Squash(v);
                    }
                case "cell_border":       // one-word shorthand
                    // "thick" needs a thick box, "all" needs lines on the outer and inside edges
                    // in any style, and anything else needs some line on each of the four outer
                    // edges.
                    return BorderPresetIs(x, rng, vk == "thick" ? "thick_box" : vk == "all" ? "all_any" : "outside_any");
                case "cell_border_edge":
                    // value1 names a BorderPresetIs preset directly, e.g. "bottom_double".
                    return BorderPresetIs(x, rng, vk);
                case "cell_border_all":
                    // Each outer edge must be something other than none, so mixed or unlisted
                    // styles count.
                    return EdgeKind(rng, GradeKit.XLC.XlEdgeLeft) != "none" && EdgeKind(rng, GradeKit.XLC.XlEdgeTop) != "none"
                        && EdgeKind(rng, GradeKit.XLC.XlEdgeBottom) != "none" && EdgeKind(rng, GradeKit.XLC.XlEdgeRight) != "none";
                case "cell_border_style":
                    return BorderStyleIs(x, rng, vk);
                case "cell_border_color":
                    return BorderColorIs(x, rng, v);

                // ------------------------------------------------ NUMBER FORMAT
                case "cell_number_format":
                    return NumberFormatIs(x, rng, v);
                case "cell_currency":
                    return EachCell(rng, c => {
                        string nf = GradeKit.Str(GradeKit.G(c, "NumberFormat"));
                        string nfl = GradeKit.Str(GradeKit.G(c, "NumberFormatLocal"));
                        x.See("nf='" + nf + "' nfl='" + nfl + "'");
                        // With value1 that symbol must appear in either format string; without it,
                        // any recognised currency marker in either one will do.
                        if (v != "") return SymbolIn(nf, nfl, v);
                        return HasCurrency(nf) || HasCurrency(nfl);
                    });
                case "cell_percent":
                    // Literals are stripped first, so a quoted or backslash-escaped percent sign
                    // does not make a percent format.
                    return EachCell(rng, c => StripLiterals(GradeKit.Str(GradeKit.G(c, "NumberFormat"))).IndexOf('%') >= 0);
                case "cell_decimals": {
                        int want;
                        // A non-integer value1 fails; decimals come from each cell's positive
                        // section, so "#,##0.00" gives 2.
                        if (!int.TryParse(v, out want)) return false;
                        return EachCell(rng, c => {
                            string nf = GradeKit.Str(GradeKit.G(c, "NumberFormat"));
                            int dec = Decimals(nf);
                            x.See("nf='" + nf + "' decimals=" + dec);
                            return dec == want;
                        });
                    }
                case "cell_date_format":
                    // Named date options go through Classify: blank accepts either date class,
                    // short or short_date asks for short_date, long or long_date for long_date.
                    if (vk == "short_date" || vk == "long_date" || vk == "short" || vk == "long" || vk == "") {
                        return NumberFormatIs(x, rng, vk == "" ? "date" : vk.StartsWith("short") ? "short_date" : "long_date");
                    }
                    // Any other value1 is a fragment that every cell's NumberFormat must contain,
                    // ignoring case, so "dd/mm" matches "dd/mm/yyyy".
                    return EachCell(rng, c => GradeKit.Str(GradeKit.G(c, "NumberFormat")).ToLowerInvariant().Contains(v.ToLowerInvariant()));

                // ---------------------------------------------- ALIGNMENT
                case "cell_align": {
                        int a = GradeKit.Int(GradeKit.G(rng, "HorizontalAlignment"), 0);
                        x.See("hAlign=" + a);
                        // Unrecognised or blank options expect left alignment.
                        switch (vk) {
                            case "center": return a == GradeKit.XLC.XlCenter;
                            case "right": return a == GradeKit.XLC.XlRight;
                            case "fill": return a == GradeKit.XLC.XlFill;
                            case "justify": return a == GradeKit.XLC.XlJustify;
                            case "center_selection": return a == GradeKit.XLC.XlCenterAcrossSelection;
                            case "distributed": return a == GradeKit.XLC.XlDistributed;
                            case "general": return a == GradeKit.XLC.XlGeneral;
                            default: return a == GradeKit.XLC.XlLeft;
                        }
                    }
                case "cell_valign": {
                        int a = GradeKit.Int(GradeKit.G(rng, "VerticalAlignment"), 0);
                        x.See("vAlign=" + a);
                        // Unrecognised or blank options expect vertical centring.
                        switch (vk) {
                            case "top": return a == GradeKit.XLC.XlTop;
                            case "bottom": return a == GradeKit.XLC.XlBottom;
                            case "justify": return a == GradeKit.XLC.XlJustify;
                            case "distributed": return a == GradeKit.XLC.XlDistributed;
                            default: return a == GradeKit.XLC.XlCenter;
                        }
                    }
                case "cell_wrap":
                    return GradeKit.Tri(GradeKit.G(rng, "WrapText"));
                case "cell_shrink":
                    return GradeKit.Tri(GradeKit.G(rng, "ShrinkToFit"));
                case "cell_indent": {
                        int lvl = GradeKit.Int(GradeKit.G(rng, "IndentLevel"), -1);
                        x.See("indent=" + lvl);
                        int want;
                        // A missing, non-numeric or below-1 value1 means indent level 1.
                        if (!int.TryParse(v, out want) || want < 1) want = 1;
                        return lvl == want;
                    }
                case "cell_orientation": {
                        int o = GradeKit.Int(GradeKit.G(rng, "Orientation"), int.MinValue);
                        x.See("orientation=" + o);
                        // Options cover stacked text, +90 or -90 as an angle or as the
                        // upward/downward constant, or any integer angle such as "45".
                        switch (vk) {
                            case "vertical": return o == GradeKit.XLC.XlVertical;
                            case "90": case "up": return o == 90 || o == -4171 /*xlUpward*/;
                            case "_90": case "down": return o == -90 || o == -4170 /*xlDownward*/;
                            default:
                                int deg;
                                return int.TryParse(v, out deg) && o == deg;
                        }
                    }
                case "cell_merge_across":
                case "merge_cells":
                    // The range must be exactly one merged area, neither part of a larger one nor
                    // several.
                    return MergedAsOne(x, rng);
                case "merge_center":
                    // Alignment is read from the first cell, which holds the merged area's
                    // content.
                    return MergedAsOne(x, rng) && GradeKit.Int(GradeKit.G(GradeKit.I(GradeKit.G(rng, "Cells"), 1), "HorizontalAlignment"), 0) == GradeKit.XLC.XlCenter;
                case "merge_across": {
                        // Each row of the range must be merged into one area of its own.
                        int rows = GradeKit.Int(GradeKit.P(rng, "Rows", "Count"), 0);
                        // Each row of A1:C3 must itself be a merged area (A1:C1, A2:C2, A3:C3), so
                        // merging all of A1:C3 as one block fails.
                        if (rows < 1) return false;
                        for (int r = 1; r <= rows; r++)
                            if (!MergedAsOne(x, GradeKit.I(GradeKit.G(rng, "Rows"), r))) return false;
                        return true;
                    }
                case "unmerge": {
                        object m = GradeKit.G(rng, "MergeCells");
                        x.See("mergeCells=" + GradeKit.Str(m));
                        // Any value other than bool false fails, so a range that is only partly
                        // unmerged fails too.
                        return m is bool && !(bool)m;
                    }
            }
            // Reached only by a check_type that neither switch knows.
            x.See("UNKNOWN check_type");
            return false;
        }

        /// <summary>
        /// Blank or null addresses return null without touching Excel, and every caller treats null
        /// as a failed check.
        /// </summary>
        private static object Rng(Ctx x, string addr) {
            if (string.IsNullOrWhiteSpace(addr)) return null;
            return GradeKit.C(x.Ws, "Range", addr.Trim());
        }

        /// <summary>
        /// Applies ok to cells in Cells order and stops at the first failure or null cell. An empty
        /// range returns false, so no check passes with nothing to look at, and only the first 5000
        /// cells are visited.
        /// </summary>
        private static bool EachCell(object r, Func<object, bool> ok) {
            object cells = GradeKit.G(r, "Cells");
            int n = GradeKit.Int(GradeKit.G(cells, "Count"), 0);
            if (n <= 0) return false;
            n = Math.Min(n, 5000);                                // COM round trip budget
            for (int i = 1; i <= n; i++) {
                object c = GradeKit.I(cells, i);
                if (c == null || !ok(c)) return false;
            }
            return true;
        }

        /// <summary>
        /// Tries ok on each worksheet in turn and returns true at the first match; a workbook with
        /// no worksheets returns false.
        /// </summary>
        private static bool AnySheet(Ctx x, Func<object, bool> ok) {
            object ws = GradeKit.G(x.Wb, "Worksheets");
            int n = GradeKit.Int(GradeKit.G(ws, "Count"), 0);
            for (int i = 1; i <= n; i++) if (ok(GradeKit.I(ws, i))) return true;
            return false;
        }

        /// <summary>
        /// Returns true at the first chart, embedded or chart sheet, that satisfies ok.
        /// </summary>
        private static bool AnyChart(Ctx x, Func<object, bool> ok) {
            foreach (object ch in Charts(x)) if (ok(ch)) return true;
            return false;
        }

        /// <summary>
        /// Notes the raw Font property text before Tri gives the verdict.
        /// </summary>
        private static bool FontTri(Ctx x, object r, string prop) {
            object t = GradeKit.P(r, "Font", prop);
            x.See(prop + "=" + GradeKit.Str(t));
            return GradeKit.Tri(t);
        }

        /// <summary>
        /// Unrecognised style names expect the single underline.
        /// </summary>
        private static bool UnderlineIs(Ctx x, object r, string want) {
            int u = GradeKit.Int(GradeKit.P(r, "Font", "Underline"), 0);
            x.See("underline=" + u);
            switch (want) {
                case "double": return u == GradeKit.XLC.XlUnderlineDouble;
                case "single_accounting": return u == GradeKit.XLC.XlUnderlineStyleSingleAccounting;
                case "double_accounting": return u == GradeKit.XLC.XlUnderlineStyleDoubleAccounting;
                default: return u == GradeKit.XLC.XlUnderlineSingle;
            }
        }

        /// <summary>
        /// Adds a leading "=" when it is missing, removes all whitespace and upper-cases the rest,
        /// so spacing and case never affect cell_formula_exact; text inside quoted strings is
        /// changed the same way.
        /// </summary>
        private static string NormFormula(string f) {
            f = (f ?? "").Trim();
            if (!f.StartsWith("=")) f = "=" + f;
            return Regex.Replace(f, @"\s+", "").ToUpperInvariant();
        }

        /// <summary>
        /// Drops everything up to the last "!" and removes "$", "=" and spaces before upper-casing,
        /// so "='Sheet 1'!$B$2:$B$9" equals "b2:b9"; the sheet part of an address is ignored.
        /// </summary>
        private static bool SameRef(string a, string b) {
            Func<string, string> norm = s => {
                s = (s ?? "").Trim();
                int bang = s.LastIndexOf('!');
                if (bang >= 0) s = s.Substring(bang + 1);
                return s.Replace("$", "").Replace("=", "").Replace(" ", "").ToUpperInvariant();
            };
            return norm(a) == norm(b);
        }

    }
}
