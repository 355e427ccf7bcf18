using System;
using System.Collections.Generic;
using System.Windows.Forms;
using OfficeStandIns;
using Xunit;

namespace ObdeLor.OfficeTrainer.Tests
{
    // A practice test form run through its own path against the Office stand-in: the exercise is
    // filled, the student's edit is made through the stand-in, SUBMIT TEST is pressed, and the
    // score is recorded with the marks the exam's scheme gives.
    public class OfficeFormTests
    {
        static Button Find(Control c, string text)
        {
            foreach (Control k in c.Controls)
            {
                if (k is Button && k.Text == text) return (Button)k;
                Button b = Find(k, text);
                if (b != null) return b;
            }
            return null;
        }

        // Shows the form modally; once its own Shown work is done the student edits and submits.
        // The modal ResultForm that Submit opens is closed from the timer and handed back.
        static ResultForm Run(Form form, Action student)
        {
            ResultForm result = null;
            bool ready = false, submitted = false;
            form.Shown += delegate { ready = true; };   // after the form's own Shown handler
            Timer t = new Timer { Interval = 100 };
            t.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                    if (f is ResultForm) { result = (ResultForm)f; f.Close(); return; }
                if (!ready || submitted) return;
                submitted = true;
                // posted, so this tick ends (a busy timer does not tick again under Mono)
                form.BeginInvoke(new Action(delegate { student(); Find(form, "SUBMIT TEST").PerformClick(); }));
            };
            t.Start();
            try { form.ShowDialog(); }
            finally { t.Stop(); t.Dispose(); }
            return result;
        }

        [Fact]
        public void A_Word_test_records_the_score_the_exam_scheme_gives()
        {
            List<Question> qs = DynamicGrader.Build(new List<QuestionSpec>
            {
                new QuestionSpec { q_no = 1, text = "Para 1 bold", check_type = "bold_para", para_no = 1 },
                new QuestionSpec { q_no = 2, text = "Para 2 italic", check_type = "italic_para", para_no = 2 }
            });
            ResultForm.UseExam(new[] { new double[] { 1, 1, 4 }, new double[] { 2, 1000, 6 } }, 3);
            try
            {
                using (TestForm f = new TestForm(5, "Word form test", new List<string> { "Para one", "Para two" }, qs))
                {
                    f.ExerciseId = 9601;
                    ResultForm shown = Run(f, delegate
                    {
                        WordApplication.Last.Documents.Item(1).Paragraphs[1].Range.Font.Bold = -1;
                    });
                    f.CleanupWord();
                    Assert.NotNull(shown);
                    Assert.Equal(new[] { true, false }, f.LiveResults);
                }
                ScoreStore.Entry e = ScoreStore.Get(9601);
                Assert.Equal(4, e.last);
                Assert.Equal(10, e.lastMax);
            }
            finally { ResultForm.ResetExam(); }
        }
    
        [Fact]
        public void An_Excel_test_records_the_score_the_exam_scheme_gives_with_partial_marks()
        {
            var qs = ExcelDynamicGrader.Build(new List<QuestionSpec>
            {
                new QuestionSpec { q_no = 1, text = "B3 = 68", check_type = "cell_value", phrase = "B3", value1 = "68" },
                new QuestionSpec { q_no = 2, text = "E3 total", check_type = "cell_formula_exact", phrase = "E3", value1 = "=SUM(B3:D3)" },
                new QuestionSpec { q_no = 2, text = "E3 total", check_type = "cell_value", phrase = "E3", value1 = "198" }
            });
            ResultForm.UseExam(new[] { new double[] { 1, 1, 3 }, new double[] { 2, 1000, 5 } }, 4);
            ResultForm.UseExamExtra(true, 0, true);
            try
            {
                using (ExcelTestForm f = new ExcelTestForm(5, "Excel form test", new List<string>(ExcelQuestionBank.Rows), qs))
                {
                    f.ExerciseId = 9602;
                    ResultForm shown = Run(f, delegate
                    {
                        ExcelWorksheet sh = ExcelApplication.Last.Workbooks.Item(1).Worksheets.Item(1);
                        sh.Range("B3").Value2 = 68;
                        sh.Range("E3").Value2 = 198;    // typed, not the formula: one check of two
                    });
                    f.CleanupExcel();
                    Assert.NotNull(shown);
                    Assert.Equal(new[] { true, false }, f.LiveResults);
                }
                ScoreStore.Entry e = ScoreStore.Get(9602);
                Assert.Equal(5.5, e.last);
                Assert.Equal(8, e.lastMax);
            }
            finally { ResultForm.ResetExam(); }
        }
    }
}
