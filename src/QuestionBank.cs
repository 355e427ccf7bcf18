using System;
using System.Collections.Generic;
using Word = Microsoft.Office.Interop.Word;

namespace ObdeLor.OfficeTrainer
{
    /// <summary>
    /// One exercise item: the instruction text and the predicate that grades the edited document.
    /// </summary>
    public sealed class Question
    {
        public string Text;                         // shown to the candidate
        /// <summary>
        /// Paragraph numbers used by the graders are 1-based, as Word's Paragraphs collection is.
        /// </summary>
        public Func<Word.Document, bool> Grade;     // inspects her document
    }

    /// <summary>
    /// Question sets whose graders read the candidate's document through Word interop.
    /// </summary>
    internal static class QuestionBank
    {
        // ---------------- Exercise-1 set ----------------

        /// <summary>
        /// 10 questions on exercise-1.docx. Every question needs an editing action, and the
        /// document only satisfies it once that action really happened.
        /// </summary>
        public static List<Question> WordExercise1()
        {
            // List order is question order. Bold and Italic are compared to -1, which is Word's
            // "true". A partly formatted range reports a mixed value instead, so it fails. Q8
            // requires both that "practice" is gone and that "exercise" is present, so simply
            // deleting the word fails.
            return new List<Question>
            {
                new Question {
                    Text = "Q1. पैराग्राफ 1 में दिये गये सम्पूर्ण टेक्स्ट को \"Underline\" करें।",
                    // every character of the target paragraph must be underlined — a
                    // half-finished drag does not count
                    Grade = doc => ParaFontIs(doc, 1, f => f.Underline == Word.WdUnderline.wdUnderlineSingle)
                },
                new Question {
                    Text = "Q2. पैराग्राफ 2 में \"computer skills\" (दोनों जगह) को \"Bold\" करें।",
                    Grade = doc => AllOccurrences(doc, 2, "computer skills", r => r.Font.Bold == -1)
                },
                new Question {
                    Text = "Q3. पैराग्राफ 3 को \"Center Align\" करें।",
                    Grade = doc => doc.Paragraphs[3].Format.Alignment == Word.WdParagraphAlignment.wdAlignParagraphCenter
                },
                new Question {
                    Text = "Q4. पैराग्राफ 4 का Font Size \"18\" करें।",
                    Grade = doc => ParaFontIs(doc, 4, f => Math.Abs(f.Size - 18f) < 0.01f)
                },
                new Question {
                    Text = "Q5. पैराग्राफ 5 के सम्पूर्ण टेक्स्ट को \"Italic\" करें।",
                    Grade = doc => ParaFontIs(doc, 5, f => f.Italic == -1)
                },
                new Question {
                    Text = "Q6. पैराग्राफ 1 में \"typing speed\" (दोनों जगह) का Font Color \"Red\" करें।",
                    Grade = doc => AllOccurrences(doc, 1, "typing speed", r => r.Font.Color == Word.WdColor.wdColorRed)
                },
                new Question {
                    Text = "Q7. पैराग्राफ 2 को \"Justify\" करें।",
                    Grade = doc => doc.Paragraphs[2].Format.Alignment == Word.WdParagraphAlignment.wdAlignParagraphJustify
                },
                new Question {
                    Text = "Q8. पैराग्राफ 3 में हर जगह \"practice\" शब्द को \"exercise\" से Replace करें (Find & Replace)।",
                    Grade = doc => { string t = ParaText(doc, 3).ToLowerInvariant(); return !t.Contains("practice") && t.Contains("exercise"); }
                },
                new Question {
                    Text = "Q9. पैराग्राफ 4 का Font \"Arial\" करें।",
                    Grade = doc => ParaFontIs(doc, 4, f => string.Equals(f.Name, "Arial", StringComparison.OrdinalIgnoreCase))
                },
                new Question {
                    Text = "Q10. पैराग्राफ 5 में पहले \"success\" शब्द पर Yellow \"Text Highlight\" लगाएँ।",
                    Grade = doc => FirstOccurrence(doc, 5, "success", r => r.HighlightColorIndex == Word.WdColorIndex.wdYellow)
                }
            };
        }

