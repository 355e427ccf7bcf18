/*
 * Checks the Excel solver against the grader: question specs are built into graded questions and
 * each one is graded on a freshly filled sheet, passed to ExcelSolver.Apply, and in the first test
 * graded again. One test expects every covered check to fail first and pass after the solve with
 * no message returned. The other expects the messages Apply gives for faulty specs and for steps
 * it cannot make.
 */
using System.Collections.Generic;
using Xunit;

namespace ObdeLor.OfficeTrainer.Tests
{
    public class ExcelSolverTests
    {
        /// <summary>
        /// Shared by both tests through Q; each test assigns a new list before adding specs.
        /// </summary>
        static List<QuestionSpec> Specs = new List<QuestionSpec>();

        static void Q(string type, string range, string value, string solution = null, bool same = false)
        {
            // same: one more check in the question before it
            int no = same ? Specs[Specs.Count - 1].q_no : Specs.Count + 1;
            Specs.Add(new QuestionSpec { q_no = no, text = type, check_type = type, phrase = range, value1 = value, solution = solution });
        }

        static object NewSheet(out object app, out object wb)
        {
            object ws;
            app = OfficeStarter.Create(OfficeStarter.App.Excel);
            OfficeStarter.AddWorkbook(app, out wb, out ws);
            // Rows are tab-separated into columns A onwards, and the last row's fourth cell puts
            // =B5+C5 in D5, so D5 starts with a relative formula.
            OfficeStarter.Fill(ws, new[] { "Name\tMarks\tBonus", "Asha\t78\t5", "Ravi\t65\t3", "Meena\t88\t4", "Sunil\t55\t6\t=B5+C5" });
            return ws;
        }

        [Fact]
        public void Each_covered_check_fails_before_and_passes_once_the_solver_made_it()
        {
            object app, wb, ws = NewSheet(out app, out wb);
            // These set-ups make later checks start false: K1:L1 is merged for unmerge, column A
            // is widened for column_autofit, and G31 is unlocked for cell_locked.
            OfficeLate.Call(OfficeLate.Call(ws, "Range", "K1:L1"), "Merge");
            OfficeLate.Set(OfficeLate.Get(OfficeLate.Call(ws, "Range", "A1"), "EntireColumn"), "ColumnWidth", 40);
            OfficeLate.Set(OfficeLate.Call(ws, "Range", "G31"), "Locked", false);
            Specs = new List<QuestionSpec>();
            Q("sheet_name", "", "Marks"); Q("sheet_tab_color", "", "red"); Q("sheet_added", "", "");
            Q("sheet_hidden", "", "Old"); Q("freeze_panes", "", "B3"); Q("gridlines_off", "", "");
            Q("headings_off", "", ""); Q("sheet_zoom", "", "150"); Q("sheet_orientation", "", "landscape");
            Q("sheet_paper_size", "", "a3"); Q("sheet_margins", "", "narrow"); Q("center_on_page", "", "both");
            Q("fit_to_page", "", "columns"); Q("print_area_set", "", "A1:C5"); Q("print_titles_set", "", "");
            Q("print_gridlines", "", ""); Q("sheet_header_footer", "", "footer:right:Page &P");
            Q("row_height", "8", "30"); Q("column_width", "F", "20"); Q("row_hidden", "20", "");
            Q("column_hidden", "Z", ""); Q("column_autofit", "A", "");
            Q("cell_value", "B7", "42"); Q("cell_display", "C7", "07"); Q("cell_formula", "D3", "B3*2");
            // D2 should show 83, Asha's 78 plus 5, once the solver writes the solution formula.
            Q("cell_formula_func", "D2:D3", "SUM", "=SUM(B2:C2)"); Q("cell_value", "D2", "83", null, true);
            Q("cell_value", "D3", "68", null, true);   // as exercise 201's Q3; D3 = 65+3 once the formula moves down
            Q("cell_formula_exact", "D4", "=B4+C4"); Q("cell_formula_absolute", "D5", "");
            Q("cell_bold", "A1:C1", ""); Q("cell_italic", "G1", ""); Q("cell_strike", "G2", "");
            Q("cell_superscript", "G3", ""); Q("cell_subscript", "G4", ""); Q("cell_underline", "G5", "");
            Q("cell_underline_double", "G6", ""); Q("cell_underline_style", "G7", "single_accounting");
            Q("cell_font_name", "G8", "Arial"); Q("font_size_cell", "G9", "14"); Q("cell_font_color", "A2:A5", "blue");
            Q("cell_fill", "G10:H10", "yellow"); Q("cell_fill_pattern", "G11", "grid"); Q("cell_style", "G12", "Percent");
            Q("cell_border", "G13", "thick"); Q("cell_border_edge", "G14:H15", "all"); Q("cell_border_edge", "G16", "top_double_bottom");
            Q("cell_border_all", "G17", ""); Q("cell_border_style", "G18", "dashed"); Q("cell_border_color", "G19", "red");
            Q("cell_number_format", "B2:B5", "accounting"); Q("cell_number_format", "G20", "€"); Q("cell_currency", "G21", "");
            Q("cell_percent", "G22", ""); Q("cell_decimals", "G22", "2", null, true); Q("cell_date_format", "G23", "long");
            Q("cell_align", "A1:C1", "center"); Q("cell_valign", "G24", "top"); Q("cell_wrap", "G25", "");
            Q("cell_shrink", "G26", ""); Q("cell_indent", "G27", "2"); Q("cell_orientation", "G28", "up");
            Q("merge_cells", "H1:I1", ""); Q("merge_center", "H2:I2", ""); Q("merge_across", "H3:I4", "");
            Q("unmerge", "K1:L1", ""); Q("cell_unlocked", "G29", ""); Q("autofilter_added", "A1:C5", "");
            Q("named_range_added", "", "Marks=B2:B5"); Q("cell_comment_added", "G30", "Check");
            Q("workbook_protected", "", ""); Q("sheet_protected", "", ""); Q("cell_locked", "G31", "");

            var wrong = new List<string>();
            foreach (var q in ExcelDynamicGrader.Build(Specs))
            {
                // A question is listed as wrong if it already passes, if Apply returns a message
                // instead of null, or if it still fails afterwards; the first outcome's note is
                // appended to show why.
                bool before = q.GradeAll(ws);
                string skip = ExcelSolver.Apply(app, wb, ws, q);
                if (before || skip != null || !q.GradeAll(ws))
                    wrong.Add(q.Text + " before=" + before + " skip=" + skip + (q.Outcomes[0].Note ?? ""));
            }
            Assert.Empty(wrong);
        }

