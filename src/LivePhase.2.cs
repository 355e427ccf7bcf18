/*
 * Runs one exam phase (Hindi or English typing, Word or Excel) by opening the matching test form
 * modally in live mode and copying its live results into a Result. A missing exercise, missing
 * content or any exception is logged and does not propagate. The caller still gets a Result, with
 * fields left at their defaults unless they were set before a failure. Word and Excel phases build
 * their questions through a grader and pack the form's per-question results via EffData. The
 * typing phase keeps the typed text and fonts for a later review.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer {
    // Exam (test-circle) phases chalata hai aur har phase ka result wapas deta hai.
    internal static class LivePhase {

        /// <summary>
        /// Unset fields mean the phase did not produce that data: only RunTyping fills Wpm,
        /// Accuracy, Typing and Title, while Word and Excel fill Marks and Eff.
        /// </summary>
        public sealed class Result {
            public string Title = "";
            public double Marks;
            public double Wpm;
            public double Accuracy;
            public LiveReview Review;
            public TypingGrader.Report Typing; // live ka typing report — overall
            public PdfReport.Data Eff;          // efficiency report data — overall
        }

        public static Result RunTyping(ExerciseInfo ex, int minutes, bool hindi) {
            var r = new Result();
            try {
                // Only the first paragraph is checked for blank text; later blank paragraphs are
                // still joined into the passage.
                if (ex == null || ex.paragraphs == null || ex.paragraphs.Count == 0
                    || string.IsNullOrWhiteSpace(ex.paragraphs[0])) {
                    try { DialogRescue.Log("live: typing ka passage nahi mila"); } catch { }
                    return r;
                }
                // Paragraphs become one passage separated by single spaces, e.g. ["ab", "cd"]
                // gives "ab cd".
                string passage = string.Join(" ", ex.paragraphs.ToArray());
                using (var f = new TypingTestForm(minutes, ex.title, passage, hindi)) {
                    f.ExerciseId = ex.id;
                    f.LiveMode = true;
                    // ShowDialog blocks until the test ends, so the Live* values are read
                    // afterwards but still inside the using, before the form is disposed.
                    f.ShowDialog();
                    r.Marks = f.LiveMarks; r.Wpm = f.LiveWpm; r.Accuracy = f.LiveAcc;
                    r.Typing = f.LiveReport;
                    // A review is built only when the form recorded typed text, and font sizes of
                    // zero or less fall back to 15.
                    r.Title = ex.title ?? "";
                    // live data hamesha (chup-chap poori typing) — sirf baad mein PDF ke liye
                    if (f.LiveTyped != null) r.Review = new LiveReview {
                        IsTyping = true, Heading = hindi ? "हिंदी Typing" : "English Typing",
                        Passage = f.LivePassage ?? passage, Typed = f.LiveTyped,
                        PassageFont = f.LivePassageFont,
                        PassageSize = f.LivePassageSize > 0 ? f.LivePassageSize : 15,
                        TypedFont = f.LiveTypedFont,
                        TypedSize = f.LiveTypedSize > 0 ? f.LiveTypedSize : 15
                    };
                }
            } catch (Exception e) {
                // The failure is logged and swallowed, so the caller may receive a Result whose
                // marks were already copied before the exception.
                try { DialogRescue.Log("live typing fail: " + e.Message); } catch { }
            }
            return r;
        }

        public static Result RunWord(ExerciseInfo ex, int minutes) {
            var r = new Result();
            try {
                if (ex == null || !ex.HasContent) {
                    try { DialogRescue.Log("live: Word ka content nahi mila"); } catch { }
                    return r;
                }
                var paras = ex.paragraphs;
                // Raw questions are turned into gradable ones here, while RunExcel uses
                // ExcelDynamicGrader instead.
                var qs = DynamicGrader.Build(ex.questions);
                using (var f = new TestForm(minutes, ex.title, paras, qs)) {
                    f.ExerciseId = ex.id;
                    f.LiveMode = true;
                    f.ShowDialog();
                    r.Marks = f.LiveMarks;
                    // EffData returns null when the form produced no results or no question texts,
                    // so Eff can be null even after the dialog closes.
                    r.Eff = EffData(ex.title, f.LiveByTimer, f.LiveQuestionTexts, f.LiveResults, f.LiveDetails);
                    // The review exists only if the form wrote a review file, and null question
                    // texts become an empty list.
                    if (f.LiveReviewFile != null)
                        r.Review = new LiveReview { Heading = "MS Word Efficiency", HtmlFile = f.LiveReviewFile, Questions = f.LiveQuestionTexts ?? new List<string>() };
                    // Cleanup errors are ignored here rather than reaching the outer catch and its
                    // phase-failure log.
                    try { f.CleanupWord(); } catch { }
                }
            } catch (Exception e) {
                try { DialogRescue.Log("live word fail: " + e.Message); } catch { }
            }
            return r;
        }

        public static Result RunExcel(ExerciseInfo ex, int minutes) {
            var r = new Result();
            try {
                if (ex == null || !ex.HasContent) {
                    try { DialogRescue.Log("live: Excel ka content nahi mila"); } catch { }
                    return r;
                }
                var paras = ex.paragraphs;
                var qs = ExcelDynamicGrader.Build(ex.questions);
                using (var f = new ExcelTestForm(minutes, ex.title, paras, qs)) {
                    f.ExerciseId = ex.id;
                    f.LiveMode = true;
                    f.ShowDialog();
                    r.Marks = f.LiveMarks;
                    r.Eff = EffData(ex.title, f.LiveByTimer, f.LiveQuestionTexts, f.LiveResults, f.LiveDetails);
                    // Unlike the Word phase, no review is attached for Excel.
                    try { f.CleanupExcel(); } catch { }
                }
            } catch (Exception e) {
                try { DialogRescue.Log("live excel fail: " + e.Message); } catch { }
            }
            return r;
        }

        // ---- efficiency report data: form se collected results se ----
        private static PdfReport.Data EffData(string title, bool byTimer, List<string> texts, List<bool> results, ResultDetails det) {
            // Empty or missing results yield null instead of an empty report, while det may still
            // be null inside a returned report.
            if (results == null || results.Count == 0 || texts == null) return null;
            // PassMarks is fixed at 9.0, and MarksFor is a delegate, so any serializer that
            // persists this data must rebuild it on load.
            return new PdfReport.Data {
                Title = title ?? "", ByTimer = byTimer, Texts = texts, Results = results,
                Details = det, PassMarks = 9.0,
                MarksFor = ResultForm.MarksFor
            };
        }
    }
}