        // ---------------- Paragraph helpers ----------------

        // Word's value for a mixed format.
        private const int WdUndefined = 9999999;

        /// <summary>The body of a paragraph WITHOUT its trailing paragraph mark. Word counts
        /// the 13 on the end of every paragraph as a character, so without this a
        /// "whole paragraph" check would have to drag over something the candidate can
        /// never select.</summary>
        private static Word.Range BodyRange(Word.Document doc, int para)
        {
            Word.Range r = doc.Paragraphs[para].Range;
            // The guard keeps an empty range from being turned inside out. For example, a
            // paragraph "Hi" plus its mark spans 0–3 and becomes 0–2.
            if (r.End > r.Start) r.End = r.End - 1;
            return r;
        }

        private static string ParaText(Word.Document doc, int para)
        {
            // A null Text becomes empty, so callers can lowercase it and search it without a null
            // check.
            return BodyRange(doc, para).Text ?? string.Empty;
        }

        /// <summary>True when the whole paragraph body carries the format, e.g.
        /// every character underlined rather than a half-finished drag.</summary>
        private static bool ParaFontIs(Word.Document doc, int para, Func<Word.Font, bool> ok)
        {
            // On a multi-character range, Font reports a single value only when every character
            // agrees. So a partial underline or a mix of sizes (reported as 9999999, never within
            // 0.01 of 18) fails.
            Word.Font f = BodyRange(doc, para).Font;
            return ok(f);
        }

        /// <summary>Every occurrence of <paramref name="phrase"/> inside paragraph <paramref name="para"/>
        /// must satisfy <paramref name="ok"/>; and there must be at least one occurrence.</summary>
        private static bool AllOccurrences(Word.Document doc, int para, string phrase, Func<Word.Range, bool> ok)
        {
            int n = 0;
            Word.Range body = BodyRange(doc, para);
            // Captured first, because each Execute moves r onto the match it finds.
            int paraEnd = body.End;
            Word.Range r = body.Duplicate;
            // Clears formatting criteria left from earlier Find use, so only the text decides a
            // match.
            r.Find.ClearFormatting();
            r.Find.Forward = true;
            // Stops at the end of the range instead of wrapping back and finding the same text
            // again.
            r.Find.Wrap = Word.WdFindWrap.wdFindStop;
            // Case-insensitive, so a capitalised "Typing speed" is also checked.
            r.Find.MatchCase = false;
            // A match starting at or after the paragraph's end is not counted.
            while (r.Find.Execute(phrase) && r.Start < paraEnd)
            {
                n++;
                // The first unformatted occurrence fails the whole question.
                if (!ok(r)) return false;
                // Collapses the range past this match and stretches it to the paragraph end, so
                // the next Execute searches only the remaining text.
                r.Start = r.End;
                r.End = paraEnd;
            }
            // Zero matches fail. A phrase that was deleted or retyped can't pass by having nothing
            // to check.
            return n > 0;
        }

        /// <summary>The phrase's first occurrence inside paragraph <paramref name="para"/> must satisfy
        /// <paramref name="ok"/>.</summary>
        private static bool FirstOccurrence(Word.Document doc, int para, string phrase, Func<Word.Range, bool> ok)
        {
            Word.Range body = BodyRange(doc, para);
            Word.Range r = body.Duplicate;
            r.Find.ClearFormatting();
            r.Find.Forward = true;
            r.Find.Wrap = Word.WdFindWrap.wdFindStop;
            r.Find.MatchCase = false;
            // Only the first match is graded, so formatting later occurrences neither helps nor
            // hurts.
            if (!r.Find.Execute(phrase)) return false;
            return ok(r);
        }

        /// <summary>The five source paragraphs — shown on the question screen so the
        /// candidate isn't guessing what text she's formatting.</summary>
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
