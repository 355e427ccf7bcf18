/*
 * Helper routines behind CheckCore's named checks: each reads a group of Excel properties, reduces
 * them to a verdict and records what it saw on the Ctx note. Page tests read PageSetup or the
 * active window, chart tests walk the list from Charts through AnyChart, and border tests turn
 * each edge into a kind word through EdgeKind before presets are matched. Number formats pass
 * through StripLiterals and NoSymbol before Decimals and Classify inspect them. Conditional-format
 * and validation tests split value1 on colons into a kind and its operands, which SameVal
 * compares.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ObdeLor.OfficeTrainer {
    internal static partial class ExcelDynamicGrader {
        /// <summary>
        /// Needs frozen panes on the active window, then matches value1: blank or "any" passes,
        /// "top_row" needs a split after row 1 only, "first_column" after column 1 only. Any other
        /// value1 is the top-left unfrozen cell: "C3" gives column 3 and row 3, needing SplitRow 2
        /// and SplitColumn 2; "AB10" gives column 1*26+2=28, needing SplitRow 9 and SplitColumn 27.
        /// </summary>
        private static bool FreezeIs(Ctx x, string vk, string v) {
            object win = GradeKit.G(x.App, "ActiveWindow");
            if (!GradeKit.Tri(GradeKit.G(win, "FreezePanes"))) return false;
            int split = GradeKit.Int(GradeKit.G(win, "SplitRow"), 0);
            int scol = GradeKit.Int(GradeKit.G(win, "SplitColumn"), 0);
            x.See("splitRow=" + split + " splitCol=" + scol);
            switch (vk) {
                case "": case "any": return true;
                case "top_row": return split == 1 && scol == 0;
                case "first_column": return split == 0 && scol == 1;
                default:
                    // Only one or two column letters followed by a row number are accepted; other
                    // text fails.
                    Match m = Regex.Match(v.Trim().ToUpperInvariant(), @"^([A-Z]{1,2})(\d+)$");
                    if (!m.Success) return false;
                    int col = 0;
                    foreach (char ch in m.Groups[1].Value) col = col * 26 + (ch - 'A' + 1);
                    return split == int.Parse(m.Groups[2].Value) - 1 && scol == col - 1;
            }
        }

        /// <summary>
        /// Compares all four margins in points with a 2-point tolerance. The presets are inches
        /// times 72: normal is 0.7 in (50.4) left and right with 0.75 in (54) top and bottom, wide
        /// is 1 in (72) all round, narrow is 0.25 in (18) on the sides with 54 top and bottom. A
        /// numeric value1 is inches for all four, so "0.5" needs 36 points on every side.
        /// </summary>
        private static bool SheetMarginIs(Ctx x, string vk, string v) {
            object ps = GradeKit.G(x.Ws, "PageSetup");
            double l = GradeKit.N(GradeKit.G(ps, "LeftMargin"), double.NaN);
            double r = GradeKit.N(GradeKit.G(ps, "RightMargin"), double.NaN);
            double t = GradeKit.N(GradeKit.G(ps, "TopMargin"), double.NaN);
            double b = GradeKit.N(GradeKit.G(ps, "BottomMargin"), double.NaN);
            x.See("margins L" + l + " R" + r + " T" + t + " B" + b);
            Func<double, double, bool> near = (a, w) => GradeKit.Near(a, w, 2.0);
            double want;
            switch (vk) {
                case "normal": return near(l, 50.4) && near(r, 50.4) && near(t, 54) && near(b, 54);
                case "wide": return near(l, 72) && near(r, 72) && near(t, 72) && near(b, 72);
                case "narrow": return near(l, 18) && near(r, 18) && near(t, 54) && near(b, 54);
                default:
                    want = GradeKit.ParseD(v, double.NaN);
                    if (double.IsNaN(want)) return false;
                    want *= 72;                       // inches -> points
                    return near(l, want) && near(r, want) && near(t, want) && near(b, want);
            }
        }

        /// <summary>
        /// Fit-to-page mode shows as PageSetup.Zoom being bool false; a numeric zoom or true fails
        /// at once. "one_page" needs 1 by 1, "columns" one page wide but not one tall, "rows" the
        /// reverse, and any other option accepts whatever fit values are set.
        /// </summary>
        private static bool FitToPageIs(Ctx x, string vk) {
            object ps = GradeKit.G(x.Ws, "PageSetup");
            object zoom = GradeKit.G(ps, "Zoom");
            if (!(zoom is bool) || (bool)zoom) { x.See("zoom=" + GradeKit.Str(zoom)); return false; }
            int wide = GradeKit.Int(GradeKit.G(ps, "FitToPagesWide"), 0);
            int tall = GradeKit.Int(GradeKit.G(ps, "FitToPagesTall"), 0);
            x.See("fitWide=" + wide + " fitTall=" + tall);
            switch (vk) {
                case "one_page": return wide == 1 && tall == 1;
                case "columns": return wide == 1 && tall != 1;
                case "rows": return tall == 1 && wide != 1;
                default: return true;
            }
        }

        /// <summary>
        /// Reads an optional header/footer prefix and side, collects the matching PageSetup slots
        /// and searches their joined text. "footer:right:Page &amp;P" reads only RightFooter and
        /// looks for "Page &amp;P"; "Total: 5" has no recognised prefix, so its pieces are joined
        /// back to "Total: 5" and all six slots are searched.
        /// </summary>
        private static bool HeaderFooterIs(Ctx x, string v) {
            object ps = GradeKit.G(x.Ws, "PageSetup");
            // accepts "header:left: text" | "footer:right:Page &P of &N" | plain text (anywhere)
            string which = "", side = "";
            string rest = v;
            // At most three pieces, so colons inside the text stay in the last piece.
            string[] bits = v.Split(new[] { ':' }, 3);
            int i = 0;
            if (bits.Length > 1) {
                if (bits[0].Equals("header", StringComparison.OrdinalIgnoreCase) || bits[0].Equals("footer", StringComparison.OrdinalIgnoreCase)) {
                    which = bits[0].ToLowerInvariant(); i = 1;
                }
            }
            // A side is taken only when text follows it, so "header:left" searches every header
            // slot for "left".
            if (bits.Length > i + 1 && Regex.IsMatch(bits[i], @"^(left|center|right)$", RegexOptions.IgnoreCase)) {
                side = bits[i].ToLowerInvariant(); i++;
            }
            rest = string.Join(":", bits, i, bits.Length - i);

            var hits = new List<string>();
            foreach (string w in new[] { "header", "footer" }) {
                if (which != "" && which != w) continue;
                foreach (string s in new[] { "left", "center", "right" }) {
                    if (side != "" && side != s) continue;
                    // Builds names such as LeftHeader or CenterFooter from the side and section.
                    string prop = char.ToUpper(s[0]) + s.Substring(1) + char.ToUpper(w[0]) + w.Substring(1);
                    hits.Add(GradeKit.Str(GradeKit.G(ps, prop)));
                }
            }
            string blob = string.Join(" ", hits.ToArray());
            x.See("headerFooter='" + blob + "'");
            // With no text to find, any selected slot that is not blank passes.
            if (rest.Trim() == "") return blob.Trim().Length > 0;
            return blob.IndexOf(rest.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Lists the graded sheet's embedded charts, then every chart sheet in the workbook,
        /// skipping nulls; embedded charts on other worksheets are not included.
        /// </summary>
        private static List<object> Charts(Ctx x) {
            var list = new List<object>();
            object chartObjects = GradeKit.C(x.Ws, "ChartObjects");
            int n = GradeKit.Int(GradeKit.G(chartObjects, "Count"), 0);
            for (int i = 1; i <= n; i++) {
                object ch = GradeKit.G(GradeKit.I(chartObjects, i), "Chart");
                if (ch != null) list.Add(ch);
            }
            object chartSheets = GradeKit.G(x.Wb, "Charts");          // moved to its own sheet
            n = GradeKit.Int(GradeKit.G(chartSheets, "Count"), 0);
            for (int i = 1; i <= n; i++) {
                object ch = GradeKit.I(chartSheets, i);
                if (ch != null) list.Add(ch);
            }
            return list;
        }

        /// <summary>
        /// Passes when any chart's ChartType is in the CHART array for value1; blank or "any"
        /// accepts any chart but still needs one, and unknown keys fail.
        /// </summary>
        private static bool ChartTypeIs(Ctx x, string vk) {
            return AnyChart(x, ch => {
                int t = GradeKit.Int(GradeKit.G(ch, "ChartType"), 0);
                x.See("chartType=" + t);
                if (vk == "" || vk == "any") return true;
                int[] ok;
                return CHART.TryGetValue(vk, out ok) && Array.IndexOf(ok, t) >= 0;
            });
        }

        /// <summary>
        /// A blank or unknown option only needs a legend, "none" needs there to be none, and the
        /// named positions compare Legend.Position.
        /// </summary>
        private static bool ChartLegendIs(Ctx x, string vk) {
            return AnyChart(x, ch => {
                bool has = GradeKit.Tri(GradeKit.G(ch, "HasLegend"));
                int pos = GradeKit.Int(GradeKit.P(ch, "Legend", "Position"), 0);
                x.See("legend=" + has + " pos=" + pos);
                switch (vk) {
                    case "none": return !has;
                    case "bottom": return has && pos == GradeKit.XLC.XlLegendPositionBottom;
                    case "top": return has && pos == GradeKit.XLC.XlLegendPositionTop;
                    case "left": return has && pos == GradeKit.XLC.XlLegendPositionLeft;
                    case "right": return has && pos == GradeKit.XLC.XlLegendPositionRight;
                    case "corner": return has && pos == GradeKit.XLC.XlLegendPositionCorner;
                    default: return has;
                }
            });
        }

        /// <summary>
        /// A workbook with no names fails and a blank value1 passes on any name. value1 is "Name"
        /// or "Name=Ref": "Total=Sheet1!$B$10" needs a name Total whose RefersTo "=Sheet1!$B$10"
        /// matches under SameRef. A sheet-scoped name such as "Sheet1!Total" loses its prefix
        /// before comparison.
        /// </summary>
        private static bool NamedRangeIs(Ctx x, string v) {
            object names = GradeKit.G(x.Wb, "Names");
            int n = GradeKit.Int(GradeKit.G(names, "Count"), 0);
            if (n == 0) return false;
            if (v == "") return true;
            string nm = v, want = "";
            int eq = v.IndexOf('=');
            // Splits at the first "="; requiring eq > 0 keeps a leading "=" from producing an
            // empty name.
            if (eq > 0) { nm = v.Substring(0, eq).Trim(); want = v.Substring(eq + 1).Trim(); }
            for (int i = 1; i <= n; i++) {
                object nobj = GradeKit.I(names, i);
                string got = GradeKit.Str(GradeKit.G(nobj, "Name"));
                int bang = got.LastIndexOf('!');
                if (bang >= 0) got = got.Substring(bang + 1);
                string refers = GradeKit.Str(GradeKit.G(nobj, "RefersTo"));
                x.See("name " + got + " -> " + refers);
                if (!string.Equals(got, nm, StringComparison.OrdinalIgnoreCase)) continue;
                if (want == "" || SameRef(refers, want)) return true;
            }
            return false;
        }

        /// <summary>
        /// Walks cells in Cells order, skipping blanks, and fails at the first neighbouring pair
        /// that is out of order; equal neighbours are allowed. The verdict comes from ok rather
        /// than from EachCell's return, so stopping on a bad pair can be told apart from reaching
        /// the end.
        /// </summary>
        private static bool SortedIs(Ctx x, string addr, bool desc) {
            object rng = Rng(x, addr);
            if (rng == null) return false;
            object prev = null;
            bool ok = true;
            EachCell(rng, c => {
                object val = GradeKit.G(c, "Value2");
                // A blank cell leaves prev unchanged, so the comparison jumps the gap.
                if (GradeKit.IsNull(val)) return true;
                if (prev != null) {
                    int cmp;
                    double dp = GradeKit.N(prev, double.NaN), dc = GradeKit.N(val, double.NaN);
                    // Two non-string numbers compare numerically; anything else compares as text
                    // under the invariant culture, ignoring case, so 9 followed by "apple"
                    // compares "9" with "apple".
                    if (!double.IsNaN(dp) && !double.IsNaN(dc) && !(prev is string) && !(val is string))
                        cmp = dp.CompareTo(dc);
                    else
                        cmp = string.Compare(GradeKit.Str(prev), GradeKit.Str(val), CultureInfo.InvariantCulture, CompareOptions.IgnoreCase);
                    if (desc ? cmp < 0 : cmp > 0) { x.See("order toota: " + GradeKit.Str(prev) + " / " + GradeKit.Str(val)); ok = false; return false; }
                }
                prev = val; return true;
            });
            return ok;
        }

        /// <summary>
        /// Passes if any table on any worksheet has the style; a blank value1 accepts the first
        /// table found. The four comparisons let either side carry or omit a "tablestyle" prefix
        /// after Squash.
        /// </summary>
        private static bool TableFormatIs(Ctx x, string v) {
            return AnySheet(x, sh => {
                object lo = GradeKit.G(sh, "ListObjects");
                int n = GradeKit.Int(GradeKit.G(lo, "Count"), 0);
                for (int i = 1; i <= n; i++) {
                    object style = GradeKit.G(GradeKit.I(lo, i), "TableStyle");
                    string got = style is string ? (string)style : GradeKit.Str(GradeKit.G(style, "Name"));
                    x.See("tableStyle='" + got + "'");
                    if (v == "") return true;
                    string a = GradeKit.Squash(got), b = GradeKit.Squash(v);
                    if (a == b || a == "tablestyle" + b || a == b.Replace("tablestyle", "") || "tablestyle" + a == b) return true;
                }
                return false;
            });
        }

        /// <summary>
        /// Compares the current size with what AutoFit produces, so the reading must come before
        /// AutoFit runs. At tol 0.3 a column of width 12.1 whose fitted width is 12.3 passes, while
        /// 11.5 fails; a null row or column fails.
        /// </summary>
        private static bool AutoFitIs(Ctx x, object rc, string prop, double tol) {
            if (rc == null) return false;
            double before = GradeKit.N(GradeKit.G(rc, prop), double.NaN);
            GradeKit.C(rc, "AutoFit");
            double after = GradeKit.N(GradeKit.G(rc, prop), double.NaN);
            GradeKit.S(rc, prop, before);                    // be polite: put the size back
            x.See(prop + " before=" + before + " autofit=" + after);
            // A range that is already exactly fitted is a pass as well: the trainee did the work.
            return GradeKit.Near(before, after, tol);
        }

        /// <summary>
        /// Blank or "any" accepts a real pattern, meaning neither none, solid nor 0; otherwise the
        /// PAT code for value1 must match exactly, and unknown names fail.
        /// </summary>
        private static bool FillPatternIs(Ctx x, object r, string vk) {
            int pat = GradeKit.Int(GradeKit.P(r, "Interior", "Pattern"), 0);
            x.See("pattern=" + pat);
            if (vk == "" || vk == "any") return pat != GradeKit.XLC.XlPatternNone && pat != GradeKit.XLC.XlSolid && pat != 0;
            int want;
            return PAT.TryGetValue(vk, out want) && pat == want;
        }

        /// <summary>
        /// Reduces one border edge to a word: none, double, thin, thick (medium weight included),
        /// hair, mixed, or other for dashed, dotted and unlisted continuous weights.
        /// </summary>
        private static string EdgeKind(object r, int id) {
            object edge = GradeKit.I(GradeKit.G(r, "Borders"), id);
            object ls = GradeKit.G(edge, "LineStyle");
            if (GradeKit.IsNull(ls)) return "mixed";               // differs across the range: treat as ambiguous
            int style = GradeKit.Int(ls, 0);
            int weight = GradeKit.Int(GradeKit.G(edge, "Weight"), 0);
            // A LineStyle of 0 is treated like xlLineStyleNone.
            if (style == GradeKit.XLC.XlLineStyleNone || style == 0) return "none";
            if (style == GradeKit.XLC.XlDouble) return "double";
            if (style == GradeKit.XLC.XlContinuous) {
                if (weight == GradeKit.XLC.XlThin) return "thin";
                if (weight == GradeKit.XLC.XlThick || weight == GradeKit.XLC.XlMedium) return "thick";
                if (weight == GradeKit.XLC.XlHairline) return "hair";
            }
            return "other";
        }

        /// <summary>
        /// Inside edges are read only when the range spans more than one column or row; otherwise
        /// they are "n/a", which every inside test accepts, so for a single cell "all" and
        /// "outside" both reduce to four thin outer edges. line rejects none and mixed; none
        /// accepts none or n/a; hair accepts thin or n/a; any accepts n/a or any line.
        /// </summary>
        private static bool BorderPresetIs(Ctx x, object r, string preset) {
            int rows = GradeKit.Int(GradeKit.P(r, "Rows", "Count"), 1);
            int cols = GradeKit.Int(GradeKit.P(r, "Columns", "Count"), 1);
            string L = EdgeKind(r, GradeKit.XLC.XlEdgeLeft), T = EdgeKind(r, GradeKit.XLC.XlEdgeTop);
            string B = EdgeKind(r, GradeKit.XLC.XlEdgeBottom), R = EdgeKind(r, GradeKit.XLC.XlEdgeRight);
            string IV = cols > 1 ? EdgeKind(r, GradeKit.XLC.XlInsideVertical) : "n/a";
            string IH = rows > 1 ? EdgeKind(r, GradeKit.XLC.XlInsideHorizontal) : "n/a";
            x.See("edges L=" + L + " T=" + T + " B=" + B + " R=" + R + " IV=" + IV + " IH=" + IH);
            Func<string, bool> line = k => k != "none" && k != "mixed";
            Func<string, bool> none = k => k == "n/a" || k == "none";
            Func<string, bool> hair = k => k == "n/a" || k == "thin";
            Func<string, bool> any = k => k == "n/a" || line(k);

            switch (preset) {
                // Single-edge presets need a thin line on that edge and ignore the others.
                case "bottom": return B == "thin";
                case "top": return T == "thin";
                case "left": return L == "thin";
                case "right": return R == "thin";
                case "none": return L == "none" && T == "none" && B == "none" && R == "none" && none(IV) && none(IH);
                // "all" needs thin outer edges plus thin inside lines; "outside", next, needs thin
                // outer edges with no inside lines.
                case "all": return L == "thin" && T == "thin" && B == "thin" && R == "thin" && hair(IV) && hair(IH);
                case "outside": return L == "thin" && T == "thin" && B == "thin" && R == "thin" && none(IV) && none(IH);
                case "thick_box": return L == "thick" && T == "thick" && B == "thick" && R == "thick";
                case "bottom_double": return B == "double";
                case "thick_bottom": return B == "thick";
                case "top_bottom": return T == "thin" && B == "thin";
                case "top_thick_bottom": return T == "thin" && B == "thick";
                case "top_double_bottom": return T == "thin" && B == "double";
                // The _any presets accept any line style or weight, but a mixed edge fails.
                case "outside_any": return line(L) && line(T) && line(B) && line(R);
                case "all_any": return line(L) && line(T) && line(B) && line(R) && any(IV) && any(IH);
            }
            // Unknown preset names fail.
            return false;
        }

        /// <summary>
        /// Judges only outer edges that carry a line: each must have the wanted style, and at least
        /// one must exist. "thick" accepts medium or thick weights while "medium" accepts only
        /// medium; other names go through XLLS, e.g. "dashed", and an unknown name fails at the
        /// first drawn edge.
        /// </summary>
        private static bool BorderStyleIs(Ctx x, object r, string want) {
            int used = 0;
            foreach (int id in new[] { GradeKit.XLC.XlEdgeLeft, GradeKit.XLC.XlEdgeTop, GradeKit.XLC.XlEdgeBottom, GradeKit.XLC.XlEdgeRight }) {
                object edge = GradeKit.I(GradeKit.G(r, "Borders"), id);
                int ls = GradeKit.Int(GradeKit.G(edge, "LineStyle"), GradeKit.XLC.XlLineStyleNone);
                int weight = GradeKit.Int(GradeKit.G(edge, "Weight"), 0);
                if (ls == GradeKit.XLC.XlLineStyleNone || ls == 0) continue;
                used++;
                bool ok;
                switch (want) {
                    case "thin": ok = ls == GradeKit.XLC.XlContinuous && weight == GradeKit.XLC.XlThin; break;
                    case "medium": ok = ls == GradeKit.XLC.XlContinuous && weight == GradeKit.XLC.XlMedium; break;
                    case "thick": ok = ls == GradeKit.XLC.XlContinuous && (weight == GradeKit.XLC.XlThick || weight == GradeKit.XLC.XlMedium); break;
                    case "hair": ok = ls == GradeKit.XLC.XlContinuous && weight == GradeKit.XLC.XlHairline; break;
                    default:
                        int style;
                        ok = XLLS.TryGetValue(want, out style) && ls == style;
                        break;
                }
                x.See("edge" + id + " ls=" + ls + " w=" + weight);
                if (!ok) return false;
            }
            return used > 0;
        }

        /// <summary>
        /// Every outer edge carrying a line must have the wanted colour and at least one such edge
        /// must exist; edges without a line are skipped, not judged.
        /// </summary>
        private static bool BorderColorIs(Ctx x, object r, string want) {
            int used = 0;
            foreach (int id in new[] { GradeKit.XLC.XlEdgeLeft, GradeKit.XLC.XlEdgeTop, GradeKit.XLC.XlEdgeBottom, GradeKit.XLC.XlEdgeRight }) {
                object edge = GradeKit.I(GradeKit.G(r, "Borders"), id);
                int ls = GradeKit.Int(GradeKit.G(edge, "LineStyle"), GradeKit.XLC.XlLineStyleNone);
                if (ls == GradeKit.XLC.XlLineStyleNone || ls == 0) continue;
                used++;
                GradeKit.Clr c = GradeKit.ExcelColor(edge, false);
                // None is cleared so the edge's colour value is what ColorIs compares.
                c.None = false;
                x.See("edge" + id + " color=" + c);
                if (!GradeKit.ColorIs(c, want, false)) return false;
            }
            return used > 0;
        }

        /// <summary>
        /// Removes what is text rather than number layout: quoted literals, bracket blocks other
        /// than [$...], backslash escapes and underscore padding. A format of 0.00 followed by a
        /// quoted kg becomes "0.00", "[Red]0%" becomes "0%", and "_($* #,##0_)" becomes "$* #,##0".
        /// </summary>
        private static string StripLiterals(string nf) {
            nf = Regex.Replace(nf ?? "", "\"[^\"]*\"", "");        // quoted literals: "kg", "0.00" (incl. trailing text)
            // A [$...] symbol directive is data, not decoration; every other [..] block is a color, a condition or an elapsed timer.
            nf = Regex.Replace(nf, @"\[[^\]]*\]", m => m.Value.StartsWith("[$") ? m.Value : "");
            nf = Regex.Replace(nf, @"\\.", "");                   // escaped chars
            nf = Regex.Replace(nf, @"_.", "");                    // underscore-space padding
            return nf;
        }

        /// <summary>
        /// Signs are looked for after stripping, so a quoted or escaped sign does not count while a
        /// kept [$...] directive does; "Rs" is searched in the raw format, quoted text included.
        /// </summary>
        private static bool HasCurrency(string nf) {
            return StripLiterals(nf).IndexOfAny(new[] { '₹', '$', '€', '£', '¥' }) >= 0 || nf.IndexOf("Rs", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// In a .NET replacement "$$" writes one literal "$", so "[$€-2] #,##0" becomes "$ #,##0".
        /// </summary>
        private static string NoSymbol(string s) {
            // isolate a trailing/implicit [$...] symbol then mask it so it cannot fake #/0
            return Regex.Replace(s ?? "", @"\[\$[^\]]*\]", "$$");
        }

        /// <summary>
        /// Counts the 0 and # placeholders right after the first "." of the positive section, once
        /// literals and symbols are removed: "#,##0.00" gives 2, "0.0%" gives 1, and "0" gives 0.
        /// </summary>
        private static int Decimals(string nf) {
            string a = NoSymbol(StripLiterals((nf ?? "").Split(';')[0]));
            int dot = a.IndexOf('.');
            if (dot < 0) return 0;
            int n = 0;
            for (int i = dot + 1; i < a.Length && (a[i] == '0' || a[i] == '#'); i++) n++;
            return n;
        }

        /// <summary>
        /// Sorts a number format into one class; tests run in a fixed order and the first hit wins.
        /// Examples: "0.00E+00" is scientific, "# ?/?" fraction, "0.0%" percent, "dd-mmm-yy"
        /// short_date, "dddd, mmmm dd, yyyy" long_date, "h:mm" time, "_($* #,##0.00_)" accounting,
        /// "$#,##0.00" currency and "0.00" number.
        /// </summary>
        private static string Classify(string nf, string styleName) {
            if (nf == "General" || nf == "") return "general";
            if (nf == "@") return "text";
            string raw = (nf ?? "").Split(';')[0];                 // first (positive) section
            // NoSymbol turns a [$...] directive into a lone "$", so letters inside it cannot pass
            // for date or time tokens.
            string a = NoSymbol(StripLiterals(raw));
            string low = a.ToLowerInvariant();

            if (low.Contains("e+") || low.Contains("e-")) return "scientific";
            if (low.Contains("?/") || low.Contains("#/")) return "fraction";
            if (a.Contains("%")) return "percent";
            bool dateTok = Regex.IsMatch(low, "[dy]") || low.Contains("mmm");
            bool timeTok = Regex.IsMatch(low, "[hs]") || low.Contains("am/pm");
            if (dateTok) return low.Contains("mmmm") || low.Contains("dddd") ? "long_date" : "short_date";
            if (timeTok) return "time";

            bool curr = HasCurrency(nf);
            bool star = a.Contains("*");
            // A cell styled Comma counts as comma whatever its format string shows.
            if (GradeKit.Squash(styleName) == "comma") return "comma";   // built-in Comma (#,##0.00) / Comma [0]
            if (star && curr) return "accounting";
            if (star && !curr) return "comma";
            if (curr) return "currency";
            return "number";
        }

        /// <summary>
        /// Classifies every cell's format and, when value1 is a semantic name, compares the class;
        /// any other value1 is a symbol or fragment that SymbolIn looks for in NumberFormat and
        /// NumberFormatLocal. "percent" accepts any decimals, "date" either date class, and the
        /// _0dp and _2dp names also fix Decimals.
        /// </summary>
        private static bool NumberFormatIs(Ctx x, object r, string want) {
            string w = GradeKit.Key(want);
            var semantic = new[] { "general", "number", "number_0dp", "number_2dp", "comma", "currency", "accounting",
                                   "percent", "percent_0dp", "percent_2dp", "short_date", "long_date", "date", "time", "fraction", "scientific", "text" };
            bool isSemantic = Array.IndexOf(semantic, w) >= 0;
            return EachCell(r, c => {
                string nf = GradeKit.Str(GradeKit.G(c, "NumberFormat"));
                string nfl = GradeKit.Str(GradeKit.G(c, "NumberFormatLocal"));
                object st = GradeKit.G(c, "Style");
                string styleName = st is string ? (string)st : GradeKit.Str(GradeKit.G(st, "Name"));
                string got = Classify(nf, styleName);
                int dec = Decimals(nf);
                x.See("nf='" + nf + "' nfl='" + nfl + "' style=" + styleName + " class=" + got + " dec=" + dec);
                if (!isSemantic) return SymbolIn(nf, nfl, want);
                switch (w) {
                    case "number": return got == "number" && dec == 2;            // plain number = 2dp by house rule
                    case "number_0dp": return got == "number" && dec == 0;
                    case "number_2dp": return got == "number" && dec == 2;
                    case "percent": return got == "percent";
                    case "percent_0dp": return got == "percent" && dec == 0;
                    case "percent_2dp": return got == "percent" && dec == 2;
                    case "date": return got == "short_date" || got == "long_date";
                    default: return got == w;
                }
            });
        }

        /// <summary>
        /// A case-insensitive substring search in either format string; a blank wanted symbol
        /// fails.
        /// </summary>
        private static bool SymbolIn(string nf, string nfl, string want) {
            string w = (want ?? "").Trim();
            if (w == "") return false;
            // ₹ also accepts Rs; every other symbol needs a plain match.
            if ((nf ?? "").IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            if ((nfl ?? "").IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            if (w == "₹")
                return (nf ?? "").IndexOf("Rs", StringComparison.OrdinalIgnoreCase) >= 0
                    || (nfl ?? "").IndexOf("Rs", StringComparison.OrdinalIgnoreCase) >= 0;
            return false;
        }

        /// <summary>
        /// The range must report merged cells and its address must equal its first cell's merge
        /// area. A1:C1 merged as one passes; if A1:D1 is merged, checking A1:C1 fails because the
        /// merge area is $A$1:$D$1.
        /// </summary>
        private static bool MergedAsOne(Ctx x, object r) {
            if (r == null) return false;
            if (!GradeKit.Tri(GradeKit.G(r, "MergeCells"))) { x.See("mergeCells=false"); return false; }
            string addr = GradeKit.Str(GradeKit.G(r, "Address"));
            string area = GradeKit.Str(GradeKit.G(GradeKit.G(GradeKit.I(GradeKit.G(r, "Cells"), 1), "MergeArea"), "Address"));
            x.See("range=" + addr + " mergeArea=" + area);
            return addr != "" && addr == area;
        }

        /// <summary>
        /// value1 is kind[:p1[:p2]], e.g. "greater:50", "between:10:20", "text:Done" or
        /// "top_percent:10". Each rule on the range is tried in turn, and one that matches and
        /// covers the whole checked range passes. Cell-value kinds need Type xlCellValue, the right
        /// operator and operands equal under SameVal.
        /// </summary>
        private static bool CfRuleIs(Ctx x, object r, string v) {
            object fcs = GradeKit.G(r, "FormatConditions");
            int n = GradeKit.Int(GradeKit.G(fcs, "Count"), 0);
            if (n == 0) return false;
            string[] parts = v.Split(':');
            string want = GradeKit.Key(parts[0]);
            string p1 = parts.Length > 1 ? parts[1].Trim() : "";
            string p2 = parts.Length > 2 ? parts[2].Trim() : "";
            for (int i = 1; i <= n; i++) {
                object fc = GradeKit.I(fcs, i);
                int t = GradeKit.Int(GradeKit.G(fc, "Type"), 0);
                int op = GradeKit.Int(GradeKit.G(fc, "Operator"), 0);
                string f1 = GradeKit.Str(GradeKit.G(fc, "Formula1"));
                string f2 = GradeKit.Str(GradeKit.G(fc, "Formula2"));
                x.See("cf" + i + " type=" + t + " op=" + op + " f1=" + f1 + " f2=" + f2);
                bool isCell = t == GradeKit.XLC.XlCellValue;
                bool ok;
                switch (want) {
                    case "any": case "": ok = true; break;
                    case "greater": ok = isCell && op == GradeKit.XLC.XlGreater && SameVal(f1, p1); break;
                    case "less": ok = isCell && op == GradeKit.XLC.XlLess && SameVal(f1, p1); break;
                    case "between": ok = isCell && op == GradeKit.XLC.XlBetween && SameVal(f1, p1) && SameVal(f2, p2); break;
                    case "not_between": ok = isCell && op == GradeKit.XLC.XlNotBetween && SameVal(f1, p1) && SameVal(f2, p2); break;
                    case "equal": ok = isCell && op == GradeKit.XLC.XlEqual && SameVal(f1, p1); break;
                    case "not_equal": ok = isCell && op == GradeKit.XLC.XlNotEqual && SameVal(f1, p1); break;
                    case "greater_equal": ok = isCell && op == GradeKit.XLC.XlGreaterEqual && SameVal(f1, p1); break;
                    case "less_equal": ok = isCell && op == GradeKit.XLC.XlLessEqual && SameVal(f1, p1); break;
                    case "text":
                        string txt = GradeKit.Str(GradeKit.G(fc, "Text"));
                        x.See("cfText='" + txt + "'");
                        // Matches a text rule by its Text, or an expression rule whose formula
                        // contains p1.
                        ok = (t == GradeKit.XLC.XlTextString && string.Equals(txt, p1, StringComparison.OrdinalIgnoreCase))
                             || (t == GradeKit.XLC.XlExpression && f1.IndexOf(p1, StringComparison.OrdinalIgnoreCase) >= 0);
                        break;
                    case "duplicate": ok = t == GradeKit.XLC.XlUniqueValues && GradeKit.Int(GradeKit.G(fc, "DupeUnique"), -1) == GradeKit.XLC.XlDuplicate; break;
                    case "unique": ok = t == GradeKit.XLC.XlUniqueValues && GradeKit.Int(GradeKit.G(fc, "DupeUnique"), -1) == GradeKit.XLC.XlUnique; break;
                    case "top": case "top_percent": case "bottom": case "bottom_percent": {
                            int tb = GradeKit.Int(GradeKit.G(fc, "TopBottom"), -1), rank = GradeKit.Int(GradeKit.G(fc, "Rank"), -1);
                            bool pct = GradeKit.Tri(GradeKit.G(fc, "Percent"));
                            bool wantTop = want.StartsWith("top"), wantPct = want.EndsWith("percent");
                            // Top or bottom comes from the key's prefix and percent from its
                            // suffix; a blank p1 accepts any rank, otherwise Rank must equal it,
                            // so "top:10" needs 10.
                            ok = t == GradeKit.XLC.XlTop10 && (tb == GradeKit.XLC.XlTop10Top) == wantTop && pct == wantPct
                                 && (p1 == "" || rank == GradeKit.Int(p1, -9));
                            break;
                        }
                    case "above_average": ok = t == GradeKit.XLC.XlAboveAverageCondition && GradeKit.Int(GradeKit.G(fc, "AboveBelow"), -1) == GradeKit.XLC.XlAboveAverage; break;
                    case "below_average": ok = t == GradeKit.XLC.XlAboveAverageCondition && GradeKit.Int(GradeKit.G(fc, "AboveBelow"), -1) == GradeKit.XLC.XlBelowAverage; break;
                    case "data_bar": ok = t == GradeKit.XLC.XlDataBar; break;
                    case "color_scale": ok = t == GradeKit.XLC.XlColorScale; break;
                    case "color_scale_2": ok = t == GradeKit.XLC.XlColorScale && GradeKit.Int(GradeKit.P(fc, "ColorScaleCriteria", "Count"), 0) == 2; break;
                    case "color_scale_3": ok = t == GradeKit.XLC.XlColorScale && GradeKit.Int(GradeKit.P(fc, "ColorScaleCriteria", "Count"), 0) == 3; break;
                    case "icon_set": ok = t == GradeKit.XLC.XlIconSets; break;
                    case "blanks": ok = t == GradeKit.XLC.XlBlanksCondition; break;
                    default: ok = false; break;
                }
                if (ok && CoversRange(x, fc, r)) return true;
            }
            return false;
        }

        /// <summary>
        /// Drops a leading "=" and surrounding quotes, then compares within 1e-9 when both sides
        /// parse as numbers, else as text ignoring case: "=50" equals "50", and a quoted Yes
        /// formula equals yes.
        /// </summary>
        private static bool SameVal(string formula, string want) {
            string a = (formula ?? "").Trim();
            if (a.StartsWith("=")) a = a.Substring(1);
            a = a.Trim('"');
            double da = GradeKit.ParseD(a, double.NaN), dw = GradeKit.ParseD(want, double.NaN);
            if (!double.IsNaN(da) && !double.IsNaN(dw)) return Math.Abs(da - dw) < 1e-9;
            return string.Equals(a, (want ?? "").Trim().Trim('"'), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A rule without AppliesTo passes. Otherwise the Intersect of the checked range and
        /// AppliesTo must have the checked range's address, so the rule must cover all of it: for
        /// A1:A10, AppliesTo A1:A20 passes and A1:A5 fails. With no intersection the two addresses
        /// are compared directly.
        /// </summary>
        private static bool CoversRange(Ctx x, object fc, object r) {
            object applies = GradeKit.G(fc, "AppliesTo");
            if (applies == null) return true;
            object inter = GradeKit.C(x.App, "Intersect", r, applies);
            string want = GradeKit.Str(GradeKit.G(r, "Address"));
            string got = GradeKit.Str(GradeKit.G(inter, "Address"));
            x.See("appliesTo=" + GradeKit.Str(GradeKit.G(applies, "Address")));
            return inter != null ? got == want : want == GradeKit.Str(GradeKit.G(applies, "Address"));
        }

        /// <summary>
        /// value1 is type[:operator[:f1[:f2]]] or list[:source]; each part given narrows the check.
        /// "whole:between:1:10" needs whole-number validation between 1 and 10, and "list:Yes,No"
        /// compares the source after Squash or as a reference.
        /// </summary>
        private static bool ValidationIs(Ctx x, object r, string v) {
            object val = GradeKit.G(r, "Validation");
            int t = GradeKit.Int(GradeKit.G(val, "Type"), -1);
            if (t < GradeKit.XLC.XlValidateInputOnly) { x.See("validation nahi"); return false; }
            int op = GradeKit.Int(GradeKit.G(val, "Operator"), 0);
            string f1 = GradeKit.Str(GradeKit.G(val, "Formula1")), f2 = GradeKit.Str(GradeKit.G(val, "Formula2"));
            x.See("validation type=" + t + " op=" + op + " f1=" + f1 + " f2=" + f2);
            string[] parts = v.Split(new[] { ':' }, 4);
            string want = GradeKit.Key(parts[0]);
            // Input-message-only validation does not count here, unlike data_validation_added.
            if (want == "" || want == "any") return t > GradeKit.XLC.XlValidateInputOnly;
            int wantType =
                want == "whole" ? GradeKit.XLC.XlValidateWholeNumber
                : want == "decimal" ? GradeKit.XLC.XlValidateDecimal
                : want == "list" ? GradeKit.XLC.XlValidateList
                : want == "date" ? GradeKit.XLC.XlValidateDate
                : want == "time" ? GradeKit.XLC.XlValidateTime
                : want == "text_length" ? GradeKit.XLC.XlValidateTextLength
                : want == "custom" ? GradeKit.XLC.XlValidateCustom : -1;
            if (t != wantType) return false;
            if (want == "list") {
                if (parts.Length < 2) return true;
                // List sources are rejoined with ":" so a reference like "=Sheet2!$A$1:$A$5"
                // survives the split.
                string src = string.Join(":", parts, 1, parts.Length - 1);
                return GradeKit.Squash(f1) == GradeKit.Squash(src) || SameRef(f1, src);
            }
            if (parts.Length < 2) return true;
            // An unknown operator name becomes -1 through OpCode.
            int wantOp = OpCode(GradeKit.Key(parts[1]));
            if (op != wantOp) return false;
            if (parts.Length > 2 && !SameVal(f1, parts[2])) return false;
            if (parts.Length > 3 && !SameVal(f2, parts[3])) return false;
            return true;
        }

        /// <summary>
        /// Maps the operator names shared by validation checks to Excel operator constants; unknown
        /// names give -1.
        /// </summary>
        private static int OpCode(string k) {
            switch (k) {
                case "between": return GradeKit.XLC.XlBetween;
                case "not_between": return GradeKit.XLC.XlNotBetween;
                case "equal": return GradeKit.XLC.XlEqual;
                case "not_equal": return GradeKit.XLC.XlNotEqual;
                case "greater": return GradeKit.XLC.XlGreater;
                case "less": return GradeKit.XLC.XlLess;
                case "greater_equal": return GradeKit.XLC.XlGreaterEqual;
                case "less_equal": return GradeKit.XLC.XlLessEqual;
                default: return -1;
            }
        }
    }
}