        [Fact]
        public void A_faulty_question_is_marked_and_a_step_it_cannot_make_is_not()
        {
            object app, wb, ws = NewSheet(out app, out wb);
            Specs = new List<QuestionSpec>();
            // The first four are expected to be marked faulty with ✗: an unknown check type, an
            // unknown border value, a fill with no range, and an absolute-formula check on A1's
            // header text. Chart and font size are steps Apply cannot make, so their messages
            // start with the check type in brackets instead.
            Q("cell_sparkle", "A1", ""); Q("cell_border_edge", "A1", "zigzag"); Q("cell_fill", "", "red");
            Q("cell_formula_absolute", "A1", ""); Q("chart_added", "", ""); Q("font_size_cell", "A4", "500");
            // Question 7 joins three specs: the bold is expected to be applied, while the unknown
            // colour and the unknown check type give the two ✗ parts.
            Q("cell_bold", "A1", ""); Q("cell_fill", "A2", "ultraviolet", null, true); Q("cell_size", "A3", "", null, true);
            var qs = ExcelDynamicGrader.Build(Specs);
            string[] got = new string[qs.Count];
            for (int i = 0; i < qs.Count; i++) got[i] = ExcelSolver.Apply(app, wb, ws, qs[i]) ?? "";
            for (int i = 0; i < 4; i++) Assert.StartsWith("✗", got[i]);
            Assert.StartsWith("[chart_added]", got[4]);
            Assert.StartsWith("[font_size_cell] Size", got[5]);     // Excel refuses fonts above 409
            // every spec of a question is tried: the bold is made, both faults are reported
            string[] parts = got[6].Split(new[] { " ; " }, System.StringSplitOptions.None);
            Assert.Equal(2, parts.Length);
            Assert.All(parts, m => Assert.StartsWith("✗", m));
            Assert.True(GradeKit.Tri(OfficeLate.GetPath(OfficeLate.Call(ws, "Range", "A1"), "Font", "Bold")));
        }
    }
}
