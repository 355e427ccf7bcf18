/*
 * Runs one exercise (typing, Word, Excel or PowerPoint) as a modal live test and packs what the
 * form reports into a Result. Each Run method checks the exercise, builds the form, sets LiveMode
 * and calls ShowDialog. The Office runs first build their question list with the matching grader's
 * Build. After the dialog closes, the form's Live* values are copied into the Result while the
 * form is still inside its using block. For Office tests, EffData freezes per-question marks into
 * PdfReport.Data, and any exception is logged, leaving the Result at its defaults.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ObdeLor.OfficeTrainer {
    /// <summary>
    /// Live runner around the test forms (TypingTestForm / TestForm + DynamicGrader /
    /// ExcelTestForm + ExcelDynamicGrader / PptTestForm + PptDynamicGrader).
    /// Every entry point is try/catch-wrapped and returns an empty
    /// <see cref="Result"/> on failure.
    /// </summary>
    internal static class LivePhase {

        /// <summary>
        /// Overload without grading rules; the form is built with its four-argument constructor and
        /// Rules is left untouched.
        /// </summary>
        public static Result RunTyping(ExerciseInfo ex, int minutes, bool hindi) {
            return RunTyping(ex, minutes, hindi, null);
        }

        public static Result RunTyping(ExerciseInfo ex, int minutes, bool hindi, TypingGrader.Rules rules) {
            var r = new Result();
            try {
                // Only the first paragraph is checked for text, so later blank paragraphs still
                // get joined in.
                if (ex == null || ex.paragraphs == null || ex.paragraphs.Count == 0 ||
                    string.IsNullOrWhiteSpace(ex.paragraphs[0])) {
                    try { DialogRescue.Log("live: typing ka passage nahi mila"); } catch { }
                    return r;
                }
                // Paragraphs are joined with single spaces, so "Ab cd" and "ef" become one passage
                // "Ab cd ef".
                string passage = string.Join(" ", ex.paragraphs.ToArray());
                // The fifth constructor argument is true only for a Hindi test whose rules ask for
                // Unicode Hindi; an English test never gets it.
                using (var frm = rules != null
                    ? new TypingTestForm(minutes, ex.title, passage, hindi, hindi && rules.UnicodeHindi)
                    : new TypingTestForm(minutes, ex.title, passage, hindi)) {
                    frm.ExerciseId = ex.id;
                    if (rules != null) frm.Rules = rules;
                    frm.LiveMode = true;
                    // ShowDialog blocks until the form closes; every Live* value is read after it
                    // returns but before the using block disposes the form.
                    frm.ShowDialog();
                    r.Marks = frm.LiveMarks;
                    r.Wpm = frm.LiveWpm;
                    r.Accuracy = frm.LiveAcc;
                    r.Typing = frm.LiveReport;
                    r.Title = ex.title ?? "";
                    // A review is built only when the form recorded typed text; font sizes of zero
                    // or less fall back to 15.
                    if (frm.LiveTyped != null) {
                        r.Review = new LiveReview {
                            IsTyping = true,
                            Heading = hindi ? "हिंदी Typing" : "English Typing",
                            Passage = frm.LivePassage ?? passage,
                            Typed = frm.LiveTyped,
                            PassageFont = frm.LivePassageFont,
                            PassageSize = frm.LivePassageSize > 0 ? frm.LivePassageSize : 15f,
                            TypedFont = frm.LiveTypedFont,
                            TypedSize = frm.LiveTypedSize > 0 ? frm.LiveTypedSize : 15f
                        };
                    }
                }
            } catch (Exception err) {
                try { DialogRescue.Log("live typing fail: " + err.Message); } catch { }
            }
            return r;
        }

        /// <summary>
        /// Pass mark defaults to 9.0 when the caller gives none.
        /// </summary>
        public static Result RunWord(ExerciseInfo ex, int minutes) {
            return RunWord(ex, minutes, 9.0);
        }

        public static Result RunWord(ExerciseInfo ex, int minutes, double pass) {
            var r = new Result();
            try {
                if (ex == null || !ex.HasContent) {
                    try { DialogRescue.Log("live: Word ka content nahi mila"); } catch { }
                    return r;
                }
                var paras = ex.paragraphs;
                // The grader turns the exercise's question definitions into checkable questions
                // before the form exists.
                var qs = DynamicGrader.Build(ex.questions);
                using (var frm = new TestForm(minutes, ex.title, paras, qs)) {
                    frm.ExerciseId = ex.id;
                    frm.LiveMode = true;
                    frm.ShowDialog();
                    r.Marks = frm.LiveMarks;
                    // Eff stays null when the form recorded no results or no question texts.
                    r.Eff = EffData(ex.title, frm.LiveByTimer, frm.LiveQuestionTexts, frm.LiveResults, frm.LiveDetails, pass);
                    // Only the Word run attaches an HTML review, and only if the form produced a
                    // file; a missing question list becomes an empty one.
                    if (frm.LiveReviewFile != null)
                        r.Review = new LiveReview { Heading = "MS Word Efficiency", HtmlFile = frm.LiveReviewFile, Questions = frm.LiveQuestionTexts ?? new List<string>() };
                    // Cleanup runs after marks are copied, and its own errors are swallowed so r
                    // keeps what was already read.
                    try { frm.CleanupWord(); } catch { }
                }
            } catch (Exception err) {
                try { DialogRescue.Log("live word fail: " + err.Message); } catch { }
            }
            return r;
        }

        public static Result RunExcel(ExerciseInfo ex, int minutes) {
            return RunExcel(ex, minutes, 9.0);
        }

        public static Result RunExcel(ExerciseInfo ex, int minutes, double pass) {
            var r = new Result();
            try {
                if (ex == null || !ex.HasContent) {
                    try { DialogRescue.Log("live: Excel ka content nahi mila"); } catch { }
                    return r;
                }
                var paras = ex.paragraphs;
                var qs = ExcelDynamicGrader.Build(ex.questions);
                using (var frm = new ExcelTestForm(minutes, ex.title, paras, qs)) {
                    frm.ExerciseId = ex.id;
                    frm.LiveMode = true;
                    frm.ShowDialog();
                    r.Marks = frm.LiveMarks;
                    r.Eff = EffData(ex.title, frm.LiveByTimer, frm.LiveQuestionTexts, frm.LiveResults, frm.LiveDetails, pass);
                    try { frm.CleanupExcel(); } catch { }
                }
            } catch (Exception err) {
                try { DialogRescue.Log("live excel fail: " + err.Message); } catch { }
            }
            return r;
        }

        /// <summary>
        /// No short overload exists here, so callers must pass the pass mark.
        /// </summary>
        public static Result RunPpt(ExerciseInfo ex, int minutes, double pass) {
            var r = new Result();
            try {
                if (ex == null || !ex.HasContent) {
                    try { DialogRescue.Log("live: PowerPoint ka content nahi mila"); } catch { }
                    return r;
                }
                var qs = PptDynamicGrader.Build(ex.questions);
                using (var frm = new PptTestForm(minutes, ex.title, ex.paragraphs, qs)) {
                    frm.ExerciseId = ex.id;
                    frm.LiveMode = true;
                    frm.ShowDialog();
                    r.Marks = frm.LiveMarks;
                    r.Eff = EffData(ex.title, frm.LiveByTimer, frm.LiveQuestionTexts, frm.LiveResults, frm.LiveDetails, pass);
                    try { frm.CleanupPowerPoint(); } catch { }
                }
            } catch (Exception err) {
                try { DialogRescue.Log("live ppt fail: " + err.Message); } catch { }
            }
            return r;
        }

        // ---- efficiency PDF data ----
        static PdfReport.Data EffData(string title, bool byTimer, List<string> texts,
            List<bool> results, ResultDetails det, double pass) {
            // Returns null instead of an empty report when there is nothing to grade; null details
            // are allowed through.
            if (results == null || results.Count == 0 || texts == null) return null;
            var marks = new List<double>();
            // Marks are captured now, numbering questions from 1; a lookup that throws scores 0.
            // Three results mean calls to MarksFor(1), (2) and (3).
            for (int q = 1; q <= results.Count; q++) { double m = 0; try { m = ResultForm.MarksFor(q); } catch { } marks.Add(m); }
            // MarksFor reads the captured list, so it is not affected by later changes to
            // ResultForm; numbers outside 1..Count give 0.0.
            return new PdfReport.Data {
                Title = title ?? "", ByTimer = byTimer, Texts = texts, Results = results,
                Details = det, PassMarks = pass,
                MarksFor = q => (q >= 1 && q <= marks.Count) ? marks[q - 1] : 0.0,
                Scheme = ResultForm.Scheme, Partial = ResultForm.Partial, Negative = ResultForm.Negative
            };
        }

        /// <summary>
        /// The guard and failure paths return a default Result: zero Marks and null Review, Typing
        /// and Eff. Wpm, Accuracy and Typing are set only by RunTyping, and Eff only by the Office
        /// runs.
        /// </summary>
        public sealed class Result {
            public double Marks;
            public double Wpm;       // typing only
            public double Accuracy;  // typing only %
            public string Title = ""; // exercise title
            public LiveReview Review;
            public TypingGrader.Report Typing;
            public PdfReport.Data Eff;
        }
    }
}
