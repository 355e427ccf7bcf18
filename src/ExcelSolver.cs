using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Self-Test: applies each Excel question spec to the open sheet (late-bound COM), so the
    /// grader can be checked. Every case writes what ExcelDynamicGrader reads for that check.
    /// </summary>
    static class ExcelSolver
    {
        class SolveSkip : Exception { public SolveSkip(string m) : base(m) { } }

        /// <summary>
        /// Checks that need one fixed value: the path starts at App, Wb, Ws or Rng (the spec's
        /// range) and its last name is the property set.
        /// </summary>
        static readonly Dictionary<string, object[]> SETS = new Dictionary<string, object[]>
        {
            { "cell_bold", new object[] { "Rng.Font.Bold", true } },
            { "cell_italic", new object[] { "Rng.Font.Italic", true } },
            { "cell_strike", new object[] { "Rng.Font.Strikethrough", true } },
            { "cell_superscript", new object[] { "Rng.Font.Superscript", true } },
            { "cell_subscript", new object[] { "Rng.Font.Subscript", true } },
            { "cell_underline", new object[] { "Rng.Font.Underline", 2 } },
            { "cell_underline_double", new object[] { "Rng.Font.Underline", -4119 } },
            { "cell_wrap", new object[] { "Rng.WrapText", true } },
            { "cell_shrink", new object[] { "Rng.ShrinkToFit", true } },
            { "cell_unlocked", new object[] { "Rng.Locked", false } },
            { "unmerge", new object[] { "Rng.MergeCells", false } },
            { "gridlines_off", new object[] { "App.ActiveWindow.DisplayGridlines", false } },
            { "headings_off", new object[] { "App.ActiveWindow.DisplayHeadings", false } },
            { "print_gridlines", new object[] { "Ws.PageSetup.PrintGridlines", true } },
        };

        /// <summary>
        /// Checks whose value is a keyword: path, the value for a keyword not listed (null: a
        /// number in the spec, else the question is faulty), then keyword/value pairs. The
        /// defaults are the grader's: an unknown alignment grades as left, paper as A4.
        /// </summary>
        static readonly Dictionary<string, object[]> KW = new Dictionary<string, object[]>
        {
            { "cell_align", new object[] { "Rng.HorizontalAlignment", -4131, "center", -4108, "right", -4152, "fill", 5,
                "justify", -4130, "center_selection", 7, "distributed", -4117, "general", 1 } },
            { "cell_valign", new object[] { "Rng.VerticalAlignment", -4108, "top", -4160, "bottom", -4107,
                "justify", -4130, "distributed", -4117 } },
            { "cell_underline_style", new object[] { "Rng.Font.Underline", 2, "double", -4119,
                "single_accounting", 4, "double_accounting", 5 } },
            { "cell_orientation", new object[] { "Rng.Orientation", null, "vertical", -4166, "90", 90, "up", 90,
                "_90", -90, "down", -90 } },
            { "cell_fill_pattern", new object[] { "Rng.Interior.Pattern", null, "", -4125, "any", -4125,
                "gray75", -4126, "gray50", -4125, "gray25", -4124, "gray12", 17, "gray6", 18,
                "horizontal", -4128, "vertical", -4166, "down", -4121, "up", -4162, "checker", 9,
                "semi_gray75", 10, "light_horizontal", 11, "light_vertical", 12, "light_down", 13,
                "light_up", 14, "grid", 15, "criss_cross", 16 } },
            { "sheet_orientation", new object[] { "Ws.PageSetup.Orientation", 1, "landscape", 2 } },
            { "sheet_paper_size", new object[] { "Ws.PageSetup.PaperSize", 9, "letter", 1, "legal", 5, "a3", 8, "a5", 11 } },
            { "sheet_zoom", new object[] { "App.ActiveWindow.Zoom", null } },
        };

        /// <summary>
        /// Number format codes for the grader's classes. Symbols stay outside quotes, because the
        /// grader drops quoted text before it looks for a currency.
        /// </summary>
        static readonly Dictionary<string, string> NF = new Dictionary<string, string>
        {
            { "general", "General" }, { "number", "0.00" }, { "number_2dp", "0.00" }, { "number_0dp", "0" },
            { "comma", "_(* #,##0.00_);_(* (#,##0.00);_(* \"-\"??_);_(@_)" },
            { "currency", "[$₹-4009] #,##0.00" }, { "accounting", "_([$₹-4009]* #,##0.00_)" },
            { "percent", "0%" }, { "percent_0dp", "0%" }, { "percent_2dp", "0.00%" },
            { "date", "dd-mm-yyyy" }, { "short_date", "dd-mm-yyyy" }, { "long_date", "dd mmmm yyyy" },
            { "time", "h:mm:ss AM/PM" }, { "fraction", "# ?/?" }, { "scientific", "0.00E+00" }, { "text", "@" },
        };

        /// <summary>Line style and weight of a border kind.</summary>
        static readonly Dictionary<string, int[]> LS = new Dictionary<string, int[]>
        {
            { "thin", new[] { 1, 2 } }, { "medium", new[] { 1, -4138 } }, { "thick", new[] { 1, 4 } },
            { "hair", new[] { 1, 1 } }, { "double", new[] { -4119, 4 } }, { "dashed", new[] { -4115, 2 } },
            { "dotted", new[] { -4118, 2 } }, { "dash_dot", new[] { 4, 2 } }, { "dash_dot_dot", new[] { 5, 2 } },
            { "slant_dash_dot", new[] { 13, -4138 } }, { "none", new[] { -4142, 0 } },
        };

        /// <summary>
        /// Border presets as the grader names them: edge letters (Left, Top, Bottom, Right, inside
        /// Vertical and Horizontal), each with ":kind" from LS, thin when none is given.
        /// </summary>
        static readonly Dictionary<string, string> BORDER = new Dictionary<string, string>
        {
            { "bottom", "B" }, { "top", "T" }, { "left", "L" }, { "right", "R" },
            { "none", "L:none T:none B:none R:none V:none H:none" }, { "all", "L T B R V H" },
            { "outside", "L T B R V:none H:none" }, { "thick_box", "L:thick T:thick B:thick R:thick" },
            { "bottom_double", "B:double" }, { "thick_bottom", "B:thick" }, { "top_bottom", "T B" },
            { "top_thick_bottom", "T B:thick" }, { "top_double_bottom", "T B:double" },
            { "outside_any", "L T B R" }, { "all_any", "L T B R V H" },
        };

        /// <summary>Returns null when every spec was applied, else the joined failure messages.</summary>
        public static string Apply(object app, object wb, object ws, ExcelDynamicGrader.ExcelQuestion q)
        {
            // Each spec is applied in list order and on its own; a failure is recorded and the
            // next spec still runs. A step not made is tagged with its check type.
            List<string> failed = new List<string>();
            foreach (QuestionSpec s in q.Specs)
            {
                try { One(app, wb, ws, q.Specs, s); }
                catch (SolveSkip sk) { failed.Add(sk.Message.StartsWith("✗") ? sk.Message : "[" + s.check_type + "] " + sk.Message); }
                catch (Exception ex)
                {
                    failed.Add("[" + s.check_type + "] " + ex.GetType().Name + ": " + ex.Message);
                }
            }
            return failed.Count == 0 ? null : String.Join(" ; ", failed.ToArray());
        }

        /// <summary>A set the application refuses is a step not made, never a silent pass.</summary>
        static void Put(object o, string prop, object val)
        {
            if (!GradeKit.S(o, prop, val))
                throw new SolveSkip(prop + " = '" + GradeKit.Str(val) + "' nahi lag paya");
        }

        static double Num(string v)
        {
            double d = GradeKit.ParseD(v, double.NaN);
            if (double.IsNaN(d)) throw new SolveSkip("✗ '" + v + "' number nahi");
            return d;
        }

        static object Rng(object ws, string addr)
        {
            object r = addr == "" ? null : GradeKit.C(ws, "Range", addr);
            if (r == null) throw new SolveSkip("✗ range '" + addr + "' nahi mila");
            return r;
        }

        /// <summary>The address of Range(a) or Range(a, b), the block that spans both; "" when there is none.</summary>
        static string AddrOf(object ws, params object[] a) { return GradeKit.Str(GradeKit.G(GradeKit.C(ws, "Range", a), "Address")); }

        /// <summary>Walks "Root.Name.Name" and sets the last name.</summary>
        static void Path(object app, object wb, object ws, string addr, string path, object val)
        {
            string[] p = path.Split('.');
            object o = p[0] == "App" ? app : p[0] == "Wb" ? wb : p[0] == "Ws" ? ws : Rng(ws, addr);
            for (int i = 1; i < p.Length - 1; i++) o = GradeKit.G(o, p[i]);
            Put(o, p[p.Length - 1], val);
        }

        /// <summary>The value paired with vk in a KW row, else its default, else the number in v.</summary>
        static object Pick(object[] row, string vk, string v)
        {
            for (int i = 2; i + 1 < row.Length; i += 2)
                if ((string)row[i] == vk) return row[i + 1];
            if (row[1] != null) return row[1];
            int n;
            if (int.TryParse(v, out n)) return n;
            throw new SolveSkip("✗ '" + v + "' samajh nahi aaya");
        }

        /// <summary>
        /// Theme colour (ThemeColor, with TintAndShade), no colour, or a plain RGB colour. An empty
        /// or "any" colour gets yellow for a fill and red otherwise.
        /// </summary>
        static void Colour(object o, string v, bool fill)
        {
            string k = GradeKit.Key(v);
            if (k == "none" || k == "no_fill" || k == "automatic" || k == "auto")
            { Put(o, fill ? "Pattern" : "ColorIndex", fill ? -4142 : -4105); return; }
            int tc; double tint;
            if (GradeKit.ParseTheme(v, out tc, out tint))
            {
                // The inverse of GradeKit.ExcelTheme: text1 2, background1 1, text2 4,
                // background2 3, accents 5..10.
                Put(o, "ThemeColor", tc == 0 ? 2 : tc == 2 ? 4 : tc <= 3 ? tc : tc + 1);
                Put(o, "TintAndShade", tint);
                return;
            }
            int bgr = GradePlus.Bgr(k == "" || k == "any" ? (fill ? "yellow" : "red") : v);
            if (bgr < 0) throw new SolveSkip("✗ rang '" + v + "' samajh nahi aaya");
            Put(o, "Color", bgr);
        }

        /// <summary>Sets the edges a BORDER preset names; inside edges only where the range has them.</summary>
        static void Borders(object rng, string preset)
        {
            string plan;
            if (!BORDER.TryGetValue(preset, out plan)) throw new SolveSkip("✗ border '" + preset + "' samajh nahi aaya");
            int rows = GradeKit.Int(GradeKit.P(rng, "Rows", "Count"), 1);
            int cols = GradeKit.Int(GradeKit.P(rng, "Columns", "Count"), 1);
            foreach (string e in plan.Split(' '))
            {
                if ((e[0] == 'V' && cols < 2) || (e[0] == 'H' && rows < 2)) continue;
                Edge(rng, 7 + "LTBRVH".IndexOf(e[0]), LS[e.Length > 2 ? e.Substring(2) : "thin"]);
            }
        }

        static object Edge(object rng, int id, int[] ls)
        {
            object edge = GradeKit.I(GradeKit.G(rng, "Borders"), id);
            Put(edge, "LineStyle", ls[0]);
            // A double line keeps the weight Excel gives it; "none" has none.
            if (ls[0] != -4119 && ls[0] != -4142) Put(edge, "Weight", ls[1]);
            return edge;
        }

        /// <summary>
        /// A format with n decimals: the first number in each section gets them, so "#,##0" becomes
        /// "#,##0.00" and "0%" "0.00%". Digits inside [$₹-4009] are left alone. A format with no
        /// number in it becomes a plain number.
        /// </summary>
        static string Dec(string nf, int n)
        {
            string d = n > 0 ? "0." + new string('0', n) : "0";
            if (nf == "" || nf == "General") return d;
            Regex rx = new Regex(@"(?<![\d\[$-])0(\.[0#]*)?");
            if (!rx.IsMatch(nf)) return d;
            string[] parts = nf.Split(';');
            for (int i = 0; i < parts.Length; i++) parts[i] = rx.Replace(parts[i], d, 1);
            return String.Join(";", parts);
        }

        static string Currency(string sym)
        {
            return sym == "" || sym == "₹" ? NF["currency"] : "[$" + sym + "] #,##0.00";
        }

        /// <summary>
        /// The formula text: the spec's solution when it is a formula, else built from the value
        /// (the text the formula holds, the function it calls, or the exact formula).
        /// </summary>
        static string FormulaOf(QuestionSpec s, string ct, string v)
        {
            string f = (s.solution ?? "").Trim();
            if (f.StartsWith("=")) return f;
            if (v == "" || ct == "cell_formula_absolute") return null;
            if (ct == "cell_formula_func" && v.IndexOf('(') < 0) return "=" + v + "()";
            return "=" + v.TrimStart('=');
        }

        static void One(object app, object wb, object ws, List<QuestionSpec> all, QuestionSpec s)
        {
            string ct = (s.check_type ?? "").Trim();
            string v = (s.value1 ?? "").Trim();
            string vk = GradeKit.Key(v);
            string addr = (s.phrase ?? "").Trim();
            object[] row;
            if (SETS.TryGetValue(ct, out row)) { Path(app, wb, ws, addr, (string)row[0], row[1]); return; }
            if (KW.TryGetValue(ct, out row)) { Path(app, wb, ws, addr, (string)row[0], Pick(row, vk, v)); return; }

            switch (ct)
            {
                /* ──────────── Sheet ──────────── */
                case "sheet_name":
                    Put(ws, "Name", v); break;
                case "sheet_tab_color":
                    Colour(GradeKit.G(ws, "Tab"), v, false); break;
                case "freeze_panes":
                    {
                        // Split counts are the rows above and the columns left of the first
                        // unfrozen cell: "B3" gives 2 and 1.
                        int r = 1, c = 0;
                        if (vk == "first_column") { r = 0; c = 1; }
                        else if (vk != "" && vk != "any" && vk != "top_row")
                        {
                            Match m = Regex.Match(v.ToUpperInvariant(), @"^([A-Z]{1,2})(\d+)$");
                            if (!m.Success) throw new SolveSkip("✗ freeze '" + v + "' samajh nahi aaya");
                            c = 0;
                            foreach (char ch in m.Groups[1].Value) c = c * 26 + (ch - 'A' + 1);
                            r = int.Parse(m.Groups[2].Value) - 1; c--;
                        }
                        object win = GradeKit.G(app, "ActiveWindow");
                        GradeKit.S(win, "FreezePanes", false);
                        Put(win, "SplitColumn", c);
                        Put(win, "SplitRow", r);
                        Put(win, "FreezePanes", true);
                    }
                    break;
                case "sheet_added":
                case "sheet_hidden":
                    {
                        object sheets = GradeKit.G(wb, "Worksheets");
                        int want, n = GradeKit.Int(GradeKit.G(sheets, "Count"), 0);
                        if (ct == "sheet_hidden")
                        {
                            // The named sheet is hidden; a name no sheet has gets a new sheet.
                            object sh = v == "" ? null : GradeKit.I(sheets, v);
                            if (sh == null)
                            {
                                sh = GradeKit.C(sheets, "Add");
                                if (v != "") Put(sh, "Name", v);
                            }
                            Put(sh, "Visible", 0);
                        }
                        else
                        {
                            // A number asks for that many sheets in all, anything else for one more.
                            if (!int.TryParse(v, out want)) want = n + 1;
                            while (n < want && GradeKit.C(sheets, "Add") != null) n++;
                            n = GradeKit.Int(GradeKit.G(sheets, "Count"), 0);
                            if (n != want) throw new SolveSkip("sheets " + n + " hain, " + want + " nahi ban payi");
                        }
                        // A new sheet becomes the active one; the graded sheet is brought back.
                        GradeKit.C(ws, "Activate");
                    }
                    break;
                case "sheet_margins":
                    {
                        double side = vk == "normal" ? 50.4 : vk == "wide" ? 72 : vk == "narrow" ? 18 : Num(v) * 72;
                        double tb = vk == "normal" || vk == "narrow" ? 54 : side;
                        object ps = GradeKit.G(ws, "PageSetup");
                        Put(ps, "LeftMargin", side); Put(ps, "RightMargin", side);
                        Put(ps, "TopMargin", tb); Put(ps, "BottomMargin", tb);
                    }
                    break;
                case "center_on_page":
                    {
                        object ps = GradeKit.G(ws, "PageSetup");
                        if (vk != "vertical") Put(ps, "CenterHorizontally", true);
                        if (vk == "vertical" || vk == "both") Put(ps, "CenterVertically", true);
                    }
                    break;
                case "fit_to_page":
                    {
                        // Zoom false turns on fitting; false for a page count means "as many as needed".
                        object ps = GradeKit.G(ws, "PageSetup");
                        Put(ps, "Zoom", false);
                        Put(ps, "FitToPagesWide", vk == "rows" ? (object)false : 1);
                        Put(ps, "FitToPagesTall", vk == "columns" ? (object)false : 1);
                    }
                    break;
                case "print_area_set":
                    Put(GradeKit.G(ws, "PageSetup"), "PrintArea",
                        v != "" ? v : GradeKit.Str(GradeKit.P(ws, "UsedRange", "Address")));
                    break;
                case "print_titles_set":
                    Put(GradeKit.G(ws, "PageSetup"), "PrintTitleRows", v != "" ? v : "$1:$1");
                    break;
                case "sheet_header_footer":
                    {
                        // Read as the grader reads it: "header:left: text", "footer:text" or plain
                        // text, which goes into the centre header.
                        string[] bits = v.Split(new[] { ':' }, 3);
                        string which = "Header", side = "Center";
                        int i = 0;
                        if (bits.Length > 1 && (bits[0].Equals("header", StringComparison.OrdinalIgnoreCase)
                                                || bits[0].Equals("footer", StringComparison.OrdinalIgnoreCase)))
                        { which = char.ToUpper(bits[0][0]) + bits[0].Substring(1).ToLowerInvariant(); i = 1; }
                        if (bits.Length > i + 1 && Regex.IsMatch(bits[i], @"^(left|center|right)$", RegexOptions.IgnoreCase))
                        { side = char.ToUpper(bits[i][0]) + bits[i].Substring(1).ToLowerInvariant(); i++; }
                        string text = String.Join(":", bits, i, bits.Length - i).Trim();
                        Put(GradeKit.G(ws, "PageSetup"), side + which, text == "" ? "Page &P" : text);
                    }
                    break;

                /* ──────────── Rows and columns ──────────── */
                case "row_height": case "row_hidden": case "row_autofit":
                case "column_width": case "column_hidden": case "column_autofit":
                    {
                        // The phrase is a row number or a column letter.
                        bool isRow = ct[0] == 'r';
                        int rowNo;
                        object rc = isRow
                            ? (int.TryParse(addr, out rowNo) ? GradeKit.I(GradeKit.G(ws, "Rows"), rowNo) : null)
                            : GradeKit.G(Rng(ws, addr == "" ? "" : addr.ToUpperInvariant() + "1"), "EntireColumn");
                        if (rc == null) throw new SolveSkip("✗ " + (isRow ? "row" : "column") + " '" + addr + "' nahi mila");
                        if (ct.EndsWith("_hidden")) Put(rc, "Hidden", true);
                        else if (ct.EndsWith("_autofit")) GradeKit.C(rc, "AutoFit");
                        else Put(rc, isRow ? "RowHeight" : "ColumnWidth", Num(v));
                    }
                    break;
                case "cell_autofit":
                    GradeKit.C(GradeKit.G(Rng(ws, addr), "EntireColumn"), "AutoFit");
                    break;

                /* ──────────── Values and formulas ──────────── */
                case "cell_value":
                case "cell_display":
                    {
                        // Another spec of the question makes this value: a formula on a range that holds
                        // this cell gives it, and for the shown text a format on the same range may too.
                        foreach (QuestionSpec o in all)
                            if (o != s && ((o.check_type ?? "").Trim().StartsWith("cell_formula")
                                ? AddrOf(ws, o.phrase, addr) == AddrOf(ws, o.phrase)
                                : ct == "cell_display" && String.Equals((o.phrase ?? "").Trim(), addr, StringComparison.OrdinalIgnoreCase)))
                                return;
                        // Shown text is typed as text ('07 stays 07), so Excel keeps it as it is.
                        double d = GradeKit.ParseD(v, double.NaN);
                        Put(Rng(ws, addr), "Value2", ct == "cell_display" ? "'" + v : double.IsNaN(d) ? (object)v : d);
                    }
                    break;
                case "cell_formula":
                case "cell_formula_func":
                case "cell_formula_exact":
                case "cell_formula_absolute":
                    {
                        object rng = Rng(ws, addr);
                        string f = FormulaOf(s, ct, v);
                        if (f != null) { Put(rng, "Formula", f); break; }
                        if (ct != "cell_formula_absolute") throw new SolveSkip("✗ formula ke liye solution / value nahi");
                        // Without a solution each cell's own formula gets absolute references.
                        object cells = GradeKit.G(rng, "Cells");
                        for (int i = 1, n = GradeKit.Int(GradeKit.G(cells, "Count"), 0); i <= n; i++)
                        {
                            object c = GradeKit.I(cells, i);
                            string old = GradeKit.Str(GradeKit.G(c, "Formula"));
                            if (!old.StartsWith("=")) throw new SolveSkip("✗ " + GradeKit.Str(GradeKit.G(c, "Address")) + " me formula nahi, solution nahi");
                            Put(c, "Formula", Regex.Replace(old, @"(?<![A-Za-z_$])\$?([A-Za-z]{1,3})\$?(\d+)(?![\d(])", "$$$1$$$2"));
                        }
                    }
                    break;

                /* ──────────── Font and fill ──────────── */
                case "cell_font_name":
                    if (v == "") throw new SolveSkip("✗ font ka naam nahi");
                    Put(GradeKit.G(Rng(ws, addr), "Font"), "Name", v); break;
                case "font_size_cell":
                    Put(GradeKit.G(Rng(ws, addr), "Font"), "Size", Num(v)); break;
                case "cell_font_color":
                    Colour(GradeKit.G(Rng(ws, addr), "Font"), v, false); break;
                case "cell_fill":
                    Colour(GradeKit.G(Rng(ws, addr), "Interior"), v, true); break;
                case "cell_style":
                    if (v == "") throw new SolveSkip("✗ style ka naam nahi");
                    Put(Rng(ws, addr), "Style", v); break;

                /* ──────────── Borders ──────────── */
                case "cell_border":
                    Borders(Rng(ws, addr), vk == "thick" ? "thick_box" : vk == "all" ? "all" : "outside"); break;
                case "cell_border_all":
                    Borders(Rng(ws, addr), "outside"); break;
                case "cell_border_edge":
                    Borders(Rng(ws, addr), vk); break;
                case "cell_border_style":
                case "cell_border_color":
                    {
                        object rng = Rng(ws, addr);
                        int[] ls;
                        if (ct == "cell_border_color") ls = LS["thin"];
                        else if (!LS.TryGetValue(vk, out ls) || vk == "none") throw new SolveSkip("✗ border '" + v + "' samajh nahi aaya");
                        for (int id = 7; id <= 10; id++)
                        {
                            object edge = GradeKit.I(GradeKit.G(rng, "Borders"), id);
                            int now = GradeKit.Int(GradeKit.G(edge, "LineStyle"), -4142);
                            // A colour keeps the lines already there and draws thin ones elsewhere.
                            if (ct == "cell_border_style" || now == -4142 || now == 0) edge = Edge(rng, id, ls);
                            if (ct == "cell_border_color") Colour(edge, v, false);
                        }
                    }
                    break;

                /* ──────────── Number formats ──────────── */
                case "cell_number_format":
                    {
                        string nf;
                        Put(Rng(ws, addr), "NumberFormat", NF.TryGetValue(vk, out nf) ? nf : Currency(v));
                    }
                    break;
                case "cell_currency":
                    Put(Rng(ws, addr), "NumberFormat", Currency(v)); break;
                case "cell_percent":
                    Put(Rng(ws, addr), "NumberFormat", NF["percent"]); break;
                case "cell_decimals":
                    {
                        int n;
                        if (!int.TryParse(v, out n) || n < 0) throw new SolveSkip("✗ decimals '" + v + "' samajh nahi aaya");
                        object rng = Rng(ws, addr);
                        string nf = GradeKit.Str(GradeKit.G(GradeKit.I(GradeKit.G(rng, "Cells"), 1), "NumberFormat"));
                        Put(rng, "NumberFormat", Dec(nf, n));
                    }
                    break;
                case "cell_date_format":
                    // Keywords name a class; any other value is the format code itself.
                    Put(Rng(ws, addr), "NumberFormat", vk == "" || vk.StartsWith("short") ? NF["short_date"]
                                                        : vk.StartsWith("long") ? NF["long_date"] : v);
                    break;

                /* ──────────── Alignment and merge ──────────── */
                case "cell_indent":
                    {
                        int n;
                        if (!int.TryParse(v, out n) || n < 1) n = 1;
                        Put(Rng(ws, addr), "IndentLevel", n);
                    }
                    break;
                case "merge_cells":
                case "cell_merge_across":
                case "merge_center":
                case "merge_across":
                    {
                        object rng = Rng(ws, addr);
                        // Merging cells that hold values asks first in Excel.
                        GradeKit.S(app, "DisplayAlerts", false);
                        GradeKit.C(rng, "Merge", ct == "merge_across");
                        if (ct == "merge_center") Put(rng, "HorizontalAlignment", -4108);
                    }
                    break;

                /* ──────────── Data and review ──────────── */
                case "autofilter_added":
                    // AutoFilter() with no criteria switches the arrows on, or off when they are on.
                    if (!GradeKit.Tri(GradeKit.G(ws, "AutoFilterMode")))
                        GradeKit.C(addr == "" ? GradeKit.G(ws, "UsedRange") : Rng(ws, addr), "AutoFilter");
                    break;
                case "named_range_added":
                    {
                        // "Name=Ref", or a name alone for the spec's range (the used range without one).
                        int eq = v.IndexOf('=');
                        string name = eq > 0 ? v.Substring(0, eq).Trim() : v == "" ? "Data" : v;
                        string refers = eq > 0 ? v.Substring(eq + 1).Trim()
                            : GradeKit.Str(GradeKit.G(addr == "" ? GradeKit.G(ws, "UsedRange") : Rng(ws, addr), "Address"));
                        if (GradeKit.C(GradeKit.G(wb, "Names"), "Add", name, "=" + refers.TrimStart('=')) == null)
                            throw new SolveSkip("name '" + name + "' nahi bana");
                    }
                    break;
                case "cell_comment_added":
                    {
                        // The grader reads the first cell's comment; one already there is replaced.
                        object cell = GradeKit.I(GradeKit.G(Rng(ws, addr), "Cells"), 1);
                        GradeKit.C(GradeKit.G(cell, "Comment"), "Delete");
                        if (GradeKit.C(cell, "AddComment", v == "" ? "Comment" : v) == null)
                            throw new SolveSkip("comment nahi bana");
                    }
                    break;
                case "cell_locked":
                case "sheet_protected":
                    if (ct == "cell_locked") Put(Rng(ws, addr), "Locked", true);
                    GradeKit.C(ws, "Protect");
                    break;
                case "workbook_protected":
                    // No password; the structure (the order of the sheets) is protected.
                    GradeKit.C(wb, "Protect", "", true);
                    break;

                default:
                    if (Array.IndexOf(MANUAL, ct) >= 0)
                        throw new SolveSkip("Self-Test ise khud nahi kar sakta");
                    throw new SolveSkip("✗ check_type '" + ct + "' grader ko nahi pata");
            }
        }

        /// <summary>Check types the grader knows that the Self-Test leaves to a person.</summary>
        static readonly string[] MANUAL =
        {
            "filter_applied", "chart_added", "chart_type", "chart_title_set", "chart_legend", "chart_data_labels",
            "chart_axis_title", "chart_moved_sheet", "sort_applied", "data_validation_added", "subtotal_added",
            "pivot_added", "table_format_added", "table_total_row", "cell_hyperlink_added", "cell_conditional_format", "conditional_format_added", "cell_data_bar", "cell_color_scale",
            "cell_icon_set", "cf_rule", "cell_validation", "sort_by",
        };
    }
}
