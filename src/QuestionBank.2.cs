using System;
using System.Collections.Generic;
using Word = Microsoft.Office.Interop.Word;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// Pairs a prompt with a grader that receives the Word document and reports whether the task
    /// was done.
    /// </summary>
    public sealed class Question
    {
        // Hindi/English prompt shown on screen (display font handles both).
        public string Text;
        // Inspects the LIVE Word app (read-only). True = task done correctly.
        public Func<Word.Document, bool> Grade;
    }

    /// <summary>
    /// Builds the question set for one exercise; each grader reads one of the document's paragraphs
    /// by Word's one-based index, 1 to 5, and checks formatting or text through the helpers below.
    /// </summary>
    internal static class QuestionBank
    {
        const int WdUndefined = 9999999; // mixed bold/italic → never ==0/-1

        /// <summary>
        /// Each call returns a new list whose Grade delegates run only when invoked with a
        /// document; indexing a paragraph the document lacks fails inside the delegate.
        /// </summary>
        public static List<Question> WordExercise1()
        {
            return new List<Question>
            {
                new Question { Text = "Q1. पैराग्राफ 1 में दिये गये सम्पूर्ण टेक्स्ट को \"Underline\" करें।",
                    Grade = d => ParaFontIs(d, 1, f => f.Underline == Word.WdUnderline.wdUnderlineSingle) },

                new Question { Text = "Q2. पैराग्राफ 2 में \"computer skills\" (दोनों जगह) को \"Bold\" करें।",
                    Grade = d => AllOccurrences(d, 2, "computer skills", r => r.Font.Bold == -1) },

                new Question { Text = "Q3. पैराग्राफ 3 को \"Center Align\" करें।",
                    Grade = d => d.Paragraphs[3].Format.Alignment == Word.WdParagraphAlignment.wdAlignParagraphCenter },

                new Question { Text = "Q4. पैराग्राफ 4 का Font Size \"18\" करें।",
                    Grade = d => ParaFontIs(d, 4, f => Math.Abs(f.Size - 18f) < 0.01f) },

                new Question { Text = "Q5. पैराग्राफ 5 के सम्पूर्ण टेक्स्ट को \"Italic\" करें।",
                    Grade = d => ParaFontIs(d, 5, f => f.Italic == -1) },

                new Question { Text = "Q6. पैराग्राफ 1 में \"typing speed\" (दोनों जगह) का Font Color \"Red\" करें।",
                    Grade = d => AllOccurrences(d, 1, "typing speed", r => r.Font.Color == Word.WdColor.wdColorRed) },

                new Question { Text = "Q7. पैराग्राफ 2 को \"Justify\" करें।",
                    Grade = d => d.Paragraphs[2].Format.Alignment == Word.WdParagraphAlignment.wdAlignParagraphJustify },

                new Question { Text = "Q8. पैराग्राफ 3 में हर जगह \"practice\" शब्द को \"exercise\" से Replace करें (Find & Replace)।",
                    Grade = d => { string b = ParaText(d, 3).ToLowerInvariant(); return !b.Contains("practice") && b.Contains("exercise"); } },

                new Question { Text = "Q9. पैराग्राफ 4 का Font \"Arial\" करें।",
                    Grade = d => ParaFontIs(d, 4, f => string.Equals(f.Name, "Arial", StringComparison.OrdinalIgnoreCase)) },

                new Question { Text = "Q10. पैराग्राफ 5 में पहले \"success\" शब्द पर Yellow \"Text Highlight\" लगाएँ।",
                    Grade = d => FirstOccurrence(d, 5, "success", r => r.HighlightColorIndex == Word.WdColorIndex.wdYellow) },
            };
        }

        // Body range of paragraph para (Range.Text includes the trailing paragraph mark).
        static Word.Range BodyRange(Word.Document d, int para)
        {
            // Modifying the returned range's End narrows only this range object, leaving the
            // document text unchanged.
            Word.Range r = d.Paragraphs[para].Range;
            // Drops the trailing paragraph mark so that its formatting cannot make the Font read
            // as mixed; the guard leaves an empty range untouched. Example: Start 0, End 11
            // becomes End 10.
            if (r.End > r.Start) r.End = r.End - 1;
            return r;
        }
        /// <summary>
        /// A null Text becomes an empty string so the callers' string calls do not throw.
        /// </summary>
        static string ParaText(Word.Document d, int para) { return BodyRange(d, para).Text ?? string.Empty; }

        static bool ParaFontIs(Word.Document d, int para, Func<Word.Font, bool> ok)
        {
            Word.Font f = BodyRange(d, para).Font;
            return ok(f);
        }

        // Every occurrence of phrase must satisfy ok (and at least one exists).
        static bool AllOccurrences(Word.Document d, int para, string phrase, Func<Word.Range, bool> ok)
        {
            // Stays false when the phrase never occurs, so an absent phrase counts as failure
            // rather than vacuous success.
            bool found = false;
            Word.Range body = BodyRange(d, para);
            int end = body.End;
            // Find moves the range it runs on onto each match, so a duplicate is searched and the
            // body range stays unchanged.
            Word.Range work = body.Duplicate;
            // Clears formatting criteria left on the Find object, so the search matches text only.
            work.Find.ClearFormatting();
            work.Find.Forward = true;
            work.Find.Wrap = Word.WdFindWrap.wdFindStop;
            work.Find.MatchCase = false;
            // A hit is accepted only if it starts before the paragraph end, which stops matches
            // beyond this paragraph from being graded.
            while (work.Find.Execute(phrase,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing) && work.Start < end)
            {
                found = true;
                // Returns at the first match that fails, skipping any later ones.
                if (!ok(work)) return false;
                // Restarts the search just past this match. Example: for two "computer skills",
                // the second pass finds the later one, and the third finds nothing, so the method
                // returns true.
                work.Start = work.End;
                work.End = end;
            }
            return found;
        }

        // First occurrence of phrase must satisfy ok.
        static bool FirstOccurrence(Word.Document d, int para, string phrase, Func<Word.Range, bool> ok)
        {
            Word.Range body = BodyRange(d, para);
            Word.Range work = body.Duplicate;
            work.Find.ClearFormatting();
            work.Find.Forward = true;
            work.Find.Wrap = Word.WdFindWrap.wdFindStop;
            work.Find.MatchCase = false;
            // Only one search runs, so later occurrences are never checked.
            bool hit = work.Find.Execute(phrase,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            // A missing phrase counts as failure.
            if (!hit) return false;
            return ok(work);
        }

        /// <summary>
        /// The five paragraph strings; paragraph 3 contains "practice" twice, and paragraph 5
        /// contains "success" three times.
        /// </summary>
        public static readonly string[] Paragraphs = new[]
        {
            "typing speed grows with daily effort. Students who practise for ten focused minutes every morning soon find that their typing speed doubles within a few weeks.",
            "Modern offices expect strong computer skills from every employee. Reports, letters and records are now prepared on the computer, so computer skills decide who gets selected.",
            "Regular practice is the only secret of toppers. A candidate who does practice with full attention always performs better than one who studies for long hours carelessly.",
            "Government exams like CPCT and LDC include a computer proficiency test. Formatting questions check whether a candidate can handle real office documents with confidence.",
            "Hard work is the true key to success. Those who keep working with patience finally taste success, because success never comes to those who quit early."
        };
    }
}
