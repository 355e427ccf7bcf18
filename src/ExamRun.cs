/*
 * Turns the settings of the current exam in ExamCatalog.Current into values for one attempt: time
 * limits, typing rules, font choice, the scoring scheme pushed into ResultForm, and a cap on the
 * questions shown. Most lookups are wrapped in try/catch, so a missing exam or a failing lookup
 * falls back to a default: 10 minutes, null rules, Kruti wanted, ResetExam, or no limit. Kinds are
 * strings; "typing_hi", "typing_en" and "ppt" get their own handling, and any other kind goes
 * through EffFor. Max and Pass come from ProgressStore, not from the exam.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Newtonsoft.Json;
namespace ObdeLor.OfficeTrainer {
    // ===================================================================
    // ExamRun — चालू प्रयास के नियम
    // ===================================================================
    internal static class ExamRun {
        /// <summary>
        /// Any exception from the catalog becomes null, so callers treat it the same as having no
        /// exam.
        /// </summary>
        static ExamInfo CurrentExam { get { try { return ExamCatalog.Current; } catch { return null; } } }
        public static string ExamName { get { var e = CurrentExam; return e == null ? "" : (e.name ?? ""); } }
        public static int Minutes(string kind) {
            try {
                var e = CurrentExam; if (e == null) return 10;
                int m = kind == "typing_hi" ? e.TypingMinutes(true) : kind == "typing_en" ? e.TypingMinutes(false)
                        : kind == "ppt" ? e.Ppt.minutes : e.EffFor(kind).minutes;
                // Zero or negative configured minutes also fall back to 10.
                return m > 0 ? m : 10;
            } catch { return 10; }
        }
        public static double Max(string kind) { return ProgressStore.MaxOf(kind); }
        public static double Pass(string kind) { return ProgressStore.PassOf(kind); }
        public static TypingGrader.Rules Typing() {
            try { var e = CurrentExam; return e == null ? null : e.TypingRules(); } catch { return null; }
        }
        public static bool WantKruti() {
            // A null exam throws inside the try and lands in the catch, so Kruti is wanted unless
            // word_font is "unicode" in any letter case.
            try { return !string.Equals(CurrentExam.EffFor("word").word_font, "unicode", StringComparison.OrdinalIgnoreCase); }
            catch { return true; }
        }
        public static void UseScheme(string kind) {
            try {
                var e = CurrentExam;
                if (e == null) { ResultForm.ResetExam(); return; }
                if (kind == "ppt") {
                    var p = e.Ppt;
                    // PowerPoint uses its own settings block, and a negative pass mark is clamped
                    // to 0.
                    ResultForm.UseExam(e.PptScheme(), p.pass >= 0 ? p.pass : 0);
                    // Partial credit is on only when partial is exactly "per_check", ignoring
                    // case.
                    ResultForm.UseExamExtra(string.Equals(p.partial, "per_check", StringComparison.OrdinalIgnoreCase), p.negative, p.show_guide);
                } else {
                    ResultForm.UseExam(e.SchemeFor(kind), e.PassFor(kind));
                    var ef = e.EffFor(kind);
                    ResultForm.UseExamExtra(string.Equals(ef.partial, "per_check", StringComparison.OrdinalIgnoreCase), ef.negative, ef.show_guide);
                }
            } catch { ResultForm.ResetExam(); }
        }

        // प्रयास में केवल स्कीम के प्रश्न (पहले N क्रमांक) दिखाएँ
        public static List<QuestionSpec> Limit(List<QuestionSpec> specs, string kind) {
            int lim = 0;
            // With no exam or a failed lookup, lim stays 0, which means no limit.
            try { var e = CurrentExam; if (e != null) lim = kind == "ppt" ? e.Ppt.questions : e.EffFor(kind).question_limit; } catch { lim = 0; }
            // Without a limit the same list instance is returned unchanged.
            if (specs == null || lim <= 0) return specs;
            var keep = new HashSet<int>(); var res = new List<QuestionSpec>();
            foreach (var q in specs) {
                if (q == null) continue;
                if (!keep.Contains(q.q_no)) {
                    // Trace with lim 2 and q_no 1,1,2,3,2: the result keeps 1,1,2,2. Question 3 is
                    // dropped because two distinct numbers are already kept.
                    if (keep.Count >= lim) continue;
                    keep.Add(q.q_no);
                }
                res.Add(q);
            }
            return res;
        }
        // अभ्यास की प्रति, प्रश्न उसी सीमा के साथ
        public static ExerciseInfo Limited(ExerciseInfo ex, string kind) {
            if (ex == null) return null;
            // Only questions is filtered; paragraphs and Origins are shared with the source
            // object.
            return new ExerciseInfo {
                id = ex.id, type = ex.type, title = ex.title, is_free = ex.is_free, exam = ex.exam, exam_logo = ex.exam_logo,
                paragraphs = ex.paragraphs, questions = Limit(ex.questions, kind), Origins = ex.Origins };
        }
        public static string MarksLine(IList<string> kinds) {
            var parts = new List<string>();
            // For example, Max 50 and Pass 17.5 render as "Word 50 (पास 17.5)".
            foreach (var k in kinds) parts.Add(Short(k) + " " + Max(k).ToString("0.#") + " (पास " + Pass(k).ToString("0.#") + ")");
            return string.Join("  ·  ", parts.ToArray());
        }
        public static string Short(string kind) {
            switch (kind) {
                case "typing_hi": return "हिंदी";
                case "typing_en": return "English";
                case "word": return "Word";
                case "excel": return "Excel";
                case "ppt": return "PowerPoint";
                // Unknown kinds are shown as they are, and null becomes "".
                default: return kind ?? "";
            }
        }
    }
}
