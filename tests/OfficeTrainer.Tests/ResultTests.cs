/*
 * Checks ResultForm's static marking scheme: marks per question band, partial credit and negative
 * marking. It also checks that PdfReport writes a PDF whose page tree is consistent. The scheme is
 * static and shared, so each scheme test starts from ResetExam and restores it in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace ObdeLor.OfficeTrainer.Tests
{
    public class ResultTests
    {
        static List<CheckOutcome> Outs(params bool[] ok)
        {
            List<CheckOutcome> l = new List<CheckOutcome>();
            // The spec is the same for every outcome; only Ok varies.
            foreach (bool b in ok) l.Add(new CheckOutcome { Ok = b, Spec = new QuestionSpec { check_type = "bold_para", para_no = 1 } });
            return l;
        }

        [Fact]
        public void Earned_gives_a_share_of_the_checks_under_Partial_and_takes_Negative_off_a_wrong_question()
        {
            try
            {
                ResultForm.ResetExam();
                // Under the default scheme question 8 is worth 2. One failed check earns nothing,
                // while a fully right question earns all 2.
                Assert.Equal(0, ResultForm.Earned(8, false, Outs(true, true, false)));
                Assert.Equal(2, ResultForm.Earned(8, true, Outs(true, false)));
                ResultForm.UseExamExtra(true, 0.5, true);
                // With Partial on and 0.5 negative, two checks of three earn 2 × 2/3 − 0.5, about
                // 0.833.
                Assert.Equal(2.0 * 2 / 3 - 0.5, ResultForm.Earned(8, false, Outs(true, true, false)), 6);
                Assert.Equal(2, ResultForm.Earned(8, true, Outs(true, false)));
                // A wrong question 1 with no outcomes still loses 0.5.
                Assert.Equal(-0.5, ResultForm.Earned(1, false, null));
                ResultForm.UseExamExtra(false, 0.25, true);
                // With Partial off, the same question counts as wrong and costs 0.25.
                Assert.Equal(-0.25, ResultForm.Earned(8, false, Outs(true, true, false)));
            }
            finally { ResultForm.ResetExam(); }
        }

        [Fact]
        public void An_exam_scheme_changes_MarksFor_and_ResetExam_restores_the_default()
        {
            try
            {
                ResultForm.ResetExam();
                double sum = 0;
                // The default bands give questions 1 to 15 a total of 25 marks.
                for (int q = 1; q <= 15; q++) sum += ResultForm.MarksFor(q);
                Assert.Equal(25, sum);
                Assert.Equal(3, ResultForm.MarksFor(20));   // last band is open-ended

                ResultForm.UseExam(new[] { new double[] { 1, 5, 2 }, new double[] { 6, 1000, 4 } }, 12);
                ResultForm.UseExamExtra(true, 1, false);
                // Bands are {from, to, marks}: questions 1 to 5 get 2 marks and 6 to 1000 get 4.
                Assert.Equal(2, ResultForm.MarksFor(5));
                Assert.Equal(4, ResultForm.MarksFor(6));
                Assert.Equal("Q1-5 = 2 अंक · Q6+ = 4 अंक", ResultForm.SchemeText);

                ResultForm.ResetExam();
                Assert.Equal(1, ResultForm.MarksFor(5));
                Assert.Equal(2, ResultForm.MarksFor(8));
                Assert.False(ResultForm.Partial);
                Assert.Equal(0, ResultForm.Negative);
                Assert.True(ResultForm.ShowGuide);
            }
            finally { ResultForm.ResetExam(); }
        }

        [Fact]
        public void PdfReport_Save_writes_a_readable_pdf_with_its_pages()
        {
            // The report is started 5 minutes ago with a 10-minute limit.
            ResultDetails det = new ResultDetails { StartedAt = DateTime.Now.AddMinutes(-5), LimitMinutes = 10 };
            List<string> texts = new List<string>();
            List<bool> results = new List<bool>();
            // Fifteen questions, alternating right and wrong, are enough to need a second page.
            for (int i = 0; i < 15; i++)
            {
                texts.Add("Question " + (i + 1) + ": make paragraph " + (i + 1) + " bold");
                results.Add(i % 2 == 0);
                det.Outcomes.Add(Outs(i % 2 == 0));
                det.Guides.Add("Home > Font > Bold");
            }
            string path = Path.Combine(Path.GetTempPath(), "result-" + Guid.NewGuid().ToString("N") + ".pdf");
            try
            {
                PdfReport.Save(path, new PdfReport.Data
                {
                    Title = "Word Exercise", Texts = texts, Results = results, Details = det,
                    MarksFor = ResultForm.MarksFor
                });
                // ASCII decoding is enough to find the PDF's structural markers.
                string pdf = Encoding.ASCII.GetString(File.ReadAllBytes(path));
                Assert.StartsWith("%PDF-", pdf);
                Assert.EndsWith("%%EOF\n", pdf);
                int pages = Regex.Matches(pdf, @"/Type /Page /Parent").Count;
                Assert.True(pages >= 2, "pages: " + pages);
                // The page tree's Count must match the number of page objects written.
                Assert.Contains("/Type /Pages /Count " + pages + " ", pdf);
            }
            finally { try { File.Delete(path); } catch { } }
        }
    }
}
