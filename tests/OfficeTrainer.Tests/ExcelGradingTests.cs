using System.Collections.Generic;
using System.Linq;
using OfficeStandIns;
using Xunit;

namespace ObdeLor.OfficeTrainer.Tests
{
    // The Excel grader over the stand-in, with the sheet laid out as ExcelTestForm lays it out.
    public class ExcelGradingTests
    {
        // as ExcelTestForm.SubmitExam grades
        static bool[] Grade(List<ExcelDynamicGrader.ExcelQuestion> qs, object ws) { return qs.Select(q => q.GradeAll(ws)).ToArray(); }

        static QuestionSpec Spec(int q, string type, string range, string value)
        {
            return new QuestionSpec { q_no = q, text = type, check_type = type, phrase = range, value1 = value };
        }

        [Fact]
        public void Excel_graders_pass_only_after_the_matching_edits()
        {
            object app = OfficeStarter.Create(OfficeStarter.App.Excel);
            Assert.Equal(0, OfficeStarter.LastPid);
            Assert.Same(app, ExcelApplication.Last);
            object wb, ws;
            OfficeStarter.AddWorkbook(app, out wb, out ws);
            OfficeStarter.Fill(ws, new List<string>(ExcelQuestionBank.Rows));
            ExcelWorksheet sh = ExcelApplication.Last.Workbooks.Item(1).Worksheets.Item(1);   // the student's side
            Assert.Same(ws, sh);

            // the built-in Excel Exercise 1, and a set for a typed value, a formula's result and
            // what the sheet shows (the SUM counts only cells that Fill wrote as numbers)
            var builtIn = ExcelDynamicGrader.Build(ExcelQuestionBank.Specs());
            var more = ExcelDynamicGrader.Build(new List<QuestionSpec>
            {
                Spec(1, "cell_value", "B3", "68"),
                Spec(2, "cell_formula_exact", "E3", "=SUM(B3:D3)"),
                Spec(2, "cell_value", "E3", "198"),
                Spec(3, "cell_display", "B6", "72.25"),
                Spec(4, "cell_number_format", "E2:E5", "currency"),
                Spec(4, "cell_display", "E3", "₹198.00")
            });
            Assert.All(Grade(builtIn, ws), Assert.False);
            Assert.All(Grade(more, ws), Assert.False);

            ExcelRange head = sh.Range("A1:E1");
            head.Font.Bold = true;
            head.Interior.Color = 0x00FFFF;                         // yellow (R | G<<8 | B<<16)
            sh.Range("A1:D1").HorizontalAlignment = -4108;          // one cell short of the row
            head.Font.Size = 14;
            for (int r = 2; r <= 5; r++) sh.Range("E" + r).Formula = "=SUM(B" + r + ":D" + r + ")";
            foreach (string c in new[] { "B", "C", "D" }) sh.Range(c + "6").Formula = "=average(" + c + "2:" + c + "5)";
            sh.Range("B6:D6").NumberFormat = "0.00";
            sh.Range("A2:A5").Font.Color = 0xC07000;                // blue 0,112,192
            sh.Range("A6").Font.Italic = true;
            sh.Range("A1:E5").Borders.LineStyle = 1;                // the last row left out

            bool[] half = Grade(builtIn, ws);
            Assert.False(half[2]);                                  // E1 not centred
            Assert.False(half[9]);                                  // no border under row 6
            Assert.All(Grade(more, ws), Assert.False);              // formulas in, but B3 still 65

            sh.Range("E1").HorizontalAlignment = -4108;
            sh.Range("A6:E6").Borders.Item(9).LineStyle = 1;
            sh.Range("E2:E5").NumberFormat = "₹#,##0.00";
            sh.Range("B3").Value2 = 68;
            Assert.All(Grade(builtIn, ws), Assert.True);
            Assert.All(Grade(more, ws), Assert.True);
        }
    }
}
